/*
 * Integration tests that wire a level scene by hand and then drive it with simulated mouse input
 * and frame steps. Play registers prefabs, builds an inactive scene root with the camera,
 * GameController, cannon, UI and walls, and hooks the level content to the scene load, then
 * activates the root and waits for control. Fill, Add, Prefab and Piece supply the objects the
 * scene expects, and Peg records every peg in `pegs` in creation order so tests can refer to
 * `pegs[0]` and `pegs[1]`. Drag, Tap and Shot stand in for the player, and Dispose fails any test
 * whose log holds an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GameplayTests : GameTest
{
	/// <summary>
	/// Set by Play and read by every test and by Press.
	/// </summary>
	GameController gc;
	/// <summary>
	/// Filled by Peg in call order inside each content callback, so `pegs[0]` is the first peg that
	/// callback creates.
	/// </summary>
	readonly List<MultiStateMortalObject> pegs = new List<MultiStateMortalObject>();

	// Unset scene references: a child object per GameObject or engine component field (with depth, game components
	// too, filled in turn), empty arrays, flat curves.
	static T Fill<T>(T c, int depth = 0) where T : Component
	{
		// Only public instance fields are visited, so private serialized fields stay as they were.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			object v = f.GetValue(c);
			// Fields that already hold something are kept: a live engine object, a curve with
			// keys, or any other non-null value. A boxed value-type field is never null, so ints,
			// floats and structs are always skipped.
			if (v is UnityEngine.Object o ? o != null : v is AnimationCurve a ? a.length > 0 : v != null)
				continue;
			// An empty array of the field's element type stands in for a missing list.
			if (t.IsArray)
				f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
			else if (t == typeof(AnimationCurve))
				f.SetValue(c, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
			else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && (t.Assembly == typeof(Component).Assembly
				|| depth > 0 && !t.IsAbstract && !typeof(Popover).IsAssignableFrom(t)))
			{
				// A LeaderboardUI field's object is built with a ScrollRect already on it, and a
				// ContinueBallsDeal field's object with a CanvasGroup, before the field's own
				// component is added.
				GameObject go = new GameObject(f.Name, t == typeof(LeaderboardUI) ? typeof(ScrollRect) : t == typeof(ContinueBallsDeal) ? typeof(CanvasGroup) : typeof(Transform));
				go.transform.SetParent(c.transform, false);
				// A GameObject field receives the new object itself and a Transform field its
				// transform. The abstract engine types Renderer and Collider2D get SpriteRenderer
				// and BoxCollider2D, because AddComponent needs a concrete type.
				Component n = t == typeof(GameObject) ? null : t == typeof(Transform) ? go.transform
					: go.AddComponent(t == typeof(Renderer) ? typeof(SpriteRenderer) : t == typeof(Collider2D) ? typeof(BoxCollider2D) : t);
				// The null-coalesce picks the object in the GameObject case, where `n` was set to
				// null.
				f.SetValue(c, n ?? (object)go);
				// Only game components are filled in turn, one level shallower. With depth 1 the
				// child's own game-component fields stay unset, because the nested call runs at
				// depth 0.
				if (n is MonoBehaviour && t.Assembly != typeof(Component).Assembly)
					Fill(n, depth - 1);
			}
		}
		return c;
	}

	/// <summary>
	/// Places a new named child at a local (x, y) on z 0 and returns the requested component.
	/// </summary>
	static T Add<T>(string name, Transform parent, float x = 0f, float y = 0f) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		// Every GameObject already has a Transform and AddComponent cannot add another, so the
		// existing one is returned.
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}

	// A prefab: an asset, so only its copies wake.
	static GameObject Prefab(string name, params Type[] comps)
	{
		GameObject go = new GameObject(name);
		// Registered under "Test/" plus the name, the same path scheme the Backgrounds config and
		// the shadow material use.
		Resources.Register("Test/" + name, go);
		foreach (Type t in comps)
			go.AddComponent(t);
		return go;
	}

	static GameObject BallPrefab(BallType type, Type kind)
	{
		// Names combine the class and the ball type, for example "BoosterBallFIRE".
		GameObject go = Prefab(kind.Name + type, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(SpriteRenderer), kind);
		go.GetComponent<CircleCollider2D>().radius = 0.192f;
		Ball ball = go.GetComponent<Ball>();
		ball.type = type;
		// Only booster balls get particle prefabs, one "Fx" object shared for both death and hit.
		if (ball is BoosterBall booster)
			booster.deathParticles = booster.hitParticles = Prefab("Fx");
		return go;
	}

	static GameObject BombPrefab(Type kind)
	{
		GameObject bomb = Prefab(kind.Name, typeof(CircleCollider2D), typeof(Rigidbody2D), kind);
		CircleCollider2D area = bomb.GetComponent<CircleCollider2D>();
		// A radius-2 trigger. In the Sun Blast test, pegs 6 units apart leave only one inside it,
		// and in the shockwave case a peg 1.5 units from the booster lies within reach.
		area.radius = 2f;
		// The collider and the rigidbody are both set from the same assignment chain, so the bomb
		// is a kinematic trigger.
		area.isTrigger = bomb.GetComponent<Rigidbody2D>().isKinematic = true;
		bomb.GetComponent<Bomb>().explosionParticles = Prefab("Blast");
		return bomb;
	}

	static T Piece<T>(Transform level, float x, float y) where T : MortalObject
	{
		// The level transform is the parent, and the position is local to it.
		T piece = Add<T>(typeof(T).Name, level, x, y);
		// The tag the gameplay code matches on for hittable objects.
		piece.tag = "CollisionableObject";
		piece.gameObject.AddComponent<CircleCollider2D>().radius = 0.3f;
		piece.gameObject.AddComponent<SpriteRenderer>();
		return piece;
	}

	MultiStateMortalObject Peg(Transform level, float x, float y, int hits = 1, bool goal = true)
	{
		MultiStateMortalObject peg = Piece<MultiStateMortalObject>(level, x, y);
		peg.hitsResistance = hits;
		peg.isGoal = goal;
		// One sprite slot per hit, so the array length follows the resistance.
		peg.stateSprites = new Sprite[hits];
		pegs.Add(peg);
		return peg;
	}

	// Plays the host's part for the level scene (Level_01, LOW quality): the scene objects that GameController and its
	// helpers read, and the level content when its scene loads. Runs until the board is revealed and control given.
	GameController Play(Action<Transform> content, int balls = 10, params PowerUpType[] preLevel)
	{
		// Set again here because Play can follow other setup, and the config that loads next reads
		// this prefix.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
		AppConfig.Instance.LoadConfig();
		// Fails the test unless the config reports itself loaded within the limit.
		Assert.True(Runner.RunUntil(() => AppConfig.Instance.ConfigLoaded, 3000));
		AppConfig.Instance.goalReminderConfig.showAtStart = false;
		// Level 1 is selected and the info reloaded before the ball count is overwritten with the
		// test's value.
		Level.Instance.SelectedLevel = Level.Instance.GetLevel(1);
		Level.Instance.ReloadLevelsInfo();
		Level.Instance.SelectedLevel.balls = balls;
		// A fresh list, so a test's pre-level power-ups do not leak into the next test through the
		// static field.
		GameController.startingPowerUps = new List<PowerUpType>(preLevel);
		GameController.playWithSnowgies = false;

		Program.MakeOverlay();

		GameObject root = new GameObject("LevelScene");
		// The root stays inactive while everything below is wired. Components on an inactive
		// hierarchy get no Awake, so nothing starts until the root is activated at the end.
		root.SetActive(false);
		Transform r = root.transform;
		Camera cam = Add<Camera>("Main Camera", r);
		cam.tag = "MainCamera";
		cam.orthographic = true;
		// An orthographic size of 7 shows y from -7 to 7, matching the ceiling and floor walls
		// below.
		cam.orthographicSize = 7f;
		cam.transform.position = new Vector3(0f, 0f, -10f);
		gc = Add<GameController>("GameController", r);
		gc.gameObject.AddComponent<ElmeNex.Platform.iOS.ReplayKit.ReplayKitController>();
		gc.gameObject.AddComponent<GesturesHandler>();
		gc.gameObject.AddComponent<TapRecognizer>();
		gc.gameObject.AddComponent<DragRecognizer>();
		// The same TileToBooster serves SpecialShots, the ball prefabs and the Boosters Pack
		// button.
		TileToBooster ttb = Add<TileToBooster>("SpecialShots", gc.transform);
		ttb.gameObject.AddComponent<SpecialShots>().tileToBooster = ttb;
		ttb.normalBallPrefab = BallPrefab(BallType.NORMAL, typeof(Ball));
		ttb.fireBallPrefab = BallPrefab(BallType.FIRE, typeof(Fireball));
		ttb.growingBallPrefab = BallPrefab(BallType.GROWING, typeof(GrowingBall));
		ttb.scoreMultiplierBallPrefab = BallPrefab(BallType.SCORE_MULTIPLIER, typeof(Ball));
		ttb.doubleBoosterBallPrefab = BallPrefab(BallType.DOUBLE_BALL, typeof(BoosterBall));
		ttb.fireBoosterBallPrefab = BallPrefab(BallType.FIRE, typeof(BoosterBall));
		ttb.growingBoosterBallPrefab = BallPrefab(BallType.GROWING, typeof(BoosterBall));
		ttb.scoreBoosterBallPrefab = BallPrefab(BallType.SCORE_MULTIPLIER, typeof(BoosterBall));
		// Seven booster tile prefabs, each with a "Trail" child assigned through the BoosterObject
		// base.
		ttb.boosterTilePrefabs = Enumerable.Range(0, 7).Select(i =>
		{
			GameObject tile = Prefab("Tile", typeof(CircleCollider2D), typeof(BallModifierObject));
			tile.GetComponent<BoosterObject>().trail = Add<Transform>("Trail", tile.transform).gameObject;
			return tile;
		}).ToArray();
		gc.mainCamera = cam;
		// Every layer except "Ball", so balls pass through each other in physics queries and
		// predictions.
		gc.ballsLayerMask = gc.predictionLayerMask = gc.ballsNoPhysicsObjectsLayerMask = ~LayerMask.GetMask("Ball");

		// At world y 4, the rotator's 180 degree turn puts the spawner 0.5 below it at y 3.5. The
		// cannon therefore points straight down at x 0, where several tests put a peg.
		Cannon cannon = gc.cannon = Add<Cannon>("Cannon", r, 0f, 4f);
		cannon.gameObject.AddComponent<Animator>();
		cannon.rotator = Add<Transform>("Rotator", cannon.transform);
		cannon.rotator.localEulerAngles = new Vector3(0f, 0f, 180f);
		cannon.spawner = Add<Transform>("Spawner", cannon.rotator, 0f, 0.5f);
		cannon.drawer = Add<LineRenderer>("Drawer", cannon.transform).gameObject.AddComponent<TrajectoryDrawer>();
		cannon.drawer.cannon = cannon;
		Fill(cannon.drawer);
		cannon.pool = Add<BallPool>("Pool", cannon.transform, 2f, 0f);
		// The pool reuses the normal ball prefab from TileToBooster.
		cannon.pool.ball = ttb.normalBallPrefab;
		Fill(cannon.pool);
		cannon.introTutorial = gc.introTutorial = Add<IntroTutorial>("Intro", r);
		gc.introTutorial.cannon = cannon;
		cannon.shootParticle = Add<ParticleSystem>("ShotParticles", cannon.transform).gameObject;
		Fill(cannon);

		GameUIController ui = Add<GameUIController>("GameUI", r);
		gc.uIController = ui;
		LevelPopoverLandscape popover = Add<LevelPopoverLandscape>("LevelPopover", ui.transform);
		popover.gameObject.AddComponent<Animator>();
		popover.gameObject.AddComponent<CanvasGroup>();
		// Each star gets an Image and an inactive "Particles" child. The fields are set by
		// reflection on LevelPopover, where the names star1 to star3 are declared.
		foreach (string star in new[] { "star1", "star2", "star3" })
		{
			Transform st = Add<Transform>(star, popover.transform);
			Add<Image>("Image", st);
			Add<Transform>("Particles", st).gameObject.SetActive(false);
			typeof(LevelPopover).GetField(star).SetValue(popover, st.gameObject);
		}
		popover.panelParent = Add<Transform>("Panels", popover.transform).gameObject;
		Add<Transform>("Panel0", popover.panelParent.transform);
		// The second panel is a RectTransform, unlike the first.
		Add<RectTransform>("Panel1", popover.panelParent.transform);
		popover.ribbon = Add<RectTransform>("Ribbon", popover.transform).gameObject;
		popover.snowgiesRender = Add<Transform>("Snowgies", popover.transform).gameObject;
		Add<Animator>("Animator", Add<Transform>("Render", popover.snowgiesRender.transform));
		popover.goalsLeft = Fill(Add<GoalContainer>("GoalsLeft", popover.transform)).gameObject;
		popover.selectBalls = Add<ScrollRect>("SelectBalls", popover.transform).gameObject;
		Fill(popover.selectBalls.AddComponent<BuyBallsSelector>());
		popover.leaderboard = Fill(Add<ScrollRect>("Leaderboard", popover.transform).gameObject.AddComponent<LeaderboardUI>());
		popover.leaderboard.leaderboardElement = Prefab("Row");
		Fill(popover.leaderboard.leaderboardElement.AddComponent<LeaderboardElementUI>());
		// Depth 1 lets the popover's game-component fields be created and filled once. Fill skips
		// Popover types themselves, so nested popovers stay unset.
		ui.levelPopover = Fill(popover, 1);
		Fill(ui);
		gc.scoreManager = Add<ScoreManager>("Score", r);
		gc.scoreManager.scoreContainer = Fill(Add<ScoreContainer>("ScoreContainer", r));
		gc.goalContainer = Fill(Add<GoalContainer>("Goals", r));
		gc.gameWinSequence = Fill(Add<GameWinSequence>("WinSequence", r));
		gc.gameWinSequence.gameObject.AddComponent<Animator>();
		gc.undoEffects = gc.gameObject.AddComponent<UndoEffects>();
		gc.undoEffects.animationTime = 1f;
		Fill(gc.undoEffects, 1);
		ui.undoScreen = Fill(Add<Animator>("UndoScreen", ui.transform).gameObject.AddComponent<UndoScreen>());
		gc.elsaController = Add<Animator>("Elsa", r).gameObject.AddComponent<ElsaAnimationController>();
		// The four power-up buttons go under the GameController, where Press finds them with
		// GetComponentInChildren.
		foreach (Type kind in new[] { typeof(BoostersPackPowerUpButton), typeof(FireballPowerupButton), typeof(SuperAimPowerUpButton), typeof(SunBlastPowerUpButton) })
		{
			PowerUpButton b = (PowerUpButton)Add<Transform>(kind.Name, gc.transform).gameObject.AddComponent(kind);
			// Any type not matched earlier in this chain falls to BOOSTERS_PACK.
			b.powerUpType = kind == typeof(FireballPowerupButton) ? PowerUpType.FIREBALL : kind == typeof(SuperAimPowerUpButton) ? PowerUpType.SUPER_AIM
				: kind == typeof(SunBlastPowerUpButton) ? PowerUpType.SUN_BLAST : PowerUpType.BOOSTERS_PACK;
			if (b is BoostersPackPowerUpButton pack)
			{
				pack.tileToBooster = ttb;
				// A single-key curve, so Fill leaves it in place instead of setting its flat
				// default.
				pack.dampingCurve = new AnimationCurve(new Keyframe(0f, 0f));
			}
			else if (b is SunBlastPowerUpButton sun)
			{
				sun.maskedBackground = Add<MeshRenderer>("Mask", sun.transform).gameObject.AddComponent<MaskedBackground>();
				sun.draggableBombPrefab = BombPrefab(typeof(DraggableBomb));
			}
			Fill(b);
		}
		gc.finalBounceEffect = Add<FinalBounceEffect>("FinalBounce", r);
		gc.randomGoals = Add<RandomGoals>("RandomGoals", r);
		gc.randomMaterials = Add<RandomTileMaterials>("RandomMaterials", r);
		gc.goalGlowPrefab = Prefab("GoalGlow", typeof(ParticleSystem), typeof(GoalGlow));
		Fill(gc);
		Backgrounds bg = Add<Backgrounds>("Backgrounds", r);
		bg.introTutorial = gc.introTutorial;
		// One config whose maxLevel of 999 covers level 1. The asset paths point at "Test/"
		// resources.
		bg.backgroundConfigs = new[] { new BackgroundConfig(null) { maxLevel = 999, backgroundPath = "Test/bg", holesBackgroundPath = "Test/hb", holesForegroundPath = "Test/hf" } };
		Fill(bg).elsaShadow.sharedMaterial = Resources.Load<Material>("Test/shadow");
		Fill(Add<SoundManager>("SoundManager", r));
		Add<Animator>("Companion", r).gameObject.AddComponent<CompanionAnimationController>();

		foreach (string wall in new[] { "LeftWall", "RightWall", "Hole3_", "Ceiling", "Floor" })
		{
			// Side walls at x ±6 and ceiling and floor at y ±7 box the board. "Hole3_" lies below
			// the floor at y -9.
			BoxCollider2D c = Add<BoxCollider2D>(wall, r, wall == "LeftWall" ? -6f : wall == "RightWall" ? 6f : 0f, wall == "Ceiling" ? 7f : wall == "Floor" ? -7f : wall == "Hole3_" ? -9f : 0f);
			// Walls are tall and thin, and the others wide and flat, 20 by 1 units.
			c.size = wall.EndsWith("Wall") ? new Vector2(1f, 20f) : new Vector2(20f, 1f);
			// Only the floor carries a distinct tag. The other four objects are explicitly
			// "Untagged".
			c.tag = wall == "Floor" ? "Floor" : "Untagged";
		}

		// Runs when a scene loads, building a tagged "Level" object with TilesToBend and handing
		// it to the test's content callback.
		SceneManager.sceneLoaded += (s, m) =>
		{
			GameObject lv = new GameObject("Level");
			lv.tag = "Level";
			lv.AddComponent<TilesToBend>();
			content(lv.transform);
		};
		// Activating the root wakes every component wired above in one step.
		root.SetActive(true);
		Assert.True(Runner.RunUntil(() => gc.ResourcesLoaded && Time.timeScale > 1f, 2000));
		return gc;
	}

	/// <summary>
	/// Presses at (500, 500), holds two frames, then moves in five equal steps. For dx = -20 the
	/// cursor passes 496, 492, 488 and 484 to end at 480, and releases for two frames.
	/// </summary>
	static void Drag(float dx)
	{
		Input.SetMousePosition(new Vector3(500f, 500f));
		Input.SetMouseButton(0, true);
		Runner.Frames(2);
		for (int i = 1; i <= 5; i++)
		{
			Input.SetMousePosition(new Vector3(500f + dx * i / 5f, 500f));
			Runner.Frame();
		}
		Input.SetMouseButton(0, false);
		Runner.Frames(2);
	}

	/// <summary>
	/// Press for one frame, then release and let two frames pass so the release is handled.
	/// </summary>
	static void Tap()
	{
		Input.SetMouseButton(0, true);
		Runner.Frame();
		Input.SetMouseButton(0, false);
		Runner.Frames(2);
	}

	/// <summary>
	/// Returns null when no "BallShot" message arrives during the tap. The listener is removed
	/// afterwards, so later shots cannot overwrite the result.
	/// </summary>
	static Ball Shot()
	{
		Ball shot = null;
		Messenger.Callback<GameObject> on = b => shot = b.GetComponent<Ball>();
		Messenger.AddListener("BallShot", on);
		Tap();
		Messenger.RemoveListener("BallShot", on);
		return shot;
	}

	[Fact]
	public void DraggingAimsTheCannonAndTappingShootsAlongTheDrawnLine()
	{
		// The only peg is a goal off to the side, so the shot ends neither the level nor the turn
		// early.
		Play(l => Peg(l, 5f, -5f));
		int lives = LivesSystem.Instance.Lives;
		Drag(-20f);
		// A 20-pixel drag to the left turns the rotator from 180 to 160 degrees, checked to one
		// decimal place.
		Assert.Equal(160f, gc.cannon.rotator.localEulerAngles.z, 1);
		Vector3 aim = (gc.cannon.spawner.position - gc.cannon.rotator.position).normalized;
		List<Vector3> line = gc.cannon.drawer.CurrentDrawerPoints;
		Assert.Equal(gc.cannon.spawner.position, line[0]);
		// The drawn line starts at the spawner and its first segment lies within a degree of the
		// aim.
		Assert.True(Vector3.Angle(aim, line[1] - line[0]) < 1f);
		Ball ball = Shot();
		Assert.Equal(aim * Cannon.FIREPOWER, (Vector3)ball.initialVelocity);
		Runner.Frames(10);
		// Ten frames after the shot, the ball sits within 0.2 of some point on the drawn line.
		Assert.Contains(line, p => Vector3.Distance(p, ball.transform.position) < 0.2f);
		Assert.Equal(9, gc.cannon.RemainingBalls());
		// The first shot of the level costs one life and counts as the first try.
		Assert.Equal(lives - 1, LivesSystem.Instance.Lives);
		Assert.Equal(1, GameController.Tries);
	}

	[Fact]
	public void GoalGlowWithItsParticlesOnChildrenStopsAtAShotAndGlowsAgainWhenTheBallIsLost()
	{
		Play(l => Peg(l, 5f, -5f));
		// The particles sit on a child of the glow, not on its own object.
		GoalGlow glow = new GameObject("Glow").AddComponent<GoalGlow>();
		ParticleSystem sparks = Add<ParticleSystem>("Sparks", glow.transform);
		gc.goalGlows.Add(glow);
		Ball ball = Shot();
		Assert.False(sparks.emission.enabled);
		// The emission comes back one frame after the ball is gone.
		Assert.True(Runner.RunUntil(() => ball == null, 300));
		Runner.Frame();
		Assert.True(sparks.emission.enabled);
	}

	[Fact]
	public void BallBouncingOnAPegScoresEachHitAndBreaksItAtItsResistance()
	{
		// The two-hit non-goal peg sits straight below the spawner, and the goal peg far off keeps
		// the level from ending.
		Play(l => { Peg(l, 0f, 0f, 2, false); Peg(l, 5f, -5f); });
		MortalObject destroyed = null;
		Messenger.AddListener<MortalObject>("ObjectDestroyed", o => destroyed = o);
		Shot();
		Assert.True(Runner.RunUntil(() => pegs[0].GetCurrentHits == 1, 200));
		// The first hit scores 110 and leaves the peg active. The breaking hit adds 120, giving
		// 230.
		Assert.Equal(110, gc.scoreManager.Score);
		Assert.True(pegs[0].gameObject.activeSelf);
		Assert.True(Runner.RunUntil(() => destroyed == pegs[0], 200));
		Assert.False(pegs[0].gameObject.activeSelf);
		Assert.Equal(110 + 120, gc.scoreManager.Score);
		Runner.Frames(60);
		// After 60 frames the score text has caught up with the score.
		Assert.Equal("230", gc.scoreManager.scoreContainer.scoreText.text);
	}

	[Fact]
	public void LostBallEndsTheTurn()
	{
		Play(l => Peg(l, 5f, -5f));
		Ball ball = Shot();
		// The aiming line is empty while the ball is in flight.
		Assert.Empty(gc.cannon.drawer.CurrentDrawerPoints);
		Assert.True(Runner.RunUntil(() => ball == null, 300));
		Assert.Equal(0, gc.numBallsAlive);
		Assert.Single(gc.ballsToUndo);
		// The recorded undo position is below -5, near the floor at -7.
		Assert.True(gc.ballsToUndo[0].y < -5f);
		Runner.Frame();
		Assert.NotEmpty(gc.cannon.drawer.CurrentDrawerPoints);
		Assert.NotNull(Shot());
		// Two shots from 10 balls leave 8.
		Assert.Equal(8, gc.cannon.RemainingBalls());
	}

	[Fact]
	public void SettledBallFliesBackToTheCannonAndEndsTheTurn()
	{
		Play(l => Peg(l, 5f, -5f));
		Ball ball = Shot();
		ball.extraBallParticle = Prefab("Fx");
		ball.extraBallElevationCurve = ball.extraBallTravelCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		// No simulated bounces, so the ball leaves simulation almost at once.
		ball.simulatedBounces = 0;
		Assert.True(Runner.RunUntil(() => !ball.simulated, 10));
		// At rest on the board: the rigidbody held still.
		ball.RigidBody.velocity = Vector2.zero;
		// With gravity removed, the zeroed velocity keeps the ball still on the board.
		ball.RigidBody.gravityScale = 0f;
		Assert.True(Runner.RunUntil(() => ball == null, 600));
		Assert.Equal(0, gc.numBallsAlive);
		Assert.Empty(gc.ballsToUndo);
		// The settled ball is returned, so the cannon is back to 10 and nothing is recorded for
		// undo.
		Assert.Equal(10, gc.cannon.RemainingBalls());
		Runner.Frame();
		Assert.NotEmpty(gc.cannon.drawer.CurrentDrawerPoints);
	}

	[Fact]
	public void RunningOutOfBallsOffersMoreThatCoinsBuy()
	{
		// Two balls, with three goals so they cannot all be broken first.
		Play(ThreeGoals, 2);
		SaveManager.Instance.User.Coins = 100;
		bool offered = false;
		Messenger.AddListener<bool>("ShowMoreBallsPopUp", u => offered = true);
		Shot();
		Runner.Frames(30);
		Shot();
		Assert.True(Runner.RunUntil(() => offered, 600));
		LevelPopoverLandscape popover = (LevelPopoverLandscape)gc.uIController.levelPopover;
		Assert.True(popover.buyBallsButton.gameObject.activeInHierarchy);
		// With the selector at position 1, the purchase takes 90 of the 100 coins and loads 5
		// balls.
		popover.selectBalls.GetComponent<BuyBallsSelector>().SetPosition(1f);
		Runner.Frames(30);
		popover.BuyBallsButtonClicked();
		Assert.Equal(10, SaveManager.Instance.User.Coins);
		Assert.Equal(5, gc.cannon.RemainingBalls());
		// The bought balls include boosters. The first one turns FIRE, and the next shot is
		// asserted to be a BoosterBall.
		Assert.True(Runner.RunUntil(() => gc.cannon.pool.GetFirstBall().type == BallType.FIRE, 300));
		Assert.Equal(5, gc.cannon.pool.GetBalls().Count);
		Assert.IsType<BoosterBall>(Shot());
	}

	void ThreeGoals(Transform level)
	{
		Peg(level, 5f, -5f);
		Peg(level, -5f, -5f);
		Peg(level, 5f, 0f);
	}

	[Fact]
	public void DecliningMoreBallsLosesTheLevel()
	{
		// A single ball, so the first shot leaves none.
		Play(ThreeGoals, 1);
		bool lost = false;
		Messenger.AddListener<int, float>("GameLost", (score, left) => lost = true);
		Shot();
		LevelPopoverLandscape popover = (LevelPopoverLandscape)gc.uIController.levelPopover;
		Assert.True(Runner.RunUntil(() => popover.closeContinueButton.gameObject.activeInHierarchy, 600));
		popover.CloseContinueButtonClicked();
		Assert.True(lost);
		// The lose message is the localized text for running out of balls.
		Assert.Equal(Localization.Instance.Get(Level.Instance.GetLoseDescription(LoseType.NO_MORE_BALLS)), popover.loseMessage.text);
		Assert.Equal(0, gc.cannon.RemainingBalls());
	}

	[Fact]
	public void BreakingTheLastGoalWinsShootsTheRemainingBallsForBonusAndSavesStarsAndScore()
	{
		// One goal peg straight below the cannon, so the first shot breaks it and wins.
		Play(l => Peg(l, 0f, 0f).category = "goal");
		int index = Level.Instance.SelectedLevel.codifiedIndex;
		Shot();
		Assert.True(Runner.RunUntil(() => gc.GameWon, 200));
		Assert.Equal(550, gc.scoreManager.Score);
		// The win sequence slows time to almost zero, and the test then plays the bonus
		// animation's part itself.
		Assert.True(Runner.RunUntil(() => Time.timeScale < 0.01f, 100));
		// The bonus animation's events.
		gc.gameWinSequence.RestoreTimeScale();
		gc.gameWinSequence.SendMessage("GameWinSequenceFinished");
		Assert.True(Runner.RunUntil(() => gc.cannon.RemainingBalls() == 0, 300));
		// 550 for the win shot, then 250 for each of the 9 balls left of 10, making 2800. Ten ball
		// types are recorded for the ten shots.
		Assert.Equal(550 + 9 * 250, gc.scoreManager.Score);
		Assert.Equal(10, Cannon.ballTypesRecord.Count);
		Assert.True(Runner.RunUntil(() => gc.uIController.levelPopover.gameObject.activeSelf, 900));
		// The saved score and one star are then read back for the level's index, which was taken
		// before the shot.
		Assert.Equal(3000, SaveManager.Instance.User.GetScore(index));
		Assert.Equal(1, SaveManager.Instance.User.GetStars(index));
		Assert.Equal(index, PlayerPrefs.GetInt("LastLevelWon"));
	}

	[Fact]
	public void AWinWithManyBallsLeftShootsEveryOneOfThem()
	{
		Play(l => Peg(l, 0f, 0f).category = "goal", 30);
		Shot();
		Assert.True(Runner.RunUntil(() => gc.GameWon, 200));
		Assert.True(Runner.RunUntil(() => Time.timeScale < 0.01f, 100));
		gc.gameWinSequence.RestoreTimeScale();
		gc.gameWinSequence.SendMessage("GameWinSequenceFinished");
		Assert.True(Runner.RunUntil(() => gc.cannon.RemainingBalls() == 0, 600));
		// With 30 balls, 29 bonus shots add 7250 to the 550.
		Assert.Equal(550 + 29 * 250, gc.scoreManager.Score);
	}

	[Fact]
	public void AtAWinTheGoalReminderTellsTheGoalReached()
	{
		Play(l => Peg(l, 0f, 0f).category = "goal");
		AppConfig.Instance.goalReminderConfig.showAtEnd = true;
		GameObject go = new GameObject("GoalReminder", typeof(RectTransform), typeof(Animator));
		// The reminder starts inactive, and its activation is what the test waits for.
		go.SetActive(false);
		go.transform.SetParent(gc.uIController.transform, false);
		GoalReminderPopover reminder = go.AddComponent<GoalReminderPopover>();
		reminder.goalImage = new GameObject("Goal", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		// Both sprite name arrays have 10 empty entries, so lookups by index stay in range.
		reminder.goalSprites = reminder.summerGoalSprites = new string[10];
		gc.uIController.goalReminderPopover = Fill(reminder);
		Shot();
		Assert.True(Runner.RunUntil(() => go.activeSelf, 300));
		Assert.Equal("You broke all the pink pegs!", reminder.goalMessage.text);
	}

	[Theory]
	[InlineData(typeof(BallDoublerObject))]
	[InlineData(typeof(ScoreMultiplierObject))]
	[InlineData(typeof(ShockWaveObject))]
	[InlineData(typeof(BallModifierObject))]
	public void BoosterPegActsOnTheBallThatHitsIt(Type kind)
	{
		BoosterObject booster = null;
		Play(l =>
		{
			Peg(l, 1.5f, 0f, 2, false);
			Peg(l, 5f, -5f);
			// Piece is generic, so it is invoked by reflection with the Type from the test case.
			// The booster sits at the origin below the cannon, with the two-hit peg 1.5 units to
			// its side.
			booster = (BoosterObject)typeof(GameplayTests).GetMethod("Piece", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(kind).Invoke(null, new object[] { l, 0f, 0f });
			if (booster is BallDoublerObject doubler)
				doubler.exitAngles = new List<float> { 90f };
			else if (booster is BallModifierObject modifier)
				modifier.ballType = BallType.FIRE;
			else if (booster is ShockWaveObject shockwave)
				shockwave.bombPrefab = BombPrefab(typeof(Bomb));
			booster.deathParticles = booster.hitParticles = Prefab("Fx");
		});
		Booster? hit = null;
		Messenger.AddListener<Booster>("BoosterHit", b => hit = b);
		Shot();
		Assert.True(Runner.RunUntil(() => hit != null, 200));
		// Each booster kind is used up by the hit.
		Assert.False(booster.gameObject.activeSelf);
		Assert.NotEqual(0, gc.usedBoosters);
		if (booster is BallDoublerObject)
			Assert.Equal(2, gc.numBallsAlive);
		else if (booster is ScoreMultiplierObject)
		{
			Assert.Equal(2, gc.scoreMultiplier);
			Assert.Equal("x2", gc.scoreManager.scoreContainer.multiplierText.text);
			// The live ball turns into a score-multiplier ball shortly after.
			Assert.True(Runner.RunUntil(() => gc.ballsAlive.Single().type == BallType.SCORE_MULTIPLIER, 10));
		}
		else if (booster is ShockWaveObject)
			Assert.True(Runner.RunUntil(() => !pegs[0].gameObject.activeSelf, 100));
		else
			Assert.True(Runner.RunUntil(() => gc.ballsAlive.Single() is Fireball, 10));
	}

	// No part of the play may fail on the way.
	public override void Dispose()
	{
		// The first logged line starting with "Exception", if any.
		string failure = Debug.Lines.FirstOrDefault(l => l.StartsWith("Exception"));
		// Cleanup runs before the assertion, so the data folder is removed even when the test
		// fails here.
		base.Dispose();
		Assert.Null(failure);
	}

	/// <summary>
	/// The available count of one power-up type.
	/// </summary>
	int Stock(PowerUpType type) => PowerUpsManager.Instance.PowerUpsAvailable(type);

	T Press<T>() where T : PowerUpButton
	{
		T button = gc.GetComponentInChildren<T>();
		// One extra is granted before the click. Tests therefore take their baseline as the count
		// before the call plus one and expect one less once it is spent.
		PowerUpsManager.Instance.AddPowerUp(button.powerUpType, 1);
		button.button.onClick.Invoke();
		return button;
	}

	[Fact]
	public void SuperAimDrawsTheBouncesAndIsSpentOnTheNextShot()
	{
		Play(l => Peg(l, 0f, 0f, 2, false));
		// The point count without Super Aim, compared with the count afterwards.
		int stop = gc.cannon.drawer.CurrentDrawerPoints.Count;
		int stock = Stock(PowerUpType.SUPER_AIM) + 1;
		Press<SuperAimPowerUpButton>();
		Assert.True(Runner.RunUntil(() => gc.cannon.drawer.superAim, 200));
		Assert.True(gc.cannon.drawer.CurrentDrawerPoints.Count > stop);
		// The shot carries as many simulated bounces as the Super Aim drawing has steps.
		Assert.Equal(gc.cannon.drawer.superAimSteps, Shot().simulatedBounces);
		Assert.False(gc.cannon.drawer.superAim);
		Assert.Equal(stock - 1, Stock(PowerUpType.SUPER_AIM));
	}

	[Fact]
	public void FireballButtonTurnsTheNextBallIntoAFireballThatBurnsThroughPegs()
	{
		Play(l => { Peg(l, 0f, 0f, 2, false); Peg(l, 5f, -5f); });
		int stock = Stock(PowerUpType.FIREBALL) + 1;
		Press<FireballPowerupButton>();
		Assert.True(Runner.RunUntil(() => Stock(PowerUpType.FIREBALL) < stock, 300));
		Assert.Equal(BallType.FIRE, gc.cannon.pool.GetFirstBall().type);
		Shot();
		Assert.True(Runner.RunUntil(() => !pegs[0].gameObject.activeSelf, 100));
		// The fireball breaks the two-hit peg, and both hits are counted.
		Assert.Equal(2, pegs[0].GetCurrentHits);
		Assert.IsType<Fireball>(gc.ballsAlive.Single());
	}

	[Fact]
	public void BoostersPackTurnsTheNextBallsIntoBoosters()
	{
		Play(l => Peg(l, 5f, -5f));
		int stock = Stock(PowerUpType.BOOSTERS_PACK) + 1;
		Press<BoostersPackPowerUpButton>();
		Assert.True(Runner.RunUntil(() => Stock(PowerUpType.BOOSTERS_PACK) < stock, 300));
		// The first three pooled balls, sorted by enum value, are one each of FIRE, GROWING and
		// DOUBLE_BALL. The fourth stays normal.
		Assert.Equal(new[] { BallType.FIRE, BallType.GROWING, BallType.DOUBLE_BALL },
			gc.cannon.pool.GetBalls().Take(3).Select(b => b.GetComponent<Ball>().type).OrderBy(t => t));
		Assert.Equal(BallType.NORMAL, gc.cannon.pool.GetBalls()[3].GetComponent<Ball>().type);
	}

	[Fact]
	public void SunBlastBombPlacedOnTheBoardBreaksThePegsAroundIt()
	{
		// The two-hit pegs sit at (3, -2) and (-3, -2), six units apart, so the radius-2 blast can
		// reach only the first.
		Play(l => { Peg(l, 3f, -2f, 2, false); Peg(l, -3f, -2f, 2, false); Peg(l, 5f, -5f); });
		int stock = Stock(PowerUpType.SUN_BLAST) + 1;
		Press<SunBlastPowerUpButton>();
		Assert.True(Runner.RunUntil(() => UnityEngine.Object.FindObjectOfType<DraggableBomb>() != null, 200));
		DraggableBomb bomb = UnityEngine.Object.FindObjectOfType<DraggableBomb>();
		// The tap lands at the first peg's screen position, and the bomb follows it there in x.
		Input.SetMousePosition(gc.mainCamera.WorldToScreenPoint(pegs[0].transform.position));
		Tap();
		Assert.Equal(pegs[0].transform.position.x, bomb.transform.position.x, 2);
		Runner.Frames(5);
		// The engine's mouse messages to the bomb's collider: a click on it.
		bomb.SendMessage("OnMouseDown");
		bomb.SendMessage("OnMouseUpAsButton");
		Assert.True(Runner.RunUntil(() => !pegs[0].gameObject.activeSelf, 100));
		Assert.True(pegs[1].gameObject.activeSelf);
		Assert.Equal(stock - 1, Stock(PowerUpType.SUN_BLAST));
		// Using the bomb spends no ball.
		Assert.Equal(10, gc.cannon.RemainingBalls());
	}

	[Fact]
	public void BallEnteringASurpriseBoxIsSwallowedAndTheBoxOpens()
	{
		SurpriseBox box = null;
		Play(l =>
		{
			// The box sits at the origin, straight below the cannon.
			box = Add<SurpriseBox>("SurpriseBox", l);
			box.tag = "CollisionableObject";
			box.gameObject.AddComponent<CircleCollider2D>().radius = 0.3f;
			box.gameObject.AddComponent<SpriteRenderer>();
			box.gameObject.AddComponent<Animator>();
			box.lid = Add<Transform>("Lid", box.transform).gameObject;
			box.lid.SetActive(false);
			box.box = Add<Transform>("Box", box.transform).gameObject;
			box.randomElementsParent = Add<Transform>("Elements", box.transform);
			box.idleParticles = Add<ParticleSystem>("Idle", box.transform);
			Add<SurpriseBoxCandidate>("Candidate", box.randomElementsParent);
			Peg(l, 5f, -5f);
		});
		Ball ball = Shot();
		Assert.True(Runner.RunUntil(() => box.lid.activeSelf, 200));
		// Opening shows the lid and disables the box's collider.
		Assert.False(box.GetComponent<Collider2D>().enabled);
		Assert.True(Runner.RunUntil(() => ball == null, 300));
		// The candidate under the elements parent is activated after the ball is swallowed.
		Assert.True(Runner.RunUntil(() => box.randomElementsParent.GetChild(0).gameObject.activeSelf, 200));
	}

	[Fact]
	public void UndoOfferedForTheLastBallRewindsTheShot()
	{
		// A single ball, so the shot is the last one and the undo screen is offered.
		Play(l => { Peg(l, 0f, 0f, 2, false); Peg(l, 5f, -5f); }, 1);
		Shot();
		Assert.True(Runner.RunUntil(() => gc.uIController.undoScreen.IsShowed, 600));
		Assert.NotEqual(0, gc.scoreManager.Score);
		int stock = Stock(PowerUpType.UNDO) + 1;
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.UNDO, 1);
		gc.uIController.undoScreen.UndoButtonClicked();
		// The undo restores the ball, the score and the peg's hit count, and spends one undo.
		Assert.True(Runner.RunUntil(() => !gc.undoInProgress && gc.cannon.RemainingBalls() == 1, 600));
		Assert.Equal(0, gc.scoreManager.Score);
		Assert.True(pegs[0].gameObject.activeSelf);
		Assert.Equal(0, pegs[0].GetCurrentHits);
		Assert.Equal(stock - 1, Stock(PowerUpType.UNDO));
		Assert.NotNull(Shot());
	}

	[Fact]
	public void UndoWithoutRewindParticlesEndsAndLoadsTheNextBall()
	{
		Play(l => { Peg(l, 0f, 0f, 2, false); Peg(l, 5f, -5f); }, 1);
		// With no rewind particles set, the undo must still finish and reload the ball.
		gc.undoEffects.particles = null;
		Shot();
		Assert.True(Runner.RunUntil(() => gc.uIController.undoScreen.IsShowed, 600));
		PowerUpsManager.Instance.AddPowerUp(PowerUpType.UNDO, 1);
		gc.uIController.undoScreen.UndoButtonClicked();
		Assert.True(Runner.RunUntil(() => !gc.undoInProgress && gc.cannon.RemainingBalls() == 1, 600));
		Assert.NotNull(Shot());
	}

	[Fact]
	public void PreLevelFireballLoadsTheFirstBallAndIsSpentByTheFirstShot()
	{
		// The pre-level fireball is requested before Play starts the level.
		Play(l => Peg(l, 5f, -5f), 10, PowerUpType.FIREBALL_PRE_LEVEL);
		Assert.True(Runner.RunUntil(() => gc.cannon.pool.GetFirstBall().type == BallType.FIRE, 300));
		// Read once the first ball is FIRE, so the shot's spending is measured from here.
		int stock = Stock(PowerUpType.FIREBALL_PRE_LEVEL);
		Assert.Equal(BallType.FIRE, Shot().type);
		Assert.Equal(stock - 1, Stock(PowerUpType.FIREBALL_PRE_LEVEL));
	}
}
