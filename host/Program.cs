// The start: plays the engine's part for the first scene (its objects and inspector values), then runs
// frames until the game asks for the next scene or a frame limit passes. The game's server stand-in runs
// beside it and answers the backend and, under /s3/, the config, events and bundle files.
using System;
using ElmeNex.App.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	static int Main(string[] args)
	{
		int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 6000;
		using (GameServer server = new GameServer())
		{
			server.Start();
			bool next = Boot(server, maxFrames);
			Console.WriteLine(next
				? "[Host] next scene: " + SceneManager.GetActiveScene().name
				: "[Host] no next scene after " + maxFrames + " frames");
			return next ? 0 : 1;
		}
	}

	/// <summary>
	/// Builds the start scene's objects and runs frames until the game asks for the next scene; false
	/// when maxFrames pass first.
	/// </summary>
	public static bool Boot(GameServer server, int maxFrames)
	{
		// No request leaves this machine: the code's own setting points the CDN at the server stand-in.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:" + server.Port + "/s3/");

		// The start scene's root objects, built inactive so that their inspector values are set before
		// Awake, as a scene load does.
		MakeOverlay();
		LoadingInitial loading = Add<LoadingInitial>("LoadingInitial", null);
		loading.userId = Add<Text>("UserId", loading.transform);
		loading.downloadingText = Add<Text>("DownloadingText", loading.transform);
		loading.downloadingText.gameObject.SetActive(false);
		loading.loadingSlider = Add<Slider>("LoadingSlider", loading.transform);

		FacebookInitializer initializer = Add<FacebookInitializer>("FacebookInitializer", null);
		initializer.loadingInitial = loading;
		WaitForNextLevelIdx wait = Add<WaitForNextLevelIdx>("WaitForNextLevel", initializer.transform);
		wait.WaitForLevelIdx = FacebookInitializer.MAP_SCENE_LOAD_ORDER;
		wait.LoadLevelOnFinish = false;
		wait.LoadLevelAsync = true;
		initializer.FacebookDataLoadedEvent.AddListener(() => wait.LoadNextLevelDelayed());

		loading.gameObject.SetActive(true);
		initializer.gameObject.SetActive(true);
		return Runner.RunUntil(() => SceneManager.GetActiveScene().buildIndex != 0, maxFrames);
	}

	/// <summary>
	/// The start scene's persistent overlay, woken: a canvas with its fade image first, and its transition
	/// panel, a blank prefab.
	/// </summary>
	public static Overlay MakeOverlay()
	{
		Overlay overlay = Add<Overlay>("Overlay", null);
		overlay.gameObject.AddComponent<Canvas>();
		Add<Image>("Fade", overlay.transform);
		TransitionTooltip tooltip = Add<TransitionTooltip>("TooltipPanel", null);
		tooltip.gameObject.AddComponent<CanvasGroup>();
		tooltip.animator = tooltip.gameObject.AddComponent<Animator>();
		tooltip.tooltip = Add<Image>("Tooltip", tooltip.transform).gameObject;
		tooltip.assetBundleSlider = Add<Slider>("Slider", tooltip.transform);
		tooltip.backButton = Add<Button>("Back", tooltip.transform);
		tooltip.acceptButton = Add<Button>("Accept", tooltip.transform);
		tooltip.acceptButtonText = Add<Text>("AcceptText", tooltip.transform);
		tooltip.connectionErrorText = Add<Text>("Error", tooltip.transform);
		overlay.tooltipPanelPrefabPath = "UI/TooltipPanel";
		Resources.Register(overlay.tooltipPanelPrefabPath, tooltip.gameObject);
		overlay.gameObject.SetActive(true);
		return overlay;
	}

	/// <summary>
	/// A scene object: a root one is built inactive, to be woken once its inspector values are set.
	/// </summary>
	public static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent == null)
			go.SetActive(false);
		else
			go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}
}
