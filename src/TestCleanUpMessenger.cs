using UnityEngine;

public class TestCleanUpMessenger : MonoBehaviour
{
    public void Clean()
    {
        Debug.Log("Clean");
        // The log lines bracket the cleanup so its span shows in the console.
        Messenger.Cleanup();
        Debug.Log("End Clean");
    }
}
