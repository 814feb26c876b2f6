/*
 * Turns off the object's Animator on enable unless its base layer is mid-transition; it expects an
 * Animator on the same object.
 */
using UnityEngine;

public class AutoDisableAnimator : MonoBehaviour 
{
    private void OnEnable()
    {
        Animator animator = GetComponent<Animator>();
        if (!animator.IsInTransition(0))
        {
            animator.enabled = false;
        }
    }
}
