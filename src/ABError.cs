/// <summary>
/// Failure kinds ABManager reports: failed download, invalid bundle, unknown bundle.
/// </summary>
public enum ABError
{
	DOWNLOADING,
	AB_WRONG,
	UNKNOW
}
