/// <summary>
/// Four paint colours, each pinned to a fixed number from 0 to 3.
/// </summary>
public enum PaintColor
{
	GREEN = 0,
	RED = 1,
	PURPLE = 2,
	YELLOW = 3
}
