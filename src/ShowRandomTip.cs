using UnityEngine;
using System.Collections;
using UIPopups;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows a localized tip with its icon on a loading screen, picked at random from the tips the
/// player qualifies for.
/// </summary>
public class ShowRandomTip : MonoBehaviour {

	public Text tipText;
	public RandomTip[] tips;
	public Image growingBallParent;
	public Image fireBallParent;
	public Image doubleBallParent;
	public Image scoreMultiplierParent;
    public Image superAimParent;
    public Image sunBlastParent;
    public Image boosterBlastParent;
    public Image defaultParent;
    public Image firstLevelsParent;
    public LoadingDots loading;

    Image imageChosen;

    void OnEnable()
    {
        StartCoroutine(CheckWaitingForAssetBundle());

        // On high quality outside the editor the text starts empty. A tip appears only once the
        // game waits for an asset bundle.
        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH && !Application.isEditor)
        {
            tipText.text = string.Empty;
            loading.RepositionText(true);
        }
        else
        {
            loading.RepositionText(false);
            DrawRandomTip();
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();

        if(imageChosen != null)
            imageChosen.gameObject.SetActive(false);

        // Only this image gets its sprite loaded when a tip is drawn, so only its sprite is
        // cleared.
        if (imageChosen != null && imageChosen == firstLevelsParent)
        {
            imageChosen.sprite = null;
        }
    }

    private void DrawRandomTip()
    {
        List<string> tipList = new List<string>();

        if (imageChosen != null)
            imageChosen.gameObject.SetActive(false);

        for (int i = 0; i < tips.Length; i++)
        {
            // A tip qualifies if it matches the segment (empty means any) and its progress pref is
            // nonzero (empty means none needed). It also qualifies if progress names an unlocked
            // booster or power-up, or is "min_level_N" with MaxLevel at least N, so "min_level_5"
            // qualifies from level 5.
            if (((string.IsNullOrEmpty(tips[i].segment) || Singleton<AppConfig>.Instance.SegmentChosen.ToString() == tips[i].segment)
                && (string.IsNullOrEmpty(tips[i].progress) || Singleton<SaveManager>.Instance.User.GetIntProgressPref(tips[i].progress, 0) != 0))
                || Level.Instance.IsBoosterUnlocked(tips[i].progress.ToEnum(Booster.none), Singleton<SaveManager>.Instance.User.MaxLevel)
                || Level.Instance.IsPowerUpUnlocked(tips[i].progress.ToEnum(PowerUpType.NONE), Singleton<SaveManager>.Instance.User.MaxLevel)
                || (tips[i].progress.Contains("min_level_") && Singleton<SaveManager>.Instance.User.MaxLevel >= int.Parse(tips[i].progress.Replace("min_level_", string.Empty))) )
            {
                tipList.Add(tips[i].tip);
            }
        }


        // With no qualifying tip, the text is left unchanged and no image is shown.
        if (tipList.Count > 0)
        {
            string val = tipList[Random.Range(0, tipList.Count)];

            switch (val)
            {
                case "tooltip_0":
                    // fontSize + 2 is a format argument to the localized text, so a font of 30
                    // passes 32. tooltip_3 and tooltip_4 pass it second, after their value.
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = firstLevelsParent;
                    imageChosen.sprite = Resources.Load<Sprite>("OnDemand/Sprites/Goals/pinkgoal");
                    break;
                case "tooltip_1":
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = fireBallParent;
                    break;
                case "tooltip_2":
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = doubleBallParent;
                    break;
                case "tooltip_3":
                    // This value, like 12 below, is used when no GameController or special shots
                    // manager exists.
                    int mult = 20;
                    if (GameController.instance != null && GameController.instance.specialShotsManager != null)
                    {
                        mult = GameController.instance.specialShotsManager.hitsScoreMultiplier;
                    }
                    val = string.Format(Singleton<Localization>.Instance.Get(val), mult, tipText.fontSize + 2);
                    imageChosen = scoreMultiplierParent;
                    break;
                case "tooltip_4":
                    int timeColossal = 12;
                    if (GameController.instance != null && GameController.instance.specialShotsManager != null)
                    {
                        timeColossal = (int)GameController.instance.specialShotsManager.timeColossalBall;
                    }
                    val = string.Format(Singleton<Localization>.Instance.Get(val), timeColossal, tipText.fontSize + 2);
                    imageChosen = growingBallParent;
                    break;
                case "tooltip_5":
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = superAimParent;
                    break;
                case "tooltip_6":
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = sunBlastParent;
                    break;
                case "tooltip_7":
                    val = string.Format(Singleton<Localization>.Instance.Get(val), tipText.fontSize + 2);
                    imageChosen = boosterBlastParent;
                    break;
                default:
                    val = Singleton<Localization>.Instance.Get(val);
                    imageChosen = defaultParent;
                    break;
            }


            imageChosen.gameObject.SetActive(true);
            tipText.text = Singleton<Localization>.Instance.Get("tip") + ": " + val;
        }
    }

    IEnumerator CheckWaitingForAssetBundle()
    {
        while(true)
        {
            if (GameController.instance != null && GameController.instance.IsWaitingForAssetBundle)
            {
                loading.RepositionText(false);
                DrawRandomTip();
                // While waiting for a bundle, a new tip is drawn every 5 s; otherwise the check
                // repeats every 0.1 s. Only OnDisable's StopAllCoroutines ends the loop.
                yield return new WaitForSeconds(5.0f);
            }
            else
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
