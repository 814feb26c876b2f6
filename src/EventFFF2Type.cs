/// <summary>
/// Kind of event in the events file; also the start of the per-user pref naming the event being
/// played ("RankedEventPlaying_&lt;user&gt;").
/// </summary>
public enum EventFFF2Type
{
	Weekend,
	Progress,
	Ranked
}
