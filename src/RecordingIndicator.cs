using UnityEngine;

public class RecordingIndicator : MonoBehaviour {

	void Start () {
		// An Animator with a "Start" trigger is required on this object.
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("Start");
	}
}
