/*
 * Controls the title screen's camera and its handover to the map. On the first run the camera
 * starts tilted at startingAngle and waits for Play. Play then drives the tilt to endAngle along a
 * curve, turning on scrolling and sending messages at set times. On later loads it jumps straight
 * to endAngle and reports the cover as ended after 0.7 s. The static flags outlive this object,
 * which destroys itself once the cover is over.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CoverCameraAnimation : MonoBehaviour
{
    public static bool transitioning;

    public Camera mainCamera;
    public GameObject cameraScrollCanvas;
    public AnimationCurve animationCurve;

    public float startingAngle = -40;
    public float transitionTime = 5;
    public float allowScrollTime = 3;
    public float checkDailySendLivesTime = 4;
    public float endAngle;

    public float x = 0.32f;
    public float y = 0.64f;
    public float w = 0.36f;
    public float h = 0.12f;

    public GameObject FacebookButton;
    public GameObject PlayButton;

    private bool playButtonAlreadyClicked = false;

    public static bool printBtn = true;
    public static bool inCover = true;
    /// <summary>
    /// Static, so only the first load of the scene plays the cover animation; later loads take the
    /// shortcut branch.
    /// </summary>
    public static bool firstRun = true;

    public Text copyrightText;

    void Awake()
    {
        inCover = true;
        transitioning = false;
    }

    void Start()
    {
        FramerateLimiter.SetTargetFramerate(60);
        if (firstRun)
        {
            Vector3 rotation = mainCamera.transform.localRotation.eulerAngles;
            rotation.x = startingAngle;
            mainCamera.transform.localRotation = Quaternion.Euler(rotation);
            
            cameraScrollCanvas.SetActive(false);
            
            firstRun = false;
            AnalyticsManager.Instance.PlayerInfo();
            AnalyticsManager.Instance.PageView("cover", string.Empty, string.Empty);
            (Instantiate(Resources.Load("CoverEffects")) as GameObject).transform.SetParent(transform, true);
            // Moving both buttons to the last sibling slots puts them after the effects object
            // just parented here, so they render above it.
            FacebookButton.transform.SetAsLastSibling();
            PlayButton.transform.SetAsLastSibling();

        }
        else {
            Vector3 rotation = mainCamera.transform.localRotation.eulerAngles;
            rotation.x = endAngle;
            mainCamera.transform.localRotation = Quaternion.Euler(rotation);

            cameraScrollCanvas.SetActive(true);

            MapUIController.Instance.ShowMenuButtons(false);
            
            Invoke("BroadcastCoverAnimationEnded", 0.7f);
        }

        // The year shown comes from the server's date.
        copyrightText.text = string.Format("©{0} cytera", AppConfig.Instance.NowDateFromServer.Year);
    }

    private void BroadcastCoverAnimationEnded()
    {

        Messenger.Broadcast("CoverAnimationEnded");

        // The frame rate set to 60 for the cover drops to 30 once the map takes over.
        FramerateLimiter.SetTargetFramerate(30);
        AnalyticsManager.Instance.PageView("main_map", string.Empty, string.Empty);
        
        inCover = false;
        transitioning = false;

        Destroy(gameObject);
    }

    public void PlayButtonClicked()
    {
        // Guards against a second tap starting a second camera animation.
        if (playButtonAlreadyClicked) return;

        playButtonAlreadyClicked = true;
        transitioning = true;

        AdsPolicy.coverUserInteraction = true;

        Messenger.Broadcast("CoverPlayButtonClicked");
        printBtn = false;

        SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.coverToMap);

        StartCoroutine(AnimateCoverCamera(transitionTime));

        AnalyticsManager.Instance.NavigationAction("play_cover", "cover", "main_map", string.Empty);
    }
    
    private IEnumerator AnimateCoverCamera(float transitionTime)
    {
        float elapsedTime = 0.0f;
        Vector3 rotation;
        while (elapsedTime < transitionTime)
        {
            rotation = mainCamera.transform.localRotation.eulerAngles;
            // Only the x tilt is driven; the curve maps elapsed / transitionTime to a blend
            // between startingAngle and endAngle.
            rotation.x = Mathf.Lerp(startingAngle, endAngle, animationCurve.Evaluate(elapsedTime / transitionTime));
            mainCamera.transform.localRotation = Quaternion.Euler(rotation);

            Messenger.Broadcast("CameraDrag");

            // With the defaults of 5 s and 3 s, map scrolling is enabled for the last 2 seconds of
            // the sweep.
            if (elapsedTime >= allowScrollTime)
            {
                cameraScrollCanvas.SetActive(true);
            }

            if (elapsedTime >= checkDailySendLivesTime && checkDailySendLivesTime != 0f)
            {
                // Zeroing the field makes this message fire once; a configured value of 0 means it
                // never fires.
                checkDailySendLivesTime = 0f;
                Messenger.Broadcast("CoverCameraAnimEnded");
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact end angle, since the last frame of the loop can stop short of it.
        rotation = mainCamera.transform.localRotation.eulerAngles;
        rotation.x = endAngle;
        mainCamera.transform.localRotation = Quaternion.Euler(rotation);

        MapUIController.Instance.ShowMenuButtons(true);

        BroadcastCoverAnimationEnded();
    }
}
