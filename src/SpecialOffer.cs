using System;
using System.Text;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpecialOffer
{
    public string id;
    public int priority;
    public string inapp;
    public string name;
    public AssetBundleInfo bundle;
    public float price;
    public string discount;
    public DateTime? initTime;
    public TimeSpan? duration;
    public int repetitions;
    public TimeSpan? offset;
    public TimeSpan? endOffset;
    public string conditions;
    public Dictionary<FrozenUserProperty, int> elements;

    public static SpecialOffer currentSpecialOffer;

    /// <summary>
    /// An empty id gives a blank offer. A non-empty id loads that id's stored JSON, and id ends up
    /// null if loading fails.
    /// </summary>
    public SpecialOffer (string idToLoad = "")
    {
        if (String.IsNullOrEmpty(idToLoad))
        {
            id = null;
            priority = 0;
            inapp = null;
            name = null;
            bundle = null;
            price = 0;
            discount = null;
            initTime = null;
            duration = null;
            repetitions = 0;
            offset = null;
            endOffset = null;
            conditions = null;
            elements = null;
        }
        else
        {
            LoadFromPlayerPrefs(idToLoad);
        }
    }

    public string formattedPrice
    {
        get
        {
            // Uses the float's default ToString, so a price of 4.99 gives "$4.99".
            return "$" + price;
        }
    }

    public void SaveToPlayerPrefs()
    {
        Dictionary <string, object> dico = new Dictionary<string, object>();
        dico["id"] = id;
        dico["priority"] = priority;
        dico["inapp"] = inapp;
        dico["name"] = name;

        Dictionary<string, object> bundleDico = new Dictionary<string, object>();
        bundleDico["name"] = bundle.name;
        bundleDico["version"] = bundle.version;
        bundleDico["crc"] = bundle.crc;
        dico["bundle"] = bundleDico;

        dico["price"] = price;
        dico["discount"] = discount;
        // DateTime and TimeSpan use their default ToString and are read back with Parse. The round
        // trip relies on the same culture, and the default DateTime format drops fractions of a
        // second.
        dico["initTime"] = initTime.HasValue ? initTime.ToString() : String.Empty;
        dico["duration"] = duration.HasValue ? duration.ToString() : String.Empty;
        dico["repetitions"] = repetitions;
        dico["offset"] = offset.HasValue ? offset.ToString() : String.Empty;
        dico["endOffset"] = endOffset.HasValue ? endOffset.ToString() : String.Empty;
        dico["conditions"] = conditions;

        dico["elements"] = new List<string>();
        string format;
        foreach (KeyValuePair<FrozenUserProperty, int> element in elements)
        {
            format = element.Key.ToString() + "_" + element.Value.ToString();
            (dico["elements"] as List<string>).Add(format);
        }

        // The offer is stored under its own id as the key, so id must be non-null. bundle and
        // elements must also be non-null, or this throws before saving.
        PlayerPrefs.SetString(id, Json.Serialize(dico));
    }

    void LoadFromPlayerPrefs(string idToLoad)
    {
        try
        {
            // MiniJSON returns integers as long and fractions as double, hence the double casts
            // below. Any missing key, bad format or parse error falls into the catch.
            Dictionary<string, object> dico = Json.Deserialize(PlayerPrefs.GetString(idToLoad)) as Dictionary<string, object>;
            id = dico["id"] as string;
            priority = (int) (long) dico["priority"];
            inapp = dico["inapp"] as string;
            name = dico["name"] as string;

            Dictionary<string, object> bundleDico = dico["bundle"] as Dictionary<string, object>;
            bundle = new AssetBundleInfo();
            bundle.order = 0;
            bundle.name = bundleDico["name"] as string;
            bundle.version = (int) (long) bundleDico["version"];
            bundle.crc = (uint) (long) bundleDico["crc"];

            price = (float) Convert.ToDouble(dico["price"]);
            discount = dico["discount"] as string;
            if (!String.IsNullOrEmpty(dico["initTime"] as string))
            {
                initTime = DateTime.Parse(dico["initTime"] as string);
            }
            else
            {
                initTime = null;
            }
            if (!String.IsNullOrEmpty(dico["duration"] as string))
            {
                duration = TimeSpan.Parse(dico["duration"] as string);
            }
            else
            {
                duration = null;
            }
            repetitions = (int) (long) dico["repetitions"];
            if (!String.IsNullOrEmpty(dico["offset"] as string))
            {
                offset = TimeSpan.Parse(dico["offset"] as string);
            }
            else
            {
                offset = null;
            }
            if (!String.IsNullOrEmpty(dico["endOffset"] as string))
            {
                endOffset = TimeSpan.Parse(dico["endOffset"] as string);
            }
            else
            {
                endOffset = null;
            }
            conditions = dico["conditions"] as string;
            elements = new Dictionary<FrozenUserProperty, int>();
            foreach (string element in (dico["elements"] as List<object>))
            {
                // Each element is stored as "EnumName_Value". An enum name containing '_' would
                // split at the wrong place and fail Enum.Parse.
                string[] splitFormat = element.Split("_".ToCharArray()[0]);
                string key = splitFormat[0];
                int value = int.Parse(splitFormat[1]);
                elements.Add((FrozenUserProperty) Enum.Parse(typeof (FrozenUserProperty), key), value);
            }
        }
        catch (Exception e)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError ("Error loading special offer from playerprefs: " + e.Message);
            }
            // Only id is reset on failure. Fields read before the error keep their values, and
            // later fields stay at their defaults.
            id = null;
        }
    }

    /// <summary>
    /// End = start + duration × (repetitions + 1), plus offset × repetitions when repetitions &gt;
    /// 0 and offset is set. For example, a 2h duration, 2 repetitions and a 30m offset end 6h + 1h
    /// = 7h after the start. Returns null when duration is null, and callers treat that as never
    /// ending.
    /// </summary>
    public DateTime? GetEndTime()
    {
        TimeSpan timeSpan = new TimeSpan();
        if (duration.HasValue)
        {
            for (int i = 0; i < repetitions + 1; i++)
            {
                timeSpan = timeSpan.Add(duration.Value);
            }
        }
        else
        {
            return null;
        }

        DateTime? endTime = null;
        // The start is taken from initTime first, then the stored "<id>InitTime" key, then server
        // now. With server now the end always lies a full span ahead, so such an offer cannot time
        // out until an InitTime key is stored.
        if (initTime.HasValue)
        {
            endTime = initTime.Value.Add(timeSpan);
        }
        else if (PlayerPrefs.HasKey(id + "InitTime"))
        {
            endTime = DateTime.Parse(PlayerPrefs.GetString(id + "InitTime")).Add(timeSpan);
        }
        else
        {
            endTime = AppConfig.Instance.NowDateFromServer.Add(timeSpan);
        }
        if (repetitions > 0 && offset.HasValue)
        {
            timeSpan = new TimeSpan();
            for (int i = 0; i < repetitions; i++)
            {
                timeSpan = timeSpan.Add(offset.Value);
            }
            endTime = endTime.Value.Add(timeSpan);
        }
        return endTime;
    }

    public DateTime? GetEndTimePlusOffset()
    {
        DateTime? result = null;
        // endOffset only pushes the end later. A null endOffset adds nothing, and a null end time
        // stays null.
        if (GetEndTime().HasValue)
        {
            result = GetEndTime().Value.Add(endOffset.HasValue ? endOffset.Value : TimeSpan.Zero);
        }
        return result;
    }

    public bool ContinueBeingValid()
    {
        if (!AppConfig.Instance.SpecialOffersActive) return false;

        bool continueBeingValid = true;

        // The timed-out record is written only for offers without a fixed initTime, whose end
        // depends on the stored start. It is written before the remaining checks run, and each
        // later check runs only while the offer is still valid.
        continueBeingValid = !GetEndTime().HasValue || GetEndTime().Value.CompareTo(AppConfig.Instance.NowDateFromServer) > 0; // Not timed out
        if (!continueBeingValid && !initTime.HasValue)
        {
            SaveTimedOutSpecialOffer();
        }
        if (continueBeingValid) continueBeingValid = String.IsNullOrEmpty(conditions) || BusinessRules.Instance.CheckCondition(conditions, null);
        if (continueBeingValid) continueBeingValid = !initTime.HasValue || !(initTime.Value.CompareTo(AppConfig.Instance.NowDateFromServer) > 0); // Surpassed initTime
        // A failed load leaves id null, so a corrupt stored offer ends up invalid here.
        if (continueBeingValid) continueBeingValid = !String.IsNullOrEmpty(id); // Not deleted

        return continueBeingValid;
    }

    void SaveTimedOutSpecialOffer()
    {
        // Entries are appended on every call with no de-duplication, so the stored string grows
        // each time an offer is recorded.
        string timedOutOffers = PlayerPrefs.GetString("TimedOutSpecialOffers", String.Empty) + SaveManager.Instance.User.FBUserID + "-" + id + ";";
        PlayerPrefs.SetString("TimedOutSpecialOffers", timedOutOffers);
    }

    public override string ToString ()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(id + " ");
        sb.Append(priority + " ");
        sb.Append(inapp + " ");
        sb.Append(name + " ");
        sb.Append(bundle.name + " ");
        sb.Append(price + " ");
        sb.Append(formattedPrice + " ");
        sb.Append(discount + " ");

        if (initTime != null)
        {
            sb.Append (initTime + " ");
        }
        else
        {
            sb.Append ("no_initTime ");
        }

        if (duration != null)
        {
            sb.Append (duration + " ");
        }
        else
        {
            sb.Append ("infinite ");
        }
        sb.Append (repetitions + " ");

        if (offset != null)
        {
            sb.Append (offset + " ");
        }
        else
        {
            sb.Append (TimeSpan.Zero + " ");
        }

        if (endOffset != null)
        {
            sb.Append (endOffset + " ");
        }
        else
        {
            sb.Append (TimeSpan.Zero + " ");
        }

        if (!String.IsNullOrEmpty(conditions))
        {
            sb.Append (conditions + " ");
        }
        else
        {
            sb.Append ("no_conditions ");
        }

        sb.Append('{');
        foreach (FrozenUserProperty feature in elements.Keys)
        {
            sb.Append (" " + feature + " " + elements[feature]);
        }
        sb.Append(" }");

        return sb.ToString();
    }

    public override bool Equals(object obj)
    {
        bool r = obj is SpecialOffer && ((SpecialOffer) obj).id == id &&
                                        ((SpecialOffer) obj).priority == priority &&
                                        ((SpecialOffer) obj).inapp == inapp &&
                                        ((SpecialOffer) obj).name == name &&
                                        ((SpecialOffer) obj).bundle == bundle &&
                                        ((SpecialOffer) obj).price == price &&
                                        ((SpecialOffer) obj).discount == discount &&
                                        ((SpecialOffer) obj).initTime == initTime &&
                                        ((SpecialOffer) obj).duration == duration &&
                                        ((SpecialOffer) obj).repetitions == repetitions &&
                                        ((SpecialOffer) obj).offset == offset &&
                                        ((SpecialOffer) obj).endOffset == endOffset &&
                                        ((SpecialOffer) obj).conditions == conditions;

        if (r)
        {
            foreach (FrozenUserProperty feature in elements.Keys)
            {
                if (!((SpecialOffer) obj).elements.ContainsKey(feature) || ((SpecialOffer) obj).elements[feature] != elements[feature])
                {
                    return false;
                }
            }
        }

        return r;
    }

    public override int GetHashCode()
    {
        // Offers that are equal share an id, which keeps this consistent with Equals. A null id
        // throws here.
        return id.GetHashCode();
    }

    #region Static Methods

    /// <summary>
    /// Filters in order: excluded ids, purchased, failing conditions, not yet started, overlapping
    /// the current offer, recorded as timed out, and already ended. It then picks by priority and
    /// returns null as soon as no candidate is left.
    /// </summary>
    public static SpecialOffer SelectSpecialOffer(string[] excludedArray = null)
    {
        if (AppConfig.Instance.SpecialOffers.Count == 0) return null;

        // Start with all the availables special offers
        List<SpecialOffer> bestOffers = new List<SpecialOffer>(AppConfig.Instance.SpecialOffers);
        // Remove excluded ids
        if (excludedArray != null && excludedArray.Length > 0)
        {
            for (int i = 0; i < excludedArray.Length; i++)
            {
                for (int j = bestOffers.Count -1; j >= 0; j--)
                {
                    // Ids match regardless of case in every filter below.
                    if (String.Compare(bestOffers[j].id, excludedArray[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bestOffers.RemoveAt(j);
                    }
                }
            }

            if (bestOffers.Count == 0) return null;
        }
        // Remove any special offer that has been purchased
        Dictionary<string, List<string>> purchasedOffers = GetPurchasedSpecialOffers();
        if (purchasedOffers.Count > 0)
        {
            foreach (KeyValuePair<string, List<string>> po in purchasedOffers)
            {
                // Only the current user's entry is used. The loop stops after it, even if that
                // entry removed nothing.
                if (String.Compare(po.Key, SaveManager.Instance.User.FBUserID, StringComparison.OrdinalIgnoreCase) != 0) continue;
                for (int j = po.Value.Count - 1; j >= 0 ; j--)
                {
                    for (int i = bestOffers.Count - 1; i >= 0; i--)
                    {
                        if (String.Compare(po.Value[j], bestOffers[i].id, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            bestOffers.RemoveAt(i);
                        }
                        if (bestOffers.Count == 0) return null;
                    }
                }
                break;
            }
        }
        // Remove special offers that don't meet their conditions
        for (int i = bestOffers.Count - 1; i >= 0; i--)
        {
            if (!String.IsNullOrEmpty(bestOffers[i].conditions) && !BusinessRules.Instance.CheckCondition(bestOffers[i].conditions, null))
            {
                bestOffers.RemoveAt(i);
            }
        }
        if (bestOffers.Count == 0) return null;
        // Remove any special offer that has "init_time" higher than now
        DateTime now = AppConfig.Instance.NowDateFromServer;
        for (int i = bestOffers.Count - 1; i >= 0; i--)
        {
            if (bestOffers[i].initTime != null)
            {
                // An initTime equal to now still counts as started.
                if (bestOffers[i].initTime.Value.CompareTo(now) > 0)
                {
                    bestOffers.RemoveAt(i);
                }
            }
        }
        if (bestOffers.Count == 0) return null;
        // Remove any special offer that has "init_time" lower than the endtime of the current special offer
        if (currentSpecialOffer != null)
        {
            if (currentSpecialOffer.GetEndTimePlusOffset() != null)
            {
                DateTime endTime = currentSpecialOffer.GetEndTimePlusOffset().Value;
                for (int i = bestOffers.Count - 1; i >= 0; i--)
                {
                    if (bestOffers[i].initTime != null)
                    {
                        if (bestOffers[i].initTime.Value.CompareTo(endTime) < 0)
                        {
                            bestOffers.RemoveAt(i);
                        }
                    }
                }
                if (bestOffers.Count == 0) return null;
            }
        }
        // Remove any special offer that has timed out
        Dictionary<string, List<string>> timedOutOffers = GetTimedOutSpecialOffers();
        if (timedOutOffers.Count > 0)
        {
            bool removeOffer = false;
            for (int i = bestOffers.Count - 1; i >= 0; i--)
            {
                removeOffer = false;
                foreach (KeyValuePair<string, List<string>> toffObj in timedOutOffers)
                {
                    if (String.Compare(toffObj.Key, SaveManager.Instance.User.FBUserID, StringComparison.OrdinalIgnoreCase) != 0) continue;

                    for (int j = toffObj.Value.Count - 1; j >= 0; j--)
                    {
                        if (String.Compare(toffObj.Value[j], bestOffers[i].id, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Walking backwards lets the removal at i leave lower indices
                            // untouched for the next pass.
                            bestOffers.RemoveAt(i);
                            if (bestOffers.Count == 0) return null;
                            removeOffer = true;
                            break;
                        }
                    }
                    if (removeOffer) break;
                }
            }
        }
        // Remove any special offer that if you add the duration, has already timed out
        DateTime? endTimeOffer;
        for (int i = bestOffers.Count - 1; i >= 0; i--)
        {
            endTimeOffer = bestOffers[i].GetEndTime();
            if (endTimeOffer != null)
            {
                // An end equal to now counts as ended, matching ContinueBeingValid's strict "later
                // than now" test.
                if (endTimeOffer.Value.CompareTo(now) <= 0)
                {
                    bestOffers.RemoveAt(i);
                    endTimeOffer = null;
                }
            }
            if (bestOffers.Count == 0) return null;
        }
        // Select Special Offer Based on priority within the remaining ones
        SpecialOffer so = null;
        if (bestOffers.Count > 0)
        {
            for (int i = 0; i < bestOffers.Count; i++)
            {
                // A candidate must beat the current offer's priority to be picked at all. After
                // that, only a strictly higher priority replaces it, so on a tie the earliest
                // offer in the list wins. Returns null when nothing outranks the current offer.
                if (so != null)
                {
                    if (bestOffers[i].priority > so.priority)
                    {
                        so = bestOffers[i];
                    }
                }
                else if (currentSpecialOffer != null)
                {
                    if (bestOffers[i].priority > currentSpecialOffer.priority)
                    {
                        so = bestOffers[i];
                    }
                }
                else so = bestOffers[i];
            }
        }

        return so;
    }

    public static void SaveCurrentSpecialOffer(SpecialOffer specialOffer)
    {
        // A null offer or an empty id clears only the in-memory current offer and leaves stored
        // keys untouched.
        if (specialOffer != null && !String.IsNullOrEmpty(specialOffer.id))
        {
            PlayerPrefs.SetString("CurrentSpecialOffer", specialOffer.id);
            PlayerPrefs.DeleteKey("SpecialOfferPopupShowed");
            specialOffer.SaveToPlayerPrefs();

            // Every save rewrites "<id>InitTime", so saving an offer without initTime again
            // restarts its timer from server now.
            string initTime = specialOffer.initTime.HasValue ? specialOffer.initTime.ToString() : AppConfig.Instance.NowDateFromServer.ToString();
            PlayerPrefs.SetString(specialOffer.id + "InitTime", initTime);

            currentSpecialOffer = specialOffer;
        }
        else
        {
            currentSpecialOffer = null;
        }
    }

    public static void DeleteCurrentSpecialOffer(string specialOfferId)
    {
        PlayerPrefs.DeleteKey("CurrentSpecialOffer");
        if (!String.IsNullOrEmpty(specialOfferId))
        {
            PlayerPrefs.DeleteKey(specialOfferId);
        }
        // This also runs for a null or empty id, in which case it deletes the bare "InitTime" key.
        PlayerPrefs.DeleteKey(specialOfferId + "InitTime");

        currentSpecialOffer = null;
    }

    public static void ResetSpecialOffer()
    {
        if (PlayerPrefs.HasKey("CurrentSpecialOffer"))
        {
            DeleteCurrentSpecialOffer(PlayerPrefs.GetString("CurrentSpecialOffer"));
            // The map button is only updated when the map scene is active and its controller
            // exists.
            if (String.Compare (AppConfig.MAP_SCENE, SceneManager.GetActiveScene().name, StringComparison.OrdinalIgnoreCase) == 0 && MapUIController.Instance != null)
            {
                MapUIController.Instance.menuController.ShowSpecialOfferButton(false, null);
            }
        }
    }

    public static void SavePurchasedSpecialOffer(SpecialOffer specialOffer)
    {
        string purchasedOffers = PlayerPrefs.GetString("PurchasedSpecialOffers", String.Empty) + SaveManager.Instance.User.FBUserID + "-" + specialOffer.id + ";";
        PlayerPrefs.SetString("PurchasedSpecialOffers", purchasedOffers);
    }

    /// <summary>
    /// Returns user id to the list of purchased offer ids. Empty segments and malformed entries are
    /// skipped.
    /// </summary>
    public static Dictionary<string, List<string>> GetPurchasedSpecialOffers()
    {
        Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
        string value = PlayerPrefs.GetString("PurchasedSpecialOffers", String.Empty);
        if (!String.IsNullOrEmpty(value))
        {
            string[] purchasedOffers = value.Split(new char[1] {';'});
            if (purchasedOffers != null && purchasedOffers.Length > 0)
            {
                string[] splittedOffer = null;
                for (int i = 0; i < purchasedOffers.Length; i++)
                {
                    if (String.IsNullOrEmpty(purchasedOffers[i])) continue;
                    // Entries have the form "user-id;". Only the first two '-' parts are kept, so
                    // a user or offer id containing '-' is read back cut at its first '-'.
                    // Repeated entries for the same offer are all added.
                    splittedOffer = purchasedOffers[i].Split(new char[1]{'-'});
                    if (splittedOffer != null && splittedOffer.Length >= 2 && !String.IsNullOrEmpty(splittedOffer[0]) && !String.IsNullOrEmpty(splittedOffer[1]))
                    {
                        if (!result.ContainsKey(splittedOffer[0]))
                        {
                            result[splittedOffer[0]] = new List<string>() { splittedOffer[1] };
                        }
                        else
                        {
                            result[splittedOffer[0]].Add(splittedOffer[1]);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same format and parsing as the purchased list, read from "TimedOutSpecialOffers".
    /// </summary>
    public static Dictionary<string, List<string>> GetTimedOutSpecialOffers()
    {
        Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
        string value = PlayerPrefs.GetString("TimedOutSpecialOffers", String.Empty);
        if (!String.IsNullOrEmpty(value))
        {
            string[] timedoutOffers = value.Split(new char[1] {';'});
            if (timedoutOffers != null && timedoutOffers.Length > 0)
            {
                string[] splittedOffer = null;
                for (int i = 0; i < timedoutOffers.Length; i++)
                {
                    if (String.IsNullOrEmpty(timedoutOffers[i])) continue;
                    splittedOffer = timedoutOffers[i].Split(new char[1]{'-'});
                    if (splittedOffer != null && splittedOffer.Length >= 2 && !String.IsNullOrEmpty(splittedOffer[0]) && !String.IsNullOrEmpty(splittedOffer[1]))
                    {
                        if (!result.ContainsKey(splittedOffer[0]))
                        {
                            result[splittedOffer[0]] = new List<string>() { splittedOffer[1] };
                        }
                        else
                        {
                            result[splittedOffer[0]].Add(splittedOffer[1]);
                        }
                    }
                }
            }
        }
        return result;
    }
    #endregion
}
