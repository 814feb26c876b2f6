/// <summary>
/// Memento subclasses holding public goal counters for three game modes; only the collisions
/// memento allocates storage, sizing processedGoals from its constructor argument.
/// </summary>
public class GameModeBaseMemento : Memento 
{
	public int numGoals;
    public GameModeBaseMemento()
    {
    }
}

public class GameModeBuildMemento : Memento
{
    public int numBuildingGoals;
	public int totalBuildingGoals;

    public GameModeBuildMemento()
    {
    }

}

public class GameModeCollisionsMemento : Memento
{
    public int numYellowGoals;
    public int numTorchGoals;
	public int numTrollsCrystalsGoals;
	public int numTrollsGoals;
	public int totalTrollsCrystalsGoals;

    public int[] processedGoals;
    public GameModeCollisionsMemento(int initialCapacity)
    {
        // The array starts with initialCapacity zeroed slots; a negative capacity throws.
        processedGoals = new int[initialCapacity];
    }
}
