/// <summary>
/// Four sides, numbered UP zero through RIGHT three in order.
/// </summary>
public enum IndicatorPosition
{
	UP,
	DOWN,
	LEFT,
	RIGHT
}
