using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Map-screen menu. It scales the lives, coins, wheel and event buttons into view and loads the
/// event and special-offer icons from asset bundles.
/// </summary>
public class MenuController : MonoBehaviour {

    public GameObject LivesBtn;
    public GameObject CoinsBtn;
    public GameObject OfferIcon;
    public GameObject MessagesBtn;
    public GameObject WheelBtn;
    public GameObject WeekendEventBtn;
    public GameObject specialOfferBtn;
    public GameObject Others;
    public RectTransform Box;
	public AnimationCurve sizeCurveX;
	public AnimationCurve sizeCurveY;
	public float timeAnimation;

    public GameObject villagersParent;

    public MapBoxController mapBoxController;

    [NonSerialized]
    public bool specialOfferBundleLoaded = false;
    SpecialOfferButton specialOfferButton = null;

    public static bool menuShowed = false;


    void Awake()
    {
        OfferIcon.SetActive(false);
    }

    IEnumerator Start()
    {

        // Waits one frame, so every other Start of the first frame has run before the store offer
        // icon is chosen.
        yield return null;

        ShowStoreOfferIcon();
    }

    public void ShowMenuButtons(bool animate)
	{
        transform.GetChild(0).localScale = Vector3.one * CameraSizeController.GetParamValue(Camera.main.aspect, 1f, 0.85f);

        // The same wheel test appears in the non-animated branch and in animateButtons. Change all
        // three together.
        if(Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7)
        {
            WheelBtn.SetActive(true);
        }

        // The event button is shown if either the weekend or the ranked event exists and has
        // started. animateButtons repeats this test.
        if((Singleton<EventsManager>.Instance.WeekendEvent != null && Singleton<EventsManager>.Instance.WeekendEvent.Status != EventFFF2Status.NotStarted) ||
            (Singleton<EventsManager>.Instance.RankedEvent != null && Singleton<EventsManager>.Instance.RankedEvent.Status != EventFFF2Status.NotStarted))
        {
            WeekendEventBtn.SetActive(true);
        }

        if (animate) {

            StartCoroutine(animateButtons());

        } else {

            Others.transform.localScale = Vector3.one;
            LivesBtn.transform.localScale = Vector3.one;
            MessagesBtn.transform.localScale = Vector3.one;
            if(Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7)
            {
                WheelBtn.transform.localScale = Vector3.one;
            } 
            // 0.42 is the pivot animateButtons ends on when the X curve reaches 1.
            Box.pivot = new Vector2(0.42f, 0.5f);
            CoinsBtn.transform.localScale = Vector3.one;
            // Static, so it is shared by every instance. It becomes true only once the buttons are
            // at full scale.
            menuShowed = true;

            // Weekend takes priority over ranked, and only one icon is loaded.
            if (Singleton<EventsManager>.Instance.CanShowWeekendEventButton)
            {
                StartCoroutine(showEventIcon());
            } else if(Singleton<EventsManager>.Instance.CanShowRankedEventButton)
            {
                StartCoroutine(showEventIcon(true));
            }
        }

	}

    IEnumerator showEventIcon(bool ranked = false)
    {
        EventFFF2 eventFF2 = ranked? (EventFFF2)Singleton<EventsManager>.Instance.RankedEvent : Singleton<EventsManager>.Instance.WeekendEvent;

        // Polls every 0.1 s and keeps waiting for as long as the bundle is not downloaded.
        while (!eventFF2.prefabsAssetBundle.downloaded)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Removes the previous icon so that repeated refreshes don't stack icons. Only child 0 is
        // removed.
        if(WeekendEventBtn.transform.childCount > 0)
        {
            Destroy(WeekendEventBtn.transform.GetChild(0).gameObject);
        }

        yield return Singleton<ABManager>.Instance.LoadAssetAsync<GameObject>(eventFF2.prefabsAssetBundle, "MapIcon",
        (clipObject) =>
        {
            if (clipObject != null)
            {
                // The non-animated path never scales this button, so it is set to full size here.
                WeekendEventBtn.transform.localScale = Vector3.one;
                GameObject buttonEventeFF2 = Instantiate(clipObject);
                // With false, the icon keeps its local values, which are then reset so it sits
                // centred in the button.
                buttonEventeFF2.transform.SetParent(WeekendEventBtn.transform, false);
                buttonEventeFF2.transform.localScale = Vector3.one;
                buttonEventeFF2.transform.localPosition = Vector3.zero;
                buttonEventeFF2.transform.localRotation = Quaternion.identity;
                (buttonEventeFF2.transform as RectTransform).anchoredPosition = Vector2.zero;
            }

        });
    }

    IEnumerator showSpecialOfferIcon(SpecialOffer specialOffer)
    {
        // Nothing is loaded here, so specialOfferButton stays null and a later
        // ShowSpecialOfferButton(true) tries again.
        if (String.IsNullOrEmpty(specialOffer.id) || specialOffer.bundle == null)
        {
            yield break;
        }

        yield return Singleton<ABManager>.Instance.LoadAssetAsync<GameObject>(specialOffer.bundle, "SpecialOfferButton",
        (clipObject) =>
        {
            // The load is asynchronous, so the button is only built if the map scene is still
            // active when the load finishes.
            if (clipObject != null && String.Compare(AppConfig.MAP_SCENE, SceneManager.GetActiveScene().name, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                specialOfferBtn.transform.localScale = Vector3.one;
                GameObject button = Instantiate(clipObject);
                button.transform.SetParent(specialOfferBtn.transform, false);
                button.transform.localScale = Vector3.one;
                button.transform.localPosition = Vector3.zero;
                button.transform.localRotation = Quaternion.identity;
                (button.transform as RectTransform).anchoredPosition = Vector2.zero;

                this.specialOfferButton = button.GetComponent<SpecialOfferButton>();

                if (this.specialOfferButton != null)
                {
                    this.specialOfferButton.SetTitleAndLimitedTime(specialOffer);
                }

                specialOfferBundleLoaded = true;
            }
        });
    }

	IEnumerator animateButtons() {

        float t = 0;
        // Each frame samples both curves at the elapsed fraction. For example, t = 0.15 with
        // timeAnimation = 0.3 samples at 0.5.
        while (t<timeAnimation) {
			t += Time.deltaTime;

			float scaleValueX = sizeCurveX.Evaluate(t / timeAnimation);
			float scaleValueY = sizeCurveY.Evaluate(t / timeAnimation);

			LivesBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);
			CoinsBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);
            if(Singleton<WheelManager>.Instance.Active && Singleton<SaveManager>.Instance.User.MaxLevel >= 7)
            {
                WheelBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);
            }
            if ((Singleton<EventsManager>.Instance.WeekendEvent != null && Singleton<EventsManager>.Instance.WeekendEvent.Status != EventFFF2Status.NotStarted) ||
                (Singleton<EventsManager>.Instance.RankedEvent != null && Singleton<EventsManager>.Instance.RankedEvent.Status != EventFFF2Status.NotStarted))
            {
                WeekendEventBtn.transform.localScale = new Vector3(scaleValueX, scaleValueY, 1);
            }

            // Clamped so an overshooting curve can't push the pivot past 0.42. A curve value of
            // 0.5 gives 0.21, and 1.3 gives 0.42.
            float pivotValueX = Mathf.Min(sizeCurveX.Evaluate(t / timeAnimation), 1) * 0.42f;
			Box.pivot = new Vector2(pivotValueX, 0.5f);


			yield return null;
		}

        Box.gameObject.GetComponent<MapBoxController>().AnimIfNeeded();

        Others.transform.localScale = Vector3.one;
        menuShowed = true;

        if (Singleton<EventsManager>.Instance.CanShowWeekendEventButton)
        {
            StartCoroutine(showEventIcon());
        }
        else if (Singleton<EventsManager>.Instance.CanShowRankedEventButton)
        {
            StartCoroutine(showEventIcon(true));
        }
    }

    public void SwitchPeople()
    {
        villagersParent.SetActive(!villagersParent.activeSelf);
    }

    public void ShowStoreOfferIcon() {

        // While a special offer is stored, its own button stands in for the store offer icon.
        if (Singleton<AppConfig>.Instance.SpecialOffersActive && PlayerPrefs.HasKey("CurrentSpecialOffer"))
        {
            //Special offer button shows offer icon instead
            return;
        }

        // With no in-app list, OfferIcon is left in its current state.
        if (Singleton<AppConfig>.Instance.InApps != null) {
            bool found = false;
            for (int i = 0; i < Singleton<AppConfig>.Instance.InApps.Count; i++) {
                if(Singleton<AppConfig>.Instance.InApps[i].offer != null && Singleton<AppConfig>.Instance.InApps[i].offer.IsOfferActive) {
                    OfferIcon.SetActive(true);
                    found = true;
                    break;
                }
            }
            if (!found) {
                OfferIcon.SetActive(false);
            }
        }
    }

    public void ShowSpecialOfferButton(bool show, SpecialOffer specialOffer = null)
    {
        if (show) {
            // Loads only while no button exists yet. After that, the existing one is just shown
            // again.
            if (specialOfferButton == null) {
                StartCoroutine(showSpecialOfferIcon(specialOffer));
            }
            specialOfferBtn.SetActive(true);
            // This method never leaves both the special offer button and the store offer icon
            // visible.
            OfferIcon.SetActive(false);
        } else {
            specialOfferBtn.SetActive(false);
            ShowStoreOfferIcon();
        }
    }

    public void RemoveSpecialOfferButton()
    {
        specialOfferBtn.SetActive(false);
        ShowStoreOfferIcon();
        if (specialOfferButton != null) {
            // Once destroyed, Unity's == null on the field is true, so a later show loads the
            // button again.
            Destroy(specialOfferButton.gameObject);
        }
    }

    public void RefreshEventIcon()
    {
        if (Singleton<EventsManager>.Instance.CanShowWeekendEventButton)
        {
            StartCoroutine(showEventIcon());
        }
        else if (Singleton<EventsManager>.Instance.CanShowRankedEventButton)
        {
            StartCoroutine(showEventIcon(true));
        }
    }
}
