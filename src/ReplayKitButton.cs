using UnityEngine;
using UnityEngine.UI;

public class ReplayKitButton : MonoBehaviour 
{
	public  Text buttonText; 
	private Animator m_animator;

	private bool musicActive;
	private bool fxsActive;

	void Start () 
	{
		m_animator = GetComponent<Animator>();

		// Without this listener, dismissing the preview never restores sound or readyForRecording.
		if (null != GameController.instance.replayKitController && ElmeNex.Platform.iOS.ReplayKit.ReplayKitController.IsAvailable ())
		{
			GameController.instance.replayKitController.OnPreviewDismissedEvent.AddListener (OnPreviewDismissedEvent);
		}

		if (GameController.instance.recording)
		{
			SetRecordingStatus(true);
		}
	}

	public void SetRecordingStatus(bool recording = true)
	{
		m_animator.SetTrigger("Toggle");
		buttonText.text = recording ? Singleton<Localization>.Instance.Get("stop") : Singleton<Localization>.Instance.Get("record");
	}

	public void StartRecording(bool useMicrophone = false)
	{
		GameController.instance.replayKitController.StartRecording(useMicrophone);    
		// Cleared until the preview is dismissed.
		GameController.instance.readyForRecording = false;
		SetRecordingStatus(true);
		GameUIController.Instance.ShowRecordingIndicator(true);

		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "start_recording", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
	}

	public void StopRecording()
	{
		GameController.instance.replayKitController.StopAndShare();

		m_animator.SetTrigger("Toggle");

		// Captured before muting so dismissal restores only what was on.
		musicActive = !SoundManager.Instance.musicOff;
		fxsActive = !SoundManager.Instance.soundFxOff;

		SoundManager.Instance.TurnMusic(false);
		SoundManager.Instance.TurnSoundFx(false);

		SetRecordingStatus(false);
		GameUIController.Instance.ShowRecordingIndicator(false);
		Singleton<AnalyticsManager>.Instance.GameAction("replayKit", "stop_recording", string.Empty, string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
	}

	private void OnPreviewDismissedEvent()
	{
		if (musicActive)
		{
			SoundManager.Instance.TurnMusic(true);
		}

		if (fxsActive)
		{
			SoundManager.Instance.TurnSoundFx(true);
		}

		GameController.instance.readyForRecording = true;
	}
}
