/*
 * Lays out the in-game power-up buttons and controls which of them can be used. On Awake each
 * power-up type listed in AppConfig takes the slot at the same position, together with that slot's
 * counter, price, coin background and scalable element. Extra slots are hidden and the background
 * sprite follows the slot count. The first LevelToLoad message marks a button unavailable when its
 * power-up is not unlocked for the level after the player's highest, except in the IN_PROGRESS and
 * EXTRA_LEVELS segments. The EnableExclusive methods turn off the other three buttons, and
 * EnableAllButtons turns all four on and applies the level locks again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PowerUpsButtonsManager : MonoBehaviour
{
    protected Image background;
    public Sprite backgroundFor0 = null;
    public Sprite backgroundFor1 = null;
    public Sprite backgroundFor2 = null;
    public Sprite backgroundFor3 = null;

    public PowerUpButton superAimButton = null;
    public PowerUpButton boostersPackButton = null;
    public PowerUpButton sunBlastButton = null;
    public PowerUpButton fireballButton = null;

    public RectTransform[] powerUpSlots = null;
    public Text[] remainingPowerUps = null;
    public TextMeshProUGUI[] prices = null;
    public GameObject[] coinBackgrounds = null;
    public GameObject[] scalableElements = null;

    public IntroTutorial introTutorial = null;

    /// <summary>
    /// Level data from the first LevelToLoad message; null until that message arrives.
    /// </summary>
    private LevelData _levelLoaded = null;

    private void Awake()
    {
        background = GetComponent<Image>();
        // Subscribed in Awake so the message can arrive before Start; ConfigurePowerUps runs in
        // the same call, so the slots hold their buttons before any lock check.
        Messenger.AddListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
        ConfigurePowerUps();
    }

    private void Start()
    {
        // The intro tutorial is told only when quality is not low and the character intro is
        // running.
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW && IntroTutorial.IsCharacterIntro())
            introTutorial.PowerupsLoaded();
    }

    private void OnDestroy()
    {
        // Also removed here because OnLevelToLoad may never have run.
        Messenger.RemoveListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
    }

    private void ConfigurePowerUps()
    {
        // All four buttons start hidden, and only listed types are shown again.
        superAimButton.gameObject.SetActive(false);
        sunBlastButton.gameObject.SetActive(false);
        boostersPackButton.gameObject.SetActive(false);
        fireballButton.gameObject.SetActive(false);

        // Types beyond the number of slots are ignored; e.g. four types and three slots configure
        // three.
        int numPowerUpsAvailable = Mathf.Min(Singleton<AppConfig>.Instance.PowerUpsAvailable.Length, powerUpSlots.Length);

        for (int i = 0; i < numPowerUpsAvailable; i++)
        {
            PowerUpButton currentPowerUp;
            switch (Singleton<AppConfig>.Instance.PowerUpsAvailable[i])
            {
                case PowerUpType.SUPER_AIM:
                    currentPowerUp = superAimButton;
                    break;
                case PowerUpType.SUN_BLAST:
                    currentPowerUp = sunBlastButton;
                    break;
                case PowerUpType.BOOSTERS_PACK:
                    currentPowerUp = boostersPackButton;
                    break;
                case PowerUpType.FIREBALL:
                    currentPowerUp = fireballButton;
                    break;
                default:
                    // An unlisted type leaves its slot empty but visible, since only slots past
                    // the count are hidden.
                    continue;
            }

            // The per-slot arrays are read by slot index, so each needs an entry for every
            // configured slot.
            currentPowerUp.remainingPowerUps = remainingPowerUps[i];
            currentPowerUp.price = prices[i];
            currentPowerUp.coinBackground = coinBackgrounds[i];
            currentPowerUp.scalableElement = scalableElements[i];
            currentPowerUp.Refresh();

            RectTransform currentPowerUpRT = currentPowerUp.transform as RectTransform;
            currentPowerUpRT.gameObject.SetActive(true);
            // A type listed twice moves the same button twice, and it ends up in the later slot.
            currentPowerUpRT.SetParent(powerUpSlots[i].GetChild(0));

            // Stretches the button to fill the slot's first child exactly.
            currentPowerUpRT.anchorMin = Vector2.zero;
            currentPowerUpRT.anchorMax = Vector2.one;
            currentPowerUpRT.localScale = Vector2.one;
            currentPowerUpRT.anchoredPosition = Vector2.zero;
            currentPowerUpRT.sizeDelta = Vector2.zero;
        }

        for (int i = numPowerUpsAvailable; i < powerUpSlots.Length; i++)
        {
            powerUpSlots[i].gameObject.SetActive(false);
        }

        // Three or more configured slots share backgroundFor3.
        if (numPowerUpsAvailable >= 3)
            background.sprite = backgroundFor3;
        else if (numPowerUpsAvailable == 2)
            background.sprite = backgroundFor2;
        else if (numPowerUpsAvailable == 1)
            background.sprite = backgroundFor1;
        else
            background.sprite = backgroundFor0;
    }

    private void OnLevelToLoad(LevelData levelData, string levelName)
    {
        // Unsubscribes at once, so only the first level message applies locks.
        Messenger.RemoveListener<LevelData, string>("LevelToLoad", OnLevelToLoad);
        _levelLoaded = levelData;
        DisablePowerUpsForLevel(_levelLoaded);
    }

    private void DisablePowerUpsForLevel(LevelData levelData)
    {

        // In these two segments every power-up stays available.
        if (Singleton<AppConfig>.Instance.SegmentChosen == Segment.IN_PROGRESS || Singleton<AppConfig>.Instance.SegmentChosen == Segment.EXTRA_LEVELS)
            return;

        PowerUpButton currentPowerUp;
        for (int i = 0; i < Mathf.Min(Singleton<AppConfig>.Instance.PowerUpsAvailable.Length, powerUpSlots.Length); i++)
        {
            // Unlocks are checked against MaxLevel + 1, the level after the highest saved one.
            if (!Level.Instance.IsPowerUpUnlocked(Singleton<AppConfig>.Instance.PowerUpsAvailable[i], Singleton<SaveManager>.Instance.User.MaxLevel + 1))
            {
                // Finds the button that ConfigurePowerUps placed under this slot.
                currentPowerUp = powerUpSlots[i].GetComponentInChildren<PowerUpButton>();
                currentPowerUp.IsAvailable = false;
            }
        }
    }

    public void EnableExclusiveSuperAim()
    {
        boostersPackButton.IsAvailable = false;
        sunBlastButton.IsAvailable = false;
        fireballButton.IsAvailable = false;
    }

    public void EnableExclusiveSunBlast()
    {
        superAimButton.IsAvailable = false;
        boostersPackButton.IsAvailable = false;
        fireballButton.IsAvailable = false;
    }

    public void EnableExclusiveBoostersPack()
    {
        superAimButton.IsAvailable = false;
        sunBlastButton.IsAvailable = false;
        fireballButton.IsAvailable = false;
    }

    public void EnableExclusiveFireball()
    {
        superAimButton.IsAvailable = false;
        sunBlastButton.IsAvailable = false;
        boostersPackButton.IsAvailable = false;
    }

    public void EnableAllButtons()
    {
        superAimButton.IsAvailable = true;
        boostersPackButton.IsAvailable = true;
        sunBlastButton.IsAvailable = true;
        fireballButton.IsAvailable = true;
        // Applies the level locks again, so locked power-ups go back to unavailable.
        DisablePowerUpsForLevel(_levelLoaded);
    }
}
