using UnityEngine;
using System.Collections;
using ElmeNex.App.Utils;
using System.Collections.Generic;
using ElmeNex.Core;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class FacebookInitializer : MonoBehaviour {
    public FacebookDataLoaded FacebookDataLoadedEvent = new FacebookDataLoaded();
    public const int MAP_SCENE_LOAD_ORDER = 1;
    public const int GAME_SCENE_LOAD_ORDER = 2;
    public List<GameObject> InitAfterConfig;
    public LoadingInitial loadingInitial;
    private float currentProgress = 0f;
    [SerializeField] public float maxLoadTime = 5f;



    void Awake()
    {
        // Keeps the screen from sleeping while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Debug.Log("[AppConfig] Available space: " + ElmeNex.DiskSpacePlugin.AvailableSpaceMb);
    }

	void Start ()
    {
        GetComponentInChildren<WaitForNextLevel>().OnLoadProgressEvent.AddListener(OnLevelLoadProgressUpdated);
        StartCoroutine(UpdateProgressBar());
        // Progress stages are 0 at start, 0.15 after config, 0.3 once everything is ready, and 0.3
        // to 0.75 during the scene load.
        OnLoadProgressUpdated(0);

        Messenger.Broadcast("InitializingGame");
		FrozenPeggleFacebookManager.Init();

        // Save data, events and the InitAfterConfig objects start only inside this callback, after
        // the config has loaded.
        AppConfig.Instance.LoadConfig( delegate()
        {
            SaveManager.Instance.Init();
            EventsManager.Instance.LoadEvents();
            foreach(GameObject go in InitAfterConfig)
            {
                if(go != null)
                {
                    go.SetActive(true);
                }
            }
            AppConfig.Instance.CheckTestAB();
            OnLoadProgressUpdated(0.15f);
        });
        StartCoroutine(WaitForDownload());
	}

    public void OnLevelLoadProgressUpdated(float progress)
    {
        // Maps scene-load progress onto the 0.3–0.75 band, e.g. 0.5 gives 0.525.
        OnLoadProgressUpdated(0.3f + 0.45f * progress);
    }

    private void OnLoadProgressUpdated(float progress)
    {
        currentProgress = progress;
    }

    private IEnumerator UpdateProgressBar()
    {
        // Pushes the current value to the loading screen every frame until progress reaches 1.
        while(currentProgress < 1)
        {
            loadingInitial.OnLoadProgressUpdated(currentProgress);
            yield return null;
        }
    }

    private IEnumerator WaitForDownload()
    {
        // Polls every 0.1 s until both scenes can be loaded and the config, user info, age check
        // and events are all ready.
        while(!Application.CanStreamedLevelBeLoaded(MAP_SCENE_LOAD_ORDER) || !Application.CanStreamedLevelBeLoaded(GAME_SCENE_LOAD_ORDER) || !AppConfig.Instance.ConfigLoaded
            || !SaveManager.Instance.UserInfoLoaded || !AgeGate.Instance.AgeChecked || !EventsManager.Instance.EventsLoaded)
        {
            yield return new WaitForSeconds(0.1f);
        }

        OnLoadProgressUpdated(0.3f);
        //IF AGE GATE PASSED, SEND QUALIFIED USER EVENT TO ANALYTICS
        if (AgeGate.Instance.AgeGatePassed())
        {
            AnalyticsManager.Instance.AdAction(AnalyticsManager.AdActionType.qualified_user);
        }

        //If first run, comingFromlevelZero activated, goes tho GameScene and deactivates firstRun bool in the CoverCamera
        if (PlayerPrefs.GetInt("LevelZeroCompleted") == 0 && SaveManager.Instance.User.MaxLevel == 0)
        {
            PersistentSingleton<Overlay>.Instance.loadedLevel = AppConfig.GAME_SCENE;

            // When the map scene is active, the awaited level index is one higher than the game
            // scene's order.
            if (SceneManager.GetActiveScene().buildIndex == MAP_SCENE_LOAD_ORDER)
                FindObjectOfType<WaitForNextLevelIdx>().WaitForLevelIdx = GAME_SCENE_LOAD_ORDER + 1;
            else
                FindObjectOfType<WaitForNextLevelIdx>().WaitForLevelIdx = GAME_SCENE_LOAD_ORDER;
            CoverCameraAnimation.firstRun = false;
            MapController.comingFromLevelZero = true;
            Level.Instance.SelectedLevel = Level.Instance.GetLevel(1, -2);
        }
        else
        {
            PersistentSingleton<Overlay>.Instance.loadedLevel = AppConfig.MAP_SCENE;
        }
        // Listeners run only after loadedLevel has been chosen.
        FacebookDataLoadedEvent.Invoke();
    }

    [System.Serializable]
    public class FacebookDataLoaded : UnityEvent { }
}
