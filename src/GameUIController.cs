using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using ElmeNex.Core;


/// <summary>
/// Drives the in-game screens. Popovers behind the lazy properties are instantiated on first access
/// and cached in their backing fields.
/// </summary>
public class GameUIController : UIController
{
	public FriendBeatenPopover friendBeatenPopover;
	public Popover lifeLostScreen;
	public UndoScreen undoScreen;
	public GoalReminderPopover goalReminderPopover;
	public Canvas gameCanvas;
	public Animator extraBallSignAnimator;
	public GameObject bonusScore;
	public Camera mainCamera;
	public Camera perspectiveCamera;
	public Button settingsButton;
	public GameObject recordingIndicator;
	public FakeCoins fakeCoins;
	
	bool _levelWon;
	int _numStars;

	[NonSerialized]
	public bool continueButtonAlreadyClicked;

	/// <summary>
	/// Casts the shared UIController instance, so this is null whenever that instance is a
	/// different subclass.
	/// </summary>
	public static GameUIController Instance { get { return UIController.Instance as GameUIController; } }

	public bool RetrySettings {
		get {
			return retrySettings;
		}
	}

	protected Popover _touch3DPopover;

	public Touch3DPopover touch3DPopover {
		get {
			if (_touch3DPopover == null)
				_touch3DPopover = Popover.InstantiatePopover("Touch3DPopover", "Popovers");
			
			// The "as" cast yields null if the instantiated prefab lacks a Touch3DPopover
			// component.
			return _touch3DPopover as Touch3DPopover;
		}
	}

	protected Popover _replayKitPopover;
	
	public Popover replayKitPopover {
		get {
			if (_replayKitPopover == null)
				_replayKitPopover = Popover.InstantiatePopover("ReplayKitPopover", "Popovers");
			
			return _replayKitPopover;
		}
	}

	protected Popover _buyPowerupPopover;
	
	public Popover buyPowerupPopover {
		get {
			if (_buyPowerupPopover == null)
				_buyPowerupPopover = Popover.InstantiatePopover("BuyPowerupPopover", "Popovers");
			
			return _buyPowerupPopover;
		}
	}

	protected Popover _tryAgainBoostersPopover;
	
	public Popover tryAgainBoostersPopover
	{
		get
		{
			if (_tryAgainBoostersPopover == null)
			{
				_tryAgainBoostersPopover = Popover.InstantiatePopover("TryAgainBoostersPopover", "Popovers");
				// Places the newly instantiated popover at its parent's origin.
				_tryAgainBoostersPopover.transform.localPosition = Vector3.zero;
			}
			return _tryAgainBoostersPopover;
		}
	}

	protected Popover _extraBallsPopover;

	public ExtraBallsPopover extraBallsPopover {
		get {
			if (_extraBallsPopover == null)
				_extraBallsPopover = Popover.InstantiatePopover("ExtraBallsPopover", "Popovers");
			
			return _extraBallsPopover as ExtraBallsPopover;
		}
	}

	protected override void Start () 
	{
		base.Start();

		// PauseButtonClicked uses this to ignore pause taps during the first second of tutorial
		// levels.
		timeStart = Time.time;

		// Both listeners are removed in OnDestroy, and the names must match there.
		Messenger.AddListener( "SettingsPopoverClosed", OnClosePauseButtonClicked );		
		Messenger.AddListener( "LivesPopoverClosed", CloseLivesPopover );	   

		GameController.instance.replayKitController.OnErrorRecordingEvent.AddListener(OnErrorRecordingEvent);
	}

	private void Update(){
		if (Input.GetKeyDown (KeyCode.Escape)) {
			// Escape opens pause only when no overlay is shown, the settings button and its canvas
			// group are interactable, and the loading alert is hidden.
			if (!PersistentSingleton<Overlay>.Instance.IsShowed &&
				settingsButton.interactable && settingsButton.GetComponentInParent<CanvasGroup>().interactable &&
				!UIController.Instance.alertsLoadingPopover.IsShowed) {//you can't exit if failed loading products
				PauseButtonClicked ();
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		Messenger.RemoveListener("SettingsPopoverClosed", OnClosePauseButtonClicked );
		Messenger.RemoveListener("LivesPopoverClosed", CloseLivesPopover );
	}

	public void SetFakeCoins(bool state){
		if(fakeCoins != null){
			fakeCoins.gameObject.SetActive(state);
		}
	}

	public void InitGoalReminder ()
	{
        if (!Singleton<AppConfig>.Instance.goalReminderConfig.showAtStart && !Singleton<AppConfig>.Instance.goalReminderConfig.showAtEnd)
        {
            return;
        }

        if (goalReminderPopover == null)
        {
            goalReminderPopover = Popover.InstantiatePopover("GoalReminderPopover", "Popovers") as GoalReminderPopover;
        }
		goalReminderPopover.Init ();
	}

	public void ShowLevelFinished(bool levelWon,int numStars, LoseType loseType = LoseType.NO_MORE_BALLS, bool bonus = false)
	{
		// Kept for the later Continue, Retry and Close handlers, which branch on the result.
		_levelWon = levelWon;
		_numStars = numStars;
        // Won weekend-event levels skip the summary and leave after 0.1 s. All other results show
        // the overlay and summary.
        if (levelWon && Level.Instance.SelectedLevel.IsWeekendEvent)
        {
            Invoke("DelayedExit", 0.1f);
        }
        else
        {
            PersistentSingleton<Overlay>.Instance.Show();

            (levelPopover as LevelPopoverLandscape).Show(levelWon, numStars, loseType, bonus);
        }			
			
		GameController.instance.DestroyAllBalls();

        var level = Level.Instance.SelectedLevel;
        Singleton<FTUELogsManager>.Instance.LogFTUE("_end_summary", level);
	}

	private float timeStart;

	public void PauseButtonClicked()
	{
		var tutorialLevel = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);
		if (tutorialLevel != Tutorials.NONE && Time.time - timeStart < 1f)
		{			
			return;			
		}

        // Pause only opens while the game is not won and no overlay is up. The flare is switched
        // off either way and is restored on "SettingsPopoverClosed".
        if (!GameMode.GameWon() && !PersistentSingleton<Overlay>.Instance.IsShowed)
        {
            PopoverAction(true, () => { settingsPopover.Show(true); }, UISound.CLICK);
        }

        GameController.instance.cannon.SetFlare(false);
	}

	public void GiveUpButtonClicked()
	{
        // Analytics are logged before the popover is hidden and balls are counted.
        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "quit", GameController.instance.gameMode.GetRemainingGoalsPercentage().ToString(), GameController.instance.cannon.RemainingBalls().ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
		Singleton<AnalyticsManager>.Instance.NavigationAction("quit_settings_ingame", "level_"+Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "main_map" /*Should be one of: 'main_menu', 'main_map', or 'level_number'*/, string.Empty);

		settingsPopover.Hide();

		SoundManager.Instance.PlayClickSound();

		Messenger.Broadcast<bool>( "CannonLoseFocus", true );

		// While firstBall is false and lives are finite, the life-lost screen is shown and the
		// exit waits 1.5 s so it stays visible. Otherwise the exit waits 0.35 s.
		if (!GameController.instance.firstBall && !Singleton<LivesSystem>.Instance.HasInfiteLives) {
		
			if (lifeLostScreen != null) {
				lifeLostScreen.Show();
			}

			Invoke("DelayedExit", 1.5f);

			// The out-of-lives event reports the games started, then resets that counter to 0.
			if (Singleton<LivesSystem>.Instance.Lives == 0) {
				Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies?"snowgies":"no_snowgies", "out_of_lives", AnalyticsManager.gameStartCounter.ToString(), string.Empty, Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
				AnalyticsManager.gameStartCounter = 0;
			}
		} else {
			Invoke("DelayedExit", 0.35f);
		}
	}

	void OnClosePauseButtonClicked()
	{
		GameController.instance.cannon.SetFlare(true);
	}

	public void ContinueButtonClicked(bool share = false)
	{
		// Continue, Retry and CloseLevelFinished share this flag. It is set before the popover
		// transition, so repeated taps are ignored until the scene changes.
		if (continueButtonAlreadyClicked)
		{
			return;
		}

		continueButtonAlreadyClicked = true;
        MapController.levelSummaryClosedWithCloseBtn = false;
		PopoverAction(null, () => 
		{
			if (_levelWon)
			{
                if (share)
                {
                    FrozenPeggleFacebookManager.ShareLevelCompleted(Level.Instance.GetSelectedLevelNumber(), _numStars, share);
                }
				var level = Level.Instance.SelectedLevel;
				//ANALYTICS
				Singleton<FTUELogsManager>.Instance.LogFTUE ("_end_summary_next_pressed", level);
				Singleton<AnalyticsManager>.Instance.NavigationAction("continue_level_summary_ingame_win", "level_"+level.AnalyticsCodifiedIndex(), "main_map" /*Should be one of: 'main_menu', 'main_map', or 'level_number'*/, string.Empty);
			    Invoke("DelayedExit", 0.1f);

			}
			else
			{
				if (Singleton<LivesSystem>.Instance.Lives > 0)
				{
					var s = "level_"+Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();
					Singleton<AnalyticsManager>.Instance.NavigationAction("tryAgain_level_summary_ingame_lose", s, s  /*Should be one of: 'main_menu', 'main_map', or 'level_number'*/, string.Empty);

					Invoke("DelayedRetry", 0.1f);
				}
				else
				{
					// Set before the lives pop-up opens so the store visit is tagged with this
					// context.
					InAppsManager.context = "post_game_store";
					ShowLivesPopover();

					// Cleared so the player can tap again after closing the lives pop-up.
					continueButtonAlreadyClicked = false;
				}
			}
		}, UISound.PLAY_CLICK);
	}

	public void Retry()
	{
		if (continueButtonAlreadyClicked)
		{
			return;
		}

		continueButtonAlreadyClicked = true;
		
		if (lifeLostScreen != null) {
			lifeLostScreen.Hide();
		}
		
		PopoverAction(null, () =>
		            {
                            if (Singleton<LivesSystem>.Instance.Lives > 0)
			                {
				                Invoke("DelayedRetry", 0.1f);
			                }
			                else
			                {
                                // Same flow as ContinueButtonClicked with no lives, but tagged as
                                // the in-game store.
                                InAppsManager.context = "in_game_store";
				                livesPopover.ShowLivesPopUp(true, CloseLivesPopover, CloseLivesPopover);				
				
				                continueButtonAlreadyClicked = false;
			                }
		            }, UISound.NONE);
	}

	private bool retrySettings = false;
	public void RetryInGame()
	{
        // DelayedRetry reads this to choose the analytics label and which popover to scale down.
        retrySettings = true;
        Singleton<AnalyticsManager>.Instance.NavigationAction(_levelWon ? "close_level_summary_ingame_win" : "close_level_summary_ingame_lose", "level_"+Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), "main_map" /*Should be one of: 'main_menu', 'main_map', or 'level_number'*/, string.Empty);
        
        if (!GameController.instance.firstBall && !Singleton<LivesSystem>.Instance.HasInfiteLives ) {
		
			settingsPopover.Hide();
		
			if (lifeLostScreen != null) {
				lifeLostScreen.Show();
			}
			
			// Invoke resolves methods by string name. Renaming Retry, DelayedExit, DelayedRetry or
			// ShowTryAgainBoostersPopover breaks these calls without a compile error.
			Invoke("Retry", 1.5f);
		} else {
			Retry();
		}
		
	}

	public void ShowFriendBeaten()
	{
		friendBeatenPopover.Show(Singleton<Leaderboard>.Instance.FriendBeatenData );
	}

	public void ShowLivesPopover()
	{
		// Stays true while the lives pop-up is open. Both close callbacks clear it.
		LevelPopover.popUpOverlayed = true;
		
		Action CalledWhenLivesPopUpClosed = () => 
		                {
			                LevelPopover.popUpOverlayed = false;
		                };
		
		livesPopover.ShowLivesPopUp(true, CloseLivesPopover, CalledWhenLivesPopUpClosed);
	}

	public void CloseLivesPopover()
	{
		LevelPopover.popUpOverlayed = false;

		PopoverAction(null, () =>
		            {
			            // After the lives pop-up closes, having lives retries the level. Otherwise
			            // the player exits to the map.
			            if (Singleton<LivesSystem>.Instance.Lives > 0)
			            {
				            Invoke("DelayedRetry", 0.1f);
			            }
			            else
			            {
				            Invoke("DelayedExit", 0.1f);
				            livesPopover.Hide();
			            }			
		            }, UISound.CANCEL);
	}

	public void CloseFriendBeatenPopover(bool share)
	{
		PopoverAction(null, () => 
		{
			friendBeatenPopover.Hide(share);
			Invoke("DelayedExit", 0.35f);
		}, UISound.CANCEL);
	}

	public void CloseLevelFinishedButtonClicked(float delay = 0.1f)
	{
		if (continueButtonAlreadyClicked)
		{
			return;
		}
		
		continueButtonAlreadyClicked = true;
		
        MapController.levelSummaryClosedWithCloseBtn = true;
		PopoverAction(null, () => 
		{
            Invoke("DelayedExit", delay);
		}, UISound.CANCEL);
        // Logging runs immediately, while the exit waits for the popover action and then the
        // delay.
        var level = Level.Instance.SelectedLevel;
        Singleton<FTUELogsManager>.Instance.LogFTUE("_end_summary_next_pressed", level);
        Singleton<AnalyticsManager>.Instance.NavigationAction(_levelWon ? "close_level_summary_ingame_win" : "close_level_summary_ingame_lose", "level_" + level.AnalyticsCodifiedIndex(), "main_map" /*Should be one of: 'main_menu', 'main_map', or 'level_number'*/, string.Empty);
	}
	
	
	public void ShowExtraBallSign(){		
		extraBallSignAnimator.Play("Show", 0, 0f);
	}
	
	
	public void ShowUndo(Action callback)
	{
		PopoverAction(true, undoScreen.Show, UISound.NONE);
		undoScreen.onUndoTimeout += callback;
	}
	
	void DelayedExit()
	{
		// Restores the system sleep timeout before leaving the level.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		if (lifeLostScreen != null) {
			lifeLostScreen.Hide();
		}
        // Weekend-event levels return to the event scene from the event's asset bundle. All others
        // return to the map.
        if (!Level.Instance.SelectedLevel.IsWeekendEvent)
        {
       		PersistentSingleton<Overlay>.Instance.LoadLevel(AppConfig.MAP_SCENE);
        }
        else
        {
            PersistentSingleton<Overlay>.Instance.LoadLevel(AppConfig.EVENT_SCENE, Singleton<EventsManager>.Instance.WeekendEvent.scenesAssetBundle.name);
        }
	}

	private void DelayedRetry()
	{
 		var level = Level.Instance.SelectedLevel;
        var type = Level.Instance.SelectedLevel.type;
        Singleton<AnalyticsManager>.Instance.GameAction(GameController.playWithSnowgies ? "snowgies" : "no_snowgies", "retry", type.ToString(), string.Empty, level.AnalyticsCodifiedIndex(), string.Empty);
        var s = "level_" + level.AnalyticsCodifiedIndex();
        Singleton<AnalyticsManager>.Instance.NavigationAction( retrySettings? "retry_settings_ingame" :  (_levelWon ? "retry_level_summary_ingame_win" : "retry_level_summary_ingame_lose"), s, s, string.Empty);
        
        // Scales down whichever popover started the retry: settings or level summary.
        if (!retrySettings)
        {
        (levelPopover as LevelPopoverLandscape).ScaleDown();
        } else {
            settingsPopover.ScaleDown();
        }

        // The boosters popover appears 0.25 s later, after the scale-down begins.
        Invoke("ShowTryAgainBoostersPopover", 0.25f);
	}

	public void ShowTouch3DPopover()
	{
		PopoverAction(true, () => 
		{
			touch3DPopover.Show();
		}, UISound.CLICK);
	}

	public void HideTouch3DPopover()
	{
		PopoverAction(false, () => touch3DPopover.Hide(), UISound.CANCEL);
	}
	
	public void ShowReplayKitTutorialPopover(float time)
	{
		StartCoroutine(ShowReplayKitTutorialPopover_c(time));
	}

	IEnumerator ShowReplayKitTutorialPopover_c(float time){
		// WaitForSeconds uses scaled time, so a zero Time.timeScale delays this indefinitely.
		yield return new WaitForSeconds(time);
		replayKitPopover.Show();
	}
	
	public void ShowRecordingIndicator(bool show = true){
		recordingIndicator.SetActive(show);
	}
	
	void OnErrorRecordingEvent(){
		// Resets the recording flags so a new recording can start, and hides the indicator.
		GameController.instance.recording = false;
		GameController.instance.readyForRecording = true;
		ShowRecordingIndicator(false);
	}


    public void ShowEventLostPopover(Action onExit, Action onCancel = null)
    {
        // A weekend event takes precedence over a ranked event. With neither, onExit runs at once
        // and no popover is shown.
        var ev = Singleton<EventsManager>.Instance.WeekendEvent != null ? (EventFFF2)Singleton<EventsManager>.Instance.WeekendEvent : Singleton<EventsManager>.Instance.RankedEvent;

        if(ev == null) {
            onExit();
            return;
        }
		
		PopoverAction(null, () =>
		{
            // The popover is loaded asynchronously from the event's prefab bundle and is shown
            // only once loading completes.
            StartCoroutine(InstantiatePopoverAsync(ev.prefabsAssetBundle, "LevelLostPopover",
                popover =>
                {
                    (popover as LevelLostPopover).Show(onExit, onCancel);
                }));
		}, UISound.CLICK);
	}

    public void ShowBuyPowerupPopover(PowerUpType powerUpType, string virtualCoinInApp, Action<string> purchaseDone, Action purchaseFailed, bool saveUser = true, bool checkDeal = true)
    {
  
        PopoverAction(true, () =>
        {
            (buyPowerupPopover as BuyPowerupPopover).Show(powerUpType, virtualCoinInApp, purchaseDone, purchaseFailed, saveUser , checkDeal);
        }, UISound.CLICK);
    }

    public void ShowTryAgainBoostersPopover()
    {
        tryAgainBoostersPopover.Show(); 
    }
}
