/// <summary>
/// Three kinds of motion: along a line, rotating or swinging.
/// </summary>
public enum MovementType
{
	LINEAR,
	ROTATION,
	SWING
}
