using UnityEngine;

/// <summary>
/// Weighted spot where a level may spawn something (a goal, honey, a shape, a snowgie, a box's
/// content, a booster). The spawner picks among candidates by Weight and records what it spawned.
/// </summary>
public class Candidate : Originator
{
	[Range(0, 1000)]
	public int Weight = 1;
	public TileForm tileForm;
	[HideInInspector]
	public MortalObject instantiatedCandidate;

	/// <summary>
	/// Only a candidate that tracks its spawned object (PowerupCandidate) has state to save.
	/// </summary>
	protected override void OnSaveToMemento(Caretaker caretaker)
	{}

	public override void RestoreFromMemento(Memento memento)
	{}
}
