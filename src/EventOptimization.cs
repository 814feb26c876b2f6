/*
 * Adds "Event/" to the inherited path, then removes this component after base Start runs.
 */
using UnityEngine;

public class EventOptimization : OptimizationManager
{
    protected override void SetPath()
    {
        path += "Event/";
    }

    protected override void Start()
    {
        base.Start();
        Destroy(this);
    }
}
