/*
 * Animator state callbacks that drive the base class's animation-event manager only while
 * skipIntro is false. Entering a state queues an invoke for each event and updates once. Each
 * state update advances the manager with the normalized time, and exit updates a final time and
 * then cancels. Setting the static flag halts all of this, and enabling the object resets the
 * flag.
 */
using UnityEngine;

public class IntroAnimationEvents : AnimationEvents {
	public static bool skipIntro = false;

	void OnEnable() {
		skipIntro = false;
	}

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (skipIntro == false) {
			normalizedTime = stateInfo.normalizedTime;
			foreach (AnimationEvent e in events)
				manager.AddInvoke(Invoke(e, animator));
			manager.Update();
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (skipIntro == false) {
			normalizedTime = stateInfo.normalizedTime;
			manager.Update();
		}
	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (skipIntro == false) {
			normalizedTime = stateInfo.normalizedTime;
			manager.Update();
			manager.CancelInvokes();
		}
	}
}
