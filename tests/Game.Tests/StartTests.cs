/*
 * Tests start-up and saved state: the boot against a server serving the shipped files, the cached
 * config and its hash check, the user save and its tamper check, lives, power-ups, level
 * availability, and the merge of local and server users after a login. The constructor clears the
 * SDK session and Level's static catalogue, so each test begins like a fresh launch. Restart
 * repeats the session part of a start by emptying the world and reading the saved user again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
	// A fresh launch: no sign-in session and no level catalogue yet (both are static and outlive the world).
	public StartTests()
	{
		FB.LogOut();
		// Level's catalogue sits in a private static field, so reflection clears it to keep it
		// from carrying over from an earlier test.
		typeof(Level).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public override void Dispose()
	{
		FB.LogOut();
		base.Dispose();
	}

	// A new session: the world is emptied and the saved user is read again.
	static void Restart()
	{
		Runner.Reset();
		Messenger.Cleanup();
		SaveManager.Instance.Init();
	}

	// The start as host/Program.cs runs it, with the server stand-in serving its shipped folder plus the config of the
	// player's segment.
	internal static void Boot(string dataPath, string segmentConfig = null)
	{
		// Copies every file under the s3 folder beside the test binaries into s3 under the data
		// path, keeping relative paths. The server serves that copy, where a segment config can be
		// added.
		string folder = Path.Combine(dataPath, "s3");
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "s3"), "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(folder, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "s3"), file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		if (segmentConfig != null)
		{
			// The segment config goes under Development/Config/1.0.0/Android, named after segment
			// 5, which matches the ActualSegment stored next.
			Directory.CreateDirectory(Path.Combine(folder, "Development", "Config", "1.0.0", "Android"));
			File.WriteAllText(Path.Combine(folder, "Development", "Config", "1.0.0", "Android", "Config_" + (Segment)5 + ".json"), segmentConfig);
		}
		PlayerPrefs.SetInt("ActualSegment", 5);
		using (GameServer server = new GameServer(8089, folder))
		{
			server.Start();
			// Program.Boot must report success within its limit of 3000, and the server is
			// disposed once the boot returns.
			Assert.True(Program.Boot(server, 3000));
		}
	}

	[Theory]
	[InlineData("\"rateCoinsReward\": 77", 77)]
	[InlineData("<html>", 20)]
	public void BootLoadsTheServedConfigAndEventsAndAsksForTheNextSceneAndANonJsonConfigFallsBack(string served, int rateReward)
	{
		string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.json"));
		// The JSON case changes rateCoinsReward from 20 to 77 in the bundled config. The "<html>"
		// case serves a non-JSON body, after which the bundled 20 is expected.
		Boot(dataPath, served.StartsWith("<") ? served : config.Replace("\"rateCoinsReward\": 20", served));

		// A first run goes straight to the game scene.
		Assert.Equal(AppConfig.GAME_SCENE, SceneManager.GetActiveScene().name);
		Assert.Equal(rateReward, AppConfig.Instance.RateCoinsReward);
		Assert.True(SaveManager.Instance.UserInfoLoaded);
		EventsManager events = EventsManager.Instance;
		// All three events are loaded with their ids, and no logged line may start with Exception.
		Assert.Equal(new[] { "weekend", "progress", "ranked" }, new[] { events.WeekendEvent.id, events.ProgressEvent.id, events.RankedEvent.id });
		Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("Exception"));
	}

	[Theory]
	[InlineData(true, 77)]
	[InlineData(false, 20)]
	public void WithoutServerAValidCachedConfigIsUsedElseTheBundledOne(bool hashMatches, int rateReward)
	{
		PlayerPrefs.SetInt("ActualSegment", 5);
		// Writes a cached config for this build version and segment, then stores a hash from
		// Encrypter.CalculateMD5Hash. The false case hashes the JSON plus a space, so the hash
		// does not match and the bundled 20 wins over the cached 77.
		string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.json")).Replace("\"rateCoinsReward\": 20", "\"rateCoinsReward\": 77");
		File.WriteAllText(Path.Combine(dataPath, "ConfigUpdated_" + BuildVersion.Version + ".dat_" + (Segment)5), json);
		PlayerPrefs.SetString("configHash", Encrypter.CalculateMD5Hash(hashMatches ? json : json + " "));

		CoreTests.LoadConfig();

		Assert.Equal(rateReward, AppConfig.Instance.RateCoinsReward);
	}

	[Fact]
	public void UserIsSavedAndLoadedAgainAndATamperedSaveIsRejected()
	{
		SaveManager.Instance.Init();
		FrozenUser user = SaveManager.Instance.User;
		user.Coins = 345;
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.SUPER_AIM, 2);
		user.SetScore(new Level.LevelIndex(0, 0).CodifiedIndex, 4000);
		// Saves 345 coins, 2 added SUPER_AIM boosters and 4000 on the first level. Reading back 5
		// SUPER_AIM means the starting stock was 3.
		SaveManager.Instance.SaveUser();

		Restart();
		user = SaveManager.Instance.User;
		Assert.Equal(new[] { 345, 5, 4000 }, new[] { user.Coins, user.SuperAimPowerUps, user.GetScore(new Level.LevelIndex(0, 0).CodifiedIndex) });

		string file = Path.Combine(dataPath, "UserData_Anonymous.dat");
		// Latin-1 maps each byte to one char and back, so every other byte of the file stays
		// unchanged and only the Coins text differs. The rejected save leaves the user at 100
		// coins.
		File.WriteAllBytes(file, Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(File.ReadAllBytes(file)).Replace("\"Coins\":345", "\"Coins\":999")));
		Restart();
		Assert.Equal(100, SaveManager.Instance.User.Coins);
	}

	[Fact]
	public void LivesAreTakenUnlessUnlimitedAndComeBackOneEach1800Seconds()
	{
		SaveManager.Instance.Init();
		LivesSystem lives = LivesSystem.Instance;
		// Unlimited lives end 60 seconds ahead, so LoseLive takes nothing and lives stay at 5.
		PlayerPrefs.SetInt("infinite_lives_expiration", AppConfig.Instance.TotalSecondsFromBaseDate + 60);
		lives.LoseLive();
		Assert.Equal(5, lives.Lives);

		// later stores the given seconds under unbiasedOffset, then runs 70 frames so the lives
		// timer sees the new time.
		Action<int> later = seconds =>
		{
			PlayerPrefs.SetInt("unbiasedOffset", seconds);
			Runner.Frames(70);
		};
		// At 100 the unlimited lives have expired, so two losses leave 3. One life returns at 100
		// + 1800 (not at 1795), the next at 100 + 3600.
		later(100);
		lives.LoseLive();
		lives.LoseLive();
		Assert.Equal(3, lives.Lives);
		later(100 + 1795);
		Assert.Equal(3, lives.Lives);
		later(100 + 1800);
		Assert.Equal(4, lives.Lives);
		later(100 + 3600);
		Assert.Equal(5, lives.Lives);
	}

	[Fact]
	public void PowerUpsAreAddedToAndTakenFromTheUsersStock()
	{
		var added = new List<PowerUpType>();
		Messenger.AddListener<PowerUpType>("PowerUpsAdded", added.Add);
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.UNDO, 2);
		// Two -1 additions leave 0 available, yet each call still broadcasts PowerUpsAdded. UNDO
		// reaching 5 after adding 2 shows a starting stock of 3.
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.FIREBALL_PRE_LEVEL, -1);
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.FIREBALL_PRE_LEVEL, -1);

		Assert.Equal(5, SaveManager.Instance.User.UndoPowerUps);
		Assert.Equal(0, PowerUpsManager.Instance.PowerUpsAvailable(PowerUpType.FIREBALL_PRE_LEVEL));
		Assert.Equal(new[] { PowerUpType.UNDO, PowerUpType.FIREBALL_PRE_LEVEL, PowerUpType.FIREBALL_PRE_LEVEL }, added);
	}

	[Fact]
	public void LevelsOpenAndGetStarsFromSavedScores()
	{
		FrozenUser user = SaveManager.Instance.User;
		// Scores of 6500 on level 1 and 18000 on level 5 open levels 2 and 5 but not level 4.
		// FillStars then reports a change and gives 2 and 3 stars.
		user.SetScore(Level.Instance.GetLevel(1).codifiedIndex, 6500);
		user.SetScore(Level.Instance.GetLevel(5).codifiedIndex, 18000);
		Level.Instance.ReloadLevelsInfo();
		Level levels = Level.Instance;

		Assert.True(levels.GetLevel(2).IsAvailable());
		Assert.False(levels.GetLevel(4).IsAvailable());
		Assert.True(levels.GetLevel(5).IsAvailable());
		Assert.True(levels.GetLevel(1, 5).IsAvailable());
		Assert.False(levels.GetLevel(1, 10).IsAvailable());
		Assert.True(user.FillStars());
		Assert.Equal(2, user.GetStars(levels.GetLevel(1).codifiedIndex));
		Assert.Equal(3, user.GetStars(levels.GetLevel(5).codifiedIndex));
	}

	[Theory]
	[InlineData(true, 345)]
	[InlineData(false, 500)]
	public async Task AfterALoginTheUserIsMergedWithTheServersCopy(bool keepLocal, int coins)
	{
		using (var server = new GameServer(8089))
		{
			server.Start();
			using (var http = new HttpClient())
				(await http.PostAsync("http://127.0.0.1:8089/user/save", new StringContent("{\"FBUserID\":\"fb1\",\"Properties\":[{\"Key\":\"Coins\",\"Value\":500}],\"Progress\":\"1,9000;2,8000;\"}"))).EnsureSuccessStatusCode();
			CoreTests.LoadConfig();
			EventsManager.Instance.LoadEvents();
			FrozenPeggleFacebookManager.Init();
			SaveManager.Instance.Init();
			FrozenUser local = SaveManager.Instance.User;
			local.Coins = 345;
			local.SetScore(1, 3500);
			local.SetStar(1, 2);

			// The conflict popover is assembled by hand. The login then waits until it is shown
			// with local 345 and cloud 500 coins.
			AlertsLoadingPopover popover = Program.Add<AlertsLoadingPopover>("Alerts", null);
			popover.gameObject.AddComponent<Animator>();
			popover.genericLoading = new GameObject("Loading");
			popover.messagePanel = new GameObject("Message");
			popover.conflictPanel = new GameObject("Conflict");
			popover.localCoins = Program.Add<Text>("LocalCoins", popover.transform);
			popover.localProgress = Program.Add<Text>("LocalProgress", popover.transform);
			popover.cloudCoins = Program.Add<Text>("CloudCoins", popover.transform);
			popover.cloudProgress = Program.Add<Text>("CloudProgress", popover.transform);
			popover.gameObject.SetActive(true);

			PlayerPrefs.SetString("GAME_FB_USER", "fb1");
			FrozenPeggleFacebookManager.Login();
			Assert.True(Runner.RunUntil(() => popover.IsShowed, 600));
			Assert.Equal(new[] { "345", "500" }, new[] { popover.localCoins.text, popover.cloudCoins.text });
			new GameObject("Sound").AddComponent<SoundManager>();
			// true keeps the local copy and false takes the server's. Either way, the chosen user
			// is saved as fb1, and the server's copy gets the chosen coin count.
			popover.SelectData(keepLocal);
			Assert.True(Runner.RunUntil(() => PlayerPrefs.GetString("UserId") == "fb1" && !SaveManager.Instance.IsSaving, 600));

			FrozenUser user = SaveManager.Instance.User;
			Assert.Equal("fb1", user.FBUserID);
			Assert.Equal(coins, user.Coins);
			Assert.Equal(keepLocal ? 3500 : 9000, user.GetScore(1));
			// Taking the cloud copy of an account new to this device drops the local boosters.
			Assert.Equal(keepLocal ? 3 : 0, user.SuperAimPowerUps);
			Assert.Contains("\"Coins\":" + coins + ",", server.Users["fb1"]);
			Assert.True(SaveManager.Instance.UserInfoLoaded);
		}
	}
}
