using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places the snowgies (ducklings on duckling levels) of a snowgie level on random free tiles,
/// weighted by the tile's SnowgieCandidate (weight 1 without one), refills them and makes the live
/// ones jump to other free tiles between turns.
/// </summary>
public class RandomSnowgies : MonoBehaviour
{
	public GameObject snowgiePrefab;
	public GameObject ducklingPrefab;
	public float snowgiesRefillTime = 1f;

	[HideInInspector]
	public List<Snowgie> actualSnowgies = new List<Snowgie>();

	private LevelType _levelType;

	/// <summary>
	/// Puts the first snowgies on the board, counting any the level already holds: maxSnowgies,
	/// or fewer when the level needs fewer. The game mode takes them as its goals.
	/// </summary>
	public void Init(int maxSnowgies, LevelType levelType)
	{
		_levelType = levelType;
		actualSnowgies.AddRange(FindObjectsOfType<Snowgie>());
		int total;
		if (Level.Instance.SelectedLevel.snowgies.TryGetValue("TOTAL", out total) && total < maxSnowgies)
			maxSnowgies = total;
		Spawn(maxSnowgies);
	}

	/// <summary>
	/// Adds snowgies until maxSnowgies live ones stand on the board, as far as free tiles allow,
	/// and makes them goals. Returns true when at least one was added.
	/// </summary>
	public bool RefillSnowgies(int maxSnowgies)
	{
		List<Snowgie> added = Spawn(maxSnowgies);
		foreach (Snowgie snowgie in added)
			GameController.instance.goals.Add(snowgie.gameObject);
		return added.Count > 0;
	}

	private List<Snowgie> Spawn(int maxSnowgies)
	{
		List<Snowgie> added = new List<Snowgie>();
		for (int i = LiveSnowgies().Count; i < maxSnowgies; i++)
		{
			MortalObject tile = RandomFreeTile(null);
			if (tile == null)
				break;

			Snowgie snowgie = ((GameObject)Instantiate(_levelType == LevelType.DUCKLINGS ? ducklingPrefab : snowgiePrefab)).GetComponent<Snowgie>();
			snowgie.Show(tile);
			actualSnowgies.Add(snowgie);
			added.Add(snowgie);
		}
		return added;
	}

	/// <summary>
	/// With move, each live snowgie jumps to another free tile. Returns whether the level can
	/// still be won: some live snowgie stands on a live tile.
	/// </summary>
	public bool MoveSnowgies(bool move)
	{
		List<Snowgie> live = LiveSnowgies();
		if (move)
		{
			foreach (Snowgie snowgie in live)
			{
				MortalObject tile = RandomFreeTile(snowgie.tile);
				if (tile != null)
					snowgie.JumpToTile(tile);
			}
		}

		foreach (Snowgie snowgie in live)
		{
			if (snowgie.tile != null && snowgie.tile.IsAlive)
				return true;
		}
		return false;
	}

	private List<Snowgie> LiveSnowgies()
	{
		actualSnowgies.RemoveAll(snowgie => snowgie == null);
		return actualSnowgies.FindAll(snowgie => !snowgie.dead && !snowgie.destroyed);
	}

	/// <summary>
	/// A random live tile that is no snowgie and holds none, other than exclude.
	/// </summary>
	private MortalObject RandomFreeTile(MortalObject exclude)
	{
		List<MortalObject> tiles = new List<MortalObject>();
		List<Snowgie> live = LiveSnowgies();
		foreach (MortalObject tile in GameController.instance.mortalObjects)
		{
			if (tile == null || tile == exclude || tile is Snowgie || !tile.IsAlive || !tile.gameObject.activeInHierarchy
				|| live.Exists(snowgie => snowgie.tile == tile))
				continue;
			tiles.Add(tile);
		}
		return tiles.RandomWeighted(tile =>
		{
			SnowgieCandidate candidate = tile.GetComponent<SnowgieCandidate>();
			return candidate != null ? candidate.Weight : 1f;
		});
	}
}
