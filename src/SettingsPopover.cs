using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using ElmeNex.Platform.iOS.ReplayKit;

/// <summary>
/// Settings panel used both on the map and in a level. Show(bool) decides every button's visibility
/// before it calls base.Show().
/// </summary>
public class SettingsPopover : Popover {

	public GameObject facebookButton;
	public GameObject quitButton;
	public GameObject retryButton;
	public GameObject fullscreenButton;
	public GameObject notificationsButton;

	public Text levelName;
	public Text objetiveText;
	public GameObject ornament1;
	public GameObject ornament2; 

	public Transform panelTransform;

	public GameObject replayKitPanel;
	public GameObject replayKitPopup;
	public ReplayKitButton replayKitButton;

	private bool simultaneousClicLock;

	/// <summary>
	/// Escape closes the panel only while the alerts/loading popover is not showing.
	/// </summary>
	protected override void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) 
			CloseSettingsPopover();	
	}

	/// <summary>
	/// inGame drives the quit and retry buttons, the level name, the goal text and the ReplayKit
	/// section.
	/// </summary>
	public void Show(bool inGame) {
		if (DebugElement.showDebugButton) {
			DebugElementsSwitcher dbs = GetComponentInChildren<DebugElementsSwitcher>(true);
			if (dbs!=null)
				dbs.gameObject.SetActive(true);
		}

		facebookButton.SetActive(true);
		fullscreenButton.SetActive(false);

		facebookButton.SetActive(Singleton<AgeGate>.Instance.AgeGatePassed());

		// In event scenes and weekend-event levels the Facebook button is always hidden, whatever
		// the age-gate check above returned.
		if (EventScene.Instance!=null || (GameController.instance!=null && Level.Instance.SelectedLevel.IsWeekendEvent)) {
			facebookButton.SetActive(false);
		}

		if (notificationsButton != null)
		{
			// This only ever hides the button. It hides it once notifications are registered,
			// below max level 7, or in an event scene.
			if (Singleton<LocalNotificationManager>.Instance.Registered() || Singleton<SaveManager>.Instance.User.MaxLevel < 7 || EventScene.Instance!=null)
			{
				notificationsButton.SetActive(false);
			}		
		}

		// Be sure to activate the quit and retry buttons at the end of this method, because these have a lot of influence over the panel position
		quitButton.SetActive(inGame && Level.Instance.SelectedLevel.branch != -2);
		if(retryButton != null)
			retryButton.SetActive(inGame && Level.Instance.SelectedLevel.branch != -2 && !Level.Instance.SelectedLevel.IsWeekendEvent);

		if(inGame){
			// Branch -2 is the Bonus Hunt case. Quit and retry were already hidden for it above.
			if (Level.Instance.SelectedLevel.branch == -2){
				// In a Bonus Hunt
				if (levelName != null)
					levelName.text = string.Empty;
				if (ornament1 != null)
					ornament1.SetActive(false);
				if (ornament2 != null)
					ornament2.SetActive(false);
			}else{
				// A positive branch shows the "bonus" label and any other branch shows "level",
				// followed by the number, e.g. "Level 12".
				levelName.text = ((Level.Instance.SelectedLevel.branch>0)?Singleton<Localization>.Instance.Get("bonus"):Singleton<Localization>.Instance.Get("level")) + " " + Level.Instance.GetSelectedLevelNumber();
			}
			if(objetiveText != null)
				objetiveText.text = Singleton<Localization>.Instance.Get(Level.Instance.GetGoalDescription(Level.Instance.SelectedLevel.type));
			
			// ReplayKit
			if (Singleton<AppConfig>.Instance.ReplayKitEnabled && ReplayKitController.IsAvailable () && Singleton<AgeGate>.Instance.AgeGatePassed())
            {
                // Resize panel to show ReplayKit button
                if (!replayKitPanel.activeSelf)
                    panelTransform.localPosition = new Vector3 (panelTransform.localPosition.x - 181, panelTransform.localPosition.y, panelTransform.localPosition.z);
                // The panel is shifted 181 units left once, when this section first shows, to make room for it.
                replayKitPanel.SetActive (true);
			}
        }

		// At the end of Show, Call it's base
		base.Show();
	}	

	public void ScaleDown() {
        StartCoroutine(ScaleDownCoroutine());
    }
    	
    /// <summary>
    /// Scales the panel from 1 to 0 in about 0.16 s. percent is 1/0.16, so after 0.08 s the scale
    /// is 0.5.
    /// </summary>
    private IEnumerator ScaleDownCoroutine() {
		float accum=0f;
		float percent = 6.25f;
		Transform _transform = transform;
		while (accum  < 0.16f) {
			accum += Time.deltaTime;
			_transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, accum * percent);			
			yield return null;
		}
		_transform.localScale = Vector3.zero;
	}	

	/// <summary>
	/// Hides with the cancel sound, then tells listeners the panel closed.
	/// </summary>
	public void CloseSettingsPopover(){
		UIController.PopoverAction(false, Hide, UISound.CANCEL);
		Messenger.Broadcast("SettingsPopoverClosed");
	}

	/// <summary>
	/// While firstBall is false, leaving asks for confirmation: the event-lost popover for weekend
	/// events, a generic prompt otherwise. When it is true, the level is left at once.
	/// </summary>
	public void GiveUp(){
		
		if (!GameController.instance.firstBall) {
			Action action = delegate() {
				GameUIController.Instance.GiveUpButtonClicked();
			};
			if (Level.Instance.SelectedLevel.IsWeekendEvent) {
				GameUIController.Instance.ShowEventLostPopover(action,null);
			} else {	
				SoundManager.Instance.PlayClickSound();			
				Messenger.Broadcast<string,Action,Action>("ShowConfirmationMessage",Singleton<Localization>.Instance.Get("exit_level"),action,null);
			}
		} else {
			GameUIController.Instance.GiveUpButtonClicked();
		}
	}

	/// <summary>
	/// Same confirmation rules as GiveUp, but the action restarts the level.
	/// </summary>
	public void Retry()
	{			
		if (!GameController.instance.firstBall) {
			Action action = delegate() {
				GameUIController.Instance.RetryInGame();
			};
			if (Level.Instance.SelectedLevel.IsWeekendEvent) {
				GameUIController.Instance.ShowEventLostPopover(action,null);
			} else {	
				Messenger.Broadcast<string,Action,Action>("ShowConfirmationMessage",Singleton<Localization>.Instance.Get("exit_level"),action,null);
			}
		} else {
			GameUIController.Instance.RetryInGame();
		}
	}

	public void GoFullscreen(){
		Screen.fullScreen = !Screen.fullScreen;
	}

	/// <summary>
	/// One lock shared by all popover buttons. For one second after a tap, further taps on any of
	/// them are ignored.
	/// </summary>
	public void ShowNotificationsPopover() {
		if (simultaneousClicLock)
			return;
		simultaneousClicLock = true;
		Invoke("ReleaseSimultaneousClicLock",1f);
		MapUIController.Instance.ShowNotificationsPopoverSettings();
	}

	public void FacebookButton(){
		if (simultaneousClicLock)
			return;
		simultaneousClicLock = true;
		Invoke("ReleaseSimultaneousClicLock",1f);
		// Subscribes only on the map and only when not yet logged in, so a login from here closes
		// the panel.
		if (UIController.Instance is MapUIController && !FrozenPeggleFacebookManager.IsUserLogged)
			FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick, 1f, 0, null);
		facebookButton.GetComponent<FacebookButton>().ButtonClicked();
	}

	private void OnUserLoggedIn(bool loggedIn) {
		// Unsubscribes on the first callback, so each subscription fires once.
		FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
		// The panel waits for user info before closing. OnUserInfoLoaded removes this listener
		// again.
		if (loggedIn)
			Messenger.AddListener("UserInfoLoaded",OnUserInfoLoaded);
	}

	private void OnUserInfoLoaded() {
		Messenger.RemoveListener("UserInfoLoaded",OnUserInfoLoaded);
		CloseSettingsPopover();
	}

	public void ShowFeedbackPopover() {
		if (simultaneousClicLock)
			return;
		simultaneousClicLock = true;
		Invoke("ReleaseSimultaneousClicLock",1f);
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick, 1f, 0, null);
		// Settings can be shown from an event in the EventMap or from the regular map
		if (UIController.Instance is MapUIController)
			MapUIController.Instance.ShowFeedbackPopoverSettings();
		else
			EventMapUIController.Instance.ShowFeedbackPopoverSettings();

	}

	public void ShowHowToPlayPopover() {
		if (simultaneousClicLock)
			return;
		simultaneousClicLock = true;
		Invoke("ReleaseSimultaneousClicLock",1f);
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick, 1f, 0, null);
		// The quit button is active only in a level outside Bonus Hunt. The second check adds
		// Bonus Hunt.
		UIController.Instance.howToPlayPopover.Show(quitButton.activeSelf || Level.Instance.SelectedLevel.branch == -2);
	}

	public void ShowAboutTheGamePopover() {
		if (simultaneousClicLock)
			return;
		simultaneousClicLock = true;
		Invoke("ReleaseSimultaneousClicLock",1f);
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.guiClick, 1f, 0, null);
		UIController.Instance.aboutTheGamePopover.Show(quitButton.activeSelf || Level.Instance.SelectedLevel.branch == -2);
	}	

	private void ReleaseSimultaneousClicLock() {
		simultaneousClicLock = false;
	}

	/// <summary>
	/// Stopping is always allowed. Starting needs readyForRecording, and with ReplayKitMicro set
	/// the microphone popup is shown instead of recording straight away.
	/// </summary>
	public void ToggleRecording() {
        if (GameController.instance.recording) {
            replayKitButton.StopRecording();
            GameController.instance.recording = false;

        } else {
            if (GameController.instance.readyForRecording) {
                if (Singleton<AppConfig>.Instance.ReplayKitMicro) {

                    replayKitPopup.SetActive (true);

                } else {
                    // Close dialog, because we are doing to record
                    StartRecording (false);
                }
            }
        }
	}
    /// <summary>
    /// The recording flag is set before the button starts recording, and the panel closes
    /// afterwards.
    /// </summary>
    public void StartRecording(bool useMicrophone) {

		GameController.instance.recording = true;
		replayKitPopup.SetActive(false);
		replayKitButton.StartRecording (useMicrophone);
		CloseSettingsPopover();
	}

	public void CloseReplayKitPopup() {

		replayKitPopup.SetActive (false);
	}
}
