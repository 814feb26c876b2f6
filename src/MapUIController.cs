using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using ElmeNex;
using ElmeNex.Core;
using Facebook.Unity;

public class MapUIController : UIController
{
    /// <summary>
    /// Static, so it survives scene reloads for the rest of the session.
    /// </summary>
    public static bool updatePopupShowed;
    private enum PopupEnum
    {
        none = -1,
        sendLives,
        specialOffers,
        eventEnter,
        progressEvent,
        updateAvailable,
        rankedEvent,
        rankedEventReward
    }

    // popups
    private Popover _roadblockPopover;
    private Popover _powerUpUnlockedPopover;
    private Popover _rateAppPopover;
    private Popover _feedbackPopover;
    private Popover _notificationsPopover;
    private Popover _quitPopover;
    private Popover _oakenPopover;
    private Popover _comingSoonPopover;
    private Popover _branchUnlockedPopover;
    private Popover _purchaseUnlockBranchPopover;

    /// <summary>
    /// Popups are shown one at a time, first in, first out.
    /// </summary>
    private Queue<PopupEnum> DailyPopupQueue = new Queue<PopupEnum>();

    public Camera mainCamera;
    public GameObject menuParent;
    public RectTransform boxTransform;
    public MenuController menuController;
    [NonSerialized]
    public MapBoxController boxController;

    private bool anyPopupShowed;
    BoxContent _shownContent;
    /// <summary>
    /// True only while the CoverCameraAnimEnded listener is registered.
    /// </summary>
    bool comesFromMapCover = false;
    bool inboxRegistered;

    // singleton
    public static MapUIController Instance
    {
        get { return UIController.Instance as MapUIController; }
    }

    /// <summary>
    /// Each popover getter creates its popover on first access and reuses it afterwards.
    /// </summary>
    public RoadblockPopover roadblockPopover
    {
        get
        {
            if (_roadblockPopover == null)
            {
                _roadblockPopover = Popover.InstantiatePopover("RoadblockPopover", "RoadblockPopoverCanvas", default(Vector3));
            }
            return _roadblockPopover as RoadblockPopover;
        }
    }
    public PowerUpUnlockedPopover powerUpUnlockedPopover
    {
        get
        {
            if (_powerUpUnlockedPopover == null)
            {
                _powerUpUnlockedPopover = Popover.InstantiatePopover("PowerupUnlockedPopUp", "Popovers", default(Vector3));
            }
            return _powerUpUnlockedPopover as PowerUpUnlockedPopover;
        }
    }
    public RateAppPopover rateAppPopover
    {
        get
        {
            if (_rateAppPopover == null)
            {
                _rateAppPopover = Popover.InstantiatePopover("RateAppPopover", "Popovers", default(Vector3));
            }
            return _rateAppPopover as RateAppPopover;
        }
    }
    public FeedbackPopover feedbackPopover
    {
        get
        {
            if (_feedbackPopover == null)
            {
                _feedbackPopover = Popover.InstantiatePopover("FeedbackPopover", "Popovers", default(Vector3));
            }
            return _feedbackPopover as FeedbackPopover;
        }
    }
    public NotificationsPopover notificationsPopover
    {
        get
        {
            if (_notificationsPopover == null)
            {
                _notificationsPopover = Popover.InstantiatePopover("NotificationsPopover", "Popovers", default(Vector3));
            }
            return _notificationsPopover as NotificationsPopover;
        }
    }
    public QuitPopover quitPopover
    {
        get
        {
            if (_quitPopover == null)
            {
                _quitPopover = Popover.InstantiatePopover("QuitPopover", "Popovers", default(Vector3));
            }
            return _quitPopover as QuitPopover;
        }
    }
    public OakenPopover oakenPopover
    {
        get
        {
            if (_oakenPopover == null)
            {
                _oakenPopover = Popover.InstantiatePopover("OakenPopover", "Popovers", default(Vector3));
            }
            return _oakenPopover as OakenPopover;
        }
    }
    public ComingPopover comingSoonPopover
    {
        get
        {
            if (_comingSoonPopover == null)
            {
                _comingSoonPopover = Popover.InstantiatePopover("ComingSoonPopover", "Popovers", default(Vector3));
            }
            return _comingSoonPopover as ComingPopover;
        }
    }
    public BranchUnlockedPopover branchUnlockedPopover
    {
        get
        {
            if (_branchUnlockedPopover == null)
            {
                _branchUnlockedPopover = Popover.InstantiatePopover("BranchUnlockedPopover", "Popovers", default(Vector3));
            }
            return _branchUnlockedPopover as BranchUnlockedPopover;
        }
    }
    public PurchaseUnlockBranchPopover purchaseUnlockBranchPopover
    {
        get
        {
            if (_purchaseUnlockBranchPopover == null)
            {
                _purchaseUnlockBranchPopover = Popover.InstantiatePopover("PurchaseUnlockBranchPopover", "Popovers", default(Vector3));
            }
            return _purchaseUnlockBranchPopover as PurchaseUnlockBranchPopover;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Computed only once, here; nothing else in this class assigns it. When any of these is
        // true, every daily popup in Start is skipped, as is the special-offer retry on resume.
        anyPopupShowed = MapController.comingFromLevelZero
                      || MapController.NextLevelUnlockPowerUp
                      || CastleTutorialsManager.WillShowTutorial
                      || MapController.ShowOaken
                      || MapController.ShowSpinNotifications
                      || MapController.ShowLivesNotifications
                      || Singleton<AppConfig>.Instance.CanShowRatePopover()
                      || MapController.IsUserInRoadblock
                      || MapController.WillGiveProgressEventReward;

    }

    protected override void Start()
    {
        base.Start();
        Messenger.AddListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);
        boxController = boxTransform.GetComponent<MapBoxController>();

        StartCoroutine(WaitForMapLoaded(() =>
        {
            // In this branch no daily popups are queued and the queue is never drained; only the
            // Facebook login runs.
            if (!Singleton<InAppsManager>.Instance.CanMakePurchases && Application.internetReachability != NetworkReachability.NotReachable)
            {
                Messenger.Broadcast("ShowGenericLoading");
                FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
                FrozenPeggleFacebookManager.Login();
            }
            else
            {
                // None of these calls change anyPopupShowed, so every eligible popup is queued.
                // This order is the order in which they appear: update, ranked event, special
                // offer, weekend event, progress event, send lives.
                if (!anyPopupShowed)
                {
                    DailyUpdatePopup();
                }
                if (!anyPopupShowed)
                {
                    RankedEventPopup();
                }
                if (!anyPopupShowed)
                {
                    SpecialOffers();
                }
                if (!anyPopupShowed)
                {
                    DailyWeekendEventPopup();
                }
                if (!anyPopupShowed)
                {
                    DailyProgressEventPopup();
                }
                if (!anyPopupShowed)
                {
                    DailySendLives();
                }

                // If the menu is already up, the first popup starts now. Otherwise it waits for
                // the cover camera to finish and then shows it with a delay.
                if (MenuController.menuShowed)
                {
                    WaitForCoverCameraAnimEnd();
                }
                else
                {
                    comesFromMapCover = true;
                    Messenger.AddListener("CoverCameraAnimEnded", WaitForCoverCameraAnimEnd);
                }
            }
            // Runs in both branches, after the popups are queued.
            Singleton<InAppsManager>.Instance.CheckPendingTransactions();
        }));
    }

    private void OnUserLoggedIn(bool loggedIn)
    {
        // Unsubscribes first, so each Login call is handled once.
        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;

        // Only a failed login closes the loading overlay here.
        if (!loggedIn)
            Messenger.Broadcast<Action>("CloseLoading", null);
    }

    /// <summary>
    /// On Android the back button arrives as Escape. Quit is offered only when no overlay, map
    /// tutorial or loading popover is showing.
    /// </summary>
    void Update()
    {
        // quit in the map
        if (Input.GetKeyDown(KeyCode.Escape) &&
            !Overlay.Instance.IsShowed &&
            !CastleTutorialsManager.anyMapTutorialActive &&
            !alertsLoadingPopover.IsShowed)
        {
            PopoverAction(true, quitPopover.Show);
        }
    }
    
    System.Collections.IEnumerator WaitForMapLoaded(Action callback)
    {      
        // Checked once per frame. If resources never load, the callback never runs.
        while (!MapController.instance.ResourcesLoaded)
        {
            yield return null;
        }
        if (callback != null)
            callback();
    }

    void OnApplicationPause(bool pauseState)
    {
        // Runs only on resume, not on pause.
        if (pauseState == false)
        {
            StartCoroutine(WaitForAppConfigApplicationPause());
        }

    }

    System.Collections.IEnumerator WaitForAppConfigApplicationPause()
    {
        // Polls every frame until AppConfig drops its focus flag, then retries the offer only when
        // none is saved yet.
        while (Singleton<AppConfig>.Instance.focus == true)
        {
            yield return null;
        }
        //En caso de que no se haya cargado el recurso en el momento en que lo solicitemos actualizara la oferta en el momento que tenga el paquete disponible
        if (!anyPopupShowed && Singleton<AppConfig>.Instance.SpecialOffersActive && !PlayerPrefs.HasKey("CurrentSpecialOffer"))
            SpecialOffers();
    }

    /***SPECIAL OFFERS***/
    public bool SpecialOffers()
    {
        bool selectSpecial = false;
        if (PlayerPrefs.HasKey("CurrentSpecialOffer"))
        {
            SpecialOffer SelectedOffer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
            // A saved offer that is still valid is kept. Only an offer without initTime may be
            // swapped for a higher-priority one.
            if (SelectedOffer.ContinueBeingValid())
            {
                SpecialOffer.currentSpecialOffer = SelectedOffer;
                // on first time there will be no init time
                if (!SelectedOffer.initTime.HasValue)
                {
                    // select one of the int prio
                    SelectHigherPrioritySpecialOffer(SelectedOffer);
                }
            }
            else
            {
                // to to garbage
                SpecialOffer.DeleteCurrentSpecialOffer(SelectedOffer.id);
                // An expired offer is deleted first, and a new one is chosen below.
                selectSpecial = true;
            }
        }
        else
            selectSpecial = true;

        if (selectSpecial)
        {
            bool CanShowSpecialOffer = true;
            // A new offer may be chosen only when the server time is at or after the stored time.
            // For example, stored 10:00 with server time 09:59 chooses nothing.
            if (PlayerPrefs.HasKey("TimeWithoutSpecialOffers"))
                CanShowSpecialOffer = Singleton<AppConfig>.Instance.NowDateFromServer.CompareTo(DateTime.Parse(PlayerPrefs.GetString("TimeWithoutSpecialOffers"))) >= 0;
            if(CanShowSpecialOffer){
                SelectSpecialOffer();
            }
        }

        if (SpecialOffer.currentSpecialOffer != null)
        {
            if (SpecialOffer.currentSpecialOffer.bundle.downloaded)
            {
                menuController.ShowSpecialOfferButton(true, SpecialOffer.currentSpecialOffer);
                ShowDailySpecialOffer();
                return true;
            }
            else
                Singleton<ABManager>.Instance.AddAssetBundle(SpecialOffer.currentSpecialOffer.bundle);
        }
        return false;
    }

    // select special offer without instantiating
    private void SelectSpecialOffer()
    {
        SpecialOffer.SaveCurrentSpecialOffer(SpecialOffer.SelectSpecialOffer());
    }

    private void SelectHigherPrioritySpecialOffer(SpecialOffer currentOffer)
    {
        // Excludes the current offer's id, so any result is a different offer.
        SpecialOffer so = SpecialOffer.SelectSpecialOffer(new string[]{currentOffer.id});
        if (so != null)
        {
            // instante only if current still conditions and having higher priority
            SpecialOffer.DeleteCurrentSpecialOffer(currentOffer.id);
            SpecialOffer.SaveCurrentSpecialOffer(so);
        }
    }

    public void ShowDailySpecialOffer()
    {
        // SpecialOfferPopupShowed is a 0/1 flag, not a day count. Once TryShowDailyPopup sets it
        // to 1, nothing in this class clears it.
        if (Singleton<AppConfig>.Instance.SpecialOffersActive
            && SpecialOffer.currentSpecialOffer != null
            && SpecialOffer.currentSpecialOffer.ContinueBeingValid()
            && PlayerPrefs.GetInt("SpecialOfferPopupShowed", 0) == 0)
        {
            ShowDailyPopup(PopupEnum.specialOffers);
        }
    }

    public void ShowSpecialOfferPopup()
    {
        if (Singleton<AppConfig>.Instance.SpecialOffersActive
            && SpecialOffer.currentSpecialOffer != null
            && SpecialOffer.currentSpecialOffer.ContinueBeingValid())
        {
            SpecialOffer SelectedOffer = new SpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
            PopoverAction(true, () =>
            {
                StartCoroutine(InstantiatePopoverAsync(SelectedOffer.bundle, "SpecialOfferPopover", popover =>
                {
                   (popover as SpecialOffersPopover).Show(SpecialOffer.currentSpecialOffer);
                }));
            }, UISound.CLICK);
        }
    }

    bool DailySendLives()
    {
        //Actualizamos el día del booster de vida solo si estamos logeados
        if (Singleton<AppConfig>.Instance.TotalDaysFromBaseDate > PlayerPrefs.GetInt("DaysFromSendLivesPopupShowed")
                && FB.IsInitialized && FB.IsLoggedIn)
        {
            ShowDailyPopup(PopupEnum.sendLives);
            return true;
        }
        return false;
    }

    public bool RankedEventPopup()
    {
        if (Singleton<EventsManager>.Instance.RankedEvent != null)
        {
            // Congrats skips both the daily gate and the download check. Only one of the two
            // ranked popups is queued per call.
            if (Singleton<EventsManager>.Instance.RankedEvent.showCongrats
                || (Singleton<EventsManager>.Instance.RankedEvent.Status != EventFFF2Status.NotFound
                && Singleton<EventsManager>.Instance.RankedEvent.prefabsAssetBundle.downloaded
                && Singleton<AppConfig>.Instance.TotalDaysFromBaseDate > PlayerPrefs.GetInt("DaysFromRankedEventEnterPopupShowed")))
            {
                ShowDailyPopup(PopupEnum.rankedEvent);
                return true;
            }
        }
        // Checked even when RankedEvent is null.
        if (Singleton<EventsManager>.Instance.ShowRankedEventRewards)
        {
            ShowDailyPopup(PopupEnum.rankedEventReward);
            return true;
        }
        return false;
    }

    public bool DailyWeekendEventPopup()
    {
        if (Singleton<EventsManager>.Instance.WeekendEvent != null
            && Singleton<EventsManager>.Instance.WeekendEvent.Status == EventFFF2Status.Active
            && !Singleton<EventsManager>.Instance.WeekendEvent.EventCompleted
            && Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle.downloaded
            && Singleton<AppConfig>.Instance.TotalDaysFromBaseDate > PlayerPrefs.GetInt("DaysFromEventEnterPopupShowed"))
        {
            ShowDailyPopup(PopupEnum.eventEnter);
            return true;
        }
        return false;
    }

    public bool DailyProgressEventPopup()
    {
        // Checks anyPopupShowed itself and also waits while a progress reward is pending, so this
        // check holds for other callers too.
        if (!anyPopupShowed
            && Singleton<EventsManager>.Instance.ProgressEvent != null
            && Singleton<EventsManager>.Instance.ProgressEvent.Status == EventFFF2Status.Active
            && !Singleton<EventsManager>.Instance.ProgressEvent.EventCompleted
            && !MapController.WillGiveProgressEventReward
            && Singleton<EventsManager>.Instance.ProgressEvent.prefabsAssetBundle.downloaded
            && Singleton<AppConfig>.Instance.TotalDaysFromBaseDate > PlayerPrefs.GetInt("DaysFromProgressEventPopupShowed"))
        {
            ShowDailyPopup(PopupEnum.progressEvent);
            return true;
        }
        return false;
    }

    public bool DailyUpdatePopup()
    {
        // updatePopupShowed is static, so the popup shows once per app session. With forceUpdate
        // it shows on every map load.
        if (Singleton<AppConfig>.Instance.updateAvailable.enable && (!updatePopupShowed || Singleton<AppConfig>.Instance.updateAvailable.forceUpdate))
        {
            ShowDailyPopup(PopupEnum.updateAvailable);
            return true;
        }
        return false;
    }

    #region daily popups
    private void ShowDailyPopup(PopupEnum popupToShow)
    {
        DailyPopupQueue.Enqueue(popupToShow);
    }

    void WaitForCoverCameraAnimEnd()
    {
        // Captured before the flag is cleared, so the 1.2 s delay applies only to the call made by
        // the cover camera event.
        bool wasFromMapCover = comesFromMapCover;

        // remove listener if added
        if (comesFromMapCover)
        {
            Messenger.RemoveListener("CoverCameraAnimEnded", WaitForCoverCameraAnimEnd);
            comesFromMapCover = false;
        }

        //si no hay popups retornamos
        if (DailyPopupQueue.Count > 0)
        {
            // Only one popup is dequeued per call. The next one comes from OnOverlayHidden once
            // the current popover closes, with no delay, because comesFromMapCover is false by
            // then.
            StartCoroutine(TryShowDailyPopup(wasFromMapCover ? 1.2f : 0f, DailyPopupQueue.Dequeue()));
        }
    }

    IEnumerator TryShowDailyPopup(float wait, PopupEnum popup)
    {
        //Si esta visible el tutorial no mostramos la ventana
        if (CastleTutorialsManager.anyMapTutorialActive || popup == PopupEnum.none)
            yield break;

        //Mostramos el popup en le tiempo indicado
        yield return new WaitForSeconds(wait);

        // set popups
        if (popup == PopupEnum.updateAvailable)
        {
            // Every branch records "shown" before it opens the popover. If the open fails, the
            // popup still counts as seen for today.
            updatePopupShowed = true;
            ComingSoon();
        }
        else if (popup == PopupEnum.rankedEventReward)
        {
            ShowRankedEventRewardsPopover();
        }
        else if (popup == PopupEnum.rankedEvent)
        {
            PlayerPrefs.SetInt("DaysFromRankedEventEnterPopupShowed", Singleton<AppConfig>.Instance.TotalDaysFromBaseDate);
            ShowRankedEventPopoper();
        }
        else if (popup == PopupEnum.eventEnter)
        {
            PlayerPrefs.SetInt("DaysFromEventEnterPopupShowed", Singleton<AppConfig>.Instance.TotalDaysFromBaseDate);
            ShowEventEnterPopover();
        }
        else if (popup == PopupEnum.progressEvent)
        {
            PlayerPrefs.SetInt("DaysFromProgressEventPopupShowed", Singleton<AppConfig>.Instance.TotalDaysFromBaseDate);
            ShowProgressEventPopover();
        }
        else if (popup == PopupEnum.specialOffers)
        {
            PlayerPrefs.SetInt("SpecialOfferPopupShowed", 1);
            ShowSpecialOfferPopup();
        }
        else if (popup == PopupEnum.sendLives)
        {
            PlayerPrefs.SetInt("DaysFromSendLivesPopupShowed", Singleton<AppConfig>.Instance.TotalDaysFromBaseDate);
            PopoverAction(null, () =>
            {
                facebookRequestsPopover.GetComponent<FacebookRequestsList>().SetListConfiguration(ActionType.SEND, FacebookObject.LIVE);
                facebookRequestsPopover.Show();
            }, UISound.NONE);
        }
    }

    /// <summary>
    /// Drops every popup still waiting. The one already showing is not affected.
    /// </summary>
    public void StopDailyPopupQueue()
    {
        DailyPopupQueue.Clear();
    }
    #endregion daily popups


	protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<Level.LevelIndex>("LevelSelected", OnLevelSelected);
	}

    /// <summary>
    /// While popups are queued, closing one overlay opens the next, and the menu comes back only
    /// after the queue is empty.
    /// </summary>
    protected override void OnOverlayHidden()
    {
        // if already showing queue popup wait 
        if (DailyPopupQueue.Count > 0)
        {
            WaitForCoverCameraAnimEnd();
        }
        else
        {
            base.OnOverlayHidden();
            menuParent.SetActive(true);
        }
    }

    #region level popover
    private void OnLevelSelected(Level.LevelIndex levelIndex)
    {
        // Ignores selections while another overlay or the level popover is already open.
        if (Overlay.Instance.IsShowed ||
            levelPopover.gameObject.activeSelf)
        {
            return;
        }

        LevelData levelData = Level.Instance.GetLevel(levelIndex.Number, levelIndex.Branch);

        // An unknown level index does nothing.
        if (levelData != null)
        {
            PopoverAction(true, () =>
                          {
                              // SelectedLevel is set before the popover opens; DelayedPlay reads
                              // it later.
                              Level.Instance.SelectedLevel = levelData;
                              ((LevelPopoverMap)levelPopover).Show(levelData);
                          });
        }
    }
    #endregion level popover

    #region delayed play
    public void DelayedPlay()
    {
        // Keeps the screen awake during level loading; nothing in this class resets it.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SoundManager.Instance.PlayMusicClip(SoundManager.Instance.loadingMusicTheme, false);
        Overlay.Instance.LoadLevel(AppConfig.GAME_SCENE, transform.parent.gameObject);
        LevelData currentLevel = Level.Instance.SelectedLevel;
        Singleton<FTUELogsManager>.Instance.LogFTUE("_loading_displayed", currentLevel);
    }
    #endregion

    #region buttons
    public void SettingsButtonClicked()
    {
        AdsPolicy.coverUserInteraction = true;
        // prevent settings while in tutorial
        if ((CoverCameraAnimation.transitioning || !CoverCameraAnimation.inCover) && CastleTutorialsManager.WillShowTutorial)
            return;

        PopoverAction(true, () => settingsPopover.Show(false));
    }

    public void XPromoClicked()
    {
        Application.OpenURL(XPromoAdresses.android_url);
    }

    public void ShowXPromoButtonClicked()
    {
        ShowSlidingMenu(BoxContent.Promo);
        SoundManager.Instance.PlayClickSound();
    }
    public void ShowMessagesButtonClicked()
    {
        ShowSlidingMenu(BoxContent.Messages);
        SoundManager.Instance.PlayClickSound();
        if (!inboxRegistered)
        {
            Singleton<AnalyticsManager>.Instance.GameAction("map", "view", "inbox", string.Empty, Level.lastPlayedLevelCodifiedIndex);
            inboxRegistered=true;
        }else{
            inboxRegistered = false;
        }
    }

    public void ShowDressesButtonClicked()
    {
        ShowSlidingMenu(BoxContent.Costumes);
        SoundManager.Instance.PlayClickSound();
    }

    void ShowSlidingMenu(BoxContent boxContent)
    {
        // check if content is already showed to close or change content
        if (boxTransform.pivot.x == 1)
        {
            // if showed content is the same, close it, if not change content
            if (boxContent == _shownContent)
            {
                // Hide runs at once, while Hidden runs after the 0.3 s slide-out.
                StartCoroutine(hideBox(() => boxController.Hidden()));
                boxController.Hide();
            }
            else
            {
                // Swapping content means slide out, change the content, then slide back in.
                StartCoroutine(hideBox(() =>
                                       {
                    boxController.Show(boxContent);
                    StartCoroutine(showBox());
                    _shownContent = boxContent;
                }));
            }
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.GameAction("dresses_btn_clicked",
                                                  "open");
            boxController.Show(boxContent);
            StartCoroutine(showBox());
            _shownContent = boxContent;
        }
    }

    public void HideBox()
    {
        if (boxTransform.pivot.x == 1)
        {
            StartCoroutine(hideBox());
            boxController.Hide();
        }
    }

    IEnumerator showBox()
    {
        // Slide time in seconds: at 60 fps t grows about 0.056 per frame, about 18 frames in all.
        float time = 0.3f;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / time;
            // Pivot x moves from 0.42 (hidden) to 1 (fully shown); hideBox runs the reverse.
            boxTransform.pivot = Vector2.Lerp(new Vector2(0.42f, 0.5f), new Vector2(1f, 0.5f), t);
            yield return null;
        }
    }

    IEnumerator hideBox(Action callback = null)
    {
        float time = 0.3f;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / time;
            boxTransform.pivot = Vector2.Lerp(new Vector2(1f, 0.5f), new Vector2(0.42f, 0.5f), t);
            yield return null;
        }
        if (callback != null)
            callback();
    }

    public void LivesButtonClicked()
    {
        InAppsManager.context = "main_map_store";
        // Opens unless lives are infinite. Before the age gate is passed it opens only when lives
        // are not full.
        if (!Singleton<LivesSystem>.Instance.HasInfiteLives &&
                (Singleton<AgeGate>.Instance.AgeGatePassed() || Singleton<LivesSystem>.Instance.Lives != Singleton<LivesSystem>.Instance.MaxLives))
        {
            PopoverAction(true, () => livesPopover.ShowLivesPopUp(), UISound.CLICK);

            // Logs the refill view only when the player is at zero lives.
            if (Singleton<LivesSystem>.Instance.Lives == 0)
            {
                Singleton<AnalyticsManager>.Instance.GameAction("map",
                                                      "view",
                                                      "lives_refill",
                                                      string.Empty,
                                                      Level.lastPlayedLevelCodifiedIndex);
            }
        }
    }

    public void CoinsButtonClicked()
    {
        InAppsManager.context = "main_map_store";
        PopoverAction(true, () => coinsPopover.ShowCoinsPopUp());
    }

    public void RoadblockButtonClicked(string[] flowersSenders = null)
    {
        PopoverAction(true, () => roadblockPopover.ShowWithFlowersSenders(flowersSenders));
    }

    public void ComingSoon()
    {
        if (!comingSoonPopover.IsHiding && !comingSoonPopover.IsShowing)
        {
            PopoverAction(true, comingSoonPopover.Show);
        }
    }

    public void ShowMenuButtons(bool animate)
    {
        // Looks up the child MenuController at call time, not the serialized field.
        MenuController menuController = GetComponentInChildren<MenuController>();
        if (menuController != null){
            menuController.ShowMenuButtons(animate);
        }
        else{
            Debug.LogWarning("menuController is null");
        }
    }

    public void HideMenu()
    {
        StartCoroutine(hideMenu());
    }

    #region rate app popup
    public void ShowRateAppPopover()
    {
        // Stores the highest level reached when the popover was shown.
        Singleton<SaveManager>.Instance.User.SetIntUserPref("LevelRateAppShown", Singleton<SaveManager>.Instance.User.MaxLevel);
        PopoverAction(true, rateAppPopover.Show);
    }

    public void CloseRateAppPopover()
    {
        PopoverAction(false, rateAppPopover.Hide, UISound.CANCEL);
    }
    #endregion

    #region feedback popover
    public void ShowFeedbackPopover()
    {
        if (rateAppPopover != null && rateAppPopover.isActiveAndEnabled)
        {
            PopoverAction(false, rateAppPopover.Hide, UISound.NONE);
        }
        PopoverAction(true, feedbackPopover.Show);
    }

    public void ShowFeedbackPopoverSettings()
    {
        // The mode must be set before Show so the popover opens in settings mode.
        feedbackPopover.feedbackMode = FeedbackPopover.FeedbackMode.settings;

        if (settingsPopover != null && settingsPopover.isActiveAndEnabled)
        {
            PopoverAction(false, settingsPopover.Hide, UISound.NONE);
        }
        PopoverAction(true, feedbackPopover.Show, UISound.NONE);
    }

    public void CloseFeedbackPopover()
    {
        PopoverAction(false, feedbackPopover.Hide, UISound.CANCEL);
    }
    #endregion

    #region notifications popover
    public void ShowNotificationsPopover()
    {
        // Each Show variant sets the mode first; the popover keeps the last mode set.
        notificationsPopover.notificationsMode = NotificationsPopover.NotificationsMode.settings;
        PopoverAction(true, notificationsPopover.Show);
    }

    public void ShowNotificationsPopoverSpinMode()
    {
        notificationsPopover.notificationsMode = NotificationsPopover.NotificationsMode.spin;
        PopoverAction(true, notificationsPopover.Show);
    }

    public void ShowNotificationsPopoverLivesMode()
    {
        notificationsPopover.notificationsMode = NotificationsPopover.NotificationsMode.nolives;
        PopoverAction(true, notificationsPopover.Show);
    }

    public void ShowNotificationsPopoverSettings()
    {
        if (settingsPopover != null && settingsPopover.isActiveAndEnabled)
        {
            PopoverAction(false, settingsPopover.Hide, UISound.NONE);
        }
        ShowNotificationsPopover();
    }

    public void CloseNotificationsPopover()
    {
        PopoverAction(false, notificationsPopover.Hide, UISound.CANCEL);
    }
    #endregion

    #region oaken popover
    public void ShowOakenPopover()
    {
        PopoverAction(true, oakenPopover.Show);
    }

    public void CloseOakenPopover()
    {
        PopoverAction(false, oakenPopover.Hide);
    }
    #endregion

    #region ranked event popovers
    public void ShowRankedEventPopoper()
    {
        // Precedence: congrats, then coming soon, then active. Any other status shows nothing.
        if (Singleton<EventsManager>.Instance.RankedEvent.showCongrats)
        {
            ShowRankedEventCongratsPopover();
        }
        else if (Singleton<EventsManager>.Instance.RankedEvent.Status == EventFFF2Status.ComingSoon)
        {
            ShowEventComingSoonPopover();
        }
        else if (Singleton<EventsManager>.Instance.RankedEvent.Status == EventFFF2Status.Active)
        {
            ShowEventEnterPopover();
        }
    }

    public void ShowRankedEventRewardsPopover()
    {
        PopoverAction(true, () =>
        {
            // Only the first reward's bundle is used, so the collection must not be empty.
            StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.rankedEventRewards[0].prefabsAssetBundle, "RewardsPopover", popover =>
           {
               popover.Show();
           }));
        }, UISound.CLICK);
    }

    public void ShowRankedEventCongratsPopover()
    {
        PopoverAction(true, () =>
        {
            StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.RankedEvent.prefabsAssetBundle, "CongratsPopover", popover =>
           {
               popover.Show();
           }));
        }, UISound.CLICK);
    }

    public void ShowEventComingSoonPopover()
    {
        PopoverAction(true, () =>
        {
            EventFFF2 eventData;
            // The weekend event wins over the ranked event, even when this runs for the ranked
            // popup.
            if (Singleton<EventsManager>.Instance.WeekendEvent != null)
                eventData = Singleton<EventsManager>.Instance.WeekendEvent;
            else
                eventData = Singleton<EventsManager>.Instance.RankedEvent;
            StartCoroutine(InstantiatePopoverAsync(eventData.prefabsAssetBundle, "ComingSoonPopover", popover =>
            {
                popover.Show();
            }));
        }, UISound.CLICK);
    }

    public void ShowEventEnterPopover()
    {
        PopoverAction(true, () =>
        {
            EventFFF2 eventData;
            if (Singleton<EventsManager>.Instance.WeekendEvent != null)
                eventData = Singleton<EventsManager>.Instance.WeekendEvent;
            else
                eventData = Singleton<EventsManager>.Instance.RankedEvent;
            StartCoroutine(InstantiatePopoverAsync(eventData.prefabsAssetBundle, "EnterPopover", popover =>
            {
                popover.Show();
            }));
        }, UISound.CLICK);
    }
    #endregion

    #region branch popovers
    public void ShowBranchUnlockedPopover(Treasure treasure)
    {
        PopoverAction(true, () => branchUnlockedPopover.Show(treasure), UISound.CLICK);
    }

    public void ShowPurchaseUnlockBranchPopover(Treasure treasure, Action onPurchaseCallback = null)
    {
        PopoverAction(true, () => purchaseUnlockBranchPopover.Show(treasure, onPurchaseCallback), UISound.CLICK);
    }
    #endregion

    #region progress events popovers
    public void ShowProgressEventPopover()
    {
        PopoverAction(true, () =>
        {
            StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.ProgressEvent.prefabsAssetBundle, "ProgressEventPopover", popover =>
            {
                popover.Show();
            }));
        }, UISound.CLICK);
    }

    public void ShowProgressEventCheckPointPopover(EventFFF2CheckPoint checkPoint)
    {
        PopoverAction(true, () =>
        {
            StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.ProgressEvent.prefabsAssetBundle, "ProgressEventCheckpointPopover", popover =>
            {
                (popover as ProgressEventPopover).Show(checkPoint);
            }));
        }, UISound.CLICK);
    }


    #endregion

    IEnumerator hideMenu()
    {
        float time = 0;
        menuParent.GetComponent<MenuController>().WheelBtn.GetComponent<WheelButton>().OnHideMenu();
        // Fades over 0.2 s; for example, after 0.1 s alpha is 0.5.
        while (time < 0.2f)
        {
            yield return null;
            time += Time.deltaTime;
            menuParent.GetComponent<CanvasGroup>().alpha = 1 - time / 0.2f;
        }
    }

    public void ShowMenu()
    {
        StartCoroutine(showMenu());
    }

    IEnumerator showMenu()
    {
        float time = 0;
        menuParent.GetComponent<MenuController>().WheelBtn.GetComponent<WheelButton>().OnShowMenu();
        while (time < 0.2f)
        {
            yield return null;
            time += Time.deltaTime;
            menuParent.GetComponent<CanvasGroup>().alpha = time / 0.2f;
        }
    }

    public void RefreshBoxButtons()
    {
        boxController.gameObject.GetComponent<BoxButtonsManager>().Refresh();
    }
    #endregion
}
