/*
 * Runs the roadblock pedestal on the map. It keeps a wait timer: a start time in seconds stored as
 * the RoadblockWaitTime progress pref, where -1 means no timer. It opens the roadblock UI when the
 * wait is over, when FlowersReceived arrives or when it is clicked. GetTimeStamp starts the timer
 * the first time it runs while the user is in a roadblock. SubstituteAndDestroy plays particles
 * and then places a pedestal for the given node.
 */
using UnityEngine;
using System.Collections;
using ElmeNex.Core;

public class RoadblockPedestal : ResizableMapButton
{
    public GameObject destroyParticle;
    public Transform particleSpawnPoint;
    protected override void Awake()
    {
        base.Awake();

        // roadblock unlocked
        Messenger.AddListener("CoverAnimationEnded", OnCoverAnimationEnded);

        // roadblock unlocked/locked
        Messenger.AddListener<string[]>("FlowersReceived", OnFlowersReceived);

        // needed for when timer is over
        Messenger.AddListener("UserInfoLoaded", OnCoverAnimationEnded);
    }

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        GetTimeStamp();

        if ( ! MapController.IsUserInRoadblock )
        {
            // Only a user currently held at a roadblock can click it.
            interactable = false;
        }
        else
        {
            interactable = true;
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener("CoverAnimationEnded", OnCoverAnimationEnded);
        Messenger.RemoveListener<string[]>("FlowersReceived", OnFlowersReceived);
        Messenger.RemoveListener("UserInfoLoaded", OnCoverAnimationEnded);
    }
    #region Listeners
    void OnCoverAnimationEnded()
    {
        StopAllCoroutines();

        int waitTimeStamp = GetTimeStamp();

        if (waitTimeStamp < 0)
        {
            return;
        }
        else if (waitTimeStamp >= 0 && MapController.IsUserInRoadblock) 
        {
            // Remaining seconds are hours × 3600 minus the time elapsed since the stored start.
            // For example, 2 hours with start 1000 and now 8300 give 7200 - 7300 = -100, so the UI
            // opens.
            int totalWaitSeconds = MapController.NextRoadblock.hours * 3600;
            float remainingTimeSpan = 
                                  totalWaitSeconds - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - waitTimeStamp);

            if(MapController.IsUserInRoadblock &&  remainingTimeSpan <= 0)
            {
                Debug.LogWarning("Showing roadblock ui! TIME IS OVER!!!!");
                MapUIController.Instance.RoadblockButtonClicked();
            }
        }
        else if (waitTimeStamp > 0)
        {
            // Reached when a start time is stored but the user is no longer in a roadblock. The
            // timer is cleared so the next roadblock starts a fresh one.
            Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", -1);
            Singleton<SaveManager>.Instance.SaveUser();
            return;
        }

        
    }


    void OnFlowersReceived(string[] flowersSenders)
    {
        StopAllCoroutines();

        // This records a start time if none exists. A -1 result, meaning no timer and not in a
        // roadblock, stops here.
        int waitTimeStamp = GetTimeStamp();
        if (waitTimeStamp < 0)
        {
            return;
        }
        else if (MapController.IsUserInRoadblock)
        {
            MapUIController.Instance.RoadblockButtonClicked(flowersSenders);
        }

        
    }
    #endregion

    int GetTimeStamp()
    {
        int waitTimeStamp = Singleton<SaveManager>.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1);
        
        // Returns -1 only when nothing is stored and the user is not in a roadblock. A stored
        // value is returned even after the user leaves, and OnCoverAnimationEnded then clears it.
        if (waitTimeStamp < 0 && !MapController.IsUserInRoadblock)
        {
            return -1;
        }
        else if (waitTimeStamp < 0 && MapController.IsUserInRoadblock)
        {
            waitTimeStamp = Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;
            Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", waitTimeStamp);
            Singleton<SaveManager>.Instance.SaveUser();
        }

        return waitTimeStamp;
    }

    public void SubstituteAndDestroy(LevelNode node)
    {
        StartCoroutine(SubstituteAndDestroyCoroutine(node));
    }

    IEnumerator SubstituteAndDestroyCoroutine(LevelNode node)
    {
        GameObject newPartice = Instantiate(destroyParticle) as GameObject;
        newPartice.transform.SetParent(particleSpawnPoint);
        newPartice.transform.localPosition = Vector3.zero;

        newPartice.transform.localScale = Vector3.one;

        Quaternion rotation = Quaternion.LookRotation(Camera.main.transform.position - transform.position);
        newPartice.transform.rotation = Quaternion.Euler(0, rotation.eulerAngles.y, 0);
        // Unparenting after placement leaves the particles in world space at the spawn point.
        newPartice.transform.SetParent(null);
        yield return new WaitForSeconds(0.6f);
        PedestalsManager.instance.AddPedestal(node);
        // Every CameraDrag listener reruns UpdateTrailPosition once the new pedestal is added.
        Messenger.Broadcast("CameraDrag");
    }

    public override bool OnClick(bool ignoreBlock = false)
    {
        if(base.OnClick(ignoreBlock))
        {
            // A click also starts the timer if none is stored. The UI opens only when the overlay
            // is not already shown; otherwise false is returned.
            GetTimeStamp();
            if (!PersistentSingleton<Overlay>.Instance.IsShowed)
            {
                MapUIController.Instance.RoadblockButtonClicked();
                return true;
            }
        }

        return false;
    }
}
