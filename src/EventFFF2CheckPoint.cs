/// <summary>
/// A reward step of an event: the level (or, in a ranked event, the last rank) it is given at, the
/// prefab that marks it on the map, and its prizes.
/// </summary>
public class EventFFF2CheckPoint
{
	public int level;
	public string prefabName;
	public TreasureElement[] prizes;

	public TreasureElement[] GetPrizes()
	{
		return prizes ?? new TreasureElement[0];
	}
}
