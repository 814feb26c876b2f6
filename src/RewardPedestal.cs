/*
 * Chest pedestal on the event map that opens when the player stands on its level and otherwise
 * shows its reward list. Opening waits animatorDelay, plays the chest animation, then waits until
 * OpenAnimationFinished is called. After popoverDelay it shows the checkpoint popover, and closing
 * that popover resumes the player and may hide the chest.
 */
using System.Collections;
using UnityEngine;
using ElmeNex;

public class RewardPedestal : EventPedestal
{
	public bool hideAfterOpened;

	public float animatorDelay = 0.3f;
	public float popoverDelay = 0.3f;

	protected bool openAnimationFinished;

	public override void Start()
	{
		// A level below number keeps the chest clickable, and a level equal to number leaves it
		// visible but not clickable. A passed level or no event makes it inert and hides it when
		// hideAfterOpened is set.
		if (Singleton<EventsManager>.Instance.WeekendEvent != null && Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel <= number)
			this.interactable = Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel < number;
		else
		{
			this.interactable = false;

			if(hideAfterOpened)
				gameObject.SetActive(false);
		}

		if(this.indicatorParent == null)
			this.indicatorParent = this.transform;
	}

	public override void OnClick()
	{
		if(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == number)
		{
			Open();
		}
		else if (!Overlay.Instance.IsShowed)
		{
			// Open NEW POPOVER
			EventMapUIController.Instance.ShowRewardsPopover(number);
		}
	}

	public virtual void Open()
	{
		// si estás en un nivel intermedio que ya ha sido abierto...
		if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Contains(number))
			return;

		StartCoroutine(OpenCoroutine());
	}

	public void OpenAnimationFinished()
	{
		this.openAnimationFinished = true;
	}

	protected virtual IEnumerator OpenCoroutine()
	{
		yield return new WaitForSeconds(animatorDelay);

		if (animator != null)
		{
			animator.enabled = true;

            animator.Play("OpenChestEvent");
        }

		while (animator != null && !openAnimationFinished)
			yield return null;

		yield return new WaitForSeconds(popoverDelay);

		EventMapUIController.Instance.ShowCheckPointPopover(delegate()
		{
			EventScene.Instance.ResumePlayerAnimation();

			if(hideAfterOpened)
				gameObject.SetActive(false);
		});
	}
}
