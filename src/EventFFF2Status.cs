/// <summary>
/// Stage of an event; EventFFF2.Status itself gives only NotStarted, Active or Finished.
/// </summary>
public enum EventFFF2Status
{
	NotFound,
	NotStarted,
	ComingSoon,
	Active,
	Inactive,
	Finished
}
