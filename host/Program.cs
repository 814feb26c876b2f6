// The start: plays the engine's part for the first scene (its objects and inspector values), then runs
// frames until the game asks for the next scene or a frame limit passes.
using System;
using ElmeNex.App.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	static int Main(string[] args)
	{
		int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 6000;
		// No request leaves this machine: the code's own setting points the CDN at loopback.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");

		// The start scene's two root objects, built inactive so that their inspector values are set before
		// Awake, as a scene load does.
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
		bool next = Runner.RunUntil(() => SceneManager.GetActiveScene().buildIndex != 0, maxFrames);
		Console.WriteLine(next
			? "[Host] next scene: " + SceneManager.GetActiveScene().name
			: "[Host] no next scene after " + maxFrames + " frames");
		return 0;
	}

	static T Add<T>(string name, Transform parent) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent == null)
			go.SetActive(false);
		else
			go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}
}
