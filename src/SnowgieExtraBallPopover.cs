/*
 * Plays the Animator's "Dancing" crossfade at random times: first after 5–15 seconds, then again
 * every 10–20 seconds.
 */
using UnityEngine;

public class SnowgieExtraBallPopover : MonoBehaviour {
    Animator _animator;
	
    void Start() {
        _animator = GetComponent<Animator>();
		if(_animator != null) {
            Invoke("PlayJumpAnimation", Random.Range(5f, 15f));
		}
	}
	
	void PlayJumpAnimation () {
		_animator.CrossFade("Dancing", 0.1f);
		
		Invoke("PlayJumpAnimation", Random.Range(10f, 20f));
	}
}
