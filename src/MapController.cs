using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


using ElmeNex.Core;





// this class contains everything related to the map: which level has been selected or opened...

public class MapController : MonoBehaviour, ITargetFrameRateDefiner
{	
	/// <summary>
	/// The MaxLevel that triggers Oaken, the wheel chest fake win and the spin notification prompt.
	/// </summary>
	private const int WHEN_SHOW_OAKEN = 7;
	private const float BOUNDING_BOX_EXTRA_DEPTH = 1f;

	/// <summary>
	/// These statics persist across scenes. Awake resets only blockMapButtons.
	/// </summary>
	public static bool blockMapButtons;
	public static bool comingFromLevelZero;
	public static bool levelSummaryClosedWithCloseBtn;

	public Camera mapCamera;
	public GameObject cameraScrollCanvas;
	public GameObject friendIndicatorPrefab;
	public Vector3 friendPosOffset;
	public float firstIndicatorScale;
	public float secondIndicatorScale;
	public float thirdIndicatorScale;
	public GameObject congratulationsParticlePrefab;
	public Transform congratulationsParticleDestination;
	public GameObject modelsParent;
	public GameObject OakenLowPoly;
	
	
	private static Level.LevelIndex? levelWon;
	private static Level.LevelIndex? indicatorPosition;
	private int nodesInMainBranch;
	private Dictionary<Level.LevelIndex, LevelNode> nodesByIndex = new Dictionary<Level.LevelIndex, LevelNode>();
	public MenuController menuController;
	public AnimationCurve branchScaleCurve;
	public float branchAppearSpeed = 1f;
	public float introAnimPosition = -120f;
	public float introDuration = 3.9f;

	private bool coverEnded;
	private ResizableMapButton lastToButton;
	public int cameraMovementStartLevel = 10;
	public Action movementCallback;
	private bool congratulationsShowed;
	private bool oakenShowed;
    
    // Use PlayerPrefs cache to make boot for late users faster
    public static Level.LevelIndex LevelWon
    {
        get 
        {
            if (levelWon == null) 
            {
                int result = PlayerPrefs.GetInt("LastLevelWon", 0);
                // The stored value is consumed on first read: it is reset to 0 at once, so it
                // survives in the levelWon cache only until that is nulled again (Awake, user
                // reload, logout). Any value of 0 or below means no level was won, shown as Number
                // -1.
                PlayerPrefs.SetInt("LastLevelWon", 0);
                if (result <= 0)
                    levelWon = new Level.LevelIndex(-1);
                else
                    levelWon = new Level.LevelIndex(result, true);
            }
            return (Level.LevelIndex)levelWon; 
        }
    }
    public static Level.LevelIndex LastIndicatorPosition
    {
        get
        {
            if (indicatorPosition == null)
            {
                int result = PlayerPrefs.GetInt("LastIndicatorPosition");
                if (result <= 0)
                    indicatorPosition = new Level.LevelIndex(-1);
                else
                    indicatorPosition = new Level.LevelIndex(result, true);
            }
            return (Level.LevelIndex)indicatorPosition;
        }
        set
        {
            // Nulling the cache forces the next read to parse the stored value again, so reads
            // always reflect the last write.
            PlayerPrefs.SetInt("LastIndicatorPosition", value.CodifiedIndex);
            indicatorPosition = null;
        }
    }
	public static Roadblock NextRoadblock { get; private set; }
	public static bool IsUserInRoadblock
	{
		get
		{
			// A roadblock blocks only when it sits exactly on the next playable level, MaxLevel +
			// 1.
			return NextRoadblock != null && NextRoadblock.level == SaveManager.Instance.User.MaxLevel + 1;
		}
	}
	public LevelNode GetNode(Level.LevelIndex index)
	{
		// Returns null instead of throwing when no node has this index.
		return nodesByIndex.ContainsKey(index) ? nodesByIndex[index] : null;
	}

	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static MapController instance;
	private Dictionary<int, ProgressEventPedestal> progressEventCheckpoints = new Dictionary<int, ProgressEventPedestal>();
	public bool ProgressEventInitialized { get; private set; }
	public bool ResourcesLoaded { get; private set; }
	public AssetBundleInfo MaxAssetBundleNeeded { get { return MapOptimizationDynamic.MaxAssetBundleNeeded; } }

	#region Initialization
	
	private void Awake()
	{
		// Singleton
		instance = this;
		
		// Initialize values
		blockMapButtons = false;
		// These statics outlive the scene. Nulling them makes the next read reload from
		// PlayerPrefs.
		levelWon = null;
		indicatorPosition = null;
		ProgressEventInitialized = false;
		ResourcesLoaded = false;

        // Track time to load all assets after click on play button
        if (!AnalyticsManager.mainLoading)
        {
            AnalyticsManager.mainLoading = true;
            AnalyticsManager.Instance.Timing(SaveManager.Instance.User.MaxLevel.ToString(), "main_loading", Time.time.ToString(), string.Empty, string.Empty);
        }
	}
	
	private IEnumerator Start()
	{
		// Add event listeners
		Messenger.AddListener("CoverAnimationEnded", OnCoverEnded);
		Messenger.AddListener("OverlayHidden", SetTargetFrameRate);
		Messenger.AddListener("UserInfoLoaded", OnUserInfoLoaded);
		Messenger.AddListener("LeaderboardLoaded", OnLeaderboardLoaded);
		Messenger.AddListener("RoadblockUnlocked", OnRoadblockUnlocked);
		Messenger.AddListener<string>("TravelParticleArrived", OnTravelParticleArrived);
			
		// Get all pedestals
		nodesByIndex = new Dictionary<Level.LevelIndex, LevelNode>();
		// Inactive nodes are included. If two nodes share an index, the later one wins.
		LevelNode[] nodes = GetComponentsInChildren<LevelNode>(true);
		if (nodes != null && nodes.Length > 0)
		{
			foreach (LevelNode node in nodes) {
                var index = new Level.LevelIndex(node.number, node.branch);
                nodesByIndex[index] = node;
				if (node.branch == 0) nodesInMainBranch++;
			}
		}

		// Check if the user is in a roadblock and get the downloaded bundles
		RefreshRoadblockInfo();
		
		// Check if there is a stored indicator position
		if ((LastIndicatorPosition.Branch == 0 && (LastIndicatorPosition.Number != SaveManager.Instance.User.MaxLevel && LastIndicatorPosition.Number != SaveManager.Instance.User.MaxLevel - 1)) || LastIndicatorPosition.Branch > SaveManager.Instance.User.MaxLevel) 
		{
			// A stored position is stale unless it is on the main branch at MaxLevel or MaxLevel -
			// 1, or on a side branch no higher than MaxLevel.
			LastIndicatorPosition = new Level.LevelIndex(-1);
		}
		
		// instantiate user and friends indicators
		TryInstantiateUserIndicator(SaveManager.Instance.User, SaveManager.Instance.User.MaxLevel + 1);
		
		// Get the max level of all friends
		OnLeaderboardLoaded();
		
		// Add Oaken low poly
		if (OakenLowPoly != null) OakenLowPoly.SetActive(WheelManager.Instance.Active);
		
		// Curve meshes bounds
		CurveMeshBounds(modelsParent);
		
		// Add facebook event listeners
		FrozenPeggleFacebookManager.OnUserLoggedOutEvent += OnLogout;
		
		// Configure system sleep
		AppConfig.Instance.ConfigureTimeSettingsInMap();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// Initialize the savemanager ONLY if the config is loaded (let the time to the AppConfig to get its initial values)
		if (!AppConfig.Instance.ConfigLoaded && !AppConfig.Instance.ConfigPending)
		{
			// SaveManager.Init waits for the config only when no load is running. If a load is
			// already pending, Init runs immediately.
			AppConfig.Instance.LoadConfig(() => SaveManager.Instance.Init());
		}
		else
		{
			SaveManager.Instance.Init();
		}
		
		// start coroutine to wait for the map level and progress event to load
		StartCoroutine(WaitForResourcesLoaded());
			
		// Bundles for MaxLevel and MaxLevel + 5 are queued only after the map resources are ready.
		while (!ResourcesLoaded)
			yield return null;
			
		ABManager.Instance.AddAssetBundle(ABManager.Instance.GetAssetBundleInfo(ABManager.GetAssetBundleName(SaveManager.Instance.User.MaxLevel)), false);
        ABManager.Instance.AddAssetBundle(ABManager.Instance.GetAssetBundleInfo(ABManager.GetAssetBundleName(SaveManager.Instance.User.MaxLevel + 5)), false);

		 // track time to benchmark quality
        QualityBenchmark.Instance.StartBenchmark("Map");
		
		// Start map into scene (animation)
		if (comingFromLevelZero)
			StartCoroutine(MapIntro());
	}

	private void OnDestroy()
	{
		// Every Messenger listener added in Start must be removed here, or the handlers outlive
		// this object.
		StopAllCoroutines();
		FrozenPeggleFacebookManager.OnUserLoggedOutEvent -= OnLogout;
		Messenger.RemoveListener("CoverAnimationEnded", OnCoverEnded);
		Messenger.RemoveListener("OverlayHidden", SetTargetFrameRate);
		Messenger.RemoveListener("UserInfoLoaded", OnUserInfoLoaded);
		Messenger.RemoveListener("LeaderboardLoaded", OnLeaderboardLoaded);
		Messenger.RemoveListener("RoadblockUnlocked", OnRoadblockUnlocked);
		Messenger.RemoveListener<string>("TravelParticleArrived", OnTravelParticleArrived);
		instance = null;
	}
	
	void Update()
	{
		// Runs the movement callback every frame while one is assigned.
		if (movementCallback != null)
		{
			movementCallback();
		}
	}
	
	#endregion
	
	#region Loading
	
	// Waits until all the resources are loaded and when everything finishes it removes any loading animation and closes all loadings
	private IEnumerator WaitForResourcesLoaded(bool delayed = false)
	{
		if (delayed)
			yield return null;
			
		// Wait until we have found the last opened level and the number of them in the map
		while(!MapOptimizationDynamic.LoadedCorrectly)
			yield return null;
		
		// Holds while optional bundles are downloading, unless the current download is the levels
		// bundle.
		while (AppConfig.Instance.ForceOptionalAssetBundles && ABManager.Instance.downloading && !ABManager.Instance.downloadingLevelsBundle)
			yield return null;

		// Load Objects related to the progress event
		StartCoroutine(InitializeProgressEvent());
			
		while (!ProgressEventInitialized)
			yield return null;
			
		Debug.Log("Everything loaded correctly!");
		ResourcesLoaded = true;
		// The loading screen closes only after the map and the progress event are ready.
		Messenger.Broadcast<Camera>("LevelLoaded", mapCamera);
		Messenger.Broadcast<System.Action>("CloseLoading", null);	
	}

	IEnumerator InitializeProgressEvent()
	{
		// First destroy all children pedestals
		if (progressEventCheckpoints != null)
		{
			foreach (KeyValuePair<int, ProgressEventPedestal> kvp in progressEventCheckpoints)
			{
				// Old pedestals are destroyed first so a re-initialisation after a user switch
				// does not duplicate them.
				Destroy(kvp.Value.gameObject);
			}
		}
		// Initialize checkpoints dictionary (and pedestals) only if the account is in the Progress event
		progressEventCheckpoints = new Dictionary<int, ProgressEventPedestal>();
		if (EventsManager.Instance.ProgressEvent != null && EventsManager.Instance.ProgressEvent.Status == EventFFF2Status.Active && EventsManager.Instance.ProgressEvent.prefabsAssetBundle.downloaded)
		{
			// Configure the progress event (to get the configuration, the reached checkpoints...)
			EventsManager.Instance.ProgressEvent.Configure();

			if (EventsManager.Instance.ProgressEvent.Progress.configuration != null)
			{
				// Instantiate checkpoints
				foreach (EventFFF2CheckPoint checkPoint in EventsManager.Instance.ProgressEvent.checkpoints)
				{
					// Only checkpoints at or beyond MaxLevel that have not been rewarded get a
					// pedestal.
					if (checkPoint.level >= SaveManager.Instance.User.MaxLevel && !EventsManager.Instance.ProgressEvent.Progress.checkpointsRewarded.Contains(checkPoint.level))
					{
						// load prefab
						int aux = checkPoint.level;
						// The loop yields one frame per checkpoint but never waits for the load
						// callback. progressEventCheckpoints may still be filling after
						// ProgressEventInitialized is set.
						StartCoroutine(ABManager.Instance.LoadAssetAsync<GameObject>(EventsManager.Instance.ProgressEvent.prefabsAssetBundle, checkPoint.prefabName,
						(_obj)  =>
					   	{
					    	// The pedestal sits on the main-branch node after the checkpoint
					    	// level. It is keyed by the checkpoint level, which
					    	// GiveProgressEventReward looks up as MaxLevel.
					    	LevelNode node = GetNode(new Level.LevelIndex(aux + 1));
					    	
					    	ProgressEventPedestal newCheckpoint = ((GameObject)Instantiate(_obj)).GetComponent<ProgressEventPedestal>();
					    	newCheckpoint.transform.SetParent(node.transform);
					    	newCheckpoint.transform.localPosition = Vector3.zero;
					    	newCheckpoint.checkPoint = checkPoint;
							newCheckpoint.path = node.path;
							newCheckpoint.distance = node.distance;
					    	
					    	progressEventCheckpoints[aux] = newCheckpoint;
					   	}));
						
						yield return null;
					}
				}
			}
		}
		
		ProgressEventInitialized = true;
	}

	#endregion
	
	#region Map Methods
	
	public void SetTargetFrameRate()
	{
		if (Overlay.Instance.IsShowed)
			return;

		// Runs at 60 fps during the cover animation and at 30 fps after it. Nothing changes while
		// an overlay is shown.
		if (coverEnded)
			FramerateLimiter.SetTargetFramerate(30);
		else
			FramerateLimiter.SetTargetFramerate(60);
	}
	
	private IEnumerator MapIntro()
	{
		// Wait until the map has been loaded
		while (!ResourcesLoaded)
			yield return null;

		// Disable cameraScrollCanvas (only needed at the end)
		if (cameraScrollCanvas != null)
			cameraScrollCanvas.GetComponent<Canvas>().enabled = false;

		// Initialize values
		AnimationCurve posCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		Transform cameraTransform = MapDragLinear.Instance.transform;
		
		// Starts one elastic portion inside the range. With minPos 0, maxPos 100 and
		// elasticPortion 0.1, the camera ends at 10.
		float minPos = MapDragLinear.Instance.minPos + (MapDragLinear.Instance.maxPos - MapDragLinear.Instance.minPos) * MapDragLinear.Instance.elasticPortion;
		FramerateLimiter.SetTargetFramerate(60);
		
		// DIRTY TWEEN FUNCTION
		float _t = 0f;
		while (_t < 1f)
		{
			// Evaluate(1 - _t) runs from 1 to 0, moving the camera from introAnimPosition to
			// minPos over introDuration seconds.
			cameraTransform.position = new Vector3(cameraTransform.position.x, cameraTransform.position.y, minPos + posCurve.Evaluate(1f-_t) * (introAnimPosition - minPos));
			Messenger.Broadcast("CameraDrag");
			
			yield return null;
			_t += Time.deltaTime / introDuration;
		}
		
		cameraScrollCanvas.GetComponent<Canvas>().enabled = true;
		FramerateLimiter.SetTargetFramerate(30);
		nodesByIndex[new Level.LevelIndex(1)].instantiatedButton.GetComponentInChildren<ResizableMapButton>().OnClick(true);

		// Don't come from level zero anymore
		comingFromLevelZero = false;
	}
	
	

	// Searches in Roadblock Data for the next roadblock (or roadblocks) to be unlocked
	public static void RefreshRoadblockInfo()
	{
		NextRoadblock = null;
		foreach (KeyValuePair<string, Roadblock> roadblock in AppConfig.Instance.Roadblocks)
		{
			// A roadblock is pending when it lies above MaxLevel and its unlock pref is still 0.
			// The lowest such level is kept.
			if (SaveManager.Instance.User.MaxLevel < roadblock.Value.level && SaveManager.Instance.User.GetIntProgressPref("roadblock_unlocked_" + roadblock.Key, 0) == 0)
			{
				if (NextRoadblock == null || NextRoadblock.level > roadblock.Value.level)
				{
					NextRoadblock = roadblock.Value;
				}
			}
		}
	}

	public void CurveMeshBounds(GameObject parent)
	{
		// MapOptimization (Dynamic)
		if (AppConfig.Instance.Quality == QualityLevel.HIGH)
		{
			return;
		}

		if (parent != null)
		{
			foreach (MeshFilter mesh in parent.GetComponentsInChildren<MeshFilter>())
			{
				// Extends the bounds downward only. The centre drops by half the extra depth and
				// the size grows by all of it, so a box spanning y -1..1 becomes -2..1. Reading
				// MeshFilter.mesh gives each filter its own mesh instance.
				mesh.mesh.bounds = new Bounds (mesh.mesh.bounds.center - Vector3.up * BOUNDING_BOX_EXTRA_DEPTH/2f, mesh.mesh.bounds.size + Vector3.up * BOUNDING_BOX_EXTRA_DEPTH);
			}
		}
	}
	
	#endregion
	
	#region Message Processing
	
	private void OnRoadblockUnlocked()
	{
		// Substitute the roadblock pedestal for a normal one, so the player can't click the button anymore
		RoadblockPedestal roadblockPedestal = nodesByIndex[new Level.LevelIndex(NextRoadblock.level)].GetComponentInChildren<RoadblockPedestal>();
		if (roadblockPedestal != null)
		{
			roadblockPedestal.SubstituteAndDestroy(nodesByIndex[new Level.LevelIndex(NextRoadblock.level)]);
		}
		
		NextRoadblock = null;
	}
	
	private void OnUserInfoLoaded()
	{
		// Flag to wait until all the resources are loaded
		ResourcesLoaded = false;
		
		// Re-initialize any weekend or progress event after user has been loaded from another user.
		EventsManager.Instance.RefreshEvents();
		MapUIController.Instance.menuController.RefreshEventIcon();
		ProgressEventInitialized = false;
		StartCoroutine(WaitForResourcesLoaded(true));

		// Roadblocks
		RefreshRoadblockInfo();
		// Cleared before the indicator is rebuilt so the previous user's position and win are not
		// reused.
		LastIndicatorPosition = new Level.LevelIndex (-1);
		levelWon = null;
		indicatorPosition = null;
		
		// Do the same than OnIndicatorClicked with the new user
		PedestalsManager.instance.DeleteUserIndicators(true, false);
		TryInstantiateUserIndicator(SaveManager.Instance.User, SaveManager.Instance.User.MaxLevel + 1);
	}

	private void OnLeaderboardLoaded()
	{
		// Get player indicators
		PedestalsManager.instance.DeleteUserIndicators(false, true);

		foreach(FacebookUser user in FrozenPeggleFacebookManager.UserFriends)
		{
			// Search backwards to find the max level
			TryInstantiateUserIndicator(user, Leaderboard.Instance.GetMaxLevel(user.FBUserID) + 1);
		}
	}
	
	private void OnLogout(bool loggedOut)
	{
		if (loggedOut)
		{
			// Destroy the rest of the indicators and reinstantiate new indicator belonging to local player (FrozenPeggleUser)
			LastIndicatorPosition = new Level.LevelIndex (-1);
			levelWon = null;
            indicatorPosition = null;
			PedestalsManager.instance.DeleteUserIndicators(true, true);
			TryInstantiateUserIndicator(SaveManager.Instance.User, SaveManager.Instance.User.MaxLevel + 1);
		}
	}
	
	#endregion
	
	#region Indicator methods
	
	public void TryInstantiateUserIndicator(FacebookUser userData, int nextLevel)
	{
		// A next level of 0 places no indicator.
		if (nextLevel == 0 || userData == null)
			return;
			
		// if the user data has no information, we will try to put the indicator in the last place unlocked
		if (!nodesByIndex.ContainsKey(new Level.LevelIndex(nextLevel)) && nodesByIndex.ContainsKey(new Level.LevelIndex(nextLevel - 1)))
		{
			// Steps back at most one level. The guard below still decides whether any indicator is
			// placed.
			nextLevel--;
		}

		if (nodesByIndex.ContainsKey(new Level.LevelIndex(nextLevel)))
		{
			LevelNode node = nodesByIndex[new Level.LevelIndex(nextLevel)];
			
			// If indicator of the player and he has pending progress event reward, open the pedestal
			if (userData == SaveManager.Instance.User && WillGiveProgressEventReward)
			{
				LastIndicatorPosition = new Level.LevelIndex(-1);
				StartCoroutine(GiveProgressEventReward(node));
				
				if (nodesByIndex.ContainsKey(new Level.LevelIndex(nextLevel - 1))) 
				{
					LevelNode previousNode = nodesByIndex[new Level.LevelIndex(nextLevel - 1)];
					previousNode.users.Add(userData);
					PedestalsManager.instance.InstantiateUserIndicator (userData, previousNode);
					return;
				}
			}
			// Start animation sequence if the player has just unlocked a level
			else if (userData == SaveManager.Instance.User)
			{
				//show wheel treasure chest popover
				if (LevelWon.Number == -1 && SaveManager.Instance.User.GetIntProgressPref("WheelChestTutorial", 0) == 0 && ShowOaken)
				{
					// To open the wheel treasure chest and show Oaken
					levelWon = new Level.LevelIndex(nextLevel - 2);
				}

				// If the branch is still locked, open chest animation
				if (nextLevel > 1 && nodesByIndex.ContainsKey(new Level.LevelIndex(1, nextLevel - 1)) &&
					((LevelWon.Number != -1 && LevelWon.Branch == 0) || (LevelWon.Number == -1 && SaveManager.Instance.User.GetScore(new Level.LevelIndex(0, nextLevel - 1).CodifiedIndex) < 0)))
				{
					node = nodesByIndex[new Level.LevelIndex(nextLevel - 1)];
					TreasureChest.InitAllTreasureChests();

					if (LevelWon.Number != -1)
					{
						blockMapButtons = true;
						MapDragLinear.Instance.scrollRect.enabled = false;
						// This is a one-shot listener. OnBranchUnlockAnimationEnded removes
						// itself, and it also lifts the button block and scroll lock set here.
						Messenger.AddListener<int>("BranchUnlockAnimationEnded", OnBranchUnlockAnimationEnded);
						Messenger.Broadcast("UnveilBranch", LevelWon.Number + 1);
					}
					else if (AppConfig.Instance.BranchHasLimitation(nextLevel - 1) && SaveManager.Instance.User.GetIntProgressPref("unlocked_time_branch_" + (nextLevel - 1), 0) == 0)
					{
						MapUIController.Instance.ShowBranchUnlockedPopover(AppConfig.Instance.GetTreasure(SaveManager.Instance.User.MaxLevel));
					}
				}
				// Spawn player in branch start
				else if (LevelWon.Number != -1)
				{
					// Targets the node two numbers past LevelWon in the same branch. When the
					// branch has no such node, it falls back to main-branch node nextLevel.
					if (nodesByIndex.ContainsKey(new Level.LevelIndex(LevelWon.Number + 1 + 1, LevelWon.Branch)))
					{
						// If the level won by the player is not the last one in the branch, select the correct pedestal
						node = nodesByIndex[new Level.LevelIndex(LevelWon.Number + 1 + 1, LevelWon.Branch)];
					}
					else
					{
						// If the level won by the player was the last one in the branch, select the corresponding pedestal
						node = nodesByIndex[new Level.LevelIndex(nextLevel, 0)];
					}
					// The stored position is one less than the target. The spawn branch below adds
					// the one back on later loads.
					LastIndicatorPosition = new Level.LevelIndex (node.number - 1, node.branch);
						
					StartPlayerIndicatorSequence(node);
				}
				else if (LastIndicatorPosition.Number != -1)
				{
					// Spawn player where stored
					node = nodesByIndex[new Level.LevelIndex(LastIndicatorPosition.Number + 1, LastIndicatorPosition.Branch)];
					
					// Show local notification explanation popover for lives mode
					if (ShowLivesNotifications)
					{
						Invoke("ShowNotificationsPopoverLivesMode", 0.5f);
					}
				}
			}
			
			node.users.Add(userData);
			PedestalsManager.instance.InstantiateUserIndicator (userData, node);
		}
	}
	
	
	private IEnumerator GiveProgressEventReward(LevelNode nextLevelNode)
	{
		// Initialize (or re-initialize) variables
		MapController.blockMapButtons = true;
		MapController.levelSummaryClosedWithCloseBtn = false;
		
		// Wait until the button is instantiated, or 0.5 seconds
		float timeOut = 0.0f;
		ResizableMapButton nextLevelButton;
		do 
		{
			// Waits up to 0.5 s of frame time for the button and always yields at least one frame.
			nextLevelButton = nextLevelNode.instantiatedButton != null ? nextLevelNode.instantiatedButton.GetComponent<ResizableMapButton>() : null;
			timeOut += Time.deltaTime;
			yield return null;
		} while (nextLevelButton == null && timeOut < 0.5f);
		
		lastToButton = nextLevelButton;
		
		while (!ResourcesLoaded)
			yield return null;
			
		if (!progressEventCheckpoints.ContainsKey(SaveManager.Instance.User.MaxLevel) || nextLevelButton == null) yield break;
		
		// The level button is hidden so the pedestal can open in its place.
		nextLevelButton.gameObject.SetActive(false);
		
		yield return new WaitForSeconds(0.5f);
		
		progressEventCheckpoints[SaveManager.Instance.User.MaxLevel].Open(nextLevelButton.transform);
	}
	
	
	private void OnBranchUnlockAnimationEnded(int unlockedBranch)
	{
		Messenger.RemoveListener<int>("BranchUnlockAnimationEnded", OnBranchUnlockAnimationEnded);

		// Event MessageHandler
		blockMapButtons = false;
		MapDragLinear.Instance.scrollRect.enabled = true;
		if (AppConfig.Instance.BranchHasLimitation(unlockedBranch))
		{
			MapUIController.Instance.ShowBranchUnlockedPopover(AppConfig.Instance.GetTreasure(unlockedBranch));
		}
	}
	
	public void StartPlayerIndicatorSequence(LevelNode unlockedNode)
	{
		StartCoroutine(TryGetButtons(unlockedNode));
	}
	
	private IEnumerator TryGetButtons(LevelNode unlockedNode)
	{
        // Block pedestals box colliders
        blockMapButtons = true;
		// These are fallbacks so map buttons cannot stay blocked if the sequence stalls. Invoke
		// looks methods up by name, so renaming DisableBlockPedestals silently breaks every such
		// call.
		Invoke("DisableBlockPedestals", 3f);
        Invoke("DisableBlockPedestals", 6f);
		
		// Wait until both buttons are stored and instantiated, or 0.5 seconds
		ResizableMapButton currentLevel = null;
		ResizableMapButton nextLevel = null;
		
		float timeOut = 0.0f;
		do 
		{
			Level.LevelIndex index;
			// The first node of side branch N follows main-branch level N, so its predecessor is
			// LevelIndex(N).
			if (unlockedNode.number == 1 && unlockedNode.branch != 0)
			{
                index = new Level.LevelIndex(unlockedNode.branch);
			}
			else
			{
                index = new Level.LevelIndex(unlockedNode.number - 1, unlockedNode.branch);
			}

            if (nodesByIndex.ContainsKey(index))
            {
                currentLevel = nodesByIndex[index].instantiatedButton ? nodesByIndex[index].instantiatedButton.GetComponent<ResizableMapButton>() : null;
            }
			nextLevel = unlockedNode.instantiatedButton != null ? unlockedNode.instantiatedButton.GetComponent<ResizableMapButton>() : null;
			timeOut += Time.deltaTime;
			yield return null;
		} while ((currentLevel == null || nextLevel == null) && timeOut < 0.5f);
		
		// When both resolve to the same button there is nothing to move.
		if (nextLevel != null && nextLevel != currentLevel)
		{
			StartCoroutine(TryGetPlayerIndicator(currentLevel, nextLevel));
		}
		else if (AppConfig.Instance.CanShowRatePopover())
		{
			Invoke("ShowRateAppPopover", 0.5f);
            blockMapButtons = false;
		}
		else
		{
			blockMapButtons = false;
		}
	}

    private void DisableBlockPedestals()
    {
        blockMapButtons = false;
    }
	
	private IEnumerator TryGetPlayerIndicator(ResizableMapButton currentLevel, ResizableMapButton nextLevel)
	{
		GameObject playerIndicator = null;
		
		// Wait until the player indicator is instantiated, or 0.5 seconds
		float timeOut = 0.0f;
		do 
		{
			foreach(GameObject indicator in GameObject.FindGameObjectsWithTag("UserIndicator"))
			{
				// The player's marker is found by tag and name prefix. If several match, the last
				// one wins.
				if (indicator.name.StartsWith("Player -")) 
				{
					playerIndicator = indicator;
				}
			}
			timeOut += Time.deltaTime;
			yield return null;
		} while (playerIndicator == null && timeOut < 0.5f);
		
		if (playerIndicator != null)
		{
			StartCoroutine(PlayerAnimationCoroutine(playerIndicator, currentLevel, nextLevel, 0.28f, 0.78f));
		}
		else
		{
            blockMapButtons = false;
		}
	}
	
	private IEnumerator PlayerAnimationCoroutine(GameObject playerIndicator, ResizableMapButton from, ResizableMapButton to, float delay, float duration)
	{
		if (playerIndicator == null || to == null) yield break;
		// Moving onto the main branch after a side-branch win skips the animation.
		if (to is LevelButton && (to as LevelButton).branch == 0 && LevelWon.Branch > 0)
		{
			blockMapButtons = false;
			yield break;
		}
		
		// Disable cameraScrollCanvas
		cameraScrollCanvas.SetActive(false);
		
		// Get pivots
		Transform toPivot = to.pivot.GetChild(0);
		Vector3 fromPos;
		Vector3 toPos;
		
		// Compute the start and end positions of the indicator
		if (from != null)
		{
			Transform fromPivot = from.pivot.GetChild(0);

			// Don't start animation if we just closed the level summary
			yield return new WaitForSeconds(0.1f);
			// The offsets are in pivot space, so pivot scale applies: 0.17 above the source and
			// 0.15 below the target.
			fromPos = fromPivot.position + fromPivot.TransformVector(friendPosOffset + Vector3.up * 0.17f);
			toPos = toPivot.position + toPivot.TransformVector(friendPosOffset - Vector3.up * 0.15f);

			// Get the indicator from the current map position
			playerIndicator.transform.SetParent(fromPivot, true);
			playerIndicator.transform.position = fromPos;
			playerIndicator.transform.rotation = toPivot.rotation;
			
			while (!ResourcesLoaded)
				yield return null;

			// Wait for a while and start animation
			yield return new WaitForSeconds(delay);
			lastToButton = to;

			// Cover has to finish (we are not in a loading)
			CancelInvoke("DisableBlockPedestals");
			while (!coverEnded)
				yield return null;

			// Re-enable blocking of the pedestals
			Invoke("DisableBlockPedestals", 3f);
            Invoke("DisableBlockPedestals", 6f);
			
			// Attach the indicator to the world
			playerIndicator.transform.SetParent(null, true);
			playerIndicator.transform.position = fromPos;
			playerIndicator.transform.rotation = toPivot.rotation;
		}
		else // Particles
		{
			// A null source means a resume after the Oaken popover. The indicator continues from
			// wherever it stopped, at half duration (0.39 s with the values passed from
			// TryGetPlayerIndicator).
			fromPos = playerIndicator.transform.position;
			toPos = toPivot.position + toPivot.TransformVector(friendPosOffset - Vector3.up * 0.15f);
			duration /= 2f;
		}

		bool showLevelSummary = true;
		// Branch 5, level 1 never opens its summary automatically.
		if ((to is LevelButton) && (to as LevelButton).branch == 5 && (to as LevelButton).number == 1)
			showLevelSummary = false;

		// Get variables to be sure that the congratulations popup has to appear or not
		bool showOaken = ShowOaken;
		PowerUpType powerUpToUnlock = PowerUpType.NONE;
		if (!showOaken)
		{
			powerUpToUnlock = GetPowerUpToUnlock(to);
			if (powerUpToUnlock != PowerUpType.NONE)
				FTUELogsManager.Instance.LogFTUE("_congratulations_displayed", Level.Instance.SelectedLevel);
		}
		
		bool particleTraveling = false;
		float time = 0;
		AnimationCurve animCurve = AnimationCurve.EaseInOut(0.0f, 0, 1.0f, 1.0f);
		while (time < duration)
		{
			yield return null;
			time += Time.deltaTime;
			// Animate indicator
			playerIndicator.transform.position = Vector3.Lerp(fromPos, toPos, animCurve.Evaluate(time/duration));
			playerIndicator.transform.rotation = toPivot.rotation;
			
			// Show oaken
			if (showOaken)
			{
				// Oaken animation starts before this. When half of the anim has played, show Oaken popover
				if (!oakenShowed && time >= duration * 0.5f && WheelManager.Instance.Active)
				{
					oakenShowed = true;

					if (AppConfig.Instance.Quality == QualityLevel.MEDIUM || AppConfig.Instance.Quality == QualityLevel.HIGH)
					{
                        Destroy(Instantiate(Resources.Load<GameObject>("OnDemand/Particles/Particle_OakenCart")), 3f);
                        yield return new WaitForSeconds(1.8f);
					}

					// Enable cameraScrollCanvas
					cameraScrollCanvas.SetActive(true);
					Messenger.Broadcast("PlayerAnimationEnded");
					
					// Event handler to hide Oaken
					Messenger.AddListener("OverlayHidden", OnOakenPopoverHidden);
					UIController.PopoverAction(true, () => { MapUIController.Instance.oakenPopover.Show(); });
					
					// Don't show level popover but Oaken instead
					yield break;
				}
			}
			// Show congratulations
			// If there is title (powerup title in this case) unlocked, it means that there will be a cutscene explaining it.
			// In that case we don't want to show straigh the level summary, so openLevelSummary has to be false (false by default)
			else if (!congratulationsShowed && powerUpToUnlock != PowerUpType.NONE && time >= duration * 0.5f)
			{
				congratulationsShowed = true;
				showLevelSummary = false;
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.powerUpUnlocked);

				GameObject congratulationsParticle = Instantiate(congratulationsParticlePrefab, playerIndicator.transform.position, Quaternion.identity) as GameObject;
				TravelParticle travelParticle = congratulationsParticle.GetComponent<TravelParticle>();
				if (travelParticle != null)
				{
					// The power-up enum value travels as text and is parsed back in
					// OnTravelParticleArrived. A value of 3 becomes "UnlockPowerUp_3".
					travelParticle.particleInfo = "UnlockPowerUp_" + (int)powerUpToUnlock;
					travelParticle.paused = false;
					travelParticle.destination = congratulationsParticleDestination;
					particleTraveling = true;
				}
				else
				{
					MapUIController.Instance.powerUpUnlockedPopover.Show(powerUpToUnlock);
				}
			}
		}
		
		// Finally set the playerIndicator to its final position
		playerIndicator.transform.position = toPos;
		playerIndicator.transform.SetParent(toPivot, true);
		playerIndicator.transform.localRotation = Quaternion.identity;

        //if it is a level with a tutorial of bundles don't show next notification nor rate app popover
        Tutorials levelTutorial = Level.Instance.GetTutorialByLevel(SaveManager.Instance.User.MaxLevel + 1);
        if (levelTutorial != Tutorials.SNOWGIES)
        {
            // if the player unlocked a level, show (if available) dialog popup for app rating...
            if (AppConfig.Instance.CanShowRatePopover())
            {
                // If we want to show the rateit popup, no level summary will be shown
                showLevelSummary = false;

                Invoke("ShowRateAppPopover", 0.5f);
            }
            // or dialog popup for push notifications...
            else if (ShowSpinNotifications)
            {
                // If we want to show the notifications, no level summary will be shown
                showLevelSummary = false;

                Invoke("ShowNotificationsPopoverSpinMode", 0.5f);
            }
        }
		
		// If there is no particle moving, re enable selectables, otherwise re enable at the end of the particle animation
		if (!particleTraveling)
		{
            blockMapButtons = false;
		}
        else
        {
            // OnTravelParticleArrived unblocks the buttons when the particle lands. This timed
            // call is a fallback in case it never does.
            Invoke("DisableBlockPedestals", 2f);
        }
		
		// Auto-Show the level summary from finished level
		if (to != null && coverEnded && !levelSummaryClosedWithCloseBtn && showLevelSummary)
		{
			to.OnClick(true);
		}
		
		// Enable cameraScrollCanvas
		cameraScrollCanvas.SetActive(true);
		Messenger.Broadcast("PlayerAnimationEnded");
	}

	public static bool ShowOaken
	{
		get
		{
			// Oaken appears only at exactly MaxLevel 7.
			return SaveManager.Instance.User.MaxLevel == WHEN_SHOW_OAKEN;
		}
	}
	public static bool ShowSpinNotifications
	{
		get
		{
			return SaveManager.Instance.User.MaxLevel == WHEN_SHOW_OAKEN && PlayerPrefs.GetInt("LocalNotificationsChecked", 0) == 0 && PlayerPrefs.GetInt("LocalNotificationsShown", 0) != 1;
		}
	}
	public static bool ShowLivesNotifications
	{
		get
		{
			// The lives prompt needs the menu shown, zero lives, MaxLevel of at least 14, and no
			// earlier check or display.
			return MenuController.menuShowed && LivesSystem.Instance.Lives == 0 && SaveManager.Instance.User.MaxLevel >= 14 && PlayerPrefs.GetInt("LocalNotificationsChecked", 0) == 0 && PlayerPrefs.GetInt("LocalNotificationsLivesShown", 0) != 1;
		}
	}

	public static bool WillGiveProgressEventReward
	{
		get
		{
			// A reward is pending when MaxLevel is a configured checkpoint that has not been
			// rewarded yet.
			return (EventsManager.Instance.ProgressEvent != null &&
				EventsManager.Instance.ProgressEvent.Progress.configuration != null &&
				EventsManager.Instance.ProgressEvent.Progress.configuration.Contains(SaveManager.Instance.User.MaxLevel) &&
				!EventsManager.Instance.ProgressEvent.Progress.checkpointsRewarded.Contains(SaveManager.Instance.User.MaxLevel));
		}
	}
	public static bool NextLevelUnlockPowerUp
	{
		get
		{
			bool value = false;
			Level.LevelIndex nextLevelIndex = new Level.LevelIndex(SaveManager.Instance.User.MaxLevel);
			if (Level.Instance.tutorialsByLevel.ContainsKey(nextLevelIndex.CodifiedIndex))
			{
				Tutorials nextLevelTutorial = Level.Instance.tutorialsByLevel[nextLevelIndex.CodifiedIndex];
			    if (nextLevelTutorial == Tutorials.SUPER_AIM || nextLevelTutorial == Tutorials.SUN_BLAST || nextLevelTutorial == Tutorials.BOOSTERS_PACK || nextLevelTutorial == Tutorials.SNOWGIES || nextLevelTutorial == Tutorials.FIRE_BALL_POWERUP)
					value = true;
			}
			return value;
		}
	}
	private PowerUpType GetPowerUpToUnlock(ResizableMapButton to)
	{
		PowerUpType value = PowerUpType.NONE;
		if (to is LevelButton && (to as LevelButton).branch == 0 && NextLevelUnlockPowerUp)
		{
			Level.LevelIndex nextLevelIndex = new Level.LevelIndex(SaveManager.Instance.User.MaxLevel);
			// The key's presence was already checked by NextLevelUnlockPowerUp in the condition
			// above.
			Tutorials nextLevelTutorial = Level.Instance.tutorialsByLevel[nextLevelIndex.CodifiedIndex];
			if (nextLevelTutorial == Tutorials.SUPER_AIM)
			{
				value = PowerUpType.SUPER_AIM;
			}
			else if (nextLevelTutorial == Tutorials.SUN_BLAST)
			{
				value = PowerUpType.SUN_BLAST;
			}
			else if (nextLevelTutorial == Tutorials.BOOSTERS_PACK)
			{
				value = PowerUpType.BOOSTERS_PACK;
			}
			else if (nextLevelTutorial == Tutorials.SNOWGIES)
			{
				value = PowerUpType.SNOWGIES;
			}
			else if (nextLevelTutorial == Tutorials.FIRE_BALL_POWERUP)
			{
				value = PowerUpType.FIREBALL;
			}
		}
		return value;
	}

	private void OnOakenPopoverHidden()
	{
		Messenger.RemoveListener("OverlayHidden", OnOakenPopoverHidden);
		ResumePlayerAnimation();
	}
	
	public void ResumePlayerAnimation()
	{
		if (lastToButton != null)
			StartCoroutine(TryGetPlayerIndicator(null, lastToButton));
	}
	
	private void OnCoverEnded()
	{
		coverEnded = true;
	}
	
	private void ShowRateAppPopover()
	{
		MapUIController.Instance.ShowRateAppPopover();
		
		LevelData levelPlayed = Level.Instance.SelectedLevel;
		FTUELogsManager.Instance.LogFTUE("_rate_popup_showed", levelPlayed);
	}
	
	private void ShowNotificationsPopoverSpinMode()
	{
		MapUIController.Instance.ShowNotificationsPopoverSpinMode();
	}
	
	private void ShowNotificationsPopoverLivesMode()
	{
		MapUIController.Instance.ShowNotificationsPopoverLivesMode();
	}
	
	#endregion 
	
	#region Levelup Popover Methods
	
	public void UnlockedPowerUpButtonClicked()
	{
		LevelData correspondingLevelNext = Level.Instance.SelectedLevel;
		if (correspondingLevelNext.number == 0)
			FTUELogsManager.Instance.LogFTUE("_congratulations_continue_pressed", correspondingLevelNext);
		else
			FTUELogsManager.Instance.LogFTUE("_congratulations_continue_pressed", correspondingLevelNext);
		
		if (lastToButton != null && !levelSummaryClosedWithCloseBtn && coverEnded)
		{
			Invoke("ShowLevelSummary", 0.5f);
		}
	}

	private void ShowLevelSummary()
	{
		lastToButton.OnClick(false);
	}

	private void OnTravelParticleArrived(string particleInfo)
	{
		if (particleInfo.Contains("UnlockPowerUp_"))
		{
			// int.Parse throws if the suffix is not a number.
			PowerUpType Power = (PowerUpType)int.Parse(particleInfo.Replace("UnlockPowerUp_", string.Empty));
			MapUIController.Instance.powerUpUnlockedPopover.Show(Power);
			blockMapButtons = false;
		}
	}

	public void ShowNextLevelSummary()
    {
		if (!levelSummaryClosedWithCloseBtn && coverEnded)
		{
			// If the button isn't there, "select" the next pedestal and thats all ;)
			if (lastToButton == null) 
			{
				// Throws if no node exists for MaxLevel + 1.
				LevelNode node = nodesByIndex[new Level.LevelIndex(SaveManager.Instance.User.MaxLevel + 1)];
				lastToButton = node.instantiatedButton != null ? node.instantiatedButton.GetComponent<ResizableMapButton>() : null;
			}
		
			if (lastToButton != null)
				Invoke("ShowLevelSummary", 0.7f);
			else
				Messenger.Broadcast("LevelSelected", new Level.LevelIndex(SaveManager.Instance.User.MaxLevel + 1));
		}
    }
    
	#endregion

	#region BRANCH UNLOCK METHODS
	
	public static bool HasUnlockedBranch(int branchNumber)
	{
		// Branch N opens once MaxLevel reaches N.
		return SaveManager.Instance.User.MaxLevel >= branchNumber;
	}
	
	public static bool CanPlayBranch(int branchNumber)
	{
		bool canPlay = true;
		if (!HasUnlockedBranch(branchNumber))
		{
			canPlay = false;
		}
		else
		{
			Treasure treasure = AppConfig.Instance.GetTreasure(branchNumber);
			// An openable or opened treasure makes the branch playable regardless of its time
			// limit.
			if (treasure.CanBeOpened || treasure.HasBeenOpened) return true;

			if (AppConfig.Instance.BranchHasLimitation(branchNumber) &&
				SaveManager.Instance.User.GetIntProgressPref("unlocked_time_branch_" + branchNumber, 0) >= 0)
			{
				// Playable within timeToComplete hours of the stored unlock time. A value of 24
				// gives 86400 seconds.
				canPlay = AppConfig.Instance.TotalSecondsFromBaseDate - SaveManager.Instance.User.GetIntProgressPref("unlocked_time_branch_" + branchNumber, 0) <= (AppConfig.Instance.GetBranchLimitation(branchNumber).timeToComplete * 3600);
			}
		}
		return canPlay;
	}

	#endregion

	#region Progress Event Methods
	
	public void PlayProgressEventAnimation(GameObject animationParticles)
	{
		if (EventsManager.Instance.ProgressEvent != null &&
			EventsManager.Instance.ProgressEvent.Progress.configuration != null)
		{
			foreach (EventFFF2CheckPoint checkpoint in EventsManager.Instance.ProgressEvent.checkpoints)
			{
				// Only the first eligible checkpoint with an instantiated pedestal is animated.
				if (checkpoint.level >= SaveManager.Instance.User.MaxLevel && !EventsManager.Instance.ProgressEvent.Progress.checkpointsRewarded.Contains(checkpoint.level) && progressEventCheckpoints.ContainsKey (checkpoint.level))
				{
					StartCoroutine(ProgressEventIntro(progressEventCheckpoints[checkpoint.level].GetComponentInParent<LevelNode>(), animationParticles));
					break;
				}
			}
		}
	}

	private IEnumerator ProgressEventIntro(LevelNode node, GameObject animationParticles)
	{
		if (cameraScrollCanvas == null) yield break;

		while (!ResourcesLoaded)
			yield return null;

		// Initialize values
		ScrollRect scrollRect = cameraScrollCanvas.GetComponentInChildren<ScrollRect>();
		scrollRect.enabled = false;
		AnimationCurve posCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		
		// This is the current scroll position, which serves as the tween start.
		float minPos = scrollRect.verticalNormalizedPosition;
		float targetPos = MapDragLinear.Instance.GetNormalizedCameraPositionForLevel(node);
		FramerateLimiter.SetTargetFramerate(60);
		
		// DIRTY TWEEN FUNCTION
		float _t = 0f;
		while (_t < 1f)
		{
			scrollRect.verticalNormalizedPosition = minPos + posCurve.Evaluate(_t) * (targetPos - minPos);
			Messenger.Broadcast("CameraDrag");
			
			yield return null;
			// The step is not scaled, so this tween lasts about one second.
			_t += Time.deltaTime;
		}
		scrollRect.verticalNormalizedPosition = targetPos;
		if (animationParticles != null) 
		{
			Instantiate(animationParticles, node.transform.position, animationParticles.transform.rotation);
		}
		scrollRect.enabled = true;
		FramerateLimiter.SetTargetFramerate(30);
	}
	
	#endregion
}
