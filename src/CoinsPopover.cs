using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CoinsPopover : Popover {
	public Text paymentsWarnings;
	public UnityEngine.Transform scrollContent;

	public GameObject coinsShopElementPrefab;
	public HangingItemEffect hangingEffect;
	private Image _backgroundImage;

	private Action<bool, int> _inAppsManagerCallback;
	public GameObject specialOfferButton;

	private Image backgroundImage;
	private Action<bool> inAppsManagerCallback;

	private bool textsUpdated;
	private bool _configured;
	private bool _showDarkBackground;
	[NonSerialized] public bool buying;
	private Action _additionalGift;

	#region More offers show
	public HorizontalLayoutGroup horizontalLayout;
	public GameObject emptyElementPrefab;
	public CanvasGroup moreOffersCanvasGroup;
	private List<GameObject> moreOffers;
	private bool notAnOffer = true;
	public float animTime;
	public AnimationCurve animCurve;
	private float ratio;
	#endregion

	#region Offer
	private string _offerId;
	private HangingItemEffect hangingItemEffect;
	private int _inappPrice;
	#endregion

	private int minShownIndex = 0;
	private bool showAllPacksClicked = false;

	#region Popover methods
	protected virtual void Awake() {
		_backgroundImage = GetComponent<Image>();
		if(null != specialOfferButton) {
			specialOfferButton.SetActive(AppConfig.Instance.SpecialOffersActive
				&& PlayerPrefs.HasKey("CurrentSpecialOffer")
				&& System.String.Compare(AppConfig.MAP_SCENE, SceneManager.GetActiveScene().name, System.StringComparison.InvariantCultureIgnoreCase) == 0
				&& MapUIController.Instance.menuController.specialOfferBundleLoaded);
		}
		// 0 at 4:3 and 1 at 16:9, because 0.4444 = 16/9 - 4/3. It is not clamped, and Mathf.Lerp
		// clamps it later.
		ratio = ((UnityEngine.Camera.main.aspect - 1.3333334f) / 0.44444442f);
	}

	protected override void Start () {
		base.Start();
		RectOffset padding = horizontalLayout.padding;
		// Left padding and spacing drop to zero on 4:3 screens and keep their full values on 16:9.
		padding.left = Mathf.RoundToInt(Mathf.Lerp(0f, padding.left, ratio));
		horizontalLayout.padding = padding;
		horizontalLayout.spacing = Mathf.Lerp(0f, horizontalLayout.spacing, ratio);
	}

	protected override void Update() {
		if (Input.GetKeyDown (KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) {
			CloseCoinsPopUp(true);
		}
	}

	public void ShowCoinsPopUp(bool showDarkBackground = false, Action<bool, int> inAppsManagerCallback = null, int inappPrice = -1) {
		_showDarkBackground = showDarkBackground;
		if(null != _backgroundImage) {
			//Toggle dark background
			Color inColor = _backgroundImage.color;
			if(_showDarkBackground) {
				inColor.a = 0.6666667f;
			} else {
				inColor.a = 0f;
			}
			_backgroundImage.color = inColor;
		}
		_inAppsManagerCallback = inAppsManagerCallback;
		_inappPrice = inappPrice;
		if(Singleton<InAppsManager>.Instance.PendingPayments > 0) {
			if(null != paymentsWarnings) {
				paymentsWarnings.text = string.Format(Singleton<Localization>.Instance.Get("pending_payments"), Singleton<InAppsManager>.Instance.PendingPayments);
				paymentsWarnings.gameObject.SetActive(true);
			}
		} else {
			if(null != paymentsWarnings) {
				paymentsWarnings.gameObject.SetActive(false);
			}
		}
		if(!_configured) {
			ConfigureElements();
		}

		showAllPacksClicked = false;

		Show ();
	}

	public void CloseCoinsPopUp(bool playSound) {
		UIController.PopoverAction(_showDarkBackground == true? (bool?)null : false,
			new Action(Hide),
			(playSound) ? UISound.BACK : UISound.NONE);
		// Reports "not bought" once and then clears the callback. A purchase clears it first, so
		// closing afterwards does not also report failure.
		if(null != _inAppsManagerCallback) {
			_inAppsManagerCallback(false, this._inappPrice);
			_inAppsManagerCallback = null;
		}
	}
	#endregion

	/// <summary>
	/// Runs once per popover. The first pass counts every eligible pack, including special offers.
	/// The second builds at most three regular packs. The "more offers" control appears whenever
	/// the count exceeds what was built.
	/// </summary>
	private void ConfigureElements() {
		//Create elements
		_configured = true;

		int nShownOffers = 0;
		for(int i = 0, count = AppConfig.Instance.InApps.Count; i < count; i++) {
			InAppConfig inApp = AppConfig.Instance.InApps[i];
			if(inApp.notForChildren && !AgeGate.Instance.AgeGatePassed()) {
				continue;
			}
			if(!BusinessRules.Instance.CheckCondition(inApp.conditions)) {
				continue;
			}
			nShownOffers++;
		}
		int populated = 0;
		for(int i = 0; i < AppConfig.Instance.InApps.Count; i++) {
			InAppConfig inApp = AppConfig.Instance.InApps[i];
			if(inApp.notForChildren && !AgeGate.Instance.AgeGatePassed()) {
				continue;
			}
			if(!BusinessRules.Instance.CheckCondition(inApp.conditions)) {
				continue;
			}
			if(inApp.isSpecialOffer) {
				continue;
			}
			GameObject coinsElementObj = Instantiate(coinsShopElementPrefab) as GameObject;
			LayoutElement coinsElementLE = coinsElementObj.GetComponent<LayoutElement>();
			coinsElementLE.minWidth = Mathf.Lerp(coinsElementLE.minWidth - 20, coinsElementLE.minWidth, ratio);
			UnityEngine.Transform t = coinsElementObj.transform;
			t.SetParent(scrollContent);
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			CoinsShopElement coinsElement = coinsElementObj.GetComponent<CoinsShopElement>();
			coinsElement.inApp = inApp;
			hangingEffect.AddShopElement (t);
			populated++;
			// ShowMoreOffers resumes from the index after the last built pack.
			minShownIndex = i+1;
			if(populated == 3) {
				break;
			}
		}
		if(nShownOffers > populated) {
			moreOffersCanvasGroup.alpha = 1.0f;
			moreOffersCanvasGroup.gameObject.SetActive(true);
		}
	}

	public override void FlipScrollState() {
	}

	/// <summary>
	/// Only once per opening, because ShowCoinsPopUp resets the flag. A spacer goes first and then
	/// the remaining regular packs. The hanging effect stays off until the slide-in finishes.
	/// </summary>
	public void ShowMoreOffers() {
		if (showAllPacksClicked) return;
		showAllPacksClicked = true;
		bool first = false;
		hangingItemEffect = GetComponentInChildren<HangingItemEffect>();
		hangingItemEffect.enabled = false;
		for(int i = minShownIndex, c = AppConfig.Instance.InApps.Count; i < c; ++i) {
			InAppConfig inApp = AppConfig.Instance.InApps[i];
			if(inApp.notForChildren && !AgeGate.Instance.AgeGatePassed()) {
				continue;
			}
			if(!BusinessRules.Instance.CheckCondition(inApp.conditions)) {
				continue;
			}
			if(!first) {
				GameObject emptyElementObj = Instantiate(emptyElementPrefab) as GameObject;
				emptyElementObj.transform.SetParent(scrollContent);
				emptyElementObj.transform.localPosition = Vector3.zero;
				emptyElementObj.transform.localScale = Vector3.one;
				moreOffers = new List<GameObject>();
				moreOffers.Add(emptyElementObj);
				first = true;
			}
			if(!AppConfig.Instance.InApps[i].isSpecialOffer) {
				GameObject coinsElementObj = Instantiate(coinsShopElementPrefab) as GameObject;
				LayoutElement coinsElementLE = coinsElementObj.GetComponent<LayoutElement>();
				coinsElementLE.minWidth = Mathf.Lerp(coinsElementLE.minWidth - 20, coinsElementLE.minWidth, ratio);
				UnityEngine.Transform t = coinsElementObj.transform;
				t.SetParent (scrollContent);
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;

				moreOffers.Add(coinsElementObj);

				CoinsShopElement coinsElement = coinsElementObj.GetComponent<CoinsShopElement>();
				coinsElement.inApp = AppConfig.Instance.InApps[i];
				hangingEffect.AddShopElement(t);
			}
		}
		StartCoroutine(FadeOutShowAllOffers());
		if(first) {
			StartCoroutine(AnimateNewOffers());
		} else {
			hangingItemEffect.enabled = true;
		}
		SoundManager.Instance.PlayClickSound();
	}

	private IEnumerator FadeOutShowAllOffers() {
		float accum = 0f;
		// With percent = 1 / 0.16, the alpha reaches 0 after 0.16 s.
		float percent = 1.0f / 0.16f;
		while (accum < 0.16f) {
			accum += Time.deltaTime;
			moreOffersCanvasGroup.alpha = Mathf.Lerp(1f, 0f, accum * percent);
			yield return null;
		}
		moreOffersCanvasGroup.gameObject.SetActive(false);
	}

	private IEnumerator AnimateNewOffers() {
		if (scrollRect != null) {
			scrollRect.enabled = !scrollRect.enabled;
		}
		// moreOffers[0] is the spacer. Its width shrinks to zero while the scroll moves to the far
		// right, so the new packs slide in.
		LayoutElement layoutElementDummy = moreOffers[0].GetComponent<LayoutElement>();
		float accum = 0f;
		float originalMinWidth = layoutElementDummy.minWidth;

		Vector2 scrollTarget = scrollRect.normalizedPosition;
		float percent = 1.0f / animTime;
		while (accum < animTime) {
			accum += Time.deltaTime;
			layoutElementDummy.minWidth = Mathf.Lerp(originalMinWidth, 0f, animCurve.Evaluate(accum * percent));
			scrollTarget.x = Mathf.Lerp(0f, 1f, accum * percent);
			scrollRect.normalizedPosition = scrollTarget;
			yield return null;
		}
		layoutElementDummy.minWidth = 0f;
		hangingItemEffect.enabled = true;
	}

	public void Buy(string inAppBundle, bool oldOffer = false, Action additionalGift = null, string offerId = "") {
		// Blocks a second purchase until PurchaseDone, PurchasePending or PurchaseFailed clears
		// the flag.
		if (buying) return;
		buying = true;
		// Offer purchases are recorded only when oldOffer is false and an offer id was given.
		notAnOffer = oldOffer;
		_offerId = offerId;
		SoundManager.Instance.PlayClickSound();
		_additionalGift = additionalGift;
		Singleton<InAppsManager>.Instance.BuyWithRealMoney(inAppBundle, PurchaseDone, PurchasePending, PurchaseFailed, oldOffer);
	}

	private void PurchaseDone() {
		if(null != _inAppsManagerCallback) {
			_inAppsManagerCallback(true, this._inappPrice);
			_inAppsManagerCallback = null;
		}
		if (_additionalGift != null) {
			_additionalGift();
			_additionalGift = null;
		}
		if (!notAnOffer && !string.IsNullOrEmpty(_offerId)) {
			// Stored as "id:count;;id:count;;". For example, "a:2;;b:1;;" becomes a→2 and b→1.
			// Entries without exactly two parts are skipped, and an unparsable count reads as 0.
			string[] boughtOffersArray = Singleton<SaveManager>.Instance.User.GetStringUserPref("BoughtOffers").Split(new string[] {";;"}, System.StringSplitOptions.RemoveEmptyEntries);
			Dictionary<string, int> boughtOffers = new Dictionary<string, int>();
			string[] data = null;
			int nBought = 0;
			for (int i = 0; i < boughtOffersArray.Length; ++i) {
				data = boughtOffersArray[i].Split(new string[] {":"}, System.StringSplitOptions.RemoveEmptyEntries);
				if (data.Length == 2) {
					int.TryParse(data[1], out nBought);
					boughtOffers[data[0]] = nBought;
				}
			}
			if (boughtOffers.ContainsKey(_offerId)) {
				// Increments this offer's count, or starts it at 1, then rewrites the whole string
				// and saves the user.
				boughtOffers[_offerId]++;
			} else {
				boughtOffers[_offerId] = 1;
			}
			string total = string.Empty;
			foreach (KeyValuePair<string, int> offer in boughtOffers) {
				total = total + offer.Key + ":" + offer.Value + ";;";
			}
			Singleton<SaveManager>.Instance.User.SetStringUserPref("BoughtOffers", total);
			Singleton<SaveManager>.Instance.SaveUser(null);
			_offerId = string.Empty;
		}
		// The callback was already cleared above, so closing here does not report failure.
		CloseCoinsPopUp(false);
		buying = false;
	}

	private void PurchasePending() {
		if(null != paymentsWarnings) {
			paymentsWarnings.text = Singleton<Localization>.Instance.Get("pending_payments");
			paymentsWarnings.text = string.Format(paymentsWarnings.text, Singleton<InAppsManager>.Instance.PendingPayments);
		}

		if (_additionalGift != null) {
			// A pending payment drops the bonus without granting it, and the popover stays open.
			_additionalGift = null;
		}

		buying = false;
	}

	private void PurchaseFailed() {
		if(null != paymentsWarnings) {
			paymentsWarnings.text = "<color=#ff0000ff>" + Singleton<Localization>.Instance.Get("purchase_not_completed") + "</color>";
		}

		if (_additionalGift != null) {
			_additionalGift = null;
		}

		buying = false;
	}

	public void GoToSpecialOffer() {
		CloseCoinsPopUp(true);
		if(null != MapUIController.Instance) {
			MapUIController.Instance.ShowSpecialOfferPopup();
		}
	}
}
