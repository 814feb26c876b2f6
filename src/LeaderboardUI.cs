/*
 * Builds a scrollable friends' score ranking for the selected level and, after a won game,
 * animates the player's row climbing past the entries it now beats. Load and
 * LoadEndLevelLeaderboard both clear the old rows, fetch entries asynchronously and create one row
 * per entry under content, recording the player's position. The static last-data list and
 * last-score value carry the ranking and the player's previous score from the level-start fetch to
 * the end-of-level fetch, even across instances. LoadEndLevelLeaderboard must run before
 * StartLeaderboardAnimation, because ClimbToTop reads the animatedLeaderboardData list that only
 * it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
	public GameObject leaderboardElement;

	public Transform content;

	private GameObject[] leaderboardRows;

	private List<LeaderboardElement> animatedLeaderboardData;

	/// <summary>
	/// Static, so the ranking fetched when a level is opened is still there when the end-of-level
	/// board compares the new best score against it.
	/// </summary>
	private static List<LeaderboardElement> _lastLeaderboardData;

	/// <summary>
	/// The player's score before the new best, written only when LoadEndLevelLeaderboard finds a
	/// higher maxScore; ClimbToTop starts the count-up and picks the starting row from it.
	/// </summary>
	private static int _lastPlayerScore;

	private ScrollRect _scrollRect;

	/// <summary>
	/// One-based rank of the player's row, or 0 when the player is not in the list.
	/// </summary>
	private int playerPos;

	private float animationStayTime = 0.35f;

	private float animationMoveTime = 0.2f;

	/// <summary>
	/// Starts at -1 so the first Load always fetches, whatever level number is passed.
	/// </summary>
	private int lastLevelLoaded = -1;

	public ScrollRect ScrollRect
	{
		get
		{
			if (_scrollRect == null)
			{
				_scrollRect = GetComponent<ScrollRect>();
			}
			return _scrollRect;
		}
	}

	public void Load(int levelToLoad, bool forceRefresh = false)
	{
		// Repeated calls for the same level reuse the rows already built unless a refresh is
		// forced.
		if (!forceRefresh && levelToLoad == lastLevelLoaded)
		{
			return;
		}
		lastLevelLoaded = levelToLoad;
		// Old rows are destroyed before the fetch so the callback's rows never mix with the
		// previous level's.
		EraseLeaderboard();
		Singleton<Leaderboard>.Instance.GetLeaderboardByLevel(Level.Instance.SelectedLevel.codifiedIndex, delegate(List<LeaderboardElement> elements)
		{
			leaderboardRows = new GameObject[elements.Count];
			_lastLeaderboardData = elements;
			playerPos = 0;
			for (int i = 0; i < elements.Count; i++)
			{
				leaderboardRows[i] = UnityEngine.Object.Instantiate(this.leaderboardElement);
				if (leaderboardRows[i] != null)
				{
					// Instantiate gives the row a root transform, so it is reparented under
					// content and its local transform is reset before the layout places it.
					leaderboardRows[i].transform.SetParent(content);
					leaderboardRows[i].transform.localScale = Vector3.one;
					leaderboardRows[i].transform.localRotation = Quaternion.identity;
					leaderboardRows[i].transform.localPosition = Vector3.zero;
					leaderboardRows[i].GetComponent<LeaderboardElementUI>().SetLeaderboardElement(elements[i], i);
				}
				if (elements[i].FBUserID == Singleton<SaveManager>.Instance.User.FBUserID)
				{
					// Stored one-based, so SetScroll can take 0 to mean "not found".
					playerPos = i + 1;
				}
			}
		});
	}

	public void SetScroll()
	{
		ScrollRect.enabled = false;
		// Counts rows below the player (Length minus the one-based rank minus one), remaps it with
		// source range 0 to Length-4 onto 0 to 1 and clamps it. In a Unity ScrollRect, 1 is the
		// top. With no rows it stays at the top. Dragging is turned off and is enabled again only
		// by ClimbToTop.
		ScrollRect.verticalNormalizedPosition = ((leaderboardRows == null) ? 1f : Mathf.Clamp01(MathUtils.Remap(leaderboardRows.Length - (playerPos + 1), 0f, leaderboardRows.Length - 4, 0f, 1f)));
	}

	public void LoadEndLevelLeaderboard()
	{
		bool newMaxScore = false;
		// int.MaxValue marks "not in the list", so the later "improved rank" test fails when the
		// player is missing from either fetch.
		int playerLastPos = int.MaxValue;
		int playerNewPos = int.MaxValue;
		FriendBeatenData challengeData = null;
		if (GameMode.GameWon())
		{
			bool playerFound = false;
			if (_lastLeaderboardData != null)
			{
				for (int i = 0; i < _lastLeaderboardData.Count; i++)
				{
					if (Singleton<SaveManager>.Instance.User.FBUserID == _lastLeaderboardData[i].FBUserID)
					{
						playerLastPos = i;
						playerFound = true;
						// A new best is detected only when the cached score is below the level's
						// maxScore. The cached entry is then raised to the new score so later
						// reads of the cache see it.
						if (_lastLeaderboardData[i].Score < Level.Instance.SelectedLevel.maxScore)
						{
							_lastPlayerScore = _lastLeaderboardData[i].Score;
							_lastLeaderboardData[i].Score = Level.Instance.SelectedLevel.maxScore;
							newMaxScore = true;
						}
						break;
					}
				}
			}
			if (!playerFound)
			{
				// A player absent from the old ranking counts as a new best; _lastPlayerScore
				// keeps whatever value it already had.
				newMaxScore = true;
			}
		}
		EraseLeaderboard();
		Singleton<Leaderboard>.Instance.GetLeaderboardByLevel(Level.Instance.SelectedLevel.codifiedIndex, delegate(List<LeaderboardElement> elements)
		{
			leaderboardRows = new GameObject[elements.Count];
			if (newMaxScore)
			{
				for (int j = 0; j < elements.Count; j++)
				{
					if (Singleton<SaveManager>.Instance.User.FBUserID == elements[j].FBUserID)
					{
						playerNewPos = j;
						break;
					}
				}
				// The friend-beaten record is built only if the player's rank improved and the new
				// rank is not the last index of the old list, so an entry below can exist.
				if (_lastLeaderboardData != null && playerNewPos < playerLastPos && playerNewPos < _lastLeaderboardData.Count - 1)
				{
					int friendPos = -1;
					for (int k = playerNewPos + 1; k < elements.Count; k++)
					{
						// The first entry below the player with a non-empty user ID is taken as
						// the beaten friend. The search starts at playerNewPos+1, so any match is
						// at least 1 and the friendPos > 0 test only rejects "none found".
						if (!string.IsNullOrEmpty(elements[k].FBUserID))
						{
							friendPos = k;
							break;
						}
					}
					if (friendPos > 0)
					{
						challengeData = new FriendBeatenData
						{
							PlayerNewPos = playerNewPos + 1,
							FriendNewPos = friendPos + 1,
							Player = elements[playerNewPos],
							Friend = elements[friendPos]
						};
					}
				}
			}
			// Written on every call, so a null here clears a friend-beaten record left from an
			// earlier game.
			Singleton<Leaderboard>.Instance.FriendBeatenData = challengeData;
			playerPos = 0;
			for (int l = 0; l < elements.Count; l++)
			{
				leaderboardRows[l] = UnityEngine.Object.Instantiate(this.leaderboardElement);
				if (leaderboardRows[l] != null)
				{
					leaderboardRows[l].transform.SetParent(content);
					leaderboardRows[l].transform.localScale = Vector3.one;
					leaderboardRows[l].transform.localRotation = Quaternion.identity;
					leaderboardRows[l].transform.localPosition = Vector3.zero;
					leaderboardRows[l].GetComponent<LeaderboardElementUI>().SetLeaderboardElement(elements[l], l);
				}
				if (elements[l].FBUserID == Singleton<SaveManager>.Instance.User.FBUserID)
				{
					playerPos = l + 1;
				}
			}
			// The fresh ranking replaces the cache, and the same list object is shared with the
			// animation, which reorders it in place.
			_lastLeaderboardData = elements;
			animatedLeaderboardData = elements;
			if (newMaxScore)
			{
				(UIController.Instance.levelPopover as LevelPopoverLandscape).animateHighscores = true;
			}
		});
	}

	private void EraseLeaderboard()
	{
		// Stops ClimbToTop, AnimateSwap and ScrollFollowPlayer first, so none of them touches rows
		// destroyed below.
		StopAllCoroutines();
		if (leaderboardRows != null && leaderboardRows.Length > 0 && leaderboardRows[0] != null)
		{
			for (int i = 0; i < leaderboardRows.Length; i++)
			{
				UnityEngine.Object.Destroy(leaderboardRows[i]);
			}
			leaderboardRows = null;
		}
	}

	public void StartLeaderboardAnimation()
	{
		StartCoroutine(ClimbToTop());
	}

	private IEnumerator ClimbToTop()
	{
		// With no rows built there is nothing to animate.
		if (leaderboardRows == null || leaderboardRows.Length <= 0 || !(leaderboardRows[0] != null))
		{
			yield break;
		}
		ScrollRect.enabled = false;
		LeaderboardElement playerElement = null;
		int startingPos = 0;
		for (int j = 0; j < animatedLeaderboardData.Count; j++)
		{
			// The player is matched either by the literal first name "Player" or by the saved
			// user's ID; startingPos is their final index.
			if (animatedLeaderboardData[j].FirstName == "Player" || animatedLeaderboardData[j].FBUserID == Singleton<SaveManager>.Instance.User.FBUserID)
			{
				playerElement = animatedLeaderboardData[j];
				startingPos = j;
				break;
			}
		}
		if (playerElement == null)
		{
			yield break;
		}
		if (playerElement.Avatar == null)
		{
			playerElement.Avatar = Singleton<Leaderboard>.Instance.defaultAvatar;
		}
		int playerSiblingIndex = 0;
		// Scans from the bottom for the lowest row (index at least 1) whose score is still above
		// the old score; the player's row is moved there to replay the climb from the old
		// standing.
		for (int i = animatedLeaderboardData.Count - 1; i >= 1; i--)
		{
			if (animatedLeaderboardData[i].Score > _lastPlayerScore)
			{
				playerSiblingIndex = i;
				break;
			}
		}
		// Shortens per-row timing for long climbs. For a distance of 8 rows, 4/8 = 0.5, then
		// 1-(1-0.5)/2 = 0.75. A distance of 0 divides to infinity and clamps to 1. The result
		// always lies between 0.525 and 1.
		float durationModifier = Mathf.Clamp(4f / (playerSiblingIndex - startingPos), 0.05f, 1f);
		durationModifier = 1f - (1f - durationModifier) / 2f;
		StartCoroutine(ScrollFollowPlayer(ScrollRect, playerSiblingIndex, startingPos, animatedLeaderboardData.Count, 0.35f * durationModifier));
		int targetScore = playerElement.Score;
		// The player's entry is shown with the old score and moved to the starting index, and
		// every row is rebound, so the board first shows the pre-game order.
		playerElement.Score = _lastPlayerScore;
		animatedLeaderboardData.Remove(playerElement);
		animatedLeaderboardData.Insert(playerSiblingIndex, playerElement);
		for (int k = 0; k < animatedLeaderboardData.Count; k++)
		{
			if (leaderboardRows[k] != null)
			{
				leaderboardRows[k].GetComponent<LeaderboardElementUI>().SetLeaderboardElement(animatedLeaderboardData[k], k);
			}
		}
		LeaderboardElementUI playerUI = leaderboardRows[playerSiblingIndex].GetComponent<LeaderboardElementUI>();
		yield return new WaitForSeconds(0.5f);
		// With no rows to pass, the only count-up is the final one, which is given a fixed 1.5
		// seconds.
		float stepDuration = ((playerSiblingIndex != 0) ? (animationStayTime * durationModifier) : 1.5f);
		int startingScore = playerElement.Score;
		for (int i = playerSiblingIndex; i > 0; i--)
		{
			LeaderboardElement nextElement = animatedLeaderboardData[i - 1];
			int nextScore = nextElement.Score;
			// The climb stops at the first entry above that the new score does not reach.
			if (nextScore > targetScore)
			{
				break;
			}
			float t = 0f;
			while (t < stepDuration)
			{
				playerUI.score.text = playerElement.Score.ToString();
				// Adds a per-frame share of the gap from the last score to the next entry's score,
				// so each step takes about stepDuration. The score is snapped to the exact value
				// afterwards because the truncation to int loses part of each step.
				playerElement.Score += (int)((float)(nextScore - startingScore) / stepDuration * Time.deltaTime);
				yield return null;
				t += Time.deltaTime;
			}
			playerElement.Score = nextScore;
			playerUI.score.text = playerElement.Score.ToString();
			// Waits for the two row containers to trade places before the data behind them is
			// swapped.
			yield return StartCoroutine(AnimateSwap(playerUI, playerUI.transform.parent.GetChild(playerUI.transform.GetSiblingIndex() - 1).GetComponent<LeaderboardElementUI>(), animationMoveTime * durationModifier));
			startingScore = nextScore;
			// The beaten entry moves down one index in the list and both rows are rebound. The row
			// objects keep their order, so the player's widget becomes the row one index higher.
			animatedLeaderboardData.Remove(nextElement);
			animatedLeaderboardData.Insert(i, nextElement);
			leaderboardRows[i - 1].GetComponent<LeaderboardElementUI>().SetLeaderboardElement(animatedLeaderboardData[i - 1], i - 1);
			leaderboardRows[i].GetComponent<LeaderboardElementUI>().SetLeaderboardElement(animatedLeaderboardData[i], i);
			playerUI = leaderboardRows[i - 1].GetComponent<LeaderboardElementUI>();
		}
		while (playerElement.Score < targetScore)
		{
			playerUI.score.text = playerElement.Score.ToString();
			// At least 1 point per frame, so the loop ends even when the computed step truncates
			// to 0.
			playerElement.Score += Mathf.Max(1, (int)((float)(targetScore - startingScore) / stepDuration * Time.deltaTime));
			yield return null;
		}
		playerElement.Score = targetScore;
		playerUI.score.text = playerElement.Score.ToString();
		ScrollRect.enabled = true;
	}

	private IEnumerator AnimateSwap(LeaderboardElementUI up, LeaderboardElementUI down, float duration)
	{
		StartCoroutine(up.Climb(down.container.transform.position.y, duration));
		StartCoroutine(down.Fall(up.container.transform.position.y, duration));
		yield return new WaitForSeconds(duration);
	}

	private IEnumerator ScrollFollowPlayer(ScrollRect scrollRect, int startPos, int endPos, int posCount, float speed)
	{
		// Jumps to the scroll position of the row passed as startPos, waits a second, then moves
		// upward at speed per second. If the target is below the current position, the loop is
		// skipped and it jumps there.
		scrollRect.verticalNormalizedPosition = Mathf.Clamp01(MathUtils.Remap(posCount - startPos - 1, 0f, posCount - 4, 0f, 1f));
		yield return new WaitForSeconds(1f);
		float endScrollPos = Mathf.Clamp01(MathUtils.Remap(posCount - endPos - 1, 0f, posCount - 4, 0f, 1f));
		while (scrollRect.verticalNormalizedPosition < endScrollPos)
		{
			scrollRect.verticalNormalizedPosition += Time.deltaTime * speed;
			yield return null;
		}
		scrollRect.verticalNormalizedPosition = endScrollPos;
	}
}
