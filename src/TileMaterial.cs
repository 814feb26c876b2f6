/// <summary>
/// What a tile is made of: normal, ice, stone or wood.
/// </summary>
public enum TileMaterial
{
	Normal,
	Ice,
	Stone,
	Wood
}
