using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RoadblockPopover : Popover
{
    public Text hours;
    public Text minutes;
    public Text seconds;

    public SkinnedMeshRenderer flower1;
    public SkinnedMeshRenderer flower2;
    public SkinnedMeshRenderer flower3;

    public GameObject particleFlower1_normal;
    public GameObject particleFlower1_win;
    public GameObject particleFlower2_normal;
    public GameObject particleFlower2_win;
    public GameObject particleFlower3_normal;
    public GameObject particleFlower3_win;

    public Slider timeSlider;
    private float progress;
    private bool animatingFlowers = true;

    public GameObject waitingButtonsParent;
    public GameObject finishedButtonsParent;
    public GameObject closeButton;
    public Text priceText;

    public GameObject flowerSender1;
    public GameObject flowerSender2;
    public GameObject flowerSender3;

    public FacebookFriendAvatarImage flowerSenderPicture1;
    public FacebookFriendAvatarImage flowerSenderPicture2;
    public FacebookFriendAvatarImage flowerSenderPicture3;

    public GameObject fbButton;

    private bool purchaseInProgress = false;

    float roadblockWaitTime;
    int totalHoursInSecs;

    float Progress {
        get {
            return progress;
        }
        set {
            progress = value;
            // The slider never drops below 0.025 so some fill always shows. Progress 0.5 gives
            // 0.5125.
            timeSlider.value = 0.025f + value * (1 - 0.025f);
        }
    }
    
    void OnDestroy()
    {
        StopAllCoroutines();
    }

    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !UIController.Instance.alertsLoadingPopover.IsShowed)
        {
            CloseRoadblockPopover();
        }
    }

	/// <summary>
	/// The number of flowers the player has already seen completed. It is kept in PlayerPrefs
	/// rather than the user save and reset to 0 only on unlock.
	/// </summary>
	private static int FlowersCompletedPreviously {
		get {
			return PlayerPrefs.GetInt("FlowersCompletedPreviously", 0);
		}
		set {
			PlayerPrefs.SetInt("FlowersCompletedPreviously", value);
		}
	}

	public void ShowWithFlowersSenders (string[] flowersSendersArray = null)
	{
		// This is read before Show(). When no animation time remains, the AnimateFlowers coroutine
		// it starts can overwrite the count before its first yield.
		int flowersCompletedPreviously = FlowersCompletedPreviously;

		Show ();

		// Thresholds split the wait into thirds. A 24-hour gate (86400 s) with 30000 s left is
		// 0.653, which is 1 flower.
		float percentage = 1 - roadblockWaitTime / totalHoursInSecs;
		int flowersCompleted = 0;
		if (percentage >= 1)
			flowersCompleted = 3;
		else if (percentage > 0.66f)
			flowersCompleted = 2;
		else if (percentage > 0.33f)
			flowersCompleted = 1;
		
		// Each newly completed slot from the previous count up to the new count gets a sender.
		// There are only three slots, so larger deltas stop at slot 3.
		int flowersDelta = flowersCompleted - flowersCompletedPreviously;
		if (flowersDelta > 0 && flowersSendersArray != null) {
			switch (flowersDelta) {
			case 1:
				if (flowersCompletedPreviously == 0) {
					ActivateFlowerSender (flowersSendersArray, 1);
				} else if (flowersCompletedPreviously == 1) {
					ActivateFlowerSender (flowersSendersArray, 2);
				} else if (flowersCompletedPreviously == 2) {
					ActivateFlowerSender (flowersSendersArray, 3);
				}
				break;
			case 2:
				if (flowersCompletedPreviously == 0) {
					ActivateFlowerSender (flowersSendersArray, 1);
					ActivateFlowerSender (flowersSendersArray, 2);
				} else if (flowersCompletedPreviously == 1) {
					ActivateFlowerSender (flowersSendersArray, 2);
					ActivateFlowerSender (flowersSendersArray, 3);
				} else if (flowersCompletedPreviously == 2) {
					ActivateFlowerSender (flowersSendersArray, 3);
				}
				break;
			case 3:
				if (flowersCompletedPreviously == 0) {
					ActivateFlowerSender (flowersSendersArray, 1);
					ActivateFlowerSender (flowersSendersArray, 2);
					ActivateFlowerSender (flowersSendersArray, 3);
				} else if (flowersCompletedPreviously == 1) {
					ActivateFlowerSender (flowersSendersArray, 2);
					ActivateFlowerSender (flowersSendersArray, 3);
				} else if (flowersCompletedPreviously == 2) {
					ActivateFlowerSender (flowersSendersArray, 3);
				}
				break;
			}
		}

		// Slots not filled above are restored from senders already stored for this roadblock.
		if (!flowerSender1.activeSelf && FlowersSenders.ContainsPlace (MapController.NextRoadblock.id, 1) != -1) {
			string lastId = FlowersSenders.GetIdByPlace( MapController.NextRoadblock.id, 1);
            if (!string.IsNullOrEmpty(lastId))
            {
                flowerSender1.SetActive(true);
                flowerSenderPicture1.SetFriendId( lastId );
            }
		} 
		if (!flowerSender2.activeSelf && FlowersSenders.ContainsPlace (MapController.NextRoadblock.id, 2) != -1) {
            string lastId = FlowersSenders.GetIdByPlace(MapController.NextRoadblock.id, 2);
            if (!string.IsNullOrEmpty(lastId))
            {
                flowerSender2.SetActive(true);
                flowerSenderPicture2.SetFriendId(lastId);
            }
		} 
		if (!flowerSender3.activeSelf && FlowersSenders.ContainsPlace (MapController.NextRoadblock.id, 3) != -1) {
            string lastId = FlowersSenders.GetIdByPlace(MapController.NextRoadblock.id, 3);
            if (!string.IsNullOrEmpty(lastId))
            {
                flowerSender3.SetActive(true);
                flowerSenderPicture3.SetFriendId(lastId);
            }
		}
	}

	/// <summary>
	/// Picks the first sender not already recorded for this roadblock. If all are recorded, the
	/// slot is left untouched. A pick is stored only while the user is at the roadblock.
	/// </summary>
	private void ActivateFlowerSender (string[] flowersSendersArray, int flowerSenderUISelector)
	{
		if (flowersSendersArray.Length > 0) {
			string flowerSenderId = string.Empty;
			for (int i = 0, lenghtSenders = flowersSendersArray.Length; i < lenghtSenders; i++) {
				if (!FlowersSenders.ContainsId (MapController.NextRoadblock.id, flowersSendersArray [i])) {
					flowerSenderId = flowersSendersArray [i];
					break;
				}
			}

			if (!string.IsNullOrEmpty (flowerSenderId)) {
				switch (flowerSenderUISelector) {
				case 1:
					flowerSender1.SetActive (true);
					flowerSenderPicture1.SetFriendId( flowerSenderId );
					break;
				case 2:
					flowerSender2.SetActive (true);
					flowerSenderPicture2.SetFriendId( flowerSenderId );
					break;
				case 3:
					flowerSender3.SetActive (true);
					flowerSenderPicture3.SetFriendId( flowerSenderId );
					break;
				}
				if (MapController.IsUserInRoadblock) {
					FlowersSenders.Add (MapController.NextRoadblock.id, flowerSenderUISelector, flowerSenderId);
				}
			}
		}

		// Reaching slot 3 sets destroyOnDisable even when no sender was found.
		if (flowerSenderUISelector == 3)
        {
            destroyOnDisable = true;
        }
	}

    public override void Show()
    {
        totalHoursInSecs = MapController.NextRoadblock.hours * 3600;
        // Remaining seconds equal the total minus the time elapsed since the stored start. A
        // 24-hour gate started 50000 s ago has 36400 s left. A negative value means the wait is
        // over.
        roadblockWaitTime = totalHoursInSecs - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - Singleton<SaveManager>.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1));

        base.Show();
        StartCoroutine(UpdateTimer());
        StartCoroutine(AnimateFlowers(Mathf.Clamp(1 - roadblockWaitTime / totalHoursInSecs, 0f, 1f), 1.5f));

        // Cogemos el precio
        priceText.text = Singleton<InAppsManager>.Instance.GetVirtualInAppPrice("unlockRoadblock", false).ToString();
        // The friends button only shows once the age gate has been passed.
        fbButton.SetActive( Singleton<AgeGate>.Instance.AgeGatePassed() );
    }

    public override void Hide()
    {
        base.Hide();

        // Stops the timer and animation, and clears particles so the next Show starts from no
        // active effects.
        StopAllCoroutines();

        particleFlower1_normal.SetActive(false);
        particleFlower2_normal.SetActive(false);
        particleFlower3_normal.SetActive(false);

        particleFlower1_win.SetActive(false);
        particleFlower2_win.SetActive(false);
        particleFlower3_win.SetActive(false);
    }

    public void AskFlowersButtonClicked()
    {
		UIController.PopoverAction( null, ()=>
		{
    		Hide();
			
			UIController.Instance.facebookRequestsPopover.GetComponent<FacebookRequestsList> ().SetListConfiguration (ActionType.ASK_FOR,
				FacebookObject.FLOWER, FlowersSenders.GetFlowersSendersIds (MapController.NextRoadblock.id));
            UIController.Instance.facebookRequestsPopover.Show();
		}, UISound.CLICK);
    }

    public void CloseRoadblockPopover()
    {
        UIController.PopoverAction(false, () =>{ Hide(); }, UISound.CANCEL);
    }

    public void UnlockRoadblockButtonClicked()
    {
        UIController.PopoverAction(false, () => { UnlockRoadblock(); }, UISound.CLICK);
    }

    private void UnlockRoadblock()
    {
        // An expired wait unlocks for free. Otherwise purchaseInProgress blocks a second request
        // until the success or cancel callback runs.
        if (roadblockWaitTime <= 0)
        {
            SetRoadblockUnlocked();
        }
        else if (!purchaseInProgress)
        {
            purchaseInProgress = true;

            InAppsManager.context = "main_map_store";
            Singleton<InAppsManager>.Instance.BuyWithVirtualCoin(
                "unlockRoadblock",
                (string virtualCoinInApp) => {
                    purchaseInProgress = false;
                    SetRoadblockUnlocked();
                    Singleton<AnalyticsManager>.Instance.PaidUnlockSocialGate( Level.Instance.SelectedLevel );
                },
                () => {
                    purchaseInProgress = false;
                    Debug.Log("<color=yellow>Compra de roadblock cancelada.</color>");
                }, true, true);
        }
        else
        {
            Debug.LogWarning("Se está intentando comprar el roadblock y hay una petición anterior no resuelta.");
        }
    }

    // Desbloqueamos correctamente el roadblock
    private void SetRoadblockUnlocked()
    {
        // Clears the start time, marks this roadblock unlocked and saves. The flower count is then
        // reset before the broadcast.
        Singleton<SaveManager>.Instance.User.SetIntProgressPref("RoadblockWaitTime", -1, false );
        Singleton<SaveManager>.Instance.User.SetIntProgressPref("roadblock_unlocked_" + MapController.NextRoadblock.id, 1, false);
        Singleton<SaveManager>.Instance.SaveUser(null, false);

		FlowersCompletedPreviously = 0;

		Messenger.Broadcast("RoadblockUnlocked");

        Hide();
    }

    private IEnumerator UpdateTimer()
    {
        WaitForSeconds waiter = new WaitForSeconds(1);

        // Recomputed once per second while time remains. Once it reaches zero the finished buttons
        // replace the waiting ones and the close button hides.
        while (roadblockWaitTime > 0)
        {
            roadblockWaitTime = totalHoursInSecs - (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - Singleton<SaveManager>.Instance.User.GetIntProgressPref("RoadblockWaitTime", -1));

            // The countdown shows time to the next flower, not to the end of the gate. With a
            // total of 86400 and 36400 left, 36400 % 28800 = 7600, which shows 2 h 6 m 40 s.
            float flowerWaitTime = roadblockWaitTime % (totalHoursInSecs / 3);
            // Pasamos el tiempo de segundos a horas, minutos y segundos
            int h = (int)(flowerWaitTime / 3600);
            int m = (int)(flowerWaitTime / 60 - h * 60);
            int s = (int)(flowerWaitTime - h * 3600 - m * 60);

            // Lo ponemos en el label
            hours.text = h.ToString();
            minutes.text = m.ToString();
            seconds.text = s.ToString();

            // While AnimateFlowers runs it owns the slider and flowers. The timer takes over
            // afterwards.
            if (!animatingFlowers)
            {
                Progress = 1 - roadblockWaitTime / totalHoursInSecs;
                SetFlowersState(Progress);
            }

            yield return waiter;
        }

        // Aseguramos ponemos el tiempo a 0
        if (roadblockWaitTime <= 0)
        {
            hours.text = 0.ToString();
            minutes.text = 0.ToString();
            seconds.text = 0.ToString();

            waitingButtonsParent.SetActive(false);
            finishedButtonsParent.SetActive(true);
            closeButton.SetActive(false);
        }
    }

	private IEnumerator AnimateFlowers (float percentageCompleted, float animationTime)
	{
		animatingFlowers = true;

		// The animation resumes from what was already seen. Each earlier flower skips a third of
		// the time and 0.33 of progress, so 1 earlier flower over 1.5 s starts at 0.5 s.
		float elapsedTime = animationTime / 3 * FlowersCompletedPreviously;
		float startTime = elapsedTime;
		SetFlowersState (0.33f * FlowersCompletedPreviously);

		while (elapsedTime < animationTime) {
			float currentPercentage = Mathf.Lerp (0.33f * FlowersCompletedPreviously, percentageCompleted, (elapsedTime - startTime) / (animationTime - startTime));
			Progress = currentPercentage;
			SetFlowersState (currentPercentage);

			// A win particle plays once per band, and only for flowers not completed on an earlier
			// show.
			if (currentPercentage <= 0.33f && FlowersCompletedPreviously < 1 && !particleFlower1_win.activeSelf) {
				particleFlower1_win.SetActive (true);
			} 
			if (currentPercentage > 0.33f && currentPercentage <= 0.66f && FlowersCompletedPreviously < 2 && !particleFlower2_win.activeSelf) {
				particleFlower2_win.SetActive (true);
			}
			if (currentPercentage > 0.66f && currentPercentage < 1f && FlowersCompletedPreviously < 3 && !particleFlower3_win.activeSelf) {
				particleFlower3_win.SetActive (true);
			}
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		Progress = percentageCompleted;
		SetFlowersState (percentageCompleted);

		// Stores the completed count for the next show. It is never lowered here.
		if (percentageCompleted >= 1) {
			FlowersCompletedPreviously = 3;
		} else if (percentageCompleted > 0.66f) {
			FlowersCompletedPreviously = 2;
		} else if (percentageCompleted > 0.33f) {
			FlowersCompletedPreviously = 1;
		}

		animatingFlowers = false;
	}

    public void SetFlowersState( float percentage )
    {
		// A normal particle turns on only where that flower's win particle is not active.
		if (percentage >= 0.33f && !particleFlower1_win.activeSelf)
			particleFlower1_normal.SetActive(true);

        if (percentage >= 0.66f && !particleFlower2_win.activeSelf)
            particleFlower2_normal.SetActive(true);

        if (percentage >= 1f && !particleFlower3_win.activeSelf)
            particleFlower3_normal.SetActive(true);

        // Each flower's blend shape covers one third of progress, mapped to 0–100. Progress 0.5
        // gives f1 100, f2 about 51.5 and f3 0.
        float f1 = MathUtils.Remap(Mathf.Clamp(percentage, 0f, 0.33f), 0f, 0.33f, 0f, 100f);
        float f2 = MathUtils.Remap(Mathf.Clamp(percentage, 0.33f, 0.66f), 0.33f, 0.66f, 0f, 100f);
        float f3 = MathUtils.Remap(Mathf.Clamp(percentage, 0.66f, 1f), 0.66f, 1f, 0f, 100f);

        flower1.SetBlendShapeWeight( 0, f1 );
        flower2.SetBlendShapeWeight( 0, f2 );
        flower3.SetBlendShapeWeight( 0, f3 );
    }
}
