/*
 * Moves its object to a fixed x when one of its own animations starts, and destroys the object
 * when one of them ends. It reacts to AnimationStarted and AnimationEnded messages, which carry
 * the sending animator.
 */
using UnityEngine;

public class KristoffOffset : MonoBehaviour 
{
    /// <summary>
    /// World x coordinate to move to; y and z stay unchanged.
    /// </summary>
    public float x = 13.6f;

	void Start () 
    {
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationStarted", OnAnimationStarted);
        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
	}

    void OnDestroy()
    {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationStarted", OnAnimationStarted);
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    private void OnAnimationStarted(Animator animator, AnimatorStateInfo info)
    {
        // Messages arrive for any animator, so only those from the animator on this same object
        // are acted on.
        if (animator == GetComponent<Animator>())
        {
            transform.position = new Vector3(x, transform.position.y, transform.position.z);
        }
    }

    private void OnAnimationEnded(Animator animator, AnimatorStateInfo info)
    {
        if (animator == GetComponent<Animator>())
        {
            // The first ended animation of any state destroys the whole object.
            Destroy(animator.gameObject);
        }
    }
}
