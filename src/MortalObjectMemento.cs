/*
 * Snapshot of a mortal object's lit state, hit count, and hit and death flags.
 */
using UnityEngine;

public class MortalObjectMemento : CollisionableObjectMemento {
	public bool illuminated;
	public int hits;
	public bool hitSent;
	public bool deathInvoked;
}
