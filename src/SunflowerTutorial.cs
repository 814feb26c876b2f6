/*
 * Starts a tutorial element in its default state with State set to 2. Once the element reaches the
 * paused state, it stops both the element's animator and the parent animator, and does so only
 * once.
 */
using UnityEngine;

public class SunflowerTutorial : MonoBehaviour
{
	public Animator elementAnimator;
	public Animator parentAnimator;
	public string defaultState;
	public string pausedAnim;
	
	bool isStopped = false;

	public void DefaultStateChange()
	{
		elementAnimator.Play(defaultState);
		elementAnimator.SetInteger("State", 2);
	}
	
	public void TriggerActivation()
	{
		// pausedAnim serves both as the trigger name and as the state name watched in Update.
		elementAnimator.SetTrigger(pausedAnim);
	}
	
	void Start()
	{
		DefaultStateChange();
	}

	void Update()
	{			
		if(!isStopped)
		{
			// Only layer 0 is checked, each frame, until isStopped is set.
			if(elementAnimator.GetCurrentAnimatorStateInfo(0).IsName(pausedAnim))
			{
				isStopped = true;
				elementAnimator.Stop();
				parentAnimator.Stop();
			}
		}
	}
}
