using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CoreTests : GameTest
{
	// The config as the boot loads it, with the CDN at a closed loopback port (the code's own fallback chain).
	internal static void LoadConfig()
	{
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
		AppConfig.Instance.LoadConfig();
		Assert.True(Runner.RunUntil(() => AppConfig.Instance.ConfigLoaded, 3000));
	}

	[Fact]
	public void BusinessRulesDecideConditionsFromThePlayersValues()
	{
		LoadConfig();
		FrozenUser user = SaveManager.Instance.User;
		user.SetScore(new Level.LevelIndex(3, 0).CodifiedIndex, 500);
		user.SetIntUserPref("elsa_spring", 1);
		var loses = new Dictionary<string, int> { { "numLoses", 2 } };

		Assert.True(BusinessRules.Instance.CheckCondition("{boots==1} && {lifetime<1} && ({currentLevel>=4} || {payer}) && {elsa_spring} && {numLoses>1}", loses));
		Assert.False(BusinessRules.Instance.CheckCondition("{currentLevel>4} || {payer} || !{numLoses<=2}", loses));
		Assert.False(BusinessRules.Instance.CheckCondition("{boots==1} &&", loses));
	}

	[Fact]
	public void BusinessRulesTakeAnEventIdAsWritten()
	{
		LoadConfig();
		SaveManager.Instance.User.SetEventPlayed("spring+");
		Assert.False(BusinessRules.Instance.CheckCondition("{PlayedEvent_summer}"));
		// Run aside, so that a condition that never resolves fails the test instead of stopping the run.
		var played = System.Threading.Tasks.Task.Run(() => BusinessRules.Instance.CheckCondition("{PlayedEvent_spring+}"));
		Assert.True(played.Wait(5000) && played.Result);
	}

	[Fact]
	public void QualityComesFromTheStoredBenchmarkAndABenchmarkStoresItsChoice()
	{
		PlayerPrefs.SetInt("LastQualityBenchmark", (int)QualityLevel.MEDIUM);
		Assert.Equal(QualityLevel.MEDIUM, AppConfig.Instance.Quality);

		// 60 frames a second against a scale of 20..50 scores 1.33: above MEDIUM's high threshold.
		Runner.Frame();
		QualityBenchmark.Instance.StartBenchmark(10f, 0.02f, 20f, 50f, "Map");
		Runner.Frames(90);
		SceneManager.LoadScene("BufferScene");
		Runner.Frame();

		Assert.Equal(QualityLevel.HIGH, AppConfig.Instance.Quality);
		Assert.Equal((int)QualityLevel.HIGH, PlayerPrefs.GetInt("LastQualityBenchmark"));
	}

	[Fact]
	public void ABenchmarkWhoseFirstSecondIsTooSlowToReadScoresTheFramesAfterIt()
	{
		PlayerPrefs.SetInt("LastQualityBenchmark", (int)QualityLevel.MEDIUM);
		Assert.Equal(QualityLevel.MEDIUM, AppConfig.Instance.Quality);

		// Five frames a second, under the 10 fps cutoff, for the first two seconds; then 60.
		Runner.FrameTime = 0.2f;
		Runner.Frame();
		QualityBenchmark.Instance.StartBenchmark(10f, 0.02f, 20f, 50f, "Map");
		Runner.Frames(10);
		Runner.FrameTime = 1f / 60f;
		Runner.Frames(90);
		SceneManager.LoadScene("BufferScene");
		Runner.Frame();

		Assert.Equal(QualityLevel.HIGH, AppConfig.Instance.Quality);
	}
}
