/*
 * Shows the current level's goal as a popover. On enable it picks a goal sprite and image offset
 * from the selected level type, loads the localized goal text and sizes the panel. Init gives each
 * child image its own clipping material and the text its own transparent material, so
 * IntroParticleHeightChanged can reveal them as a particle height moves down across them. The
 * first showing is the initial reminder: HideDelayed schedules Hide, and a tap can hide it sooner.
 * After any Hide the text switches to its "_win" variant. PlayWinAnimation reactivates the object
 * and plays its Win state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GoalReminderPopover : Popover, IPointerDownHandler
{
    /// <summary>
    /// Set by Hide, and by Init when the config does not show the reminder at start.
    /// </summary>
    public bool IsHidden { get; private set; }
    /// <summary>
    /// Becomes true once HideDelayed has run; until then a tap does not dismiss the initial
    /// reminder.
    /// </summary>
    public bool HasBeenShowed { get; private set; }

    [SerializeField]
    public RectTransform panel;
    [SerializeField]
    public Image goalImage;
    [SerializeField]
    public Text goalMessage;
    [SerializeField]
    public Material clipMaterial;
    [SerializeField]
    public Material textAlphaMaterial;
    [SerializeField]
    public string[] goalSprites;
    [SerializeField]
    public string[] summerGoalSprites;

    /// <summary>
    /// Every Image under this object except the one on the root, each holding its own material
    /// instance so its vertical offset can differ.
    /// </summary>
    private List<Image> childImages;
    /// <summary>
    /// True from Init until the first Hide; it selects the plain goal text instead of the "_win"
    /// variant and lets a tap dismiss the popover.
    /// </summary>
    private bool isInitialReminder;
    private Vector2 goalImageBasePosition;
    private bool goalImageBaseStored;

    /// <summary>
    /// A tap only acts on the initial reminder after HideDelayed; cancelling the pending Invoke
    /// keeps the scheduled Hide from running a second time after this immediate one.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (isInitialReminder && HasBeenShowed)
        {
            CancelInvoke("Hide");
            Hide();
            isInitialReminder = false;
        }
    }

    public override void Init()
    {
        base.Init();
        isInitialReminder = true;
        childImages = new List<Image>(GetComponentsInChildren<Image>());
        // Walks the list backwards so RemoveAt does not shift entries still to be visited;
        // GetComponentsInChildren also returns the root's own Image, which is dropped.
        for (int i = childImages.Count - 1; i >= 0; --i)
        {
            if (childImages[i].gameObject == gameObject)
            {
                childImages.RemoveAt(i);
            }
            else
            {
                // Each image gets its own copy of clipMaterial, since setting the offset on a
                // shared material would change all images together; an offset of 1 starts the
                // image fully clipped.
                childImages[i].material = Instantiate(clipMaterial);
                childImages[i].material.SetFloat("_VerticalOffset", 1f);
            }
        }
        // The text gets its own material copy with alpha 0, so it starts invisible until
        // IntroParticleHeightChanged raises the alpha.
        goalMessage.material = Instantiate(textAlphaMaterial);
        Color col = goalMessage.material.color;
        col.a = 0;
        goalMessage.material.color = col;

        if (Singleton<AppConfig>.Instance.goalReminderConfig.showAtStart)
        {
            gameObject.SetActive(true);
            if (IntroTutorial.IsCharacterIntro())
            {
                var canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    // so that the clicks go through the canvas
                    canvasGroup.blocksRaycasts = false;
                }
            }
        }
        else
        {
            // When not shown at start, the popover stays inactive and counts as hidden.
            IsHidden = true;
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        // The animator stays off after deactivation; PlayWinAnimation turns it back on.
        _animator.enabled = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each level type maps to an index into goalSprites and summerGoalSprites plus a vertical
        // image offset; types not listed use index 5 with no offset.
        switch (Level.Instance.SelectedLevel.type)
        {
            case LevelType.DROP_HEART:
                SetGoalBackground(0, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.FIGHT_THE_FREEZING:
                SetGoalBackground(1, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.HOLES:
                SetGoalBackground(2, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.TORCH:
                SetGoalBackground(3, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.COLORED_AND_TORCH:
                SetGoalBackground(6, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.PAINT:
                SetGoalBackground(7, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.SNOWGIE:
                SetGoalBackground(8, -15, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.SUNFLOWER:
                SetGoalBackground(9, -15, Level.Instance.SelectedLevel.branch > 0);
                break;
            default:
                SetGoalBackground(5, 0, Level.Instance.SelectedLevel.branch > 0);
                break;
            case LevelType.DUCKLINGS:
                SetGoalBackground(8, -15, Level.Instance.SelectedLevel.branch > 0);
                break;
        }
        // The localization key is the level type's goal description, with "_win" appended once the
        // initial reminder has ended.
        goalMessage.text = Singleton<Localization>.Instance.Get(Level.Instance.GetGoalDescription(Level.Instance.SelectedLevel.type) + (isInitialReminder ? string.Empty : "_win"));
        // Resize the goal reminder's background to fit the screen
        panel.offsetMax = Vector2.zero;
        panel.offsetMin = Vector2.zero;
        // The bottom offset is then set from a value derived from the camera's aspect ratio, while
        // the other edges stay flush with the parent.
        panel.offsetMin = new Vector2(panel.offsetMin.x, CameraSizeController.GetParamValue(Camera.main.aspect, 0f, 20f));
    }

    public void IntroParticleHeightChanged(float particleHeight)
    {
        // Returns until the base popover is initialized, since childImages only exists after Init.
        if (!initialized) return;
        Vector3[] res = new Vector3[4];
        for (int i = 0; i < childImages.Count; ++i)
        {
            childImages[i].rectTransform.GetWorldCorners(res);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so res[1].y is
            // the top edge and res[0].y the bottom; a particle at the top gives offset 1 (hidden),
            // at the bottom 0 (shown), halfway 0.5.
            childImages[i].material.SetFloat("_VerticalOffset", ElmeNex.MathUtils.RemapClamped(particleHeight, res[1].y, res[0].y, 1f, 0f));
        }

        goalMessage.rectTransform.GetWorldCorners(res);
        Color col = goalMessage.material.color;
        // The text uses the inverse mapping: alpha 0 with the particle at its top edge, 1 at its
        // bottom edge.
        col.a = ElmeNex.MathUtils.RemapClamped(particleHeight, res[1].y, res[0].y, 0f, 1f);
        goalMessage.material.color = col;
    }

    public override void Hide()
    {
        base.Hide();
        // Ending the initial reminder here means the next OnEnable loads the "_win" text and taps
        // no longer dismiss the popover.
        isInitialReminder = false;
        GameController.instance.StartPinPivotGlowIncremental(0.1f, 0f);
        IsHidden = true;
    }

    public void HideDelayed()
    {
        // Marks the reminder as shown so OnPointerDown may hide it early; the Hide itself waits
        // for the configured delay in seconds.
        HasBeenShowed = true;
        Invoke("Hide", Singleton<AppConfig>.Instance.goalReminderConfig.delay);
    }

    public void PlayWinAnimation()
    {
        // The animator reference may not be set yet, so it is fetched on demand; Deactivate
        // disables it, hence the re-enable below.
        if (_animator == null)
            _animator = GetComponent<Animator>();
        gameObject.SetActive(true);
        _animator.enabled = true;
        _animator.Play("Win");
        GameController.instance.gameWinSequence.LaunchSnowflakes();
    }

    public void WinAnimationEnded()
    {
        Messenger.Broadcast("GameWinSequenceFinished");
    }

    private void SetGoalBackground(int index, float yOffset, bool isBranch)
    {
        RectTransform t = goalImage.transform as RectTransform;
        // For branch levels the summer sprite is used unless its entry is empty, in which case the
        // regular sprite for the same index is loaded from Resources.
        goalImage.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Goals/" + (isBranch ? (summerGoalSprites[index] == string.Empty ? goalSprites[index] : summerGoalSprites[index]) : goalSprites[index]));
        // The offset is applied to the image's original position, so repeated OnEnable calls do not accumulate it.
        if (!goalImageBaseStored)
        {
            goalImageBasePosition = t.anchoredPosition;
            goalImageBaseStored = true;
        }
        t.anchoredPosition = goalImageBasePosition + new Vector2(0, yOffset);
    }
}
