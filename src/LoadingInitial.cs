/*
 * Shows the initial loading screen, which survives scene loads until a "LevelLoaded" message or a
 * call to Hide destroys it. While it is alive, it shows the Facebook user id after login and
 * drives the slider from asset bundle download progress once the map controller exists. The static
 * instance and the IsShowed flag let other code close it, and OnDestroy clears both and removes
 * the event handlers.
 */
using Facebook.Unity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingInitial : MonoBehaviour
{
    public Text userId;
    public Text downloadingText;
    public Slider loadingSlider;

    private static LoadingInitial instance;

    public static bool IsShowed { get; private set; }

    void Start()
    {
        IsShowed = true;
        instance = this;
        FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnLoginCallback;
        DontDestroyOnLoad(gameObject);
        Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
        StartCoroutine(CheckAssetBundlesProgress());
    }

    void OnDestroy()
    {
        IsShowed = false;
        instance = null;
        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnLoginCallback;
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    public static void Hide()
    {
        if (IsShowed && instance != null)
        {
            // Routes through the same teardown as a finished level load.
            instance.OnLevelLoaded(null);
        }
    }

    void OnLoginCallback(bool userLoggedIn)
    {
        if (userLoggedIn)
        {
            userId.text = AccessToken.CurrentAccessToken.UserId;
        }
    }

    void OnLevelLoaded(Camera camera)
    {
        // The slider is filled before the object is destroyed; destruction runs OnDestroy, which
        // removes the listeners.
        loadingSlider.normalizedValue = 1;
        StopAllCoroutines();
        Destroy(gameObject);
    }

    void ShowDownloadingText()
    {
        downloadingText.gameObject.SetActive(true);
    }

    public void OnLoadProgressUpdated(float newProgress)
    {
        loadingSlider.normalizedValue = newProgress;
    }

    IEnumerator CheckAssetBundlesProgress()
    {
        // Waits frame by frame until the map controller exists.
        while (MapController.instance == null)
        {
            yield return null;
        }

        while (!MapController.instance.ResourcesLoaded)
        {
            if (!ABManager.Instance.assetBundlesDownloaded && !downloadingText.gameObject.activeSelf)
            {
                ShowDownloadingText();
            }
            if (AppConfig.Instance.ForceOptionalAssetBundles)
            {
                // Download progress fills only the last quarter of the slider: a progress of 0.4
                // becomes 0.75 + 0.25 x 0.4 = 0.85.
                OnLoadProgressUpdated(0.75f + 0.25f * ABManager.Instance.DownloadProgress);
            }
            else
            {
                // Without forced optional bundles, progress tracks only the bundle the map needs,
                // after waiting until that bundle is known.
                while (MapController.instance.MaxAssetBundleNeeded == null)
                {
                    yield return null;
                }
                OnLoadProgressUpdated(0.75f + 0.25f * ABManager.Instance.GetDownloadProgressFor(MapController.instance.MaxAssetBundleNeeded));
            }
            yield return null;
        }
    }
}
