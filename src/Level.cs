/*
 * Holds every level's definition, parsed from configuration into LevelData records keyed by branch
 * and number, plus tutorial, power-up unlock and booster-explanation lookups built in the same
 * pass. A lazily created singleton owns the data and the selected level; weekend-event levels,
 * marked by branch -5, are served from the events manager instead. LevelIndex packs branch and
 * number into one "codified" int that save data, leaderboards and tutorials use as a key. The
 * instance also saves the selected level's best score and stars and returns text keys for goal,
 * win and lose messages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Level
{
	/// <summary>
	/// Identifies a level by zero-based number and branch; two indices are equal only when both
	/// parts match.
	/// </summary>
	public struct LevelIndex : IEquatable<LevelIndex>
	{
		public int Number { get; private set; }

		public int Branch { get; private set; }

		public int CodifiedIndex
		{
			get
			{
				// Branch goes in the upper 16 bits and the one-based number in the lower 16.
				// Branch 2, number 4 gives (2<<16)|5 = 131077. A negative branch such as -5 yields
				// a negative index.
				return (Branch << 16) | (Number + 1);
			}
		}

		public LevelIndex(int number, bool codified = false)
		{
			if (codified)
			{
				// Reverses CodifiedIndex. 131077 & 0xFFFF = 5, minus 1 gives number 4, and 131077
				// >> 16 gives branch 2. The arithmetic shift keeps negative branches intact. This
				// holds while the one-based number stays below 65536.
				Number = (number & 0xFFFF) - 1;
				Branch = number >> 16;
			}
			else
			{
				Number = number;
				Branch = 0;
			}
		}

		public LevelIndex(int number, int branch)
		{
			Number = number;
			Branch = branch;
		}

		public bool Equals(LevelIndex other)
		{
			return Number == other.Number && Branch == other.Branch;
		}

		public override bool Equals(object obj)
		{
			// Boxed comparison goes through the == operator, so it agrees with the typed Equals.
			return obj is LevelIndex && (LevelIndex)obj == this;
		}

		public override int GetHashCode()
		{
			// The packed index serves as the hash, which is distinct for distinct indices within
			// the 16-bit number range.
			return CodifiedIndex;
		}

		public static bool operator ==(LevelIndex index1, LevelIndex index2)
		{
			return index1.Equals(index2);
		}

		public static bool operator !=(LevelIndex index1, LevelIndex index2)
		{
			return !index1.Equals(index2);
		}
	}

	private static Level instance;

	public static int lastPlayedLevelCodifiedIndex;

	/// <summary>
	/// Static and only ever raised, so it holds the highest main-branch number plus one across
	/// every Level instance built.
	/// </summary>
	public static int levelsInMainBranch;

	public Dictionary<LevelIndex, LevelData> levelsData;

	private LevelIndex selectedLevelIndex;

	public Dictionary<int, Tutorials> tutorialsByLevel = new Dictionary<int, Tutorials>();

	protected Dictionary<PowerUpType, int> unlockPowerupInLevel = new Dictionary<PowerUpType, int>();

	protected Dictionary<Booster, int> explainBoosterInLevel = new Dictionary<Booster, int>();

	public static Level Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Level();
			}
			return instance;
		}
	}

	public LevelData SelectedLevel
	{
		get
		{
			// Weekend-event levels are looked up by number in the event's own list. Any other
			// index must exist in levelsData or the lookup throws.
			if (selectedLevelIndex.Branch == -5)
			{
				return Singleton<EventsManager>.Instance.WeekendEvent.levels[selectedLevelIndex.Number];
			}
			return levelsData[selectedLevelIndex];
		}
		set
		{
			// Only number and branch are kept, so the getter returns the stored LevelData rather
			// than the object assigned.
			selectedLevelIndex = new LevelIndex(value.number, value.branch);
		}
	}

	public Level()
	{
		Dictionary<string, object> config = Singleton<AppConfig>.Instance.LoadLevels();
		InitLevels(config);
	}

	public Level(Dictionary<string, object> levelsConfig)
	{
		InitLevels(levelsConfig, false);
	}

	private void InitLevels(Dictionary<string, object> levelsConfig, bool setMaxScore = true)
	{
		levelsData = new Dictionary<LevelIndex, LevelData>();
		foreach (KeyValuePair<string, object> item in levelsConfig)
		{
			Dictionary<string, object> levelConfig = item.Value as Dictionary<string, object>;
			// Numbers in the parsed configuration are boxed longs, so they are unboxed as long
			// before narrowing to int.
			int number = (int)(long)levelConfig["number"];
			int branch = (int)(long)levelConfig["branch"];
			LevelIndex levelIndex = new LevelIndex(number, branch);
			if (branch == 0 && number + 1 > levelsInMainBranch)
			{
				levelsInMainBranch = number + 1;
			}
			levelsData[levelIndex] = ParseLevelConfig(item.Key, levelConfig);
			// Saved best scores are loaded except for branch -1 or when built from an explicit
			// config. A negative saved score, meaning never played, becomes 0.
			if (levelIndex.Branch != -1 && setMaxScore)
			{
				int score = Singleton<SaveManager>.Instance.User.GetScore(levelIndex.CodifiedIndex);
				levelsData[levelIndex].maxScore = ((score >= 0) ? score : 0);
			}
			object value;
			// A tutorial value of -1 means none. Each tutorial is also mapped to the power-up it
			// unlocks or the boosters it explains; if two levels name the same one, the later in
			// dictionary order wins.
			if (levelConfig.TryGetValue("tutorial", out value) && (long)value != -1)
			{
				Tutorials tutorials = (Tutorials)(int)(long)value;
				tutorialsByLevel[levelsData[levelIndex].codifiedIndex] = tutorials;
				switch (tutorials)
				{
				case Tutorials.SUPER_AIM:
					unlockPowerupInLevel[PowerUpType.SUPER_AIM] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.BOOSTERS_PACK:
					unlockPowerupInLevel[PowerUpType.BOOSTERS_PACK] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.SUN_BLAST:
					unlockPowerupInLevel[PowerUpType.SUN_BLAST] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.SNOWGIES:
					unlockPowerupInLevel[PowerUpType.SNOWGIES] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.GROWING_BALL:
					explainBoosterInLevel[Booster.growingBall] = levelsData[levelIndex].codifiedIndex;
					explainBoosterInLevel[Booster.gummyBall] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.DOUBLE_BALL:
					explainBoosterInLevel[Booster.doubleBall] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.SHOCK_WAVE:
					explainBoosterInLevel[Booster.shockWaveBall] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.FIRE_BALL:
					explainBoosterInLevel[Booster.fireBall] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.SCORE_MULTIPLIER:
					explainBoosterInLevel[Booster.scoreMultBall] = levelsData[levelIndex].codifiedIndex;
					break;
				case Tutorials.FIRE_BALL_POWERUP:
					unlockPowerupInLevel[PowerUpType.FIREBALL] = levelsData[levelIndex].codifiedIndex;
					unlockPowerupInLevel[PowerUpType.FIREBALL_PRE_LEVEL] = levelsData[levelIndex].codifiedIndex;
					break;
				}
			}
		}
	}

	public static LevelData ParseLevelConfig(string levelName, Dictionary<string, object> levelConfig)
	{
		LevelData levelData = new LevelData();
		int number = (int)(long)levelConfig["number"];
		int branch = 0;
		// A missing or non-integer branch leaves the level in the main branch 0.
		try
		{
			branch = (int)(long)levelConfig["branch"];
		}
		catch (Exception)
		{
		}
		LevelIndex levelIndex = new LevelIndex(number, branch);
		// Scale is given in percent and defaults to 100, so 150 becomes 1.5.
		int scale = 100;
		if (levelConfig.ContainsKey("scale"))
		{
			scale = (int)(long)levelConfig["scale"];
		}
		levelData.name = levelName;
		levelData.number = number;
		levelData.branch = branch;
		levelData.codifiedIndex = levelIndex.CodifiedIndex;
		levelData.type = (LevelType)(int)(long)levelConfig["type"];
		levelData.scale = (float)scale / 100f;
		levelData.balls = (int)(long)levelConfig["balls"];
		List<object> scoresList = (List<object>)levelConfig["scores"];
		levelData.scores = new int[scoresList.Count];
		for (int i = 0; i < scoresList.Count; i++)
		{
			levelData.scores[i] = (int)(long)scoresList[i];
		}
		try
		{
			// extra may be an integer, stored as its decimal text, or already a string.
			levelData.extra = ((int)(long)levelConfig["extra"]).ToString();
		}
		catch (Exception)
		{
			levelData.extra = (string)levelConfig["extra"];
		}
		object value;
		if (levelConfig.TryGetValue("random", out value))
		{
			levelData.randomGoals = (int)(long)value;
		}
		else
		{
			levelData.randomGoals = 0;
		}
		object value2;
		if (levelConfig.TryGetValue("rewards", out value2))
		{
			Dictionary<string, object> rewardsConfig = value2 as Dictionary<string, object>;
			levelData.rewards = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> item in rewardsConfig)
			{
				levelData.rewards.Add(item.Key, (int)(long)item.Value);
			}
		}
		object value3;
		if (levelConfig.TryGetValue("snowgies", out value3))
		{
			Dictionary<string, object> snowgiesConfig = value3 as Dictionary<string, object>;
			levelData.snowgies = new Dictionary<string, int>();
			foreach (KeyValuePair<string, object> item2 in snowgiesConfig)
			{
				if (item2.Key == "MOVE")
				{
					// MOVE is a boolean in the configuration but is stored as 1 or 0 so all
					// snowgie settings share one int dictionary.
					levelData.snowgies.Add(item2.Key, (!(bool)item2.Value) ? 0 : 1);
				}
				else
				{
					levelData.snowgies.Add(item2.Key, (int)(long)item2.Value);
				}
			}
		}
		else if (levelData.type == LevelType.SNOWGIE || levelData.type == LevelType.DUCKLINGS)
		{
			// Snowgie and duckling levels without a snowgies block still get all four keys at 0,
			// so readers can index them directly.
			levelData.snowgies = new Dictionary<string, int>();
			levelData.snowgies.Add("TOTAL", 0);
			levelData.snowgies.Add("MAX", 0);
			levelData.snowgies.Add("TURNS", 0);
			levelData.snowgies.Add("MOVE", 0);
		}
		if (levelConfig.ContainsKey("dynamicDifficulty"))
		{
			// Optional; dynamicDifficulty stays null when the key is absent, as rewards does.
			levelData.dynamicDifficulty = new DynamicDifficultyConfig(levelConfig["dynamicDifficulty"] as Dictionary<string, object>);
		}
		return levelData;
	}

	public Tutorials GetTutorialByLevel(int codifiedIndexSearched)
	{
		Tutorials result = Tutorials.NONE;
		if (tutorialsByLevel.ContainsKey(codifiedIndexSearched))
		{
			result = tutorialsByLevel[codifiedIndexSearched];
		}
		return result;
	}

	public int GetLevelByTutorial(Tutorials tutorial)
	{
		// Returns the first match in dictionary order, or 0 when no level teaches that tutorial.
		int result = 0;
		foreach (KeyValuePair<int, Tutorials> item in tutorialsByLevel)
		{
			if (tutorial == item.Value)
			{
				result = item.Key;
				break;
			}
		}
		return result;
	}

	public bool IsLevelTutorial(PowerUpType powerUp, int codifiedLevelIndex)
	{
		bool result = false;
		// Only these four power-ups are checked; any other yields false.
		switch (powerUp)
		{
		case PowerUpType.SUPER_AIM:
			result = GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SUPER_AIM;
			break;
		case PowerUpType.BOOSTERS_PACK:
			result = GetTutorialByLevel(codifiedLevelIndex) == Tutorials.BOOSTERS_PACK;
			break;
		case PowerUpType.SNOWGIES:
			result = GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SNOWGIES;
			break;
		case PowerUpType.SUN_BLAST:
			result = GetTutorialByLevel(codifiedLevelIndex) == Tutorials.SUN_BLAST;
			break;
		}
		return result;
	}

	public bool IsLevelTutorial(Tutorials tutorial, int codifiedLevelIndex)
	{
		return GetTutorialByLevel(codifiedLevelIndex) == tutorial;
	}

	public bool IsPowerUpUnlocked(PowerUpType powerUp, int codifiedLevelIndex)
	{
		return true;
	}

	public int UnlockPowerupInLevel(PowerUpType powerUp)
	{
		if (unlockPowerupInLevel.ContainsKey(powerUp))
		{
			return unlockPowerupInLevel[powerUp];
		}
		// -1 means no level unlocks that power-up.
		return -1;
	}

	public bool IsBoosterUnlocked(Booster booster, int codifiedLevelIndex)
	{
		return true;
	}

	public void ReloadLevelsInfo()
	{
		// Rebuilds the static singleton from fresh configuration and saved scores, then restores
		// its selection; the old instance's data is discarded.
		LevelIndex levelIndex = new LevelIndex(instance.SelectedLevel.number, instance.SelectedLevel.branch);
		instance = new Level();
		instance.selectedLevelIndex = levelIndex;
	}

	public int GetSelectedLevelNumber()
	{
		// The stored number is zero-based; this returns the one-based number.
		return selectedLevelIndex.Number + 1;
	}

	public int GetSelectedLevelBranch()
	{
		return selectedLevelIndex.Branch;
	}

	public LevelData GetLevel(int levelNumber, int branch = 0)
	{
		// levelNumber is one-based. A value of 0 redirects to the main branch, so GetLevel(0, 3)
		// returns main-branch number 2. Returns null when the level does not exist.
		levelNumber--;
		if (levelNumber == -1)
		{
			levelNumber = branch - 1;
			branch = 0;
		}
		LevelData value = null;
		levelsData.TryGetValue(new LevelIndex(levelNumber, branch), out value);
		return value;
	}

	public void SaveLevelData(int stars = 0)
	{
		// Stores the selected level's maxScore and the given stars under its packed index; the
		// level must be in levelsData.
		Singleton<SaveManager>.Instance.User.SetScore(selectedLevelIndex.CodifiedIndex, levelsData[selectedLevelIndex].maxScore);
		Singleton<SaveManager>.Instance.User.SetStar(selectedLevelIndex.CodifiedIndex, stars);
	}

	public string GetGoalDescription(LevelType type)
	{
		// Returns a text key per goal type, or an empty string for types not listed.
		string text = string.Empty;
		switch (type)
		{
		case LevelType.COLORED:
			text = "break_pink";
			break;
		case LevelType.TORCH:
			text = "extingish_torches";
			break;
		case LevelType.COLORED_AND_TORCH:
			text = "pink_and_torches";
			break;
		case LevelType.DROP_HEART:
			text = "drop_hearts";
			break;
		case LevelType.TROLLS_CRYSTALS:
			text = "illuminate_gems";
			break;
		case LevelType.TROLLS:
			text = "awake_trolls";
			break;
		case LevelType.BUILD_A_SCULPTURE:
			text = "Build the sculpture by placing the pieces in order";
			break;
		case LevelType.FIGHT_THE_FREEZING:
			text = "clear_snow";
			break;
		case LevelType.HOLES:
			text = "holes";
			break;
		case LevelType.SNOWGIE:
			text = "hit_snowgies";
			break;
		case LevelType.PAINT:
			text = "paint";
			break;
		case LevelType.SCORE:
			text = "reach_score";
			break;
		case LevelType.SUNFLOWER:
			text = "open_sunflowers";
			break;
		case LevelType.HONEY:
			text = "honey";
			break;
		case LevelType.REVEAL_THE_SHAPES:
			text = "reveal_shapes";
			break;
		case LevelType.CRYSTAL_BALL:
			text = "frozen_elements";
			break;
		case LevelType.DUCKLINGS:
			text = "hit_ducklings";
			break;
		}
		return text;
	}

	public string GetWinDescription(int numStars)
	{
		string text = string.Empty;
		// The integer Range excludes its upper bound, so the variant is 0, 1 or 2. A star count
		// outside 1 to 3 returns an empty string.
		int variant = UnityEngine.Random.Range(0, 3);
		if (numStars == 1)
		{
			switch (variant)
			{
			case 0:
				text = "1star_a";
				break;
			case 1:
				text = "1star_b";
				break;
			case 2:
				text = "1star_c";
				break;
			}
		}
		else if (numStars == 2)
		{
			switch (variant)
			{
			case 0:
				text = "2star_a";
				break;
			case 1:
				text = "2star_b";
				break;
			case 2:
				text = "2star_c";
				break;
			}
		}
		else if (numStars == 3)
		{
			switch (variant)
			{
			case 0:
				text = "3star_a";
				break;
			case 1:
				text = "3star_b";
				break;
			case 2:
				text = "3star_c";
				break;
			}
		}
		return text;
	}

	public string GetLoseDescription(LoseType loseType)
	{
		string text = string.Empty;
		// Running out of balls, the plain loss, follows the selected level's goal type; a specific
		// lose type overrides the level type.
		if (loseType == LoseType.NO_MORE_BALLS)
		{
			switch (SelectedLevel.type)
			{
			case LevelType.COLORED:
				text = "lose_break_pink";
				break;
			case LevelType.TORCH:
				text = "lose_extingish_torches";
				break;
			case LevelType.COLORED_AND_TORCH:
				text = "lose_pink_and_torches";
				break;
			case LevelType.DROP_HEART:
				text = "lose_drop_hearts";
				break;
			case LevelType.TROLLS_CRYSTALS:
				text = "lose_illuminate_gems";
				break;
			case LevelType.TROLLS:
				text = "lose_awake_trolls";
				break;
			case LevelType.BUILD_A_SCULPTURE:
				text = "Oh no! You haven't finished the sculpture.";
				break;
			case LevelType.FIGHT_THE_FREEZING:
				text = "lose_clear_snow";
				break;
			case LevelType.HOLES:
				text = "lose_holes";
				break;
			case LevelType.SNOWGIE:
				text = "lose_hit_snowgies";
				break;
			case LevelType.PAINT:
				text = "lose_paint";
				break;
			case LevelType.SCORE:
				text = "lose_score";
				break;
			case LevelType.SUNFLOWER:
				text = "lose_sunflowers";
				break;
			case LevelType.HONEY:
				text = "lose_honey";
				break;
			case LevelType.REVEAL_THE_SHAPES:
				text = "lose_reveal_shapes";
				break;
			case LevelType.CRYSTAL_BALL:
				text = "lose_frozen_elements";
				break;
			case LevelType.DUCKLINGS:
				text = "lose_hit_ducklings";
				break;
			}
		}
		else if (loseType == LoseType.SNOWGIES_NOT_RESCUED)
		{
			text = "lose_hit_snowgies";
		}
		else if (loseType == LoseType.FRAGILE_OBJECT_BROKEN)
		{
			text = "Oh no! You broke the crystal object!";
		}
		else if (loseType == LoseType.TROLL_CRYSTAL_DESTROYED)
		{
			text = "Oops! You destroyed a troll gem!";
		}
		return text;
	}

	public bool PendingLastBranch()
	{
		LevelData levelData = null;
		// Looks, from MaxLevel downward, for the highest side branch whose first level exists.
		// GetLevel(1, b+1) means branch b+1, number 0, so branches 2 to MaxLevel+1 are checked.
		for (int branchNumber = Singleton<SaveManager>.Instance.User.MaxLevel; branchNumber > 0; branchNumber--)
		{
			LevelData level = Instance.GetLevel(1, branchNumber + 1);
			if (level != null)
			{
				levelData = level;
				break;
			}
		}
		if (levelData != null)
		{
			FrozenUser user = Singleton<SaveManager>.Instance.User;
			int number;
			// Walks that branch's levels from the first until GetLevel returns null; any level
			// with no saved score (-1) makes the branch pending.
			for (number = 1; (levelData = Instance.GetLevel(number, levelData.branch)) != null; number++)
			{
				if (user.GetScore(levelData.codifiedIndex) == -1)
				{
					return true;
				}
			}
		}
		return false;
	}

	public int GetStarsByLevelAndScore(int levelCodifiexIndex, int score)
	{
		// Defaults to 1 star, even for an unknown level. With scores {1000, 2000, 3000}, 2500
		// gives 2 and 3000 gives 3. The level's scores array needs at least three entries.
		int result = 1;
		LevelIndex levelIndex = new LevelIndex(levelCodifiexIndex, true);
		if (levelsData.ContainsKey(levelIndex))
		{
			if (score >= levelsData[levelIndex].scores[2])
			{
				result = 3;
			}
			else if (score >= levelsData[levelIndex].scores[1])
			{
				result = 2;
			}
		}
		return result;
	}
}
