/*
 * Tracks a level-progress event whose checkpoint levels are picked once per player from reward
 * candidates and kept in a per-user PlayerPrefs JSON record. Configure either reapplies the saved
 * level list to the checkpoints or builds and saves it, reading through Progress, which needs a
 * non-empty id.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class ProgressEvent : EventFFF2 {

	public string name, desc;
	public int[] rewardCandidates;
	private ProgressEventSavegame _progress;

	public override void Configure (){

		if(Progress.configuration!=null){ 
			for (int i = 0; i < Progress.configuration.Count; i++) {
				checkpoints[i].level	=	Progress.configuration[i];
			}
		}else{

			Progress.configuration = new List<int>();
			int i			=	0;
			// Each checkpoint's preset level serves as the minimum gap above the previous pick,
			// starting from MaxLevel. Example: MaxLevel 10, first gap 5, candidates 12, 15, 20: 12
			// is skipped, 15 is taken and becomes the limiter, and 20 is taken only if the next
			// gap is at most 5.
			int limiter		=	Singleton<SaveManager>.Instance.User.MaxLevel;
			foreach(int level in rewardCandidates){
				if(level>=(limiter+this.checkpoints[i].level)){
					limiter					=	level;
					Progress.configuration.Add(level);
					this.checkpoints[i].level	=	level;
					i++;
				}
				if(i>=this.checkpoints.Length){
					break;
				}
			}
			// With no pick the list is reset to null, so the next Configure tries again.
			if(i==0)
				Progress.configuration	=	null;

			Progress.Save();
		}
	}

	public ProgressEventSavegame Progress
	{
		get{
			if(this._progress == null && !string.IsNullOrEmpty(this.id)){
				string data = PlayerPrefs.GetString(this.id+"_progress_"+Singleton<SaveManager>.Instance.User.FBUserID, "{}");
				this._progress	=	new ProgressEventSavegame(this.id, Json.Deserialize(data) as Dictionary<string,object>);
			}
			return this._progress;
		}
	}

	public bool EventCompleted{
		get{
			// Complete once every checkpoint is rewarded or the user's MaxLevel is already past
			// the last checkpoint level.
			return Progress.checkpointsRewarded.Count == checkpoints.Length || Singleton<SaveManager>.Instance.User.MaxLevel>checkpoints.Last().level; }
	}
}

public class ProgressEventSavegame {

	public List<int> configuration;
	public List<int> checkpointsRewarded;
	public string eventId = string.Empty;

	public ProgressEventSavegame(string eventId, Dictionary<string,object> input) {
		this.eventId		=	eventId;
		if(input.ContainsKey("configuration")){
			this.configuration	=	new List<int>();
			foreach(object p in (input["configuration"] as List<object>)){
				// MiniJSON yields whole numbers as long, hence the double cast.
				this.configuration.Add((int)((long)p));
			}	
		}

		this.checkpointsRewarded = new List<int>();
        if (input.ContainsKey("checkpointsRewarded"))
        {
			foreach(object crRow in (input["checkpointsRewarded"] as List<object>)){
				this.checkpointsRewarded.Add((int)((long)crRow));
			}	
		}
	}

	public string Serialize(){
		return Json.Serialize(ToDict);
	}

	public Dictionary<string,object> ToDict{
		get{ 
			Dictionary<string,object> _out	=	new Dictionary<string, object>();
			// Left out when null, so a reload keeps configuration null and Configure rebuilds it.
			if(configuration!=null)
				_out["configuration"]	=	configuration;
			_out["checkpointsRewarded"]	=	checkpointsRewarded;
			
			return _out;
		}
	}

	public void Save(){
		PlayerPrefs.SetString(this.eventId+"_progress_" + Singleton<SaveManager>.Instance.User.FBUserID, Serialize());
	}

	public void Delete(){
		this.configuration = null;
		this.checkpointsRewarded = new List<int>();
		
		Save();
	}
}
