/*
 * Trigger object that only carries a speed boost and a direction-boost flag.
 */
using UnityEngine;

public class LauncherObject : TriggerUnbreakableObject {

	public float speedBoost;
	public bool directionBoost;
}
