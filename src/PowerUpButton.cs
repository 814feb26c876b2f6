using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// In-game power-up button. It shows the player's stock of its power-up, or the price in coins
/// when there is none. A tap with stock selects the power-up (PowerUpSelected; the subclass runs
/// it and calls OnPowerUpUsed once it is spent), a tap on the selected power-up cancels it when
/// that is allowed, and a tap without stock opens the purchase popover. The buttons stay off until
/// the level's enter animation, and a power-up cannot be selected while another is being selected.
/// </summary>
public class PowerUpButton : MonoBehaviour
{
	private const float SELECTED_SCALE = 1.2f;

	/// <summary>
	/// Set again for every level when its buttons are destroyed; the enter animation clears it.
	/// </summary>
	public static bool buttonsDeactivated = true;
	public static bool oneButtonActiveAtThisTime;

	public PowerUpType powerUpType;
	public Button button;
	public Color disabledColor = Color.gray;

	// The slot's labels, given by PowerUpsButtonsManager.
	public Text remainingPowerUps;
	public TextMeshProUGUI price;
	public GameObject coinBackground;
	public GameObject scalableElement;

	protected bool active;
	protected bool deactivable = true;

	private bool _available = true;

	public bool IsAvailable
	{
		get { return _available; }
		set
		{
			_available = value;
			Refresh();
		}
	}

	protected virtual void Start()
	{
		Messenger.AddListener<PowerUpType>("PowerUpsAdded", OnPowerUpsAdded);
		button.onClick.AddListener(OnClick);
	}

	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener<PowerUpType>("PowerUpsAdded", OnPowerUpsAdded);
		buttonsDeactivated = true;
		oneButtonActiveAtThisTime = false;
	}

	public void OnClick()
	{
		if (buttonsDeactivated || !IsAvailable)
			return;

		if (active)
		{
			if (deactivable)
				Deactivate();
		}
		else if (!oneButtonActiveAtThisTime)
		{
			if (Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(powerUpType) > 0)
			{
				PowerUpSelected();
			}
			else
			{
				InAppsManager.context = "in_game_store";
				GameUIController.Instance.ShowBuyPowerupPopover(powerUpType, Singleton<PowerUpsManager>.Instance.GetInApp(powerUpType),
					quantity => Singleton<PowerUpsManager>.Instance.AddPowerUp(powerUpType, int.Parse(quantity)), () => { });
			}
		}
	}

	public virtual void Refresh()
	{
		OnPowerUpsAdded(powerUpType);
		button.interactable = IsAvailable;
		foreach (Image image in GetComponentsInChildren<Image>())
			image.color = IsAvailable ? button.colors.normalColor : disabledColor;
	}

	public void OnPowerUpsAdded(PowerUpType type)
	{
		if (type != powerUpType)
			return;

		int stock = Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(powerUpType);
		remainingPowerUps.text = stock.ToString();
		remainingPowerUps.gameObject.SetActive(stock > 0);
		coinBackground.SetActive(stock == 0);
		if (stock == 0)
			price.text = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice(Singleton<PowerUpsManager>.Instance.GetInApp(powerUpType), true).ToString();
	}

	/// <summary>
	/// Spends one power-up and leaves the selection.
	/// </summary>
	public void OnPowerUpUsed(PowerUpType type)
	{
		Singleton<PowerUpsManager>.Instance.AddPowerUp(type, -1);
		Singleton<SaveManager>.Instance.SaveUser();
		Singleton<AnalyticsManager>.Instance.UsePowerup(Level.Instance.SelectedLevel, type.ToString());
		Deactivate();
	}

	protected virtual void PowerUpSelected()
	{
		active = true;
		oneButtonActiveAtThisTime = true;
	}

	protected virtual void Deactivate()
	{
		active = false;
		oneButtonActiveAtThisTime = false;
	}

	public void ScaleUp()
	{
		scalableElement.transform.localScale = Vector3.one * SELECTED_SCALE;
	}

	public void ScaleDown()
	{
		scalableElement.transform.localScale = Vector3.one;
	}
}
