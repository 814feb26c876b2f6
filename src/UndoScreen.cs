using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers to undo the last shot for undoTime seconds. Accepting spends an undo power-up, buying
/// one with coins when there is none, and broadcasts PowerUpSelected(UNDO), which rewinds the
/// board. Declining, or letting the time run out, hides the screen over the dark background and
/// runs onUndoTimeout once.
/// </summary>
public class UndoScreen : Popover
{
	public float undoTime = 5f;
	public Text countdownText;
	/// <summary>
	/// Undo power-ups left, or their price in coins when there are none.
	/// </summary>
	public Text remainingText;

	[NonSerialized]
	public Action onUndoTimeout;

	private bool _answered;

	private string InApp
	{
		get { return Singleton<PowerUpsManager>.Instance.GetInApp(PowerUpType.UNDO); }
	}

	public override void Show()
	{
		base.Show();
		_answered = false;
		int stock = Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(PowerUpType.UNDO);
		remainingText.text = (stock > 0 ? stock : Singleton<InAppsManager>.Instance.GetVirtualInAppPrice(InApp, true)).ToString();
		StartCoroutine(Countdown());
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && IsShowed && !UIController.Instance.alertsLoadingPopover.IsShowed)
			Decline();
	}

	/// <summary>
	/// Counts in real time, since the game is paused behind the screen.
	/// </summary>
	private IEnumerator Countdown()
	{
		for (float left = undoTime; left > 0f; left -= Time.unscaledDeltaTime)
		{
			countdownText.text = Mathf.CeilToInt(left).ToString();
			yield return null;
		}
		Decline();
	}

	public void UndoButtonClicked()
	{
		if (_answered)
			return;

		// The countdown waits while a purchase is open and starts again if it fails.
		StopAllCoroutines();
		if (Singleton<PowerUpsManager>.Instance.PowerUpsAvailable(PowerUpType.UNDO) > 0)
		{
			Undo();
		}
		else
		{
			Singleton<InAppsManager>.Instance.BuyWithVirtualCoin(InApp, inApp =>
			{
				Singleton<PowerUpsManager>.Instance.AddPowerUp(PowerUpType.UNDO, Singleton<InAppsManager>.Instance.GetVirtualInAppQuantities(inApp));
				Undo();
			}, () => StartCoroutine(Countdown()));
		}
	}

	public void Decline()
	{
		if (_answered)
			return;

		_answered = true;
		StopAllCoroutines();
		Action onTimeout = onUndoTimeout;
		onUndoTimeout = null;
		UIController.PopoverAction(null, Hide, UISound.CANCEL);
		if (onTimeout != null)
			onTimeout();
	}

	private void Undo()
	{
		_answered = true;
		onUndoTimeout = null;
		Singleton<PowerUpsManager>.Instance.AddPowerUp(PowerUpType.UNDO, -1);
		Singleton<SaveManager>.Instance.SaveUser();
		Singleton<AnalyticsManager>.Instance.UsePowerup(Level.Instance.SelectedLevel, PowerUpType.UNDO.ToString());
		UIController.PopoverAction(false, Hide, UISound.CLICK);
		Messenger.Broadcast("PowerUpSelected", PowerUpType.UNDO);
	}
}
