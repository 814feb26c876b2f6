/*
 * Holds the editable metadata of one level as an editor asset and tracks whether it has changed
 * since the last snapshot. Each tracked field has a paired original value. ResetOriginalValues
 * copies the current values into the originals, and Dirty compares the two sets, with
 * SnowgiesChanged and DynamicDifficultyChanged comparing the dictionary parts entry by entry.
 * Serialize flattens the current values into a string-keyed dictionary for export, and GetCopy
 * builds a fresh instance that starts with no pending changes. Scene assets are recognized and
 * named by the text their ToString returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class LevelInfo : ScriptableObject
{
	/// <summary>
	/// IsInCorrectPath compares against literal copies of the first two paths, so changing a value
	/// here does not change that check.
	/// </summary>
	public const string PRODUCTION_LEVELS_PATH = "Assets/Data/Scenes/Levels/";
	public const string INPROGRESS_LEVELS_PATH = "Assets/Data/Scenes/Levels/InProgress/";
	public const string NOPRODUCTION_LEVELS_PATH = "Assets/Data/Scenes/Levels/NoProduction/";

	/// <summary>
	/// Only ever holds a scene asset or null, because the LevelScene setter rejects anything else.
	/// </summary>
	private UnityEngine.Object levelScene;
	private UnityEngine.Object originalLevelScene;
	/// <summary>
	/// Set by ResetOriginalValues to the scene name at snapshot time, and null until the first
	/// snapshot.
	/// </summary>
	private string originalName;
	private int number;
	private int originalBranchStart;
	private int branchStart;
	/// <summary>
	/// The originals of enum fields are kept as ints and compared against the cast current values.
	/// </summary>
	private int originalType;
	private LevelType type;
	/// <summary>
	/// Defaults to 1, which Serialize writes as 100.
	/// </summary>
	private float scale = 1f;
	private float originalScale;
	private int originalDifficulty;
	private Difficulty difficulty;
	private int originalBalls;
	private int balls;
	/// <summary>
	/// Both arrays are fixed at three entries, which the Scores setter, Dirty and
	/// ResetOriginalValues index as 0 to 2.
	/// </summary>
	private int[] originalScores = new int[3];
	private int[] scores = new int[3];
	private string originalExtra;
	private string extra;
	private int originalRandomGoals;
	private int randomGoals;
	private int originalTutorial;
	private Tutorials tutorial;
	private Dictionary<int, int> originalSnowgies;
	private Dictionary<int, int> snowgies;
	private DynamicDifficultyConfig originalDynamicDifficulty;
	private DynamicDifficultyConfig dynamicDifficulty;

	public bool Dirty
	{
		get
		{
			// Compares every tracked field with its snapshot. Number is exported but not checked,
			// so changing only Number leaves the asset clean. Before the first ResetOriginalValues
			// the originals hold defaults, so most set values read as dirty.
			return this.originalLevelScene != this.levelScene || this.originalName != this.LevelName || this.originalBranchStart != this.branchStart || this.originalType != (int)this.type || this.originalScale != this.scale || this.originalDifficulty != (int)this.difficulty || this.originalBalls != this.balls || this.originalExtra != this.extra || this.originalScores[0] != this.scores[0] || this.originalScores[1] != this.scores[1] || this.originalScores[2] != this.scores[2] || this.originalRandomGoals != this.randomGoals || this.originalTutorial != (int)this.tutorial || this.SnowgiesChanged() || this.DynamicDifficultyChanged();
		}
	}

	public UnityEngine.Object LevelScene
	{
		get
		{
			return this.levelScene;
		}
		set
		{
			// Null and identical values are ignored, so this setter cannot clear a scene once one
			// is set. Any object whose ToString lacks the scene-asset suffix is silently rejected,
			// and the previous scene is kept.
			if (this.levelScene != value && value != null)
			{
				string value2 = value.ToString();
				if (value2.Contains(" (UnityEngine.SceneAsset)"))
				{
					this.levelScene = value;
				}
			}
		}
	}

	public UnityEngine.Object OriginalLevelScene
	{
		get
		{
			return this.originalLevelScene;
		}
	}

	public string LevelName
	{
		get
		{
			// Strips the type suffix from the asset's ToString, e.g. "Level12
			// (UnityEngine.SceneAsset)" becomes "Level12"; with no scene the name is "New Level".
			return (!(this.levelScene == null)) ? this.levelScene.ToString().Substring(0, this.levelScene.ToString().IndexOf(" (UnityEngine.SceneAsset)")) : "New Level";
		}
	}

	public string OriginalName
	{
		get
		{
			// Falls back to the current name until ResetOriginalValues has stored one.
			return this.originalName != null ? this.originalName : this.LevelName;
		}
	}

	public int Number
	{
		get
		{
			return this.number;
		}
		set
		{
			if (this.number != value)
			{
				this.number = value;
			}
		}
	}

	public int BranchStart
	{
		get
		{
			return this.branchStart;
		}
		set
		{
			if (this.branchStart != value)
			{
				this.branchStart = value;
			}
		}
	}

	public LevelType Type
	{
		get
		{
			return this.type;
		}
		set
		{
			if (this.type != value)
			{
				this.type = value;
			}
		}
	}

	public float Scale
	{
		get
		{
			return this.scale;
		}
		set
		{
			if (this.scale != value)
			{
				this.scale = value;
			}
		}
	}

	public Difficulty Difficulty
	{
		get
		{
			return this.difficulty;
		}
		set
		{
			if (this.difficulty != value)
			{
				this.difficulty = value;
			}
		}
	}

	public int Balls
	{
		get
		{
			return this.balls;
		}
		set
		{
			if (this.balls != value)
			{
				this.balls = value;
			}
		}
	}

	public int[] Scores
	{
		get
		{
			return this.scores;
		}
		set
		{
			// Copies the first three entries into the existing array instead of keeping the passed
			// one. The value therefore needs at least three elements, and later edits to the
			// source array do not reach this instance.
			for (int i = 0; i < 3; i++)
			{
				if (this.scores[i] != value[i])
				{
					this.scores[i] = value[i];
				}
			}
		}
	}

	public string Extra
	{
		get
		{
			return this.extra;
		}
		set
		{
			if (this.extra != value)
			{
				this.extra = value;
			}
		}
	}

	public int RandomGoals
	{
		get
		{
			return this.randomGoals;
		}
		set
		{
			if (this.randomGoals != value)
			{
				this.randomGoals = value;
			}
		}
	}

	public Tutorials Tutorial
	{
		get
		{
			return this.tutorial;
		}
		set
		{
			if (this.tutorial != value)
			{
				this.tutorial = value;
			}
		}
	}

	public Dictionary<int, int> Snowgies
	{
		get
		{
			return this.snowgies;
		}
		set
		{
			if (this.snowgies != value)
			{
				this.snowgies = value;
			}
		}
	}

	public DynamicDifficultyConfig DynamicDifficulty
	{
		get
		{
			return this.dynamicDifficulty;
		}
		set
		{
			if (this.dynamicDifficulty != value)
			{
				this.dynamicDifficulty = value;
			}
		}
	}

	public void ResetOriginalValues()
	{
		// Takes a snapshot of the current values so that Dirty reads false until something changes
		// again.
		this.originalLevelScene = this.levelScene;
		this.originalName = this.LevelName;
		this.originalBranchStart = this.branchStart;
		this.originalType = (int)this.type;
		this.originalScale = this.scale;
		this.originalDifficulty = (int)this.difficulty;
		this.originalBalls = this.balls;
		// Scores are copied element by element so the original array stays separate from the live
		// one.
		for (int i = 0; i < 3; i++)
		{
			this.originalScores[i] = this.scores[i];
		}
		this.originalExtra = this.extra;
		this.originalRandomGoals = this.randomGoals;
		this.originalTutorial = (int)this.tutorial;
		// The dictionary and config are stored by reference, so after this call each original
		// field points at the same object as its live field.
		this.originalSnowgies = this.snowgies;
		this.originalDynamicDifficulty = this.dynamicDifficulty;
	}

	public Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["number"] = this.number;
		dictionary["branch"] = this.branchStart;
		dictionary["type"] = (int)this.type;
		// Scale is exported as a rounded percentage, e.g. 1.25 becomes 125 and 0.333 becomes 33.
		dictionary["scale"] = Mathf.RoundToInt(this.scale * 100f);
		dictionary["difficulty"] = (int)this.difficulty;
		dictionary["balls"] = this.balls;
		// The live scores array is placed in the result, not a copy.
		dictionary["scores"] = this.scores;
		dictionary["extra"] = this.extra;
		dictionary["random"] = this.randomGoals;
		dictionary["tutorial"] = (int)this.tutorial;
		Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
		if (this.snowgies != null)
		{
			// Maps numeric snowgie keys to names: -1 becomes TOTAL, 0 becomes MAX and 1 becomes
			// TURNS. Key 2 becomes MOVE as a boolean that is true only when its value is 1. Any
			// other key is left out.
			foreach (KeyValuePair<int, int> current in this.snowgies)
			{
				if (current.Key == -1)
				{
					dictionary2.Add("TOTAL", current.Value);
				}
				else if (current.Key == 0)
				{
					dictionary2.Add("MAX", current.Value);
				}
				else if (current.Key == 1)
				{
					dictionary2.Add("TURNS", current.Value);
				}
				else if (current.Key == 2)
				{
					dictionary2.Add("MOVE", current.Value == 1);
				}
			}
			dictionary["snowgies"] = dictionary2;
		}
		else if (this.type == LevelType.SNOWGIE || this.type == LevelType.DUCKLINGS)
		{
			return null;
		}
		if (this.dynamicDifficulty != null)
		{
			Dictionary<string, object> dictionary3 = this.dynamicDifficulty.ToDict();
			// The Blizzard parameter is exported only for FIGHT_THE_FREEZING levels. The removal
			// works on the new dictionary from ToDict and leaves the stored config untouched.
			if (this.type != LevelType.FIGHT_THE_FREEZING)
			{
				dictionary3.Remove(DynamicDifficultyParameter.Blizzard.ToString());
			}
			dictionary["dynamicDifficulty"] = dictionary3;
		}
		return dictionary;
	}

	public static bool IsValidLevelSceneAsset(UnityEngine.Object o)
	{
		// Uses the same ToString suffix test as the LevelScene setter.
		return o != null && o.ToString().Contains(" (UnityEngine.SceneAsset)");
	}

	public static bool IsInCorrectPath(string path, string name)
	{
		// Takes everything before the first occurrence of name and requires it to equal the
		// production or in-progress folder exactly. For example, path
		// "Assets/Data/Scenes/Levels/InProgress/L5.unity" with name "L5" passes, while a
		// NoProduction path or a deeper subfolder fails. If name is absent from path, IndexOf
		// gives -1 and Substring throws.
		return path.Substring(0, path.IndexOf(name)) == "Assets/Data/Scenes/Levels/" || path.Substring(0, path.IndexOf(name)) == "Assets/Data/Scenes/Levels/InProgress/";
	}

	public static string CleanLevelSceneAssetName(UnityEngine.Object o)
	{
		// Expects a scene asset; for any other object the suffix is missing, IndexOf returns -1
		// and Substring throws.
		return o.ToString().Substring(0, o.ToString().IndexOf(" (UnityEngine.SceneAsset)"));
	}

	private bool SnowgiesChanged()
	{
		// The same reference, including both being null, means unchanged.
		if (this.snowgies == this.originalSnowgies)
		{
			return false;
		}
		if (this.snowgies == null && this.originalSnowgies != null)
		{
			return true;
		}
		// A new empty dictionary set where the original is missing does not count as a change.
		if (this.snowgies != null && this.originalSnowgies == null)
		{
			return this.snowgies.Count != 0;
		}
		// Once the counts are equal, checking every current key for presence and value is enough
		// to detect any difference.
		if (this.snowgies.Count != this.originalSnowgies.Count)
		{
			return true;
		}
		using (Dictionary<int, int>.KeyCollection.Enumerator enumerator = this.snowgies.Keys.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int current = enumerator.Current;
				if (!this.originalSnowgies.ContainsKey(current) || this.snowgies[current] != this.originalSnowgies[current])
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool DynamicDifficultyChanged()
	{
		// Checks run from cheap to detailed: reference, then nullness of the object and its
		// config, then the try bounds, the entry count and finally each parameter value.
		if (this.dynamicDifficulty == this.originalDynamicDifficulty)
		{
			return false;
		}
		if ((this.dynamicDifficulty == null || this.originalDynamicDifficulty == null) || (this.dynamicDifficulty.config == null && this.originalDynamicDifficulty.config != null))
		{
			return true;
		}
		if ((this.dynamicDifficulty != null && this.originalDynamicDifficulty == null) || (this.dynamicDifficulty.config != null && this.originalDynamicDifficulty.config == null))
		{
			return true;
		}
		if (this.dynamicDifficulty.minTries != this.originalDynamicDifficulty.minTries || this.dynamicDifficulty.maxTries != this.originalDynamicDifficulty.maxTries)
		{
			return true;
		}
		if (this.dynamicDifficulty.config.Count != this.originalDynamicDifficulty.config.Count)
		{
			return true;
		}
		using (Dictionary<DynamicDifficultyParameter, float>.KeyCollection.Enumerator enumerator = this.dynamicDifficulty.config.Keys.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				DynamicDifficultyParameter current = enumerator.Current;
				if (!this.originalDynamicDifficulty.config.ContainsKey(current) || this.dynamicDifficulty.config[current] != this.originalDynamicDifficulty.config[current])
				{
					return true;
				}
			}
		}
		return false;
	}

	public static LevelInfo GetCopy(LevelInfo oldInfo)
	{
		LevelInfo levelInfo = ScriptableObject.CreateInstance<LevelInfo>();
		// Values go through the property setters, so the copy's scene passes the same scene-asset
		// filter. Scores land in the new instance's own array, while snowgies and dynamic
		// difficulty stay shared with oldInfo.
		levelInfo.LevelScene = oldInfo.LevelScene;
		levelInfo.Number = oldInfo.Number;
		levelInfo.BranchStart = oldInfo.BranchStart;
		levelInfo.Difficulty = oldInfo.Difficulty;
		levelInfo.Type = oldInfo.Type;
		levelInfo.Balls = oldInfo.Balls;
		levelInfo.Scores = oldInfo.Scores;
		levelInfo.Extra = oldInfo.Extra;
		levelInfo.RandomGoals = oldInfo.RandomGoals;
		levelInfo.Tutorial = oldInfo.Tutorial;
		levelInfo.Snowgies = oldInfo.Snowgies;
		levelInfo.Scale = oldInfo.Scale;
		levelInfo.DynamicDifficulty = oldInfo.DynamicDifficulty;
		// Snapshots the copied values so the new instance starts with Dirty false.
		levelInfo.ResetOriginalValues();
		return levelInfo;
	}
}
