using UnityEngine;
using System.Collections.Generic;

public class EventFFF2Savegame {
	public string			eventId = string.Empty;
	public int 				currentLevel;
	public bool 			resetProgress;
	public List<int>		checkpointsRewarded ;
	public bool				levelWon ;
	public bool 			replayingLevel;

	/// <summary>
	/// Keys missing from input leave their defaults: 0, false or an empty list.
	/// </summary>
	public EventFFF2Savegame(
		string eventId,
		Dictionary<string, System.Object> input) 
	{
		this.eventId = eventId ;
		if (input.ContainsKey("currentLevel")) {
			// MiniJSON yields integers as boxed long, so unbox to long before narrowing; casting
			// the box straight to int would throw.
			currentLevel = (int)(long)(input["currentLevel"]) ;
		}
		if (input.ContainsKey("resetProgress")) {
			resetProgress = (bool)(input["resetProgress"]) ;
		}
		
		checkpointsRewarded = new List<int>() ;
		if (input.ContainsKey("checkpointsRewarded")) {
			foreach(var item in input["checkpointsRewarded"] as List<System.Object>){
				checkpointsRewarded.Add((int)(long)(item));
			}
		}
		
		if (input.ContainsKey("levelWon")) {
			levelWon =  (bool)(input["levelWon"] );
		}
	}

	public string Serialize(){
		return MiniJSON.Json.Serialize(ToDict);
	}

	/// <summary>
	/// eventId is not written here; it only forms the PlayerPrefs key in Save.
	/// </summary>
	public Dictionary<string, System.Object> ToDict{
		get {
			Dictionary<string, System.Object> savegameDict = new Dictionary<string, System.Object>() ;

			savegameDict["currentLevel"] = currentLevel ;
			savegameDict["resetProgress"] = resetProgress ;
			savegameDict["checkpointsRewarded"] = checkpointsRewarded ;
			savegameDict["levelWon"] = levelWon ;

			return savegameDict ;
		}
	}

	public void Save(){
		PlayerPrefs.SetString(eventId+"_progress", Serialize()) ;
	}
	
	/// <summary>
	/// Overwrites the stored entry with defaults instead of removing the key.
	/// </summary>
	public void Delete(){
		currentLevel = 0 ;
		resetProgress = false ;
		checkpointsRewarded = new List<int>() ;
		levelWon = false ;
		Save() ;
	}
}
