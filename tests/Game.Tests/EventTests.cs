/*
 * Checks the timed events (weekend, progress and ranked): how they load from the local CDN, which
 * status each takes as time passes, and how their pedestals, popovers, chests and rewards behave.
 * Serve writes a file and points the game's S3_PREFIX setting at the folder, LoadConfig serves the
 * shipped config with a test's edits, and Prefab and Held build components inactive so their
 * fields are set before they wake; BundleTests uses these too. Each test serves the files, loads
 * the config, then the events, and only then builds the scene objects that read them. Time moves
 * through the unbiasedOffset preference, and saved progress lives in PlayerPrefs, so a reload
 * after destroying EventsManager reads what the previous step saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EventTests : GameTest
{
	// The level catalogue outlives the test: no weekend level stays selected.
	public override void Dispose()
	{
		Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
		base.Dispose();
	}

	// The CDN is a folder under the test's data path, reached through the code's own "S3_PREFIX" setting.
	internal static string Serve(string file, string text)
	{
		// Serve("Events/1.0.0/Events.json", …) writes
		// <persistentDataPath>/cdn/Development/Events/1.0.0/Events.json while the prefix points at
		// cdn/, so the game is expected to add Development/ after the prefix.
		string cdn = Path.Combine(Application.persistentDataPath, "cdn"), path = Path.Combine(cdn, "Development", file);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
		// AbsoluteUri turns the folder path into a file URI; the trailing slash lets the game
		// append its relative paths.
		PlayerPrefs.SetString("S3_PREFIX", new Uri(cdn).AbsoluteUri + "/");
		// The path is returned so a test can delete the file later, as the cached-copy test does.
		return path;
	}

	// The shipped config, served from the CDN with the test's changes.
	internal static void LoadConfig(Action<Dictionary<string, object>> edit = null)
	{
		// The shipped config is parsed with MiniJSON into a dictionary that the edit changes in
		// place before it is written back out.
		var config = (Dictionary<string, object>)Json.Deserialize(Resources.Load<TextAsset>("Config").text);
		edit?.Invoke(config);
		Serve("Config/1.0.0/Android/Config.json", Json.Serialize(config));
		Singleton<AppConfig>.Instance.LoadConfig();
		Assert.True(Runner.RunUntil(() => Singleton<AppConfig>.Instance.ConfigLoaded, 600));
	}

	// A prefab of the event bundles (the bundle stand-in finds a prefab by its name among the registered ones).
	internal static T Prefab<T>(string name, Action<T, Transform> fill) where T : Component
	{
		GameObject go = new GameObject(name);
		// Inactive while fill runs, so the component wakes with its fields set; it is active again
		// afterwards, so the registered object also lives in the scene.
		go.SetActive(false);
		T c = go.AddComponent<T>();
		fill(c, go.transform);
		Resources.Register(name, go);
		go.SetActive(true);
		return c;
	}

	// The event map scene's objects: overlay, sound, the popovers' parent and the UI controller.
	static EventMapUIController EventMap()
	{
		Program.MakeOverlay();
		Make<SoundManager>();
		new GameObject("Popovers");
		return Make<EventMapUIController>();
	}

	/// <summary>
	/// The $$ raw string makes {{…}} interpolate while single braces stay JSON. The weekend started
	/// an hour ago and ends in nine, so it is active, with three levels numbered 0 to 2 and the
	/// given checkpoints.
	/// </summary>
	static string Weekend(string checkpoints) => $$"""
		[{"type":"Weekend","id":"w","utcTime":true,"comingSoonTime":"{{At(-2)}}","initTime":"{{At(-1)}}","endTime":"{{At(9)}}",
		"prefabsAssetBundle":{"name":"weekend","version":1},"checkpoints":{{checkpoints}},"levels":{
		"W1":{"number":0,"type":0,"balls":9,"scores":[1,2,3],"extra":""},"W2":{"number":1,"type":1,"balls":9,"scores":[1,2,3],"extra":""},
		"W3":{"number":2,"type":0,"balls":9,"scores":[1,2,3],"extra":""} } }]
		""";

	static T[] Pedestals<T>(params int[] numbers) where T : EventPedestal => numbers.Select(n =>
	{
		GameObject go = new GameObject("Pedestal" + n);
		go.SetActive(false);
		T p = go.AddComponent<T>();
		p.number = n;
		// No click delay, so a click acts at once.
		p.clickDelay = 0f;
		p.nextLevelParticles = new GameObject("Next");
		go.SetActive(true);
		return p;
	}).ToArray();

	// The scene's walking player marker: it arrives at once.
	class Walker : EventUserIndicator
	{
		/// <summary>
		/// Both overrides report the move finished in the same call, so no animation time is
		/// needed.
		/// </summary>
		public override void StartAnimation(EventPedestal from, EventPedestal to) => eventScene.MoveIndicatorAnimationFinished(from, to);
		public override void ResumeAnimation(EventPedestal from, EventPedestal to) => eventScene.MoveIndicatorAnimationFinished(from, to);
	}

	static EventScene Scene()
	{
		GameObject go = new GameObject("EventScene");
		go.SetActive(false);
		EventScene scene = go.AddComponent<EventScene>();
		// The indicator is set before activation, so the scene sees it when it wakes.
		scene.userIndicator = go.AddComponent<Walker>();
		go.SetActive(true);
		return scene;
	}

	// The map's event icon, after its first frame.
	static EventIconMap Icon(bool ranked)
	{
		GameObject go = new GameObject("Icon");
		go.SetActive(false);
		EventIconMap icon = go.AddComponent<EventIconMap>();
		icon.rankedEvent = ranked;
		icon.counterText = Make<Text>("Counter", go.transform);
		go.SetActive(true);
		// Two frames let the icon write its counter before it is read.
		Runner.Frames(2);
		return icon;
	}

	/// <summary>
	/// Round-trip ISO format of the UTC time shifted by the given hours; negative values lie in the
	/// past.
	/// </summary>
	static string At(double hours) => DateTime.UtcNow.AddHours(hours).ToString("o");

	static EventsManager LoadEvents()
	{
		EventsManager events = Singleton<EventsManager>.Instance;
		events.LoadEvents();
		Assert.True(Runner.RunUntil(() => events.EventsLoaded, 600));
		return events;
	}

	[Fact]
	public void EventsFollowTheirDatesAndLoadFromTheCachedCopyWhenTheFileIsGone()
	{
		// Six events: old ended an hour ago, w starts in two hours, later starts in one, p runs
		// with a one-hour duration, done ended an hour ago, and r is running.
		string file = Serve("Events/1.0.0/Events.json", $$"""
			[{"type":"Weekend","id":"old","utcTime":true,"comingSoonTime":"{{At(-9)}}","initTime":"{{At(-8)}}","endTime":"{{At(-1)}}"},
			{"type":"Weekend","id":"w","utcTime":true,"comingSoonTime":"{{At(-1)}}","initTime":"{{At(2)}}","endTime":"{{At(9)}}"},
			{"type":"Progress","id":"later","utcTime":true,"initTime":"{{At(1)}}","endTime":"{{At(9)}}"},
			{"type":"Progress","id":"p","utcTime":true,"initTime":"{{At(-1)}}","endTime":"{{At(9)}}","duration":"01:00:00"},
			{"type":"Ranked","id":"done","utcTime":true,"initTime":"{{At(-9)}}","endTime":"{{At(-1)}}"},
			{"type":"Ranked","id":"r","utcTime":true,"initTime":"{{At(-1)}}","endTime":"{{At(9)}}"}]
			""");
		// Marks the ended ranked event done as played, which is why it shows up in the reward list
		// below.
		PlayerPrefs.SetInt("REPlayed_done", 1);
		LoadConfig();
		EventsManager events = LoadEvents();

		Assert.Equal(("w", EventFFF2Status.ComingSoon), (events.WeekendEvent.id, events.WeekendEvent.Status));
		Assert.Equal(("p", EventFFF2Status.Active), (events.ProgressEvent.id, events.ProgressEvent.Status));
		// r's time has begun, yet with no points it is expected to read ComingSoon; the three
		// points below make it Active.
		Assert.Equal(("r", EventFFF2Status.ComingSoon), (events.RankedEvent.id, events.RankedEvent.Status));
		Assert.Equal(new[] { "done" }, events.rankedEventRewards.Select(e => e.id));
		// later has no comingSoonTime, so before its start it reads NotStarted, unlike w.
		Assert.Equal(EventFFF2Status.NotStarted, events.Events.Find(e => e.id == "later").Status);
		// The counter shows the two hours left before w starts, read as 02:00 or, once a second
		// has gone by, 01:59.
		Assert.Matches("^(01:59|02:00):", Icon(false).counterText.text);
		events.RankedEvent.points = 3;
		Assert.Equal(EventFFF2Status.Active, events.RankedEvent.Status);

		// Two hours on: the weekend event runs, the progress event's hour from first sight is over.
		PlayerPrefs.SetInt("unbiasedOffset", 2 * 3600 + 60);
		Assert.Equal(EventFFF2Status.Active, events.WeekendEvent.Status);
		Assert.Equal(EventFFF2Status.Finished, events.ProgressEvent.Status);
		// Ten hours ahead is past every end: a weekend then reads Inactive while a ranked event
		// reads Finished.
		PlayerPrefs.SetInt("unbiasedOffset", 10 * 3600);
		Assert.Equal(EventFFF2Status.Inactive, events.WeekendEvent.Status);
		Assert.Equal(EventFFF2Status.Finished, events.RankedEvent.Status);
		PlayerPrefs.SetInt("unbiasedOffset", 0);

		// With the file gone and the manager destroyed, the next load can only come from the copy
		// cached by the first one.
		File.Delete(file);
		UnityEngine.Object.Destroy(events.gameObject);
		// Unity destroys objects at the end of the frame, so one frame passes before the reload.
		Runner.Frame();
		events = LoadEvents();
		Assert.Equal(6, events.Events.Count);
		Assert.Equal("w", events.WeekendEvent.id);
	}

	[Fact]
	public void AWeekendLevelOpensFromItsPedestalAndItsWinOpensTheNextOneAfterAReload()
	{
		// The weekend bundle holds the popover prefab that LevelPopover registers under the same
		// name.
		Serve("AssetBundle/1.0.0/Android/weekend", "ASSETBUNDLE\nLevelPopoverEventMap");
		Serve("Events/1.0.0/Events.json", Weekend("[]"));
		LoadConfig();
		EventsManager events = LoadEvents();
		EventMap();
		LevelPopover();
		EventPedestal[] pedestals = Pedestals<EventPedestal>(0, 1, 2);
		Runner.Frame();
		// Only level 0, the current one, shows next-level particles.
		Assert.Equal(new[] { true, false, false }, pedestals.Select(p => p.nextLevelParticles.activeSelf));

		pedestals[0].OnClick();
		LevelPopoverEventMap popover = null;
		Assert.True(Runner.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<LevelPopoverEventMap>()) != null && popover.IsShowed, 300));
		Assert.Same(events.WeekendEvent.levels[0], Level.Instance.SelectedLevel);
		// The popover names the level one-based, so level number 0 shows as 1.
		Assert.EndsWith(" 1", popover.levelName.text);

		// The level is won: the game scene saves the progress.
		GameObject game = new GameObject("Game");
		// Inactive, so the controller never starts; only its save is called.
		game.SetActive(false);
		game.AddComponent<GameController>().SaveProgress(false);
		UnityEngine.Object.Destroy(events.gameObject);
		Runner.Frame();
		events = LoadEvents();
		// After the reload the won level is closed and only the second is open.
		Assert.Equal(new[] { false, true, false }, events.WeekendEvent.levels.Select(l => l.IsAvailable()));
		// New pedestals after the reload read the saved progress.
		pedestals = Pedestals<EventPedestal>(0, 1, 2);
		Runner.Frame();
		Assert.Equal(new[] { false, true, false }, pedestals.Select(p => p.nextLevelParticles.activeSelf));
	}

	// The weekend level popover of the event bundle, with its texts, power-ups and goal image.
	static void LevelPopover(Action<LevelPopoverEventMap, Transform> more = null)
	{
		Prefab<LevelPopoverEventMap>("LevelPopoverEventMap", (p, t) =>
		{
			p.levelName = Make<Text>("Name", t);
			p.objetiveMessage = Make<Text>("Goal", t);
			p.preLevelPowerUps = Make<PreLevelPowerUps>("PowerUps", t);
			p.preLevelPowerUps.buttons = new Button[0];
			p.goalImage = Make<Image>("GoalImage", t);
			p.goalSprites = new GoalImageEntry[0];
			// The hook lets a test add parts before the prefab is activated and registered.
			more?.Invoke(p, t);
		});
	}

	// The popover's strip runs from the last checkpoint passed up to the next one, drawn anew at each show.
	[Fact]
	public void AWeekendLevelPopoverDrawsItsStripOnceAndOpensPastTheLastCheckpoint()
	{
		Serve("AssetBundle/1.0.0/Android/weekend", "ASSETBUNDLE\nLevelPopoverEventMap");
		Serve("Events/1.0.0/Events.json", Weekend("""[{"level":2,"prizes":{"Coins":50}}]"""));
		LoadConfig();
		EventsManager events = LoadEvents();
		EventMapUIController ui = EventMap();
		// An empty marker prefab fills all five strip slots.
		GameObject marker = Prefab<ObjectiveElement>("Marker", (m, t) => { }).gameObject;
		LevelPopover((p, t) =>
		{
			p.progressDrawer = Make<EventProgressDrawer>("Strip", t);
			p.progressDrawer.objectiveElement_BigLeft = p.progressDrawer.objectiveElement_BigCentre = p.progressDrawer.objectiveElement_BigRight = marker;
			p.progressDrawer.objectiveElement_SmallLeft = p.progressDrawer.objectiveElement_SmallCentre = marker;
		});
		LevelPopoverEventMap popover = null;
		ui.ShowEventLevelPopover(events.WeekendEvent.levels[0]);
		Assert.True(Runner.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<LevelPopoverEventMap>()) != null && popover.IsShowed, 300));
		// A second show while already showing must not draw the strip again.
		ui.ShowEventLevelPopover(events.WeekendEvent.levels[0]);
		Runner.Frame();
		// Levels 0 and 1, and the checkpoint at 2.
		Assert.Equal(3, popover.progressDrawer.transform.childCount);

		// Level 2 reached: no checkpoint is left ahead, and the popover still opens.
		popover.Deactivate();
		// Moved straight to the last level, past the only checkpoint.
		events.WeekendEvent.Progress.currentLevel = 2;
		ui.ShowEventLevelPopover(events.WeekendEvent.levels[2]);
		// Checked with no wait: with no checkpoint ahead, the popover opens at once.
		Assert.True(popover.IsShowed);
		Assert.EndsWith(" 3", popover.levelName.text);
	}

	[Fact]
	public void AReachedChestGrantsItsPrizesOnceAndALostLevelRestartsFromIt()
	{
		Serve("AssetBundle/1.0.0/Android/weekend", "ASSETBUNDLE\nCheckPointPopover");
		// Chests at level 1 for 50 coins and at level 3 for 70.
		Serve("Events/1.0.0/Events.json", Weekend("""[{"level":1,"prizes":{"Coins":50}},{"level":3,"prizes":{"Coins":70}}]"""));
		// The saved progress of event w stands on level 1, the first chest's level, with that
		// level won.
		PlayerPrefs.SetString("w_progress_Anonymous", """{"currentLevel":1,"levelWon":true}""");
		LoadConfig();
		EventsManager events = LoadEvents();
		EventMap();
		Prefab<CheckpointPopover>("CheckPointPopover", (p, t) => p.chestImages = new CheckpointPopover.CheckpointChestImage[0]);
		Pedestals<EventPedestal>(0, 1, 2);
		RewardPedestal chest = Pedestals<RewardPedestal>(1)[0];
		chest.animatorDelay = chest.popoverDelay = 0f;
		// Called by hand in place of the chest's animation event.
		chest.OpenAnimationFinished();
		Scene();
		int coins = Singleton<SaveManager>.Instance.User.Coins;

		CheckpointPopover popover = null;
		Assert.True(Runner.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<CheckpointPopover>()) != null && popover.IsShowed, 300));
		popover.CollectReward();
		// A second click after collecting must grant nothing more.
		chest.OnClick();
		Runner.Frames(60);
		Assert.False(popover.IsShowed);
		Assert.Equal(coins + 50, Singleton<SaveManager>.Instance.User.Coins);
		// Only the chest at 1 is recorded, the win flag is cleared, and the chest at 3 keeps the
		// event open.
		Assert.Equal(new[] { 1 }, events.WeekendEvent.Progress.checkpointsRewarded);
		Assert.False(events.WeekendEvent.Progress.levelWon);
		Assert.False(events.WeekendEvent.EventCompleted);

		// Level 1 is won, level 2 lost: the event map sends the player back to the chest's level.
		Level.Instance.SelectedLevel = events.WeekendEvent.levels[1];
		GameObject game = new GameObject("Game");
		game.SetActive(false);
		game.AddComponent<GameController>().SaveProgress(false);
		// The reset flag stands for the lost level 2 and is saved before the reload.
		events.WeekendEvent.Progress.resetProgress = true;
		events.WeekendEvent.Progress.Save();
		UnityEngine.Object.Destroy(events.gameObject);
		// The scene goes too, so the rebuilt one applies the reloaded progress.
		UnityEngine.Object.Destroy(EventScene.Instance.gameObject);
		Runner.Frame();
		events = LoadEvents();
		Scene();
		// The reset returns the player to level 1, the last chest reached, and only that level is
		// open.
		Assert.Equal(1, events.WeekendEvent.Progress.currentLevel);
		Assert.Equal(new[] { false, true, false }, events.WeekendEvent.levels.Select(l => l.IsAvailable()));
	}

	// A chest without an animator plays no animation whose event would end the wait.
	[Fact]
	public void AReachedChestWithoutAnimatorStillShowsItsPrizes()
	{
		Serve("AssetBundle/1.0.0/Android/weekend", "ASSETBUNDLE\nCheckPointPopover");
		Serve("Events/1.0.0/Events.json", Weekend("""[{"level":1,"prizes":{"Coins":50}}]"""));
		PlayerPrefs.SetString("w_progress_Anonymous", """{"currentLevel":1,"levelWon":true}""");
		LoadConfig();
		LoadEvents();
		EventMap();
		Prefab<CheckpointPopover>("CheckPointPopover", (p, t) => p.chestImages = new CheckpointPopover.CheckpointChestImage[0]);
		Pedestals<EventPedestal>(0, 1, 2);
		RewardPedestal chest = Pedestals<RewardPedestal>(1)[0];
		// Unlike the previous test, OpenAnimationFinished is never called here, so the popover
		// must come up without it.
		chest.animatorDelay = chest.popoverDelay = 0f;
		Scene();

		CheckpointPopover popover = null;
		Assert.True(Runner.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<CheckpointPopover>()) != null && popover.IsShowed, 300));
	}

	// The map scene's controllers, held still: only their instances are needed here.
	internal static T Held<T>() where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		// As in Unity, Awake still runs when the object is activated, while a disabled component
		// gets no OnEnable, Start or Update.
		go.AddComponent<T>().enabled = false;
		go.SetActive(true);
		return go.GetComponent<T>();
	}

	[Fact]
	public void AProgressEventKeepsTheCheckpointLevelsItPickedAndGrantsAReachedOneOnce()
	{
		Serve("Events/1.0.0/Events.json", $$"""
			[{"type":"Progress","id":"p","utcTime":true,"initTime":"{{At(-1)}}","endTime":"{{At(9)}}","rewardCandidates":[30,50,55,70],
			"checkpoints":[{"level":5,"prizes":{"Coins":50} },{"level":10,"prizes":{"Coins":70} }]}]
			""");
		LoadConfig();
		FrozenUser user = Singleton<SaveManager>.Instance.User;
		// With level 39 scored, Configure is expected to put the two checkpoints at candidates 50
		// and 70.
		user.SetScore(new Level.LevelIndex(39).CodifiedIndex, 100);
		EventsManager events = LoadEvents();
		events.ProgressEvent.Configure();
		Assert.Equal(new[] { 50, 70 }, events.ProgressEvent.checkpoints.Select(c => c.level));

		// Level 50 reached: the next map start keeps the levels picked.
		user.SetScore(new Level.LevelIndex(49).CodifiedIndex, 100);
		events.RefreshEvents();
		events.ProgressEvent.Configure();
		// After level 49 the picks must stay 50 and 70, not be chosen again.
		Assert.Equal(new[] { 50, 70 }, events.ProgressEvent.checkpoints.Select(c => c.level));
		Assert.True(MapController.WillGiveProgressEventReward);

		Held<MapController>();
		Make<SoundManager>();
		GameObject go = new GameObject("TreasureChest");
		go.SetActive(false);
		TreasureChestController chest = go.AddComponent<TreasureChestController>();
		chest.Treasure = new GameObject("Chest");
		chest.Message = Make<Text>("Message", go.transform);
		go.SetActive(true);
		ProgressEventPedestal pedestal = Make<ProgressEventPedestal>();
		pedestal.checkPoint = events.ProgressEvent.checkpoints[0];
		pedestal.openTime = 0f;
		GameObject levelButton = new GameObject("LevelButton");
		// Inactive, so its becoming active marks the end of the pedestal's opening.
		levelButton.SetActive(false);
		int coins = user.Coins;
		pedestal.Open(levelButton.transform);
		Assert.True(Runner.RunUntil(() => levelButton.activeSelf, 300));
		chest.Collect();
		// A second Collect must grant nothing: coins rise by 50 once.
		chest.Collect();
		Assert.Equal(coins + 50, user.Coins);
		Assert.Equal(new[] { 50 }, events.ProgressEvent.Progress.checkpointsRewarded);
		Assert.False(MapController.WillGiveProgressEventReward);
	}

	[Fact]
	public void AFinishedRankedEventOpensItsRewardsFromTheIconGrantsThePrizesOfTheRankAndEnds()
	{
		using GameServer server = new GameServer();
		server.Start();
		Serve("AssetBundle/1.0.0/Android/ranked", "ASSETBUNDLE\nRewardsPopover");
		Serve("Events/1.0.0/Events.json", $$"""
			[{"type":"Ranked","id":"r","utcTime":true,"initTime":"{{At(-9)}}","endTime":"{{At(1.5)}}","levelsPerLeague":20,"groupsPerFile":1,"maxGroupItems":20,
			"rewardsText":"xxx:yyy","prefabsAssetBundle":{"name":"ranked","version":1},
			"checkpoints":[{"level":1,"prizes":{"Coins":500} },{"level":3,"prizes":{"Coins":100} },{"level":20,"prizes":{"Coins":10} }]}]
			""");
		LoadConfig();
		EventsManager events = LoadEvents();
		RankedEvent ranked = events.RankedEvent;
		// -2 marks that no group has come back yet.
		int group = -2;
		Singleton<RankedEventsAPI>.Instance.RankedEventRegisterUser("rival", "r", 0, 300, 20, (e, g) => { });
		// The player registers with 200 after a rival registered with 300.
		ranked.RegisterUser(200, (e, g) => group = g);
		Assert.True(Runner.RunUntil(() => group != -2, 600));
		Assert.Equal(EventFFF2Status.Active, ranked.Status);

		EventMap();
		Held<MapUIController>();
		Prefab<RERewardsPopover>("RewardsPopover", (p, t) =>
		{
			p.elements = p.loading = p.error = p.premiumRewards = p.normalRewards = new GameObject("Part");
			p.desc = Make<Text>("Desc", t);
			GameObject item = new GameObject("Item", typeof(RectTransform));
			item.transform.SetParent(t, false);
			p.rewardItem = item.AddComponent<UserPropertyItem>();
			p.rewardItem.icons = new GameObject[0];
			p.rewardItem.animator = item.AddComponent<Animator>();
			p.rewardItem.quantityText = item.AddComponent<TMPro.TextMeshProUGUI>();
		});
		EventIconMap icon = Icon(true);
		// The counter shows the hour and a half until the end, as 01:30 or, a second later, 01:29.
		Assert.Matches("^01:(29|30):", icon.counterText.text);

		// The event's end passes while the map is open.
		PlayerPrefs.SetInt("unbiasedOffset", 2 * 3600);
		RERewardsPopover popover = null;
		Assert.True(Runner.RunUntil(() => (popover = UnityEngine.Object.FindObjectOfType<RERewardsPopover>()) != null && popover.desc.text != "", 600));
		Assert.False(icon.gameObject.activeSelf);
		// The description is expected to end in 2:200, made from the rewards text xxx:yyy.
		Assert.EndsWith("2:200", popover.desc.text);
		int coins = Singleton<SaveManager>.Instance.User.Coins;
		popover.ClosePopover();
		Assert.True(Runner.RunUntil(() => !popover.IsShowed, 300));
		// Closing grants 100 coins, the prize of the checkpoint at 3, not the 500 at 1.
		Assert.Equal(coins + 100, Singleton<SaveManager>.Instance.User.Coins);
		Assert.False(ranked.played);
		Assert.Empty(events.rankedEventRewards);
		// Once its rewards are given, the played flag is cleared, the reward list emptied and the
		// ranked event dropped.
		Assert.Null(events.RankedEvent);
	}
}
