using UnityEngine;

public class ReplayKitShareButton : MonoBehaviour
{
	void Start()
	{
		Messenger.AddListener("ShareVideo", HideButton);
		GameController.instance.replayKitController.OnPreviewDismissedEvent.AddListener(OnPreviewDismissedEvent);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("ShareVideo", HideButton);
	}

	public void ShareVideo()
	{
		SoundManager.Instance.TurnMusic(false);
		SoundManager.Instance.TurnSoundFx(false);

		GameController.instance.replayKitController.ShareVideo();

		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "share_video", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);

		// Hides every share button listening, including this one.
		Messenger.Broadcast("ShareVideo");

		Popover thisPopover = GetComponentInParent<Popover>();
		// LevelPopoverLandscape stays open after sharing.
		if (null != thisPopover && !(thisPopover is LevelPopoverLandscape))
		{
			thisPopover.Hide();
		}
	}

	private void HideButton()
	{
		gameObject.SetActive(false);
	}

	private void OnPreviewDismissedEvent()
	{
		// Restores from saved preferences; 0 means not muted.
		if (PlayerPrefs.GetInt("MusicOff", 0) == 0)
		{
			SoundManager.Instance.TurnMusic(true);
		}

		if (PlayerPrefs.GetInt("SoundFxOff", 0) == 0)
		{
			SoundManager.Instance.TurnSoundFx(true);
		}

		GameController.instance.readyForRecording = true;
		// Removes itself, so sound is restored once per Start.
		GameController.instance.replayKitController.OnPreviewDismissedEvent.RemoveListener(OnPreviewDismissedEvent);
	}
}
