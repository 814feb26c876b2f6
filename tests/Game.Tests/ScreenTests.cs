/*
 * Builds the map and game scenes out of code objects and drives their popover flows through public
 * buttons and messages, asserting prices, coins, lives, prefs and scene loads. Scene sets up what
 * both scenes share; Map and Game add their controllers and store the UI controller in the ui
 * field, with Popovers wiring the popovers both hold. Build creates each object inactive, runs the
 * test's setter, then Fill gives every still-empty serialized reference a new child before
 * activation, so components wake with their references in place. Prefab registers a built object
 * under a Resources path for code that loads it by name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facebook.Unity;
using TMPro;
using Xunit;

public class ScreenTests : GameTest
{
	/// <summary>
	/// Parent of every built popover and of the named popover holders; Scene sets it anew for each
	/// test.
	/// </summary>
	Transform canvas;
	/// <summary>
	/// Set by Map or Game; tests cast it to MapUIController or GameUIController as the scene
	/// requires.
	/// </summary>
	UIController ui;

	static FrozenUser User => SaveManager.Instance.User;

	public override void Dispose()
	{
		// Signing out and clearing the request list keeps the sign-ins and requests made by
		// FriendsWrote from reaching the next test.
		FB.LogOut();
		FB.SentRequests.Clear();
		base.Dispose();
	}

	// The prefab's part: each empty scene reference the code reads gets a child object of its type.
	static T Fill<T>(T c, int depth = 1) where T : Component
	{
		// Walks from the concrete type up through its bases, stopping before MonoBehaviour;
		// DeclaredOnly keeps each inherited field from being visited twice.
		for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				// Skips fields Unity wouldn't serialize, references already set (Unity's null
				// check, since the value is typed as UnityEngine.Object), and types that are
				// neither GameObject nor a concrete Component; Popover fields stay null, so those
				// popovers come only from what the test builds or registers.
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetValue(c) as UnityEngine.Object != null
					|| ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || typeof(Popover).IsAssignableFrom(ft)))
					continue;
				// Node always adds a RectTransform; a LeaderboardUI field's host also gets a
				// ScrollRect and a ContinueBallsDeal field's host a CanvasGroup.
				GameObject go = Node(c.transform, ft == typeof(LeaderboardUI) ? typeof(ScrollRect) : ft == typeof(ContinueBallsDeal) ? typeof(CanvasGroup) : typeof(RectTransform));
				// A GameObject field takes the node itself; a Transform or RectTransform field
				// takes the node's existing transform, since a second Transform can't be added;
				// any other type gets a new component of the field's own type.
				Component v = ft == typeof(GameObject) ? null : typeof(Transform).IsAssignableFrom(ft) ? go.transform : go.AddComponent(ft);
				// For GameObject fields v is null, so the node itself is stored.
				f.SetValue(c, v ?? (object)go);
				// Only MonoBehaviours from the game's own assembly are filled in turn; with the
				// default depth of 1 a component's references are filled and theirs once more, and
				// recursion then stops.
				if (depth > 0 && v is MonoBehaviour && ft.Assembly == typeof(Popover).Assembly)
					Fill(v, depth - 1);
			}
		return c;
	}

	static T Child<T>(Transform parent, Action<T> set = null) where T : Component
	{
		// Unlike Build, the node is created active at the root, so the new component wakes before
		// set runs; set still comes before Fill so the values it gives aren't replaced.
		T c = Node(parent, typeof(T)).GetComponent<T>();
		set?.Invoke(c);
		return Fill(c);
	}

	static T Off<T>(GameObject go) where T : Behaviour
	{
		// The object is active, so the component wakes at once; disabling it before the next frame
		// keeps its Start and Update from running.
		T c = go.AddComponent<T>();
		c.enabled = false;
		return c;
	}

	static GameObject Node(Transform parent, params Type[] comps)
	{
		// The RectTransform replaces the default Transform, so even a node with no types is a UI
		// element.
		GameObject go = new GameObject("Node", comps.Append(typeof(RectTransform)).ToArray());
		// worldPositionStays false keeps the local position, rotation and scale at identity under
		// the new parent.
		go.transform.SetParent(parent, false);
		return go;
	}

	// A scene object: built inactive, its fields set, the rest filled, then activated as a scene load does.
	static T Build<T>(Action<T> set = null, Transform parent = null, bool activate = true) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
		// Kept inactive so the component doesn't wake until set and Fill have wired its
		// references.
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		// The Animator goes on before the popover so it is already there when the popover wakes.
		if (typeof(Popover).IsAssignableFrom(typeof(T)))
			go.AddComponent<Animator>();
		T c = go.AddComponent<T>();
		set?.Invoke(c);
		Fill(c);
		// With activate false the object stays inactive, which Prefab relies on to register it
		// before anything wakes.
		go.SetActive(activate);
		return c;
	}

	// A prefab: kept as an asset under its Resources path, so only its copies wake.
	static T Prefab<T>(Action<T> set = null, string path = null) where T : Component
	{
		T c = Build(set, null, false);
		// Without a path, Prefab<RoadblockPopover>() registers at OndemandConstants.UI_PATH +
		// "RoadblockPopover"; LostLevelShowsLosePanelAndRetryOffersBoosters passes its own path to
		// register a plain Popover under the TryAgainBoostersPopover name.
		Resources.Register(path ?? OndemandConstants.UI_PATH + typeof(T).Name, c.gameObject);
		c.gameObject.SetActive(true);
		return c;
	}

	// What every scene holds: the shipped config and user as the start loads them, camera, overlay, sound, popover canvas.
	void Scene()
	{
		// Written before LoadConfig runs; the wait below fails the test if ConfigLoaded isn't set
		// within 600 frames.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
		AppConfig.Instance.LoadConfig();
		Assert.True(Runner.RunUntil(() => AppConfig.Instance.ConfigLoaded, 600));
		SaveManager.Instance.Init();
		// The tag lets Camera.main find this camera.
		new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
		Program.MakeOverlay();
		Build<SoundManager>(m => m.starCollectedPopover.AddRange(new AudioClip[3]));
		canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
		new GameObject("Popovers").transform.SetParent(canvas, false);
		new GameObject("RoadblockPopoverCanvas").transform.SetParent(canvas, false);
	}

	// The popovers every UI controller holds, laid out as their prefabs are.
	void Popovers(UIController u)
	{
		// The lives popover gets one price Text, which
		// PlayWithoutLivesOpensLivesPopupThatRefillsForCoinsAndPlays reads as priceTexts[0].
		u.livesPopover = Build<LivesPopover>(p =>
		{
			Node(p.transform, typeof(AspectRatioFitter));
			p.priceTexts = new[] { Node(p.transform, typeof(Text)).GetComponent<Text>() };
		}, canvas);
		u.alertsLoadingPopover = Build<AlertsLoadingPopover>(p => p.acceptButton = Node(p.transform, typeof(Localize)), canvas);
		u.coinsPopover = Build<CoinsPopover>(p =>
		{
			// Both shop elements are registered prefabs;
			// TooFewCoinsOpenTheShopWithThePacksOfTheConfig counts the CoinsShopElement copies
			// made from the first.
			p.coinsShopElementPrefab = Prefab<CoinsShopElement>(e => e.gameObject.AddComponent<LayoutElement>()).gameObject;
			p.emptyElementPrefab = Prefab<LayoutElement>().gameObject;
		}, canvas);
		u.settingsPopover = Build<SettingsPopover>(p =>
		{
			// Order matters: SettingsToggleMusicAndSound takes the first SoundSettings as the
			// music toggle and the second, set to fx, as the sound one.
			Child<SoundSettings>(p.transform);
			Child<SoundSettings>(p.transform, s => s.soundType = SoundSettings.SoundType.fx);
		}, canvas);
	}

	MapUIController Map()
	{
		Scene();
		// The map's controller; its own start (streaming the map) is left out.
		Off<MapController>(new GameObject("Map"));
		MapBoxController box = Build<MapBoxController>(b =>
		{
			b.gameObject.AddComponent<BoxCollider>();
			b.FacebookMessagePrefab = Prefab<FacebookMessage>().gameObject;
		}, canvas);
		// The popovers are assigned inside set, before Fill, which would leave Popover fields
		// empty anyway; the menu shares the same box controller.
		ui = Build<MapUIController>(u =>
		{
			Popovers(u);
			u.boxTransform = (RectTransform)box.transform;
			u.menuController = Build<MenuController>(m => m.mapBoxController = box, canvas);
			u.levelPopover = Build<LevelPopoverMap>(null, canvas);
			u.howToPlayPopover = Build<HowToPlayPopover>(null, canvas);
		}, canvas);
		// Two frames let the activated objects run their first frames before the test acts.
		Runner.Frames(2);
		return (MapUIController)ui;
	}

	GameController Game(bool firstBall = true)
	{
		Scene();
		// Level 1 is selected before any controller is built, so they all find a selected level.
		Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
		// The level's controllers, their own start (board, cannon) left out.
		GameObject level = new GameObject("Level");
		GameController gc = Off<GameController>(level);
		// GivingUpALevelAsksToConfirmThenLeaves builds with firstBall false; every other game test
		// uses true.
		gc.firstBall = firstBall;
		gc.scoreManager = Child<ScoreManager>(level.transform);
		gc.replayKitController = level.AddComponent<ElmeNex.Platform.iOS.ReplayKit.ReplayKitController>();
		gc.gameMode = Off<GameModeScore>(level);
		gc.gameMode.gameController = gc;
		gc.cannon = Off<Cannon>(level);
		gc.cannon.pool = Off<BallPool>(level);
		ui = Build<GameUIController>(u =>
		{
			Popovers(u);
			u.levelPopover = Build<LevelPopoverLandscape>(p =>
			{
				p.gameObject.AddComponent<CanvasGroup>();
				// Each star holds an Image child first and an inactive child second;
				// WonLevelShowsScoreAndStarsAndContinueReturnsToMap reads the first child's Image
				// to count stars shown.
				GameObject Star()
				{
					GameObject s = Node(p.transform);
					Node(s.transform, typeof(Image));
					Node(s.transform).SetActive(false);
					return s;
				}
				p.star1 = Star();
				p.star2 = Star();
				p.star3 = Star();
				p.panelParent = Node(p.transform);
				Node(p.panelParent.transform);
				Node(p.panelParent.transform);
				p.ribbon = Node(p.transform);
				p.snowgiesRender = Node(p.transform);
				Node(Node(p.snowgiesRender.transform).transform, typeof(Animator));
				p.goalsLeft = Node(p.transform);
				// goalsLeft holds the goal container; the lose test asserts it is active after a
				// loss.
				Child<GoalContainer>(p.goalsLeft.transform);
			}, canvas);
		}, canvas);
		Runner.Frames(2);
		return gc;
	}

	/// <summary>
	/// All three must hold: the reference set, the object active in the hierarchy, and the
	/// popover's own IsShowed flag.
	/// </summary>
	static bool Shown(Popover p) => p != null && p.gameObject.activeInHierarchy && p.IsShowed;

	/// <summary>
	/// Waits up to 300 frames for the active scene's name to match.
	/// </summary>
	bool SceneLoads(string name) => Runner.RunUntil(() => SceneManager.GetActiveScene().name == name, 300);

	[Fact]
	public void LevelChosenOnMapShowsGoalAndStarsAndPlayLoadsTheGame()
	{
		MapUIController map = Map();
		User.SetStar(Level.Instance.GetLevel(1).codifiedIndex, 2);
		LevelButton button = Build<LevelButton>(b => b.number = 1);
		// One frame lets the new button wake before OnClick is called.
		Runner.Frame();
		Assert.True(button.OnClick());
		// With two stars stored for level 1, the popover must show star2 and hide star3.
		Runner.Frames(30);
		LevelPopoverMap popover = (LevelPopoverMap)map.levelPopover;
		Assert.True(popover.gameObject.activeSelf);
		Assert.Equal(Localization.Instance.Get("break_pink"), popover.objetiveMessage.text);
		Assert.True(popover.star2.activeSelf);
		Assert.False(popover.star3.activeSelf);
		popover.PlayButtonClicked();
		Assert.True(SceneLoads(AppConfig.GAME_SCENE));
	}

	[Fact]
	public void PlayWithoutLivesOpensLivesPopupThatRefillsForCoinsAndPlays()
	{
		MapUIController map = Map();
		Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
		LivesSystem.Instance.Lives = 0;
		// With 150 coins and a refill price of 100, buying leaves 50 and lives at MaxLives.
		User.Coins = 150;
		((LevelPopoverMap)map.levelPopover).Show(Level.Instance.SelectedLevel);
		((LevelPopoverMap)map.levelPopover).PlayButtonClicked();
		Runner.Frames(5);
		Assert.True(Shown(map.livesPopover));
		Assert.Equal("100", map.livesPopover.priceTexts[0].text);
		map.livesPopover.Buy("refillLives");
		Assert.Equal(LivesSystem.Instance.MaxLives, LivesSystem.Instance.Lives);
		Assert.Equal(50, User.Coins);
		Assert.True(SceneLoads(AppConfig.GAME_SCENE));
	}

	[Fact]
	public void TooFewCoinsOpenTheShopWithThePacksOfTheConfig()
	{
		MapUIController map = Map();
		LivesSystem.Instance.Lives = 1;
		// 10 coins fall short of the refill price of 100, so Buy opens the coins shop instead and
		// lives stay at 1.
		User.Coins = 10;
		map.LivesButtonClicked();
		map.livesPopover.Buy("refillLives");
		Runner.Frames(5);
		Assert.True(Shown(map.coinsPopover));
		Assert.Equal(new[] { "100", "550", "1200" }, map.coinsPopover.scrollContent.GetComponentsInChildren<CoinsShopElement>().Select(e => e.coinsText.text));
		map.coinsPopover.ShowMoreOffers();
		// ShowMoreOffers lists one element for each non-special in-app in the loaded config.
		Assert.Equal(AppConfig.Instance.InApps.Count(i => !i.isSpecialOffer), map.coinsPopover.scrollContent.GetComponentsInChildren<CoinsShopElement>().Length);
		Assert.Equal(1, LivesSystem.Instance.Lives);
	}

	[Theory]
	[InlineData(QualityLevel.LOW)]
	[InlineData(QualityLevel.HIGH)]
	public void WonLevelShowsScoreAndStarsAndContinueReturnsToMap(QualityLevel quality)
	{
		// The benchmark pref is written before Game builds, so both quality paths run.
		PlayerPrefs.SetInt("LastQualityBenchmark", (int)quality);
		GameController gc = Game();
		gc.scoreManager.AddScore(Level.Instance.SelectedLevel.scores[1]);
		gc.scoreManager.AddScore(500, true);
		((GameUIController)ui).ShowLevelFinished(true, 2);
		// 400 frames let the popover finish showing before its texts and stars are read.
		Runner.Frames(400);
		LevelPopoverLandscape popover = (LevelPopoverLandscape)ui.levelPopover;
		Assert.Equal(gc.scoreManager.Score.ToString(), popover.mainScore.text);
		Assert.NotEmpty(popover.winMessage.text);
		Assert.True(popover.star2.transform.GetChild(0).GetComponent<Image>().enabled);
		Assert.False(popover.star3.transform.GetChild(0).GetComponent<Image>().enabled);
		popover.ContinueButtonClicked();
		Assert.True(SceneLoads(AppConfig.MAP_SCENE));
	}

	[Fact]
	public void LostLevelShowsLosePanelAndRetryOffersBoosters()
	{
		Game();
		Prefab<Popover>(null, OndemandConstants.UI_PATH + "TryAgainBoostersPopover");
		((GameUIController)ui).ShowLevelFinished(false, 0, LoseType.NO_MORE_BALLS);
		Runner.Frames(20);
		LevelPopoverLandscape popover = (LevelPopoverLandscape)ui.levelPopover;
		Assert.Equal(Localization.Instance.Get("lose_break_pink"), popover.loseMessage.text);
		Assert.Equal(Localization.Instance.Get("try_again"), popover.continueText.text);
		Assert.True(popover.goalsLeft.activeSelf);
		popover.RetryButtonClicked();
		Runner.Frames(40);
		// After retry the level popover has shrunk to zero scale and the boosters popover,
		// registered above, is shown.
		Assert.Equal(Vector3.zero, popover.transform.localScale);
		Assert.True(Shown(((GameUIController)ui).tryAgainBoostersPopover));
	}

	[Fact]
	public void SettingsToggleMusicAndSound()
	{
		MapUIController map = Map();
		map.SettingsButtonClicked();
		Runner.Frames(5);
		SoundSettings[] toggles = map.settingsPopover.GetComponentsInChildren<SoundSettings>();
		toggles[0].TurnOnOffMusic();
		toggles[1].TurnOnOffSoundFX();
		Assert.Equal(1, PlayerPrefs.GetInt("MusicOff"));
		Assert.Equal(1, PlayerPrefs.GetInt("SoundFxOff"));
		Assert.True(toggles[0]._image.activeSelf && toggles[1]._image.activeSelf);
		toggles[0].TurnOnOffMusic();
		// Turning music back on deletes the pref rather than writing 0.
		Assert.False(PlayerPrefs.HasKey("MusicOff"));
		Assert.False(toggles[0]._image.activeSelf);
	}

	[Fact]
	public void GivingUpALevelAsksToConfirmThenLeaves()
	{
		Game(firstBall: false);
		ui.settingsPopover.Show(true);
		ui.settingsPopover.GiveUp();
		Runner.Frames(5);
		Assert.True(ui.alertsLoadingPopover.IsShowed);
		Assert.Equal(Localization.Instance.Get("exit_level"), ui.alertsLoadingPopover.infoText.text);
		// Confirming the alert leaves the level for the map scene.
		ui.alertsLoadingPopover.Close(true);
		Assert.True(SceneLoads(AppConfig.MAP_SCENE));
	}

	[Fact]
	public void AlertsShowMessagesConfirmationsAndTheDataConflictChoice()
	{
		Map();
		AlertsLoadingPopover alerts = ui.alertsLoadingPopover;
		int acks = 0;
		Messenger.Broadcast<string, Action>("ShowMessage", "first", () => acks++);
		Messenger.Broadcast<string, Action>("ShowMessage", "second", () => acks += 10);
		// Messages queue: the second shows only after the first closes, and each acknowledgement
		// runs whatever Close gets, so acks is 1 + 10 = 11.
		Runner.Frames(3);
		Assert.Equal("first", alerts.infoText.text);
		alerts.Close(true);
		Runner.Frames(10);
		Assert.Equal("second", alerts.infoText.text);
		alerts.Close(false);
		Assert.Equal(11, acks);
		Runner.Frames(10);
		Messenger.Broadcast<string, Action, Action>("ShowConfirmationMessage", "sure?", () => acks = -1, () => acks = -2);
		Runner.Frames(3);
		Assert.True(alerts.closeButton.activeSelf);
		// Closing with false runs the second action, leaving acks at -2.
		alerts.Close(false);
		Assert.Equal(-2, acks);
		Runner.Frames(10);
		bool? local = null;
		Messenger.Broadcast<FrozenUser, FrozenUser, Action<bool>>("ShowDataConflict", new FrozenUser { Coins = 7 }, new FrozenUser { Coins = 9 }, l => local = l);
		Runner.Frames(3);
		Assert.True(alerts.conflictPanel.activeSelf);
		Assert.Equal("7", alerts.localCoins.text);
		Assert.Equal("9", alerts.cloudCoins.text);
		// SelectData(false) passes false to the callback.
		alerts.SelectData(false);
		Assert.False(local);
	}

	[Fact]
	public void RoadblockUnlocksForCoinsOrFreeOnceItsWaitIsOver()
	{
		MapUIController map = Map();
		Prefab<RoadblockPopover>();
		// MaxLevel 14 with 100 coins: unlocking at the shown price of 90 leaves 10 coins and sets
		// the roadblock_1 pref to 1.
		User.MaxLevel = 14;
		User.Coins = 100;
		MapController.RefreshRoadblockInfo();
		int unlocks = 0;
		Messenger.AddListener("RoadblockUnlocked", () => unlocks++);
		RoadblockPedestal pedestal = Build<RoadblockPedestal>();
		Runner.Frame();
		Assert.True(pedestal.OnClick());
		Runner.Frames(5);
		Assert.True(Shown(map.roadblockPopover));
		Assert.Equal("90", map.roadblockPopover.priceText.text);
		map.roadblockPopover.UnlockRoadblockButtonClicked();
		Assert.Equal(10, User.Coins);
		Assert.Equal(1, User.GetIntProgressPref("roadblock_unlocked_roadblock_1", 0));
		Runner.Frames(60);
		User.SetIntProgressPref("roadblock_unlocked_roadblock_1", 0);
		// A wait that began 24 hours ago counts as over, so the popover shows the finished buttons
		// and the next unlock costs nothing: coins stay at 10 and unlocks reaches 2.
		User.SetIntProgressPref("RoadblockWaitTime", AppConfig.Instance.TotalSecondsFromBaseDate - 24 * 3600);
		MapController.RefreshRoadblockInfo();
		Messenger.Broadcast("UserInfoLoaded");
		Runner.Frames(5);
		Assert.True(Shown(map.roadblockPopover));
		Assert.True(map.roadblockPopover.finishedButtonsParent.activeSelf);
		map.roadblockPopover.UnlockRoadblockButtonClicked();
		Assert.Equal(10, User.Coins);
		Assert.Equal(2, unlocks);
	}

	[Fact]
	public void ExpiredBranchOffersItsReopeningForCoins()
	{
		MapUIController map = Map();
		Prefab<BranchUnlockedPopover>();
		Prefab<PurchaseUnlockBranchPopover>();
		User.MaxLevel = 10;
		User.Coins = 200;
		// Branch 10 unlocked 25 hours ago can no longer be played; showing its popover builds two
		// items but shows the purchase popover instead, and paying 150 of 200 coins leaves 50,
		// reopens the branch and unveils it.
		User.SetIntProgressPref("unlocked_time_branch_10", AppConfig.Instance.TotalSecondsFromBaseDate - 25 * 3600);
		int unveiled = 0;
		Messenger.AddListener<int>("UnveilBranch", b => unveiled = b);
		Assert.False(MapController.CanPlayBranch(10));
		map.ShowBranchUnlockedPopover(AppConfig.Instance.GetTreasure(10));
		Runner.Frames(10);
		Assert.Equal(2, map.branchUnlockedPopover.itemsParent.transform.childCount);
		Assert.False(Shown(map.branchUnlockedPopover));
		PurchaseUnlockBranchPopover purchase = map.purchaseUnlockBranchPopover;
		Assert.True(Shown(purchase));
		Assert.Equal("150", purchase.coinsQuantity.text);
		purchase.UnlockButtonClicked(false);
		Assert.Equal(50, User.Coins);
		Assert.True(MapController.CanPlayBranch(10));
		Assert.Equal(10, unveiled);
	}

	[Fact]
	public void TheWheelsFirstVisitSpinsOpensTheSilverChestAndLetsThePlayerBuyASpinAndLeave()
	{
		MapUIController map = Map();
		Prefab<OakenPopover>(o =>
		{
			o.WheelBorderMaterial = new Material();
			o.Panel = Node(o.transform);
			o.wheel = Node(o.Panel.transform);
			Node(o.Panel.transform);
			Node(o.Panel.transform);
			o.wheelSectionAngles = new[] { 0f, 30f, 60f, 120f, 180f, 240f };
			o.smallInterval = 30;
			o.bigInterval = 60;
			o.wheelSectionImages = new GameObject[6];
			o.wheelKeysImages = new GameObject[6];
			o.wheelKeyNumbers = new TextMeshProUGUI[6];
			for (int i = 0; i < 6; i++)
			{
				o.wheelSectionImages[i] = Node(o.wheel.transform, typeof(Image));
				o.wheelKeysImages[i] = Node(o.wheelSectionImages[i].transform, typeof(Image));
				o.wheelKeyNumbers[i] = Child<TextMeshProUGUI>(o.wheelSectionImages[i].transform);
			}
			o.WoodChest = Chest(o);
			o.SilverChest = Chest(o);
			o.GoldChest = Chest(o);
			foreach (string sign in new[] { "Wood", "Silver", "Gold" })
				foreach (string state in new[] { "LockedSign", "UnlockedSign" })
					o.GetType().GetField(sign + state).SetValue(o, Node(o.transform, typeof(TextMeshProUGUI)));
			o.SpinButton = Node(o.transform, typeof(CanvasGroup));
			o.Elements = Node(o.transform, typeof(Image));
			o.ElementImage = Node(o.transform, typeof(Image), typeof(Animator)).GetComponent<Image>();
			o.TimerText = Child<Text>(Node(o.transform).transform);
			o.oakenTutorial = Node(o.transform, typeof(Animator));
			o.oakenTutoAutoPos = Child<OakenTutoAutoPos>(o.transform);
		});
		// The first visit is the tutorial: the wheel can't be left until its spin has paid the silver chest, the only
		// one it opens, and the prize is collected.
		map.ShowOakenPopover();
		Runner.Frames(60);
		OakenPopover wheel = map.oakenPopover;
		// During the tutorial this hide doesn't close the wheel, and the spin is still available.
		wheel.HidePopover();
		Assert.True(WheelManager.Instance.SpinAvailable);
		wheel.Spin();
		// The spin pays 25 keys; opening the wood chest pays nothing and the silver one takes all
		// 25.
		Assert.Equal(25, User.Keys);
		Assert.False(WheelManager.Instance.SpinAvailable);
		Runner.Frames(600);
		wheel.OpenChest("wood");
		wheel.OpenChest("silver");
		Assert.Equal(0, User.Keys);
		Runner.Frames(300);
		Assert.True(wheel.CollectButton.activeSelf);
		Assert.NotEqual(string.Empty, wheel.WinText.text);
		wheel.Collect();
		Runner.Frames(60);
		// Collecting the prize still leaves the wheel open.
		Assert.True(Shown(wheel));

		// After it a spin can be bought, and the wheel closes.
		User.Coins = 20;
		wheel.BuySpin();
		// A bought spin costs all 20 coins and makes a spin available again.
		Assert.Equal(0, User.Coins);
		Assert.True(WheelManager.Instance.SpinAvailable);
		wheel.HidePopover();
		Runner.Frames(60);
		Assert.False(Shown(wheel));
	}

	static GameObject Chest(Component parent)
	{
		// Each chest is a Canvas and Animator node with a ParticleSystem child.
		GameObject chest = Node(parent.transform, typeof(Canvas), typeof(Animator));
		Node(chest.transform, typeof(ParticleSystem));
		return chest;
	}

	[Fact]
	public void InboxAcceptsSentLivesAndAnswersAskedOnes()
	{
		PlayerPrefs.SetInt(AgeGate.BIRTH_YEAR_PREFS_KEY, 1980);
		MapBoxController box = Map().boxController;
		FriendsWrote();
		Messenger.Broadcast("RefreshMessages");
		Runner.Frames(5);
		FacebookMessage[] cards = box.ScrollContent.GetComponentsInChildren<FacebookMessage>();
		// One card for each friend in FriendsWrote.
		Assert.Equal(2, cards.Length);
		foreach (FacebookMessage card in cards)
			card.AcceptButtonClicked();
		Runner.Frames(5);
		Answered();
		Messenger.Broadcast("RefreshMessages");
		Runner.Frame();
		Assert.Empty(box.ScrollContent.GetComponentsInChildren<FacebookMessage>());
	}

	[Fact]
	public void MessagesPopoverCountsAcceptsAndSendsLives()
	{
		Map();
		FriendsWrote();
		MessagesPopover messages = Build<MessagesPopover>(null, canvas);
		messages.Show();
		// Two notifications before answering, none after accepting and sending.
		Assert.Equal(2, messages.GetNotificationsNumber());
		messages.AcceptLives();
		messages.SendLives();
		Answered();
		Assert.Equal(0, messages.GetNotificationsNumber());
	}

	// Through the sign-in stand-in one friend sends the player a life and another asks for one; then the player signs in.
	static void FriendsWrote()
	{
		// Each friend signs in by the GAME_FB_USER pref and sends its request to "me"; lives are
		// set to 3 only after the player signs in as "me".
		FB.SentRequests.Clear();
		FB.Init();
		foreach (var (from, type) in new[] { ("giver", OGActionType.SEND), ("asker", OGActionType.ASKFOR) })
		{
			PlayerPrefs.SetString("GAME_FB_USER", from);
			FB.LogInWithReadPermissions();
			FB.AppRequest("", type, FrozenPeggleFacebookManager.LifeObjectType, new[] { "me" });
		}
		PlayerPrefs.SetString("GAME_FB_USER", "me");
		FB.LogInWithReadPermissions();
		LivesSystem.Instance.Lives = 3;
	}

	static void Answered()
	{
		// 3 lives plus the one from "giver" make 4; one life goes back to "asker", and the player
		// sends nothing to itself.
		Assert.Equal(4, LivesSystem.Instance.Lives);
		Assert.Single(FB.SentRequests, r => r.From == "me" && r.To.Single() == "asker" && r.ActionType == OGActionType.SEND);
		Assert.DoesNotContain(FB.SentRequests, r => r.To.Contains("me"));
	}

	[Fact]
	public void FeedbackOpenedFromTheSettingsKeepsTheDarkBackground()
	{
		MapUIController map = Map();
		Prefab<FeedbackPopover>();
		// A nonzero transition time makes overlay fades span frames, hence the 60-frame waits.
		Overlay.Instance.transitionTime = 0.3f;
		map.SettingsButtonClicked();
		Runner.Frames(60);
		map.ShowFeedbackPopoverSettings();
		Runner.Frames(60);
		Assert.True(Shown(map.feedbackPopover));
		Assert.True(Overlay.Instance.IsShowed);
	}

	[Fact]
	public void RateNotificationsFeedbackHowToPlayAndQuit()
	{
		MapUIController map = Map();
		Prefab<RateAppPopover>();
		Prefab<NotificationsPopover>();
		Prefab<FeedbackPopover>();
		Prefab<QuitPopover>();
		// MaxLevel 8 makes the rate popover allowed; once shown it is not allowed again.
		User.MaxLevel = 8;
		Assert.True(AppConfig.Instance.CanShowRatePopover());
		map.ShowRateAppPopover();
		Runner.Frames(5);
		Assert.True(Shown(map.rateAppPopover));
		Assert.False(AppConfig.Instance.CanShowRatePopover());
		map.rateAppPopover.RateApp();
		Assert.Equal(1, User.GetIntUserPref("UserRatedApp", 0));
		// Rating writes UserRatedApp and opens the store page, seen as an OpenURL line in the
		// debug log.
		Assert.Contains(Debug.Lines, l => l.StartsWith("Application.OpenURL: https://play.google.com/"));
		Runner.Frames(5);
		Assert.False(Shown(map.rateAppPopover));
		map.ShowNotificationsPopoverSettings();
		Runner.Frames(5);
		map.notificationsPopover.RegisterForNotifications();
		Assert.True(LocalNotificationManager.Instance.Registered());
		map.ShowFeedbackPopoverSettings();
		Runner.Frames(5);
		map.feedbackPopover.feedbackUrl = "https://feedback.example/";
		map.feedbackPopover.SendFeedback();
		Assert.Contains("Application.OpenURL: https://feedback.example/", Debug.Lines);
		Assert.Equal(FeedbackPopover.FeedbackMode.rateApp, map.feedbackPopover.feedbackMode);
		map.settingsPopover.Show(false);
		map.settingsPopover.ShowHowToPlayPopover();
		Runner.Frames(5);
		Assert.True(Shown(map.howToPlayPopover) && !Shown(map.settingsPopover));
		map.howToPlayPopover.Hide();
		Runner.Frames(5);
		Assert.True(Shown(map.settingsPopover) && !Shown(map.howToPlayPopover));
		map.settingsPopover.Hide();
		Runner.Frames(30);
		// Escape held for two frames with no popover open brings up the quit popover, and quitting
		// sets Runner.QuitRequested.
		Input.SetKey(KeyCode.Escape, true);
		Runner.Frames(2);
		Input.SetKey(KeyCode.Escape, false);
		Runner.Frames(5);
		Assert.True(Shown(map.quitPopover));
		map.quitPopover.QuitGame();
		Assert.True(Runner.QuitRequested);
	}
}
