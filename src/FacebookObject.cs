/// <summary>
/// Object a friend request sends or asks for; LIVE is zero, FLOWER one.
/// </summary>
public enum FacebookObject
{
	LIVE = 0,
	FLOWER
}
