using UnityEngine;

public class GoalReminderConfig {

	public bool showAtStart;
	public bool showAtEnd;
	public float delay;
	
	/// <summary>
	/// delay starts at 1.2 while both show flags start false.
	/// </summary>
	public GoalReminderConfig(){
		delay = 1.2f;
	}
}
