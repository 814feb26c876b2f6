using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Map-screen level popup. It shows the goal, stars, leaderboard and pre-level power-ups, and
/// starts play. On the lowest quality setting it skips the animator and lays out and fades the
/// panels by hand.
/// </summary>
public class LevelPopoverMap : LevelPopover
{
    public UnityEngine.UI.Button playButton;
    public Text objetiveMessage;
    public GameObject infinite;
    public Image goalImage;

    // Image name of the png in the resource folder "Resources\\OnDemand\\Sprites\\Goals\\",
    public GoalImageEntry[] goalSprites;
    public GoalImageEntry[] summerGoalSprites;
    public GameObject closeParticles;
    public GameObject playParticles;

    public PreLevelPowerUps preLevelPowerUps;

    private Dictionary<LevelType, string> _goalSpritesDictionary;
    /// <summary>
    /// Built on first read from goalSprites. A levelType that appears twice in the array makes
    /// Dictionary.Add throw, and changes to the array after the first read are not picked up.
    /// </summary>
    private Dictionary<LevelType, string> GoalSpritesDictionary
    {
        get
        {
            if (_goalSpritesDictionary == null)
            {
                _goalSpritesDictionary = new Dictionary<LevelType, string>();
                for (int i = 0, count = goalSprites.Length; i < count; ++i)
                {
                    _goalSpritesDictionary.Add(goalSprites[i].levelType, goalSprites[i].imageName);
                }
            }
            return _goalSpritesDictionary;
        }
    }

    private Dictionary<LevelType, string> _summerGoalSpritesDictionary;
    /// <summary>
    /// Built on first read, like GoalSpritesDictionary. A levelType that appears twice in
    /// summerGoalSprites throws here too.
    /// </summary>
    private Dictionary<LevelType, string> SummerGoalSpritesDictionary
    {
        get
        {
            if (_summerGoalSpritesDictionary == null)
            {
                _summerGoalSpritesDictionary = new Dictionary<LevelType, string>();
                for (int i = 0, count = summerGoalSprites.Length; i < count; ++i)
                {
                    _summerGoalSpritesDictionary.Add(summerGoalSprites[i].levelType, summerGoalSprites[i].imageName);
                }
            }
            return _summerGoalSpritesDictionary;
        }
    }

    /// <summary>
    /// Blocks a second close; only Show clears it.
    /// </summary>
    private bool closing = false;
    /// <summary>
    /// Set on the first press so repeated taps start the level once. It is cleared only on the
    /// no-lives path, so the retry from the lives popup gets through.
    /// </summary>
    private bool playButtonAlreadyClicked = false;

    protected override void Update()
    {
        // backButton
        if (Input.GetKeyDown(KeyCode.Escape) && !CastleTutorialsManager.anyMapTutorialActive && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            // When another popup is marked as overlaying this one, Escape only clears that mark
            // and leaves this popup open.
            if (LevelPopover.popUpOverlayed == false)
            {
                CloseButtonClickedMap();
            }
            else
            {
                LevelPopover.popUpOverlayed = false;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        goalImage = null;
    }

    /// <summary>
    /// Called for animation ends reported to this popover. Only this popup's own animator hides it
    /// and restores the ribbon.
    /// </summary>
    protected override void OnAnimationEnded(Animator animator, AnimatorStateInfo stateInfo)
    {
        if (animator == _animator)
        {
            _animator.enabled = false;
            ribbon.SetActive(true);

            gameObject.SetActive(false);
        }
    }

    public void Show(LevelData level)
    {
        IsHiding = false;
        IsShowing = true;
        this.closing = false;

        this.gameObject.SetActive(true);
        this.playButtonAnimator.enabled = false;
        // The play button animates only while the player's max level is below the level that
        // unlocks snowgies.
        this.showPlayAnimator =
            Singleton<SaveManager>.Instance.User.MaxLevel <
            Level.Instance.UnlockPowerupInLevel(PowerUpType.SNOWGIES);
        

        objetiveMessage.gameObject.SetActive(true);
        this.objetiveMessage.text =
            Singleton<Localization>.Instance.Get(Level.Instance.GetGoalDescription(level.type));

        this.levelName.text = ((level.branch > 0) ? Singleton<Localization>.Instance.Get("bonus") : Singleton<Localization>.Instance.Get("level")) + " " + (level.number + 1).ToString();

        ConfigureSummerSprites();

        // Levels with branch > 0 use a summer sprite when one exists for their type, and otherwise
        // fall back to the normal goal sprite. If neither table has the type, goalImage keeps its
        // previous sprite and active state.
        if (level.branch > 0 && SummerGoalSpritesDictionary.ContainsKey(level.type))
        {
            // Special Level
            goalImage.gameObject.SetActive(true);
            goalImage.sprite = Resources.Load<Sprite>(@"OnDemand/Sprites/Goals/" + SummerGoalSpritesDictionary[level.type]);
        }
        else if (GoalSpritesDictionary.ContainsKey(level.type))
        {
            // Normal level with a sprite representing the goal.
            goalImage.gameObject.SetActive(true);
            goalImage.sprite = Resources.Load<Sprite>(@"OnDemand/Sprites/Goals/" + GoalSpritesDictionary[level.type]);
        }

        // Reads the stars of SelectedLevel rather than of the level argument. A value of 2 lights
        // star1 and star2.
        int starIndex = Singleton<SaveManager>.Instance.User.GetStars(Level.Instance.SelectedLevel.codifiedIndex);
        star1.SetActive(starIndex > 0);
        star2.SetActive(starIndex > 1);
        star3.SetActive(starIndex > 2);

        ribbonImage.transform.SetAsFirstSibling();

        this.leaderboard.Load(level.codifiedIndex, false);

        FrozenPeggleFacebookManager.OnFriendsScoresReceivedEvent += ReloadLeaderboard;

        ShowGoalPanel();

        this.preLevelPowerUps.Init(Singleton<AppConfig>.Instance.PreLevelPowerUpsAvailable, level);

        // On the first level of branch 5, or the snowgies tutorial level while SnowgiesTutorial is
        // still 0, the close and invite buttons stay hidden until the level has a score.
        if (
            (level.branch == 5 && level.number == 0) ||
            (Level.Instance.IsLevelTutorial(Tutorials.SNOWGIES, level.codifiedIndex) && Singleton<AppConfig>.Instance.Snowgies && Singleton<SaveManager>.Instance.User.GetIntProgressPref("SnowgiesTutorial", 0) == 0)
            )
        {
            if (Singleton<SaveManager>.Instance.User.GetScore(level.codifiedIndex) <= 0)
            {
                closeButton.SetActive(false);
                closeNoHighscoresButton.SetActive(false);
                inviteButton.SetActive(false);
            }
        }

        // Players who have not passed the age gate never see the invite button.
        if(inviteButton.activeSelf && !Singleton<AgeGate>.Instance.AgeGatePassed())
        {
            inviteButton.SetActive(false);
        }
    }

    /// <summary>
    /// Above lowest quality the "Show" animation does the layout. On lowest quality the content and
    /// ribbon move to x = -200 when highscores are shown and to x = 0 when they are not.
    /// CheckShowHighscores runs in both branches.
    /// </summary>
    public void ShowGoalPanel()
    {
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
        {
            CheckShowHighscores();
            _animator.enabled = true;
            _animator.SetTrigger("Show");
        }
        else
        {
            _animator.enabled = false;
            if (CheckShowHighscores())
            {
                // Expects panelParent to have at least two children, the second with a
                // RectTransform.
                RectTransform rTran = panelParent.transform.GetChild(1) as RectTransform;
                Vector2 anchoredPosition = rTran.anchoredPosition;
                anchoredPosition.x = -200.0f;
                rTran.anchoredPosition = anchoredPosition;

                rTran = ribbon.transform as RectTransform;
                anchoredPosition = rTran.anchoredPosition;
                anchoredPosition.x = -200.0f;
                rTran.anchoredPosition = anchoredPosition;

                leaderboardGO.SetActive(true);
            }
            else
            {
                RectTransform rTran = panelParent.transform.GetChild(1) as RectTransform;
                Vector2 anchoredPosition = rTran.anchoredPosition;
                anchoredPosition.x = 0.0f;
                rTran.anchoredPosition = anchoredPosition;

                rTran = ribbon.transform as RectTransform;
                anchoredPosition = rTran.anchoredPosition;
                anchoredPosition.x = 0.0f;
                rTran.anchoredPosition = anchoredPosition;

                leaderboardGO.SetActive(false);
            }


            ribbonImage.transform.localScale = Vector3.one;
            StartCoroutine(FadePopover(0f, 1f));
        }
    }

    /// <summary>
    /// Needs a CanvasGroup on this object. Fades over 0.15 s and reapplies the scroll position
    /// every frame; fading to 0 also deactivates the popup.
    /// </summary>
    private IEnumerator FadePopover(float fromAlpha, float toAlpha)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.alpha = fromAlpha;

        SetScrollPosition();

        float elapsedTime = 0;

        while (elapsedTime < 0.15f)
        {
            SetScrollPosition();
            canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, elapsedTime / 0.15f);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The last loop frame can stop short of the target, so the final alpha is set here.
        canvasGroup.alpha = toAlpha;

        if (toAlpha == 0)
        {
            gameObject.SetActive(false);
        }
    }

    private void DelayedPlay()
    {
        MapUIController.Instance.DelayedPlay();
    }

    public void PlayButtonClicked(bool useSnowgies = false)
    {
        if (playButtonAlreadyClicked)
        {
            return;
        }
        playButtonAlreadyClicked = true;
        if (Singleton<LivesSystem>.Instance.Lives > 0)
        {
            LevelData levelData = Level.Instance.SelectedLevel;
            Level.lastPlayedLevelCodifiedIndex = levelData.AnalyticsCodifiedIndex();
            Singleton<FTUELogsManager>.Instance.LogFTUE("_play_pressed", levelData);
            Singleton<AnalyticsManager>.Instance.NavigationAction((useSnowgies) ? "play_level_snowgies" : "play_level", "main_map", "level_" + levelData.AnalyticsCodifiedIndex(), string.Empty);
            // Cleared on every play so power-ups chosen for an earlier level do not carry over.
            GameController.startingPowerUps.Clear();
            if (preLevelPowerUps.powerUpsSelected.Count != 0)
            {
                GameController.startingPowerUps.AddRange(preLevelPowerUps.powerUpsSelected);
            }

            GameController.playWithSnowgies = useSnowgies;

            SoundManager.Instance.PlayClickSound();
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);

            playParticles.SetActive(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST);

            // DelayedPlay is called by name after 0.1 s, so renaming that method breaks this call
            // without a compile error.
            Invoke("DelayedPlay", .1f);
        }
        else
        {
            InAppsManager.context = "pre_game_store";

            // Reset so that the retry from onLivesRefilled is not stopped by the guard above.
            playButtonAlreadyClicked = false;
            Action onLivesRefilled = () =>
            {
                PlayButtonClicked(useSnowgies);
                LevelPopover.popUpOverlayed = false;
            };
            Action onCancel = () =>
            {
                LevelPopover.popUpOverlayed = false;
            };

            // Marks the lives popup as overlaying this one so Escape there does not also close
            // this popup. Both callbacks clear the mark.
            LevelPopover.popUpOverlayed = true;
            UIController.Instance.livesPopover.ShowLivesPopUp(true, onLivesRefilled, onCancel);
        }
    }

    public void PlaySnowgiesFreeButtonClicked()
    {
        if (playButtonAlreadyClicked)
        {
            return;
        }
        playButtonAlreadyClicked = true;
        if (Singleton<LivesSystem>.Instance.Lives > 0)
        {
            Singleton<AnalyticsManager>.Instance.NavigationAction("play_level_snowgies_free", "main_map", "level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex(), string.Empty);
            Level.lastPlayedLevelCodifiedIndex = Level.Instance.SelectedLevel.AnalyticsCodifiedIndex();

            // Unlike PlayButtonClicked, this path does not touch startingPowerUps and does not
            // mark the lives popup as an overlay.
            GameController.consumeSnowgies = false;

            // ACTIVATE SNOWGIES
            Messenger.Broadcast("PowerUpSelected",PowerUpType.SNOWGIES);

            GameController.playWithSnowgies = true;

            SoundManager.Instance.PlayClickSound();
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);
            Invoke("DelayedPlay", .1f);
        }
        else
        {
            playButtonAlreadyClicked = false;
            Action onLivesRefilled = () =>
            {
                PlaySnowgiesFreeButtonClicked();
            };

            UIController.Instance.livesPopover.ShowLivesPopUp(true, onLivesRefilled,null);
        }
    }

    public void CloseButtonClickedMap()
    {
        if (closing) return;

        closing = true;

        // Both branches stop the play button animation. Lowest quality fades out and hides the
        // overlay directly instead of going through PopoverAction.
        if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOWEST)
        {
            showPlayAnimator = false;
            playButtonAnimator.enabled = false;
            UIController.PopoverAction(false, Hide, UISound.CANCEL);
        }
        else
        {
            showPlayAnimator = false;
            playButtonAnimator.enabled = false;
            StartCoroutine(FadePopover(1f, 0f));
            ElmeNex.Core.PersistentSingleton<Overlay>.Instance.Hide();
            SoundManager.Instance.PlayCancelSound();
        }
    }

    public void InviteButtonClickedMap()
    {
        // When offline, the error message's OK still attempts a login.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            SoundManager.Instance.PlayClickSound();
            Action ok = () =>
            {
                FrozenPeggleFacebookManager.Login();
            };
            Messenger.Broadcast<string, Action>("ShowMessage", Singleton<Localization>.Instance.Get("connection_error") + ". " + Singleton<Localization>.Instance.Get("connection_error_detail"), ok);
        }
        else if (FrozenPeggleFacebookManager.IsUserLogged == false)
        {
            SoundManager.Instance.PlayClickSound();
            Messenger.Broadcast("ShowGenericLoading");
            // The invite flow is resumed by OnUserLoggedIn and then UserProgresUpdated, not here.
            FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
            FrozenPeggleFacebookManager.Login();
        }
        else
        {
            LevelPopover.popUpOverlayed = true;
            UIController.Instance.InviteFriendsButtonClicked();
        }
    }

    private void OnUserLoggedIn(bool loggedIn)
    {
        // Unsubscribes on the first call, so each login attempt is handled once. On failure only
        // the loading screen closes; on success it waits for the user info.
        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;

        if (loggedIn)
        {
            Singleton<SaveManager>.Instance.OnUserInfoReceived += UserProgresUpdated;
        }
        else
        {
            Messenger.Broadcast<Action>("CloseLoading", null);
        }
    }

    private void UserProgresUpdated()
    {
        Singleton<SaveManager>.Instance.OnUserInfoReceived -= UserProgresUpdated;

        // After the reward is claimed, OK on the reward message opens the invite flow with this
        // popup marked as overlaid.
        if (Singleton<AppConfig>.Instance.encourageConnectToFb.GiveReward())
        {
            Singleton<AppConfig>.Instance.encourageConnectToFb.ClaimReward();

            Messenger.Broadcast("ShowMessage", string.Format(Singleton<Localization>.Instance.Get ("connect_reward"), Singleton<AppConfig>.Instance.encourageConnectToFb.GetGoldCoinsReward()), new Action(() => {
                LevelPopover.popUpOverlayed = true;
                UIController.Instance.InviteFriendsButtonClicked();}));
        }
    }

    public void TransferScore()
    {
    }

    public void PlayWinContinueAnimation()
    {
    }

    public void FixInviteButtonScale()
    {
    }
}
