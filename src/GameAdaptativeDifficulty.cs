using UnityEngine;

/// <summary>
/// Eases a level as the player keeps failing it, following the level's dynamicDifficulty: from
/// minTries on, each try moves the level a step closer to the configured values, reached at
/// maxTries. The blizzard covers fewer (or more) tiles, and a growing share of the objects marked
/// with DynamicDifficultyElement is taken out of the level.
/// </summary>
public class GameAdaptativeDifficulty : MonoBehaviour
{
	/// <summary>
	/// 0 below minTries, 1 from maxTries on, in equal steps between. With minTries 3 and maxTries
	/// 5, tries 3, 4 and 5 give a third, two thirds and all of the change.
	/// </summary>
	static float Easing(LevelData level, int tries)
	{
		DynamicDifficultyConfig config = level.dynamicDifficulty;
		return config == null ? 0f : Mathf.InverseLerp(config.minTries - 1, Mathf.Max(config.minTries, config.maxTries), tries);
	}

	/// <summary>
	/// Tiles each blizzard covers: the level's extra value (1 when it has none), moved toward the
	/// configured Blizzard value by the easing.
	/// </summary>
	public static int GetBlizzardTilesToCover(LevelData level, int tries)
	{
		int tiles;
		if (!int.TryParse(level.extra, out tiles))
			tiles = 1;

		float target;
		if (level.dynamicDifficulty != null && level.dynamicDifficulty.config.TryGetValue(DynamicDifficultyParameter.Blizzard, out target))
			tiles = Mathf.RoundToInt(Mathf.Lerp(tiles, target, Easing(level, tries)));
		return tiles;
	}

	/// <summary>
	/// Deactivates the eased share of the level's DynamicDifficultyElement objects, in hierarchy
	/// order, before the level's objects are collected.
	/// </summary>
	public static void ChangeDifficultyIfNeeded(LevelData level, GameObject levelObject, int tries)
	{
		DynamicDifficultyElement[] elements = levelObject.GetComponentsInChildren<DynamicDifficultyElement>();
		int toRemove = Mathf.RoundToInt(elements.Length * Easing(level, tries));
		for (int i = 0; i < toRemove; i++)
			elements[i].gameObject.SetActive(false);
	}
}
