using UnityEngine;

public class RandomIdle : StateMachineBehaviour {

	public int idleStates;
	public float variationProbability;
	bool restartIdleState;

	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	 {
		// After a variation, the next entry resets IdleIndex to 0. Random.Range excludes its
		// maximum, so idleStates 4 yields 1 to 3.
		if (restartIdleState) {
			animator.SetInteger ("IdleIndex", 0);
			restartIdleState = false;
		}
		else if(Random.value <= variationProbability){
			if(idleStates > 2){
				animator.SetInteger("IdleIndex", Random.Range(1, idleStates));
			}
			else {
				animator.SetInteger("IdleIndex", 1);
			}
			restartIdleState = true;
		}
	}
}
