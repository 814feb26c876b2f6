/*
 * Tests the game's gesture input, sound settings, localization, subtitles, analytics, rewarded ads
 * and referral store inside the GameTest world, advancing time with Runner frames. Results are
 * read from Messenger broadcasts, PlayerPrefs and the captured Debug.Lines. The gesture tests
 * share a recording list from Listen and a scene from MakeGestures, and they feed input through
 * Mouse, which runs frames after each change. The sound tests build SoundManager and SoundSettings
 * while their objects are inactive, so fields are set before they wake. A second SoundManager then
 * shows that the settings persist through PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cytera.MobileConnector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ServiceTests : GameTest
{
	// ---- Gestures: the gesture library's events become the game's Messenger broadcasts ----

	static List<string> Listen()
	{
		// Records each broadcast name in arrival order. The vector-carrying broadcasts also record
		// the vector's x and y, so a test can check the drag delta or the world position that was
		// sent.
		var got = new List<string>();
		// Each lambda captures its own n, because foreach gives a fresh variable on each
		// iteration, so every listener records its own name.
		foreach (string n in new[] { "Shoot", "DragFinished", "LongPress", "FingerUp", "FingerDown" })
			Messenger.AddListener(n, () => got.Add(n));
		foreach (string n in new[] { "Tap", "FingerMoved", "BombMoved" })
			Messenger.AddListener<Vector3>(n, v => got.Add(n + "(" + v.x + "," + v.y + ")"));
		return got;
	}

	static void MakeGestures()
	{
		Camera cam = Make<Camera>("Main Camera");
		// The tag lets Camera.main find this camera, and the bomb test converts screen points to
		// world points through it.
		cam.gameObject.tag = "MainCamera";
		cam.orthographic = true;
		var go = new GameObject("Gestures");
		// The object stays inactive while all recognizers are added, so none of them wakes before
		// the others exist. Activating it wakes them together, and one frame is run before any
		// input arrives.
		go.SetActive(false);
		go.AddComponent<GesturesHandler>();
		go.AddComponent<TapRecognizer>();
		go.AddComponent<DragRecognizer>();
		go.AddComponent<LongPressRecognizer>();
		go.AddComponent<FingerDownDetector>();
		go.AddComponent<FingerUpDetector>();
		go.SetActive(true);
		Runner.Frame();
	}

	/// <summary>
	/// Sets the mouse to screen x at a fixed y of 960, with the primary button held or released,
	/// then runs the given number of frames. More than one frame makes a hold last longer, as the
	/// long-press case uses.
	/// </summary>
	static void Mouse(float x, bool down, int frames = 1)
	{
		Input.SetMousePosition(new Vector3(x, 960f));
		Input.SetMouseButton(0, down);
		Runner.Frames(frames);
	}

	static void Drag()
	{
		// Press at 540, move to 640, then 700, release, one frame each. The expected FingerMoved
		// deltas are the differences between steps: 640-540 = 100 and 700-640 = 60.
		Mouse(540f, true);
		Mouse(640f, true);
		Mouse(700f, true);
		Mouse(700f, false);
	}

	[Fact]
	public void TapShootsAndDragAims()
	{
		MakeGestures();
		List<string> got = Listen();
		// Input is gated until EnableControl is broadcast with true; the next test shows nothing
		// is recorded before it.
		Messenger.Broadcast("EnableControl", true);

		Mouse(540f, true);
		Mouse(540f, false);
		// A press and release at one spot is a tap: FingerDown comes first, Shoot and Tap on
		// release, then FingerUp.
		Assert.Equal(new[] { "FingerDown", "Shoot", "Tap(0,0)", "FingerUp" }, got);

		got.Clear();
		Drag();
		Assert.Equal(new[] { "FingerDown", "FingerMoved(100,0)", "FingerMoved(60,0)", "DragFinished", "FingerUp" }, got);
	}

	[Fact]
	public void ControlGateWhitelistAndPressOnUiHoldBackShots()
	{
		MakeGestures();
		List<string> got = Listen();
		Mouse(540f, true);
		Mouse(540f, false);
		Assert.Empty(got);

		Messenger.Broadcast("EnableControl", true);
		// With a FilterMessages whitelist of only Tap, the other broadcasts are held back, so the
		// tap arrives alone.
		Messenger.Broadcast("FilterMessages", new[] { "Tap" }, true);
		Mouse(540f, true);
		Mouse(540f, false);
		Assert.Equal(new[] { "Tap(0,0)" }, got);

		got.Clear();
		// An empty list lifts the whitelist again. With a UI object selected in the EventSystem,
		// FingerDown, Tap and FingerUp still arrive, but Shoot does not.
		Messenger.Broadcast("FilterMessages", new string[0], true);
		Make<EventSystem>().SetSelectedGameObject(new GameObject("Selected button"));
		Mouse(540f, true);
		Mouse(540f, false);
		Assert.Equal(new[] { "FingerDown", "Tap(0,0)", "FingerUp" }, got);
	}

	[Fact]
	public void BombDragMovesTheBombAndHoldingIsALongPress()
	{
		MakeGestures();
		List<string> got = Listen();
		Messenger.Broadcast("EnableControl", true);
		// After BombDrag, dragging reports the finger's world position as BombMoved instead of
		// FingerMoved deltas. The first pressed point produces no move.
		Messenger.Broadcast("BombDrag");
		Drag();
		// Computes each expected BombMoved value through the main camera's ScreenToWorldPoint, so
		// the expectation follows the camera built in MakeGestures.
		Func<float, string> world = x =>
		{
			Vector3 v = Camera.main.ScreenToWorldPoint(new Vector3(x, 960f));
			return "BombMoved(" + v.x + "," + v.y + ")";
		};
		Assert.Equal(new[] { "FingerDown", world(640f), world(700f), "DragFinished", "FingerUp" }, got);

		got.Clear();
		// BombDragFinished returns dragging to normal. Holding the button for 70 frames then
		// yields LongPress and, unlike the short press, no Shoot or Tap.
		Messenger.Broadcast("BombDragFinished");
		Mouse(540f, true, 70);
		Mouse(540f, false);
		Assert.Equal(new[] { "FingerDown", "LongPress", "FingerUp" }, got);
	}

	// ---- Sound settings ----

	static SoundManager MakeSoundManager()
	{
		var go = new GameObject("SoundManager");
		// Every channel is its own AudioSource on one object, and all are assigned while the
		// object is inactive, so SoundManager finds them set when it wakes.
		go.SetActive(false);
		SoundManager sm = go.AddComponent<SoundManager>();
		sm.audioFXLeftFar = go.AddComponent<AudioSource>();
		sm.audioFXLeft = go.AddComponent<AudioSource>();
		sm.audioFX = go.AddComponent<AudioSource>();
		sm.audioFXRight = go.AddComponent<AudioSource>();
		sm.audioFXRightFar = go.AddComponent<AudioSource>();
		sm.audioMusic = go.AddComponent<AudioSource>();
		sm.audioFXLooping = go.AddComponent<AudioSource>();
		sm.audioUI = go.AddComponent<AudioSource>();
		sm.audioVO = go.AddComponent<AudioSource>();
		go.SetActive(true);
		return sm;
	}

	static SoundSettings MakeSetting(SoundSettings.SoundType type)
	{
		var go = new GameObject("Setting " + type);
		go.SetActive(false);
		SoundSettings s = go.AddComponent<SoundSettings>();
		s.soundType = type;
		// The test expects _image shown while the matching sound is off and hidden while it is on.
		s._image = new GameObject("Off image");
		go.SetActive(true);
		return s;
	}

	[Fact]
	public void MusicAndSoundSettingsAreSavedAndReadBackByTheNextSoundManager()
	{
		SoundManager sm = MakeSoundManager();
		SoundSettings music = MakeSetting(SoundSettings.SoundType.music), fx = MakeSetting(SoundSettings.SoundType.fx);
		// One frame lets both settings read the current state; with no saved keys, both off
		// indicators start hidden.
		Runner.Frame();
		Assert.False(music._image.activeSelf || fx._image.activeSelf);

		// Each toggle writes 1 under its PlayerPrefs key (MusicOff or SoundFxOff) and shows its
		// indicator.
		music.TurnOnOffMusic();
		fx.TurnOnOffSoundFX();
		Assert.Equal(1, PlayerPrefs.GetInt("MusicOff"));
		Assert.Equal(1, PlayerPrefs.GetInt("SoundFxOff"));
		Assert.True(music._image.activeSelf && fx._image.activeSelf);

		// Destroying the first manager and building a new one checks that the off state comes back
		// from PlayerPrefs, not from the old object.
		UnityEngine.Object.DestroyImmediate(sm.gameObject);
		sm = MakeSoundManager();
		music = MakeSetting(SoundSettings.SoundType.music);
		fx = MakeSetting(SoundSettings.SoundType.fx);
		Runner.Frame();
		Assert.True(sm.musicOff && sm.soundFxOff);
		Assert.True(music._image.activeSelf && fx._image.activeSelf);

		// The map scene's track is set but stays silent until music is turned back on.
		sm.mapMusicTheme = Resources.Load<AudioClip>("Music/Map");
		// Marks the map scene as loaded and broadcasts LevelLoaded, so the manager takes the map
		// theme as its clip.
		Overlay.Instance.loadedLevel = AppConfig.MAP_SCENE;
		Messenger.Broadcast<Camera>("LevelLoaded", null);
		Assert.Same(sm.mapMusicTheme, sm.audioMusic.clip);
		Assert.False(sm.audioMusic.isPlaying);
		music.TurnOnOffMusic();
		// Turning music back on deletes the MusicOff key rather than writing 0, and it starts the
		// waiting clip. The fx indicator stays shown because only music changed.
		Assert.False(PlayerPrefs.HasKey("MusicOff"));
		Assert.True(sm.audioMusic.isPlaying);
		Assert.False(music._image.activeSelf);
		Assert.True(fx._image.activeSelf);
	}

	// ---- Localization and subtitles ----

	static T WithCulture<T>(string culture, Func<T> body)
	{
		// Switches CurrentUICulture for the body only. The finally block restores it even if the
		// body throws, so later tests keep the original culture.
		CultureInfo saved = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		try
		{
			return body();
		}
		finally
		{
			CultureInfo.CurrentUICulture = saved;
		}
	}

	[Theory]
	[InlineData("fr-FR", "Si vous quittez maintenant, vous perdrez votre progression dans l'événement.")]
	[InlineData("de-DE", "If you leave now, you will lose your progress in the event.")]
	public void DeviceLanguagePicksTheTranslationsColumnAndLocalizeFillsTheLabel(string culture, string expected)
	{
		// French yields the French line, while German expects the English line, so a culture
		// without its own column gets English text.
		string label = WithCulture(culture, () =>
		{
			var go = new GameObject("Label");
			// Localize gets its key while the object is inactive, and the Text is read right after
			// activation, so the label must be filled on activation.
			go.SetActive(false);
			Text text = go.AddComponent<Text>();
			go.AddComponent<Localize>().key = "Level_Lost_Confirm";
			go.SetActive(true);
			return text.text;
		});
		Assert.Equal(expected, label);
	}

	[Fact]
	public void SubtitlesPlayTheirLinesFromTheDataFileAndShowForEnglishOnlyWithSoundOff()
	{
		// Builds the subtitle line template and registers it as a resource. Lines are placed in a
		// vertical layout inside an 800x400 bounds rect.
		var line = new GameObject("Line");
		line.AddComponent<RectTransform>();
		line.AddComponent<LayoutElement>();
		SubtitleElement element = line.AddComponent<SubtitleElement>();
		element.text = line.AddComponent<Text>();
		Resources.Register("Tests/SubtitleLine", line);
		RectTransform bounds = Make<RectTransform>("Bounds");
		bounds.sizeDelta = new Vector2(800f, 400f);
		RectTransform container = Make<RectTransform>("Container", bounds);
		container.gameObject.AddComponent<VerticalLayoutGroup>();
		SoundManager sm = MakeSoundManager();

		var shown = new List<string>();
		var alpha = new List<float>();
		WithCulture("en-US", () =>
		{
			// Localization is fetched under en-US before the controller exists, so its language is
			// English when the subtitles start; the returned text is unused.
			Singleton<Localization>.Instance.Get("play");
			var go = new GameObject("Subtitles");
			go.SetActive(false);
			SubtitlesController sc = go.AddComponent<SubtitlesController>();
			sc.elementPrefab = line;
			sc.container = container;
			sc.canvasGroup = go.AddComponent<CanvasGroup>();
			sc.colors = new[] { Color.white };
			go.SetActive(true);
			sc.PlaySubtitles("Anna_With_Tutorial_Intro");
			// Runs 60 * 15 = 900 frames, recording each distinct non-empty line that reaches the
			// top of the container.
			for (int i = 1; i <= 60 * 15; i++)
			{
				Runner.Frame();
				string top = container.childCount > 0 ? container.GetChild(0).GetComponent<SubtitleElement>().text.text : null;
				if (!string.IsNullOrEmpty(top) && !shown.Contains(top))
					shown.Add(top);
				// Alpha is sampled at frame 100, while sound effects are still on, and at frame
				// 240, after they were turned off at frame 120. The expected 0 then 1 shows
				// subtitles only with sound off.
				if (i == 100 || i == 240)
					alpha.Add(sc.canvasGroup.alpha);
				if (i == 120)
					sm.TurnOnOffSoundFx();
			}
			return 0;
		});
		Assert.Equal(new[] { "Elsa's magic has frozen the kingdom!", "Help me break the ice!" }, shown);
		// Every line is removed from the container once the subtitles end.
		Assert.Equal(0, container.childCount);
		Assert.Equal(new[] { 0f, 1f }, alpha);
	}

	// ---- Analytics ----

	[Fact]
	public void AnalyticsEventsReachTheLoggerThroughTheDefaultWrapper()
	{
		// Fetching the instance creates the manager. Two frames let it log app_start and a
		// launch_app game_action, with JSON fields, into Debug.Lines.
		AnalyticsManager am = Singleton<AnalyticsManager>.Instance;
		Runner.Frames(2);
		Assert.Contains(Debug.Lines, l => l == "[DMOAnalytics] app_start");
		Assert.Contains(Debug.Lines, l => l.StartsWith("[DMOAnalytics] game_action") && l.Contains("\"action\":\"launch_app\""));

		// gameStartCounter is static, so the test compares against its value before the call
		// rather than a fixed number.
		int start = AnalyticsManager.gameStartCounter;
		am.GameAction("level", "game_start", "", "", 7);
		Assert.Equal(start + 1, AnalyticsManager.gameStartCounter);
		Assert.Contains(Debug.Lines, l => l.StartsWith("[DMOAnalytics] game_action") && l.Contains("\"action\":\"game_start\"") && l.Contains("\"level\":7"));

		am.AdAction(AnalyticsManager.AdActionType.offer_accepted, "wheel_popover");
		am.AdAction(AnalyticsManager.AdActionType.qualified_user, "wheel_popover");
		List<string> ads = Debug.Lines.Where(l => l.StartsWith("[DMOAnalytics] ad_action")).ToList();
		Assert.Equal(2, ads.Count);
		// Only the offer_accepted line carries the placement field; the qualified_user line has
		// none.
		Assert.Contains("\"placement\":\"wheel_popover\"", ads[0]);
		Assert.DoesNotContain("placement", ads[1]);
	}

	// ---- Ads ----

	[Fact]
	public void RewardedVideoThatIsNotReadyGivesNoReward()
	{
		AdsManager ads = Singleton<AdsManager>.Instance;
		var sdkRewards = new List<string>();
		ads.OnVideoShouldReward += sdkRewards.Add;
		bool rewarded = false;
		// No video is ready, so WatchVideo must not run the reward callback.
		Singleton<WheelManager>.Instance.WatchVideo(() => rewarded = true);
		Runner.Frame();
		Assert.False(ads.IsVideoReady("WheelAttempt"));
		Assert.False(rewarded);

		// A reward the SDK sends late for that placement no longer reaches the wheel.
		var fire = (Action<string>)typeof(MCAdsManager).GetField("rewardedVideoAdShouldRewardEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		fire("WheelAttempt");
		Assert.Equal(new[] { "WheelAttempt" }, sdkRewards);
		Assert.False(rewarded);
	}

	// ---- Referral store ----

	[Fact]
	public void ReferralStoreButtonOpensTheStoreActivityOnceUntilTheAppResumes()
	{
		GameObject go = new GameObject("XPromo");
		AndroidReferalStore store = go.AddComponent<AndroidReferalStore>();
		ReferalStoreButton button = go.AddComponent<ReferalStoreButton>();
		// Two presses in a row start the store activity once. The first press disables the button
		// and sets AdsPolicy.coverUserInteraction.
		button.ShowreferalStore();
		button.ShowreferalStore();
		Assert.Single(Debug.Lines, l => l.StartsWith("[Android] startActivity com.mobilenetwork.referralstore.DMNReferralStoreActivity"));
		Assert.True(AdsPolicy.coverUserInteraction);
		Assert.True(button.disabled);

		// A pause followed by a resume enables the button again.
		Runner.Pause(true);
		Runner.Pause(false);
		Assert.False(button.disabled);
	}
}
