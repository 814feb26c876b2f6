/// <summary>
/// One asset bundle of the config's list (or of an offer or event): its name on the server, the
/// version and crc it is cached under, its place in the download order, and whether it is in the
/// cache. Compared by reference, so ABManager and its callers share the same object.
/// </summary>
public class AssetBundleInfo
{
	public string name;
	public int version;
	public uint crc;
	public int order;
	public bool downloaded;
}
