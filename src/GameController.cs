using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Game controller that's responsible of handling all the game events.
/// </summary>
public class GameController : Originator, ITargetFrameRateDefiner
{
	/// <summary>
	/// These statics outlive the scene and are set before a level loads.
	/// </summary>
	public static bool playWithSnowgies = false;
	public static bool consumeSnowgies = false;
	public static bool generateLevelWithoutWaiting = false;
	public static List<PowerUpType> startingPowerUps = new List<PowerUpType> ();

	public bool LevelLoaded { get; private set; }
	public bool IsWaitingForAssetBundle { get; private set; }
	public bool ResourcesLoaded { get; private set; }
	public bool GameWon { get; private set; }

	public int BallAttempts { get { return ballAttempts; } }

	public float TilesMinY {
		get{ return MinTilesSpawnPos.position.y; }
	}

	public float TilesMaxY {
		get{ return MaxTilesSpawnPos.position.y; }
	}

	public bool CostumesLoaded { get; private set; }

	public const int MAX_BALLS_IN_SCENE = 3;
	private const float POOL_CULL_RATE = 0.5f;

	public static GameController instance;
	/// <summary>
	/// -1 makes the first level played always count as new.
	/// </summary>
	private static int lastLevelCodifiedNumber = -1;
	private static int attemptsNeeded;

	/// <summary>
	/// One PlayerPrefs counter per level. It reads 0 when never set.
	/// </summary>
	public static int Tries {
		get { return PlayerPrefs.GetInt ("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString (),0); }
		set { PlayerPrefs.SetInt ("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString (), value ); }
	}

	public bool readyForRecording = true;
	public Camera mainCamera;
	public GameUIController uIController;
	public Cannon cannon;
	public ScoreManager scoreManager;
	public GoalContainer goalContainer;
	public GameWinSequence gameWinSequence;
	public UndoEffects undoEffects;
	public FinalBounceEffect finalBounceEffect;
	public IntroTutorial introTutorial;
	public GameAdaptativeDifficulty difficultyAdaptator;
	public RandomGoals randomGoals;
	public RandomTileMaterials randomMaterials;
	public HoleCovers holeCovers;
	public LayerMask ballsLayerMask;
	public LayerMask ballsNoPhysicsObjectsLayerMask;
	public LayerMask predictionLayerMask;
	public GameObject[] scalableObjects;
	public Transform charactersParent;
	public GameObject sculptureFloor;
	public GameObject ParticlesReady;
	public CompanionDummy[] companions;
	public ElsaAnimationController elsaController;
	public Transform WaterSplashParticleRef;
	public Transform SnowgiesFloorRef;
	public Transform MinTilesSpawnPos;
	public Transform MaxTilesSpawnPos;
	public GameObject respawnPrefab;
	public GameObject meltingPrefab;
	public GameObject goalGlowPrefab;
	public GameObject gemGlowPrefab;
	public GameController.GameObjectPool[] gameObjectPools;
	public ElmeNex.Platform.iOS.ReplayKit.ReplayKitController replayKitController;
	public bool recording = false;

	

	[HideInInspector]
		public Character companion;
	[HideInInspector]
		public CompanionAnimationController companionController;
	[HideInInspector]
		public int numBallsAlive;
	[HideInInspector]
		public List<Ball> ballsAlive = new List<Ball>();
	[NonSerialized]
		public GameMode gameMode;
	[HideInInspector]
		public List<Vector3> ballsToUndo = new List<Vector3>();
	[HideInInspector]
		public List<GameObject> goals = new List<GameObject>();
	[HideInInspector]
		public List<GoalGlow> goalGlows = new List<GoalGlow>();

	[HideInInspector]
		public List<PinPivot> pinPivots = new List<PinPivot> ();

	[HideInInspector]
		public bool undoInProgress;
	[HideInInspector]
		public bool extraBallsShown;
	[HideInInspector]
		public int undoSurfacedCount;


	[HideInInspector]
		public bool firstBall = true;
	[HideInInspector]
		public float originalFixedDeltaTime;

	[NonSerialized]
		public int scoreMultiplier = 1;
	[NonSerialized]
		protected bool physicsPaused = false;
	[HideInInspector]
		public List<CollisionableObject> colObjects;
	[HideInInspector]
		public List<MortalObject> mortalObjects;
	[HideInInspector]
		public List<DroppableObject> droppableObjects;
	[HideInInspector]
		public int rebounds;
	[HideInInspector]
		public int usedBoosters = 0;
	[HideInInspector]
		public int earnedBoosters = 0;
	[HideInInspector]
		public int slides = 0;
	[NonSerialized]
		public int powerupsUsed = 0;
	[NonSerialized]
		public SpecialShots specialShotsManager;
	public Action movementCallback;

	private Bounds _gameBounds;
	private GameObject _level;
	private Caretaker _caretaker;
	private bool doMovement;
	private bool waitForIntro;
	private bool startAnimationFinished = false;
	private int snowflakesLighted = 0;
	private bool _allFlakesLighted = false;
	private int ballInTheBoxCounter = 0;
	private float timingGetPastALevel = 0;
	private bool saved = false;
	private bool glowForced = false;
	private int ballAttempts = 1;
	private Dictionary<GameObject, GameObjectPool> poolsDictionary;
	public Dictionary<string, int> ProgressPrefsToSave = new Dictionary<string, int>();


	[HideInInspector]
	public bool PhysicsPaused {
		// Physics also counts as paused while the app has no focus.
		get { return physicsPaused || !Singleton<AppConfig>.Instance.focus; }
	}

	public Bounds GameBounds {
		get { return _gameBounds; }
	}


	public bool firstWin = true;
	private string levelToLoad = string.Empty;
	private List<Character> charactersToLoad = new List<Character>();
	private List<string> costumesToLoad = new List<string> (2);

	void Awake ()
	{
		instance = this;
	}
		

	protected override void Start ()
	{
		base.Start ();
	
		LevelLoaded = false;
		ResourcesLoaded = false;
	
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		FramerateLimiter.SetTargetFramerate (60);
	
		Messenger.AddListener ("Shoot", OnShoot);
		Messenger.AddListener<GameObject> ("BallInScene", OnBallInScene);
		Messenger.AddListener<CollisionableObject,Ball> ("ObjectHit", OnObjectHit);
		Messenger.AddListener ("FragileObjectBroken", OnFragileObjectBroken);
		Messenger.AddListener<Ball,bool> ("BallDied", OnBallDied);
		Messenger.AddListener<Ball,Ball> ("BallConverted", OnBallConverted);
		Messenger.AddListener<PowerUpType> ("PowerUpSelected", OnPowerUpSelected);
		Messenger.AddListener<Ball> ("BallInTheBox", OnBallInTheBox);
		Messenger.AddListener<Hole, Ball> ("BallInTheHole", OnBallInTheHole);
		Messenger.AddListener ("GameWinSequenceFinished", OnGameWinSequenceFinished);
		Messenger.AddListener<bool,bool,int,string> ("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
		Messenger.AddListener ("FinalPartyEnded", OnFinalPartyEnded);
		Messenger.AddListener<Ball,Ball> ("BallDuplicated", OnBallDuplicated);
		Messenger.AddListener<bool> ("SetPause", OnPauseSetted);
		Messenger.AddListener ("AppFocusChanged", UpdatePhysicsPause);
		Messenger.AddListener ("GenerateLevel", OnGenerateLevel);
		Messenger.AddListener<CollisionableObject, CollisionableObject> ("ObjectConverted", ObjectConverted);
		Messenger.AddListener<CollisionableObject> ("ObjectCreated", ObjectCreated);
	
	
		foreach (GameObject go in scalableObjects) {
			// A smaller level scale enlarges these objects. Scale 0.8 turns 1 into 1.25.
			float newScale = go.transform.localScale.x / Level.Instance.SelectedLevel.scale;
			go.transform.localScale = new Vector3 (newScale, newScale, newScale);
		}
	
		this._caretaker = gameObject.AddComponent<Caretaker> ();
	
		specialShotsManager = GetComponentInChildren<SpecialShots> ();
		replayKitController = GetComponent<ElmeNex.Platform.iOS.ReplayKit.ReplayKitController> ();
	
		SetupGameBounds ();
		
		LevelData levelData = Level.Instance.SelectedLevel;
	
		// A stored max score means the level was won before, so this is not a first win.
		if (levelData.maxScore != 0) {
			firstWin = false;
		} else {
			MapController.LastIndicatorPosition = new Level.LevelIndex (Level.Instance.SelectedLevel.codifiedIndex, true);
		}
	
		poolsDictionary = new Dictionary<GameObject, GameObjectPool> ();
	
		foreach (GameController.GameObjectPool pool in gameObjectPools) {
			pool.Init ();
			// Dictionary.Add throws if two pools share a prefab.
			poolsDictionary.Add (pool.prefab, pool);
		}
		// Invoked by name, first after 0.5 s and then every 0.5 s.
		InvokeRepeating ("CullPools", POOL_CULL_RATE, POOL_CULL_RATE);
	
		List<Booster> startingBoosterBalls = new List<Booster> ();
	
		if (startingPowerUps != null && startingPowerUps.Count > 0) {
			foreach (PowerUpType powerType in startingPowerUps) {
				if (powerType == PowerUpType.SNOWGIES)
					playWithSnowgies = true;
				else if (powerType == PowerUpType.GROWING_BALL_PRE_LEVEL)
					startingBoosterBalls.Add (Booster.growingBall);
				else if (powerType == PowerUpType.DOUBLE_BALL_PRE_LEVEL)
					startingBoosterBalls.Add (Booster.doubleBall);
				else if (powerType == PowerUpType.FIREBALL_PRE_LEVEL)
					startingBoosterBalls.Add (Booster.fireBall);
			}
		}
	
		// The intro runs only off LOW quality and for a character intro.
		waitForIntro = Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW && IntroTutorial.IsCharacterIntro () ? true : false;
	
		// Starting boosters go to the cannon only when playing with snowgies. Otherwise they are
		// animated in after the start animation.
		if (waitForIntro)
			introTutorial.InitializeCannon (levelData.balls, playWithSnowgies && startingBoosterBalls.Count > 0 ? startingBoosterBalls : null);
		else
			cannon.Initialize (levelData.balls, playWithSnowgies && startingBoosterBalls.Count > 0 ? startingBoosterBalls : null);
	
		if (playWithSnowgies)
			StartCoroutine (ActivateSnowgies ());
		else if (startingBoosterBalls.Count > 0)
			StartCoroutine (ActivateStartingBoosterBalls (startingBoosterBalls));
	
		if (Level.Instance.SelectedLevel.type == LevelType.DROP_HEART)
			gameMode = gameObject.AddComponent<GameModeDrop> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.BUILD_A_SCULPTURE) {
			gameMode = gameObject.AddComponent<GameModeBuild> ();
			sculptureFloor.SetActive (true);
		} else if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING)
			gameMode = gameObject.AddComponent<GameModeFightTheFreezing> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.HOLES)
			gameMode = gameObject.AddComponent<GameModeHoles> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.SNOWGIE)
			gameMode = gameObject.AddComponent<GameModeSnowgies> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.PAINT)
			gameMode = gameObject.AddComponent<GameModePaint> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.SCORE)
			gameMode = gameObject.AddComponent<GameModeScore> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.SUNFLOWER)
			gameMode = gameObject.AddComponent<GameModeSunflowers> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.HONEY)
			gameMode = gameObject.AddComponent<GameModeHoney> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.REVEAL_THE_SHAPES)
			gameMode = gameObject.AddComponent<GameModeRevealTheShapes> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.CRYSTAL_BALL)
			gameMode = gameObject.AddComponent<GameModeCrystalBall> ();
		else if (Level.Instance.SelectedLevel.type == LevelType.DUCKLINGS)
			gameMode = gameObject.AddComponent<GameModeSnowgies> ();
		else
			gameMode = gameObject.AddComponent<GameModeCollisions> ();
	
		gameMode.gameController = this;
		bool loadMarshmallow = false;
	
		// Branches above 0 always get the same companion as FIGHT_THE_FREEZING and HOLES.
		if ((levelData.type == LevelType.COLORED_AND_TORCH || levelData.type == LevelType.SIMPLE || levelData.type == LevelType.TORCH || levelData.type == LevelType.SCORE || levelData.type == LevelType.SUNFLOWER) && levelData.branch <= 0)
			companion = Character.ANNA;
		else if (levelData.type == LevelType.DROP_HEART && levelData.branch <= 0)
			companion = Character.KRISTOFF;
		else if (levelData.type == LevelType.PAINT && levelData.branch <= 0)
			companion = Character.SVEN;
		else if (levelData.type == LevelType.FIGHT_THE_FREEZING || levelData.type == LevelType.HOLES || levelData.branch > 0) {
			companion = Character.OLAF;
			if (levelData.type == LevelType.FIGHT_THE_FREEZING)
				loadMarshmallow = true;
		} else
			companion = Character.ANNA;
	
		costumesToLoad.Add(CostumesManager.GetSelectedCostumeByCharacter(Character.ELSA));
	
		charactersToLoad = new List<Character> ();
	
		foreach (CompanionDummy companion in companions) {
			// On LOW quality no companion is instantiated. The loop variable shadows the field,
			// hence this.companion.
			if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW && companion.character == this.companion) {
				charactersToLoad.Add (companion.character);
				costumesToLoad.Add(CostumesManager.GetSelectedCostumeByCharacter(this.companion));
				companion.Instantiate (delegate(GameObject _instantiated) {
					this.companionController = _instantiated.GetComponent<CompanionAnimationController> ();
				});
			}
			if (loadMarshmallow && companion.character == Character.MARSHMALLOW) {
				charactersToLoad.Add (companion.character);
				costumesToLoad.Add(CostumesManager.GetSelectedCostumeByCharacter(Character.MARSHMALLOW));
				companion.Instantiate (null);
			}
	
			if (Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex)==Tutorials.PAINT && companion.character == Character.KRISTOFF) {
				charactersToLoad.Add (companion.character);
				costumesToLoad.Add(CostumesManager.GetSelectedCostumeByCharacter(Character.KRISTOFF));
				companion.Instantiate (delegate(GameObject _instantiated) {
					// This character is moved 100 units along x.
					_instantiated.transform.Translate (Vector3.right * 100f, Space.World);
				});
			}
		}
	
		// Leaderboard and SaveManager start after the config loads, or at once if it is loaded or
		// already pending.
		if (!Singleton<AppConfig>.Instance.ConfigLoaded && !Singleton<AppConfig>.Instance.ConfigPending) {
			Singleton<AppConfig>.Instance.LoadConfig ( delegate() {
				Singleton<Leaderboard>.Instance.Init();
			    Singleton<SaveManager>.Instance.Init();
			});
		} else {
			Singleton<Leaderboard>.Instance.Init();
			Singleton<SaveManager>.Instance.Init();
		}
		// attemptsNeeded is static, so it survives scene reloads. It starts at 1 for a new level
		// and rises on each replay of the same level. Failing twice and then winning reports 3.
		if (lastLevelCodifiedNumber != Level.Instance.SelectedLevel.codifiedIndex) {
			lastLevelCodifiedNumber = Level.Instance.SelectedLevel.codifiedIndex;
			attemptsNeeded = 1;
		}
		else {
			attemptsNeeded++;
		}
		Singleton<AnalyticsManager>.Instance.PageView ("level_" + Level.Instance.SelectedLevel.AnalyticsCodifiedIndex (), string.Empty, string.Empty);
	
		Messenger.Broadcast ("GameControllerStart");
	
		StartCoroutine (WaitForResourcesLoaded ());
		StartCoroutine(LoadLevel ());
	
		uIController.InitGoalReminder();
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();

		Messenger.RemoveListener ("Shoot", OnShoot);
		Messenger.RemoveListener<GameObject> ("BallInScene", OnBallInScene);
		Messenger.RemoveListener<CollisionableObject,Ball> ("ObjectHit", OnObjectHit);
		Messenger.RemoveListener ("FragileObjectBroken", OnFragileObjectBroken);
		Messenger.RemoveListener<Ball,bool> ("BallDied", OnBallDied);
		Messenger.RemoveListener<Ball,Ball> ("BallConverted", OnBallConverted);
		Messenger.RemoveListener<PowerUpType> ("PowerUpSelected", OnPowerUpSelected);
		Messenger.RemoveListener<Ball> ("BallInTheBox", OnBallInTheBox);
		Messenger.RemoveListener<Hole, Ball> ("BallInTheHole", OnBallInTheHole);
		Messenger.RemoveListener ("GameWinSequenceFinished", OnGameWinSequenceFinished);
		Messenger.RemoveListener<bool,bool,int,string> ("CloseMoreBallsPopUp", OnCloseMoreBallsPopUp);
		Messenger.RemoveListener ("FinalPartyEnded", OnFinalPartyEnded);
		Messenger.RemoveListener<Ball,Ball> ("BallDuplicated", OnBallDuplicated);
		Messenger.RemoveListener<bool> ("SetPause", OnPauseSetted);
		Messenger.RemoveListener ("AppFocusChanged", UpdatePhysicsPause);
		Messenger.RemoveListener ("GenerateLevel", OnGenerateLevel);
		Messenger.RemoveListener<CollisionableObject, CollisionableObject> ("ObjectConverted", ObjectConverted);
		Messenger.RemoveListener<CollisionableObject> ("ObjectCreated", ObjectCreated);
		Messenger.RemoveListener<Vector3> ("Tap", AccelerateWinSequence);
		
		instance = null;
	}

	void Update ()
	{
		if (!PhysicsPaused && movementCallback != null && doMovement)
			movementCallback ();

		SetTargetFrameRate ();
	}

	public void SetTargetFrameRate ()
	{
		if (GameWon)
			return;

		// Drops to 30 fps when idle. Drop mode stays at 60 while droppables move, and a won game
		// keeps the 60 set in Win.
		if (ballsAlive.Count == 0 && cannon.RotatorAngularSpeed == 0)
			if (!(gameMode is GameModeDrop) || !(gameMode as GameModeDrop).AnyDroppableMoving ())
				FramerateLimiter.SetTargetFramerate (30);
			else
				FramerateLimiter.SetTargetFramerate (60);
		else
			FramerateLimiter.SetTargetFramerate (60);
	}

	/// <summary>
	/// Setups the game boundaries.
	/// </summary>
	private void SetupGameBounds ()
	{
		// Left
		Collider2D parentCol = GameObject.Find ("LeftWall").GetComponent<Collider2D> ();
		float minX = parentCol.transform.position.x + (parentCol.bounds.size.x / 2);

		// Right
		parentCol = GameObject.Find ("RightWall").GetComponent<Collider2D> ();
		float maxX = parentCol.transform.position.x - (parentCol.bounds.size.x / 2);

		// Up
		parentCol = GameObject.Find ("Hole3_").GetComponent<Collider2D> ();
		float maxY = parentCol.transform.position.y + (parentCol.bounds.size.y / 2);

		// Down
		parentCol = GameObject.Find ("Ceiling").GetComponent<Collider2D> ();
		float minY = parentCol.transform.position.y - (parentCol.bounds.size.y / 2);

		_gameBounds = new Bounds ();
		_gameBounds.SetMinMax (new Vector3 (minX, maxY, -1), new Vector3 (maxX, minY, 1));
	}

	public void ObjectConverted (CollisionableObject oldCol, CollisionableObject newCol)
	{
		if (oldCol == null || newCol == null)
			return;

		// IndexOf replaces only the first matching entry.
		if (goals.Contains (oldCol.gameObject))
			goals [goals.IndexOf (oldCol.gameObject)] = newCol.gameObject;
		if (colObjects.Contains (oldCol))
			colObjects [colObjects.IndexOf (oldCol)] = newCol;
		if (oldCol as MortalObject && mortalObjects.Contains (oldCol as MortalObject))
			mortalObjects [mortalObjects.IndexOf (oldCol as MortalObject)] = newCol as MortalObject;
	
		// The glow moves to the new object, so it stays on the goal.
		GoalGlow goalGlow = oldCol.GetComponentInChildren<GoalGlow> ();
		if (goalGlow != null) {
			goalGlow.transform.SetParent (newCol.transform);
			goalGlow.transform.localPosition = Vector3.zero;
		}
	
		gameMode.ObjectConverted (oldCol, newCol);
	}

	public void ObjectCreated (CollisionableObject newCol)
	{
		if (newCol == null) {
			return;
		}
		colObjects.Add (newCol);
		if (newCol as MortalObject) {
			mortalObjects.Add (newCol as MortalObject);
		}
		gameMode.ObjectCreated (newCol);
	}

	IEnumerator LoadLevel ()
	{
		recording = false;
		readyForRecording = true;
		
		// The old level is destroyed first so the lookup below finds the new one.
		GameObject existingLevel = GameObject.FindWithTag ("Level");
		if (existingLevel != null)
			Destroy (existingLevel);

		levelToLoad = Level.Instance.SelectedLevel.name;
		Messenger.Broadcast<LevelData,string> ("LevelToLoad", Level.Instance.SelectedLevel, levelToLoad);

		// Branch 0 levels from 30 up load from the bundle for number + 1, so level 30 uses bundle
		// 31. Branches above 30 use their own bundle, and everything else loads the scene from the
		// build.
		if(Level.Instance.SelectedLevel.IsWeekendEvent){
			yield return StartCoroutine(Singleton<ABManager>.Instance.LoadLevelAsync(Singleton<EventsManager>.Instance.WeekendEvent.scenesAssetBundle, levelToLoad, true, WaitingForAssetBundle, OnAssetBundleError));
		}else if (Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number >= 30) {
			yield return StartCoroutine (Singleton<ABManager>.Instance.LoadLevelAsync (ABManager.GetAssetBundleName (Level.Instance.SelectedLevel.number + 1), levelToLoad, true, WaitingForAssetBundle, OnAssetBundleError));
		}
		else if (Level.Instance.SelectedLevel.branch > 0 && Level.Instance.SelectedLevel.branch > 30) {
			yield return StartCoroutine (Singleton<ABManager>.Instance.LoadLevelAsync (ABManager.GetAssetBundleName (Level.Instance.SelectedLevel.branch), levelToLoad, true, WaitingForAssetBundle, OnAssetBundleError));
		} 
		else {
			AsyncOperation async = SceneManager.LoadSceneAsync (levelToLoad, LoadSceneMode.Additive);
			yield return async;
		}

		IsWaitingForAssetBundle = false;

		_level = GameObject.FindWithTag ("Level");

		// Without a Level object, LevelLoaded stays false and WaitForResourcesLoaded keeps
		// waiting.
		if (_level == null)
			yield break;

		_level.transform.parent = transform;
		TilesToBend _tilesToBend = _level.GetComponent<TilesToBend> ();

		GameElementsPrefabUtility.FixPrefabs (_tilesToBend);

		randomGoals.DoRandomGoals (_tilesToBend);
		randomMaterials.DoRandomMaterials (_tilesToBend);

		_tilesToBend.Init ();

		GameAdaptativeDifficulty.ChangeDifficultyIfNeeded (Level.Instance.SelectedLevel, _level, Tries);
	
		foreach (WindowObject window in _level.GetComponentsInChildren<WindowObject>()) {
			window.Init ();
		}

		foreach (SurpriseBox surpriseBox in _level.GetComponentsInChildren<SurpriseBox>()) {
			surpriseBox.Initialize ();
		}

		colObjects = new List<CollisionableObject> (_level.GetComponentsInChildren<CollisionableObject> ());
		mortalObjects = new List<MortalObject> ();
	
		foreach (CollisionableObject colObject in colObjects) {
			colObject.InitializeRenderers ();
			if (colObject as MortalObject) {
				mortalObjects.Add (colObject as MortalObject);
			}
		}
	
		droppableObjects = new List<DroppableObject> (_level.GetComponentsInChildren<DroppableObject> ());
	
		pinPivots = new List<PinPivot> (_level.GetComponentsInChildren<PinPivot> ());
		foreach (PinPivot pin in pinPivots) {
			pin.Configure ();
			CollisionableObject[] pinCollisionables = pin.GetComponentsInChildren<CollisionableObject> ();
			
			foreach (CollisionableObject collisionable in pinCollisionables) {
				if (collisionable.gameObject != pin) {
					collisionable.SetRenderers ();
					collisionable.gameObject.layer = pin.gameObject.layer;
				}
			}
		}
	
		// Canvas tiles are initialized one after another.
		if (Level.Instance.SelectedLevel.type == LevelType.PAINT)
			foreach (CanvasObject canvasTile in _level.GetComponentsInChildren<CanvasObject>()) {
				yield return StartCoroutine (canvasTile.Init ());
			}

		// Deactivating and reactivating the level re-runs OnDisable and OnEnable on its components
		// after setup.
		_level.SetActive (false);
		_level.SetActive (true);

		LevelLoaded = true;
	}

	private IEnumerator WaitForResourcesLoaded ()
	{
		// Also waits until every character has reported in and costumes are applied.
		while (!LevelLoaded || charactersToLoad.Count > 0 ||
			!Backgrounds.LoadedCorrectly || !CostumesLoaded)
			yield return null;

		ResourcesLoaded = true;
		timingGetPastALevel = Time.time;

		Messenger.Broadcast<Camera> ("LevelLoaded", this.mainCamera);

		doMovement = true;

		gameMode.Init ();
	
	
		// Everything is hidden so the intro sweep can reveal it.
		foreach (CollisionableObject tile in colObjects) {
			if (tile.gameObject.activeInHierarchy)
				tile.HideRenderers ();
		}
	
		foreach (DroppableObject droppable in droppableObjects) {
			if (droppable.gameObject.activeInHierarchy)
				droppable.HideRenderers ();
		}
	
		if (waitForIntro)
			introTutorial.EnterAnimation ();
		// This starts at once when forced or on LOW quality without a tutorial. Otherwise it waits
		// for a GenerateLevel message.
		if (generateLevelWithoutWaiting || (Level.Instance.GetTutorialByLevel (Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.NONE && Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW))
			OnGenerateLevel ();

		if(Level.Instance.SelectedLevel.IsWeekendEvent){
			Singleton<AnalyticsManager>.Instance.GameAction (Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext (), "challenge_game_start", Level.Instance.SelectedLevel.type.ToString (), "", Level.Instance.SelectedLevel.number);
		}else{
			Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "game_start", Level.Instance.SelectedLevel.type.ToString (), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
		}
	}


	public void CharacterLoaded (Animator animator, Character character)
	{
		// List.Remove drops one entry, so a character listed twice needs two calls.
		charactersToLoad.Remove (character);
		introTutorial.CharacterLoaded (animator, character);
		// Costumes load only after the last character arrives.
		if (charactersToLoad.Count == 0) {
			StartCoroutine (LoadCostumes ());
		}
	}

	void WaitingForAssetBundle (AssetBundleInfo assetBundleName, float progress)
	{
		// Only a positive progress marks the load as waiting on a bundle.
		if (progress > 0) {
			IsWaitingForAssetBundle = true;
			Overlay.Instance.SetProgressAssetBundleLoading (progress);
		}
	}

	void OnAssetBundleError (AssetBundleInfo assetBundleName, ABError error)
	{
		IsWaitingForAssetBundle = false;

		if (error == ABError.DOWNLOADING) {
			Overlay.Instance.ShowLevelNotDownloadedError (delegate() {
				Overlay.Instance.SetProgressAssetBundleLoading (0f);
				// After a download error, the retry restarts the whole load.
				StartCoroutine(LoadLevel ());
			});
		}
		else if (error == ABError.AB_WRONG) {
			Overlay.Instance.ShowFatalError (true);
		}
	}

	public void StartPinPivotGlowUniform (float delay = 0)
	{
		if (pinPivots != null && pinPivots.Count > 0) {
			for (int i = 0; i < pinPivots.Count; i++) {
				pinPivots [i].StartGlow (delay);
			}
		}
	}

	public void StartPinPivotGlowIncremental (float increment, float delay = 0)
	{
		if (pinPivots != null && pinPivots.Count > 0) {
			for (int i = 0; i < pinPivots.Count; i++) {
				pinPivots [i].StartGlow (delay + (increment * i));
			}
		}
	}

	public void StopPinPivotGlow ()
	{
		if (pinPivots != null && pinPivots.Count > 0) {
			for (int i = 0; i < pinPivots.Count; i++) {
				pinPivots [i].StopGlow ();
			}
		}
	}

	public void EnterAnimation ()
	{
		Tutorials level_tutorial = Level.Instance.GetTutorialByLevel (Level.Instance.SelectedLevel.codifiedIndex);
		if (level_tutorial != Tutorials.SNOWGIES) {
			PowerUpButton.buttonsDeactivated = false;
		}
		StartCoroutine (EnterAnimationCoroutine (this._level));
		if (level_tutorial == Tutorials.NONE) {
			Messenger.Broadcast<bool> ("EnableControl", true);
		}
	}

	private IEnumerator EnterAnimationCoroutine (GameObject level)
	{
		ParticlesReady.SetActive (true);
		// Smaller levels get a longer, wider sweep. At scale 0.7, time is 1.85 s and the path is
		// 17.41.
		float time = 1.35f + ((1 - Level.Instance.SelectedLevel.scale) * 0.5f / 0.3f);
		float totalPath = 13.26f + ((1 - Level.Instance.SelectedLevel.scale) * 4.15f / 0.3f);

		float startPoint = ParticlesReady.transform.position.y;
		startPoint += 1.26f;

		if (SoundManager.Instance.GameSounds != null) {
			SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.boardGenerates, 1f, 0);
		}

		// A copy is used so entries can be nulled once shown without touching colObjects.
		CollisionableObject[] tiles = new CollisionableObject[colObjects.Count];
		for (int i = 0; i < colObjects.Count; i++)
			tiles [i] = colObjects [i];

		DroppableObject[] droppablesArray = droppableObjects.ToArray ();

		float currentTime = 0;

		while (currentTime < time) {
			// The reveal line moves downward, and objects above it are shown and respawned.
			float currentPoint = startPoint - (currentTime * totalPath / time);
		
			for (int i = 0; i < tiles.Length; i++) {
				if (tiles [i] != null)
					if (tiles [i].gameObject.transform.position.y > currentPoint && tiles [i].gameObject.activeInHierarchy) {
						tiles [i].ShowRenderers ();
						tiles [i].Respawn (0.15f, 0.45f);				
						tiles [i] = null;
					}
			}
			for (int i = 0; i < droppablesArray.Length; i++) {
				if (droppablesArray [i] != null)
					if (droppablesArray [i].gameObject.transform.position.y > currentPoint) {
						droppablesArray [i].ShowRenderers ();
						droppablesArray [i] = null;
					}
			}

			if (uIController.goalReminderPopover != null)
				uIController.goalReminderPopover.IntroParticleHeightChanged (currentPoint);

			yield return null;
			// Time advances after the yield, so the last progress value can slightly exceed 1.
			currentTime += Time.deltaTime;
			Messenger.Broadcast<float> ("StartAnimationInProgress", currentTime / time);
		}
	
		// Anything the sweep never reached is shown at the end.
		for (int i = 0; i < tiles.Length; i++) {
			if (tiles [i] != null)
				if (tiles [i].gameObject.activeInHierarchy) {
					tiles [i].ShowRenderers ();
					tiles [i].Respawn (0.15f, 0.45f);
					tiles [i] = null;
				}
		}
		for (int i = 0; i < droppablesArray.Length; i++) {
			if (droppablesArray [i] != null) {
				droppablesArray [i].ShowRenderers ();
				droppablesArray [i] = null;
			}
		}

		if (uIController.goalReminderPopover != null)
			uIController.goalReminderPopover.HideDelayed ();
	
		// Goal glow is added automatically only on branch 0 levels below 5.
		if (Level.Instance.SelectedLevel.branch == 0 && Level.Instance.SelectedLevel.number < 5) {
			ActivateGoalGlow ();
		}
	
	
		Messenger.Broadcast ("StartAnimationEnded");
	
		this.startAnimationFinished = true;
		ParticlesReady.SetActive (false);
		Singleton<AppConfig>.Instance.ConfigureTimeSettingsInGame ();

		// Dividing by the current time scale gives the fixed step at scale 1. A fixedDeltaTime of
		// 0.01 at scale 0.5 is stored as 0.02. This must run after ConfigureTimeSettingsInGame,
		// and ChangeTimeScale depends on it.
		originalFixedDeltaTime = Time.fixedDeltaTime / Time.timeScale;

		Messenger.Broadcast ("TimeScaleUpdated");
	}

	private void OnPauseSetted (bool pause)
	{
		this.physicsPaused = pause;
		UpdatePhysicsPause ();
	}

	private void UpdatePhysicsPause ()
	{
		Messenger.Broadcast<bool> ("PausePhysics", PhysicsPaused);
	
		Messenger.Broadcast<bool> ("EnableControl", !PhysicsPaused && !LandscapeTutorialsManager.noRestoreControlAfterPause);
	}

	void OnGenerateLevel ()
	{
		if (!waitForIntro) {
			EnterAnimation ();
			generateLevelWithoutWaiting = false;
		}
	}

	void OnShoot ()
	{
		// cannon.Shoot() is evaluated last, so a blocked tap never fires a ball. At most
		// MAX_BALLS_IN_SCENE balls can be alive at once.
		if (GameWon || undoInProgress || numBallsAlive >= MAX_BALLS_IN_SCENE || !cannon.Shoot())
			return;
	
		// This runs once per level on the first accepted shot. It counts a try, takes a life and
		// consumes the pre-level power-ups.
		if (firstBall) {
			Tries++;
			firstBall = false;
			Singleton<LivesSystem>.Instance.LoseLive ();
	
			if (playWithSnowgies && consumeSnowgies) {
				Singleton<PowerUpsManager>.Instance.AddPowerUp (PowerUpType.SNOWGIES, -1);
				consumeSnowgies = false;
			}
			foreach (PowerUpType power in startingPowerUps) {
				if (power == PowerUpType.DOUBLE_BALL_PRE_LEVEL || power == PowerUpType.FIREBALL_PRE_LEVEL || power == PowerUpType.GROWING_BALL_PRE_LEVEL || power == PowerUpType.SNOWGIES) {
					PowerUpsManager.Instance.AddPowerUp (power, -1);
					if(Level.Instance.SelectedLevel.IsWeekendEvent){						
						Singleton<AnalyticsManager>.Instance.GameAction (Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext (), "challenge_use_powerup", power.ToString (), GameController.instance.gameMode.GetRemainingGoals ().ToString (), Level.Instance.SelectedLevel.number);
					}else{
						Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "use_powerup", power.ToString (), GameController.instance.gameMode.GetRemainingGoals ().ToString (), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
					}
				}
			}
			if(Level.Instance.SelectedLevel.IsWeekendEvent){
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.resetProgress = true;
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.Save();
			}
	
			if (Level.Instance.GetTutorialByLevel (Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.NONE) {
				Messenger.Broadcast ("ConfirmedShot");
			}
			Singleton<SaveManager>.Instance.SaveUser ();
		}
	
		if (numBallsAlive == 0) {
			// Mementos are saved only when a shot starts with no ball alive, so undo returns to
			// the start of a whole volley.
			this._caretaker.SaveMementos ();
	
			ballsToUndo = new List<Vector3> ();
	
			SoundManager.Instance.ResetBouncePitch ();
	
			if (goalGlows != null && goalGlows.Count > 0) {
				if (numBallsAlive <= 0 || glowForced)
					for (int i = 0; i < goalGlows.Count; i++)
						goalGlows [i].StopGlow ();
			}
	
			StopPinPivotGlow ();
		}
	
		numBallsAlive++;
	}

	private void OnBallInScene (GameObject ball)
	{
		if (ball.GetComponent<Ball>().mustReturnToPool)
			ballsAlive.Add (ball.GetComponent<Ball>());
	}

	private void OnBallDuplicated (Ball original, Ball duplicate)
	{
		numBallsAlive++;
	}

	private void OnObjectHit (CollisionableObject objectHit, Ball ball)
	{
		Messenger.Broadcast<MonoBehaviour,Ball> ("Scored", objectHit, ball);
		rebounds++;
	}

	private void OnFragileObjectBroken ()
	{
		Lose (LoseType.FRAGILE_OBJECT_BROKEN);
	}

	private void OnBallDied (Ball ball, bool normalDeath)
	{
		// numBallsAlive also counts duplicated balls and balls shot by ShootAll, while ballsAlive
		// holds only pooled balls. The two counts can differ.
		ballsAlive.Remove (ball);
		numBallsAlive--;
		gameMode.BallDied (ball);
	
		// Only pooled balls that died normally leave a position for undo. Balls caught in the box
		// clear mustReturnToPool first.
		if (ball.mustReturnToPool && normalDeath)
			ballsToUndo.Add (ball.transform.position);
	
		if (numBallsAlive <= 0) {
			if (goalGlows != null && goalGlows.Count > 0) {
				for (int i = 0; i < goalGlows.Count; i++)
					goalGlows [i].StartGlow ();
			}
	
			// Pins start glowing one after another, 0.1 s apart, after a delay of MAX_BALLS_IN_SCENE *
			// 2. The third pin starts 0.2 s after the first.
			StartPinPivotGlowIncremental (0.1f, MAX_BALLS_IN_SCENE * 2);
		}
		
		// The game ends only when the cannon is empty, no ball is alive and no undo is running.
		if (cannon.RemainingBalls () <= 0 && numBallsAlive <= 0 && !undoInProgress) {
			if (GameWon) {
				Invoke ("ShowLevelFinishedDelayed", 2);
				gameWinSequence.Waiting = false;
				if (!gameWinSequence.AnimatingFinalParty)
					gameWinSequence.BurstSnowflakes ();
			} else {
				StartCoroutine (DelayedNoMoreBalls (gameMode.NoMoreBalls, ball));
			}
		}
	}

	private void OnCloseMoreBallsPopUp (bool continuePlaying, bool undoPending, int balls, string moreBallsInApp)
	{
		if (continuePlaying) {
			ballAttempts += 1;
			// Continue attempts stay within 1 to 6. A seventh continue still reads 6.
			ballAttempts = Mathf.Clamp (ballAttempts, 1, 6);
			StartCoroutine (ContinuePlaying (balls, moreBallsInApp));
		} else {
			if (undoPending) {
				// The 0.85 s delay lets the popup close before undo is offered.
				this.DelayedAction (0.85f, delegate() {
					Messenger.Broadcast<bool> ("CannonLoseFocus", false);
					undoSurfacedCount++;
					Messenger.Broadcast<bool> ("EnableControl", false);
					uIController.ShowUndo (delegate() {
						Messenger.Broadcast<bool> ("CannonLoseFocus", true);
						Lose (LoseType.NO_MORE_BALLS);
					});
				});
			} else {
				Lose (LoseType.NO_MORE_BALLS);
			}
		}
	}

	private IEnumerator ContinuePlaying (int balls, string moreBallsInApp) {
		cannon.pool.AddBalls (balls);
		Messenger.Broadcast<bool> ("CannonLoseFocus", false);
		List<GameObject> ballsPoll = cannon.pool.GetBalls ();
		if (ballsPoll.Count > 0)
			cannon.drawer.ChangeConfig (ballsPoll [0].GetComponent<Ball> ().type, false);
		// moreBallsInApp must be a key of ContinuesBoosters, because the indexer throws for an
		// unknown key.
		if (!string.IsNullOrEmpty (moreBallsInApp) && Singleton<AppConfig>.Instance.ContinuesBoosters [moreBallsInApp].Count > 0) {
			TileToBooster tileToBooster = GetComponentInChildren<TileToBooster>();
			if (tileToBooster != null) {
				// Waits until the added balls have spawned. For example, 5 balls at 0.2 s each is
				// 1 s.
				yield return new WaitForSeconds(cannon.pool.timeBetweenSpawns * balls);
				Ball ball = null;
				List<GameObject> poolBalls = GameController.instance.cannon.pool.GetBalls ();
				// Only the first balls are replaced, as many as both the earlier pool snapshot and
				// the booster list allow.
				for (int i = 0, min = Mathf.Min(ballsPoll.Count, Singleton<AppConfig>.Instance.ContinuesBoosters [moreBallsInApp].Count); i < min; i++) {
					
					ball = (Ball)poolBalls [i].GetComponent<Ball>();
					if (ball != null) {
						tileToBooster.ReplaceBall (ball, Singleton<AppConfig>.Instance.ContinuesBoosters [moreBallsInApp][i], true, 0);
					}
				}
			}
		}
	}

	private void OnBallConverted (Ball oldBall, Ball newBall)
	{
		ballsAlive.Remove (oldBall);
	
		if (newBall.mustReturnToPool)
			ballsAlive.Add (newBall);
	}

	public void OnAllSnowFlakeLighted ()
	{
		snowflakesLighted++;
		// Every fifth call sets the flag, at 5, 10 and so on.
		if (snowflakesLighted % 5 == 0)
			_allFlakesLighted = true;
	}

	private void OnFinalPartyEnded ()
	{
		scoreManager.AddScore ((int)ScoreManager.GetDictionaryFromCategory ("misc") ["bonus"], true);
	
		SaveLevelScore ();
		SaveProgress ();
	
	
		uIController.ShowLevelFinished (true, NumStars (), LoseType.NO_MORE_BALLS, true);
		Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "trigger_bonus_snowflake", "5", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
	}

	private void OnPowerUpSelected (PowerUpType powerUp)
	{
		// Live ball positions are queued for undo. Undo is then invoked by name after 0.8 s, so
		// renaming Undo breaks this call.
		if (powerUp == PowerUpType.UNDO) {
			for (int i = 0; i < ballsAlive.Count; i++)
				ballsToUndo.Add (ballsAlive [i].transform.position);
			Invoke ("Undo", 0.8f);
	
		}
	
		powerupsUsed++;
	}

	private void OnBallInTheBox (Ball ball)
	{
		if (GameWon)
			return;

		RectTransform rect = cannon.pool.remainingBallsText.rectTransform;
		Vector3 target = rect.TransformPoint (rect.rect.center);

		ball.TravelToCannon (target, delegate {
			cannon.AddBall ();
			// Clearing mustReturnToPool keeps this ball out of the undo positions.
			ball.mustReturnToPool = false;
			uIController.ShowExtraBallSign ();

			if (SoundManager.Instance.GameSounds != null)
				SoundManager.Instance.PlayOneShot (SoundManager.Instance.GameSounds.extraBall);
			ball.Die ();
		});
		ballInTheBoxCounter++;
	}

	private void OnBallInTheHole (Hole hole, Ball ball)
	{
		scoreManager.AddScore ((int)ScoreManager.GetDictionaryFromCategory ("holes") [hole.id]);
	}

	private void OnGameWinSequenceFinished ()
	{
		// numBallsAlive is raised before ShootAll, so each of those balls is counted down by
		// OnBallDied like a normal shot.
		if (cannon.RemainingBalls () > 0) {
			numBallsAlive += cannon.RemainingBalls ();
			cannon.ShootAll ();
		}
	}

	IEnumerator ActivateSnowgies ()
	{
		if (Level.Instance.GetTutorialByLevel (Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.SNOWGIES && IntroTutorial.IsCharacterIntro ()) {
			while (!ResourcesLoaded)
				yield return null;
			
			yield return new WaitForSeconds (1);
		} else {
			while (!this.startAnimationFinished)
				yield return null;
		}

		Messenger.Broadcast ("PowerUpSelected", PowerUpType.SNOWGIES);
		yield return new WaitForSeconds (1);
		GameObject snowgies = Instantiate (Resources.Load ("OnDemand/Game/Snowgies") as GameObject);
		snowgies.transform.SetParent (charactersParent);
	}

	IEnumerator ActivateStartingBoosterBalls (List<Booster> startingBoosterBalls)
	{
		while (!this.startAnimationFinished)
			yield return null;
		BoostersPackPowerUpButton boostersPackButton = GetComponentInChildren<BoostersPackPowerUpButton> ();
		boostersPackButton.AnimateBoosters (true, startingBoosterBalls, boostersPackButton.board.transform.position);
	}
	
	public void ActivateGoalGlow ()
	{
		if (goals == null || goals.Count == 0)
			return;
	
		// The list is rebuilt, so earlier glows are no longer tracked.
		goalGlows = new List<GoalGlow> ();
		GameObject go;
	
		for (int i = 0; i < goals.Count; i++) {
			go = Instantiate (gameMode is GameModeDrop ? gemGlowPrefab : goalGlowPrefab);
			go.transform.SetParent (goals [i].transform);
			go.transform.localPosition = Vector3.zero;
			go.SetActive (true);
			goalGlows.Add (go.GetComponent<GoalGlow> ());
		}
	}
	
	public void ForceGoalGlow ()
	{
		if (goalGlows != null && goalGlows.Count > 0) {
			for (int i = 0; i < goalGlows.Count; i++)
				goalGlows [i].StartGlow ();
		
			glowForced = true;
		}
	}

	public void DestroyAllBalls ()
	{
		foreach (Ball ball in GameObject.FindObjectsOfType<Ball>())
			ball.Die ();
	}

	public void IncreaseMultiplier (int multiplier)
	{
		this.scoreMultiplier += multiplier;
	}

	private void ShowLevelFinishedDelayed ()
	{
		// While the flag is set, it is cleared and the level is not finished here.
		// OnFinalPartyEnded saves and shows the result instead.
		if (!_allFlakesLighted) {
			SaveLevelScore ();
			SaveProgress ();
		
			uIController.ShowLevelFinished (true, NumStars (), LoseType.NO_MORE_BALLS);
	
			Singleton<AnalyticsManager>.Instance.GameAction ((playWithSnowgies ? "snowgies" : "no_snowgies"), "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
			Singleton<AnalyticsManager>.Instance.GameAction ((playWithSnowgies ? "snowgies" : "no_snowgies"), "trigger_bonus_snowflake", snowflakesLighted.ToString (), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
		} else {
			_allFlakesLighted = false;
			Singleton<AnalyticsManager>.Instance.GameAction ((playWithSnowgies ? "snowgies" : "no_snowgies"), "earn_bonus_score", ScoreManager.GetDictionaryFromCategory ("misc") ["bonus"].ToString (), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
		}
	}

	/// <summary>
	/// Gets the number of stars obtained.
	/// </summary>
	/// <returns>The number stars.</returns>
	private int NumStars ()
	{
		
		int stars = 1;
	
		// A win always gives at least one star. With scores {100, 200, 300}, a score of 250 gives
		// 2.
		if (scoreManager.Score >= Level.Instance.SelectedLevel.scores [2])
			stars = 3;
		else if (scoreManager.Score >= Level.Instance.SelectedLevel.scores [1])
			stars = 2;
	
		return stars;
	}

	public void Win (GameObject collisionableObject = null, Ball ball = null)
	{
		// Deleting the key resets Tries to 0 for this level. Tries feeds the adaptive difficulty
		// in LoadLevel.
		PlayerPrefs.DeleteKey ("Tries_" + Level.Instance.SelectedLevel.codifiedIndex.ToString ());
		GameWon = true;

		FramerateLimiter.SetTargetFramerate (60);
		
		Analytics (true);
		Messenger.Broadcast ("GameWon");
	
		SoundManager.Instance.PlayMusicClip (SoundManager.Instance.winMusicTheme, false);
	
		instance.cannon.drawer.superAimParticles.SetActive (false);
	
	
		if(Level.Instance.SelectedLevel.branch == -2){
			PlayerPrefs.SetInt ("LevelZeroCompleted", 1);
		}
	
		if (firstWin && !Level.Instance.SelectedLevel.IsWeekendEvent) {
			PlayerPrefs.SetInt ("LastLevelWon", Level.Instance.SelectedLevel.codifiedIndex);
			if (MapController.NextRoadblock != null && Level.Instance.SelectedLevel.number == MapController.NextRoadblock.level - 2) {
				Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate, false);
			}
		}
		
		// If balls are left, progress is saved locally only and the win sequence plays. The first
		// tap speeds it up, and WaitForBallsDie finishes the level if it stalls.
		if (cannon.RemainingBalls () > 0 || numBallsAlive > 0) {
			SaveProgress (false);
			Messenger.AddListener<UnityEngine.Vector3> ("Tap", AccelerateWinSequence);
			
			gameWinSequence.Play (collisionableObject, ball);
			StartCoroutine (WaitForBallsDie ());
		} else {
			
			SaveLevelScore ();
			SaveProgress ();
			
			uIController.ShowLevelFinished (true, NumStars (), LoseType.NO_MORE_BALLS);
			Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
		}
		cannon.drawer.HideNoAnim ();
		cannon.drawer.draw = false;
	}
	
	private void AccelerateWinSequence (Vector3 tapWorldPoint)
	{
		// The listener removes itself, so only the first tap accelerates the sequence.
		Messenger.RemoveListener<Vector3> ("Tap", AccelerateWinSequence);
		cannon.AccelerateShootAll ();
	}

	private void SaveLevelScore ()
	{
	
	}


	public void ShowMoreBallsPopover ()
	{
		// Undo is offered only when the mode reports a win is possible in one move.
		if (instance.gameMode.CanWinInOneMove()) {
			TryShowUndo ();
		} else {
			Messenger.Broadcast<bool> ("ShowMoreBallsPopUp", false);
			Messenger.Broadcast<bool> ("CannonLoseFocus", true);
		}
	}
	
	public void Lose (LoseType loseType)
	{
		Analytics (false);
		Singleton<AnalyticsManager>.Instance.GameAction ((playWithSnowgies ? "snowgies" : "no_snowgies"), "earn_bonus_score", "0", "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
	
		Messenger.Broadcast<int,float> ("GameLost", scoreManager.Score, gameMode.GetRemainingGoalsPercentage ());

		// When lives run out, the game-start counter is reported and reset.
		if (Singleton<LivesSystem>.Instance.Lives == 0) {
			Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "out_of_lives", AnalyticsManager.gameStartCounter.ToString (), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
			AnalyticsManager.gameStartCounter = 0;
		}
	
		SoundManager.Instance.audioMusic.Stop ();
		SoundManager.Instance.PlayMusicClip (SoundManager.Instance.loseMusicTheme, false);
		uIController.ShowLevelFinished (false, 0, loseType);
	}

	IEnumerator DelayedNoMoreBalls (Action callback, Ball ball = null)
	{
	
		// In these modes a win can still come from flames, burning objects or exploding bombs. The
		// board is polled every 0.5 s until none remain or the game is won.
		if (gameMode is GameModeCollisions || gameMode is GameModeFightTheFreezing || gameMode is GameModeSnowgies || gameMode is GameModeDrop) {
			WaitForSeconds wait = new WaitForSeconds (0.5f);
			while (!GameWon) {
				if (GameController.instance.CheckPossibleWin ()) {
					yield return wait;
				} else {
					break;
				}
			}
		}
	
		// A spiked ball gets one extra second before the no-more-balls callback.
		if (ball != null && ball.spiked)
			yield return new WaitForSeconds (1f);
			
		callback ();
	}
	
	/// <summary>
	/// This returns true while anything that can still clear goals is active.
	/// </summary>
	public bool CheckPossibleWin ()
	{
		
		FlameDrop[] flamesDrop = FindObjectsOfType<FlameDrop> ();
		if (flamesDrop.Length > 0)
			return true;
		
		if (IsThereSomethingBurning())
			return true;
		
		
		Bomb[] bombs = FindObjectsOfType<Bomb> ();
		if (bombs.Length > 0) {
			bool exploding = false;
			for (int i = 0; i < bombs.Length; i++) {
				if (bombs [i].IsExploding) {
					exploding = true;
					break;
				}
			}
			if (exploding) {
				return true;
			}
		}
		
		if (GameWon)
			return true;
		
		
		return false;
	}

	public void Analytics (bool win)
	{
		string challenge = playWithSnowgies ? "snowgies" : "no_snowgies";
		int level_number = Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ();

		if (Level.Instance.SelectedLevel.IsWeekendEvent) {
			challenge = Singleton<EventsManager>.Instance.WeekendEvent.GetAnalyticsContext ();
			level_number = Level.Instance.SelectedLevel.number;
		}

		string analyticsBranchString = "";

		if (Level.Instance.SelectedLevel.IsWeekendEvent) {
			analyticsBranchString = "challenge_";
		} else if (Singleton<EventsManager>.Instance.ProgressEvent != null &&
		          Singleton<SaveManager>.Instance.User.MaxLevel < Singleton<EventsManager>.Instance.ProgressEvent.checkpoints.Last().level) {
			analyticsBranchString = "challenge_";
		}else if(Level.Instance.SelectedLevel.branch > 0 && Singleton<AppConfig>.Instance.BranchHasLimitation(Level.Instance.SelectedLevel.branch)){
			analyticsBranchString = "limited_branch_";
		}

		if (win) {
			Singleton<AnalyticsManager>.Instance.GameAction (challenge, analyticsBranchString + "success", cannon.RemainingBalls ().ToString (), attemptsNeeded.ToString (), level_number);
			// Reset to 0 after a win, so the next Start on the same level makes it 1.
			attemptsNeeded = 0;
		} else {
			Singleton<AnalyticsManager>.Instance.GameAction (challenge, analyticsBranchString + "fail", gameMode.GetRemainingGoalsPercentage ().ToString (), powerupsUsed.ToString (), level_number);
		}

		// This is integer division. A multiplier of 7 with an increase of 2 reports 3.
		int numMultipliers = (scoreMultiplier - 1) / (int)ScoreManager.GetDictionaryFromCategory ("misc") ["multiplierIncrease"];
		Singleton<AnalyticsManager>.Instance.GameAction (challenge, (Level.Instance.SelectedLevel.IsWeekendEvent) ? "challenge_earn_bonus_multiplier" : "earn_bonus_multiplier", numMultipliers.ToString (), "", level_number);

		if (playWithSnowgies)
			Singleton<AnalyticsManager>.Instance.GameAction ("snowgies", "snowgie_ball_caught", ballInTheBoxCounter.ToString (), "", level_number);
		
		// Measured from the moment all resources were loaded.
		timingGetPastALevel = Time.time - timingGetPastALevel;
		Singleton<AnalyticsManager>.Instance.Timing (challenge, level_number.ToString (), timingGetPastALevel.ToString (), "", (win ? "success" : "fail"));
	
		Singleton<AnalyticsManager>.Instance.Rebounds (Level.Instance.SelectedLevel, rebounds.ToString ());
		if (specialShotsManager != null) {
			Singleton<AnalyticsManager>.Instance.SpecialShots (Level.Instance.SelectedLevel, specialShotsManager.specialShots.ToString ());
		}
		Singleton<AnalyticsManager>.Instance.Slides (Level.Instance.SelectedLevel, slides.ToString ());
		Singleton<AnalyticsManager>.Instance.UsedBoosters (Level.Instance.SelectedLevel, usedBoosters.ToString ());
		Singleton<AnalyticsManager>.Instance.EarnedBoosters (Level.Instance.SelectedLevel, earnedBoosters.ToString ());
	}


	public void SaveProgress(bool remote = true)
	{	
		// TUTO SAVE
		if(Level.Instance.GetSelectedLevelBranch() == 5){
			if(Level.Instance.GetSelectedLevelNumber() == 1){
				Singleton<SaveManager>.Instance.User.SetIntProgressPref("BranchesTutorial", 1, true);	
			}else if (Level.Instance.GetSelectedLevelNumber() == 2){
				Singleton<SaveManager>.Instance.User.SetIntProgressPref("BranchesTutorial2", 1, true);	
			}
		}
		
		
		if(!Level.Instance.SelectedLevel.IsWeekendEvent){
			// The stored score never drops below the previous best or below scores[0]. For
			// example, best 0, score 80 and scores[0] 100 stores 100.
			int finalScore = Mathf.Max(Level.Instance.SelectedLevel.maxScore, this.scoreManager.Score);
			if(finalScore < Level.Instance.SelectedLevel.scores[0]){
				finalScore = Level.Instance.SelectedLevel.scores[0];
			}
			Level.Instance.SelectedLevel.maxScore = finalScore;

			var stars = Level.Instance.GetStarsByLevelAndScore(Level.Instance.SelectedLevel.codifiedIndex, finalScore);

			// Levels on branch -1 are not written to level data.
			if(Level.Instance.SelectedLevel.branch != -1){
				Level.Instance.SaveLevelData(stars);
			}

			if (remote) {
				int analyticsPointsToNextStarDeltaLevel = 0;
				
				// Points missing for the next star: with 2 stars, scores[2] 300 and a score of
				// 250, this gives 50. With 3 stars it stays 0.
				if (stars == 1) {
					analyticsPointsToNextStarDeltaLevel = Level.Instance.SelectedLevel.scores [1] - this.scoreManager.Score;
				} else if (stars == 2) {
					analyticsPointsToNextStarDeltaLevel = Level.Instance.SelectedLevel.scores [2] - this.scoreManager.Score;
				}
				Singleton<AnalyticsManager>.Instance.GameAction(playWithSnowgies ? "snowgies" : "no_snowgies", "star_rating", stars.ToString(), analyticsPointsToNextStarDeltaLevel.ToString(), Level.Instance.SelectedLevel.AnalyticsCodifiedIndex());
				
				if (Singleton<EventsManager>.Instance.RankedEvent != null) {
					var ranked = Singleton<EventsManager>.Instance.RankedEvent;
					ranked.showCongrats = true;
					ranked.bonus = firstWin;
					ranked.stars = Mathf.Clamp(stars, 1, 3);
					
					// On a first win, stars are multiplied by the event bonus. Two stars with
					// multiplierBonus 3 gives 6.
					int score = (firstWin) ? stars * ranked.multiplierBonus : stars;
					if (score > 0) {
						if (ranked.eventGroup == -1) {
							// register
							ranked.RegisterUser(score, (BackendResponse.BackendErrorResponse err, int newGroup) => {
								if(err != null){
									ranked.showCongrats = false;
								}
							});
						} else {
							// update score
							ranked.UpdateScore(score);
						}
					}
				}
				Singleton<SaveManager>.Instance.SaveUser();
			}
		}
	
	
		// saved makes weekend progress and the extra life apply once per controller, although
		// SaveProgress runs more than once on a win.
		if (!saved) {
			if(Level.Instance.SelectedLevel.IsWeekendEvent){
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.resetProgress = false;
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.levelWon = true;
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel++;
				Singleton<EventsManager>.Instance.WeekendEvent.Progress.Save();
			}
			saved = true;
			Singleton<LivesSystem>.Instance.AddLives (1);
		}
	}

	private IEnumerator WaitForBallsDie ()
	{
		// This is a fallback. After 17 s, a sequence still waiting is closed and saved here.
		yield return new WaitForSeconds (17f);

		if (gameWinSequence.Waiting) {
			gameWinSequence.Waiting = false;
		
			SaveLevelScore ();
			SaveProgress ();
			uIController.ShowLevelFinished (true, NumStars (), LoseType.NO_MORE_BALLS);
			Singleton<AnalyticsManager>.Instance.GameAction (playWithSnowgies ? "snowgies" : "no_snowgies", "trigger_bonus_snowflake", snowflakesLighted.ToString (), "", Level.Instance.SelectedLevel.AnalyticsCodifiedIndex ());
		}
	}

	public IEnumerator ChangeTimeScale (float timeScale, float time, float delay = 0)
	{
		
		// Delay and ramp are timed with unscaledDeltaTime, so the time scale being changed does
		// not stretch them. Each step sets fixedDeltaTime to timeScale times
		// originalFixedDeltaTime, which keeps physics steps per real second constant. With 0.02 at
		// scale 1, a scale of 0.5 gives 0.01.
		float elapsedTime = 0f;
		while (elapsedTime < delay) {
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}
		elapsedTime = 0f;

		float origin = Time.timeScale;

		while (elapsedTime < time) {			
			Time.timeScale = Mathf.Lerp (origin, timeScale, elapsedTime / time);
			float previousTime = Time.fixedDeltaTime;
			Time.fixedDeltaTime = Time.timeScale * originalFixedDeltaTime;
			Messenger.Broadcast<float,float> ("FixedDeltaTimeUpdated", previousTime, Time.fixedDeltaTime);
			Messenger.Broadcast ("TimeScaleUpdated");
			yield return null;
			elapsedTime += Time.unscaledDeltaTime;
		}
		Time.timeScale = timeScale;
		float previousTime2 = Time.fixedDeltaTime;
		Time.fixedDeltaTime = Time.timeScale * originalFixedDeltaTime;
		Messenger.Broadcast<float,float> ("FixedDeltaTimeUpdated", previousTime2, Time.fixedDeltaTime);
		Messenger.Broadcast ("TimeScaleUpdated");
	}

	public bool IsThereSomethingToUndo ()
	{
		return this._caretaker.IsThereSomethingToUndo ();
	}

	private void TryShowUndo ()
	{
		UndoConfig undoConfig = Singleton<AppConfig>.Instance.UndoConfiguration;
	
		// surfacingTimes of -1 means unlimited. With 2, undo surfaces at most twice per level.
		// Undo also needs met conditions and, unless allowed, no extra-ball offer shown yet.
		if ((string.IsNullOrEmpty (undoConfig.conditions) || Singleton<BusinessRules>.Instance.CheckCondition (undoConfig.conditions, null))
			&& (undoConfig.surfacingTimes == -1 || undoSurfacedCount < undoConfig.surfacingTimes)
			&& (undoConfig.afterExtraBalls || !extraBallsShown)) {
			if (undoConfig.extraBeforeUndo) {
				Messenger.Broadcast<bool> ("ShowMoreBallsPopUp", true);
				Messenger.Broadcast<bool> ("CannonLoseFocus", true);
			} else {
				undoSurfacedCount++;
				Messenger.Broadcast<bool> ("EnableControl", false);
				uIController.ShowUndo (delegate() {
					Messenger.Broadcast<bool> ("ShowMoreBallsPopUp", false);
					Messenger.Broadcast<bool> ("CannonLoseFocus", true);
				});
			}
		} else {
			Messenger.Broadcast<bool> ("ShowMoreBallsPopUp", false);
			Messenger.Broadcast<bool> ("CannonLoseFocus", true);
		}
	}

	private bool IsThereSomethingBurning ()
	{
		bool burning = false;
		Meltable[] meltableObjs = FindObjectsOfType<Meltable> ();
		for (int i = 0, len = meltableObjs.Length; i < len; i++) {
			if (meltableObjs [i].isBurning) {
				burning = true;
				break;
			}
		}
		return burning;
	}

	public void Undo ()
	{
		// While this is true, OnShoot ignores shots and OnBallDied skips the end-of-game check.
		undoInProgress = true;

		if (_caretaker.IsThereSomethingToUndo ()) {
			undoEffects.Play (_caretaker.GetLastMemento (), delegate {
				instance.scoreManager.scoreContainer.OnMultiplierChanged (Vector3.zero);
				undoInProgress = false;
				Messenger.Broadcast ("UndoFinished");
			});
		}
	}

	protected override void OnSaveToMemento (Caretaker caretaker)
	{
		GameControllerMemento memento = new GameControllerMemento ();
	
		memento.score = this.scoreManager.Score;
		// The memento is saved from OnShoot only after cannon.Shoot() has returned true.
		memento.numBalls = this.cannon.RemainingBalls () + 1; // Count the cannon
		memento.ballsToUndo = this.ballsToUndo;
		memento.scoreMultiplier = this.scoreMultiplier;
	
		// Goals are copied item by item because the live goals list keeps changing after the
		// snapshot.
		if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING  || Level.Instance.SelectedLevel.type == LevelType.HONEY) {
			memento.goals = new List<GameObject> ();
			for (int i = 0; i < goals.Count; i++)
				memento.goals.Add (goals [i]);
		}
	
		caretaker.AddMemento (this, memento);
	}

	public override void RestoreFromMemento (Memento memento)
	{
		GameControllerMemento goMemento = memento as GameControllerMemento;
	
		// If remaining balls plus balls waiting to be undone exceed the saved count, the surplus
		// is removed. For example, saved 5, remaining 3 and 4 to undo gives 7, so 2 balls are
		// removed.
		this.scoreManager.SetScore (goMemento.score);
		//Manage the tries
		if (cannon.RemainingBalls () + ballsToUndo.Count > goMemento.numBalls)
			cannon.pool.RemoveBalls (cannon.RemainingBalls () + ballsToUndo.Count - goMemento.numBalls);
	
		// OnShoot gives ballsToUndo a new list right after saving. The memento therefore keeps the
		// previous list and does not see later additions.
		this.ballsToUndo = goMemento.ballsToUndo;
		this.scoreMultiplier = goMemento.scoreMultiplier;
	
		if (Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING || Level.Instance.SelectedLevel.type == LevelType.HONEY) {
			// Goals not in the snapshot have their cover deleted before the list is rebuilt from
			// the snapshot.
			for (int i = 0, len = goals.Count; i < len; i++) {
				if (!goMemento.goals.Contains (goals [i])) {
					goals [i].GetComponent<CollisionableObject> ().DeleteCover ();
				}
			}
		
			goals.Clear ();
			for (int i = 0; i < goMemento.goals.Count; i++)
				goals.Add (goMemento.goals [i]);
		}
	}
		
	public GameObject GetPooledObject(GameObject prefab)
	{
		// Returns null for a prefab with no pool.
		if(poolsDictionary.ContainsKey(prefab))
		{
			return poolsDictionary[prefab].Get;
		}
		return null;
	}
		
	void CullPools()
	{
		for(int i=0;i<gameObjectPools.Length;i++)
		{
			if(gameObjectPools[i].enableCull)
			{
				gameObjectPools[i].Cull();
			}
		}
	}

	IEnumerator LoadCostumes(){
		CostumeConfig costumeConfig = null;
		TextAsset costumeConfigText = null;

		// Default costumes need no loading. A config with a prefab skips the material path.
		foreach (string costume in costumesToLoad) {
			if (!CostumesManager.IsADefaultCostume (costume)) {
				yield return Singleton<ABManager>.Instance.LoadAssetAsync<TextAsset> (costume, costume, (config) => {
					costumeConfigText = config;
				});
				if (costumeConfigText != null) {
					Dictionary<string,object> costumeData = (Dictionary<string, object>)Json.Deserialize (costumeConfigText.text);
					costumeConfig = new CostumeConfig ();
					costumeConfig.costume = costume;

					if (costumeData.ContainsKey ("prefab")) {
						costumeConfig.prefabName = (string)costumeData ["prefab"];
					}

					// Without a prefab, targetRenderer, materials and extraElements must all be
					// present, because missing keys throw.
					if (string.IsNullOrEmpty (costumeConfig.prefabName)) {
						GameObject renderer = GameObject.Find ((string)costumeData ["targetRenderer"]);
						if (renderer != null) {
							costumeConfig.targetRenderer = renderer.GetComponent<Renderer> ();
						}

						List<System.Object> materialsList = (List<System.Object>)costumeData ["materials"];
						costumeConfig.materials = new Material[materialsList.Count];

						for (int i = 0; i < materialsList.Count; i++) {
							yield return Singleton<ABManager>.Instance.LoadAssetAsync<Material> (costume, (string)materialsList [i], (material) => {
								costumeConfig.materials[i] = material;
							});
						}

						Dictionary<string,object> extraElementsDict = (Dictionary<string,object>)costumeData ["extraElements"];
						costumeConfig.extraElements = new CostumeConfig.NewInstantiatedObjects[extraElementsDict.Count];
						int j = 0;

						foreach(KeyValuePair<string,object> pair in extraElementsDict){
							costumeConfig.extraElements[j] = new CostumeConfig.NewInstantiatedObjects();

							GameObject elementParent = GameObject.Find(pair.Key);
							costumeConfig.extraElements[j].targetParent = elementParent.transform;

							yield return Singleton<ABManager>.Instance.LoadAssetAsync<GameObject> (costume, (string)pair.Value, (element) => {
								costumeConfig.extraElements[j].newObjectPrefab = element;
							});

							j++;
						}
					

						if (costumeConfig != null && costumeConfig.targetRenderer != null && costumeConfig.materials != null && costumeConfig.materials.Length > 0) {
							SetCostume (costumeConfig);
						}
					}
					costumeConfig = null;
					costumeConfigText = null;
				}
			}
		}
		
		CostumesLoaded = true;
	}


	private void SetCostume(CostumeConfig config)
	{
		// Costumes are applied only when the config has no prefab.
		if (config.prefab == null) {
			config.targetRenderer.materials = config.materials;
			if (config.extraElements != null) {
				GameObject element = null;
				for(int i=0;i<config.extraElements.Length;i++){
					element = (GameObject)Instantiate(config.extraElements[i].newObjectPrefab);
					Transform t = element.transform;
					t.SetParent(config.extraElements[i].targetParent);

					t.localPosition = Vector3.zero;
					t.localRotation = Quaternion.identity;
					t.localScale = Vector3.one;
				}
			}
		}
	}



	#region nested classes

	[Serializable]
	public class GameObjectPool
	{
		public GameObject prefab;
		public int startNumber = 25;
		public bool enableCull = false;

		private List<GameObject> pool;
		private Transform parent;

		/// <summary>
		/// Reuses the first inactive object and skips destroyed entries. When all are busy, the
		/// pool grows by one.
		/// </summary>
		public GameObject Get
		{
			get
			{
				for(int i=0;i<pool.Count;i++)
				{
					if(pool[i] != null)
					{
						if(pool[i].activeSelf == false)
						{
							pool[i].SetActive(true);
							return pool[i];
						}
					}
				}

				//all the pooled objects are busy, create a new one
				GameObject go = (GameObject)GameObject.Instantiate(prefab);
				go.transform.SetParent(parent);
				pool.Add(go);
				go.SetActive(true);
				return go;
			}
		}

		public void Init()
		{
			// Init must run before Get or Cull, because the list is created here.
			pool = new List<GameObject>();

			parent = new GameObject(prefab.name + "_Pool").transform;

			for(int i=0;i<startNumber;i++)
			{
				GameObject go = (GameObject)GameObject.Instantiate(prefab);
				go.transform.SetParent(parent);
				pool.Add(go);
				go.SetActive(false);
			}
		}

		/// <summary>
		/// Only a pool larger than startNumber shrinks, by at most one inactive object per call. A
		/// pool of 35 with startNumber 25 needs ten calls, at least 5 s at the cull rate.
		/// </summary>
		public void Cull()
		{
			if(pool.Count > startNumber) //keep a minimum number of objects pooled
			{
				// Walking backwards keeps RemoveAt from skipping entries.
				for(int i=pool.Count-1;i>=0;i--)
				{
					if(pool[i] == null) //amazingly, an object of the pool might be null, remove this object from the list
					{
						pool.RemoveAt(i);
						continue;
					}

					if(pool[i].activeSelf == false)
					{
						GameObject go = pool[i];
						pool.Remove(go);
						Destroy(go);
						return; //Only delete one object per call from the pool
					}
				}
			}
		}
	}

	#endregion


}
