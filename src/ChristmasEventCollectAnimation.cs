using System;
using System.Collections;
using Facebook.Unity;
using ElmeNex.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the event finale. Five presents fly to their slots and open together to show the last
/// checkpoint's five prizes. The reward is granted only when Collect is called.
/// </summary>
public class ChristmasEventCollectAnimation : MonoBehaviour
{
	public Transform presentTarget1;

	public Transform presentTarget2;

	public Transform presentTarget3;

	public Transform presentTarget4;

	public Transform presentTarget5;

	public Animator present1;

	public Animator present2;

	public Animator present3;

	public Animator present4;

	public Animator present5;

	public PrizeElement prizeElement1;

	public PrizeElement prizeElement2;

	public PrizeElement prizeElement3;

	public PrizeElement prizeElement4;

	public PrizeElement prizeElement5;

	public GameObject OpenedElements;

	public Text Message;

	public GameObject[] deactivateOnAnim;

	protected int presentsArrived;

	protected bool hasBeenCollected;

	protected Treasure TreasureOpened;

	public void StartAnimation()
	{
		StartCoroutine(AnimationCoroutine());
	}

	private IEnumerator AnimationCoroutine()
	{
		GameObject[] array = deactivateOnAnim;
		foreach (GameObject go in array)
		{
			if (go != null)
			{
				go.SetActive(value: false);
			}
		}
		present1.SetTrigger("Idle");
		present2.SetTrigger("Idle");
		present3.SetTrigger("Idle");
		present4.SetTrigger("Idle");
		present5.SetTrigger("Idle");
		StartCoroutine(PresentFlyTo(present1, presentTarget1, 1f));
		yield return new WaitForSeconds(0.2f);
		StartCoroutine(PresentFlyTo(present2, presentTarget2, 0.9f));
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(PresentFlyTo(present3, presentTarget3, 0.7f));
		yield return new WaitForSeconds(0.2f);
		StartCoroutine(PresentFlyTo(present4, presentTarget4, 0.6f));
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(PresentFlyTo(present5, presentTarget5, 0.5f));
		PersistentSingleton<Overlay>.Instance.Show();
		// Each PresentFlyTo increments presentsArrived when it lands, so this waits for all five.
		// The counter is only ever increased here.
		while (presentsArrived < 5)
		{
			yield return null;
		}
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestOpens);
		yield return new WaitForSeconds(0.5f);
		present1.Play("Open");
		present2.Play("Open");
		present3.Play("Open");
		present4.Play("Open");
		present5.Play("Open");
		yield return new WaitForSeconds(0.7f);
		// Prizes come from the last checkpoint and are read at indexes 0 to 4, so it must hold at
		// least five prizes or this throws IndexOutOfRangeException.
		TreasureElement[] prizes = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Last().GetPrizes();
		prizeElement1.Init(prizes[0].name, prizes[0].quantity);
		prizeElement2.Init(prizes[1].name, prizes[1].quantity);
		prizeElement3.Init(prizes[2].name, prizes[2].quantity);
		prizeElement4.Init(prizes[3].name, prizes[3].quantity);
		prizeElement5.Init(prizes[4].name, prizes[4].quantity);
		yield return new WaitForSeconds(1f);
		Message.text = Singleton<Localization>.Instance.Get("check_point_rewards");
		OpenedElements.SetActive(value: true);
	}

	private IEnumerator PresentFlyTo(Animator present, Transform targetTransform, float travelTime)
	{
		// Reparenting first makes the target the local origin. Lerping to zero position, unit
		// scale and identity rotation then lands the present exactly on its slot.
		present.transform.SetParent(targetTransform);
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestTravels);
		AnimationCurve animCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		float time = 0f;
		Vector3 startPos = present.transform.localPosition;
		Vector3 startScale = present.transform.localScale;
		Quaternion startRot = present.transform.localRotation;
		while (time < travelTime)
		{
			yield return null;
			time += Time.deltaTime;
			present.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, animCurve.Evaluate(time / travelTime));
			present.transform.localScale = Vector3.Lerp(startScale, Vector3.one, animCurve.Evaluate(time / travelTime));
			present.transform.localRotation = Quaternion.Lerp(startRot, Quaternion.identity, animCurve.Evaluate(time / travelTime));
		}
		// The last frame can stop short of or past travelTime, so position and scale are snapped
		// to their final values.
		present.transform.localPosition = Vector3.zero;
		present.transform.localScale = Vector3.one;
		presentsArrived++;
	}

	public void Collect()
	{
		// The overlay is hidden on every call, but hasBeenCollected grants the reward only once
		// per instance.
		PersistentSingleton<Overlay>.Instance.Hide();
		if (!hasBeenCollected)
		{
			hasBeenCollected = true;
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);
			// The player id is empty when the user is not logged in to Facebook.
			string player_id = ((!FrozenPeggleFacebookManager.IsUserLogged) ? string.Empty : Singleton<SaveManager>.Instance.User.FBUserID);
			// The callback records the checkpoint as rewarded, clears levelWon, saves progress and
			// logs analytics.
			GiveEventCheckpointReward(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel, Singleton<EventsManager>.Instance.WeekendEvent.checkpoints, delegate(EventFFF2CheckPoint checkPoint, int index)
			{
				TreasureOpened = new Treasure("EventChest", 0, 0, checkPoint.GetPrizes(), "check_point_rewards");
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Add(Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel);
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.levelWon = false;
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.Save();
				string analyticsContext = Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext();
				if (TreasureOpened.GetCoins() > 0)
				{
					Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(player_id, TreasureOpened.GetCoins(), "chest_unlocked", 1, analyticsContext, "earn", Singleton<SaveManager>.Instance.User.Coins, "none", checkPoint.level, "coins");
				}
				Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "challenge_reward_" + index, string.Empty, string.Empty, checkPoint.level, string.Empty);
				// A reference match with the last checkpoint marks the whole event as completed.
				if (checkPoint == Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Last())
				{
					Singleton<AnalyticsManager>.Instance.GameAction(analyticsContext, "event_complete", string.Empty, string.Empty, Singleton<SaveManager>.Instance.User.EventCompletedTimes(Singleton<EventsManager>.Instance.WeekendEvent.id), string.Empty);
				}
			});
			StartCoroutine(HideElements());
		}
	}

	/// <summary>
	/// Grants the prizes of the first checkpoint whose level equals currentLevel, saves, then calls
	/// back with its 1-based position. The third checkpoint gives index 3, logged as
	/// "challenge_reward_3". With no match nothing is granted and the callback is not called.
	/// </summary>
	private void GiveEventCheckpointReward(int currentLevel, EventFFF2CheckPoint[] checkPoints, Action<EventFFF2CheckPoint, int> onRewardGiven)
	{
		int num = 0;
		foreach (EventFFF2CheckPoint eventFFF2CheckPoint in checkPoints)
		{
			num++;
			if (eventFFF2CheckPoint.level != currentLevel)
			{
				continue;
			}
			TreasureElement[] prizes = eventFFF2CheckPoint.GetPrizes();
			foreach (TreasureElement treasureElement in prizes)
			{
				Singleton<SaveManager>.Instance.User.IncreaseProperty(treasureElement.name, treasureElement.quantity);
			}
			Singleton<SaveManager>.Instance.SaveUser();
			if (onRewardGiven != null)
			{
				onRewardGiven(eventFFF2CheckPoint, num);
			}
			break;
		}
	}

	private IEnumerator HideElements()
	{
		StartCoroutine(HideElement(present1));
		StartCoroutine(HideElement(present2));
		StartCoroutine(HideElement(present3));
		StartCoroutine(HideElement(present4));
		StartCoroutine(HideElement(present5));
		prizeElement1.gameObject.SetActive(value: false);
		prizeElement2.gameObject.SetActive(value: false);
		prizeElement3.gameObject.SetActive(value: false);
		prizeElement4.gameObject.SetActive(value: false);
		prizeElement5.gameObject.SetActive(value: false);
		OpenedElements.SetActive(value: false);
		// One second covers the 0.5 s shrink before the player animation resumes.
		yield return new WaitForSeconds(1f);
		EventScene.Instance.ResumePlayerAnimation();
	}

	private IEnumerator HideElement(Animator present)
	{
		// This searches this object's hierarchy, not the present's. GetComponentsInChildren skips
		// inactive objects by default.
		ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particleSystem in componentsInChildren)
		{
			particleSystem.gameObject.SetActive(value: false);
		}
		AnimationCurve animCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		float time = 0f;
		Vector3 startScale = present.transform.localScale;
		while (time < 0.5f)
		{
			yield return null;
			time += Time.deltaTime;
			present.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, animCurve.Evaluate(time / 0.5f));
		}
		present.transform.localScale = Vector3.zero;
	}
}
