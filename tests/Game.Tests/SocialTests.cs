/*
 * Tests sign-in, friend requests, flowers, leaderboards, ranked events and the messages popover
 * against a local GameServer on port 8089 and the test Facebook SDK. The SDK's static session,
 * SentRequests and GraphCalls are cleared around each test. Start repeats a boot by resetting the
 * world before loading config, events, sign-in and the saved user. LogIn runs frames until the
 * saved user has switched and finished saving. Build and Fill make prefab-like components by
 * creating a child for each empty serialized reference, and Picker assembles the map UI with the
 * friend-request popover. As switches which player the SDK acts for, so one player's requests can
 * be read by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using ElmeNex.Interfaces.Facebook;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SocialTests : GameTest
{
	public SocialTests()
	{
		// The SDK session and its recorded requests and Graph calls are static, so each test
		// starts with none of them.
		FB.LogOut();
		FB.SentRequests.Clear();
		FB.GraphCalls.Clear();
	}

	// The flower senders are read from the saved user once a run; the next test's user is another.
	public override void Dispose()
	{
		FB.LogOut();
		// The field is private and static, so it is reset through reflection before the base
		// disposal.
		typeof(FlowersSenders).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		base.Dispose();
	}

	// One start of the game as the boot joins it: config, events, sign-in, saved user.
	static void Start()
	{
		// The world and all Messenger listeners are emptied first, so nothing from the previous
		// start reacts to the loads that follow. The saved user is read last.
		Runner.Reset();
		Messenger.Cleanup();
		CoreTests.LoadConfig();
		EventsManager.Instance.LoadEvents();
		FrozenPeggleFacebookManager.Init();
		SaveManager.Instance.Init();
	}

	static void LogIn(string id)
	{
		// GAME_FB_USER names the account the login signs into. The wait, at most 600 frames, ends
		// only once the saved user has that id, its info is loaded and no save is running.
		PlayerPrefs.SetString("GAME_FB_USER", id);
		FrozenPeggleFacebookManager.Login();
		Assert.True(Runner.RunUntil(() => SaveManager.Instance.User.FBUserID == id && SaveManager.Instance.UserInfoLoaded && !SaveManager.Instance.IsSaving, 600));
	}

	[Fact]
	public void LoginSwitchesTheSavedUserAutoLoginComesBackAndLogoutStopsIt()
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			Assert.Equal("Anonymous", SaveManager.Instance.User.FBUserID);
			LogIn("fb1");
			// After the first login, the id is stored under UserId, automatic login is on and the
			// server has received the user.
			Assert.Equal("fb1", PlayerPrefs.GetString("UserId"));
			Assert.True(FrozenPeggleFacebookManager.AutoLogin);
			Assert.True(server.Users.ContainsKey("fb1"));

			// The next start: the SDK holds no session of its own, the game logs in by itself.
			FB.LogOut();
			Start();
			Assert.Equal("fb1", SaveManager.Instance.User.FBUserID);
			// The saved user's id returns at once, but its info loads only when the automatic
			// login completes.
			Assert.False(SaveManager.Instance.UserInfoLoaded);
			Assert.True(Runner.RunUntil(() => SaveManager.Instance.UserInfoLoaded, 600));
			Assert.True(FB.IsLoggedIn);

			// After Logout, the next start loads the user at once and does not sign in again, even
			// after 30 frames.
			FrozenPeggleFacebookManager.Logout();
			Assert.False(FB.IsLoggedIn);
			Start();
			Assert.True(SaveManager.Instance.UserInfoLoaded);
			Runner.Frames(30);
			Assert.False(FB.IsLoggedIn);
		}
	}

	// The prefab's part: each empty reference the code reads gets a child of its type (objects with two children, as tabs have).
	static T Fill<T>(T c) where T : Component
	{
		// Walks the component's class and each base class up to MonoBehaviour, taking only fields
		// that class declares, so inherited references are filled too.
		for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				// Skips a field that is private without SerializeField, already holds an object,
				// or is neither GameObject nor a concrete Component. Popover fields are skipped
				// too, so those stay null unless a test assigns them.
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.GetValue(c) as UnityEngine.Object != null || ft != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || typeof(Popover).IsAssignableFrom(ft)))
					continue;
				GameObject go = new GameObject(f.Name);
				go.transform.SetParent(c.transform, false);
				if (ft == typeof(GameObject))
				{
					new GameObject("On").transform.SetParent(go.transform, false);
					new GameObject("Off").transform.SetParent(go.transform, false);
				}
				// A Transform field takes the new child's own transform, since Unity cannot add a
				// Transform as a component. Any other type is added to the child.
				f.SetValue(c, ft == typeof(GameObject) ? go : ft == typeof(Transform) ? go.transform : (object)go.AddComponent(ft));
			}
		return c;
	}

	static T Build<T>(Action<T> set = null, bool active = true) where T : Component
	{
		// The object stays inactive while set runs and Fill adds children, so the component wakes
		// with every reference in place. With active false, it remains an inactive template.
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		set?.Invoke(c);
		Fill(c);
		go.SetActive(active);
		return c;
	}

	// Friends as the SDK's friends answer would have listed them.
	static void Friends(params FacebookUser[] friends)
	{
		// The handler runs each time friends info is received and sets the lists through their
		// property setters by reflection. Players of the app go to UserFriends, everyone else to
		// UserInvitableFriends.
		FacebookManager.Instance.OnFriendsInfoReceivedEvent += () =>
		{
			typeof(FacebookManager).GetProperty("UserFriends").SetValue(FacebookManager.Instance, friends.Where(f => f.IsAppFriend).ToList());
			typeof(FacebookManager).GetProperty("UserInvitableFriends").SetValue(FacebookManager.Instance, friends.Where(f => !f.IsAppFriend).ToList());
		};
	}

	static T Prefab<T>(string path) where T : Component
	{
		// Built inactive and registered under the path, so code that loads that resource gets this
		// object.
		T c = Build<T>(null, false);
		Resources.Register(path, c.gameObject);
		return c;
	}

	// A failed automatic login at the next start still lets the boot go on with the saved user.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AFailedAutoLoginStillLoadsTheSavedUser(bool cancelled)
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			LogIn("fb1");
		}
		FB.LogOut();
		if (cancelled)
			PlayerPrefs.DeleteKey("GAME_FB_USER");
		Start();
		Assert.True(Runner.RunUntil(() => SaveManager.Instance.UserInfoLoaded, 600));
		Assert.Equal("fb1", SaveManager.Instance.User.FBUserID);
		Assert.False(FB.IsLoggedIn);
		// The server's failure also turns the automatic login off.
		Assert.Equal(cancelled, FrozenPeggleFacebookManager.AutoLogin);
	}

	// The scene parts the friend picker reaches: overlay, sound, the map's UI controller (its own start left out) with its loading
	// popover and the picker's popover.
	static FacebookRequestsList Picker()
	{
		Program.MakeOverlay();
		Build<SoundManager>();
		FacebookRequestsList list = null;
		GameObject ui = new GameObject("UI");
		ui.SetActive(false);
		MapUIController u = ui.AddComponent<MapUIController>();
		u.enabled = false;
		u.alertsLoadingPopover = Build<AlertsLoadingPopover>(null, false);
		// list is assigned inside the set callback, which Build runs before activation, so it is
		// filled and non-null when the row prefab is attached below.
		u.facebookRequestsPopover = Build<FacebookRequestsPopover>(p => list = Fill(p.gameObject.AddComponent<FacebookRequestsList>()));
		list.FB_FriendUI_Prefab = Build<FBFriendProxy>(null, false).gameObject;
		ui.SetActive(true);
		return list;
	}

	static FacebookMessage Message(FacebookObject type, OGActionType action, FacebookRequestData[] requests)
	{
		// Builds a message with the given object and action types, hands it the requests and
		// presses accept at once; callers then read its Text.
		FacebookMessage message = Build<FacebookMessage>(m =>
		{
			m.objectType = type;
			m.actionType = action;
		});
		message.Requests = requests;
		message.AcceptButtonClicked();
		return message;
	}

	static FacebookRequestData[] Requests(Action<Action<FacebookRequestData[]>, bool> get)
	{
		// Passes a callback that stores the result, plus true. The value is read right after the
		// call, so it is non-null only if the getter answers synchronously.
		FacebookRequestData[] requests = null;
		get(r => requests = r, true);
		return requests;
	}

	// Another player's device: the SDK signed in as them.
	static void As(string id)
	{
		PlayerPrefs.SetString("GAME_FB_USER", id);
		// The login is not waited for, so tests call As right before acting as that player.
		FB.LogInWithReadPermissions();
	}

	/// <summary>
	/// A null type matches requests with no action type, which is how the invites below are found.
	/// </summary>
	static IEnumerable<AppRequestRecord> Sent(string from, OGActionType? type) => FB.SentRequests.Where(r => r.From == from && r.ActionType == type);

	[Fact]
	public void FriendPickerSendsAndAsksForLivesAndInvitesOnlyFriendsWhoDontPlay()
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			// f1 plays the game and f2 does not, so only f2 can be invited.
			Friends(new FacebookUser { FBUserID = "f1", Name = "Ann A", FirstName = "Ann", IsAppFriend = true }, new FacebookUser { FBUserID = "f2", Name = "Bo B", FirstName = "Bo" });
			LogIn("me");
			FacebookRequestsList list = Picker();
			// Configures the picker for a lives request of the given kind, shows the popover and
			// runs two frames so the rows are built.
			Action<ActionType> open = action =>
			{
				list.SetListConfiguration(action, FacebookObject.LIVE);
				UIController.Instance.facebookRequestsPopover.Show();
				Runner.Frames(2);
			};
			open(ActionType.SEND);
			// With nobody selected, nothing is sent.
			list.SendRequest();
			Assert.Empty(FB.SentRequests);
			FBFriendProxy[] rows = list.GetComponentsInChildren<FBFriendProxy>(true);
			Assert.Equal(new[] { "Ann A", "Bo B" }, rows.Select(r => r.NameText.text));
			rows[0].OnSelect(true);
			list.SendRequest();
			// The selected row's friend is the single recipient of a SEND request from me.
			Assert.Equal("f1", Sent("me", OGActionType.SEND).Single().To.Single());
			// The selection stays for the next request.
			open(ActionType.ASK_FOR);
			list.SendRequest();
			// Asking reuses the earlier selection and goes out as ASKFOR with the life object id.
			// No untyped request has been sent yet.
			Assert.Equal(FrozenPeggleFacebookManager.LifeObjectType, Sent("me", OGActionType.ASKFOR).Single().ObjectId);
			Assert.Empty(Sent("me", null));

			open(ActionType.INVITE);
			// The invite list holds only the friend who does not play.
			rows = list.GetComponentsInChildren<FBFriendProxy>(true);
			Assert.Equal("Bo B", rows.Single().NameText.text);
			rows[0].OnSelect(true);
			list.SendRequest();
			Assert.Equal("f2", Sent("me", null).Single().To.Single());
		}
	}

	[Fact]
	public void FlowersAskedAtTheRoadblockComeFromAFriendAndEachShortensTheWaitByAThird()
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			Friends(new FacebookUser { FBUserID = "f1", Name = "Ann A", FirstName = "Ann", IsAppFriend = true });
			LogIn("me");
			FacebookRequestsList list = Picker();
			Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
			new GameObject("RoadblockPopoverCanvas");
			Prefab<RoadblockPopover>(OndemandConstants.UI_PATH + "RoadblockPopover");
			// A score on the level at index 13 raises MaxLevel to 14. RefreshRoadblockInfo and the
			// pedestal then start the wait, stored in RoadblockWaitTime within 5 of the current
			// TotalSecondsFromBaseDate.
			SaveManager.Instance.User.SetScore(new Level.LevelIndex(13, 0).CodifiedIndex, 1000);
			Assert.Equal(14, SaveManager.Instance.User.MaxLevel);
			MapController.RefreshRoadblockInfo();
			Build<RoadblockPedestal>();
			Runner.Frames(2);
			int start = SaveManager.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1);
			Assert.Equal(AppConfig.Instance.TotalSecondsFromBaseDate, start, 5f);

			RoadblockPopover roadblock = MapUIController.Instance.roadblockPopover;
			// Asking for flowers opens the picker titled "Ask for flowers". The single friend is
			// selected, and an ASKFOR request with the flower object id is sent.
			roadblock.AskFlowersButtonClicked();
			Runner.Frames(2);
			Assert.Equal("Ask for flowers", list.title.text);
			list.GetComponentsInChildren<FBFriendProxy>(true).Single().OnSelect(true);
			list.SendRequest();
			Assert.Equal(FrozenPeggleFacebookManager.FlowerObjectType, Sent("me", OGActionType.ASKFOR).Single().ObjectId);

			As("f1");
			// As f1, the ask reads as a flower request. Accepting it removes my ASKFOR request
			// from the recorded ones.
			Assert.Equal("User asks you for a flower.", Message(FacebookObject.FLOWER, OGActionType.ASKFOR, Requests(FrozenPeggleFacebookManager.GetFlowersRequests)).Text.text);
			Assert.Empty(Sent("me", OGActionType.ASKFOR));
			As("me");
			string[] senders = null;
			Messenger.AddListener<string[]>("FlowersReceived", s => senders = s);
			Message(FacebookObject.FLOWER, OGActionType.SEND, Requests(FrozenPeggleFacebookManager.GetPendingFlowers));
			// Each flower cuts the wait by a third of a day: start - 86400 / 3 = start - 28800.
			// FlowersReceived reports f1 as the sender.
			Assert.Equal(start - 24 * 3600 / 3, SaveManager.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1));
			Assert.Equal(new[] { "f1" }, senders);
			// After five frames, the roadblock popover is shown with its first sender slot active,
			// and f1 is stored as a sender for roadblock_1.
			Runner.Frames(5);
			Assert.True(roadblock.IsShowed);
			Assert.True(roadblock.flowerSender1.activeSelf);
			Assert.True(FlowersSenders.ContainsId("roadblock_1", "f1"));

			// A second flower from the same friend for this roadblock is dropped and deleted.
			As("f1");
			FrozenPeggleFacebookManager.SendFlowers(new List<FacebookUser> { new FacebookUser { FBUserID = "me" } });
			As("me");
			Assert.Empty(Requests(FrozenPeggleFacebookManager.GetPendingFlowers));
			Assert.Empty(FB.SentRequests);
		}
	}

	[Fact]
	public void LeaderboardRanksFriendsFromTheServerAndABeatenFriendIsReportedAndShared()
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			int level = Level.Instance.GetLevel(1).codifiedIndex;
			// Posts scores for three users on level 1 straight to the server, with Progress
			// written as level,score pairs each ending in ';'.
			using (var http = new HttpClient())
				foreach (var (id, score) in new[] { ("f1", 9000), ("f2", 3000), ("f3", 7000) })
					http.PostAsync("http://127.0.0.1:8089/user/save", new StringContent("{\"FBUserID\":\"" + id + "\",\"Progress\":\"" + level + "," + score + ";\"}")).Result.EnsureSuccessStatusCode();
			// f3 plays but is no friend of the player.
			Friends(new FacebookUser { FBUserID = "f1", FirstName = "Ann", IsAppFriend = true }, new FacebookUser { FBUserID = "f2", FirstName = "Bo", IsAppFriend = true });
			SaveManager.Instance.User.SetScore(level, 5000);
			Leaderboard board = Leaderboard.Instance;
			bool loaded = false;
			Messenger.AddListener("LeaderboardLoaded", () => loaded = true);
			LogIn("me");
			// Once LeaderboardLoaded fires, the ranking holds friends and the player, highest
			// score first: 9000, 5000, 3000.
			Assert.True(Runner.RunUntil(() => loaded, 600));
			List<LeaderboardElement> rows = null;
			board.GetLeaderboardByLevel(level, r => rows = r);
			Assert.Equal(new[] { "Ann:9000", "User:5000", "Bo:3000" }, rows.Select(r => r.FirstName + ":" + r.Score));
			// f1's posted progress has only level 1, and GetMaxLevel reports 1.
			Assert.Equal(1, board.GetMaxLevel("f1"));

			// The level popover's ranking at the start of the level and after a won game with a new best.
			GameObject ui = new GameObject("UI");
			ui.SetActive(false);
			ui.AddComponent<UIController>().levelPopover = Build<LevelPopoverLandscape>(null, false);
			ui.SetActive(true);
			LeaderboardUI ranking = Build<LeaderboardUI>(l => l.leaderboardElement = Build<LeaderboardElementUI>(null, false).gameObject);
			Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
			ranking.Load(level);
			Assert.Equal(3, ranking.content.childCount);
			// A new best of 9500 saved with 3 stars, plus a won game, lets LoadEndLevelLeaderboard
			// place the player above f1.
			Level.Instance.SelectedLevel.maxScore = 9500;
			Level.Instance.SaveLevelData(3);
			// The private static won flag is set through reflection and cleared in finally, so a
			// throwing call cannot leave it set for later tests.
			typeof(GameMode).GetField("_gameWon", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			try
			{
				ranking.LoadEndLevelLeaderboard();
			}
			finally
			{
				typeof(GameMode).GetField("_gameWon", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			}
			FriendBeatenData beaten = board.FriendBeatenData;
			// After the win, the player is first with 9500 and f1 second with 9000.
			Assert.Equal((1, 2, "f1", 9500, 9000), (beaten.PlayerNewPos, beaten.FriendNewPos, beaten.Friend.FBUserID, beaten.Player.Score, beaten.Friend.Score));

			FriendBeatenPopover popover = Build<FriendBeatenPopover>();
			popover.Show(beaten);
			Assert.Equal("Ann", popover.friendName.text);
			popover.Hide(true);
			FrozenPeggleFacebookManager.ShareLevelCompleted(1, 3, false);
			// The POST Graph calls are, in order, the beat story (naming f1 and level 1,
			// explicitly shared) and the completed-level story (level 1, 3 stars, no share flag).
			// Publishing adds publish_actions to the token.
			GraphCall[] stories = FB.GraphCalls.Where(c => c.Method == Facebook.Unity.HttpMethod.POST).ToArray();
			Assert.Equal(new[] { FrozenPeggleFacebookManager.BeatStoryCode, FrozenPeggleFacebookManager.CompleteLevelStoryCode }, stories.Select(c => c.Query));
			Assert.Equal(("f1", "1", "true"), (stories[0].FormData["profile"], stories[0].FormData["level"], stories[0].FormData["fb:explicitly_shared"]));
			Assert.Equal(("1", "3", false), (stories[1].FormData["levelnumber"], stories[1].FormData["stars"], stories[1].FormData.ContainsKey("fb:explicitly_shared")));
			Assert.Contains("publish_actions", AccessToken.CurrentAccessToken.Permissions);

			// Signed out, the ranking holds the player alone.
			FrozenPeggleFacebookManager.Logout();
			board.GetLeaderboardByLevel(level, r => rows = r);
			// Signed out, only the player's own row remains.
			Assert.Equal(SaveManager.Instance.User.FBUserID, rows.Single().FBUserID);
		}
	}

	[Fact]
	public void RankedEventRegistersThePlayerAddsTheScoreAndRanksThePlayerAmongTheServersScores()
	{
		CoreTests.LoadConfig();
		// The event's window runs from an hour ago to 100 hours ahead, so it brackets the current
		// time.
		RankedEvent ranked = new RankedEvent { id = "re1", levelsPerLeague = 20, groupsPerFile = 2, maxGroupItems = 50, initTime = DateTime.Now.AddHours(-1), endTime = DateTime.Now.AddHours(100) };
		BackendResponse.BackendErrorResponse error = null;
		bool done = false;
		Action<BackendResponse.BackendErrorResponse, int> answer = (e, n) => { error = e; done = true; };
		// wait runs frames until a callback sets done, then resets done to false for the next
		// call. The !(done = false) part is always true, so the result is just whether the
		// callback came within 600 frames.
		Func<bool> wait = () => Runner.RunUntil(() => done, 600) && !(done = false);
		// Without the server the player stays unregistered, so the next win registers again.
		ranked.RegisterUser(6, answer);
		Assert.True(wait());
		Assert.NotNull(error);
		Assert.Equal((-1, -1, false, true), (ranked.eventGroup, ranked.points, ranked.played, ranked.registeringUserError));

		using (var server = new GameServer(8089))
		{
			server.Start();
			// Users a and b register in group 0 with 20 and 5 points before the player.
			foreach (var (user, points) in new[] { ("a", 20), ("b", 5) })
			{
				RankedEventsAPI.Instance.RankedEventRegisterUser(user, "re1", 0, points, 50, answer);
				Assert.True(wait());
			}
			// The player registers with 6 and then adds 3. Group is 0, points are 9 both locally
			// and in the server's total, and played is set.
			ranked.RegisterUser(6, answer);
			Assert.True(wait());
			int total = 0;
			ranked.UpdateScore(3, (e, n) => { total = n; done = true; });
			Assert.True(wait());
			Assert.Equal((0, 9, 9, true), (ranked.eventGroup, ranked.points, total, ranked.played));

			// Points the server holds beyond the local ones (another device) are taken.
			RankedEventsAPI.Instance.RankedEventUpdateScore(ranked.userID, "re1", 0, 0, 10, answer);
			Assert.True(wait());
			string[] ranking = null;
			ranked.GetScores((e, r) => { ranking = r; done = true; }, true);
			Assert.True(wait());
			// The ranking is sorted by points: a with 20, then the player with 19. It has 23
			// entries, b among them.
			Assert.Equal(new[] { "a:20", ranked.userID + ":19" }, ranking.Take(2));
			Assert.Contains("b:5", ranking);
			Assert.Equal(23, ranking.Length);
			Assert.Equal(19, ranked.points);
		}
	}

	[Fact]
	public void MessagesPopoverAcceptsTheLivesFriendsSentAndSendsTheAskedOnes()
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			Start();
			LogIn("me");
			// f1 and f2 send me lives and f3 asks me for one, each while the SDK acts as that
			// player.
			var me = new List<FacebookUser> { new FacebookUser { FBUserID = "me" } };
			As("f1");
			FrozenPeggleFacebookManager.SendLives(me);
			As("f2");
			FrozenPeggleFacebookManager.SendLives(me);
			As("f3");
			FrozenPeggleFacebookManager.AskForLives(me);
			As("me");
			LivesSystem.Instance.Lives = 2;
			// Both avatar arrays are empty, so the popover has no avatar slots to fill.
			MessagesPopover popover = Build<MessagesPopover>(p => p.pendingLivesFriends = p.livesRequestsFriends = new FacebookFriendAvatarImage[0]);
			popover.Show();
			// Three notifications: the two received lives and the one ask.
			Assert.Equal(3, popover.GetNotificationsNumber());
			Assert.Equal("User f1 and 1 other friend sent you lives!", popover.pendingLivesText.text);
			Assert.Equal("User f3 asks you for a life.", popover.livesRequestsText.text);

			// Accepting adds both received lives, 2 + 2 = 4. Sending answers f3's ask with one
			// SEND to f3, and no request goes back to me.
			popover.AcceptLives();
			popover.SendLives();
			Assert.Equal(4, LivesSystem.Instance.Lives);
			Assert.Equal(0, popover.GetNotificationsNumber());
			Assert.Equal("f3", Sent("me", OGActionType.SEND).Single().To.Single());
			Assert.DoesNotContain(FB.SentRequests, r => r.To.Contains("me"));
		}
	}
}
