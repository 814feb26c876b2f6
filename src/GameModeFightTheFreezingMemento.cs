using UnityEngine;

/// <summary>
/// Holds the cover counts for undo. The fields are filled by whoever creates it.
/// </summary>
public class GameModeFightTheFreezingMemento : Memento
{
    public int numCoversDestroyed;
    public int totalCovers; 
	public GameModeFightTheFreezingMemento(){
}
}
