using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
	public override void Dispose()
	{
		MenuController.menuShowed = false;
		base.Dispose();
	}

	static void Tap(Vector3 at)
	{
		Input.SetMousePosition(at);
		Input.SetMouseButton(0, true);
		Runner.Frame();
		Input.SetMouseButton(0, false);
		Runner.Frame();
	}

	[Fact]
	public void DraggingTheMapMovesTheCameraAndATapOnAStillMapSelectsAWonLevelButNotALockedOne()
	{
		// A player who won 6 levels starts the game; the map loads after the start scene.
		SaveManager.Instance.Init();
		for (int n = 1; n <= 6; n++)
			SaveManager.Instance.User.SetScore(Level.Instance.GetLevel(n).codifiedIndex, 10000);
		SaveManager.Instance.SaveUser();
		Runner.Reset();
		Messenger.Cleanup();
		StartTests.Boot(dataPath);
		new GameObject("EventSystem").AddComponent<EventSystem>();
		GameObject menu = new GameObject("Menu");
		menu.SetActive(false);
		EventTests.Held<MapUIController>().menuController = menu.AddComponent<MenuController>();
		MenuController.menuShowed = true;
		MapController.comingFromLevelZero = false;
		// The map scene as BundleTests builds it: the scroll moves the camera rig, the first level's node holds a tappable button.
		GameObject map = new GameObject("Map");
		map.SetActive(false);
		MapController controller = map.AddComponent<MapController>();
		MapDragLinear drag = Make<MapDragLinear>("Drag", map.transform);
		drag.scrollRect = Make<ScrollRect>("Scroll", map.transform);
		drag.scrollRect.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
		controller.mapCamera = Make<Camera>("Camera", drag.transform);
		controller.mapCamera.orthographic = true;
		controller.mapCamera.tag = "MainCamera";
		controller.mapCamera.gameObject.AddComponent<TapRecognizer>();
		controller.mapCamera.gameObject.AddComponent<MapGesturesHandler>();
		LevelNode node = Make<LevelNode>("Node", map.transform), locked = Make<LevelNode>("Locked", map.transform);
		node.number = 6;
		locked.number = 8;
		locked.transform.localPosition = new Vector3(3f, 0f, 0f);
		node.buttonPrefab = locked.buttonPrefab = EventTests.Prefab<LevelButton>("Button", (b, t) =>
		{
			b.gameObject.AddComponent<BoxCollider2D>();
			b.pivot = new GameObject("Pivot").transform;
			b.pivot.SetParent(t, false);
			new GameObject("Marker").transform.SetParent(b.pivot, false);
			b.activeObject = b.inactiveObject = b.star1 = b.star2 = b.star3 = b.hollowStar1 = b.hollowStar2 = b.hollowStar3 = new GameObject("Part");
		}).gameObject;
		controller.friendIndicatorPrefab = EventTests.Prefab<PlayerIndicator>("Indicator", (p, t) =>
		{
			p.userFrame = p.friendFrame = p.arrow = p.userDefaultImage = new GameObject("Part");
			p.userImage = Make<FacebookFriendAvatarImage>("Avatar", t);
		}).gameObject;
		map.AddComponent<PedestalsManager>();
		MapOptimizationDynamic streaming = map.AddComponent<MapOptimizationDynamic>();
		streaming.mapDragLinear = drag;
		streaming.resources = new ObjectOnDemand[0];
		streaming.deactivateObjects = new DeactivateObjectInGame[0];
		streaming.dynamicResources = new[] { new MapOptimizationDynamic.MapObjectOnDemand { name = "Piece", minZ = -1000, maxZ = 100, quality = QualityLevel.LOWEST } };
		Resources.Register("OnDemand/Map/Piece", new GameObject("Piece"));
		map.SetActive(true);
		Assert.True(Runner.RunUntil(() => controller.ResourcesLoaded, 600));
		Runner.Frames(2);
		// The map holds no node for the next level: the player's marker stands on the last one won.
		Assert.Contains(SaveManager.Instance.User, node.users);
		Level.LevelIndex? selected = null;
		Messenger.AddListener<Level.LevelIndex>("LevelSelected", i => selected = i);
		Vector3 tapped = Vector3.one;
		Messenger.AddListener<Vector3>("Tap", p => tapped = p);
		Vector3 button = controller.mapCamera.WorldToScreenPoint(node.instantiatedButton.position);
		button.z = 0;

		// A drag moves the camera along the map; the tap let go while it moves is no selection.
		float z = drag.transform.localPosition.z;
		Input.SetMousePosition(button);
		Input.SetMouseButton(0, true);
		Runner.Frame();
		drag.scrollRect.verticalNormalizedPosition = 0f;
		Runner.Frame();
		Assert.True(drag.drag);
		Assert.Equal(Mathf.Lerp(drag.minPos, drag.maxPos, drag.elasticPortion), drag.transform.localPosition.z, 3);
		Assert.NotEqual(z, drag.transform.localPosition.z);
		Input.SetMouseButton(0, false);
		Runner.Frames(30);
		Assert.Null(selected);

		// Still again: a tap on the won level's button selects it and reports the tap's world point; a tap on the
		// locked one selects nothing.
		Tap(button);
		Runner.Frames(30);
		Assert.Equal(new Level.LevelIndex(6, 0), selected);
		Assert.Equal(controller.mapCamera.ScreenToWorldPoint(button), tapped);
		selected = null;
		button = controller.mapCamera.WorldToScreenPoint(locked.instantiatedButton.position);
		button.z = 0;
		Tap(button);
		Runner.Frames(30);
		Assert.Equal(controller.mapCamera.ScreenToWorldPoint(button), tapped);
		Assert.Null(selected);
	}
}
