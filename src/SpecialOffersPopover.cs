using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows one offer at a time. showing blocks re-entry until Close runs or the in-app lookup fails.
/// </summary>
public class SpecialOffersPopover : Popover {
	public Transform itemsParent;

	public Text price;
	public Text title;
	public Text discount;
	public GameObject limitedTime;

	private SpecialOffer specialOffer;
	private int inAppToBuy = -1;
	private bool buying = false;
	private bool showing = false;
	private bool connectionErrorPopupShowed = false;

	/// <summary>
	/// After Buy sets the flag, the first Escape only clears it and leaves this popover open. The
	/// next Escape closes it.
	/// </summary>
	protected override void Update() {		
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed) {
            if (!connectionErrorPopupShowed)
				Close(true);
			else
				connectionErrorPopupShowed = false;
        }
	}

	public void Show(SpecialOffer offer) {
		if (showing)
			return;

		showing = true;
		specialOffer = offer;

		if (!string.IsNullOrEmpty(specialOffer.name) && Singleton<Localization>.Instance.ExistsKey(specialOffer.name))
			title.text = Singleton<Localization>.Instance.Get(specialOffer.name);
		else
			title.text = Singleton<Localization>.Instance.Get("special_offer");
		
		// Matches ids case-insensitively, searching from the end, so with duplicate ids the last
		// one wins.
		for (int i=Singleton<AppConfig>.Instance.InApps.Count-1;i>=0;i--) {
			if (String.Compare(Singleton<AppConfig>.Instance.InApps[i].id, specialOffer.inapp, StringComparison.OrdinalIgnoreCase)==0) {
				inAppToBuy = i;
				break;
			}
		}

		// No matching in-app means nothing is shown and showing is reset.
		if (inAppToBuy<0) {
			showing = false;
			return;
		}

		price.text = Singleton<AppConfig>.Instance.InApps[inAppToBuy].formattedPrice;
		// For example, discount 30 gives "30 % off" with "off" localized and lowercased.
		discount.text = specialOffer.discount + " % " + Singleton<Localization>.Instance.Get("off").ToLower();

        StartCoroutine(CustomizeElements());

        // Offers without an end time hide the limited-time badge.
        if (!specialOffer.GetEndTime().HasValue)
            limitedTime.SetActive(false);

        Show();
	}

    private IEnumerator CustomizeElements() {
        Dictionary<FrozenUserProperty, GameObject> items = new Dictionary<FrozenUserProperty, GameObject>();

        GameObject asset = null;
        // Waits for the item prefab from the offer's bundle, then makes one instance per offered
        // property.
        yield return StartCoroutine(Singleton<ABManager>.Instance.LoadAssetAsync<GameObject>(specialOffer.bundle, "SpecialOfferItem", (GameObject _asset) => {
            if (_asset != null)
                asset = _asset;
        }));

        if (asset == null)
            yield break;

        foreach (KeyValuePair<FrozenUserProperty, int> element in specialOffer.elements) {
            items[element.Key] = Instantiate(asset) as GameObject;
        }

        foreach (KeyValuePair<FrozenUserProperty, GameObject> item in items) {
            if (item.Value != null) {
                UserPropertyItem offerItem = item.Value.GetComponent<UserPropertyItem>();
                Transform offerItemTransform = offerItem.transform;

                offerItemTransform.SetParent(itemsParent);
                offerItemTransform.localPosition = Vector3.zero;
                offerItemTransform.localRotation = Quaternion.identity;
                offerItemTransform.localScale = Vector3.one;

                // Same key as elements, so each item shows its own amount.
                offerItem.Customize(item.Key, specialOffer.elements[item.Key]);
            }
        }
    }

	public void Buy() {
		if (inAppToBuy==-1)
			return;
		
		// Blocks a second purchase until done, pending or failed resets the flag.
		if (buying)
			return;		
		
		buying = true;
		SoundManager.Instance.PlayClickSound();
		
		connectionErrorPopupShowed = true;
		Singleton<InAppsManager>.Instance.BuyWithRealMoney(inAppToBuy, PurchaseDone, PurchasePending, PurchaseFailed);
    }
	
	private void PurchaseDone() {
		GiveItemsOnPurchaseDone();

		// These run before Close, which reads PlayerPrefs and the offer to decide whether the
		// offer button stays.
		SpecialOffer.SavePurchasedSpecialOffer(specialOffer);
		SpecialOffer.DeleteCurrentSpecialOffer(specialOffer.id);
		
		// With endOffset set, the key stores server now plus the offset, e.g. two days ahead.
		// Without it, the key is removed.
		if (specialOffer.endOffset.HasValue) {
	    	PlayerPrefs.SetString("TimeWithoutSpecialOffers",Singleton<AppConfig>.Instance.NowDateFromServer.Add(specialOffer.endOffset.Value).ToString());
	    } else {
	    	PlayerPrefs.DeleteKey("TimeWithoutSpecialOffers");
    	}

		Close(false);
		buying = false;
	}
	
	private void GiveItemsOnPurchaseDone() {
		int value = 0;
		foreach (KeyValuePair<FrozenUserProperty, int> element in specialOffer.elements) {
			value = element.Value;
			Singleton<SaveManager>.Instance.User.IncreaseProperty(element.Key,value,false);
			value = 0;
		}
	}

	private void PurchasePending() {
		buying = false;
	}
	
	private void PurchaseFailed() {
		buying = false;
	}

    public void GoToCoinsShop() {
        Close(true);
        MapUIController.Instance.CoinsButtonClicked();
    }

	public void Close(bool playSound) {
		showing = false;
		UIController.PopoverAction(false, Hide, playSound?UISound.CANCEL:UISound.NONE);
		if (Singleton<AppConfig>.Instance.SpecialOffersActive && PlayerPrefs.HasKey("CurrentSpecialOffer")) {
            // An offer no longer valid is deleted and its button hidden. Otherwise the button
            // keeps showing it.
            if (!specialOffer.ContinueBeingValid()) {
				SpecialOffer.DeleteCurrentSpecialOffer(specialOffer.id);
				MapUIController.Instance.menuController.ShowSpecialOfferButton(false, null);
            } else
				MapUIController.Instance.menuController.ShowSpecialOfferButton(true, specialOffer);
        } else
    		MapUIController.Instance.menuController.ShowSpecialOfferButton(false, null);
	}
}
