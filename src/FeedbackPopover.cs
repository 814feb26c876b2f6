using System;
using UnityEngine;

/// <summary>
/// Asks the player for feedback. Opened after the rate-app popover, closing it continues to the
/// next level summary; opened from settings (FeedbackMode.settings) it only closes. Only the
/// settings route sets the mode, so closing sets it back to rateApp.
/// </summary>
public class FeedbackPopover : Popover
{
	public enum FeedbackMode { rateApp, settings }

	/// <summary>
	/// Page the send button opens, set on the prefab.
	/// </summary>
	public string feedbackUrl;

	[NonSerialized]
	public FeedbackMode feedbackMode;

	protected override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
			Close();
	}

	public void SendFeedback()
	{
		Application.OpenURL(feedbackUrl);
		Close();
	}

	public void Close()
	{
		if (UIController.Instance is MapUIController)
			MapUIController.Instance.CloseFeedbackPopover();
		else
			EventMapUIController.Instance.CloseFeedbackPopover();

		if (feedbackMode == FeedbackMode.rateApp)
			MapController.instance.ShowNextLevelSummary();
		feedbackMode = FeedbackMode.rateApp;
	}
}
