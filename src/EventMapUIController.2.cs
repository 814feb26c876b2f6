using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

using ElmeNex.Core;
using UnityEngine.EventSystems;

public class EventMapUIController : UIController
{
    public GameObject menuParent;

    protected Popover _feedbackPopover;
    protected Popover _eventLevelPopover;
    Popover _eventEnterPopover;
    Popover _checkPointPopover;
    Popover _eventCompletedPopover;
    Popover _rewardsPopover;

    // ------------------------------------------------
	// Singleton: Instance
	// ------------------------------------------------
	public static new EventMapUIController Instance { get { return UIController.Instance as EventMapUIController; } }

	// ------------------------------------------------
	// MonoBehaviour implementation
	// ------------------------------------------------	
    protected override void Start(){

		base.Start();

        Messenger.AddListener<LevelData>("EventLevelSelected", OnEventLevelSelected);
    }

    private void Update(){

        bool inputOnTop = Input.GetKeyDown(KeyCode.Escape);

        if(inputOnTop)
        {
            if(!Overlay.Instance.IsShowed && !alertsLoadingPopover.IsShowed){
                ExitButtonClicked();
            }
        }
    }

    protected override void OnDestroy()
    {        
        base.OnDestroy();

        Messenger.RemoveListener<LevelData>("EventLevelSelected", OnEventLevelSelected);
    }

    // ------------------------------------------------
    // Main methods
    // ------------------------------------------------

    // Popovers -------------------------------------
    public FeedbackPopover feedbackPopover
    {
        get
        {
            if (_feedbackPopover == null)
            {
                _feedbackPopover = Popover.InstantiatePopover("FeedbackPopover", "Popovers", Vector3.zero);
            }
            return _feedbackPopover as FeedbackPopover;
        }
    }

    private void OnEventLevelSelected(LevelData levelData)
    {
        if (Overlay.Instance.IsShowed)
        {
            return;
        }

        if (levelData != null) ShowEventLevelPopover(levelData);
    }

    public void ShowFeedbackPopoverSettings()
    {
        feedbackPopover.feedbackMode = FeedbackPopover.FeedbackMode.settings;

        if (settingsPopover != null && settingsPopover.isActiveAndEnabled)
        {
            PopoverAction(false, settingsPopover.Hide, UISound.NONE);
        }

        PopoverAction(true, feedbackPopover.Show, UISound.NONE);
    }

    public void ShowEventLevelPopover(LevelData levelData){

        PopoverAction(true, () => {
            if(_eventLevelPopover != null){
                (_eventLevelPopover as LevelPopoverEventMap).Show(levelData);
            }else{

                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "LevelPopoverEventMap", (popover) => {

                    _eventLevelPopover = popover as LevelPopoverEventMap;
                    
                    Level.Instance.SelectedLevel = levelData;
                    (popover as LevelPopoverEventMap).Show(levelData);
                }));
            }
        }, UISound.NONE);
    }

    public void CloseFeedbackPopover(){
        PopoverAction(false, feedbackPopover.Hide, UISound.CANCEL);
    }

    public void ShowEventEnterPopover(UISound sound = UISound.CLICK){

        PopoverAction(true, () => {
            if(_eventEnterPopover != null){
                _eventEnterPopover.Show();
            }else{
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "EnterPopover", (popover) => {
                    
                    _eventEnterPopover = popover;
                    popover.Show();
                }));
            }
        }, sound);
    }

    public void ShowCheckPointPopover(Action onRewardCollectedCallback = null){

        PopoverAction(true, () => {
            if(_checkPointPopover != null){
                (_checkPointPopover as CheckpointPopover).Show(onRewardCollectedCallback);
            }else{
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "CheckPointPopover", (popover) => {

                    _checkPointPopover = popover;
                    (popover as CheckpointPopover).Show(onRewardCollectedCallback);
                }));
            }
        }, UISound.CLICK);
    }

    public void ShowEventCompletedPopover(Action<bool> onEventCompletedCallback = null){

        PopoverAction(true, () => {
            if(_eventCompletedPopover != null){
                (_eventCompletedPopover as EventCompletedPopover).Show(onEventCompletedCallback);
            }else{
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "EventCompletedPopover", (popover) => {

                    _eventCompletedPopover = popover;
                    (popover as EventCompletedPopover).Show(onEventCompletedCallback);
                }));
            }
        }, UISound.NONE);
    }

    public void ShowRewardsPopover(int rewardLevel){

        PopoverAction(true, () => {
            if(_rewardsPopover != null){
                (_rewardsPopover as RewardsPopover).Show(rewardLevel);
            }else{
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "RewardsPopover", (popover) => {

                    _rewardsPopover = popover;
                    (popover as RewardsPopover).Show(rewardLevel);
                }));
            }
        }, UISound.CLICK);
    }

    public void SettingsButtonClicked(){

        PopoverAction(true, () => {
            settingsPopover.Show(false);
        }, UISound.CLICK);
    }

    public void LivesButtonClicked(){

        InAppsManager.context = "main_map_store";

        if (!Singleton<LivesSystem>.Instance.HasInfiteLives)
        {
            if(Singleton<AgeGate>.Instance.AgeGatePassed() || Singleton<LivesSystem>.Instance.Lives != Singleton<LivesSystem>.Instance.MaxLives){
                
                PopoverAction(true, () => {

                    livesPopover.ShowLivesPopUp(false);
                }, UISound.CLICK);

                if (Singleton<LivesSystem>.Instance.Lives == 0)
                {
                    Singleton<AnalyticsManager>.Instance.GameAction("map", "view", "lives_refill", string.Empty, Level.lastPlayedLevelCodifiedIndex, string.Empty);
                }
            } 
        }
    }

    public void CoinsButtonClicked(){

        InAppsManager.context = "main_map_store";

        PopoverAction(true, () => {
            coinsPopover.ShowCoinsPopUp(false);
        }, UISound.CLICK);
    }

    public void ExitButtonClicked(){
        
        SoundManager.Instance.PlayClickSound();
        
        Overlay.Instance.LoadLevel(AppConfig.MAP_SCENE);
    }

    public void ShowMenu()
    {
        StartCoroutine(showMenu(true));
    }

    public void HideMenu()
    {
        StartCoroutine(showMenu(false));
    }

    private IEnumerator showMenu(bool show)
    {
        float time = 0;
        CanvasGroup canvasGroup = menuParent.GetComponent<CanvasGroup>();

        while (time < 0.2f)
        {
            yield return null;
            time += Time.deltaTime;
            canvasGroup.alpha = show ? (time / 0.2f) : (1 - time / 0.2f);
        }
    }
}
