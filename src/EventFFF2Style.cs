/// <summary>
/// SimpleEvent is the only style defined.
/// </summary>
public enum EventFFF2Style{
	SimpleEvent
}
