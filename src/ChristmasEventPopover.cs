using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChristmasEventPopover : ProgressEventPopover
{
	public Animator olafAnimator;

	public Animator[] snowgiesAnimators;

	protected override void RefreshData()
	{
		base.RefreshData();
		StartCoroutine(AnimateOlaf());
		Animator[] array = snowgiesAnimators;
		foreach (Animator animator in array)
		{
			StartCoroutine(RandomIdle(animator));
		}
	}

	private IEnumerator AnimateOlaf()
	{
		olafAnimator.SetTrigger("Notifications");
		yield return new WaitForSeconds(5f);
		// Each pass starts a fresh coroutine after 5 s, so the trigger repeats for as long as the
		// component runs coroutines.
		StartCoroutine(AnimateOlaf());
	}

	private IEnumerator RandomIdle(Animator animator)
	{
		animator.Play("Idle_Jump" + Random.Range(1, 7));
		while (true)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (!stateInfo.IsName("Idle"))
			{
				// After a non-Idle clip, waits its length plus 3 to 6 s, then crossfades to a
				// random jump 1 to 6, since the integer Random.Range excludes 7.
				yield return new WaitForSeconds(stateInfo.length + Random.Range(3f, 6f));
				string animation = "Idle_Jump" + Random.Range(1, 7);
				animator.CrossFadeInFixedTime(animation, 0.05f);
			}
			yield return null;
		}
	}
}
