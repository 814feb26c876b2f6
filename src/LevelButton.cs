/*
 * Map button for one level, identified by branch and number. Init runs again whenever user info
 * loads. It uses the level data, the last playable level and the user's progress to decide whether
 * the button is hidden, active with its digits shown, or locked, and which stars to show. A click
 * that passes the checks either opens the branch purchase popover or stores the level in the
 * static selectedLevelIndex; after a short delay, SelectLevel broadcasts it. UpdateTransform
 * scales branch buttons by their distance to the camera.
 */
using UnityEngine;

public class LevelButton : ResizableMapButton
{
    public int branch;
    public int number;
    public GameObject activeObject;
    public GameObject inactiveObject;
    public GameObject star1;
    public GameObject hollowStar1;
    public GameObject star2;
    public GameObject hollowStar2;
    public GameObject star3;
    public GameObject hollowStar3;

    public Sprite[] numbers;
    public Sprite questionMark;
    public SpriteRenderer digitXOO;
    public SpriteRenderer digitOXO;
    public SpriteRenderer digitOOX;
    public SpriteRenderer digitXO;
    public SpriteRenderer digitOX;

    public GameObject selectParticles;

    /// <summary>
    /// False when Init hides the button entirely; star objects are only shown while it is true.
    /// </summary>
    [HideInInspector]
    public bool IsEnabled = true;

    /// <summary>
    /// Shared by all buttons, so the most recently clicked one decides what SelectLevel broadcasts.
    /// </summary>
    public static Level.LevelIndex selectedLevelIndex;

    private bool blockClick = false;

    protected override void Awake()
    {
        base.Awake();
        // Registered here and removed in OnDestroy, so a destroyed button is no longer called for
        // this message.
        Messenger.AddListener("UserInfoLoaded", Init);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("UserInfoLoaded", Init);
    }

    public virtual void Init()
    {
        IsEnabled = true;

        FrozenUser user = Singleton<SaveManager>.Instance.User;
        LevelData thisLevelData = Level.Instance.GetLevel(number, branch);
        // The button is hidden when the level has no data, when a main-branch level lies past the
        // last playable level, when the branch value exceeds that limit, or when the user's
        // MaxLevel is below the branch.
        if (thisLevelData == null || (branch == 0 && (number > Singleton<AppConfig>.Instance.LastPlayableLevel)) || ((branch) >= 0 && branch > Singleton<AppConfig>.Instance.LastPlayableLevel) || user.MaxLevel < branch)
        {
            IsEnabled = false;
        }

        if (!IsEnabled)
        {
            activeObject.SetActive(false);
            inactiveObject.SetActive(false);
            interactable = false;
        }
        else if ((thisLevelData != null && thisLevelData.IsAvailable()) || number == 0)
        {
            // Number 0 counts as available even without level data and shows a question mark
            // through ConfigureNumber.
            activeObject.SetActive(true);
            inactiveObject.SetActive(false);
            interactable = true;
            ConfigureNumber();
        }
        else
        {
            activeObject.SetActive(false);
            inactiveObject.SetActive(true);
            interactable = false;
        }

        // With 0 stars none show; 1 shows star1 plus hollow 2 and 3; 2 shows stars 1 and 2 plus
        // hollow 3; 3 shows all three full stars and no hollow ones.
        int stars = (thisLevelData != null) ? user.GetStars(thisLevelData.codifiedIndex) : 0;
        star1.SetActive(IsEnabled && stars > 0);
        star2.SetActive(IsEnabled && stars > 1);
        star3.SetActive(IsEnabled && stars > 2);
        hollowStar1.SetActive(false);
        hollowStar2.SetActive(IsEnabled && (stars == 1));
        hollowStar3.SetActive(IsEnabled && stars >= 1 && stars <= 2);
    }
    
    public override bool OnClick(bool ignoreBlock = false)
    {
        // The click goes through only if the base button accepts it, the level is available and no
        // overlay is showing; otherwise the method returns false.
        if (base.OnClick(ignoreBlock) && Level.Instance.GetLevel(number, branch).IsAvailable() && !ElmeNex.Core.PersistentSingleton<Overlay>.Instance.IsShowed)
        {
            // With a castle tutorial pending, clicks are accepted only while a map tutorial is
            // active.
            if (!CastleTutorialsManager.WillShowTutorial || CastleTutorialsManager.anyMapTutorialActive)
            {
                // A locked branch opens the purchase popover for that branch's treasure and still
                // reports the click as handled.
                if (branch != 0 && !MapController.CanPlayBranch(branch))
                {
                    MapUIController.Instance.ShowPurchaseUnlockBranchPopover(Singleton<AppConfig>.Instance.GetTreasure(branch));
                    return true;
                }
                if (selectParticles != null)
                {
                    selectParticles.SetActive(true);
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.clickOnLevel);
                    // Particles switch off after two seconds; the level selection itself follows
                    // after 0.3 seconds, after the particles and sound have started.
                    Invoke("DeactivateParticles", 2f);
                }
                selectedLevelIndex = new Level.LevelIndex(number, branch);
                Invoke("SelectLevel", 0.3f);
                return true;
            }
        }
        return false;
    }

    protected virtual void DeactivateParticles()
    {
        selectParticles.SetActive(false);
    }

    public void SelectLevel()
    {
        Messenger.Broadcast("LevelSelected", selectedLevelIndex);

        // SEND PREVIEW FTUE LOGS
        LevelData selectedLevel = Level.Instance.GetLevel(selectedLevelIndex.Number, selectedLevelIndex.Branch);
        // The preview log is skipped for level 1 of branch 0 and for levels 1 and 2 of branch 5.
        if (!(selectedLevelIndex.Number == 1 && selectedLevelIndex.Branch == 0))
        {
            if (!(selectedLevelIndex.Branch == 5 && (selectedLevelIndex.Number == 1 || selectedLevelIndex.Number == 2)))
                Singleton<FTUELogsManager>.Instance.LogFTUE("_preview_displayed", selectedLevel);
        }
    }

	public override void UpdateTransform ()
	{
		if(branch > 0)
        {
			// InverseLerp with reversed bounds gives 1 at distance 100 or closer, 0 at 110 or
			// farther and 0.5 at 105, so farther branch buttons shrink; the default scale is also
			// reduced by a fixed factor of about 0.95.
			float scaleFactor = Mathf.InverseLerp(110f, 100f, Vector3.Distance(transform.position, Camera.main.transform.position));
			float baseAdaptation = 0.95000005f;
			transform.localScale = _defaultScale * baseAdaptation * scaleFactor;
            // The pivot is turned to face the same way as the camera's parent.
            if (pivot != null)
                pivot.forward = Camera.main.transform.parent.forward;
        }
        else
        {
			base.UpdateTransform();
        }
	}

    protected void ConfigureNumber()
    {
        // Does nothing unless all five digit renderers are assigned.
        if (digitOX == null || digitXO == null || digitOOX == null || digitOXO == null || digitXOO == null)
        {
            return;
        }
        // Padding to three digits lets each renderer read a fixed position: 47 becomes "047", so
        // XO shows 4 and OX shows 7, while 123 fills the three-digit renderers.
        string levelNumber = number.ToString("000");
        if (number >= 100)
        {
            digitXOO.gameObject.SetActive(true);
            digitOXO.gameObject.SetActive(true);
            digitOOX.gameObject.SetActive(true);
            digitXOO.sprite = numbers[int.Parse(levelNumber[0].ToString())];
            digitOXO.sprite = numbers[int.Parse(levelNumber[1].ToString())];
            digitOOX.sprite = numbers[int.Parse(levelNumber[2].ToString())];
            digitXO.gameObject.SetActive(false);
            digitOX.gameObject.SetActive(false);
        }
        else if (number >= 10)
        {
            digitXOO.gameObject.SetActive(false);
            digitOXO.gameObject.SetActive(false);
            digitOOX.gameObject.SetActive(false);
            digitXO.gameObject.SetActive(true);
            digitOX.gameObject.SetActive(true);
            digitXO.sprite = numbers[int.Parse(levelNumber[1].ToString())];
            digitOX.sprite = numbers[int.Parse(levelNumber[2].ToString())];
        }
        else
        {
            digitXOO.gameObject.SetActive(false);
            digitOXO.gameObject.SetActive(true);
            // Single digits use the middle renderer; number 0 shows the question mark instead of a
            // digit.
            digitOXO.sprite = (number == 0) ? questionMark : numbers[int.Parse(levelNumber[2].ToString())];
            digitOOX.gameObject.SetActive(false);
            digitXO.gameObject.SetActive(false);
            digitOX.gameObject.SetActive(false);
        }
    }

    public static void InitAllActiveLevelButtons()
    {
        // FindObjectsOfType returns only active objects, so inactive buttons keep their previous
        // state.
        LevelButton[] levelButtons = FindObjectsOfType<LevelButton>();
        foreach (LevelButton b in levelButtons)
            b.Init();
    }
}
