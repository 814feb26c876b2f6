/*
 * Shows a countdown on the map tile that follows the last playable level, then plays an unlock
 * sequence when the countdown reaches zero. Start caches localized unit labels in static fields
 * and then calls Init, which starts the per-frame UpdateTimer coroutine only while time remains.
 * UpdateTimer gets the remaining seconds from ComingSoonTime and formats them with FormattedTimer.
 * At zero it hands off to UnlockingCoroutine, which shrinks the tile and passes the level number
 * to PedestalsManager. While the tile is still waiting, a click asks MapUIController to show its
 * coming-soon message.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;
using System.Globalization;

public class ComingSoonButton : ResizableMapButton {
	public GameObject selectParticles;
	public GameObject timer;
	public TextMeshPro timerText;
	public UnityEngine.UI.Text timerTextUI;

	public float shrinkTime;
	public float waitTime;
	public float growTime;
	public float growInterval;

    /// <summary>
    /// Static, so every instance and every caller of the static FormattedTimer shares one set of
    /// labels; they stay null until some instance's Start has run.
    /// </summary>
    public static string dayLocalized;
    public static string hourLocalized;
    public static string minuteLocalized;
    public static string secondLocalized;
	
	private int number;
	
	protected override void Start() {
        // The day, hour and minute labels get a trailing space, so FormattedTimer can append the
        // next number directly; the seconds label is always last and gets none.
        dayLocalized = Localization.Instance.Get("days") + " ";
        hourLocalized = Localization.Instance.Get("hour_abbr") + " ";
        minuteLocalized = Localization.Instance.Get("minute_abbr") + " ";
        secondLocalized = Localization.Instance.Get("second_abbr");
        base.Start();
		Init();
	}
	
	public void Init() {
        // The level this tile stands for, later passed to the unlock coroutine.
        number = AppConfig.Instance.LastPlayableLevel + 1;
		interactable = true;
        // The timer appears only when a coming-soon max level is configured and the unlock moment
        // is still in the future.
        if (AppConfig.Instance.ComingSoonMaxLevel <= 0 || ComingSoonTime() <= 0) {
			timer.SetActive(false);
		} else {
			timer.SetActive(true);
			StartCoroutine(UpdateTimer());
		}
	}

	private IEnumerator UpdateTimer() {
		while (true) {
			// Polled every frame; the value can go negative once the unlock moment has passed, and
			// anything at or below zero triggers the unlock.
			int time = ComingSoonTime();
			if (time <= 0) {
				timer.SetActive(false);
                interactable = false;
                selectParticles.SetActive(true);
				StartCoroutine(UnlockingCoroutine());
				yield break;
			} else {
				string timeStr = FormattedTimer(time);
				timerText.text = timeStr;
				timerTextUI.text = timeStr;
				// The TextMeshPro label is used for one day or less and the UI Text label for
				// more, matching FormattedTimer's switch to a day-only format when days > 1.
				timerText.gameObject.SetActive(time / 3600 / 24 <= 1);
				timerTextUI.gameObject.SetActive(time / 3600 / 24 > 1);
				timerTextUI.SetAllDirty();
			}
			yield return null;
		}
	}

    /// <summary>
    /// Returns the seconds left until the configured unlock date: (unlock date − baseDate) in
    /// seconds, minus the current seconds since baseDate. An empty date yields 0, which callers
    /// treat as already unlocked.
    /// </summary>
    public static int ComingSoonTime() {
        if (string.IsNullOrEmpty(AppConfig.Instance.ComingSoonUnlockDate))
            return 0;
        int tst = AppConfig.Instance.TotalSecondsFromBaseDate;
        return (int)DateTime.ParseExact(
                                AppConfig.Instance.ComingSoonUnlockDate, 
                                "yyyy-MM-dd HH:mm:ss", 
                                CultureInfo.InvariantCulture).Subtract(AppConfig.Instance.baseDate
                                                                      ).TotalSeconds - tst;
    }

    public static string FormattedTimer(int totalSeconds) {
        // hours counts all whole hours, not hours within a day. For 100000 seconds: days = 1,
        // hours = 27, minutes = 46, seconds = 40, and since days is not above 1 the text is "27 "
        // + hourLocalized + "46 " + minuteLocalized.
        int days = totalSeconds / 3600 / 24;
        int hours = totalSeconds / 3600;
        int minutes = (totalSeconds - hours * 3600) / 60;
        int seconds = totalSeconds - hours * 3600 - minutes * 60;
        string timeStr = string.Empty;

        // Two or more days show only the day count; for example, 200000 seconds gives 55 hours, so
        // days = 2.
        if (days > 1) {
            timeStr = days.ToString() + " " + dayLocalized;
        } else if (hours > 0) {
            timeStr += hours.ToString() + " " + hourLocalized;
            if (minutes > 0) {
                timeStr += minutes.ToString() + " " + minuteLocalized;
            }
        } else {
            if (minutes > 0) {
                timeStr += minutes.ToString() + " " + minuteLocalized;
            }
            // Under one hour the seconds are always shown, for example "5 " + minuteLocalized +
            // "3" + secondLocalized for 303 seconds.
            timeStr += seconds.ToString() + secondLocalized;
        }
        return timeStr;
    }

	public override bool OnClick(bool ignoreBlock = false) {
		// The click goes through only if the base button accepts it, no overlay is showing, and no
		// map tutorial is pending unless one is already active.
		if(base.OnClick(ignoreBlock) && !Overlay.Instance.IsShowed && (!CastleTutorialsManager.WillShowTutorial || CastleTutorialsManager.anyMapTutorialActive)) {
			if(selectParticles != null) {
				selectParticles.SetActive(true);
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.clickOnLevel);
				// Invoke looks up methods by name, so renaming DeactivateParticles or ComingSoon
				// silently stops these delayed calls.
				Invoke("DeactivateParticles", 2.0f);
			}
			Invoke("ComingSoon", 0.3f);

            return true;
        }

		return false;
	}
	
	public void ComingSoon()
    {
        MapUIController.Instance.ComingSoon();
    }

    protected virtual void DeactivateParticles() {
		selectParticles.SetActive(false);
	}

	public IEnumerator UnlockingCoroutine() {
		// Camera scrolling is turned off for the whole unlock sequence.
		MapController.instance.cameraScrollCanvas.SetActive(false);
		float t = 0;
		while(t < 1) {
			transform.localScale = Vector3.one * (1 - t);
			// Progress advances by deltaTime / shrinkTime, so the scale goes from 1 to 0 over
			// shrinkTime seconds; the line after the loop snaps it to exactly zero.
			t += Time.deltaTime / shrinkTime;
			yield return null;
		}
		transform.localScale = Vector3.zero;
        
		yield return new WaitForSeconds(waitTime);
        
		// The unlock coroutine is started on PedestalsManager, so its lifetime belongs to that
		// object rather than to this shrunken tile.
		PedestalsManager.instance.StartCoroutine(PedestalsManager.instance.UnlockCoroutine(growTime, growInterval, number));
	}
}
