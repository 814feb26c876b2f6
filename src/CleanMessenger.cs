/*
 * Calls Messenger.Cleanup on every enable of this object, including the first one.
 */
using UnityEngine;

public class CleanMessenger : MonoBehaviour 
{
	void OnEnable () 
    {
        Messenger.Cleanup();
	}
}
