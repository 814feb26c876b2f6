/*
 * Describes a timed event with its own levels, whose status and completion come from the clock and
 * a per-user progress record in PlayerPrefs. Progress loads that record lazily as a
 * WeekendEventSavegame, which reads and writes current level, reset flag, won flag and rewarded
 * checkpoints through MiniJSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;

public class WeekendEvent : EventFFF2 {

	public string name, desc, desc2, completedText, rewardsText, collectText;
	public int _replayable;
	public DateTime comingSoonTime;
	public BackgroundConfig gameConfig;
    public LevelData[] levels;
	private WeekendEventSavegame _progress;

	public bool replayable{
		// Replayable while the user's completion count for this id is below _replayable.
		get{ return Singleton<SaveManager>.Instance.User.EventCompletedTimes(id)<_replayable; }
	}

	public override EventFFF2Status Status{
		get{
			int timeLimit = this.utcTime? Singleton<AppConfig>.Instance.UtcTotalSecondsFromBaseDate : Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

			// When both duration and selectedTime are set, the end is selectedTime plus duration
			// instead of endTime. Active is tested first, so where the coming-soon and active
			// windows overlap the event reports Active.
			if(this.duration.HasValue && this.selectedTime.HasValue){
				if(timeLimit>=(int)this.initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds && timeLimit<(int)this.selectedTime.Value.Add(this.duration.Value).Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds){
					return EventFFF2Status.Active;
				}else if(timeLimit>=(int)this.comingSoonTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds && timeLimit<(int)this.selectedTime.Value.Add(this.duration.Value).Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds){
					return EventFFF2Status.ComingSoon;
				}

			}else{
				if(timeLimit>=(int)this.initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds && timeLimit<(int)this.endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds){
					return EventFFF2Status.Active;
				}else if(timeLimit>=(int)this.comingSoonTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds && timeLimit<(int)this.endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds){
					return EventFFF2Status.ComingSoon;
				}
			}
			return EventFFF2Status.Inactive;
		}
	}

	public bool EventCompleted{
		get{
			// Completion means the last checkpoint's level appears among rewarded checkpoints,
			// regardless of earlier ones.
			return Progress.checkpointsRewarded.Contains(checkpoints.Last().level);	
		}
	}
   
    public WeekendEventSavegame Progress
    {
        get
        {
            // Loaded once; with an empty id nothing loads and null is returned.
            if (this._progress == null && !string.IsNullOrEmpty(this.id))
            {
                string data = PlayerPrefs.GetString(this.id + "_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, "{}");
                this._progress = new WeekendEventSavegame(this.id, Json.Deserialize(data) as Dictionary<string, object>);
            }
            return this._progress;
        }
    }
}

public class WeekendEventSavegame {

	public int currentLevel;
	public bool resetProgress;
	public List<int> checkpointsRewarded;
	public bool levelWon, replayingLevel;
	public string eventId = string.Empty;

	public WeekendEventSavegame(string eventId, Dictionary<string,object> input) {
		this.eventId		=	eventId;
		// Absent keys keep defaults, so a fresh "{}" record starts at level 0 with an empty
		// rewarded list; whole numbers arrive from MiniJSON as long.
		if(input.ContainsKey("currentLevel"))
			this.currentLevel	=	(int)((long)input["currentLevel"]);
		if(input.ContainsKey("resetProgress"))
			this.resetProgress	=	(bool)input["resetProgress"];
		
		this.checkpointsRewarded = new List<int>();
        if (input.ContainsKey("checkpointsRewarded"))
        {
			foreach(object crRow in (input["checkpointsRewarded"] as List<object>)){
				this.checkpointsRewarded.Add((int)((long)crRow));
			}	
		}
		if(input.ContainsKey("levelWon"))
			this.levelWon	=	(bool)input["levelWon"];
	}

	public string Serialize(){
		return Json.Serialize(ToDict);
	}

	public Dictionary<string,object> ToDict{
		get{ 
			// replayingLevel is not written, so it comes back false after a reload.
			Dictionary<string,object> _out	=	new Dictionary<string, object>();
			_out["currentLevel"]	=	currentLevel;
			_out["resetProgress"]	=	resetProgress;
			_out["checkpointsRewarded"]	=	checkpointsRewarded;
			_out["levelWon"]		=	levelWon;
			
			return _out;
		}
	}

	public void Save(){
		PlayerPrefs.SetString(this.eventId+"_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, Serialize());
	}

	public void Delete(){
		// Resets every saved field to its default and persists immediately.
		this.currentLevel	=	0;
		this.resetProgress	=	false;
		this.checkpointsRewarded = new List<int>();
		this.levelWon		=	false;
		
		Save();
	}
}
