using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grants the current checkpoint's rewards directly, without the present animation.
/// </summary>
public class CheckpointPopover : EventPopover
{
	[Serializable]
	public class CheckpointChestImage
	{
		public Sprite chestBase;

		public Sprite chestLid;

		public int number;
	}

	public CheckpointChestImage[] chestImages;

	public Image chestBase;

	public Image chestLid;

	private Action _onRewardCollectedCallback;

	public void Show(Action onRewardCollectedCallback = null)
	{
		_onRewardCollectedCallback = onRewardCollectedCallback;
		base.Show();
		// With no chest images, the sprites stay as set in the scene.
		if (chestImages.Length <= 0)
		{
			return;
		}
		CheckpointChestImage[] array = chestImages;
		foreach (CheckpointChestImage checkpointChestImage in array)
		{
			// There is no break, so if several entries match, the last one wins.
			if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == checkpointChestImage.number)
			{
				chestBase.sprite = checkpointChestImage.chestBase;
				chestLid.sprite = checkpointChestImage.chestLid;
			}
		}
	}

	protected override void RefreshData()
	{
		if (title != null)
		{
			title.text = Singleton<Localization>.Instance.Get("check_point");
		}
		if (text1 != null)
		{
			text1.text = Singleton<Localization>.Instance.Get("check_point_rewards");
		}
		if (text2 != null)
		{
			text2.text = Singleton<Localization>.Instance.Get(Singleton<EventsManager>.Instance.WeekendEvent.collectText);
		}
		InstantiateRewards(Singleton<EventsManager>.Instance.WeekendEvent, Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel, true);
	}

	public void CollectReward()
	{
		// This is the 1-based checkpoint position used in "challenge_reward_N".
		int num = 0;
		EventFFF2CheckPoint[] checkpoints = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints;
		foreach (EventFFF2CheckPoint eventFFF2CheckPoint in checkpoints)
		{
			num++;
			if (eventFFF2CheckPoint.level != Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel)
			{
				continue;
			}
			int num2 = 0;
			TreasureElement[] prizes = eventFFF2CheckPoint.GetPrizes();
			foreach (TreasureElement item in prizes)
			{
				Singleton<SaveManager>.Instance.User.IncreaseProperty(item.name, item.quantity);
				// Only coins are summed for the currency event. Other prizes are granted but not
				// reported there.
				if (item.name == FrozenUserProperty.Coins)
				{
					num2 += item.quantity;
				}
			}
			Singleton<SaveManager>.Instance.SaveUser();
			Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Add(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel);
			Singleton<EventsManager>.Instance.WeekendEvent.Progress.levelWon = false;
			Singleton<EventsManager>.Instance.WeekendEvent.Progress.Save();
			string analyticsContext = Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext();
			if (num2 > 0)
			{
				string player_id = ((!FrozenPeggleFacebookManager.IsUserLogged) ? string.Empty : Singleton<SaveManager>.Instance.User.FBUserID);
				Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, num2, "challenge_reward", 1, analyticsContext, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", eventFFF2CheckPoint.level, "coins");
			}
			Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "challenge_reward_" + num, string.Empty, string.Empty, eventFFF2CheckPoint.level, string.Empty);
			if (eventFFF2CheckPoint == Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Last())
			{
				Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "event_complete", string.Empty, string.Empty, Singleton<SaveManager>.Instance.User.EventCompletedTimes(Singleton<EventsManager>.Instance.WeekendEvent.id), string.Empty);
			}
			break;
		}
		// This runs even when no checkpoint matches, so the popover closes and the callback fires
		// without a reward.
		UIController.PopoverAction(false, base.Hide, UISound.CLICK);
		if (_onRewardCollectedCallback != null)
		{
			_onRewardCollectedCallback();
			// Cleared after one call so a later collect does not repeat it.
			_onRewardCollectedCallback = null;
		}
	}
}
