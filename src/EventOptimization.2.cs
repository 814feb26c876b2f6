/*
 * Adds "Event/" to the inherited path and destroys itself after base Start.
 */
using UnityEngine;

public class EventOptimization : OptimizationManager {

	protected override void SetPath () {
		path += "Event/";
	}

    protected override void Start()
    {
        base.Start();
        Destroy(this);
    }
}
