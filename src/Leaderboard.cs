using System;
using System.Collections.Generic;
using System.Linq;
using ElmeNex.Interfaces.Facebook;
using UnityEngine;

/// <summary>
/// Friends rankings built from the friends' progress the backend returned after sign-in, plus the
/// player's own saved scores. Sends "LeaderboardLoaded" each time the friends' progress arrives.
/// </summary>
public class Leaderboard : Singleton<Leaderboard>
{
	public Texture2D defaultAvatar;

	public FriendBeatenData FriendBeatenData { get; set; }

	void Awake()
	{
		Init();
	}

	public void Init()
	{
		FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= OnFriendsScoresReceived;
		FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent += OnFriendsScoresReceived;
	}

	public override void OnDestroy()
	{
		FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent -= OnFriendsScoresReceived;
		base.OnDestroy();
	}

	void OnFriendsScoresReceived()
	{
		Messenger.Broadcast("LeaderboardLoaded");
	}

	/// <summary>
	/// Everyone with a recorded score on the level, best first; on equal scores friends stay above
	/// the player, who must pass them to rank higher.
	/// </summary>
	public void GetLeaderboardByLevel(int codifiedIndex, Action<List<LeaderboardElement>> callback)
	{
		List<LeaderboardElement> elements = new List<LeaderboardElement>();
		FrozenUser user = Singleton<SaveManager>.Instance.User;
		foreach (FrozenUserProgress progress in FrozenPeggleFacebookManager.FriendsScores)
		{
			if (progress.FBUserID == user.FBUserID || progress.GetScore(codifiedIndex) < 0)
				continue;
			FacebookUser friend = FacebookManager.Instance.GetFriendData(progress.FBUserID);
			elements.Add(new LeaderboardElement
			{
				FBUserID = progress.FBUserID,
				FirstName = friend != null ? friend.FirstName : string.Empty,
				Score = progress.GetScore(codifiedIndex),
				Avatar = friend != null ? friend.Avatar : null
			});
		}
		if (user.GetScore(codifiedIndex) >= 0)
		{
			elements.Add(new LeaderboardElement
			{
				FBUserID = user.FBUserID,
				FirstName = string.IsNullOrEmpty(user.FirstName) ? "Player" : user.FirstName,
				Score = user.GetScore(codifiedIndex),
				Avatar = user.Avatar
			});
		}
		callback(elements.OrderByDescending(element => element.Score).ToList());
	}

	/// <summary>
	/// The friend's MaxLevel (one past the highest main-branch level won), or -1 when the friend's
	/// progress is unknown.
	/// </summary>
	public int GetMaxLevel(string fbId)
	{
		FrozenUserProgress progress = FrozenPeggleFacebookManager.FriendsScores.Find(p => p.FBUserID == fbId);
		return progress != null ? progress.MaxLevel : -1;
	}
}
