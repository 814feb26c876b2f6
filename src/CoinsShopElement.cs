using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class CoinsShopElement : MonoBehaviour {
	private InAppConfig _inApp;
	public CoinsShopElementBackground backgroundOptions;

	public GameObject icon1;
	public GameObject icon2;
	public GameObject icon3;
	public GameObject icon4;
	public GameObject icon5;
	public GameObject icon6;

	public CoinsShopOfferElement offer1;
	public CoinsShopOfferElement offer2_5;
	public CoinsShopOfferElement offer3;
	public CoinsShopOfferElement offer4;
	public CoinsShopOfferElement offer6;

	public Image rim;
	public GameObject bestValueFlag;
	public GameObject bestValueParticles;
	public GameObject mostPopularFlag;
	public GameObject offerFlag;

	public Text coinsText;
	public GameObject highlight;
	public Image freeCoins;
	public Text freeCoinsText;
	public Image unlimitedLives;
	public Text unlimitedLivesText;
	public Image coinsAndLives;
	public Text coinsAndLivesCoinsText;
	public Text coinsAndLivesText;
	public Text priceText;

	private Coroutine _updateTime_c;

	#region Properties
	/// <summary>
	/// Setting this reconfigures the element at once, so every referenced child must already be
	/// assigned.
	/// </summary>
	public InAppConfig inApp {
		get {
			return _inApp;
		}
		set {
			_inApp = value;
			ConfigElements();
		}
	}
	#endregion

	private void OnEnable() {
		// Hiding stops the timer, so each show configures the element again and restarts it.
		if (_inApp != null) {
			ConfigElements();
		}
	}

	private void ConfigElements() {
		if (_updateTime_c != null) {
			StopCoroutine(_updateTime_c);
		}

		// Rim priority: best value first, then an active offer, then most popular.
		if (inApp.bestValue) {
			rim.enabled = true;
			rim.sprite = backgroundOptions.bestValueBGSprite;
			bestValueParticles.SetActive(true);
		} else if(inApp.offer != null && inApp.offer.IsOfferActive) {
			rim.enabled = true;
			rim.sprite = backgroundOptions.offerBGSprite;
		} else if(inApp.mostPopular) {
			rim.sprite = backgroundOptions.mostPopular;
			rim.enabled = true;
		} else {
			rim.enabled = false;
		}
			
		coinsText.text = inApp.coins.ToString();

		// The flags are hidden whenever an offer exists, even one that has expired.
		mostPopularFlag.SetActive(inApp.mostPopular && inApp.offer == null);
		bestValueFlag.SetActive(inApp.bestValue && inApp.offer == null);
		highlight.SetActive(inApp.bestValue);

		freeCoins.enabled = !(inApp.bestValue);
		// Exactly one badge shows: coins only, lives only, or both together. freeCoins must not be
		// null, because the Replace call below would throw.
		freeCoins.gameObject.SetActive(!string.IsNullOrEmpty(inApp.freeCoins) && inApp.unlimitedLivesTime == 0);
		freeCoinsText.text = inApp.freeCoins.Replace("free", Singleton<Localization>.Instance.Get("free").ToLower());

		unlimitedLives.enabled = !(inApp.bestValue);
		unlimitedLives.gameObject.SetActive(string.IsNullOrEmpty(inApp.freeCoins) && inApp.unlimitedLivesTime > 0);
		unlimitedLivesText.text = "+" + inApp.unlimitedLivesTime.ToString() + Singleton<Localization>.Instance.Get("hour_abbr");

		coinsAndLives.enabled = !(inApp.bestValue);
		coinsAndLives.gameObject.SetActive(!string.IsNullOrEmpty(inApp.freeCoins) && inApp.unlimitedLivesTime > 0);
		coinsAndLivesCoinsText.text = freeCoinsText.text;
		coinsAndLivesText.text = unlimitedLivesText.text;
			
		switch(inApp.icon) {
		case "icon1":
			icon1.SetActive(true);
			break;
		case "icon2":
			icon2.SetActive(true);
			break;
		case "icon3":
			icon3.SetActive(true);
			break;
		case "icon4":
			icon4.SetActive(true);
			break;
		case "icon5":
			icon5.SetActive(true);
			break;
		case "icon6":
			icon6.SetActive(true);
			break;
		default:
			icon1.SetActive(true);
			break;
		}

		bool isOffer = inApp.offer != null && inApp.offer.IsOfferActive;
		// An active offer shows the current price, an expired offer shows its old price, and a
		// pack with no offer shows its normal price.
		priceText.text = (inApp.offer != null? (isOffer ? inApp.formattedPrice : inApp.offer.oldFormattedPrice) : inApp.formattedPrice);

		if(isOffer) {
			offerFlag.SetActive(true);
			CoinsShopOfferElement shopOfferElement = offer1;
			// icon2 and icon5 share offer2_5, and any other icon falls back to offer1. icon6 hides
			// its regular icon.
			switch(inApp.icon) {
			case "icon1":
				shopOfferElement = offer1;	
				break;
			case "icon2":
				shopOfferElement = offer2_5;
				break;
			case "icon3":
				shopOfferElement = offer3;
				break;
			case "icon4":
				shopOfferElement = offer4;
				break;
			case "icon5":
				shopOfferElement = offer2_5;
				break;
			case "icon6":
				icon6.SetActive(false);
				shopOfferElement = offer6;
				break;
			}
			shopOfferElement.parent.SetActive(true);
			shopOfferElement.upText.text = inApp.offer.upText;
			shopOfferElement.downText.text = Singleton<Localization>.Instance.Get(inApp.offer.downText);
			shopOfferElement.oldPrice.text = inApp.offer.oldFormattedPrice;
			// An element configured while hidden starts its timer when it is shown (OnEnable).
			if (gameObject.activeInHierarchy)
				_updateTime_c = StartCoroutine(UpdateTimer_c(shopOfferElement.timerText));
		}
	}

	#region PanelValues

	/// <summary>
	/// Refreshes every second; at expiry it reconfigures the element, which stops this timer.
	/// </summary>
	private IEnumerator UpdateTimer_c(Text timerText) {
		while(true) {
			TimeSpan diff = inApp.offer.endTime.Subtract(System.DateTime.Now);
			if(diff.TotalSeconds > 0) {
				if(diff.Days > 0) {
					timerText.text = "+" + diff.Days + " " + Singleton<Localization>.Instance.Get("days");
				} else {
					timerText.text = diff.Hours.ToString("00") + ":" + diff.Minutes.ToString("00") + ":" + diff.Seconds.ToString("00");
				}
			} else {
				ConfigElements();
			}
			yield return new WaitForSeconds(1f);
		}
	}
		
	public void Buy() {
		Action bonusCallback = null;
		// Unlimited lives are granted only through this callback, which runs only when a purchase
		// completes.
		if(inApp.unlimitedLivesTime > 0) {
			bonusCallback = delegate {
				Singleton<SaveManager>.Instance.User.IncreaseProperty(FrozenUserProperty.InfiniteLives, inApp.unlimitedLivesTime, true);
			};
		}
		if (inApp.offer == null || inApp.offer.IsOfferActive) {
			UIController.Instance.coinsPopover.Buy(inApp.id, false, bonusCallback, 
				inApp.offer == null ? string.Empty : inApp.offer.offerId);
		} else {
			// An expired offer buys its old id with oldOffer true, so nothing is added to
			// BoughtOffers.
			UIController.Instance.coinsPopover.Buy(inApp.offer.oldId, true, bonusCallback);
		}
	}
	#endregion
}
