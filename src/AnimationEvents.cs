using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Fires each listed event at most once per state entry, once the state's normalized time reaches
/// it; events not reached before exit are dropped.
/// </summary>
public class AnimationEvents : StateMachineBehaviour
{
    public AnimationEvent[] events;
    protected float normalizedTime;

    protected CoroutineManager manager = new CoroutineManager();

    [System.Serializable]
    public struct AnimationEvent
    {
        [Range(0, 1)]
        public float time;

        [Tooltip("Will use the specified frame in the animation instead of normalized time")]
        public bool useFrame;
        public float frame;

        public string method;
        public string param;
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        normalizedTime = stateInfo.normalizedTime;
        foreach (AnimationEvent animEvent in events)
        {
            manager.AddInvoke(Invoke(animEvent, animator));
        }

        // Steps once straight away so events at time zero fire on entry and frame-mode events read
        // the clip now.
        manager.Update();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        normalizedTime = stateInfo.normalizedTime;
        manager.Update();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        normalizedTime = stateInfo.normalizedTime;
        // A last step at the exit time lets events reached in the final frame fire before pending
        // ones are cleared.
        manager.Update();
        manager.CancelInvokes();
    }

    protected IEnumerable Invoke(AnimationEvent animEvent, Animator animator)
    {
        if (!animEvent.useFrame)
        {
            while (normalizedTime < animEvent.time)
            {
                yield return null;
            }
        }
        else
        {
            AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
            if (clipInfo == null || clipInfo.Length == 0)
            {
                yield break;
            }
            AnimationClip animClip = clipInfo[0].clip;
            if (animClip == null)
            {
                yield break;
            }
            // Frame over total frames: frame 15 of a 30 fps, 1 s clip waits for 0.5. Only the
            // first clip on layer 0 counts.
            while (normalizedTime < animEvent.frame / (animClip.frameRate * animClip.length))
            {
                yield return null;
            }
        }

        int paramInt = 0;
        float paramFloat = 0;
        bool paramBool = false;
        // int is tried before float, so "3" arrives as an int and "3.5" as a float; null, empty or
        // unparsable text is sent as a string.
        if (int.TryParse(animEvent.param, out paramInt))
        {
            animator.SendMessage(animEvent.method, paramInt);
        }
        else if (float.TryParse(animEvent.param, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out paramFloat))
        {
            animator.SendMessage(animEvent.method, paramFloat);
        }
        else if (bool.TryParse(animEvent.param, out paramBool))
        {
            animator.SendMessage(animEvent.method, paramBool);
        }
        else
        {
            animator.SendMessage(animEvent.method, animEvent.param);
        }
    }

    protected class CoroutineManager
    {
        private List<IEnumerator> invokeList = new List<IEnumerator>();

        public void AddInvoke(IEnumerable function)
        {
            // GetEnumerator runs none of the body; the wait begins on the first MoveNext.
            invokeList.Add(function.GetEnumerator());
        }

        public void CancelInvokes()
        {
            invokeList.Clear();
        }

        public void Update()
        {
            // Finished enumerators stay in the list; MoveNext on them just returns false, so
            // nothing fires twice.
            foreach (IEnumerator enumerator in invokeList)
            {
                enumerator.MoveNext();
            }
        }
    }
}
