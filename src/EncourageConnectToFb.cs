using System;
using System.Collections.Generic;

/// <summary>
/// The coin reward for the first sign-in. Config: {"active": bool, "goldCoinsReward": int}; null
/// or inactive offers nothing. The claim is kept in the account's user prefs, so an account gets
/// the reward once.
/// </summary>
public class EncourageConnectToFb
{
	const string CLAIMED_PREF = "ConnectFbRewardClaimed";

	bool active;
	int goldCoinsReward;

	public EncourageConnectToFb(Dictionary<string, object> config)
	{
		object value;
		if (config == null)
			return;
		active = config.TryGetValue("active", out value) && (bool)value;
		if (config.TryGetValue("goldCoinsReward", out value))
			goldCoinsReward = Convert.ToInt32(value);
	}

	/// <summary>
	/// Whether to invite the player to sign in for the reward: it is on, unclaimed, and the player
	/// is signed out.
	/// </summary>
	public bool Show()
	{
		return GiveReward() && !FrozenPeggleFacebookManager.IsUserLogged;
	}

	/// <summary>
	/// Whether the signed-in account is still owed the reward.
	/// </summary>
	public bool GiveReward()
	{
		return active && goldCoinsReward > 0 && Singleton<SaveManager>.Instance.User.GetIntUserPref(CLAIMED_PREF, 0) == 0;
	}

	public void ClaimReward()
	{
		Singleton<SaveManager>.Instance.User.SetIntUserPref(CLAIMED_PREF, 1);
		Singleton<SaveManager>.Instance.User.Coins += goldCoinsReward;
		Singleton<SaveManager>.Instance.SaveUser();
	}

	public int GetGoldCoinsReward()
	{
		return goldCoinsReward;
	}
}
