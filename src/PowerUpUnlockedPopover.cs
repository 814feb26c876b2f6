using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Announces the power-up unlocked on the map, over the dark background. Its button (and Escape)
/// closes it and lets the map go on to the next level summary.
/// </summary>
public class PowerUpUnlockedPopover : Popover
{
	public Text title;

	public GameObject superAim;
	public GameObject airDrop;
	public GameObject fireBall;
	public GameObject sunBlast;
	public GameObject snowgies;

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && IsShowed && !UIController.Instance.alertsLoadingPopover.IsShowed)
			ContinueButtonClicked();
	}

	public void Show(PowerUpType powerUpType)
	{
		superAim.SetActive(powerUpType == PowerUpType.SUPER_AIM);
		airDrop.SetActive(powerUpType == PowerUpType.BOOSTERS_PACK);
		fireBall.SetActive(powerUpType == PowerUpType.FIREBALL);
		sunBlast.SetActive(powerUpType == PowerUpType.SUN_BLAST);
		snowgies.SetActive(powerUpType == PowerUpType.SNOWGIES);
		title.text = Singleton<Localization>.Instance.Get(Singleton<PowerUpsManager>.Instance.GetPluralTranslationKey(powerUpType));

		// The map plays the unlock sound itself.
		UIController.PopoverAction(true, Show, UISound.NONE);
	}

	public void ContinueButtonClicked()
	{
		UIController.PopoverAction(false, Hide, UISound.CLICK);
		MapController.instance.UnlockedPowerUpButtonClicked();
	}
}
