/*
 * Tests for the game's coin shop, real-money and pending purchases, coin prices, branch unlocks,
 * special offers and the wheel, run headless by advancing frames through Runner. Each test calls
 * Boot, which loads the config, initialises the saved user and wires a UI controller. Build and
 * Fill assemble scene objects with their public references filled. Messages raised through
 * "ShowMessage" collect in told for assertions, and PaymentsBackend stands in for the backend's
 * payment check on a local HTTP port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests : GameTest
{
	/// <summary>
	/// Filled by the "ShowMessage" listener Boot adds; tests assert on its count and on the text of
	/// its entries.
	/// </summary>
	readonly List<string> told = new List<string>();

	/// <summary>
	/// Read through SaveManager on every access, so it returns the user that SaveManager.Init set
	/// up.
	/// </summary>
	static FrozenUser User => SaveManager.Instance.User;

	// The config as shipped (the CDN is unreachable), the local user, the lasting sound and overlay objects,
	// and a scene's UI controller with its message popover and coins shop.
	UIController Boot()
	{
		// Set before LoadConfig so that the config download from this address fails.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
		AppConfig.Instance.LoadConfig();
		// Fails the test if the config is not loaded within the limit of 3000 passed to Runner.
		Assert.True(Runner.RunUntil(() => AppConfig.Instance.ConfigLoaded, 3000));
		SaveManager.Instance.Init();
		// Only the message text is recorded; the callback passed with it is ignored.
		Messenger.AddListener<string, Action>("ShowMessage", (m, a) => told.Add(m));
		// The tag lets Camera.main find this camera.
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		Program.MakeOverlay();
		// Built without a parent, so it stays inactive; the popovers below are built as its
		// children and become active only once it is switched on.
		UIController ui = Build<UIController>();
		ui.alertsLoadingPopover = Build<AlertsLoadingPopover>(ui.transform);
		// Animator and Localize are added by hand because Fill only assigns fields and never adds
		// extra components.
		ui.alertsLoadingPopover.gameObject.AddComponent<Animator>();
		ui.alertsLoadingPopover.acceptButton.AddComponent<Localize>();
		CoinsPopover shop = ui.coinsPopover = Build<CoinsPopover>(ui.transform);
		shop.hangingEffect = Make<HangingItemEffect>("Hanging", shop.transform);
		// Built without a parent, so it stays inactive and serves as the element template.
		shop.coinsShopElementPrefab = Build<CoinsShopElement>().gameObject;
		shop.coinsShopElementPrefab.AddComponent<LayoutElement>();
		// SoundManager is switched on before the UI controller.
		foreach (Component c in new Component[] { Build<SoundManager>(), ui })
			c.gameObject.SetActive(true);
		// The map asks the store first (MapUIController: CanMakePurchases); it starts billing on its first frame.
		Assert.True(InAppsManager.Instance.CanMakePurchases);
		Runner.Frame();
		return ui;
	}

	// A scene object or prefab: built inactive, its inspector references (objects, components, records) filled.
	static T Build<T>(Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		// With a parent the object is left active and follows its parent; without one it stays off
		// until a test activates it. Fill always runs after AddComponent.
		go.SetActive(parent != null);
		go.transform.SetParent(parent, false);
		T c = go.AddComponent<T>();
		Fill(c, go.transform);
		return c;
	}

	static void Fill(object o, Transform root)
	{
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			// Skips NonSerialized fields, fields already set and abstract types. Because && binds
			// tighter than ||, the assembly check applies only to Component types: those declared
			// outside Component's own assembly are left null.
			if (f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(o) != null || t.IsAbstract || typeof(Component).IsAssignableFrom(t) && t.Assembly != typeof(Component).Assembly)
				continue;
			// The child object is created before the type is matched, so a type that fits no
			// branch below gets a child but its field stays null.
			GameObject child = new GameObject(f.Name);
			child.transform.SetParent(root, false);
			if (t == typeof(GameObject))
				f.SetValue(o, child);
			else if (t == typeof(Transform))
				f.SetValue(o, child.transform);
			else if (typeof(Component).IsAssignableFrom(t))
				f.SetValue(o, child.AddComponent(t));
			else if (t.IsDefined(typeof(SerializableAttribute)) && t.Assembly == typeof(InAppConfig).Assembly)
			{
				object record = Activator.CreateInstance(t);
				Fill(record, root);
				f.SetValue(o, record);
			}
		}
	}

	[Fact]
	public void ACoinPackBoughtWithRealMoneyReachesTheStoreAndUnpaidLeavesCoinsAndTellsThePlayer()
	{
		// The store's catalogue lists the first pack, as the console would.
		Action<List<GooglePurchase>, List<GoogleSkuInfo>> listing = (p, skus) => skus.Add(new GoogleSkuInfo { productId = "coins_pack_1", price = "0,99 €", priceAmountMicros = 990000, priceCurrencyCode = "EUR" });
		// Subscribed before Boot so the inventory query from Boot's first frame lists the pack.
		// Because the event is static, the finally block removes the handler so later tests don't
		// see it.
		GoogleIABManager.queryInventorySucceededEvent += listing;
		try
		{
			UIController ui = Boot();
			int coins = User.Coins;
			ui.coinsPopover.ShowCoinsPopUp();
			CoinsShopElement pack = ui.coinsPopover.scrollContent.GetChild(0).GetComponent<CoinsShopElement>();
			// The price comes from the store's listing, not from the config.
			Assert.Equal("0,99 €", pack.priceText.text);
			pack.Buy();
			Runner.Frames(120);
			Assert.Equal(coins, User.Coins);
			// The unpaid purchase leaves coins unchanged and raises exactly one message.
			Assert.Equal(new[] { Localization.Instance.Get("purchase_not_completed") }, told);
			ui.alertsLoadingPopover.Close(true);
			Assert.Contains(told[0], ui.coinsPopover.paymentsWarnings.text);
			Assert.Contains(Debug.Lines, l => l.Contains("User canceled"));
			// Even a purchase the store reports as paid is granted only for a valid receipt (the verifier here rejects it).
			var paid = (Action<GooglePurchase>)typeof(GoogleIABManager).GetField("purchaseSucceededEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			paid(new GooglePurchase { productId = "coins_pack_1", developerPayload = "consumable" });
			Runner.Frames(120);
			Assert.Equal(coins, User.Coins);
			// A second message is raised; its text is not checked.
			Assert.Equal(2, told.Count);
		}
		finally
		{
			GoogleIABManager.queryInventorySucceededEvent -= listing;
		}
	}

	[Fact]
	public void APackOnOfferCountsDownAndShowsItsOldPriceOnceTheOfferEnds()
	{
		UIController ui = Boot();
		// The first element shown is expected to be this pack, which the price check below
		// confirms.
		InAppConfig pack = AppConfig.Instance.InApps.Find(i => !i.isSpecialOffer);
		pack.icon = "icon1";
		// Started a minute ago and ending in two hours, so the timer reads 01:59 followed by the
		// seconds.
		pack.offer = new InAppConfigOffer { upText = "-50%", downText = "offer", oldId = "old", oldFormattedPrice = "1,99 €", initTime = DateTime.Now.AddMinutes(-1), endTime = DateTime.Now.AddHours(2) };
		ui.coinsPopover.coinsShopElementPrefab.SetActive(true);
		// The pack's offer panel, as the prefab holds it.
		CoinsShopElement prefab = ui.coinsPopover.coinsShopElementPrefab.GetComponent<CoinsShopElement>();
		// Fills only the offer record's still-null fields and parents the new objects under the
		// prefab.
		Fill(prefab.offer1, prefab.transform);
		ui.coinsPopover.ShowCoinsPopUp();
		CoinsShopElement element = ui.coinsPopover.scrollContent.GetChild(0).GetComponent<CoinsShopElement>();
		Assert.StartsWith("01:59:", element.offer1.timerText.text);
		Assert.Equal(pack.formattedPrice, element.priceText.text);
		// The offer ends: the next tick shows the pack at its old price.
		pack.offer.endTime = DateTime.Now;
		// The 120 frames give the element time to tick past the new end time.
		Runner.Frames(120);
		Assert.Equal("1,99 €", element.priceText.text);
	}

	// The backend's payment check (the game's server answers "pending" only): each check gets status().
	static HttpListener PaymentsBackend(Func<string> status)
	{
		// Port 0 makes the OS pick a free port; it is read, then released for HttpListener to
		// bind.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		// This static URL stays set after the test ends.
		BackendManager.URL_BACKEND = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		HttpListener http = new HttpListener();
		http.Prefixes.Add(BackendManager.URL_BACKEND);
		http.Start();
		// For each request, the "ids" list is read from the JSON body and the reply reports the
		// first id with the current status().
		Task.Run(async () =>
		{
			while (http.IsListening)
			{
				HttpListenerContext c = await http.GetContextAsync();
				var ids = (List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(new System.IO.StreamReader(c.Request.InputStream).ReadToEnd()))["ids"];
				byte[] reply = Encoding.UTF8.GetBytes("{\"success\":[{\"id\":\"" + ids[0] + "\",\"status\":\"" + status() + "\"}]}");
				c.Response.OutputStream.Write(reply);
				c.Response.Close();
			}
		});
		// The caller disposes the listener, which ends the loop above.
		return http;
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void APendingPaymentIsCheckedAgainAndKeptUntilTheBackendCompletesIt(bool completes)
	{
		int checks = 0;
		UIController ui = Boot();
		using HttpListener backend = PaymentsBackend(() => ++checks < 3 || !completes ? "pending" : "completed");
		int coins = User.Coins;
		bool granted = false;
		InAppsManager.Instance.BuyWithRealMoney("coins_pack_2", () => granted = true);
		// The store reports the payment as pending (billing here never completes one itself).
		InAppsManager.Instance.PurchaseManager.RaiseOnPurchasePending("GPA.7", "pending");
		Assert.Equal(Localization.Instance.Get("checking_transaction"), ui.alertsLoadingPopover.waitingText.text);
		Runner.Frames(900);
		// A completed payment stops the checks at exactly 3; a payment that stays pending is
		// checked more than 3 times.
		Assert.True(completes ? checks == 3 : checks > 3);
		Assert.Equal(completes ? 0 : 1, InAppsManager.Instance.PendingPayments);
		ui.alertsLoadingPopover.Close(true);
		Assert.Equal(completes, granted);
		// coins_pack_2 is expected to grant 550 coins, and only once the backend completes it.
		Assert.Equal(coins + (completes ? 550 : 0), User.Coins);
	}

	[Fact]
	public void CoinsBuyAPowerUpAtTheConfigPriceAndTooFewCoinsOpenTheCoinsShop()
	{
		UIController ui = Boot();
		// Built under the active UI controller, so it is active straight away.
		BuyPowerupPopover popover = Build<BuyPowerupPopover>(ui.transform);
		popover.gameObject.SetActive(true);
		Runner.Frame();
		int stock = PowerUpsManager.Instance.PowerUpsAvailable(PowerUpType.SUPER_AIM);
		// The user starts with 100 coins. The first buy costs 90, leaving 10. The second buy can't
		// be afforded, so it opens the coins shop.
		for (int i = 0; i < 2; i++)
		{
			// As the power-up button does when its stock is empty.
			popover.Show(PowerUpType.SUPER_AIM, "superAimPowerUp", q => PowerUpsManager.Instance.AddPowerUp(PowerUpType.SUPER_AIM, int.Parse(q)), () => { });
			Assert.Equal("90", popover.price.text);
			popover.Buy();
			Runner.Frames(30);
		}
		Assert.True(ui.coinsPopover.gameObject.activeSelf);
		Assert.Equal(3, ui.coinsPopover.scrollContent.childCount);
		ui.coinsPopover.CloseCoinsPopUp(true);
		Runner.Frames(30);
		Assert.False(ui.coinsPopover.gameObject.activeSelf);
		Assert.Equal(10, User.Coins);
		// One bought pack adds 3 to the stock.
		Assert.Equal(stock + 3, PowerUpsManager.Instance.PowerUpsAvailable(PowerUpType.SUPER_AIM));
	}

	[Fact]
	public void ASignedInPlayerWithoutASessionCannotSpendCoins()
	{
		Boot();
		// Setting a user id without a session makes the coin purchase fail: coins stay at 100 and
		// one connection-error message is raised.
		PlayerPrefs.SetString("UserId", "10001");
		InAppsManager.Instance.BuyWithVirtualCoin("refillLives", i => { }, null);
		Assert.Equal(100, User.Coins);
		Assert.StartsWith(Localization.Instance.Get("connection_error"), Assert.Single(told));
	}

	[Fact]
	public void CoinPricesTakeTheConfigOfferAndADynamicDiscountAfterRefusals()
	{
		Boot();
		InAppsManager store = InAppsManager.Instance;
		// An id missing from the config gets 40. Passing true asks for the offer price: 60 drops
		// to 45.
		Assert.Equal(40, store.GetVirtualInAppPrice("notInTheConfig"));
		Assert.Equal(60, store.GetVirtualInAppPrice("continueMoreBalls3_1"));
		Assert.Equal(45, store.GetVirtualInAppPrice("continueMoreBalls3_1", true));
		// Enough coins: no discount is offered.
		Assert.Equal(100, store.GetVirtualInAppPrice("refillLives", true));
		User.Coins = 10;
		var prices = new List<int>();
		for (int i = 0; i < 6; i++)
			prices.Add(store.GetVirtualInAppPrice("refillLives", true));
		// With 10 coins, the first two asks give 100, then each further ask takes 10 off, down to
		// a floor of 70.
		Assert.Equal(new[] { 100, 100, 90, 80, 70, 70 }, prices);
		// Returns the 90 that the power-up test showed, so the refusals counted for refillLives
		// don't lower this item's price.
		Assert.Equal(90, store.GetVirtualInAppPrice("superAimPowerUp", true));
	}

	[Fact]
	public void KeysUnlockALimitedBranchAndTooFewCoinsOpenTheShopInstead()
	{
		UIController ui = Boot();
		PurchaseUnlockBranchPopover popover = Build<PurchaseUnlockBranchPopover>(ui.transform);
		popover.gameObject.SetActive(true);
		Runner.Frame();
		int unveiled = 0;
		Messenger.AddListener<int>("UnveilBranch", b => unveiled = b);
		User.Keys = 12;
		bool bought = false;
		// Treasure 10 costs 150 coins or 10 keys.
		popover.Show(AppConfig.Instance.GetTreasure(10), () => bought = true);
		Assert.Equal("150", popover.coinsQuantity.text);
		Assert.Equal("10", popover.keysQuantity.text);
		// false takes the coins path. With 100 coins against 150 it opens the shop and unveils
		// nothing.
		popover.UnlockButtonClicked(false);
		Runner.Frames(10);
		Assert.True(ui.coinsPopover.gameObject.activeSelf);
		ui.coinsPopover.CloseCoinsPopUp(false);
		Assert.Equal(0, unveiled);
		Assert.Equal(100, User.Coins);
		// true takes the keys path: 12 - 10 leaves 2, branch 10 is unveiled, and the callback
		// runs.
		popover.UnlockButtonClicked(true);
		Assert.Equal(2, User.Keys);
		Assert.Equal(10, unveiled);
		Assert.True(bought);
		// The unlock time is stored in seconds from the config's base date, within 5 seconds of
		// now.
		Assert.InRange(AppConfig.Instance.TotalSecondsFromBaseDate - User.GetIntProgressPref("unlocked_time_branch_10", 0), 0, 5);
	}

	[Fact]
	public void TheSpecialOfferIsTheOneTheRulesSelectAndTimesOut()
	{
		Boot();
		User.MaxLevel = 12;
		List<SpecialOffer> offers = AppConfig.Instance.SpecialOffers;
		SpecialOffer starter = offers[0];
		// Both added offers reuse the starter's content; the test expects the starter to be picked
		// over "vip" despite vip's priority of 9.
		foreach (var (id, priority, conditions) in new[] { ("vip", 9, "{payer}"), ("basic", 0, "") })
			offers.Add(new SpecialOffer { id = id, priority = priority, conditions = conditions, inapp = starter.inapp, bundle = starter.bundle, elements = starter.elements, duration = starter.duration });
		MapUIController map = Build<MapUIController>();
		map.SpecialOffers();
		Assert.Equal("starter_pack", PlayerPrefs.GetString("CurrentSpecialOffer"));
		string title = Localization.Instance.Get("special_offer_starter");
		SpecialOffersPopover popover = Build<SpecialOffersPopover>();
		popover.gameObject.SetActive(true);
		popover.Show(SpecialOffer.currentSpecialOffer);
		Assert.Equal(title, popover.title.text);
		Assert.Equal("$1.99", popover.price.text);
		Assert.Equal("60 % " + Localization.Instance.Get("off").ToLower(), popover.discount.text);
		// Two days later (the offer's duration) it has timed out and the next one in rank follows.
		PlayerPrefs.SetInt("unbiasedOffset", 2 * 86400 + 60);
		map.SpecialOffers();
		Assert.Equal("basic", PlayerPrefs.GetString("CurrentSpecialOffer"));
		// Its stored copy (a whole-number price) reads back.
		Assert.Equal("basic", new SpecialOffer("basic").id);
	}

	[Fact]
	public void TheWheelSpinsOncePerWaitASpinCanBeBoughtAndChestsOpenForKeys()
	{
		Boot();
		WheelManager wheel = WheelManager.Instance;
		Assert.True(wheel.SpinAvailable);
		// The first spin (tutorial) gives the fewest keys that open the silver chest.
		Assert.Equal(25, wheel.Spin());
		Assert.False(wheel.SpinAvailable);
		// Either value is accepted because a second may pass between Spin and this call.
		Assert.Contains(wheel.SecondsForNextSpinFormatted(), new[] { "24:00:00", "23:59:59" });
		Assert.Null(wheel.OpenChest("gold"));
		bool refreshed = false;
		Messenger.AddListener("RefreshKeys", () => refreshed = true);
		WheelChestElem prize = wheel.OpenChest("silver");
		Assert.True(refreshed);
		// The silver chest uses up all 25 keys, while the gold chest could not be opened with
		// them.
		Assert.Equal(0, User.Keys);
		// 60 coins, or 3 lives past the maximum, worth as much.
		Assert.Equal(prize.Elem == FrozenUserProperty.FireballPowerUps ? 100 : 160, User.Coins);
		bool bought = false;
		wheel.BuySpin(() => bought = true);
		Assert.True(bought && wheel.SpinAvailable);
		Assert.Contains(wheel.Spin(), wheel.KeysDistribution);
		// The bought spin costs 20 coins: 160 - 20 = 140, or 100 - 20 = 80.
		Assert.Equal(prize.Elem == FrozenUserProperty.FireballPowerUps ? 80 : 140, User.Coins);
		Assert.False(wheel.SpinAvailable);
		// Moving the clock forward one day makes a spin available again.
		PlayerPrefs.SetInt("unbiasedOffset", 86400);
		Assert.True(wheel.SpinAvailable);
	}
}
