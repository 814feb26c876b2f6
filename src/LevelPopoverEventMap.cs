/*
 * Pre-level popup for the weekend event. Show fills in the goal icon, goal text, level label,
 * power-up picks and progress strip, then opens the popup. Play starts the level if lives remain,
 * passing the picked power-ups through GameController; otherwise it opens the lives popup and
 * tries again on success. Escape closes the popup unless a tutorial, the loading alert or the
 * lives popup is in front.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ElmeNex;
using System;

public class LevelPopoverEventMap : Popover
{
    /// <summary>
    /// Read once by Show for the progress strip, then reset, so the unlock animation plays only on
    /// the first showing after it is set.
    /// </summary>
    public static bool levelWon = false;

    /// <summary>
    /// True while the lives popup is open over this one. The next Escape only clears it instead of
    /// closing.
    /// </summary>
    public static bool popUpOverlayed = false;

    public Text levelName;
    public Text objetiveMessage;
    public PreLevelPowerUps preLevelPowerUps;

    public EventProgressDrawer progressDrawer;

    public Image goalImage;
    public GoalImageEntry[] goalSprites;

    bool closing = false;

    Dictionary<LevelType, string> _goalSpritesDictionary;

    /// <summary>
    /// Built lazily on first use; each levelType may appear only once in goalSprites, or
    /// Dictionary.Add throws.
    /// </summary>
    Dictionary<LevelType, string> GoalSpritesDictionary
    {
        get
        {
            if (_goalSpritesDictionary == null)
            {
                _goalSpritesDictionary = new Dictionary<LevelType, string>();

                for (int i = 0, count = goalSprites.Length; i < count; i++)
                {
                    _goalSpritesDictionary.Add(goalSprites[i].levelType, goalSprites[i].imageName);
                }
            }
            return _goalSpritesDictionary;
        }
    }

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!CastleTutorialsManager.anyMapTutorialActive && !UIController.Instance.alertsLoadingPopover.IsShowed)
            {
                if (popUpOverlayed)
                {
                    popUpOverlayed = false;
                }
                else if (!popUpOverlayed)
                {
                    CloseButtonClickedMap();
                }
            }
        }
    }

    public override void SetTargetFrameRate()
    {
        if (Application.targetFrameRate != 30)
        {
            Application.targetFrameRate = 30;
        }
    }

    /// <summary>
    /// Particles are switched off before the base Hide runs.
    /// </summary>
    public override void Hide()
    {
        if (progressDrawer != null)
        {
            progressDrawer.TurnOffParticles();
        }
        base.Hide();
    }

    public void Show(LevelData level)
    {
        // Resets the guard in CloseButtonClickedMap so a popup that is shown again can be closed.
        closing = false;

        StartCoroutine(UpdateGoalImage(level));

        objetiveMessage.gameObject.SetActive(true);
        objetiveMessage.text = Singleton<Localization>.Instance.Get(Level.Instance.GetGoalDescription(level.type));

        // Level numbers are zero-based, so number 0 is shown as "level 1".
        levelName.text = Singleton<Localization>.Instance.Get("level") + " " + ( level.number + 1 ).ToString();

        preLevelPowerUps.Init(Singleton<AppConfig>.Instance.PreLevelPowerUpsAvailable, level);

        if(progressDrawer != null)
        {
            progressDrawer.Init(levelWon);
        }

        levelWon = false;

        base.Show();
    }

    IEnumerator UpdateGoalImage(LevelData level)
    {
        if (GoalSpritesDictionary.ContainsKey(level.type))
        {
            goalImage.gameObject.SetActive(true);

            // The sprite is first taken from Resources. If none is found, the asset bundle load is
            // awaited. A level type with no entry leaves goalImage as it was.
            goalImage.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Goals/" + GoalSpritesDictionary[level.type]);

            if (goalImage.sprite == null)
            {
                yield return Singleton<ABManager>.Instance.LoadAssetAsync<Sprite>(Singleton<EventsManager>.Instance.WeekendEvent.prefabsAssetBundle, GoalSpritesDictionary[level.type], (asset) =>
                {
                    if (asset != null)
                    {
                        goalImage.sprite = asset;
                    }
                });
            }
        }
    }

    /// <summary>
    /// Blocks repeated taps while a level is loading. The no-lives branch resets it so that
    /// onSuccess can call PlayButtonClicked again.
    /// </summary>
    bool playButtonAlreadyClicked = false;

    void DelayedPlay()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SoundManager.Instance.PlayMusicClip(SoundManager.Instance.loadingMusicTheme);
        ElmeNex.Core.PersistentSingleton<Overlay>.Instance.LoadLevel(AppConfig.GAME_SCENE, transform.parent.gameObject);
    }

    public void PlayButtonClicked()
    {
        if (playButtonAlreadyClicked)
        {
            return;
        }
        playButtonAlreadyClicked = true;

        if (Singleton<LivesSystem>.Instance.Lives > 0)
        {
            //Start the level
            GameController.playWithSnowgies = false;

            GameController.startingPowerUps.Clear();

            // Emptied first so that picks from an earlier start are not carried over.
            if (preLevelPowerUps.powerUpsSelected.Count != 0)
            {
                GameController.startingPowerUps.AddRange(preLevelPowerUps.powerUpsSelected);
            }

            SoundManager.Instance.PlayClickSound();
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.playClick);

            // Invoke finds the method by its name string, so renaming DelayedPlay silently breaks
            // the start.
            Invoke("DelayedPlay", 0.1f);
        }
        else
        {
            InAppsManager.context = "pre_game_store";
            playButtonAlreadyClicked = false;

            Action onSuccess = () =>
            {
                PlayButtonClicked();
                popUpOverlayed = false;
            };
            Action onCancel = () =>
            {
                popUpOverlayed = false;
            };

            popUpOverlayed = true;
            UIController.Instance.livesPopover.ShowLivesPopUp(true, onSuccess, onCancel);
        }
    }

    /// <summary>
    /// Guards against a second close while the first is still in progress.
    /// </summary>
    public void CloseButtonClickedMap()
    {
        if (closing)
        {
            return;
        }

        closing = true;
        UIController.PopoverAction(false, Hide, UISound.CANCEL);
    }
}
