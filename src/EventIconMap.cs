/*
 * Drives a map icon for either the ranked or the weekend event, picked by rankedEvent. Start reads
 * the event status and then either sets the button label and starts a countdown or hides the icon.
 * The UpdateTimer coroutine refreshes the countdown text and, at zero, runs Start again so the
 * icon picks up the new status. ShowEventPopover sends a tap to the matching MapUIController
 * popover. AnimateStars spawns star copies that each fly to targetPos through their own
 * AnimateStar coroutine. All reads go through the _eventFFF2 and _eventStatus properties, so every
 * check sees whatever event EventsManager holds at that moment.
 */
using ElmeNex.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EventIconMap : MonoBehaviour
{
    public Text buttonText;
    public Text counterText;
    /// <summary>
    /// Chooses which EventsManager event the icon reads; the casts in _eventStatus and AnimateStars
    /// treat the ranked path as a RankedEvent and the other as a WeekendEvent.
    /// </summary>
    public bool rankedEvent = false;
    public GameObject starObj;
    public Transform starsPos;
    public Transform targetPos;
    public AnimationCurve scaleCurve;
    public AnimationCurve moveScaleCurve;
    public AnimationCurve yCurve;
    public ParticleSystem glowParticle;

    EventFFF2 _eventFFF2
    {
        get
        {
            // Evaluated on every access rather than stored, so the running timer loop notices when
            // EventsManager's event becomes null.
            return rankedEvent ? Singleton<EventsManager>.Instance.RankedEvent : Singleton<EventsManager>.Instance.WeekendEvent as EventFFF2;
        }
    }
    EventFFF2Status _eventStatus
    {
        get
        {
            return rankedEvent ? (_eventFFF2 as RankedEvent).Status : (_eventFFF2 as WeekendEvent).Status;
        }
    }


    void Start()
    {
        if (_eventStatus == EventFFF2Status.ComingSoon)
        {
            if (buttonText != null)
                buttonText.text = Singleton<Localization>.Instance.Get("coming_soon");
            StartCoroutine(UpdateTimer(true));
        }
        else if (_eventStatus == EventFFF2Status.Active)
        {
            if (buttonText != null)
                buttonText.text = Singleton<Localization>.Instance.Get("play");
            StartCoroutine(UpdateTimer());
        }
        else if (_eventStatus == EventFFF2Status.NotStarted || _eventStatus == EventFFF2Status.Finished)
        {
            // A ranked event is added to rankedEventRewards only if it is not already there, so
            // the rewards popover opens just the first time a finished or not-started ranked event
            // reaches this icon.
            if (rankedEvent && !Singleton<EventsManager>.Instance.rankedEventRewards.Contains(_eventFFF2 as RankedEvent))
            {
                Singleton<EventsManager>.Instance.rankedEventRewards.Add(_eventFFF2 as RankedEvent);
                MapUIController.Instance.ShowRankedEventRewardsPopover();
            }

            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        // The key combines the event id and the user id, so "event_icon_showed" is sent once per
        // event and user on this device, as stored in PlayerPrefs.
        string pref = _eventFFF2.id + "_" + Singleton<SaveManager>.Instance.User.FBUserID + "_icon_showed";
        if (PlayerPrefs.GetInt(pref, 0) == 0)
        {
            Singleton<AnalyticsManager>.Instance.GameAction(_eventFFF2.GetAnalyticsContext(), "event_icon_showed", string.Empty, string.Empty, -1);
            PlayerPrefs.SetInt(pref, 1);
        }
    }

    public void ShowEventPopover()
    {
        if (rankedEvent)
        {
            MapUIController.Instance.ShowRankedEventPopoper();
        }
        else
        {
            if (_eventStatus == EventFFF2Status.ComingSoon)
            {
                MapUIController.Instance.ShowEventComingSoonPopover();
            }
            else if (_eventStatus == EventFFF2Status.Active)
            {
                MapUIController.Instance.ShowEventEnterPopover();
            }
        }
    }

    IEnumerator UpdateTimer(bool comingSoon = false)
    {
        // One waiter is reused for every tick, so the text refreshes about twenty times a second.
        WaitForSeconds waiter = new WaitForSeconds(0.05f);
        int time = 0;
        while (_eventFFF2 != null)
        {
            // Coming-soon weekend events count down to initTime, and everything else counts down
            // to EndTime; both are converted to seconds since baseDate and reduced by the current
            // seconds, in UTC or local time depending on utcTime.
            if (comingSoon && !rankedEvent)
                time = (int)_eventFFF2.initTime.Subtract(AppConfig.Instance.baseDate).TotalSeconds - (_eventFFF2.utcTime ? AppConfig.Instance.UtcTotalSecondsFromBaseDate : AppConfig.Instance.TotalSecondsFromBaseDate);
            else
                time = (int)_eventFFF2.EndTime.Subtract(AppConfig.Instance.baseDate).TotalSeconds - (_eventFFF2.utcTime ? AppConfig.Instance.UtcTotalSecondsFromBaseDate : AppConfig.Instance.TotalSecondsFromBaseDate);

            // Example: 100000 seconds left gives 27 hours and shows "27:46:40"; 200000 seconds
            // gives 55 hours, which is over 36, so it shows "2 days"; 1500 seconds shows "25:00".
            int hours = Mathf.FloorToInt(time / 3600);
            if (time <= 0)
            {
                break;
            }
            else if (hours > 36)
            {
                counterText.text = Mathf.FloorToInt(hours / 24).ToString() + " " + Singleton<Localization>.Instance.Get("days");
            }
            else if (hours >= 1)
            {
                counterText.text = hours.ToString("00") + ":" + ((time - hours * 3600) / 60).ToString("00") + ":" + (time % 60).ToString("00");
            }
            else
            {
                counterText.text = (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
            }

            yield return waiter;
        }

        // The loop ends only when the event is gone, which destroys the icon, or when the
        // countdown reaches zero; in that case Start runs again to relabel the icon for the next
        // status or hide it.
        if (_eventFFF2 == null)
        {
            Destroy(gameObject);
        }
        else if (time <= 0)
        {
            counterText.text = "00:00:00";
            Start();
        }
    }

    public void AnimateStars()
    {
        (_eventFFF2 as RankedEvent).animateStars = false;

        // A bonus multiplies the star count: 3 stars with multiplierBonus 2 spawn 6 star objects.
        int totalStars = ((_eventFFF2 as RankedEvent).bonus ? (_eventFFF2 as RankedEvent).stars * (_eventFFF2 as RankedEvent).multiplierBonus : (_eventFFF2 as RankedEvent).stars);
        for (int i = 0; i < totalStars; i++)
        {
            GameObject star = Instantiate(starObj);
            star.transform.SetParent(starsPos);
            star.transform.localScale = Vector3.zero;
            star.transform.localPosition = Vector3.zero;
            // The scatter area grows by 5 units per star; the integer Random.Range excludes its
            // upper bound, so star 0 lands within -10..10 and star 2 within -20..20.
            star.transform.localPosition += new Vector3(Random.Range(-10 - (i * 5), 11 + (i * 5)), Random.Range(-10 - (i * 5), 11 + (i * 5)), star.transform.localPosition.z);
            star.SetActive(true);

            // The delay step shrinks from 0.15 s toward 0.07 s as i nears 9, so star 0 waits 1 s,
            // star 1 about 1.14 s, and later stars bunch closer together.
            StartCoroutine(AnimateStar(star, 1f + (i * Mathf.Lerp(0.15f, 0.07f, i / 9f))));
        }

        glowParticle.Play();
    }

    IEnumerator AnimateStar(GameObject star, float delay)
    {
        yield return new WaitForSeconds(delay);

        // First phase: the star pops in over 0.3 s along scaleCurve, and its particles start once
        // the phase is past 20 percent.
        ParticleSystem starParticles = star.GetComponentInChildren<ParticleSystem>();
        float time = 0;
        float animTime = 0.3f;
        float currentTime = 0;
        bool particlesPlayed = false;
        while (time < animTime)
        {
            currentTime = time / animTime;
            star.transform.localScale = (Vector3.one * scaleCurve.Evaluate(currentTime));
            time += Time.deltaTime;

            if (currentTime > 0.2f && !particlesPlayed)
            {
                particlesPlayed = true;
                starParticles.Play();
            }

            yield return null;
        }
        star.transform.localScale = Vector3.one;

        // Second phase, 0.8 s: the star eases from its popped position to targetPos, yCurve adds a
        // vertical arc, moveScaleCurve shrinks it, and the particles restart past 80 percent.
        Vector3 currentPos = star.transform.position;
        time = 0;
        animTime = 0.8f;
        particlesPlayed = false;
        while (time < animTime)
        {
            currentTime = time / animTime;
            star.transform.position = Vector3.Lerp(currentPos, targetPos.position, AnimationCurve.EaseInOut(0, 0, animTime, 1).Evaluate(time)) + new Vector3(0, yCurve.Evaluate(currentTime), 0);
            star.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, moveScaleCurve.Evaluate(currentTime));

            if (currentTime > 0.8 && !particlesPlayed)
            {
                particlesPlayed = true;
                starParticles.Stop();
                starParticles.Play();
            }

            time += Time.deltaTime;

            yield return null;
        }

        // Snaps to the exact target because the loop can stop short; the star stays active one
        // more second so its particles can finish, then it is deactivated rather than destroyed.
        star.transform.position = targetPos.position;
        yield return new WaitForSeconds(1f);
        star.SetActive(false);
    }
}
