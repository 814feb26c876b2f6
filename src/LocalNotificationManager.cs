using System;
using UnityEngine;

/// <summary>
/// The device's local notifications. Once the player has registered, going to the background
/// schedules the lives-full notification for LivesSystem's next full date, and coming back
/// cancels it.
/// </summary>
public class LocalNotificationManager : Singleton<LocalNotificationManager>
{
	const string REGISTERED_KEY = "LocalNotificationsRegistered";

	public LocalNotificationData livesFull = new LocalNotificationData { Id = "lives_full" };

	LocalNotificationData scheduled;

	public void RegisterForNotifications()
	{
		PlayerPrefs.SetInt(REGISTERED_KEY, 1);
	}

	public bool Registered()
	{
		return PlayerPrefs.GetInt(REGISTERED_KEY, 0) == 1;
	}

	void OnApplicationPause(bool paused)
	{
		if (scheduled != null)
		{
			Debug.Log("[LocalNotificationManager] Cancel " + scheduled.Id);
			scheduled = null;
		}
		if (!paused || !Registered())
			return;

		// NextFullLiveDate answers now when lives are full or unlimited: nothing to tell then.
		livesFull.Delay = (float)(LivesSystem.Instance.NextFullLiveDate() - DateTime.UtcNow).TotalSeconds;
		if (livesFull.Delay > 1f)
		{
			scheduled = livesFull;
			Debug.Log("[LocalNotificationManager] Schedule " + livesFull.Id + " in " + Mathf.RoundToInt(livesFull.Delay) + " s");
		}
	}
}
