using System.Collections;
using UnityEngine;

/// <summary>
/// Puts a pedestal on every level node of the map: the roadblock pedestal on the pending
/// roadblock's level, the coming-soon tile on the first level that is not playable yet, and the
/// node's own button elsewhere. The markers of the player and friends stand on the pedestals.
/// </summary>
public class PedestalsManager : MonoBehaviour
{
	public static PedestalsManager instance;

	public GameObject roadblockPedestalPrefab;
	public GameObject comingSoonPedestalPrefab;

	private LevelNode[] _nodes;

	private void Awake()
	{
		instance = this;
		MapController.RefreshRoadblockInfo();
		_nodes = FindObjectOfType<MapController>().GetComponentsInChildren<LevelNode>(true);
		foreach (LevelNode node in _nodes)
			Place(node, PedestalPrefab(node));
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	private GameObject PedestalPrefab(LevelNode node)
	{
		if (node.branch == 0 && MapController.NextRoadblock != null && node.number == MapController.NextRoadblock.level)
			return roadblockPedestalPrefab;
		if (node.branch == 0 && node.number == Singleton<AppConfig>.Instance.LastPlayableLevel + 1)
			return comingSoonPedestalPrefab;
		return node.buttonPrefab;
	}

	/// <summary>
	/// Gives the node its own button in place of the pedestal it has (an unlocked roadblock).
	/// </summary>
	public void AddPedestal(LevelNode node)
	{
		Place(node, node.buttonPrefab);
	}

	private void Place(LevelNode node, GameObject prefab)
	{
		Transform old = node.instantiatedButton;
		ResizableMapButton pedestal = Instantiate(prefab, node.transform, false).GetComponent<ResizableMapButton>();
		pedestal.path = node.path;
		pedestal.distance = node.distance;
		LevelButton levelButton = pedestal as LevelButton;
		if (levelButton != null)
		{
			levelButton.number = node.number;
			levelButton.branch = node.branch;
			// A map loaded after the start finds the user loaded: no "UserInfoLoaded" comes to set it up.
			if (Singleton<SaveManager>.Instance.UserInfoLoaded)
				levelButton.Init();
		}
		node.instantiatedButton = pedestal.transform;

		if (old != null)
		{
			// The markers standing on the old pedestal move to the new one.
			Transform from = old.GetComponent<ResizableMapButton>().pivot.GetChild(0);
			while (from.childCount > 0)
				from.GetChild(0).SetParent(pedestal.pivot.GetChild(0), false);
			Destroy(old.gameObject);
		}
	}

	/// <summary>
	/// After the coming-soon countdown: the levels from number on get their pedestals, growing one
	/// after another, and the coming-soon tile moves past the new last playable level.
	/// </summary>
	public IEnumerator UnlockCoroutine(float growTime, float growInterval, int number)
	{
		for (int n = number; n <= Singleton<AppConfig>.Instance.LastPlayableLevel + 1; n++)
		{
			foreach (LevelNode node in _nodes)
			{
				if (node.branch == 0 && node.number == n)
				{
					Place(node, PedestalPrefab(node));
					StartCoroutine(Grow(node.instantiatedButton, growTime));
					yield return new WaitForSeconds(growInterval);
				}
			}
		}
		LevelButton.InitAllActiveLevelButtons();
		MapController.instance.cameraScrollCanvas.SetActive(true);
	}

	private IEnumerator Grow(Transform pedestal, float time)
	{
		Vector3 scale = pedestal.localScale;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			pedestal.localScale = scale * (t / time);
			yield return null;
		}
		pedestal.localScale = scale;
	}

	/// <summary>
	/// Puts the user's marker on the node's pedestal; the node already lists the user.
	/// </summary>
	public void InstantiateUserIndicator(FacebookUser user, LevelNode node)
	{
		GameObject indicator = Instantiate(MapController.instance.friendIndicatorPrefab);
		Transform pivot = node.instantiatedButton != null ? node.instantiatedButton.GetComponent<ResizableMapButton>().pivot.GetChild(0) : node.transform;
		indicator.transform.SetParent(pivot, false);
		indicator.transform.localPosition = MapController.instance.friendPosOffset + node.indicatorOffset;
		indicator.GetComponent<PlayerIndicator>().Configure(user, node.indicatorOnSide ? (node.indicatorLeft ? IndicatorPosition.LEFT : IndicatorPosition.RIGHT) : IndicatorPosition.UP);
	}

	/// <summary>
	/// Removes the player's marker, the friends' markers or both, from the map and the nodes.
	/// </summary>
	public void DeleteUserIndicators(bool player, bool friends)
	{
		foreach (LevelNode node in _nodes)
			node.users.RemoveAll(user => user is FrozenUser ? player : friends);
		foreach (GameObject indicator in GameObject.FindGameObjectsWithTag("UserIndicator"))
		{
			if (indicator.name.StartsWith("Player -") ? player : friends)
				Destroy(indicator);
		}
	}
}
