using UnityEngine;

public class TestUnload : MonoBehaviour
{
    public void Unload()
    {
        Debug.Log("Unload");
        // UnloadUnusedAssets runs asynchronously, so "End Unload" can be logged before it
        // finishes.
        Resources.UnloadUnusedAssets();
        Debug.Log("End Unload");
    }
}
