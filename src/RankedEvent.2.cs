/*
 * Holds a player's state in a league-and-group ranked event and talks to the RankedEventsAPI
 * backend. Points, group, league and a generated user id are cached in fields and persisted in
 * PlayerPrefs per event id, with -1 meaning not yet loaded or assigned. RegisterUser assigns the
 * group and first points, UpdateScore adds to points, and GetScores merges the local score into
 * the fetched or cached ranking, pads it to twenty entries and sorts it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RankedEvent : EventFFF2 {

	/// <summary>
	/// Status treats any value not above zero, including a stored -1, as ComingSoon.
	/// </summary>
	private int _points		=	-1;
	public int levelsPerLeague, groupsPerFile, maxGroupItems, multiplierBonus;
	public Color ribbonColor=Color.green;
	public string nameText, comingSoonText, congratsText, loseText,rewardsText;
	public int stars		=	3;
	public bool showCongrats;
	public bool bonus;
	public bool registeringUser;
	public bool registeringUserError;
	private string[] cachedRanking;

	public int points{
		get{
			if(this._points==-1){
				this._points		=	PlayerPrefs.GetInt("rankedEvent_points_"+this.id, -1);
			}
			return this._points;
		}
		set{
			this._points		=	value;
			PlayerPrefs.SetInt("rankedEvent_points_"+this.id, value);
		}
	}

	private string _userID=string.Empty;
	public string userID{
		get{
			if(string.IsNullOrEmpty(this._userID)){
				this._userID		=	PlayerPrefs.GetString("rankedEvent_userID_"+this.id, string.Empty);
				if(string.IsNullOrEmpty(this._userID)){
					// Anonymous players get an id built from Unix seconds plus a random number
					// under 1000; others reuse their FBUserID. It is stored per event so it stays
					// stable.
					this._userID	=	Singleton<SaveManager>.Instance.User.FBUserID=="Anonymous"? "Anonymous"+((int)DateTime.UtcNow.Subtract(new DateTime(1970,1,1)).TotalSeconds)+UnityEngine.Random.Range(0,1000) : Singleton<SaveManager>.Instance.User.FBUserID;
					PlayerPrefs.SetString("rankedEvent_userID_"+this.id, this._userID);
				}
			}
			return this._userID;
		}
	}

	private int _eventGroup=-1;
	public int eventGroup{
		get{
			if(this._eventGroup==-1){
				this._eventGroup		=	PlayerPrefs.GetInt("rankedEvent_group_"+this.id, -1);
			}
			return this._eventGroup;
		}
		set{
			this._eventGroup		=	value;
			PlayerPrefs.SetInt("rankedEvent_group_"+this.id, value);
		}
	}

	private int _eventLeague=-1;
	public int eventLeague{
		get{
			if(this._eventLeague==-1){
				this._eventLeague		=	PlayerPrefs.GetInt("rankedEvent_league_"+this.id, -1);
				if(this._eventLeague==-1){
					// League is fixed at first read: MaxLevel 45 with levelsPerLeague 20 gives
					// ceil(2.25) = 3.
					this._eventLeague	=	Mathf.CeilToInt(Singleton<SaveManager>.Instance.User.MaxLevel/(float)levelsPerLeague);
					PlayerPrefs.SetInt("rankedEvent_league_"+this.id, this._eventLeague);
				}
			}
			return this._eventLeague;
		}
	}

	public override EventFFF2Status Status{
		get{
			int timeLimit = this.utcTime? Singleton<AppConfig>.Instance.UtcTotalSecondsFromBaseDate : Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;
			// The window is [initTime, endTime) in seconds from baseDate, using UTC or local
			// seconds according to utcTime.
			if(timeLimit>=(int)this.initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds && timeLimit<(int)this.endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds){
				if(this.points>0){
					return EventFFF2Status.Active;
				}else{
					return EventFFF2Status.ComingSoon;
				}
			}
			
			return EventFFF2Status.Inactive;
		}
	}

	public void SetColor(string hex){
		// Expects at least six hex digits as RRGGBB with no leading '#'; alpha is always opaque.
		byte r	=	byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		byte g	=	byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		byte b	=	byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		this.ribbonColor	=	new Color32(r, g, b, 255);
	}

	public void SetCompleted(){
		// Rebuilds the semicolon-separated list without this event's id; an empty stored list is
		// left untouched.
		string oldList	=	PlayerPrefs.GetString("RankedEventsRewards", string.Empty);
		if(!string.IsNullOrEmpty(oldList)){
			string[] oldEvents	=	oldList.Split(";"[0]);
			oldList				=	string.Empty;
			foreach(string ev in oldEvents){
				if(ev!=this.id){
					if(string.IsNullOrEmpty(oldList))
						oldList		=	ev;
					else
						oldList		+=	";"+ev;
				}
			}
			PlayerPrefs.SetString("RankedEventsRewards", oldList);
		}
	}

	public void RegisterUser(int firstPoints, Action<BackendResponse.BackendErrorResponse, int> callback){
		this.registeringUser		=	true;
		Singleton<RankedEventsAPI>.Instance.RankedEventRegisterUser(this.userID, this.id, this.eventLeague, firstPoints, this.maxGroupItems, 
			delegate(BackendResponse.BackendErrorResponse err, int newGroup) {
			// Points and group are stored only on success; registeringUser is cleared either way
			// so callers polling it can stop waiting.
			if(err==null){
	            this.points     =   firstPoints;
				this.eventGroup	=	newGroup;
			}else{
				this.registeringUserError	=	true;
			}
			registeringUser		=	false;
			if(callback!=null)
				callback(err, newGroup);
		});
	}

	public void UpdateScore(int score, System.Action<BackendResponse.BackendErrorResponse, int> callback){
		// Points grow locally before the request and are not rolled back if it fails.
		this.points	+=	score;
		Singleton<RankedEventsAPI>.Instance.RankedEventUpdateScore(this.userID, this.id, this.eventLeague, this.eventGroup, score, 
			delegate(BackendResponse.BackendErrorResponse err, int newScore) {
			if(callback!=null)
				callback(err, newScore);
		});
	}

	public void GetScores(System.Action<BackendResponse.BackendErrorResponse, string[]> callback){
		Singleton<RankedEventsAPI>.Instance.GetScores(this.id, this.eventLeague, this.eventGroup, this.groupsPerFile, 
			delegate(BackendResponse.BackendErrorResponse err, string[] ranking, bool reloaded) {

			if(err==null){
				if(!reloaded){
					// When the API reports no reload, the previous padded ranking is reused.
					ranking	=	this.cachedRanking;
				}
				bool found	=	false;
				for (int i = 0; i < ranking.Length; i++) {
					string registro	=	ranking[i];
					string playerID	=	registro.Split(":"[0])[0];
					int score		=	int.Parse(registro.Split(":"[0])[1]);
					if(playerID==userID){
						// Entries are "id:score"; the player's entry keeps the higher of server
						// and local score, and local points are raised to match.
						if(score>this.points){
							this.points		=	score;
						}
						ranking[i]		=	playerID+":"+this.points;
						found			=	true;
						break;
					}
				}
				if(!found){
					ranking 		=	new List<string>(ranking){ this.userID+":"+this.points.ToString() }.ToArray();
				}
				this.Sort(ranking);
				if(ranking.Length<20){
					List<string> list	=	new List<string>(ranking);
					int diff			=	20 - ranking.Length;
					int highScore		=	this.points;
					// After the descending sort the last entry holds the lowest score;
					// Random.Range on ints excludes the upper bound, so fillers score from
					// lowScore up to one below the player's points.
					int lowScore		=	int.Parse(ranking[ranking.Length-1].Split(":"[0])[1]);
					if(highScore==lowScore)
						lowScore		=	1;
					
					for (int i = 0; i < diff; i++) {
						list.Add("Anonymous"+UnityEngine.Random.Range(1000,9999)+":"+UnityEngine.Random.Range(lowScore,highScore));
					}
					ranking				=	list.ToArray();
					this.Sort(ranking);
				}
				// The ranking is cached after padding, so fake names stay the same across
				// non-reloaded calls.
				this.cachedRanking	=	ranking;
			}

			if(callback!=null)
				callback(err, ranking);
		});
	}

	private void Sort(string[] array){
		// Sorts descending by score; on a tie the player's own entry goes first. Example: "a:50"
		// and the player's "id:50" put the player before "a".
		Array.Sort(array, delegate(string x, string y) {
			int valY = int.Parse(y.Split(":"[0])[1]);
			int valX = int.Parse(x.Split(":"[0])[1]);
			int r	=	valY-valX;
			if(r==0 && y.Split(":"[0])[0]==userID){
				r	=	1;
			}else if(r==0 && x.Split(":"[0])[0]==userID){
				r	=	-1;
			}
			return r;
		});
	}
}
