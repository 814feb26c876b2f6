/// <summary>
/// Memento holding one int per paint colour goal, read elsewhere.
/// </summary>
public class GameModePaintMemento : Memento {
	public int[] numColorGoals;
}
