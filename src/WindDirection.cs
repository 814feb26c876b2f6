/// <summary>
/// Horizontal wind direction with two values: LEFT is 0, RIGHT is 1.
/// </summary>
public enum WindDirection
{
	LEFT,
	RIGHT
}
