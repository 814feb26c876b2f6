/*
 * Tests each game mode's win and lose rules by building the game scene out of bare GameObjects in
 * code instead of loading scene assets. Play builds the objects GameController reads under an
 * inactive root and hooks sceneLoaded to build the level content. It then activates the root, runs
 * frames until setup ends, and subscribes to GameWon, GameLost and ShowMoreBallsPopUp, which set
 * the three flags. Fill, Node, Add, Prefab, Piece and Droppable create components and registered
 * assets and fill their unset references. Hit and TurnEnds drive play through Engine, and the
 * tests read the outcome from the flags and from GetRemainingGoals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameModeTests : GameTest
{
	GameController gc;
	/// <summary>
	/// Set only by the message listeners that Play adds; xUnit builds a new test class instance per
	/// test case, so they start false in each case.
	/// </summary>
	bool won, offered, lost;

	// Unset scene references: a child object per GameObject or engine component field, empty arrays; prefabs stay unset.
	static T Fill<T>(T c) where T : Component
	{
		// Only public instance fields are examined; private serialized fields keep whatever value
		// they have.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			object v = f.GetValue(c);
			// A Unity object counts as set only when Unity's overloaded != says it is alive, so
			// destroyed references are treated as unset and refilled.
			if ((v is UnityEngine.Object o ? o != null : v != null) || f.Name.EndsWith("Prefab"))
				continue;
			if (t.IsArray)
				f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
			else if (t == typeof(AnimationCurve))
				f.SetValue(c, AnimationCurve.Linear(0f, 0f, 1f, 1f));
			else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && t.Assembly == typeof(Component).Assembly)
			{
				GameObject go = new GameObject(f.Name);
				go.transform.SetParent(c.transform, false);
				// A Transform field takes the child's own transform because a second Transform
				// cannot be added, and an abstract Renderer field gets a concrete SpriteRenderer.
				f.SetValue(c, t == typeof(GameObject) ? go : t == typeof(Transform) ? go.transform
					: go.AddComponent(t == typeof(Renderer) ? typeof(SpriteRenderer) : t == typeof(Collider2D) ? typeof(BoxCollider2D) : t));
			}
		}
		return c;
	}

	static GameObject Node(Transform parent, float x, float y, params Type[] comps)
	{
		// The node is named after its last component type, for example "Animator" for the cannon's
		// node, and "Node" when it has none.
		GameObject go = new GameObject(comps.Length > 0 ? comps.Last().Name : "Node", comps);
		// worldPositionStays false makes x and y local to the parent, so the spawner at (0, -0.5)
		// under the rotator moves with it.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	static T Add<T>(Transform parent, float x = 0f, float y = 0f) where T : Component
	{
		// Transform is special-cased because AddComponent cannot add a second Transform; that
		// branch returns the node's own transform without filling it.
		return typeof(T) == typeof(Transform) ? (T)(Component)Node(parent, x, y).transform : Fill(Node(parent, x, y).AddComponent<T>());
	}

	// An asset the code instantiates: kept out of the world, only its copies wake.
	static GameObject Prefab(string path, params Type[] comps)
	{
		GameObject go = new GameObject(path);
		// Components are added and filled while the object is inactive, so their Awake does not
		// run before Fill has set their references.
		go.SetActive(false);
		Resources.Register(path, go);
		// Each prefab gets a child SpriteRenderer before its own components are added.
		Node(go.transform, 0f, 0f, typeof(SpriteRenderer));
		foreach (Type t in comps)
			if (go.AddComponent(t) is Component c && t.Assembly != typeof(Component).Assembly)
				Fill(c);
		go.SetActive(true);
		return go;
	}

	// A piece of the level (hit by a ball on its collider).
	static T Piece<T>(Transform level, float x, float y = 0f, bool goal = true, int hits = 1) where T : CollisionableObject
	{
		GameObject go = Node(level, x, y, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Animator));
		go.tag = "CollisionableObject";
		// The sprite is assigned before the piece script is added, so the script finds a renderer
		// that already has a sprite.
		go.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Test/tile");
		T piece = Fill(go.AddComponent<T>());
		// Goal is the default, so tests pass false for pieces that must not count toward the
		// goals.
		piece.isGoal = goal;
		if (piece is MortalObject m)
			m.hitsResistance = hits;
		if (piece is MultiStateMortalObject s)
		{
			// One state sprite per hit, all the same: hits = 3 gives a three-element array.
			s.stateSprites = Enumerable.Repeat(go.GetComponent<SpriteRenderer>().sprite, hits).ToArray();
			// Fill has already made hitParticles a child GameObject; this gives it the
			// ParticleSystem that the hit code uses.
			s.hitParticles.AddComponent<ParticleSystem>();
		}
		return piece;
	}

	static T Droppable<T>(Transform level, float x) where T : DroppableObject
	{
		// The drop starts at y = -5 and is kinematic, so it stays put until a test sets
		// isKinematic false; it then falls to the floor collider at y = -7.
		GameObject go = Node(level, x, -5f, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
		go.GetComponent<Rigidbody2D>().isKinematic = true;
		return Fill(go.AddComponent<T>());
	}

	// Plays the host's part for the game scene of the first main-branch level of the type: the objects GameController
	// reads, and the level content when its scene loads; runs until the mode is set up and the board revealed.
	GameMode Play(LevelType type, Action<Transform> content, Action<Transform> scene = null)
	{
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
		// LoadConfig runs after the prefix is stored, and the test fails if ConfigLoaded does not
		// turn true within the runner's bound of 3000.
		AppConfig.Instance.LoadConfig();
		Assert.True(Runner.RunUntil(() => AppConfig.Instance.ConfigLoaded, 3000));
		AppConfig.Instance.goalReminderConfig.showAtStart = false;
		// Picks the lowest-numbered branch-0 level of the type; First throws if the loaded config
		// has no such level.
		Level.Instance.SelectedLevel = Level.Instance.levelsData.Values.Where(l => l.type == type && l.branch == 0).OrderBy(l => l.number).First();
		// These statics outlive a single test, so each run sets them again before the controller
		// reads them.
		GameController.startingPowerUps = new List<PowerUpType>();
		GameController.playWithSnowgies = false;
		GameController.generateLevelWithoutWaiting = true;

		Program.MakeOverlay();

		GameObject root = new GameObject("GameScene");
		// The root stays inactive until it is completed, so no component's Awake runs before every
		// reference below has been assigned.
		root.SetActive(false);
		Transform r = root.transform;
		Node(r, 0f, 0f, typeof(Camera)).tag = "MainCamera";
		gc = Node(r, 0f, 0f, typeof(ElmeNex.Platform.iOS.ReplayKit.ReplayKitController)).AddComponent<GameController>();
		gc.mainCamera = Camera.main;
		TileToBooster ttb = Add<TileToBooster>(gc.transform);
		ttb.gameObject.AddComponent<SpecialShots>().tileToBooster = ttb;
		ttb.normalBallPrefab = Prefab("Test/Ball", typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(Ball));
		// The rotator and spawner are assigned before Fill(cannon), so Fill leaves them as set and
		// only creates the references that are still missing.
		Cannon cannon = gc.cannon = Node(r, 0f, 4f, typeof(Animator)).AddComponent<Cannon>();
		cannon.rotator = Add<Transform>(cannon.transform);
		cannon.spawner = Add<Transform>(cannon.rotator, 0f, -0.5f);
		cannon.drawer = Add<TrajectoryDrawer>(cannon.transform);
		cannon.drawer.cannon = cannon;
		cannon.pool = Add<BallPool>(cannon.transform);
		// The pool's ball and the normal ball are the same registered prefab.
		cannon.pool.ball = ttb.normalBallPrefab;
		cannon.introTutorial = gc.introTutorial = Add<IntroTutorial>(r);
		Fill(cannon);
		gc.uIController = Add<GameUIController>(r);
		gc.uIController.undoScreen = Node(r, 0f, 0f, typeof(Animator)).AddComponent<UndoScreen>();
		Fill(gc.uIController.undoScreen);
		gc.scoreManager = Add<ScoreManager>(r);
		gc.scoreManager.scoreContainer = Add<ScoreContainer>(r);
		gc.scoreManager.scorePrefab = Prefab("Test/Score", typeof(MeshRenderer), typeof(TMPro.TextMeshPro), typeof(ScoreSign));
		gc.scoreManager.scorePrefab.GetComponent<ScoreSign>().textMeshPro = gc.scoreManager.scorePrefab.GetComponent<TMPro.TextMeshPro>();
		gc.goalContainer = Add<GoalContainer>(r);
		gc.gameWinSequence = Node(r, 0f, 0f, typeof(Animator)).AddComponent<GameWinSequence>();
		Fill(gc.gameWinSequence);
		gc.undoEffects = Add<UndoEffects>(r);
		gc.finalBounceEffect = Add<FinalBounceEffect>(r);
		gc.randomGoals = Add<RandomGoals>(r);
		gc.randomMaterials = Add<RandomTileMaterials>(r);
		gc.goalGlowPrefab = gc.gemGlowPrefab = Prefab("Test/Glow", typeof(ParticleSystem), typeof(GoalGlow));
		// The controller is filled last, after every explicit assignment, so only the references
		// that are still unset get placeholder children.
		Fill(gc);
		Backgrounds bg = Node(r, 0f, 0f).AddComponent<Backgrounds>();
		// A single background config with maxLevel 999 serves any level the tests select.
		bg.backgroundConfigs = new[] { new BackgroundConfig(null) { maxLevel = 999, backgroundPath = "Test/bg", holesBackgroundPath = "Test/hb", holesForegroundPath = "Test/hf" } };
		bg.introTutorial = gc.introTutorial;
		Fill(bg).elsaShadow.sharedMaterial = Resources.Load<Material>("Test/shadow");
		Add<SoundManager>(r);
		// The companion the scene holds reports itself loaded.
		Node(r, 0f, 0f, typeof(Animator), typeof(CompanionAnimationController));
		foreach (string wall in new[] { "LeftWall", "RightWall", "Hole3_", "Ceiling", "Floor" })
		{
			// Only the floor has a size, 20 by 1 at y = -7, so it is the only wall a falling
			// object can land on; the other walls are zero-sized and exist for their names and
			// tags.
			BoxCollider2D c = Node(r, 0f, wall == "Floor" ? -7f : 0f, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
			c.name = c.tag = wall;
			c.size = wall == "Floor" ? new Vector2(20f, 1f) : Vector2.zero;
		}
		// The optional hook adds mode-specific objects while the root is still inactive.
		scene?.Invoke(r);

		SceneManager.sceneLoaded += (s, m) =>
		{
			// The level object is tagged "Level" and kept inactive while content() builds the
			// pieces, so each piece's Awake runs once everything is in place.
			GameObject lv = new GameObject("Level", typeof(TilesToBend));
			lv.SetActive(false);
			lv.tag = "Level";
			content(lv.transform);
			lv.SetActive(true);
		};
		root.SetActive(true);
		// Both conditions must hold within 2000 runner steps; otherwise the test fails here,
		// before any listener is added.
		Assert.True(Runner.RunUntil(() => gc.ResourcesLoaded && Time.timeScale > 1f, 2000));
		Messenger.AddListener("GameWon", () => won = true);
		Messenger.AddListener<int, float>("GameLost", (s, p) => lost = true);
		// The continue offer's part: declined.
		Messenger.AddListener<bool>("ShowMoreBallsPopUp", undo =>
		{
			offered = true;
			// The arguments to CloseMoreBallsPopUp are the decline from the comment above: false,
			// false, zero balls and an empty string.
			Messenger.Broadcast("CloseMoreBallsPopUp", false, false, 0, string.Empty);
		});
		return gc.gameMode;
	}

	// The engine's part for a callback (collision, message): an exception is logged, as the engine does. The summary
	// popover a lose opens is the screens' part, not built here.
	void Engine(Action callback)
	{
		// Unity runs a coroutine synchronously up to its first yield, so the callback finishes
		// before StartCoroutine returns and the test can assert right after; an exception thrown
		// inside is logged by Unity and does not reach the test.
		gc.StartCoroutine(Call(callback));
	}

	static IEnumerator Call(Action callback)
	{
		callback();
		yield break;
	}

	// A ball of its own per hit (one ball's run of hits would make special shots).
	static Ball NewBall()
	{
		GameObject b = new GameObject("Ball");
		// The ball is inactive, so its own Awake and Update never run; it exists only as the
		// argument the hit and death code receive.
		b.SetActive(false);
		return b.AddComponent<Ball>();
	}

	void Hit(CollisionableObject piece)
	{
		Engine(() => piece.Hit(NewBall(), piece.transform.position, Vector2.down));
	}

	// The last ball in play leaves the board and reports its death.
	void TurnEnds()
	{
		// The count is set to one so that this BallDied is the death of the last live ball.
		gc.numBallsAlive = 1;
		Engine(() => Messenger.Broadcast("BallDied", NewBall(), true));
	}

	// With goals left, the last ball leaves the board with the cannon empty: the continue offer comes; declined, the
	// level is lost.
	void AssertLostForBalls()
	{
		// The pool is emptied first so the turn ends with no balls left in the cannon.
		gc.cannon.pool.RemoveBalls(gc.cannon.RemainingBalls());
		TurnEnds();
		// The result of RunUntil is not asserted; the three asserts below decide the outcome.
		Runner.RunUntil(() => lost || won, 1200);
		Assert.True(offered);
		Assert.True(lost);
		Assert.False(won);
	}

	[Theory]
	[InlineData(LevelType.COLORED)]
	[InlineData(LevelType.TORCH)]
	[InlineData(LevelType.TROLLS)]
	public void CollisionLevelCountsEachGoalOnceAndIsWonWhenAllAreDone(LevelType type)
	{
		List<CollisionableObject> goals = new List<CollisionableObject>();
		GameMode mode = Play(type, l =>
		{
			for (int i = 0; i < 2; i++)
				goals.Add(type == LevelType.COLORED ? Piece<MultiStateMortalObject>(l, 2f * i, 0f, true, 2) : type == LevelType.TORCH ? Piece<Torch>(l, 2f * i) : (CollisionableObject)Piece<Troll>(l, 2f * i));
			// A non-goal piece on the board checks that GetRemainingGoals counts only goals: two,
			// not three.
			Piece<MultiStateMortalObject>(l, -3f, 0f, false);
		});
		Assert.IsType<GameModeCollisions>(mode);
		Assert.Equal(2, mode.GetRemainingGoals());
		// Each goal is hit twice. A COLORED tile needs both hits, and for torches and trolls the
		// second hit must not count again, so one goal done leaves 1.
		Hit(goals[0]);
		Hit(goals[0]);
		Assert.Equal(1, mode.GetRemainingGoals());
		Assert.False(won);
		Hit(goals[1]);
		Hit(goals[1]);
		Assert.True(won);
	}

	[Fact]
	public void CollisionLevelWithGoalsLeftIsLostWhenTheBallsRunOut()
	{
		Play(LevelType.COLORED, l => Piece<MultiStateMortalObject>(l, 0f));
		AssertLostForBalls();
	}

	// Level_05 lets 2 crystals be lost: of 4, 2 must be lit; a crystal hit after its danger look breaks.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TrollCrystalLevelIsWonAtItsMinimumAndLostWhenTooManyCrystalsBreak(bool win)
	{
		List<TrollCrystal> crystals = new List<TrollCrystal>();
		Play(LevelType.TROLLS_CRYSTALS, l =>
		{
			for (int i = 0; i < 4; i++)
				crystals.Add(Piece<TrollCrystal>(l, 2f * i));
			// A zero minimum hit time lets the test's back-to-back hits all count.
			crystals.ForEach(c => c.minimunHitTime = 0f);
		});
		// Win: the first two crystals take one hit each. Lose: three crystals take three hits
		// each, which breaks more than the two allowed.
		foreach (TrollCrystal crystal in crystals.Take(win ? 2 : 3))
			for (int i = 0; i < (win ? 1 : 3); i++)
				Hit(crystal);
		Assert.Equal(win, won);
		Assert.Equal(!win, lost);
		Assert.False(offered);
	}

	[Fact]
	public void BreakingAFragileObjectLosesTheLevel()
	{
		FragileObject fragile = null;
		Play(LevelType.COLORED, l =>
		{
			Piece<MultiStateMortalObject>(l, 0f);
			fragile = Node(l, 3f, 0f, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D)).AddComponent<FragileObject>();
			fragile.GetComponent<Rigidbody2D>().isKinematic = true;
			Fill(fragile);
		});
		// Pushing the fragile object must lose the level at once, without the continue offer.
		Engine(() => fragile.Push(Vector2.left, fragile.transform.position));
		Assert.True(lost);
		Assert.False(offered);
	}

	[Fact]
	public void AfterAWinAFragileObjectFallingIntoAHoleIsOnlyHiddenAndTheLevelStaysWon()
	{
		MultiStateMortalObject goal = null;
		FragileObject fragile = null;
		Play(LevelType.COLORED, l =>
		{
			goal = Piece<MultiStateMortalObject>(l, 0f);
			fragile = Node(l, 3f, 0f, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D)).AddComponent<FragileObject>();
			fragile.GetComponent<Rigidbody2D>().isKinematic = true;
			Fill(fragile);
		});
		Hit(goal);
		Assert.True(Runner.RunUntil(() => won, 600));
		// Once the level is won, the fragile object is made dynamic and a Hole-tagged collider is
		// placed at its spot (3, 0), so it falls in.
		fragile.GetComponent<Rigidbody2D>().isKinematic = false;
		Node(fragile.transform.parent, 3f, 0f, typeof(BoxCollider2D)).tag = "Hole";
		Assert.True(Runner.RunUntil(() => !fragile.gameObject.activeSelf, 100));
		// The extra frames give any late lose handling time to run before the flag is checked.
		Runner.Frames(5);
		Assert.False(lost);
	}

	// Gems (crystal balls) rest on the board until the shot frees them; each one that falls to the floor counts.
	[Theory]
	[InlineData(LevelType.DROP_HEART, true)]
	[InlineData(LevelType.CRYSTAL_BALL, true)]
	[InlineData(LevelType.DROP_HEART, false)]
	public void DropLevelIsWonWhenEveryGoalFallsToTheFloor(LevelType type, bool win)
	{
		List<DroppableObject> drops = new List<DroppableObject>();
		GameMode mode = Play(type, l =>
		{
			for (int i = 0; i < 2; i++)
			{
				DroppableObject d = type == LevelType.DROP_HEART ? Droppable<TrollGem>(l, 2f * i) : (DroppableObject)Droppable<CrystalBall>(l, 2f * i);
				if (d is TrollGem gem)
				{
					// One colour sprite, with illuminated sharing the same list, is enough for the
					// gem to draw itself.
					gem.colors = new List<Sprite> { Resources.Load<Sprite>("Test/gem") };
					gem.illuminated = gem.colors;
					gem.colliders = new List<PolygonCollider2D>();
				}
				drops.Add(d);
			}
		});
		Assert.IsType(type == LevelType.DROP_HEART ? typeof(GameModeDrop) : typeof(GameModeCrystalBall), mode);
		Assert.Equal(2, mode.GetRemainingGoals());
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		drops[0].RigidBody.isKinematic = false;
		// The first drop falls from y = -5 onto the floor at y = -7; reaching it lowers the count
		// from 2 to 1.
		Assert.True(Runner.RunUntil(() => mode.GetRemainingGoals() == 1, 600));
		Assert.False(won);
		drops[1].RigidBody.isKinematic = false;
		Assert.True(Runner.RunUntil(() => won, 600));
	}

	// The sculpture's pieces must be placed in their order.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BuildLevelIsWonWhenThePiecesArePlacedInOrder(bool win)
	{
		List<BuildingObject> bricks = new List<BuildingObject>();
		GameMode mode = PlaySculpture(bricks);
		Assert.IsType<GameModeBuild>(mode);
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		// The bricks are hit in reverse, with orders 3, 2 and 1; only order 1 is the next one due,
		// so the goals left go from 3 to 2.
		for (int i = 2; i >= 0; i--)
			Hit(bricks[i]);
		Assert.False(won);
		Assert.Equal(2, mode.GetRemainingGoals());
		// Orders 2 and 3 follow in sequence, and the last one wins.
		Hit(bricks[1]);
		Hit(bricks[2]);
		Assert.True(won);
	}

	// A sculpture level of three pieces, ordered 1 to 3.
	GameMode PlaySculpture(List<BuildingObject> bricks)
	{
		return Play(LevelType.BUILD_A_SCULPTURE, l =>
		{
			for (int i = 1; i <= 3; i++)
			{
				BuildingObject brick = Piece<BuildingObject>(l, 2f * i);
				brick.order = i;
				brick.piece = Prefab("Test/Piece" + i);
				bricks.Add(brick);
			}
		});
	}

	// An undone shot takes back the pieces it placed, so placing them again counts.
	[Fact]
	public void BuildLevelShotUndoneTakesBackThePiecesItPlaced()
	{
		List<BuildingObject> bricks = new List<BuildingObject>();
		GameMode mode = PlaySculpture(bricks);
		// The Caretaker is taken from the controller's object; its snapshot is taken before the
		// hit so that restoring it undoes that shot.
		Caretaker caretaker = gc.GetComponent<Caretaker>();
		caretaker.SaveMementos();
		Hit(bricks[0]);
		Assert.Equal(2, mode.GetRemainingGoals());
		caretaker.RestoreMementos();
		// The restore brings the placed piece back, so all three count again and hitting them in
		// order wins.
		Assert.Equal(3, mode.GetRemainingGoals());
		bricks.ForEach(Hit);
		Assert.True(won);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FightTheFreezingLevelIsWonWhenTheSnowIsCleared(bool win)
	{
		List<MultiStateMortalObject> tiles = new List<MultiStateMortalObject>();
		// The snow prefab is created before Play so the tiles can point to it while the level is
		// built.
		GameObject snow = Prefab("Test/Snow", typeof(SnowCover));
		GameMode mode = Play(LevelType.FIGHT_THE_FREEZING, l =>
		{
			for (int i = 0; i < 2; i++)
			{
				MultiStateMortalObject tile = Piece<MultiStateMortalObject>(l, 2f * i, 0f, false);
				tile.snowCoverPrefab = snow;
				// Renderers are initialised before Cover, which puts the snow on top of them.
				tile.InitializeRenderers();
				tile.Cover(CoverType.SNOW);
				tiles.Add(tile);
			}
		});
		Assert.IsType<GameModeFightTheFreezing>(mode);
		Assert.Equal(2, mode.GetRemainingGoals());
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		// The cover itself is hit rather than the tile; clearing the first of the two does not
		// win.
		Engine(() => tiles[0].cover.GetHit(NewBall(), tiles[0].transform.position));
		Assert.False(won);
		Engine(() => tiles[1].cover.GetHit(NewBall(), tiles[1].transform.position));
		Assert.True(won);
	}

	// Level_09's extra "01210": no cover on the outer holes, one hole under ice of 2 (one hit opens it), two open ones.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HolesLevelIsWonWhenTheIcedHolesAreOpened(bool win)
	{
		for (int i = 1; i <= 5; i++)
			Prefab("OnDemand/Game/SnowgieHoleCover" + i, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(HoleCover));
		GameMode mode = Play(LevelType.HOLES, l => Piece<MultiStateMortalObject>(l, 0f, 0f, false), r =>
		{
			gc.holeCovers = Add<HoleCovers>(r);
			// Five positions at y = -6 with x = -4, -2, 0, 2, 4 (2i - 4 for i = 0 to 4).
			gc.holeCovers.coversPositions = Enumerable.Range(0, 5).Select(i => Add<Transform>(r, 2f * i - 4f, -6f)).ToArray();
			gc.elsaController = Node(r, 0f, 0f, typeof(Animator)).AddComponent<ElsaAnimationController>();
		});
		Assert.IsType<GameModeHoles>(mode);
		// The covers are created after setup, so the test waits until three exist.
		Assert.True(Runner.RunUntil(() => gc.holeCovers.covers.Length == 3, 600));
		Assert.Equal(1, mode.GetRemainingGoals());
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		// The first hit alone must not win; the second must.
		Hit(gc.holeCovers.covers[0]);
		Assert.False(won);
		Hit(gc.holeCovers.covers[1]);
		Assert.True(won);
	}

	// Level_10: 3 snowgies to knock off their tiles, at most 2 on the board; new ones come when none is left at a turn's
	// end, and the level is lost when no tile is left for them.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SnowgieLevelIsWonWhenEnoughSnowgiesAreKnockedOff(bool win)
	{
		GameObject prefab = Prefab("Test/Snowgie", typeof(CircleCollider2D), typeof(Animator), typeof(Snowgie));
		GameMode mode = Play(LevelType.SNOWGIE, l =>
		{
			// Win: three tiles with 3 hits each survive the hits. Lose: two tiles with 1 hit each
			// die, which leaves no tile for new snowgies.
			for (int i = 0; i < (win ? 3 : 2); i++)
				Piece<MultiStateMortalObject>(l, 2f * i, 0f, false, win ? 3 : 1);
		}, r => Add<RandomSnowgies>(gc.transform).snowgiePrefab = prefab);
		Assert.IsType<GameModeSnowgies>(mode);
		RandomSnowgies snowgies = gc.GetComponentInChildren<RandomSnowgies>();
		// ToList copies the list, since the hits can change actualSnowgies while the loop runs.
		foreach (Snowgie snowgie in snowgies.actualSnowgies.ToList())
			Hit(snowgie.tile);
		Assert.True(Runner.RunUntil(() => mode.GetRemainingGoals() == 1, 300));
		// The tiles hit die; then the turn ends.
		Runner.Frames(30);
		TurnEnds();
		Assert.Equal(!win, lost);
		Assert.False(offered);
		if (!win)
			return;
		Assert.Equal(3, snowgies.actualSnowgies.Count);
		// The new snowgie lands.
		Runner.Frames(200);
		// Index 2 is the snowgie that came at the turn's end; knocking it off reaches the goal.
		Hit(snowgies.actualSnowgies[2].tile);
		Assert.True(Runner.RunUntil(() => won, 300));
	}

	// Level_17: 4 ducklings, at most 2 on the board; one knocked off its tile falls into the nearest hole, and a ball into
	// that hole rescues it; at a turn's end with none left on the board, new ones come for the ducklings still to knock off.
	[Fact]
	public void DucklingLevelIsWonWhenEnoughDucklingsAreRescued()
	{
		GameObject prefab = Prefab("Test/Duckling", typeof(CircleCollider2D), typeof(Animator), typeof(Duckling));
		Hole hole = null;
		GameMode mode = Play(LevelType.DUCKLINGS, l =>
		{
			for (int i = 0; i < 3; i++)
				Piece<MultiStateMortalObject>(l, 2f * i, 0f, false, 9);
		}, r =>
		{
			Add<RandomSnowgies>(gc.transform).ducklingPrefab = prefab;
			gc.holeCovers = Add<HoleCovers>(r);
			gc.holeCovers.coversPositions = Enumerable.Range(0, 5).Select(i => Add<Transform>(r, 2f * i - 4f, -6f)).ToArray();
			// The hole sits at the centre position, x = 0 on y = -6.
			hole = Add<Hole>(gc.holeCovers.coversPositions[2]);
			hole.id = "center";
		});
		RandomSnowgies ducklings = gc.GetComponentInChildren<RandomSnowgies>();
		for (int turn = 0; turn < 2; turn++)
		{
			// Dead ducklings are skipped so that only the ones still on the board are knocked off.
			foreach (Snowgie duckling in ducklings.actualSnowgies.Where(d => !d.dead).ToList())
				Hit(duckling.tile);
			// They fall into the hole.
			Runner.Frames(300);
			// Ducklings knocked off but not yet rescued do not lower the count: 4 before the first
			// rescue, then 2 before the second.
			Assert.Equal(4 - 2 * turn, mode.GetRemainingGoals());
			Engine(() => Messenger.Broadcast("BallInTheHole", hole, NewBall()));
			TurnEnds();
			Runner.Frames(200);
		}
		Assert.True(won);
	}

	// Level_11's extra "3_2_0_0": 3 tiles green and 2 red.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void PaintLevelIsWonWhenEachColourHasItsTiles(bool win)
	{
		List<CanvasObject> tiles = new List<CanvasObject>();
		GameObject splash = Prefab("Test/Splash", typeof(MeshFilter), typeof(MeshRenderer), typeof(SpriteMeshRenderer), typeof(PaintSplash));
		Sprite sprite = Resources.Load<Sprite>("Test/splash");
		// The splash's mesh is built from the same sprite that its SpriteMeshRenderer is given.
		splash.GetComponent<MeshFilter>().mesh = SpriteMeshRenderer.GetSpriteMesh(sprite);
		(splash.GetComponent<PaintSplash>().spriteMeshRenderer = splash.GetComponent<SpriteMeshRenderer>()).sprite = sprite;
		GameMode mode = Play(LevelType.PAINT, l =>
		{
			for (int i = 0; i < 5; i++)
				tiles.Add(Piece<CanvasObject>(l, 2f * i - 4f));
			tiles.ForEach(t => t.splashObject = splash);
		});
		Assert.IsType<GameModePaint>(mode);
		Assert.Equal(5, mode.GetRemainingGoals());
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		for (int i = 0; i < 5; i++)
		{
			// won is checked before each paint, so only the fifth paint may win: tiles 0 to 2
			// green and 3 and 4 red.
			Assert.False(won);
			tiles[i].Paint(i < 3 ? PaintColor.GREEN : PaintColor.RED);
		}
		Assert.True(won);
	}

	// Level_12's extra: 25000 points.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ScoreLevelIsWonWhenTheScoreReachesItsGoal(bool win)
	{
		GameMode mode = Play(LevelType.SCORE, l => Piece<MultiStateMortalObject>(l, 0f));
		Assert.IsType<GameModeScore>(mode);
		// 20000 points alone must not win; in the lose case the level ends still under its goal.
		gc.scoreManager.AddScore(20000);
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		Runner.Frames(10);
		Assert.False(won);
		// 5000 more reaches 25000, and the win is awaited within 60 runner steps.
		gc.scoreManager.AddScore(5000);
		Assert.True(Runner.RunUntil(() => won, 60));
	}

	// Level_13's extra: 3 sunflowers opened; a hit opens a sunflower one step.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SunflowerLevelIsWonWhenEnoughSunflowersOpen(bool win)
	{
		List<SunflowerObject> flowers = new List<SunflowerObject>();
		GameObject bomb = Prefab("Test/Bomb", typeof(CircleCollider2D), typeof(Bomb));
		GameMode mode = Play(LevelType.SUNFLOWER, l =>
		{
			for (int i = 0; i < 4; i++)
			{
				SunflowerObject flower = Piece<SunflowerObject>(l, 2.5f * i - 4f);
				// One closed flower and three SemiOpened2 flowers; the 3, 2, 1, 0 counts below
				// show that one hit opens a SemiOpened2 flower but not the closed one.
				flower.state = i == 0 ? SunflowerState.Closed : SunflowerState.SemiOpened2;
				flower.bombPrefab = bomb;
				flowers.Add(flower);
			}
		});
		Assert.IsType<GameModeSunflowers>(mode);
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		for (int i = 0; i < 4; i++)
		{
			Assert.False(won);
			Hit(flowers[i]);
			Assert.Equal(new[] { 3, 2, 1, 0 }[i], mode.GetRemainingGoals());
		}
		Assert.True(won);
	}

	// Level_14's extra: 5 honeys, collected by hitting the pieces the bees covered with honey.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void HoneyLevelIsWonWhenEnoughHoneyIsCollected(bool win)
	{
		List<MultiStateMortalObject> tiles = new List<MultiStateMortalObject>();
		GameObject honey = Prefab("Test/Honey", typeof(HoneyCover));
		GameMode mode = Play(LevelType.HONEY, l =>
		{
			// The honeycomb sits apart at y = 3 and is not a goal; its bee prefab is an empty
			// registered asset.
			Piece<HoneyComb>(l, 0f, 3f, false).beePrefab = Prefab("Test/Bee");
			for (int i = 0; i < 5; i++)
				tiles.Add(Piece<MultiStateMortalObject>(l, 2f * i - 4f, 0f, false, 2));
			tiles.ForEach(t => t.honeyCoverPrefab = honey);
		});
		Assert.IsType<GameModeHoney>(mode);
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		foreach (MultiStateMortalObject tile in tiles)
		{
			Assert.False(won);
			// Each tile is covered directly before it is hit; the hit takes the honey and leaves
			// the tile's hit count at 0.
			tile.Cover(CoverType.HONEY);
			Hit(tile);
			Assert.Equal(0, tile.GetCurrentHits);
		}
		Assert.True(won);
	}

	// A shape is revealed when the last piece in front of it is destroyed.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void RevealLevelIsWonWhenEveryShapeIsUncovered(bool win)
	{
		List<MultiStateMortalObject> pegs = new List<MultiStateMortalObject>();
		GameMode mode = Play(LevelType.REVEAL_THE_SHAPES, l =>
		{
			// The shape is a kinematic 3-by-1 trigger at the origin, covering the pegs at x = -0.5
			// and 0.5 but not the piece at x = 4.
			GameObject shape = Node(l, 0f, 0f, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D));
			shape.GetComponent<Rigidbody2D>().isKinematic = true;
			shape.GetComponent<BoxCollider2D>().isTrigger = true;
			shape.GetComponent<BoxCollider2D>().size = new Vector2(3f, 1f);
			Fill(shape.AddComponent<ShapeObject>()).ShowEnterEffects = false;
			pegs.Add(Piece<MultiStateMortalObject>(l, -0.5f, 0f, false));
			pegs.Add(Piece<MultiStateMortalObject>(l, 0.5f, 0f, false));
			Piece<MultiStateMortalObject>(l, 4f, 0f, false);
		});
		Assert.IsType<GameModeRevealTheShapes>(mode);
		Assert.Equal(1, mode.GetRemainingGoals());
		if (!win)
		{
			AssertLostForBalls();
			return;
		}
		Hit(pegs[0]);
		// With one peg still in front, 30 frames pass without a win; destroying the second peg
		// reveals the shape.
		Runner.Frames(30);
		Assert.False(won);
		Hit(pegs[1]);
		Assert.True(Runner.RunUntil(() => won, 60));
	}
}
