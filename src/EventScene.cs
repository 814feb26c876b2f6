using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the weekend event map of the scene "EventScene": its level pedestals (numbered by level)
/// and chest pedestals (RewardPedestal, numbered by the checkpoint level, i.e. the levels won
/// before it) and the player's indicator. A lost attempt first sends the player back to the last
/// collected checkpoint. After a won level the pedestal plays its completion animation and the
/// indicator moves on, to the chest reached if one is pending (which then opens) or to the next
/// level; after the chest it resumes to the next level. Collecting the last checkpoint completes
/// the event, which the player may then replay while it is replayable.
/// </summary>
public class EventScene : MonoBehaviour
{
	public static EventScene Instance { get; private set; }

	public Camera eventCamera;
	public EventUserIndicator userIndicator;

	EventPedestal[] pedestals;
	EventPedestal completedPedestal;

	WeekendEventSavegame Progress
	{
		get { return Singleton<EventsManager>.Instance.WeekendEvent.Progress; }
	}

	void Awake()
	{
		Instance = this;
		pedestals = FindObjectsOfType<EventPedestal>();
		int restart = Progress.checkpointsRewarded.Count > 0 ? Progress.checkpointsRewarded.Last() : 0;
		if (Progress.resetProgress && Progress.currentLevel != restart)
		{
			Progress.currentLevel = restart;
			Progress.levelWon = false;
			Progress.Save();
		}
	}

	IEnumerator Start()
	{
		Messenger.Broadcast<Camera>("LevelLoaded", eventCamera);
		userIndicator.Initialize(this);
		// The pedestals set themselves up in their own Start first.
		yield return null;
		if (Progress.levelWon && Progress.currentLevel > 0)
		{
			completedPedestal = GetLevelPedestal(Progress.currentLevel - 1);
			completedPedestal.PlayCompleteLevelAnimation();
			// Pedestals whose animation reports its own end call this earlier; the first call counts.
			Invoke("CompleteLevelAnimationFinished", completedPedestal.completedAnimationTime);
		}
		else
		{
			EventPedestal target = NextPedestal() ?? GetLevelPedestal(Progress.currentLevel - 1);
			if (target != null)
				userIndicator.StartAnimation(null, target);
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	public EventPedestal GetCheckPointPedestal(int level)
	{
		return Array.Find(pedestals, p => p is RewardPedestal && p.number == level);
	}

	EventPedestal GetLevelPedestal(int number)
	{
		return Array.Find(pedestals, p => !(p is RewardPedestal) && p.number == number);
	}

	/// <summary>
	/// The chest at the current level while its prizes are pending, else the current level.
	/// </summary>
	EventPedestal NextPedestal()
	{
		EventPedestal chest = GetCheckPointPedestal(Progress.currentLevel);
		return chest != null && !Progress.checkpointsRewarded.Contains(Progress.currentLevel) ? chest : GetLevelPedestal(Progress.currentLevel);
	}

	public void CompleteLevelAnimationFinished()
	{
		if (completedPedestal == null)
			return;
		EventPedestal from = completedPedestal;
		completedPedestal = null;
		userIndicator.CompleteLevelAnimationFinished();
		// After the last level with no chest the indicator stays where it is.
		EventPedestal to = NextPedestal() ?? from;
		to.reachable = to != from;
		userIndicator.StartAnimation(from, to);
	}

	public void MoveIndicatorAnimationFinished(EventPedestal fromPedestal, EventPedestal toPedestal)
	{
		if (Progress.levelWon)
		{
			Progress.levelWon = false;
			Progress.Save();
		}
		RewardPedestal chest = toPedestal as RewardPedestal;
		if (chest != null && chest.number == Progress.currentLevel)
			chest.Open();
	}

	/// <summary>
	/// Called once the prizes of the chest reached are collected.
	/// </summary>
	public void ResumePlayerAnimation()
	{
		WeekendEvent weekendEvent = Singleton<EventsManager>.Instance.WeekendEvent;
		if (weekendEvent.EventCompleted)
		{
			Singleton<SaveManager>.Instance.User.SetEventCompleted(weekendEvent.id);
			Singleton<SaveManager>.Instance.SaveUser();
			EventMapUIController.Instance.ShowEventCompletedPopover(replay =>
			{
				if (replay && weekendEvent.replayable)
				{
					weekendEvent.Progress.Delete();
					Overlay.Instance.LoadLevel(AppConfig.EVENT_SCENE, weekendEvent.scenesAssetBundle.name);
				}
			});
			return;
		}
		EventPedestal from = GetCheckPointPedestal(Progress.currentLevel), to = GetLevelPedestal(Progress.currentLevel);
		if (from != null && to != null)
			userIndicator.ResumeAnimation(from, to);
	}
}
