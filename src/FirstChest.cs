/*
 * Shows one or two snowgie objects when snowgies are enabled, then a coroutine hides them after a
 * delay.
 */
using UnityEngine;
using System.Collections;

public class FirstChest : Chest {
	public GameObject chestSnowgies1;
	public GameObject chestSnowgies2;
	public AnimationClip chestSnowgiesClip;
	public override void DoChestSnowgiesAppear ()
	{
		if (enableSnowgies)
		{
			// Only chestSnowgies1 is required; chestSnowgies2 is optional and shown only alongside
			// it.
			if (chestSnowgies1 != null)
			{
				chestSnowgies1.SetActive(true);
				if (chestSnowgies2 != null)
				{
					chestSnowgies2.SetActive(true);
				}
				StartCoroutine(DeactivateChestSnowgies());
			}
			else
			{
				Debug.LogError("ChestSnowgies, chestSnowgies is null");
			}
		}
	}
	
	private IEnumerator DeactivateChestSnowgies ()
	{
		yield return null;
		float wait = 0;
		// The delay falls back in turn from the clip length, to the layer-0 animator state length,
		// to 1.4 seconds, each used only when the previous is zero or less.
		if (chestSnowgiesClip != null)
		{
			wait = chestSnowgiesClip.length;
		}
		if (wait <= 0)
		{
			Animator chestSnowgiesAnimator = chestSnowgies1.GetComponent<Animator>();
			if (chestSnowgiesAnimator != null)
			{
				yield return new WaitForEndOfFrame();
				wait = chestSnowgiesAnimator.GetCurrentAnimatorStateInfo(0).length;
			}
		}
		if (wait <= 0)
		{
			wait = 1.4f;
		}
		yield return new WaitForSeconds (wait);
		chestSnowgies1.SetActive(false);
		if (chestSnowgies2 != null)
		{
			chestSnowgies2.SetActive(false);
		}
	}
}
