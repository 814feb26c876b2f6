/*
 * Saved state for a surprise box, with empty defaulting to true.
 */
using UnityEngine;

public class SurpriseBoxMemento : CollisionableObjectMemento {
	public bool empty = true;
} 
