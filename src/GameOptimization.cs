using UnityEngine;

public class GameOptimization : OptimizationManager
{ 
    /// <summary>
    /// Set each assert path (ball, dynamicTile, etc)
    /// </summary>
    protected override void SetPath()
    {
        path += "Game/";
    }

    protected override void Start()
    {
        base.Start();

        // Removes itself once the base Start has run.
        GameObject.Destroy(this);
    }
}
