using UnityEngine;

/// <summary>
/// Sends the first-time-user-experience steps to analytics while the player is within the first
/// AppConfig.MaxFTUELevel levels of the main branch. A step is named after its level, for example
/// "level3_play_pressed"; without a level, the player's furthest level is used.
/// </summary>
public class FTUELogsManager : Singleton<FTUELogsManager>
{
	public void LogFTUE(string step, LevelData level = null)
	{
		if (level != null && level.branch != 0)
		{
			return;
		}
		int number = level != null ? level.number : Singleton<SaveManager>.Instance.User.MaxLevel;
		if (number < Singleton<AppConfig>.Instance.MaxFTUELevel)
		{
			Singleton<AnalyticsManager>.Instance.LogFTUE("level" + (number + 1) + step);
		}
	}
}
