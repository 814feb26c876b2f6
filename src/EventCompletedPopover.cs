using System;
using UnityEngine;

/// <summary>
/// Shown on the event map once the weekend event is completed. The replay button, shown only
/// while the event can be replayed, answers true; closing answers false. The answer is given once.
/// </summary>
public class EventCompletedPopover : Popover
{
	public GameObject replayButton;

	private Action<bool> _onClosed;

	public void Show(Action<bool> onClosed)
	{
		_onClosed = onClosed;
		replayButton.SetActive(Singleton<EventsManager>.Instance.WeekendEvent.replayable);
		Show();
	}

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && IsShowed && !UIController.Instance.alertsLoadingPopover.IsShowed)
			CloseButtonClicked();
	}

	public void ReplayButtonClicked()
	{
		Close(true, UISound.CLICK);
	}

	public void CloseButtonClicked()
	{
		Close(false, UISound.CANCEL);
	}

	private void Close(bool replay, UISound sound)
	{
		UIController.PopoverAction(false, Hide, sound);
		Action<bool> onClosed = _onClosed;
		_onClosed = null;
		if (onClosed != null)
			onClosed(replay);
	}
}
