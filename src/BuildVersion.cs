/// <summary>
/// Version of this build; it names the remote config folders and the cache files.
/// </summary>
public static class BuildVersion
{
	public const string Version = "1.0.0";
}
