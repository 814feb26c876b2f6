/*
 * Tracks a weekend event's timing and the player's claimed checkpoints. Status turns the current
 * time and the event's dates into seconds from AppConfig's base date and compares them. The window
 * ends either at selectedTime plus duration or at endTime. Progress loads a WeekendEventSavegame
 * lazily from PlayerPrefs, under a key built from the event id and the user's FBUserID. The
 * savegame writes itself back to that same key. EventCompleted reads that progress, and it checks
 * only the event's last checkpoint.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using AssetBundles;
using MiniJSON;

/// <summary>
/// Weekend event.
/// The basic behaviour is to read progress of the user on each level, and says if the user got a reward.
/// </summary>
public class WeekendEvent : EventFFF2 {
    public string name;
    public string desc;
    public string desc2;
    public string completedText;
    public string rewardsText;
	public string collectText;
    public int _replayable;

	public DateTime comingSoonTime;

    public bool replayable {
        get {
            // True while the stored completion count is below _replayable. For example, with
            // _replayable 2, one completion still gives true and two give false.
            return Singleton<SaveManager>.Instance.User.EventCompletedTimes(id) < _replayable;
        }
    }


    public LevelData[] levels;

    /// <summary>
    /// Status of the event: Active, ComingSoon or Inactive
    /// </summary>
    public override EventFFF2Status Status {
        get {
			// utcTime picks UTC or local seconds. Every boundary below is cast to whole seconds on
			// the same base-date scale, so the comparisons stay consistent.
			int currentDate = utcTime ? (int)Singleton<AppConfig>.Instance.UtcTotalSecondsFromBaseDate : (int)Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

			// pseudoIni to select a time for an event between 2 dates, start and end
			if (duration.HasValue && selectedTime.HasValue)
			{
				// event active phase
				if (currentDate >= (int)initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds) {
					// In this branch the active window runs from initTime to selectedTime plus
					// duration, and endTime is ignored. For example, selectedTime at noon on day
					// 10 with a 48-hour duration ends the window at noon on day 12.
					if (currentDate < (int)(selectedTime.Value.Add(duration.Value).Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds)) {
						return EventFFF2Status.Active;
					}
				}
				// event Coming soon phase
				if (currentDate >= (int)comingSoonTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds) {
					// This is reached only when the Active test failed. So ComingSoon in practice
					// covers comingSoonTime up to initTime, and the end test sends anything past
					// the window to Inactive.
					if (currentDate < (int)(selectedTime.Value.Add(duration.Value).Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds))
					{
						return EventFFF2Status.ComingSoon;
					}
				}
				// event Inactive phase
				return EventFFF2Status.Inactive;
			}
			else // pseudoIni to use a fixed start and end dates
			{
				// event active phase
				if (currentDate >= (int)initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds)
				{
					// With fixed dates, Active is the half-open range from initTime up to endTime.
					if (currentDate < (int)endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds) {
						return EventFFF2Status.Active;
					}
				}
				// event Coming soon phase
				if (currentDate >= (int)comingSoonTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds)
				{
					if (currentDate < (int)endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds)
					{
						return EventFFF2Status.ComingSoon;
					}
				}
				// event Inactive phase
				return EventFFF2Status.Inactive;
			}
        }
    }

    /// <summary>
    /// Returns True if the last checkpoint of the event has been claimed.
    /// This status will be used to indicate if the event indicator should be hidden.
    /// </summary>
    public bool EventCompleted {
        get {
            // Only the level of the checkpoint returned by ExtensionMethods.Last is tested. Claims
            // on earlier checkpoints don't make the event count as completed.
            return Progress.checkpointsRewarded.Contains(ExtensionMethods.Last<EventFFF2CheckPoint>(checkpoints).level);
        }
    }
	    
	/// <summary>
	/// Stays null until the first Progress read, then holds the loaded savegame.
	/// </summary>
	WeekendEventSavegame _progress;

	/// <summary>
	/// Progress of the event, loaded from the local save for the current user.
	/// The event has its own progress indexing which levels have been claimed.
	/// </summary>
	public  WeekendEventSavegame Progress 
	{
		get 
		{
            // The savegame loads once per instance and is never loaded while id is empty. A
            // missing key falls back to "{}", so a new player starts with default progress.
            if (_progress == null && !string.IsNullOrEmpty(this.id)) {
                string tmp = PlayerPrefs.GetString(this.id + "_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, "{}");
                _progress = new WeekendEventSavegame(this.id, Json.Deserialize(tmp) as Dictionary<string, object>);
            }
			return _progress;
		}
	}
}

/// <summary>
/// Holds one player's progress for one event as plain fields that round-trip through a MiniJSON
/// dictionary.
/// </summary>
public class WeekendEventSavegame
{
    public int currentLevel;
    public bool resetProgress;
    public List<int> checkpointsRewarded;
    public bool levelWon;
    public bool replayingLevel;
    public string eventId = string.Empty;

    /// <summary>
    /// MiniJSON returns integers as long, so each one is cast to long and then to int. A missing
    /// key leaves its default: 0, false, or the empty list created below.
    /// </summary>
    public WeekendEventSavegame(string eventId, Dictionary<string, object> input) {
        this.eventId = eventId;

        if (input.ContainsKey("currentLevel")) {
            currentLevel = (int)((long)input["currentLevel"]);
        }

        if (input.ContainsKey("resetProgress")) {
            resetProgress = (bool)input["resetProgress"];
        }

        checkpointsRewarded = new List<int>();
        if (input.ContainsKey("checkpointsRewarded")) {
            foreach (object o in input["checkpointsRewarded"] as List<object>) {
                checkpointsRewarded.Add((int)((long)o));
            }
        }

        if (input.ContainsKey("levelWon")) {
            levelWon = (bool)input["levelWon"];
        }
    }

    public string Serialize() {
        return Json.Serialize(ToDict);
    }

    /// <summary>
    /// eventId is not written here, because the PlayerPrefs key already carries it.
    /// </summary>
    public Dictionary<string, object> ToDict {
        get 
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["currentLevel"] = currentLevel;
            result["resetProgress"] = resetProgress;
            result["checkpointsRewarded"] = checkpointsRewarded;
            result["levelWon"] = levelWon;

            return result;
        }
    }

    /// <summary>
    /// This key must match the format the Progress getter reads, or the next load would start from
    /// "{}".
    /// </summary>
    public void Save() {
        PlayerPrefs.SetString(eventId + "_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, Serialize());
    }

    /// <summary>
    /// Resets every stored field to its default and then saves, so the stored progress is
    /// overwritten rather than the key being removed.
    /// </summary>
    public void Delete() {
        currentLevel = 0;
        resetProgress = false;
        checkpointsRewarded = new List<int>();
        levelWon = false;
        Save();
    }
}
