/*
 * An axis choice with two values: VERTICAL is 0, HORIZONTAL is 1.
 */
namespace ElmeNex
{
	public enum Direction
	{
		VERTICAL,
		HORIZONTAL
	}
}
