/*
 * Keeps the player's lives count in the saved user data and refills it by one life per
 * lifeRefillTime seconds from a once-per-second coroutine. It also grants time-limited unlimited
 * lives, stored as an expiry in PlayerPrefs. WaitTime is the saved timestamp the next refill is
 * measured from: LoseLive starts it when a full stock is first spent, and the coroutine advances
 * it by whole refill periods. Every assignment to Lives, and every "LivesUpdated" message, fires
 * OnLivesUpdate.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class LivesSystem : Singleton<LivesSystem> {
    public event Action OnLivesUpdate;
    public int lifeRefillTime = 1800;

    private bool isInitialized = false;
    readonly string LIVES_KEY = "Lives";
    readonly string MAX_LIVES_KEY = "MaxLives";
    readonly string LIVES_TIME_KEY = "LivesTime";
    private long time;
    private int hours;

    public int MaxLives
    {
        get { return 5; }
    }

    public int Lives
    {
        get
        {
            return Singleton<SaveManager>.Instance.User.Lives;
        }
        set
        {
            // Fires on every assignment, even when the value is unchanged.
            Singleton<SaveManager>.Instance.User.Lives = value;
            if (OnLivesUpdate != null)
                OnLivesUpdate();
        }
    }
    public long WaitTime
    {
        get
        {
            // A stored timestamp in the future is reset to now, reported to analytics and saved,
            // so the elapsed time is never negative.
            if (long.Parse(Singleton<SaveManager>.Instance.User.WaitTime) > TimeSeconds())
            {
                //We need to track this
                Singleton<AnalyticsManager>.Instance.GameAction("LivesSystem.WaitTime", "crash", string.Empty, "WaitTime is greater than Now: " + Singleton<SaveManager>.Instance.User.WaitTime + " > " + TimeSeconds(), Singleton<SaveManager>.Instance.User.MaxLevel, Singleton<SaveManager>.Instance.User.FBUserID);
                Singleton<SaveManager>.Instance.User.WaitTime = TimeSeconds().ToString();
                Singleton<SaveManager>.Instance.SaveUser(null, false);
            }
            return Math.Min(long.Parse(Singleton<SaveManager>.Instance.User.WaitTime), TimeSeconds());
        }
        set
        {
            Singleton<SaveManager>.Instance.User.WaitTime = "" + value;
        }
    }

    public bool HasInfiteLives {get{return true;}}


    void Awake()
    {
        Init();
    }

    public void Init() {
        // Guards against a second Init, which would add a duplicate listener and a second refill
        // coroutine.
        if (isInitialized)
            return;

        isInitialized = true;
        Messenger.AddListener("LivesUpdated", OnLivesUpdatedCallback);
        Messenger.MarkAsPermanent("LivesUpdated");

        if (OnLivesUpdate != null)
            OnLivesUpdate();

        StartCoroutine(RefillByTime());
    }

    IEnumerator RefillByTime()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);

        while (true)
        {
            // While lives are full no time is tracked; LoseLive restarts WaitTime when the stock
            // drops below full.
            if (Lives >= MaxLives)
            {
                yield return wait;
                continue;
            }

            long _time = TimeSeconds();
            if (_time - WaitTime >= lifeRefillTime)
            {
                // Each granted life moves WaitTime forward by exactly one period, so leftover time
                // carries into the next life. For example, with 2 lives, 4000 s elapsed and 1800 s
                // per life, two lives are added and WaitTime ends 400 s behind now, leaving 1400 s
                // on the timer.
                while (Lives < MaxLives && _time - WaitTime >= lifeRefillTime)
                {
                    WaitTime += lifeRefillTime;
                    AddLive();
                }
                Singleton<SaveManager>.Instance.SaveLocalUser(false);
            }
            yield return wait;
        }
    }

    void OnLivesUpdatedCallback()
    {
        if (OnLivesUpdate != null)
        {
            OnLivesUpdate();
        }
    }

    public long TimeSeconds()
    {
        return AppConfig.Instance.TotalSecondsFromBaseDate;
    }

    void AddLive()
    {
        if (Lives < MaxLives)
            Lives++;
    }

    public void AddLives(int livesToAdd)
    {
        // Clamps to the range 0 to MaxLives, so a negative livesToAdd removes lives: 1 life plus
        // -2 gives 0.
        Lives = Mathf.Clamp(Lives + livesToAdd, 0, MaxLives);
        Singleton<SaveManager>.Instance.SaveLocalUser(false);
    }

    public void LoseLive()
    {
        if (Lives > 0 && !HasInfiteLives)
        {
            // Leaving a full stock starts the refill clock at now.
            if (Lives == MaxLives)
            {
                WaitTime = TimeSeconds();
            }
            Lives--;
        }
    }

    public void RefillLives() {
        Lives = MaxLives;
    }

    public long GetTimer() {
        // With unlimited lives this returns the seconds left until the stored expiry, which is
        // negative once it has passed or when none is stored. Otherwise it returns the time to the
        // next life, e.g. 1800 - 400 = 1400 after 400 s have elapsed.
        return HasInfiteLives ? PlayerPrefs.GetInt("infinite_lives_expiration") - AppConfig.Instance.TotalSecondsFromBaseDate : lifeRefillTime - (TimeSeconds() - WaitTime);
    }

    public void GiveInfiniteLives(float hours)
    {
        // Converts hours to whole seconds, e.g. 1.5 becomes 5400, and adds any time still left on
        // an unexpired grant, so grants stack.
        int seconds = Mathf.FloorToInt(hours * 3600);
        int oldExpiration = PlayerPrefs.GetInt("infinite_lives_expiration", 0);
        if (oldExpiration > 0 && oldExpiration > AppConfig.Instance.TotalSecondsFromBaseDate)
        {
            seconds += oldExpiration - AppConfig.Instance.TotalSecondsFromBaseDate;
        }
        PlayerPrefs.SetInt("infinite_lives_expiration", (AppConfig.Instance.TotalSecondsFromBaseDate + seconds));
        RefillLives();
    }

    public string GetTimerString(){
        time = GetTimer();
        // Uses integer division: 3725 s gives 1 hour and the string 01:02:05. Below an hour only
        // minutes and seconds show, e.g. 125 s gives 02:05.
        hours = Mathf.FloorToInt(time / 3600);
        if(hours >= 1)
            return ""+hours.ToString("00")+":"+((time - (hours*3600))/60).ToString("00")+":"+(time%60).ToString("00");
        else
            return ""+(time/60).ToString("00")+":"+(time%60).ToString("00");
    }

    public DateTime NextFullLiveDate()
    {
        if (Singleton<LivesSystem>.Instance.Lives == Singleton<LivesSystem>.Instance.MaxLives || Singleton<LivesSystem>.Instance.HasInfiteLives)
        {
            return DateTime.UtcNow;
        }

        // Counts a full period for every missing life except the one in progress, then adds that
        // life's remaining time. At 2 of 5 lives with 1400 s on the timer this gives 2 x 1800 +
        // 1400 = 5000 s, which is 1h23m20s from now.
        int missingLives = Singleton<LivesSystem>.Instance.MaxLives - Singleton<LivesSystem>.Instance.Lives - 1;
        long totalSeconds = missingLives * Singleton<LivesSystem>.Instance.lifeRefillTime;
        totalSeconds += Singleton<LivesSystem>.Instance.GetTimer ();

        int hours = Mathf.FloorToInt(totalSeconds / 3600);
        int minutes = (int) (totalSeconds - hours * 3600) / 60;
        int seconds = (int) totalSeconds % 60;
        TimeSpan refillTime = new TimeSpan(hours, minutes, seconds);
        return DateTime.UtcNow + refillTime;

    }

    public override void OnDestroy()
    {
        Messenger.RemoveListener("LivesUpdated", OnLivesUpdatedCallback);
        base.OnDestroy();
    }
}
