using System.Collections.Generic;

/// <summary>
/// A friend's progress as the game server keeps it: the id, the best score per codified level
/// index and the highest main-branch level reached (counted as MobileUser counts MaxLevel).
/// </summary>
public class FrozenUserProgress
{
	public string FBUserID { get; private set; }
	public int MaxLevel { get; private set; }
	public Dictionary<int, int> Scores { get; private set; }

	public FrozenUserProgress(Dictionary<string, object> dict)
	{
		FBUserID = dict["FBUserID"].ToString();
		Scores = MobileUser.DecodeProgress(dict.ContainsKey("Progress") ? dict["Progress"] as string : null) ?? new Dictionary<int, int>();
		foreach (int codifiedIndex in Scores.Keys)
		{
			Level.LevelIndex levelIndex = new Level.LevelIndex(codifiedIndex, true);
			if (levelIndex.Branch == 0 && MaxLevel < levelIndex.Number + 1)
				MaxLevel = levelIndex.Number + 1;
		}
	}

	/// <summary>
	/// -1 means the level has no recorded score, as MobileUser.GetScore.
	/// </summary>
	public int GetScore(int codifiedIndex)
	{
		int score;
		return Scores.TryGetValue(codifiedIndex, out score) ? score : -1;
	}
}
