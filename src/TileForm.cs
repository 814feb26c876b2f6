/// <summary>
/// Tile shape, either circle or square, with lowercase member names.
/// </summary>
public enum TileForm
{
	circle,
	square
}
