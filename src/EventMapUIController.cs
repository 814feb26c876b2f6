/*
 * Extends the shared UIController for the event map scene. It reacts to "EventLevelSelected"
 * broadcasts, the Escape key and the top-bar buttons, and it opens the event's popovers. Event
 * popovers are loaded from the weekend event's prefabsAssetBundle through InstantiatePopoverAsync
 * the first time they are needed, kept in a field, and shown directly after that. Every show or
 * hide goes through PopoverAction together with a UI sound. The listener added in Start is removed
 * in OnDestroy, so the two calls must stay paired.
 */
using UnityEngine;
using System;
using System.Collections;
using ElmeNex.Core;

public class EventMapUIController : UIController
{
    public GameObject menuParent;

    /// <summary>
    /// Popover references start as null; each one is set by its load callback and is reused on
    /// every later show.
    /// </summary>
    protected Popover _feedbackPopover;
    protected Popover _eventLevelPopover;
    Popover _eventEnterPopover;
    Popover _checkPointPopover;
    Popover _eventCompletedPopover;
    Popover _rewardsPopover;

    /// <summary>
    /// Replaces the base Instance with an "as" cast, so it gives null when the active controller is
    /// not an EventMapUIController.
    /// </summary>
    public static new EventMapUIController Instance { get { return UIController.Instance as EventMapUIController; } }

    protected override void Start()
    {
        base.Start();

        Messenger.AddListener<LevelData>("EventLevelSelected", OnEventLevelSelected);
    }

    void Update()
    {
        // Escape leaves the scene only when neither the overlay nor the alerts/loading popover is
        // showing, so a back press during a transition or an alert does not exit.
        if (Input.GetKeyDown(KeyCode.Escape) && !Overlay.Instance.IsShowed && !alertsLoadingPopover.IsShowed)
        {
            ExitButtonClicked();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<LevelData>("EventLevelSelected", OnEventLevelSelected);
    }

    public FeedbackPopover feedbackPopover
    {
        get
        {
            // Created synchronously through Popover.InstantiatePopover on first access, unlike the
            // asset-bundle popovers below.
            if (_feedbackPopover == null)
                _feedbackPopover = Popover.InstantiatePopover("FeedbackPopover", "Popovers", Vector3.zero);

            return _feedbackPopover as FeedbackPopover;
        }
    }

    void OnEventLevelSelected(LevelData levelData)
    {
        // Level selections are ignored while the overlay is showing; a null level is also ignored.
        if (Overlay.Instance.IsShowed)
        {
            return;
        }

        if (levelData != null)
        {
            ShowEventLevelPopover(levelData);
        }
    }

    //// Public methods

    public void ShowFeedbackPopoverSettings()
    {
        // The mode is set before Show so the popover opens in settings mode, and an open settings
        // popover is hidden first so the two do not stack.
        feedbackPopover.feedbackMode = FeedbackPopover.FeedbackMode.settings;
        if (settingsPopover != null && settingsPopover.isActiveAndEnabled)
            PopoverAction(false, settingsPopover.Hide, UISound.NONE);
        PopoverAction(true, feedbackPopover.Show, UISound.NONE);
    }
    public void ShowEventLevelPopover(LevelData levelData)
    {
        PopoverAction(true, () =>
        {
            if (_eventLevelPopover != null)
            {
                (_eventLevelPopover as LevelPopoverEventMap).Show(levelData);
            }
            else
            {
                // On first open the prefab loads from the bundle, and the callback caches it,
                // stores levelData as Level.Instance.SelectedLevel and shows it; later opens only
                // call Show.
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "LevelPopoverEventMap",
                        (popover) =>
                        {
                            _eventLevelPopover = popover as LevelPopoverEventMap;
                            Level.Instance.SelectedLevel = levelData;
                            (popover as LevelPopoverEventMap).Show(levelData);
                        }));
            }
        }, UISound.NONE);
    }
    public void CloseFeedbackPopover()
    {
        PopoverAction(false, feedbackPopover.Hide, UISound.CANCEL);
    }
    public void ShowEventEnterPopover(UISound sound = UISound.CLICK)
    {
        PopoverAction(true, () =>
        {
            if (_eventEnterPopover != null)
            {
                _eventEnterPopover.Show();
            }
            else
            {
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "EnterPopover",
                        (popover) =>
                        {
                            _eventEnterPopover = popover;
                            popover.Show();
                        }));
            }
        }, sound);
    }

    /// <summary>
    /// The callback is handed to CheckpointPopover.Show on both the cached path and the first-load
    /// path, so the caller is notified either way.
    /// </summary>
    public void ShowCheckPointPopover(Action onRewardCollectedCallback = null)
    {
        PopoverAction(true, () =>
        {
            if (_checkPointPopover != null)
            {
                (_checkPointPopover as CheckpointPopover).Show(onRewardCollectedCallback);
            }
            else
            {
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "CheckPointPopover",
                        (popover) =>
                        {
                            _checkPointPopover = popover;
                            (popover as CheckpointPopover).Show(onRewardCollectedCallback);
                        }));
            }
        }, UISound.CLICK);
    }

    /// <summary>
    /// The bool callback is forwarded unchanged to EventCompletedPopover.Show on both paths.
    /// </summary>
    public void ShowEventCompletedPopover(Action<bool> onEventCompletedCallback = null)
    {
        PopoverAction(true, () =>
        {
            if (_eventCompletedPopover != null)
            {
                (_eventCompletedPopover as EventCompletedPopover).Show(onEventCompletedCallback);
            }
            else
            {
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "EventCompletedPopover",
                        (popover) =>
                        {
                            _eventCompletedPopover = popover;
                            (popover as EventCompletedPopover).Show(onEventCompletedCallback);
                        }));
            }
        }, UISound.NONE);
    }

    /// <summary>
    /// rewardLevel is passed unchanged to RewardsPopover.Show.
    /// </summary>
    public void ShowRewardsPopover(int rewardLevel)
    {
        PopoverAction(true, () =>
        {
            if (_rewardsPopover != null)
            {
                (_rewardsPopover as RewardsPopover).Show(rewardLevel);
            }
            else
            {
                StartCoroutine(InstantiatePopoverAsync(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, "RewardsPopover",
                        (popover) =>
                        {
                            _rewardsPopover = popover;
                            (popover as RewardsPopover).Show(rewardLevel);
                        }));
            }
        }, UISound.CLICK);
    }

    //// Event handlers

    public void SettingsButtonClicked()
    {
        PopoverAction(true, delegate
        {
            settingsPopover.Show(false);
        }, UISound.CLICK);
    }
    public void LivesButtonClicked()
    {
        // Sets the store context before any store popup can open.
        InAppsManager.context = "main_map_store";

        // The lives popup opens only without infinite lives, and then only if the age gate is
        // passed or lives differ from MaxLives; with the gate not passed and full lives, the tap
        // does nothing.
        if (!Singleton<LivesSystem>.Instance.HasInfiteLives && (Singleton<AgeGate>.Instance.AgeGatePassed() || (!LivesSystem.Instance.HasInfiteLives && LivesSystem.Instance.Lives != LivesSystem.Instance.MaxLives)))
        {
            PopoverAction(true, delegate
            {
                livesPopover.ShowLivesPopUp(false);
            }, UISound.CLICK);

            // Viewing the popup with zero lives is reported together with the last played level
            // index.
            if (LivesSystem.Instance.Lives == 0)
            {
                AnalyticsManager.Instance.GameAction("map", "view", "lives_refill", string.Empty, Level.lastPlayedLevelCodifiedIndex);
            }
        }
    }
    public void CoinsButtonClicked()
    {
        InAppsManager.context = "main_map_store";
        PopoverAction(true, delegate
        {
            coinsPopover.ShowCoinsPopUp();
        }, UISound.CLICK);
    }
    public void ExitButtonClicked()
    {
        SoundManager.Instance.PlayClickSound();

        // Leaving goes through Overlay, which loads AppConfig.MAP_SCENE.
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

    /// <summary>
    /// One coroutine handles both directions: each frame alpha is time/0.2 when showing, or its
    /// complement when hiding, so 0.1 s into a fade-in the alpha is about 0.5.
    /// </summary>
    IEnumerator showMenu(bool show)
    {
        float time = 0f;
        CanvasGroup canvasGroup = menuParent.GetComponent<CanvasGroup>();
        while (time < 0.2f)
        {
            // Yields before the first step, so the alpha first changes one frame after the call.
            yield return null;
            time += Time.deltaTime;
            canvasGroup.alpha = show ? time / 0.2f : 1f - time / 0.2f;
        }
    }
}
