using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The reward wheel and its key chests. A spin is free once the user's WheelTime (seconds from
/// AppConfig.baseDate) has come, and each spin moves WheelTime SpinWaitTime seconds ahead; before
/// that a spin can be bought ("wheelSpin" coins) or earned with the rewarded video. A spin draws
/// its keys from KeysDistribution, weighted by the profile of how the spin was got (Free,
/// Premium = bought, Ads = video): one weight per KeysDistribution entry.
/// </summary>
public class WheelManager : Singleton<WheelManager>
{
	const string VIDEO = "WheelAttempt";

	public bool Active;
	public int SpinWaitTime;
	public bool WatchVideoAds;
	public List<int> FreeProfiles;
	public List<int> PremiumProfiles;
	public List<int> AdsProfiles;
	public List<int> KeysDistribution;
	public Dictionary<string, WheelChest> WheelChests;

	List<int> spinProfiles;
	Action onVideoRewarded;

	FrozenUser User
	{
		get { return Singleton<SaveManager>.Instance.User; }
	}

	int Now
	{
		get { return Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate; }
	}

	public bool SpinAvailable
	{
		get { return Now >= User.WheelTime; }
	}

	public bool CanWatchVideo
	{
		get { return WatchVideoAds && !SpinAvailable; }
	}

	public string SecondsForNextSpinFormatted()
	{
		TimeSpan wait = TimeSpan.FromSeconds(Mathf.Max(0, User.WheelTime - Now));
		return string.Format("{0:00}:{1:00}:{2:00}", (int)wait.TotalHours, wait.Minutes, wait.Seconds);
	}

	/// <summary>
	/// Gives the keys of one spin and starts the wait for the next free one. The tutorial's first
	/// spin gives the smallest amount that opens the silver chest (the tutorial's next step), or
	/// the largest.
	/// </summary>
	public int Spin()
	{
		int keys;
		if (User.GetIntProgressPref("WheelSpinTutorial", 0) == 0)
		{
			User.SetIntProgressPref("WheelSpinTutorial", 1);
			int needed = WheelChests["silver"].KeysCost - User.Keys;
			keys = KeysDistribution.Any(k => k >= needed) ? KeysDistribution.Where(k => k >= needed).Min() : KeysDistribution.Max();
		}
		else
		{
			List<int> weights = spinProfiles ?? FreeProfiles;
			keys = KeysDistribution[Enumerable.Range(0, KeysDistribution.Count).RandomWeighted(i => i < weights.Count ? weights[i] : 0)];
		}
		spinProfiles = null;
		User.Keys += keys;
		User.WheelTime = Now + SpinWaitTime;
		Singleton<SaveManager>.Instance.SaveUser();
		return keys;
	}

	public bool ChestCanBeOpened(string chestKey)
	{
		return User.Keys >= WheelChests[chestKey].KeysCost;
	}

	/// <summary>
	/// Pays the chest's keys and gives one of its prizes at random (lives past the maximum come as
	/// coins); null when the keys don't reach.
	/// </summary>
	public WheelChestElem OpenChest(string chestKey)
	{
		if (!ChestCanBeOpened(chestKey))
		{
			return null;
		}
		WheelChest chest = WheelChests[chestKey];
		KeyValuePair<FrozenUserProperty, int> prize = chest.Prizes.ElementAt(UnityEngine.Random.Range(0, chest.Prizes.Count));
		User.Keys -= chest.KeysCost;
		User.IncreaseProperty(prize.Key, prize.Value, true);
		User.SetIntProgressPref("WheelChestTutorial", 1);
		Singleton<SaveManager>.Instance.SaveUser();
		Messenger.Broadcast("RefreshKeys");
		return new WheelChestElem { Elem = prize.Key, Quantity = prize.Value };
	}

	public void BuySpin(Action onBought)
	{
		// The popover shows the plain price, so no deal is checked.
		Singleton<InAppsManager>.Instance.BuyWithVirtualCoin("wheelSpin", inApp => GrantSpin(PremiumProfiles, onBought), null, true, false);
	}

	public void WatchVideo(Action onRewarded)
	{
		onVideoRewarded = onRewarded;
		Singleton<AdsManager>.Instance.OnVideoShouldReward -= OnVideoShouldReward;
		Singleton<AdsManager>.Instance.OnVideoShouldReward += OnVideoShouldReward;
		if (!Singleton<AdsManager>.Instance.ShowVideo(VIDEO))
		{
			Singleton<AdsManager>.Instance.OnVideoShouldReward -= OnVideoShouldReward;
		}
	}

	void OnVideoShouldReward(string video)
	{
		if (video == VIDEO)
		{
			Singleton<AdsManager>.Instance.OnVideoShouldReward -= OnVideoShouldReward;
			GrantSpin(AdsProfiles, onVideoRewarded);
			Singleton<SaveManager>.Instance.SaveUser();
		}
	}

	void GrantSpin(List<int> profiles, Action callback)
	{
		spinProfiles = profiles;
		User.WheelTime = Now;
		if (callback != null)
		{
			callback();
		}
	}
}
