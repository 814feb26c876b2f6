/*
 * Calls Messenger.Cleanup each time this component becomes enabled, including first activation.
 */
using UnityEngine;

public class CleanMessenger : MonoBehaviour {

	void OnEnable()
	{
		Messenger.Cleanup();
	}
}
