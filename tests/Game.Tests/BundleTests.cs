/*
 * Checks how the game gets assets from asset bundles on a CDN that is a local folder. Bundles
 * writes each bundle file and a config that lists the bundles and the asset names they hold,
 * Bundle builds a bundle's text, and MapScene builds the map objects whose streamed piece comes
 * from a bundle. Each test serves files and loads the config first, then starts loads or builds
 * the scene, and Runner.RunUntil steps the game until the awaited state shows up within its limit.
 * The tests cover where a name is loaded from, the error each bundle reports, download progress,
 * and the map's retry and fatal-error paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BundleTests : GameTest
{
	// Bundles on the CDN and the config that lists them (name, version, crc, order) and the assets they hold.
	static void Bundles(Dictionary<string, string> served, Dictionary<string, object> resources, bool force = false, params string[] unserved)
	{
		// Every served bundle lands at AssetBundle/1.0.0/Android/<name>, the path the loader
		// requests for version 1.
		foreach (var bundle in served)
			EventTests.Serve("AssetBundle/1.0.0/Android/" + bundle.Key, bundle.Value);
		EventTests.LoadConfig(c =>
		{
			// Served names come first and the unserved ones after, with order set to the position;
			// so served {a} with unserved {missing} lists a at 0 and missing at 1, and missing has
			// no file to download.
			c["assetBundles"] = served.Keys.Concat(unserved).Select((name, i) => (object)new Dictionary<string, object> { ["name"] = name, ["version"] = 1, ["crc"] = 0, ["order"] = i }).ToList();
			c["resources"] = resources;
			c["forceOptionalAssetBundles"] = force;
		});
	}

	/// <summary>
	/// Header line, then asset=base64 of its text; Bundle("A", "a") gives "ASSETBUNDLE\nA=YQ==".
	/// </summary>
	static string Bundle(string asset, string text) => "ASSETBUNDLE\n" + asset + "=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

	[Fact]
	public void ANameListedInTheConfigComesFromItsBundleAndAnyOtherFromResources()
	{
		// The config maps the bare name Piece to bundle a, while the load asks for
		// OnDemand/Map/Piece, so the lookup is expected to match on the name after the last slash.
		Bundles(new() { ["a"] = Bundle("Piece", "from the bundle") }, new() { ["Piece"] = "a" });
		Assert.False(ResourcesLoader.AssetIsDownloaded("OnDemand/Map/Piece"));
		TextAsset piece = null, texts = null;
		ABManager manager = Singleton<ABManager>.Instance;
		manager.StartCoroutine(ResourcesLoader.LoadAsync<TextAsset>("OnDemand/Map/Piece", a => piece = a));
		// translations is in no bundle's list, so it is expected to come from Resources.
		manager.StartCoroutine(ResourcesLoader.LoadAsync<TextAsset>("translations", a => texts = a));
		// Both loads run side by side on the manager, and the wait ends only when both callbacks
		// have fired.
		Assert.True(Runner.RunUntil(() => piece != null && texts != null, 300));
		Assert.Equal("from the bundle", piece.text);
		Assert.True(ResourcesLoader.AssetIsDownloaded("OnDemand/Map/Piece"));
		// Once downloaded, the synchronous Load resolves the same name from the bundle too.
		Assert.Equal("from the bundle", ((TextAsset)ResourcesLoader.Load("OnDemand/Map/Piece")).text);
		Assert.Equal(Resources.Load<TextAsset>("translations").text, texts.text);
	}

	[Fact]
	public void ABundleThatCannotBeHadTellsItsCallerWhy()
	{
		// broken is served without the bundle header; missing is listed but never served.
		Bundles(new() { ["broken"] = "not a bundle" }, new() { ["Gone"] = "missing", ["Bad"] = "broken" }, false, "missing");
		var errors = new Dictionary<string, ABError>();
		ABManager manager = Singleton<ABManager>.Instance;
		foreach (string name in new[] { "Gone", "Bad" })
			manager.StartCoroutine(ResourcesLoader.LoadAsync<TextAsset>(name, a => throw new Exception("loaded"), (bundle, error) => errors[bundle.name] = error));
		Assert.True(Runner.RunUntil(() => errors.Count == 2, 300));
		Assert.Equal(ABError.DOWNLOADING, errors["missing"]);
		Assert.Equal(ABError.AB_WRONG, errors["broken"]);
	}

	[Fact]
	public void DownloadProgressRisesAsTheQueuedBundlesArrive()
	{
		ABManager manager = Singleton<ABManager>.Instance;
		// The shipped config's special offer brings its own bundle, fetched last.
		EventTests.Serve("AssetBundle/1.0.0/Android/specialoffer_starter", Bundle("Offer", "o"));
		// Forcing the optional bundles queues a and b with the offer bundle, three in all, so
		// progress moves in thirds.
		Bundles(new() { ["a"] = Bundle("A", "a"), ["b"] = Bundle("B", "b") }, new(), true);
		var seen = new List<float>();
		Assert.True(Runner.RunUntil(() =>
		{
			seen.Add(manager.DownloadProgress);
			if (!manager.GetAssetBundleInfo("a").downloaded)
				Assert.Equal(0f, manager.GetDownloadProgressFor(manager.GetAssetBundleInfo("b")));
			return seen[^1] == 1f;
		}, 300));
		// Distinct keeps first-seen order, so progress must go 0, 1/3, 2/3, 1 exactly, with no
		// partial value in between.
		Assert.Equal(new[] { 0f, 1 / 3f, 2 / 3f, 1f }, seen.Distinct());
	}

	// The map scene: its controller and camera, the first level's node, the pedestals, the scroll and the streamed piece.
	static (Overlay, MapController, MapOptimizationDynamic) MapScene(MapOptimizationDynamic.MapObjectOnDemand piece)
	{
		Overlay overlay = Program.MakeOverlay();
		GameObject menu = new GameObject("Menu");
		// Kept inactive while built so, as in Unity, its components wake only when activated, with
		// their fields already set.
		menu.SetActive(false);
		EventTests.Held<MapUIController>().menuController = menu.AddComponent<MenuController>();
		GameObject map = new GameObject("Map");
		map.SetActive(false);
		MapController controller = map.AddComponent<MapController>();
		controller.mapCamera = Make<Camera>("Camera", map.transform);
		LevelNode node = Make<LevelNode>("Node", map.transform);
		node.buttonPrefab = EventTests.Prefab<ResizableMapButton>("Button", (b, t) =>
		{
			b.pivot = new GameObject("Pivot").transform;
			b.pivot.SetParent(t, false);
			new GameObject("Marker").transform.SetParent(b.pivot, false);
		}).gameObject;
		controller.friendIndicatorPrefab = EventTests.Prefab<PlayerIndicator>("Indicator", (p, t) =>
		{
			// One object fills all four indicator parts.
			p.userFrame = p.friendFrame = p.arrow = p.userDefaultImage = new GameObject("Part");
			p.userImage = Make<FacebookFriendAvatarImage>("Avatar", t);
		}).gameObject;
		map.AddComponent<PedestalsManager>();
		MapDragLinear drag = Make<MapDragLinear>("Drag", map.transform);
		drag.scrollRect = Make<ScrollRect>("Scroll", map.transform);
		// The content needs a RectTransform, so it is created with one rather than a plain
		// Transform.
		drag.scrollRect.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
		MapOptimizationDynamic streaming = map.AddComponent<MapOptimizationDynamic>();
		streaming.mapDragLinear = drag;
		// Empty lists leave the given piece as the only object the map streams.
		streaming.resources = new ObjectOnDemand[0];
		streaming.deactivateObjects = new DeactivateObjectInGame[0];
		streaming.dynamicResources = new[] { piece };
		map.SetActive(true);
		return (overlay, controller, streaming);
	}

	[Fact]
	public void AMapPieceWhoseBundleCannotBeDownloadedOffersTheRetryThatLoadsIt()
	{
		Bundles(new(), new() { ["Piece"] = "missing" }, false, "missing");
		// The piece's bundle, missing, is listed but not served, so its first download fails.
		var (overlay, controller, streaming) = MapScene(new MapOptimizationDynamic.MapObjectOnDemand { name = "Piece", minZ = -1000, maxZ = 1000, quality = QualityLevel.LOWEST });

		// true includes inactive children, since the panel starts hidden.
		TransitionTooltip panel = overlay.GetComponentInChildren<TransitionTooltip>(true);
		// The accept button coming up is the offer to retry.
		Assert.True(Runner.RunUntil(() => panel.acceptButton.gameObject.activeSelf, 300));
		Assert.False(MapOptimizationDynamic.LoadedCorrectly);

		// The piece's bundle is there now: the retry loads it and the map finishes loading.
		EventTests.Serve("AssetBundle/1.0.0/Android/missing", "ASSETBUNDLE\nPiece");
		// The served bundle names the asset with no payload; the object itself is registered in
		// Resources.
		Resources.Register("Piece", new GameObject("Piece"));
		// Pressing accept runs the retry, now against the served bundle.
		panel.AcceptButtonClicked();
		Assert.True(Runner.RunUntil(() => controller.ResourcesLoaded, 600));
		Assert.NotNull(streaming.dynamicResources[0].instantiatedObject);
	}

	[Fact]
	public void AMapPieceLoadedAtOnceThatIsNowhereShowsTheFatalError()
	{
		Bundles(new(), new());
		// waitAtLoad is set and Nowhere is in no bundle and not in Resources, so the load has
		// nowhere to go.
		var (overlay, controller, streaming) = MapScene(new MapOptimizationDynamic.MapObjectOnDemand { name = "Nowhere", minZ = -1000, maxZ = 1000, quality = QualityLevel.LOWEST, waitAtLoad = true });
		TransitionTooltip panel = overlay.GetComponentInChildren<TransitionTooltip>(true);
		Assert.True(Runner.RunUntil(() => panel.connectionErrorText.gameObject.activeSelf, 300));
		Assert.Equal(Localization.Instance.Get("fatal_error"), panel.connectionErrorText.text);
		Assert.False(MapOptimizationDynamic.LoadedCorrectly);
	}

	[Fact]
	public void TheUserLoadedWhileTheMapWaitsForItsCameraGivesOneLoadWithOneSetOfClouds()
	{
		Bundles(new(), new());
		Resources.Register("OnDemand/Map/Clouds", new GameObject("Clouds"));
		Resources.Register("OnDemand/Map/Piece", new GameObject("Piece"));
		var (overlay, controller, streaming) = MapScene(new MapOptimizationDynamic.MapObjectOnDemand { name = "Piece", minZ = -1000, maxZ = 1000, quality = QualityLevel.LOWEST });
		// Sent before the map has finished loading, while it still waits for its camera.
		Messenger.Broadcast("UserInfoLoaded");
		Assert.True(Runner.RunUntil(() => controller.ResourcesLoaded, 600));
		// Thirty more frames give a second load time to show up before the count.
		Runner.Frames(30);
		// Instantiated copies carry the (Clone) suffix, so exactly one such object means the
		// clouds were spawned once.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Clouds(Clone)");
	}
}
