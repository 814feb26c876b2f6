/*
 * A single level's parsed definition, with availability rules that read saved scores, app
 * configuration and weekend-event progress, and helpers that derive analytics and first-time-user
 * comparisons from branch and number.
 */
using System.Collections.Generic;

public class LevelData
{
	public const int WEEKEND_EVENT_BRANCH = -5;

	public string name;

	public int branch;

	public int number;

	public int codifiedIndex;

	public int maxScore;

	public LevelType type;

	public int balls;

	public int[] scores;

	public string extra;

	public int randomGoals;

	public Dictionary<string, int> rewards;

	public Dictionary<string, int> snowgies;

	public DynamicDifficultyConfig dynamicDifficulty;

	public float scale = 1f;

	public bool IsAvailable()
	{
		bool result = false;
		if (IsWeekendEvent && Singleton<EventsManager>.Instance.WeekendEvent != null)
		{
			if (Singleton<EventsManager>.Instance.WeekendEvent.Progress.resetProgress)
			{
				// When event progress is reset, only the last rewarded checkpoint's level is open,
				// or level 0 if none has been rewarded.
				result = ((Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Count > 0) ? (number == Singleton<EventsManager>.Instance.WeekendEvent.Progress.checkpointsRewarded.Last()) : (number == 0));
			}
			else
			{
				result = Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel == number;
			}
		}
		else if ((number == 0 && branch == 0) || Singleton<SaveManager>.Instance.User.GetScore(codifiedIndex) > 0)
		{
			// The first main-branch level and any level with a positive saved score are always
			// open.
			result = true;
		}
		else if ((branch == 0 && number <= Singleton<AppConfig>.Instance.LastPlayableLevel) || (branch != 0 && branch <= Singleton<AppConfig>.Instance.LastPlayableLevel))
		{
			// GetLevel is one-based, so this reads the previous level (for number 0, main-branch
			// level branch-1), and this one opens once that has a positive best score.
			LevelData level = Level.Instance.GetLevel(number, branch);
			result = level.maxScore > 0;
		}
		return result;
	}

	public int AnalyticsCodifiedIndex()
	{
		// Branch 2, number 4 gives 2005.
		return branch * 1000 + number + 1;
	}

	public int CompareToMaxFTUELevel()
	{
		if (branch == 0)
		{
			// Main-branch levels compare their one-based number; side branches compare the branch
			// number.
			return (number + 1).CompareTo(Singleton<AppConfig>.Instance.MaxFTUELevel);
		}
		return branch.CompareTo(Singleton<AppConfig>.Instance.MaxFTUELevel);
	}

	public bool IsWeekendEvent
	{
		get
		{
			return branch == -5;
		}
		set
		{
			// Clearing the flag moves the level to branch -1, not 0. The packed index is
			// recomputed so it matches the new branch.
			branch = (value ? (-5) : (-1));
			codifiedIndex = new Level.LevelIndex(number, branch).CodifiedIndex;
		}
	}
}
