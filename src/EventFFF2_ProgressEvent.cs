/*
 * Fits a progress event's checkpoints to the player. Before Configure runs, each checkpoint level
 * holds a minimum gap. Configure turns it into an absolute level chosen from rewardCandidates,
 * starting from the player's MaxLevel. The chosen levels are kept in a ProgressEventSavegame
 * stored in PlayerPrefs, so later runs reapply them instead of choosing again. EventCompleted
 * counts as true once every checkpoint is claimed or MaxLevel has passed the last checkpoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Represents a json data to a Progress Event.
/// </summary>
public class ProgressEvent : EventFFF2 {

    public string name;
    public string desc;

    public int[] rewardCandidates;

    /// <summary>
    /// Depending the event, a proper configuration can be made.
    /// This configuration will be saved locally.
    /// </summary>
    public override void Configure()
    {
        // A saved configuration is copied onto the checkpoints by index. It never holds more
        // entries than there are checkpoints, because the selection loop stops at
        // checkpoints.Length.
        if (Progress.configuration != null)
        {
            for (int i = 0; i < Progress.configuration.Count; i++)
            {
                checkpoints[i].level = Progress.configuration[i];
            }
            return;
        }

        Progress.configuration = new List<int>();

        int checkpointIndex = 0;
        // charmId starts at MaxLevel and moves to each picked level. Each checkpoint's preset
        // level is the minimum gap from the previous pick. For example, with MaxLevel 40, gaps
        // [5,10] and candidates [42,46,50,55,60]: 42 is below 45, then 46 is picked. Next, 50 and
        // 55 are below 56, then 60 is picked, giving [46,60].
        int charmId = Singleton<SaveManager>.Instance.User.MaxLevel;

        foreach (int rewardCandidateLevel in rewardCandidates)
        {
            if (rewardCandidateLevel >= (charmId + checkpoints[checkpointIndex].level))
            {
                charmId = rewardCandidateLevel;
                Progress.configuration.Add(rewardCandidateLevel);
                checkpoints[checkpointIndex].level = rewardCandidateLevel;
                checkpointIndex++;
            }

            // Stops once every checkpoint has a level. If candidates run out first, the remaining
            // checkpoints keep their gap values.
            if (checkpointIndex >= checkpoints.Length)
                break;
        }

        // When nothing was picked, configuration is set back to null. That way the next Configure
        // runs the selection again instead of applying an empty list.
        if (checkpointIndex == 0)
            Progress.configuration = null;

        Progress.Save();
    }    

    ProgressEventSavegame _progress;

    /// <summary>
    /// Progress of the event, loaded from the local save for the current user.
    /// The event has its own progress indexing which levels have been claimed.
    /// </summary>
    public ProgressEventSavegame Progress 
    {
        get {
            if (_progress == null && !string.IsNullOrEmpty(this.id)) {
                string tmp = PlayerPrefs.GetString(this.id + "_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, "{}");
                _progress = new ProgressEventSavegame(this.id, Json.Deserialize(tmp) as Dictionary<string, object>);
            }
            return _progress;
        }
    }

    /// <summary>
    /// Returns True if the event checkpoints have all been claimed, or threshold leve reached.
    /// </summary>
    public bool EventCompleted {
        get {
			// Either every checkpoint is claimed, or MaxLevel is beyond the last checkpoint's
			// level. For example, with a last level of 60, MaxLevel 61 gives true even with no
			// claims.
			return Progress.checkpointsRewarded.Count == checkpoints.Length || Singleton<SaveManager>.Instance.User.MaxLevel > ExtensionMethods.Last<EventFFF2CheckPoint>(checkpoints).level;
        }
    }
}

/// <summary>
/// Holds one player's chosen checkpoint levels and claimed checkpoints for one progress event.
/// </summary>
public class ProgressEventSavegame {

    public List<int> configuration;
    public List<int> checkpointsRewarded;
    public string eventId = string.Empty;

    public ProgressEventSavegame(string eventId, Dictionary<string, object> input) {
        this.eventId = eventId;

        // configuration stays null when the key is absent, which Configure reads as "not
        // configured yet".
        if (input.ContainsKey("configuration")) {
            configuration = new List<int>();

            foreach (object o in input["configuration"] as List<object>) {
                configuration.Add((int)((long)o));
            }
        }

        checkpointsRewarded = new List<int>();

        if (input.ContainsKey("checkpointsRewarded")) {
            foreach (object o in input["checkpointsRewarded"] as List<object>) {
                checkpointsRewarded.Add((int)((long)o));
            }
        }
    }

    public string Serialize() {
        return Json.Serialize(ToDict);
    }

    public Dictionary<string, object> ToDict {
        get 
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // A null configuration is left out, so it loads back as null rather than as an empty
            // list.
            if (configuration != null) {
                result["configuration"] = configuration;
            }

            result["checkpointsRewarded"] = checkpointsRewarded;
                
            return result;
        }
    }

    public void Save() {
        PlayerPrefs.SetString(eventId + "_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, Serialize());
    }

    /// <summary>
    /// Leaves configuration as null. ToDict then omits it and the constructor reads it back as
    /// null.
    /// </summary>
    public void Delete() {
        configuration = null;
        checkpointsRewarded = new List<int>();
        Save();
    }
}
