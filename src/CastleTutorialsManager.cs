using System.Collections;
using UnityEngine;

/// <summary>
/// Map tutorials. The chest tutorial runs once per player, the first time its chest can be
/// opened: when the map is loaded and its menu is up, the tutorial popover points at the chest
/// and every other map button is blocked until the chest is tapped (TutorialChest).
/// </summary>
public class CastleTutorialsManager : MonoBehaviour
{
	private const string CHEST_TUTORIAL = "ChestTutorial";

	public static bool anyMapTutorialActive;

	private static CastleTutorialsManager _instance;

	public TutorialChest chestTutorial;

	public static CastleTutorialsManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = FindObjectOfType<CastleTutorialsManager>();
			return _instance;
		}
	}

	/// <summary>
	/// A map tutorial is due on this map and has not finished yet.
	/// </summary>
	public static bool WillShowTutorial
	{
		get
		{
			if (Instance == null || Singleton<SaveManager>.Instance.User.GetIntProgressPref(CHEST_TUTORIAL, 0) != 0)
				return false;
			Treasure treasure = Singleton<AppConfig>.Instance.GetTreasure(Instance.chestTutorial.cofre.treasureId);
			return treasure != null && treasure.CanBeOpened;
		}
	}

	private IEnumerator Start()
	{
		if (!WillShowTutorial)
			yield break;

		while (!MapController.instance.ResourcesLoaded || !MenuController.menuShowed)
			yield return null;

		anyMapTutorialActive = true;
		MapController.blockMapButtons = true;
		chestTutorial.tutorialPopover.UseMask(chestTutorial.cofre.transform.position);
		chestTutorial.tutorialPopover.Show();
	}

	private void OnDestroy()
	{
		anyMapTutorialActive = false;
	}

	/// <summary>
	/// Ends the chest tutorial when its chest is tapped.
	/// </summary>
	public void ZoomOutChest()
	{
		anyMapTutorialActive = false;
		MapController.blockMapButtons = false;
		Singleton<SaveManager>.Instance.User.SetIntProgressPref(CHEST_TUTORIAL, 1);
		Singleton<SaveManager>.Instance.SaveUser();
	}
}
