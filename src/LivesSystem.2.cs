/*
 * Tracks the player's lives, which are stored on SaveManager's user record, and refills one life
 * every lifeRefillTime seconds up to five. A coroutine started from Init checks once per second
 * and moves the stored WaitTime forward by one refill period for each life it grants. LoseLive
 * starts the refill clock only when a life is lost from a full count. An infinite-lives expiry
 * kept in PlayerPrefs blocks losses and switches the timer to count down to that expiry. Each
 * write to Lives raises OnLivesUpdate, and the "LivesUpdated" message raises it too.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LivesSystem : Singleton<LivesSystem>
{
	public event Action OnLivesUpdate;

	public int MaxLives
	{
		get
		{
			return 5;
		}
	}

	public int Lives
	{
		get
		{
			return SaveManager.Instance.User.Lives;
		}
		set
		{
			SaveManager.Instance.User.Lives = value;

			if (OnLivesUpdate != null)
				OnLivesUpdate();
		}
	}

	public long WaitTime
	{
		get {
			// A stored timestamp later than now is reported to analytics, reset to now and saved,
			// so the Min below caps the result at now.
			if(long.Parse(SaveManager.Instance.User.WaitTime) > TimeSeconds()) {
				AnalyticsManager.Instance.GameAction("LivesSystem.WaitTime", "crash", string.Empty, "WaitTime is greater than Now: " + SaveManager.Instance.User.WaitTime + " > " + TimeSeconds(), SaveManager.Instance.User.MaxLevel, SaveManager.Instance.User.FBUserID);
				SaveManager.Instance.User.WaitTime = TimeSeconds().ToString();
				SaveManager.Instance.SaveUser();
			}
			return Math.Min(long.Parse(SaveManager.Instance.User.WaitTime), TimeSeconds()); 
		}
		set { SaveManager.Instance.User.WaitTime = value.ToString(); }
	}

	public bool HasInfiteLives
	{
		get
		{
			// Infinite lives hold while the saved expiry, counted in seconds on the same base-date
			// clock, is not yet past.
			return PlayerPrefs.GetInt("infinite_lives_expiration", 0) >= AppConfig.Instance.TotalSecondsFromBaseDate;
		}
	}

	bool isInitialized = false;

	readonly string LIVES_KEY = "Lives";

	readonly string MAX_LIVES_KEY = "MaxLives";

	readonly string LIVES_TIME_KEY = "LivesTime";

	/// <summary>
	/// Seconds per refilled life, which is 1800 or 30 minutes.
	/// </summary>
	public int lifeRefillTime = 30 * 60;

	long time;
	int hours;

	void Awake()
	{
		Init();
	}

	public void Init()
	{
		// Repeat calls, such as Awake plus an explicit Init, would otherwise add the listener and
		// start the coroutine twice.
		if (isInitialized)
			return;

		isInitialized = true;

		Messenger.AddListener("LivesUpdated", OnLivesUpdatedCallback);

		Messenger.MarkAsPermanent("LivesUpdated");
		if (OnLivesUpdate != null)
			OnLivesUpdate();

		StartCoroutine(RefillByTime());
	}

	IEnumerator RefillByTime()
	{
		WaitForSeconds wait = new WaitForSeconds(1);

		while (true)
		{
			if (Lives >= MaxLives)
			{
				yield return wait;
				continue;
			}

			long _time = TimeSeconds();

			// WaitTime moves forward in whole periods instead of being set to now, so leftover
			// time carries over. With WaitTime 0 and now at 4000, two lives are added and WaitTime
			// becomes 3600, which leaves 400 seconds toward the next life.
			if (_time - WaitTime >= lifeRefillTime)
			{
				while (Lives < MaxLives && _time - WaitTime >= lifeRefillTime)
				{
					WaitTime += lifeRefillTime;

					AddLive();
				}

				SaveManager.Instance.SaveLocalUser();
			}

			yield return wait;
		}
	}

	void OnLivesUpdatedCallback()
	{
		if (OnLivesUpdate != null)
			OnLivesUpdate();
	}

	public long TimeSeconds()
	{
        return AppConfig.Instance.TotalSecondsFromBaseDate;

	}

	void AddLive()
	{
		if (Lives < MaxLives)
			Lives++;
	}

	public void AddLives(int livesToAdd)
	{
		Lives = Mathf.Clamp(Lives + livesToAdd, 0, MaxLives);

		SaveManager.Instance.SaveLocalUser();
	}

	public void LoseLive()
	{
		if (Lives > 0 && !HasInfiteLives)
		{
			// A loss from a full count starts the refill clock now, while a loss below full leaves
			// the running countdown alone.
			if (Lives == MaxLives)
			{
				WaitTime = TimeSeconds();
			}
			Lives--;
		}
	}

	public void RefillLives()
	{
		Lives = MaxLives;
	}

	public long GetTimer()
	{
		// Gives the seconds until infinite lives end, or otherwise the seconds left until the next
		// refilled life.
		return HasInfiteLives ? PlayerPrefs.GetInt("infinite_lives_expiration") - AppConfig.Instance.TotalSecondsFromBaseDate : lifeRefillTime - (TimeSeconds() - WaitTime) ;
	}

	public void GiveInfiniteLives(float hours)
	{
		int givenTime = Mathf.FloorToInt(hours * 3600);

		// Remaining unexpired time is added on top, so grants stack: 2 hours given with 600
		// seconds left sets the expiry 7800 seconds from now.
		int currentInfiniteLives = PlayerPrefs.GetInt("infinite_lives_expiration", 0);
		if (currentInfiniteLives > 0)
		{
			if (currentInfiniteLives > AppConfig.Instance.TotalSecondsFromBaseDate)
			{
				givenTime += (currentInfiniteLives - AppConfig.Instance.TotalSecondsFromBaseDate);
			}
		}

		PlayerPrefs.SetInt("infinite_lives_expiration", AppConfig.Instance.TotalSecondsFromBaseDate + givenTime);

		RefillLives();
	}

	public string GetTimerString()
	{
		time = GetTimer();
		// time / 3600 is integer division before the cast, so hours is always whole hours.
		hours = Mathf.FloorToInt((float)(time / 3600));

		if (hours >= 1)
		{
			return hours.ToString("00") + ":" + ((time - (hours * 3600)) / 60).ToString("00") + ":" + (time % 60).ToString("00");
		}
        return (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
	}

	public DateTime NextFullLiveDate()
	{
		if(LivesSystem.Instance.Lives == LivesSystem.Instance.MaxLives || LivesSystem.Instance.HasInfiteLives)
			return DateTime.UtcNow;

		// Each missing life after the one in progress takes a full period, so 2 of 5 lives gives 2
		// periods plus GetTimer.
		int fullLives = LivesSystem.Instance.MaxLives - LivesSystem.Instance.Lives - 1;
		long seconds = fullLives * LivesSystem.Instance.lifeRefillTime;
		seconds += LivesSystem.Instance.GetTimer();

		int hours = Mathf.FloorToInt(seconds / 3600);
        int minutes = (int)((seconds - (hours * 3600)) / 60); 
		int secs = (int)(seconds % 60);

		TimeSpan time = new TimeSpan (hours, minutes, secs);
		return DateTime.UtcNow + time;
	}

	public override void OnDestroy()
	{
		// Removes the listener added in Init before the base singleton teardown runs.
		Messenger.RemoveListener("LivesUpdated", OnLivesUpdatedCallback); 
		base.OnDestroy();
	}
}
