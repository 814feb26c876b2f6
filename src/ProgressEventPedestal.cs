using System.Collections;
using UnityEngine;

/// <summary>
/// Pedestal of a progress event checkpoint, on the map node after the checkpoint's level. A tap
/// shows the checkpoint's prizes. When the player reaches the checkpoint, Open plays the opening,
/// gives the prizes through the chest screen and hands the node back to its level button.
/// </summary>
public class ProgressEventPedestal : ResizableMapButton
{
	public float openTime = 1f;

	[HideInInspector]
	public EventFFF2CheckPoint checkPoint;

	protected override void Start()
	{
		base.Start();
		interactable = true;
	}

	public override bool OnClick(bool ignoreBlock = false)
	{
		if (!base.OnClick(ignoreBlock) || Overlay.Instance.IsShowed)
			return false;

		MapUIController.Instance.ShowProgressEventCheckPointPopover(checkPoint);
		return true;
	}

	public void Open(Transform levelButton)
	{
		StartCoroutine(OpenCoroutine(levelButton));
	}

	private IEnumerator OpenCoroutine(Transform levelButton)
	{
		interactable = false;
		Animator animator = GetComponent<Animator>();
		if (animator != null)
			animator.SetTrigger("Open");
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestOpens);
		yield return new WaitForSeconds(openTime);

		TreasureChestController.instance.TreasureOpened = new Treasure("EventChest", 0, checkPoint.level, checkPoint.GetPrizes(), "check_point_rewards");
		TreasureChestController.instance.Show();
		levelButton.gameObject.SetActive(true);
		MapController.blockMapButtons = false;
		Destroy(gameObject);
	}
}
