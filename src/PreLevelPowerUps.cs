using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pre-level power-up slots of a level popover. Slot i shows the i-th power-up offered, if it is
/// unlocked for the level, with the player's stock (or its price when there is none). A tap puts
/// the power-up in powerUpsSelected or takes it out, buying it with coins first when there is none;
/// the selection is spent on the level's first shot.
/// </summary>
public class PreLevelPowerUps : MonoBehaviour
{
	public Button[] buttons;
	public Text[] quantities;
	public GameObject[] selectedMarks;

	[NonSerialized]
	public List<PowerUpType> powerUpsSelected = new List<PowerUpType>();

	private PowerUpType[] _powerUps = new PowerUpType[0];

	private void Awake()
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			int slot = i;
			buttons[i].onClick.AddListener(() => SlotClicked(slot));
		}
	}

	public void Init(PowerUpType[] powerUps, LevelData level)
	{
		_powerUps = powerUps;
		powerUpsSelected.Clear();
		for (int i = 0; i < buttons.Length; i++)
			buttons[i].gameObject.SetActive(i < powerUps.Length && Level.Instance.IsPowerUpUnlocked(powerUps[i], level.codifiedIndex));
		Refresh();
	}

	private void SlotClicked(int slot)
	{
		PowerUpType powerUp = _powerUps[slot];
		SoundManager.Instance.PlayClickSound();
		if (!powerUpsSelected.Remove(powerUp))
		{
			if (Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(powerUp) > 0)
			{
				powerUpsSelected.Add(powerUp);
			}
			else
			{
				InAppsManager.context = "pre_game_store";
				Singleton<InAppsManager>.Instance.BuyWithVirtualCoin(Singleton<PowerUpsManager>.Instance.GetInApp(powerUp), inApp =>
				{
					Singleton<PowerUpsManager>.Instance.AddPowerUp(powerUp, Singleton<InAppsManager>.Instance.GetVirtualInAppQuantities(inApp));
					powerUpsSelected.Add(powerUp);
					Refresh();
				}, Refresh);
			}
		}
		Refresh();
	}

	private void Refresh()
	{
		for (int i = 0; i < buttons.Length && i < _powerUps.Length; i++)
		{
			int stock = Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(_powerUps[i]);
			quantities[i].text = (stock > 0 ? stock : Singleton<InAppsManager>.Instance.GetVirtualInAppPrice(Singleton<PowerUpsManager>.Instance.GetInApp(_powerUps[i]), true)).ToString();
			selectedMarks[i].SetActive(powerUpsSelected.Contains(_powerUps[i]));
		}
	}
}
