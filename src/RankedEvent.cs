/*
 * Keeps a ranked event's per-player state in PlayerPrefs keys that include the event id: points,
 * backend user id, group, league and played flag. Each value is cached in a field after the first
 * read. RegisterUser sends the first score to RankedEventsAPI and, only on success, stores points,
 * group and the played flag. UpdateScore adds points locally and then sends the increase.
 * GetScores merges the backend ranking with the player's own points, pads it to twenty entries
 * with generated names, adds three more entries on a reload, sorts the result and caches it.
 * Status uses points, so the event reads as Active only after a score exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class RankedEvent : EventFFF2
{
    public int levelsPerLeague;
    public int groupsPerFile;
    public int maxGroupItems;
    public int multiplierBonus;

    public string nameText;
    public string comingSoonText;
    public string congratsText;
    public string loseText;
    public string rewardsText;

    public bool showCongrats;
    public bool showCongratsOnce;

    public bool bonus;
    public bool animateStars;

    public Color ribbonColor = Color.green;

    /// <summary>
    /// -1 means "not loaded". It is also the stored default, so a player who has no points yet
    /// re-reads PlayerPrefs on every access.
    /// </summary>
    int _points = -1;
    public int points
    {
        get
        {
            if (_points == -1)
            {
                _points = PlayerPrefs.GetInt("rankedEvent_points_" + id, -1);
            }
            return _points;
        }
        set
        {
            _points = value;
            PlayerPrefs.SetInt("rankedEvent_points_" + id, value);
        }
    }

    string _userID = string.Empty;
    public string userID
    {
        get
        {
            if (string.IsNullOrEmpty(_userID))
            {
                _userID = PlayerPrefs.GetString("rankedEvent_userID_" + id, string.Empty);
                if (string.IsNullOrEmpty(_userID))
                {
                    // An anonymous player gets "Anonymous" followed by Unix seconds and a random
                    // 0–999, with no separator: 1000 seconds and 42 give "Anonymous100042". The id
                    // is then stored, so it stays the same across sessions.
                    _userID = Singleton<SaveManager>.Instance.User.FBUserID == "Anonymous" ? "Anonymous" + (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + UnityEngine.Random.Range(0, 1000) : Singleton<SaveManager>.Instance.User.FBUserID;

                    PlayerPrefs.SetString("rankedEvent_userID_" + id, _userID);
                }
            }
            return _userID;
        }
    }

    /// <summary>
    /// Stays -1 until a successful RegisterUser stores the group the backend returned.
    /// </summary>
    int _eventGroup = -1;
    public int eventGroup
    {
        get
        {
            if (_eventGroup == -1)
            {
                _eventGroup = PlayerPrefs.GetInt("rankedEvent_group_" + id, -1);
            }
            return _eventGroup;
        }
        set
        {
            _eventGroup = value;
            PlayerPrefs.SetInt("rankedEvent_group_" + id, value);
        }
    }

    int _eventLeague = -1;
    public int eventLeague
    {
        get
        {
            if (_eventLeague == -1)
            {
                _eventLeague = PlayerPrefs.GetInt("rankedEvent_league_" + id, -1);
                if (_eventLeague == -1)
                {
                    // The league is fixed on first read. For example, MaxLevel 45 with
                    // levelsPerLeague 20 gives 2.25, which rounds up to league 3.
                    _eventLeague = Mathf.CeilToInt(Singleton<SaveManager>.Instance.User.MaxLevel / (levelsPerLeague * 1.0f));
                    PlayerPrefs.SetInt("rankedEvent_league_" + id, _eventLeague);
                }
            }
            return _eventLeague;
        }
    }

    /// <summary>
    /// Set to 1 by a successful RegisterUser and removed by SetCompleted.
    /// </summary>
    public bool played { 
        get{ 
            return PlayerPrefs.GetInt("REPlayed_" + id, 0) == 1;
        }
    }

    public override EventFFF2Status Status
    {
        get
        {
            int currentDate = utcTime ? (int)Singleton<AppConfig>.Instance.UtcTotalSecondsFromBaseDate : (int)Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate;

			if (currentDate >= (int)initTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds)
			{
				if (currentDate < (int)endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds) {
                    // Inside the window, a player with no positive points sees ComingSoon. After
                    // endTime the status is Finished. Before initTime it is Inactive, with no
                    // coming-soon lead time.
                    if (points > 0) {
                        return EventFFF2Status.Active;
                    } else {
                        return EventFFF2Status.ComingSoon;
                    }
				}
			}
			if (currentDate >= (int)endTime.Subtract(Singleton<AppConfig>.Instance.baseDate).TotalSeconds) {
				return EventFFF2Status.Finished;
			}
			return EventFFF2Status.Inactive;
        }
    }

    /// <summary>
    /// The last sorted ranking. It is reused whenever the API reports that it did not reload.
    /// </summary>
    private string[] cachedRanking;

    public int stars = 3;
    public bool registeringUser;
    public bool registeringUserError;

    /// <summary>
    /// Reads the first six hex digits as red, green and blue, with alpha fixed at 255. For example,
    /// "FF8000" gives (255,128,0,255), and a shorter string throws in Substring.
    /// </summary>
    public void SetColor(string hex)
    {
        byte a = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte c = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        ribbonColor = new Color32(a, b, c, 255);
    }

    /// <summary>
    /// Clears the played flag. If this is the EventsManager's current ranked event, it also resets
    /// that event and blanks the stored playing key for this event type and user.
    /// </summary>
    public void SetCompleted() {
        PlayerPrefs.SetInt("REPlayed_" + id, 0);
        PlayerPrefs.DeleteKey("REPlayed_" + id);

        if (Singleton<EventsManager>.Instance.RankedEvent != null && Singleton<EventsManager>.Instance.RankedEvent.id == id) {
            Singleton<EventsManager>.Instance.ResetRankedEvent();
            PlayerPrefs.SetString(type.ToString() + "EventPlaying_" + Singleton<SaveManager>.Instance.User.FBUserID, string.Empty);
        }
    }

    public void RegisterUser(int firstPoints, Action<BackendResponse.BackendErrorResponse, int> callback)
    {
        // registeringUser stays true until the backend callback runs. registeringUserError is only
        // ever set here, never cleared.
        registeringUser = true;
        Singleton<RankedEventsAPI>.Instance.RankedEventRegisterUser(userID, id, eventLeague, firstPoints, maxGroupItems, (err, newGroup) =>
            {
                if (err == null)
                {
                    // Local state changes only on success, but the caller's callback runs in both
                    // cases.
                    points = firstPoints;
                    eventGroup = newGroup;
                    PlayerPrefs.SetInt("REPlayed_" + id, 1);
                }
                else
                {
                    registeringUserError = true;
                }
                registeringUser = false;
                if (callback != null)
                {
                    callback.Invoke(err, newGroup);
                }
            });
    }

    public void UpdateScore(int score, Action<BackendResponse.BackendErrorResponse, int> callback = null)
    {
        // Points rise locally before the request is sent and are not reduced if the request fails.
        points += score;
        Singleton<RankedEventsAPI>.Instance.RankedEventUpdateScore(userID, id, eventLeague, eventGroup, score, (err, newScore) =>
            {
                if (callback != null)
                {
                    callback.Invoke(err, newScore);
                }
            });
    }

    public void GetScores(Action<BackendResponse.BackendErrorResponse, string[]> callback, bool forceReload = false)
    {
        Singleton<RankedEventsAPI>.Instance.GetScores(id, eventLeague, eventGroup, groupsPerFile, (err, ranking, reloaded) =>
            {
                if (err == null)
                {
                    if (!reloaded)
                    {
                        // Ranking entries are "userID:points". When the API did not reload, the
                        // cached list stands in for the received one.
                        ranking = cachedRanking;
                    }
                    bool playerExists = false;
                    for (int i = 0; i < ranking.Length; i++)
                    {
                        string[] parts = ranking[i].Split(':');
                        string itemUserID = parts[0];
                        int itemPoints = int.Parse(parts[1]);
                        // The player's entry keeps the higher of the backend and local points, and
                        // any raise is saved. For example, backend 120 against local 100 sets
                        // points to 120.
                        if (itemUserID == userID)
                        {
                            if (itemPoints > points)
                            {
                                points = itemPoints;
                            }
                            ranking[i] = itemUserID + ":" + points;
                            playerExists = true;
                            break;
                        }
                    }
                    if (!playerExists)
                    {
                        // The player is appended when missing, so they always appear on the board.
                        ranking = new List<string>(ranking) { userID + ":" + points.ToString() }.ToArray();
                    }

                    if (ranking.Length < 20)
                    {
                        List<string> cachedList = new List<string>(ranking);
                        int rankingArtificial = 20 - ranking.Length;
                        int rankingPoints = points;
                        // Filler scores are drawn between the last entry's score (or 1 when there
                        // is at most one entry) and the player's points. Range excludes its
                        // maximum, hence the +1. For example, 5 entries with the last at 30 and
                        // the player at 80 add 15 entries scored 30–80.
                        int rankingPoints2 = ranking.Length > 1 ? int.Parse(ranking[ranking.Length - 1].Split(':')[1]) : 1;
                        for (int i = 0; i < rankingArtificial; i++) {
                            cachedList.Add("Anonymous" + UnityEngine.Random.Range(1000, 9999).ToString() + ":" + UnityEngine.Random.Range(rankingPoints2, rankingPoints + 1).ToString());
                        }
                        ranking = cachedList.ToArray();
                    }

                    if (reloaded)
                    {
                        // factor is the elapsed fraction of the event, clamped to 0–1. For
                        // example, halfway through with endTime.Day 12, the remainder is 2, giving
                        // 53×0.5=26, 78×0.5=39 and 100×0.5=50. These three are added only on a
                        // reload, so a padded fresh list holds 23 entries.
                        float factor = Mathf.Clamp01(Convert.ToSingle((DateTime.Now - initTime).TotalSeconds) / Convert.ToSingle((endTime - initTime).TotalSeconds));
                        int p1 = (int)((51 + (endTime.Day % 5)) * factor);
                        int p2 = (int)((76 + (endTime.Day % 5)) * factor);
                        int p3 = (int)((98 + (endTime.Day % 5)) * factor);
                        ranking = new List<string>(ranking) { 
                            "Anonymous" + UnityEngine.Random.Range(1000, 9999).ToString() + ":" + p1.ToString(), 
                            "Anonymous" + UnityEngine.Random.Range(1000, 9999).ToString() + ":" + p2.ToString(), 
                            "Anonymous" + UnityEngine.Random.Range(1000, 9999).ToString() + ":" + p3.ToString() 
                        }.ToArray();
                    }

                    // The sorted result is cached for non-reload calls. On error, the callback
                    // receives the API's ranking untouched.
                    Sort(ranking);
                    cachedRanking = ranking;
                }

                if (callback != null)
                {
                    callback.Invoke(err, ranking);
                }
            }, forceReload);
    }

    void Sort(string[] array)
    {
        // Sorts by points, highest first. On a tie, the player's own entry sorts ahead: "me:50"
        // comes before "a:50".
        Array.Sort(array, (x, y) =>
            {
                int comp = int.Parse(y.Split(':')[1]) - int.Parse(x.Split(':')[1]);
                if (comp == 0 && y.Split(':')[0] == userID)
                {
                    comp = 1;
                }
                else if (comp == 0 && x.Split(':')[0] == userID)
                {
                    comp = -1;
                }
                return comp;
            });
    }
}
