using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popover of the progress event on the map: the event's title and text and the prizes of one
/// checkpoint (Show(checkPoint)) or, for the event's own popover (Show()), of every checkpoint.
/// Closing the event's own popover plays the map's progress event animation.
/// </summary>
public class ProgressEventPopover : Popover
{
	public Text title;
	public Text text;
	public UserPropertyItem rewardItem;
	public GameObject itemsParent;
	public GameObject animationParticles;

	protected EventFFF2CheckPoint _checkPoint;

	public override void Show()
	{
		base.Show();
		RefreshData();
	}

	public void Show(EventFFF2CheckPoint checkPoint)
	{
		_checkPoint = checkPoint;
		Show();
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && IsShowed && !UIController.Instance.alertsLoadingPopover.IsShowed)
			ClosePopover();
	}

	public void ClosePopover()
	{
		UIController.PopoverAction(false, Hide, UISound.CANCEL);
		if (_checkPoint == null)
			MapController.instance.PlayProgressEventAnimation(animationParticles);
	}

	protected virtual void RefreshData()
	{
		ProgressEvent progressEvent = Singleton<EventsManager>.Instance.ProgressEvent;
		title.text = Singleton<Localization>.Instance.Get(progressEvent.name);
		text.text = Singleton<Localization>.Instance.Get(progressEvent.desc);

		// Prizes of one type are summed, pre-level fireballs count as fireballs, and hidden prizes
		// show as a single unknown item.
		Dictionary<FrozenUserProperty, int> items = new Dictionary<FrozenUserProperty, int>();
		foreach (EventFFF2CheckPoint checkPoint in progressEvent.checkpoints)
		{
			if (_checkPoint != null && checkPoint != _checkPoint)
				continue;
			foreach (TreasureElement element in checkPoint.GetPrizes())
			{
				FrozenUserProperty type = element.hidden ? FrozenUserProperty.None : element.name == FrozenUserProperty.FireballPreLevelPowerUps ? FrozenUserProperty.FireballPowerUps : element.name;
				int quantity;
				items.TryGetValue(type, out quantity);
				items[type] = element.hidden ? 0 : quantity + element.quantity;
			}
		}

		for (int i = itemsParent.transform.childCount - 1; i >= 0; i--)
			Destroy(itemsParent.transform.GetChild(i).gameObject);
		foreach (KeyValuePair<FrozenUserProperty, int> item in items)
		{
			UserPropertyItem newItem = Instantiate(rewardItem, itemsParent.transform, false);
			newItem.Customize(item.Key, item.Value);
		}
	}
}
