/*
 * Saved state for a troll, adding whether it was illuminated.
 */
using UnityEngine;

public class TrollMemento : CollisionableObjectMemento {
	public bool isIlluminated;
}
