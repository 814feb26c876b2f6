/// <summary>
/// Four named zoom values, numbered 0 to 3 in declaration order.
/// </summary>
public enum Zoom
{
	Fittable,
	OlafSummer,
	Snowgies,
	Sven
}
