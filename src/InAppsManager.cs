/*
 * Coordinates coin and key spending and real-money purchases. At start it creates the platform
 * purchase component, fetches store prices for every configured product and then restores
 * purchases. Real-money buys go through that component and end in
 * SuccessInLastPurchaseWithRealMoney, which reads the index and callback saved in fields, so only
 * the latest started purchase is tracked. Virtual-coin buys either spend coins at once or open the
 * coin store and finish in CheckLastPurchaseWithVirtualCoin, using other saved fields. Most
 * successful paths change the user's balance through SaveManager, save, and report to analytics.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InAppsManager : Singleton<InAppsManager>
{
	public const string CONTINUE_NUM_BALLS = "3";

	[NonSerialized]
	public string currencyCode;

	[NonSerialized]
	public string countryCode;

	/// <summary>
	/// Index into AppConfig InApps of the latest real-money purchase.
	/// SuccessInLastPurchaseWithRealMoney reads it to decide what to credit.
	/// </summary>
	private int lastRealMoneyInApp = 0;
	private Action lastOnSuccessCallback;
	/// <summary>
	/// State of the virtual-coin purchase that is waiting on the coin store. Each
	/// BuyWithVirtualCoin call overwrites it.
	/// </summary>
	private string lastVirtualCoinInApp;
	private Action<string> lastVirtualCoinInAppPurchaseDone;
	private Action lastVirtualCoinInAppPurchaseFailed;

    /// <summary>
    /// Set only in debug builds when the store returns no products. After that, real-money buys
    /// succeed without a store charge.
    /// </summary>
    private bool simulatePayments = false;
    [NonSerialized]
    public bool purchaseInProgress = false;

    /// <summary>
    /// Analytics source label set by callers. BuyWithVirtualCoin strips its _store suffix, while
    /// CheckLastPurchaseWithVirtualCoin sends it as is.
    /// </summary>
    public static string context = "main_map_store";

	/// <summary>
	/// Reset before each store purchase and set on Purchased, so DelayedFailedCallback can drop a
	/// failure message when success arrives soon after.
	/// </summary>
	bool transactionPurchased;
    /// <summary>
    /// Remembers whether the pending virtual purchase uses deal prices when its price is recomputed
    /// after the coin store.
    /// </summary>
    private bool checkDealAfterBuy = true;

	public PurchaseManager PurchaseManager { 
		get; 
		private set; 
	}

	/// <summary>
	/// Pending transactions kept in the user save. The count appears in the pending-payments
	/// message.
	/// </summary>
	public int PendingPayments {
		get {
			return Singleton<SaveManager>.Instance.User.GetPendingTransactionsCount ();
		}
	}

    /// <summary>
    /// Keeps the manager across scene loads and sets the singleton instance before this object's
    /// Start.
    /// </summary>
    void Awake () {
        DontDestroyOnLoad (gameObject);

        _instance = this;
    }

    void Start ()
    {
        // The Android purchase component is created here unconditionally, whatever the platform.
        PurchaseManager = gameObject.AddComponent <AndroidInApps> ();

        PurchaseManager.Init ();
        // Receives purchases reported outside a Purchase call, such as purchased promo products.
        PurchaseManager.asyncPurchaseCompletionAction += AsyncPurchase;

        RequestProductData ();
	}

    /// <summary>
    /// Requests every configured product id plus each offer's old id, so UpdateStoreItems can also
    /// fill the offer's old price.
    /// </summary>
    void RequestProductData ()
    {
        if (Singleton<AppConfig>.Instance.InApps == null) {
            return;
        }

        var inAppsIds = new List<string> ();

        foreach (var id in Singleton<AppConfig>.Instance.InApps) { 
            inAppsIds.Add (id.id);

            if (id.offer != null) { 
                inAppsIds.Add (id.offer.oldId);
            }
        }

        PurchaseManager.RequestProductData (inAppsIds.ToArray (), (List <StoreProductData> _products, string error) => {

            // An error and a product list can both arrive. The error is only logged, and a
            // non-null list is still applied.
            if(error != null) {
                Debug.LogError("[InAppsManager] Request product data received error: " + error);
            }

            if (_products != null) {
                
                Debug.Log ("[InAppsManager] Request product data received: " + _products.Count);

                UpdateStoreItems (_products);

                // Restoring runs only after prices are applied, and not at all when the list is
                // null.
                PurchaseManager.RestorePurchases();
            }
            else {

                Debug.Log ("[InAppsManager] Request product data received empty products list.");
            }
        });
    }

    /// <summary>
    /// Copies store price and formatted price onto each config entry with a matching id. Entries
    /// without a match keep their configured values.
    /// </summary>
    void UpdateStoreItems (List <StoreProductData> products)
    {
		if ((products == null || products.Count == 0))
        {
			// In release builds an empty list leaves simulatePayments false, so purchases still go
			// to the store.
			if (Debug.isDebugBuild) {
				Debug.LogError ("[InAppsManager] Received empty product list. Payments will be simulated.");
				simulatePayments = true;
			}

            return;
        }
        
        foreach (var item in Singleton<AppConfig>.Instance.InApps)
        {
            StoreProductData product = GetProductFromProducts (item.id, products);
			if (product != null){
				// The store price must be a number string that float.Parse accepts. Otherwise this
				// throws, and later entries stay unpriced.
				item.price = float.Parse (product.price);
				item.formattedPrice = product.formattedPrice;

                if (item.offer != null) {
                    // The offer's old product must be in the list whenever the main product is,
                    // because its price is read directly.
                    StoreProductData oldProduct = GetProductFromProducts (item.offer.oldId, products);
                    item.offer.oldPrice = float.Parse (oldProduct.price);
                    item.offer.oldFormattedPrice = oldProduct.formattedPrice;
                }
            }
            
        }

		// Currency and country come from the first product only. The list is non-empty here, so
		// these are always set.
		if (products.Count > 0) {
			currencyCode = products [0].currencyCode;
			countryCode = products [0].countryCode;
		}
    }

    /// <summary>
    /// Linear search by product identifier that returns the first match, or null.
    /// </summary>
    StoreProductData GetProductFromProducts (string id, List <StoreProductData> products)
    {
        foreach (var item in products)
        {
            if (item.productIdentifier == id)
            {
                return item;
            }
        }

        return null;
    }
    
	/// <summary>
	/// Maps a product id to its index in InApps and delegates to the index overload; with oldOffer
	/// it matches the offer's old id instead. An unknown id does nothing, and no callback fires.
	/// </summary>
	public void BuyWithRealMoney(string inAppBundle, Action onSuccessCallback, Action onPendingCallback = null, Action onFailCallback = null, bool oldOffer = false) {

        int realMoneyInApp = -1;
        //Search in app
        for (int i = 0; i < Singleton<AppConfig>.Instance.InApps.Count; i++) {

            var inApp = Singleton<AppConfig>.Instance.InApps [i];

            // && binds tighter than ||, so this reads as (not oldOffer and the id matches) or
            // (oldOffer and an offer exists and its old id matches).
            if (!oldOffer && inApp.id == inAppBundle || oldOffer && inApp.offer != null && inApp.offer.oldId == inAppBundle) {
                realMoneyInApp = i;
                break;
            }
        }

        if (realMoneyInApp != -1) {
            BuyWithRealMoney (realMoneyInApp, onSuccessCallback, onPendingCallback, onFailCallback, oldOffer);
        }
    }

	/// <summary>
	/// Shows loading, then takes one of three routes. The editor or simulation credits at once. No
	/// connection or no permission shows an error. Otherwise the store purchase runs, and its
	/// result decides the outcome.
	/// </summary>
	public void BuyWithRealMoney(int realMoneyInApp, Action onSuccessCallback, Action onPendingCallback = null, Action onFailCallback = null, bool oldOffer = false) {

		Messenger.Broadcast("ShowGenericLoading");

		// In the editor this route is taken even when store products loaded, so no store call is
		// made.
		if (simulatePayments || Application.isEditor) { 
			lastRealMoneyInApp = realMoneyInApp;
			lastOnSuccessCallback = onSuccessCallback;
			Messenger.Broadcast<Action>("CloseLoading", SuccessInLastPurchaseWithRealMoney);
			return;
		} else if (Application.internetReachability == NetworkReachability.NotReachable || !CanMakePurchases) {
            Messenger.Broadcast("ShowMessage", 
                                Singleton<Localization>.Instance.Get("connection_error") + ": " + Singleton<Localization>.Instance.Get("connection_error_detail")
                                , onFailCallback);
            Debug.LogError ("[InAppsManager] User don't have permission to buy or spend virtual coins");
            return;

        } else {
			transactionPurchased = false;
            // With oldOffer the store charges the offer's old id, but success still credits the
            // coins of this same entry.
            string productId = oldOffer ? Singleton<AppConfig>.Instance.InApps[realMoneyInApp].offer.oldId : Singleton<AppConfig>.Instance.InApps[realMoneyInApp].id;
			PurchaseManager.Purchase(productId, (StoreTransactionState result, string requestId, string message) => {
				switch (result) {
                    case StoreTransactionState.Purchased:

                        lastRealMoneyInApp = realMoneyInApp;
                        lastOnSuccessCallback = onSuccessCallback;
                        Messenger.Broadcast<Action>("CloseLoading", SuccessInLastPurchaseWithRealMoney);

						transactionPurchased = true;
                        break;

                    case StoreTransactionState.Purchasing:
                    case StoreTransactionState.Deferred:
                        // A pending result shows the pending count and opens a check popup. That
                        // popup can later run the success handler for this entry with the request
                        // id.
                        Messenger.Broadcast("ShowMessage", 
                                            string.Format(Singleton<Localization>.Instance.Get("pending_payments"), InAppsManager.Instance.PendingPayments)
                                            , onPendingCallback);
                        lastRealMoneyInApp = realMoneyInApp;
                        lastOnSuccessCallback = onSuccessCallback;
                        Messenger.Broadcast<Action, string>("ShowCheckTransactionPopUp", SuccessInLastPurchaseWithRealMoney, requestId);
                        break;
                        
                    case StoreTransactionState.Failed:
                        Debug.LogError(message);

                        // Picks the localized message key. The default becomes cant_make_payments
                        // for that exact message, ignoring case. It becomes purchase_unsuccessful
                        // when the text after the last dash is 1005, and that check wins when both
                        // match. For example, "Error-1005" splits into "Error" and "1005" and
                        // gives purchase_unsuccessful.
                        string error = "purchase_not_completed";

                        if (string.Compare(message, "User can't make payments", StringComparison.OrdinalIgnoreCase) == 0) {
                            error = "cant_make_payments";
                        }

                        string[] parts = message.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts != null && parts.Length > 0 && string.Compare(parts[parts.Length - 1], "1005", StringComparison.OrdinalIgnoreCase) == 0) {
                            error = "purchase_unsuccessful";
                        }

                        // The failure message waits in a coroutine, so a Purchased result that
                        // arrives shortly after can suppress it.
                        StartCoroutine(DelayedFailedCallback(error, onFailCallback));

                        break;
				}
			});
		}
	}

	/// <summary>
	/// Waits about one second of accumulated frame time, roughly 60 frames at 60 fps, and stops
	/// early once transactionPurchased is set. It shows the error with onFailCallback only if the
	/// flag is still unset.
	/// </summary>
	private IEnumerator DelayedFailedCallback(string error, Action onFailCallback) {
		float accum = 0f;
		while (accum < 1f) {
			if (transactionPurchased) {
				break;
			}

			accum += Time.deltaTime;
			yield return null;
		}

		if (!transactionPurchased) {
            Messenger.Broadcast("ShowMessage", 
                                Singleton<Localization>.Instance.Get(error)
                                , onFailCallback);
		}
	}

    /// <summary>
    /// Handles purchases that arrive outside a Purchase call. Promo ids are checked first, then
    /// regular in-app ids. When neither matches, coins stays -1 and nothing is credited, saved or
    /// shown.
    /// </summary>
    void AsyncPurchase(StoreTransactionData transaction) {

        int coins = -1;
        string message = string.Empty;

        //Try ask if id is from promo item
        PromoInAppConfig promoInApp = Singleton<AppConfig>.Instance.GetPromoInApp(transaction.productIdentifier);
        if (promoInApp != null)
        {
            message = Singleton<Localization>.Instance.Get("purchase_async_code").Replace("<product>", promoInApp.name) +
                Singleton<Localization>.Instance.Get("you_have_more_coins").Replace("<coins>", promoInApp.coins.ToString());

            coins = promoInApp.coins;

            // Only the promo branch records purchase analytics here. The regular branch credits
            // and shows a message without it.
            RegisterPurchaseAnalytics(promoInApp.id, promoInApp.coins);
        }
        else {
            //If is not promo item, maybe is realmoney
            InAppConfig realMoney = Singleton<AppConfig>.Instance.GetInAppById(transaction.productIdentifier);
            if (realMoney != null)
            {
                coins = realMoney.coins;

                message = Singleton<Localization>.Instance.Get("purchase_ok") +
                    Singleton<Localization>.Instance.Get("you_have_more_coins").Replace("<coins>", realMoney.coins.ToString());
            }
        }

        if (coins != -1) {
            UpdateCoins(coins);

            Singleton<SaveManager>.Instance.SaveUser(null, false);

            Messenger.Broadcast("ShowMessage", message, (Action)null);
        }
    }

    /// <summary>
    /// Credits through AsyncPurchase, which already records promo analytics, then records another
    /// event for the same id.
    /// </summary>
    void PromoInApp (StoreTransactionData transaction)
    {
        PromoInAppConfig promoInApp = Singleton<AppConfig>.Instance.GetPromoInApp (transaction.productIdentifier);
        AsyncPurchase(transaction);

        RegisterPurchaseAnalytics(promoInApp.id, promoInApp.coins);
    }

    /// <summary>
    /// Runs after a confirmed or simulated real-money purchase of the entry at lastRealMoneyInApp.
    /// It credits coins, adds them to CoinsBought, calls the stored callback, records analytics,
    /// marks the user as a payer, saves, and informs ads.
    /// </summary>
    void SuccessInLastPurchaseWithRealMoney() {

        InAppConfig inApp = Singleton<AppConfig>.Instance.InApps[lastRealMoneyInApp];
        UpdateCoins(inApp.coins);
		
		Singleton<SaveManager>.Instance.User.CoinsBought = Singleton<SaveManager>.Instance.User.CoinsBought + inApp.coins;
        // The callback runs before the save, so it sees the new coin total while it is still
        // unsaved.
        if (lastOnSuccessCallback != null) {
            lastOnSuccessCallback();
        }
        
        RegisterPurchaseAnalytics(inApp.id, inApp.coins);
        
        Singleton<SaveManager>.Instance.User.IsPayer = true;
        
        Singleton<SaveManager>.Instance.SaveUser(null, false);

        Singleton<AdsManager>.Instance.SetUserPayer();



        // A special offer stored in PlayerPrefs is deleted once it no longer reports itself valid.
        // Its map button is hidden when the map is showing.
        if (Singleton<AppConfig>.Instance.SpecialOffersActive && PlayerPrefs.HasKey("CurrentSpecialOffer")) {
            SpecialOffer so = new SpecialOffer (PlayerPrefs.GetString ("CurrentSpecialOffer"));

            if (!so.ContinueBeingValid ()) { 
                SpecialOffer.DeleteCurrentSpecialOffer (so.id);

                if (UIController.Instance is MapUIController) {
                    MapUIController.Instance.menuController.ShowSpecialOfferButton (false, null);
                }
            }
        }

        if (UIController.Instance is MapUIController) {
            MapUIController.Instance.menuController.ShowStoreOfferIcon();
        }
    }

    /// <summary>
    /// Records a coin purchase, sending the coin balance read after crediting as idempotent. The
    /// Facebook id is sent only when logged in, and the level index is 0 when no level is selected.
    /// </summary>
    void RegisterPurchaseAnalytics (string inAppId, float amount)
    {
        string userFacebookId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
        float idempotent = Singleton<SaveManager>.Instance.User.Coins;
        LevelData sel = null;
        sel = Level.Instance.SelectedLevel;
        Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userFacebookId, amount, inAppId, 1, context, 
                                                                 "buy", idempotent, 
                                                                 "gold_coins", 
                                                                 sel != null ? sel.AnalyticsCodifiedIndex() : 0, "coins");
    }
    
	/// <summary>
	/// Spends coins on a named virtual item. With enough coins it deducts, calls purchaseDone and
	/// logs. Otherwise it opens the coin store, and CheckLastPurchaseWithVirtualCoin finishes the
	/// buy using the fields saved here.
	/// </summary>
	public void BuyWithVirtualCoin(string virtualCoinInApp, Action<string> purchaseDone, Action purchaseFailed, bool saveUser = true, bool checkDeal = true) {
		
		if (!CanMakePurchases)
		{
            Messenger.Broadcast("ShowMessage", 
                                Singleton<Localization>.Instance.Get("connection_error") + ": " + Singleton<Localization>.Instance.Get("connection_error_detail")
                                , purchaseFailed);
            Debug.LogError ("[InAppsManager] User don't have permission to buy or spend virtual coins");
			return;
		}

        checkDealAfterBuy = checkDeal;
        
        lastVirtualCoinInApp = virtualCoinInApp;
		lastVirtualCoinInAppPurchaseDone = purchaseDone;
		lastVirtualCoinInAppPurchaseFailed = purchaseFailed;

		// Computed with checkDeal, which can record a dynamic discount offer as a side effect.
		int purchasePrice = GetVirtualInAppPrice (virtualCoinInApp, checkDeal);

		if (purchasePrice <= Singleton<SaveManager>.Instance.User.Coins) {
			UpdateCoins(-purchasePrice);
            purchaseDone(virtualCoinInApp);

            var userFacebookId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
            // For example, context main_map_store gives source main_map.
            var source = context.Replace ("_store", string.Empty);
            float idempotent = Singleton<SaveManager>.Instance.User.Coins;
            string itemType = "none";
            // A goal label is sent only inside a running game mode. A goal named X with 3 left
            // gives X_3_remaining.
            if (source != "main_map" && source != "pre_game" && GameController.instance != null && GameController.instance.gameMode != null){
                itemType = GameController.instance.gameMode.GetGoalName() + "_" + GameController.instance.gameMode.GetRemainingGoals() + "_remaining";
            }
            LevelData sel = Level.Instance.SelectedLevel;
            Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userFacebookId, -purchasePrice, 
                                                                    virtualCoinInApp, 1, source, "use", idempotent
                                                                    , itemType, sel != null ? sel.AnalyticsCodifiedIndex() : 0, "coins");

			// With saveUser false the deduction stays in memory until the caller saves.
			if (saveUser) {
				Singleton<SaveManager>.Instance.SaveUser(null, false);
			}
		} 
        else
        {
            //We show the store

            UIController.Instance.coinsPopover.ShowCoinsPopUp (true, CheckLastPurchaseWithVirtualCoin, purchasePrice);
		}
	}
    
	/// <summary>
	/// Returns the configured coin price, or 40 for an unknown item. With checkDeal it takes the
	/// lowest of the base price, the fixed offer and the dynamic discount. int.MaxValue marks a
	/// missing option, so Min passes over it.
	/// </summary>
	public int GetVirtualInAppPrice(string virtualInApp, bool checkDeal = false) {
		int virtualPrice = 0;
		
		if (Singleton<AppConfig>.Instance.VirtualInApps != null && Singleton<AppConfig>.Instance.VirtualInApps.ContainsKey(virtualInApp)) {
			virtualPrice = Singleton<AppConfig>.Instance.VirtualInApps[virtualInApp];
		} else {
			virtualPrice = 40;
		}
        
        if (checkDeal)
        {
            bool hasOffer = Singleton<AppConfig>.Instance.VirtualInAppsOffers != null && Singleton<AppConfig>.Instance.VirtualInAppsOffers.ContainsKey(virtualInApp);
            int offerPrice = int.MaxValue;
            if (hasOffer)
            {
                offerPrice = Singleton<AppConfig>.Instance.VirtualInAppsOffers[virtualInApp].price;
            }

            bool applyDynamicDiscount = Singleton<AppConfig>.Instance.dynamicDiscounts.ApplyDynamicDiscount(virtualInApp, virtualPrice);
            int dynamicDiscountPrice = int.MaxValue;
            if (applyDynamicDiscount)
            {
                dynamicDiscountPrice = Singleton<AppConfig>.Instance.dynamicDiscounts.CalculateDiscountedPrice();
            }

            bool offeredDiscount = false;
            // Example: base 100, offer 80, dynamic 70 gives 70 and records the discount. With
            // dynamic 90 instead, the result is 80 and nothing is recorded.
            if (applyDynamicDiscount && 
                dynamicDiscountPrice < offerPrice && dynamicDiscountPrice < virtualPrice)
            {
                offeredDiscount = true;
            }

            if (hasOffer || applyDynamicDiscount)
            {
                virtualPrice = Mathf.Min(Mathf.Min(offerPrice, dynamicDiscountPrice), virtualPrice);
            }
            if (offeredDiscount)
            {
                // Each checkDeal call that picks the dynamic price records it, whether or not a
                // purchase follows.
                Singleton<AppConfig>.Instance.dynamicDiscounts.RecordDiscountOffered(virtualInApp, dynamicDiscountPrice);
            }
        }
        return virtualPrice;
	}

    /// <summary>
    /// Configured quantity for an item. It defaults to 1 and is raised to 1 when configured as zero
    /// or negative.
    /// </summary>
    public int GetVirtualInAppQuantities (string virtualInApp)
    {
        int inAppQuantity = 1;

        if (Singleton<AppConfig>.Instance.VirtualInAppsQuantities != null && Singleton<AppConfig>.Instance.VirtualInAppsQuantities.ContainsKey(virtualInApp)) { 
            inAppQuantity = Singleton<AppConfig>.Instance.VirtualInAppsQuantities [virtualInApp];
        }

        if (inAppQuantity < 1) {
            inAppQuantity = 1;
        }

        return inAppQuantity;
    }
	
	/// <summary>
	/// Condition string of the item's offer, or True when there is none. VirtualInAppsOffers must
	/// not be null here.
	/// </summary>
	public string GetVirtualInAppOfferCondition(string virtualInApp) {
		
		return Singleton<AppConfig>.Instance.VirtualInAppsOffers.ContainsKey(virtualInApp) ? Singleton<AppConfig>.Instance.VirtualInAppsOffers[virtualInApp].condition : "True";
	}

	/// <summary>
	/// Callback from the coin store popup. An inappPrice of -1 means recompute the price with the
	/// saved deal flag. If the balance now covers the price, it spends, resets dynamic discounts,
	/// logs and saves; otherwise it calls the saved failure callback.
	/// </summary>
	private void CheckLastPurchaseWithVirtualCoin(bool userHasBoughtGold, int inappPrice) {
		if (userHasBoughtGold)
		{
			int purchasePrice = inappPrice;
			if (purchasePrice == -1){
               purchasePrice = GetVirtualInAppPrice(lastVirtualCoinInApp, checkDealAfterBuy);
            }
			
            if (purchasePrice <= Singleton<SaveManager>.Instance.User.Coins) {
				UpdateCoins(-purchasePrice);
                
                if(lastVirtualCoinInAppPurchaseDone != null)
					lastVirtualCoinInAppPurchaseDone(lastVirtualCoinInApp);

                var userFacebookId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
                float idempotent = Singleton<SaveManager>.Instance.User.Coins;
                string itemType = "none";
                // Unlike BuyWithVirtualCoin, the raw context is the source here, and only
                // main_map_store is excluded from the goal label.
                if (context != "main_map_store" && GameController.instance != null){
                    itemType = GameController.instance.gameMode.GetGoalName() + "_" + GameController.instance.gameMode.GetRemainingGoals() + "_remaining";
                }
                LevelData sel = Level.Instance.SelectedLevel;
                Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userFacebookId, -purchasePrice, 
                                                                    lastVirtualCoinInApp, 1, context, "use", idempotent, 
                                                                         itemType, sel != null ? sel.AnalyticsCodifiedIndex() : 0, "coins");
                // Only this post-store path resets the item's dynamic discounts. The direct spend
                // in BuyWithVirtualCoin does not.
                Singleton<AppConfig>.Instance.dynamicDiscounts.ResetDiscounts(lastVirtualCoinInApp, purchasePrice);
                Singleton<SaveManager>.Instance.SaveUser(null, false);
			}
			else {
				if(lastVirtualCoinInAppPurchaseFailed != null){
					lastVirtualCoinInAppPurchaseFailed();
				}
			}
		}
		else
		{
			if(lastVirtualCoinInAppPurchaseFailed != null){
                lastVirtualCoinInAppPurchaseFailed();
            }
        }
    }
    
    /// <summary>
    /// Asks the purchase component to finish transactions left pending.
    /// </summary>
    public void CheckPendingTransactions ()
    {
        PurchaseManager.FinishPendingTransactions ();
    }
    
    /// <summary>
    /// Credits and announces a regular in-app bought outside a Purchase call, without analytics.
    /// The product id must be a configured in-app.
    /// </summary>
    public void AsyncPurchaseCompleted(StoreTransactionData transaction) {

        InAppConfig inApp = Singleton<AppConfig>.Instance.GetInAppById(transaction.productIdentifier);

        UpdateCoins(inApp.coins);
        Messenger.Broadcast("ShowMessage",
                            Singleton<Localization>.Instance.Get("purchase_ok") + Singleton<Localization>.Instance.Get("you_have_more_coins").Replace("<coins>", inApp.coins.ToString())
                            , (Action)null);

        Singleton<SaveManager>.Instance.SaveUser(null, false);
    }

	/// <summary>
	/// Central point for coin changes. A zero difference leaves the balance untouched.
	/// </summary>
	private void UpdateCoins(int difference) {
		
		if (difference != 0) {
			Singleton<SaveManager>.Instance.User.Coins += difference;
		}
	}

	/// <summary>
	/// True for anonymous or logged-out users, or when the network rule is off. Otherwise it needs
	/// a Facebook login and a reachable network. Example: a stored UserId, Logout 0, the rule on
	/// and no login gives false.
	/// </summary>
	public bool CanMakePurchases
	{
		get
		{
			return PlayerPrefs.GetString("UserId", "Anonymous") == "Anonymous" || PlayerPrefs.GetInt("Logout", 0) != 0 || 
				!Singleton<AppConfig>.Instance.ForceNetworkToSpendCoins || (Singleton<AppConfig>.Instance.ForceNetworkToSpendCoins && FrozenPeggleFacebookManager.IsUserLogged && (Application.internetReachability != NetworkReachability.NotReachable));
		}
	}
    
    /// <summary>
    /// Spends coins or keys at a fixed price. When coins run short, the coin store opens with price
    /// -1, and its callback retries against the new balance whether or not gold was bought. When
    /// keys run short on the map, the branch popover is hidden and another popover is shown,
    /// without calling purchaseFailed.
    /// </summary>
    public void BuyWithSoftCurrency (SoftCurrency currency, int price, Action purchaseDone, Action purchaseFailed, bool saveUser = true){

        if (!CanMakePurchases)
        {
            Messenger.Broadcast("ShowMessage", 
                Singleton<Localization>.Instance.Get("connection_error") + ": " + Singleton<Localization>.Instance.Get("connection_error_detail")
                , purchaseFailed);
            Debug.LogError ("[InAppsManager] User don't have permission to buy or spend virtual coins");
            return;
        }

        if ((currency == SoftCurrency.COINS && price <= Singleton<SaveManager>.Instance.User.Coins) ||
            (currency == SoftCurrency.KEYS && price <= Singleton<SaveManager>.Instance.User.Keys)) {

			if (currency == SoftCurrency.KEYS) {
				UpdateKeys (-price);
			} else {
				UpdateCoins (-price);
			}

			// Here the save comes before purchaseDone, unlike in BuyWithVirtualCoin.
			if (saveUser) {
				Singleton<SaveManager>.Instance.SaveUser(null, false);
			}

			purchaseDone();
			
			var userFacebookId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
			// Balance after the spend in whichever currency was used. Analytics still labels it
			// coins and uses level -1.
			float idempotent = currency == SoftCurrency.COINS ? (float) Singleton<SaveManager>.Instance.User.Coins : (float) Singleton<SaveManager>.Instance.User.Keys;
			Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userFacebookId, -price, 
			                                                         "limited_branch_unlock", 1, "main_map", "use", idempotent, "none", -1, "coins");

        } else if (currency == SoftCurrency.COINS) {
			UIController.Instance.coinsPopover.ShowCoinsPopUp(true, (hasPurchased, inAppPrice) => {
				if(price <= Singleton<SaveManager>.Instance.User.Coins) {
					UpdateCoins(-price);

					if (saveUser) {
						Singleton<SaveManager>.Instance.SaveUser(null, false);
					}
					
					purchaseDone();
					
					var userFacebookId = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
					// Only coins reach this popup branch, so this always reads the coin balance.
					float idempotent = currency == SoftCurrency.COINS ? (float) Singleton<SaveManager>.Instance.User.Coins : (float) Singleton<SaveManager>.Instance.User.Keys;
					Singleton<AnalyticsManager>.Instance.InAppCurrencyAction(userFacebookId, -price, 
					                                                         "limited_branch_unlock", 1, "main_map_store", "use", idempotent, "none", -1, "coins");
                }
                else {
                    purchaseFailed();
                }
                
            }, -1);
        } else if (UIController.Instance is MapUIController) {

            UIController.PopoverAction (false, MapUIController.Instance.purchaseUnlockBranchPopover.Hide);
            MapUIController.Instance.ShowOakenPopover ();
        } else {
            purchaseFailed ();
        }
    }

	/// <summary>
	/// Applies the same zero-skip rule as UpdateCoins, for keys.
	/// </summary>
	void UpdateKeys(int difference) {
		if (difference != 0) {
			Singleton<SaveManager>.Instance.User.Keys += difference;
		}
	}

	/// <summary>
	/// Adds coins and saves at once. A negative quantity removes coins.
	/// </summary>
	public void GetBonusPrize(int quantity) {
		UpdateCoins (quantity);
		Singleton<SaveManager>.Instance.SaveUser (null, false);
	}

	/// <summary>
	/// Adds power-ups of the given type instead of coins, then saves.
	/// </summary>
	public void GetBonusPrize(int quantity, PowerUpType reward) {
		Singleton<PowerUpsManager>.Instance.AddPowerUp (reward, quantity);
		Singleton<SaveManager>.Instance.SaveUser (null, false);
	}
}
