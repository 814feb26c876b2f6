// Stand-in for the Unity engine: Animator and its assets keep parameters and the played state; every state reports itself finished.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		readonly Dictionary<int, string> states = new Dictionary<int, string>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		public bool isInitialized { get { return runtimeAnimatorController != null && isActiveAndEnabled; } }

		/// <summary>
		/// Unity clears a trigger when a transition uses it; here it stays true until ResetTrigger.
		/// </summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }

		/// <summary>
		/// Layer -1 goes to layer 0 here, unlike Unity, which then takes the first layer holding
		/// the state; the state also shows at once, not at the next update.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { states[Mathf.Max(layer, 0)] = stateName; }
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) { Play(stateName, layer); }
		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) { Play(stateName, layer); }
		public void Stop() { }
		public bool IsInTransition(int layerIndex) { return false; }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			string s;
			return new AnimatorStateInfo(states.TryGetValue(layerIndex, out s) ? s : "");
		}
	}

	public struct AnimatorStateInfo
	{
		readonly string state;

		internal AnimatorStateInfo(string state) { this.state = state; }

		public float normalizedTime { get { return 1f; } }
		public float length { get { return 0f; } }
		public bool IsName(string name) { return !string.IsNullOrEmpty(state) && (name == state || name.EndsWith("." + state)); }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public class AnimationClip : Object
	{
		public float frameRate { get; set; } = 60f;
		public float length { get; internal set; }
	}

	public class RuntimeAnimatorController : Object { }

	public class AnimatorOverrideController : RuntimeAnimatorController { }

	public class Animation : Behaviour { }

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
	}
}
