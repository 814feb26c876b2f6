using UnityEngine;

/// <summary>
/// Map chest of one treasure of the config. It can be tapped once the level before it is won and
/// until the treasure is opened; a tap opens it in the chest screen, which grants the treasure.
/// </summary>
public class TreasureChest : MapButton
{
	public string treasureId;
	public GameObject closedChest;
	public GameObject openedChest;

	private Treasure _treasure;

	public static void InitAllTreasureChests()
	{
		foreach (TreasureChest chest in FindObjectsOfType<TreasureChest>())
			chest.Init();
	}

	protected override void Start()
	{
		base.Start();
		Init();
	}

	public void Init()
	{
		_treasure = Singleton<AppConfig>.Instance.GetTreasure(treasureId);
		interactable = _treasure != null && _treasure.CanBeOpened;
		bool opened = _treasure != null && _treasure.HasBeenOpened;
		closedChest.SetActive(!opened);
		openedChest.SetActive(opened);
	}

	public override bool OnClick(bool ignoreBlock = false)
	{
		if (!base.OnClick(ignoreBlock) || !interactable || Overlay.Instance.IsShowed)
			return false;

		interactable = false;
		closedChest.SetActive(false);
		openedChest.SetActive(true);
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.chestOpens);
		TreasureChestController.instance.TreasureOpened = _treasure;
		TreasureChestController.instance.Show();
		return true;
	}
}
