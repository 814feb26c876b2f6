using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using MiniJSON;
using ElmeNex.Engine.Network;

/// <summary>
/// Reads the events file: a JSON list of events, each with its "type" (Weekend, Progress or Ranked)
/// and the public fields of that class by name. It comes from AppConfig.EventsURL, else from the
/// last copy saved under persistentDataPath, else there are no events; EventsLoaded turns true in
/// every case. For the current player it picks the running event of each kind, sticking to the one
/// stored as being played, lists the finished ranked events whose prizes are pending, and queues
/// the bundles of all of them.
/// </summary>
public class EventsManager : Singleton<EventsManager>
{
	public WeekendEvent WeekendEvent { get; private set; }
	public ProgressEvent ProgressEvent { get; private set; }
	/// <summary>
	/// Null when no ranked event is running.
	/// </summary>
	public RankedEvent RankedEvent { get; private set; }
	/// <summary>
	/// Finished ranked events the player took part in whose prizes are still to be collected.
	/// </summary>
	public List<RankedEvent> rankedEventRewards = new List<RankedEvent>();
	public List<EventFFF2> Events { get; private set; } = new List<EventFFF2>();
	public bool EventsLoaded { get; private set; }

	string data;

	static string CachePath
	{
		get { return Application.persistentDataPath + "/EventsUpdated_" + BuildVersion.Version + ".dat"; }
	}

	public bool ShowRankedEventRewards
	{
		get { return rankedEventRewards.Count > 0; }
	}

	/// <summary>
	/// A weekend event shows its button while coming soon, or while running until it is completed.
	/// </summary>
	public bool CanShowWeekendEventButton
	{
		get { return WeekendEvent != null && (WeekendEvent.Status == EventFFF2Status.ComingSoon || WeekendEvent.Status == EventFFF2Status.Active && !WeekendEvent.EventCompleted); }
	}

	public bool CanShowRankedEventButton
	{
		get { return RankedEvent != null; }
	}

	public void LoadEvents()
	{
		WWWRequest request = WWWRequest.CreateNew(AppConfig.EventsURL + "Events.json", null, true, 5f);
		request.OnFinishedRequest += r =>
		{
			if (Load(r.Response.text))
				File.WriteAllText(CachePath, r.Response.text);
			else
				LoadCached(r);
		};
		request.OnErrorRequest += LoadCached;
		request.OnTimeOutRequest += LoadCached;
	}

	void LoadCached(WWWRequest request)
	{
		if (!File.Exists(CachePath) || !Load(File.ReadAllText(CachePath)))
			Load(null);
	}

	bool Load(string json)
	{
		data = json;
		EventsLoaded = true;
		try
		{
			RefreshEvents();
			return true;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Events file not read: " + e.Message);
			data = null;
			RefreshEvents();
			return false;
		}
	}

	/// <summary>
	/// Builds the events anew from the file for the current player (after a sign-in too) and picks
	/// the running ones.
	/// </summary>
	public void RefreshEvents()
	{
		Events = new List<EventFFF2>();
		rankedEventRewards.Clear();
		if (!string.IsNullOrEmpty(data))
		{
			foreach (object entry in (List<object>)Json.Deserialize(data))
			{
				Dictionary<string, object> d = (Dictionary<string, object>)entry;
				EventFFF2Type type = (EventFFF2Type)Enum.Parse(typeof(EventFFF2Type), (string)d["type"], true);
				EventFFF2 ev = Fill(type == EventFFF2Type.Weekend ? new WeekendEvent() : type == EventFFF2Type.Progress ? (EventFFF2)new ProgressEvent() : new RankedEvent(), d);
				SelectTime(ev);
				Events.Add(ev);
				RankedEvent ranked = ev as RankedEvent;
				object color;
				if (ranked != null && d.TryGetValue("color", out color))
					ranked.SetColor((string)color);
				if (ranked != null && ranked.played && ranked.Status == EventFFF2Status.Finished)
					rankedEventRewards.Add(ranked);
			}
		}
		WeekendEvent = (WeekendEvent)Select(EventFFF2Type.Weekend, s => s != EventFFF2Status.Inactive);
		ProgressEvent = (ProgressEvent)Select(EventFFF2Type.Progress, s => s == EventFFF2Status.Active);
		ResetRankedEvent();
		foreach (EventFFF2 ev in new List<EventFFF2>(rankedEventRewards) { WeekendEvent, ProgressEvent, RankedEvent })
		{
			if (ev != null)
			{
				Singleton<ABManager>.Instance.AddAssetBundle(ev.prefabsAssetBundle, false);
				Singleton<ABManager>.Instance.AddAssetBundle(ev.scenesAssetBundle, false);
			}
		}
	}

	/// <summary>
	/// Drops the ranked event the player is done with and takes the next one running, if any.
	/// </summary>
	public void ResetRankedEvent()
	{
		RankedEvent = (RankedEvent)Select(EventFFF2Type.Ranked, s => s == EventFFF2Status.Active || s == EventFFF2Status.ComingSoon);
	}

	/// <summary>
	/// The per-player prefs of the events, by the prefix that the player id completes, with their
	/// type ("string", "int" or "float").
	/// </summary>
	public Dictionary<string, string> GetPlayerPrefsKeys()
	{
		Dictionary<string, string> keys = new Dictionary<string, string>();
		foreach (EventFFF2Type type in Enum.GetValues(typeof(EventFFF2Type)))
			keys[type + "EventPlaying_"] = "string";
		foreach (EventFFF2 ev in Events)
		{
			keys[ev.id + "_progress_"] = "string";
			keys[ev.id + "_selectedTime_"] = "string";
		}
		return keys;
	}

	/// <summary>
	/// The running event of a kind: the one stored as being played if it still runs, else the first
	/// running one in the file, which is then stored.
	/// </summary>
	EventFFF2 Select(EventFFF2Type type, Predicate<EventFFF2Status> running)
	{
		string key = type + "EventPlaying_" + Singleton<SaveManager>.Instance.User.FBUserID;
		string playing = PlayerPrefs.GetString(key, string.Empty);
		EventFFF2 chosen = Events.Find(e => e.type == type && e.id == playing && running(e.Status)) ?? Events.Find(e => e.type == type && running(e.Status));
		PlayerPrefs.SetString(key, chosen != null ? chosen.id : string.Empty);
		return chosen;
	}

	/// <summary>
	/// An event with a duration runs that long from the moment this player first sees it between
	/// initTime and endTime; the moment is kept per player.
	/// </summary>
	void SelectTime(EventFFF2 ev)
	{
		if (!ev.duration.HasValue)
			return;
		string key = ev.id + "_selectedTime_" + Singleton<SaveManager>.Instance.User.FBUserID;
		DateTime now = ev.utcTime ? Singleton<AppConfig>.Instance.UtcNowDateFromServer : Singleton<AppConfig>.Instance.NowDateFromServer;
		if (!PlayerPrefs.HasKey(key) && now >= ev.initTime && now < ev.endTime)
			PlayerPrefs.SetString(key, now.ToString("o"));
		if (PlayerPrefs.HasKey(key))
			ev.selectedTime = DateTime.Parse(PlayerPrefs.GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	/// <summary>
	/// Sets each public field of target that a key of the entry names.
	/// </summary>
	static T Fill<T>(T target, Dictionary<string, object> entry)
	{
		foreach (KeyValuePair<string, object> kv in entry)
		{
			FieldInfo field = target.GetType().GetField(kv.Key);
			if (field != null)
				field.SetValue(target, Value(kv.Value, field.FieldType));
		}
		return target;
	}

	/// <summary>
	/// Dates and durations are invariant strings; a bundle is {name, version, crc} (the config's
	/// own object when it lists that name); prizes are {property: quantity}, all hidden when their
	/// checkpoint has "hidden": true; levels are keyed by scene name as in LevelsData.
	/// </summary>
	static object Value(object value, Type type)
	{
		type = Nullable.GetUnderlyingType(type) ?? type;
		Dictionary<string, object> d = value as Dictionary<string, object>;
		if (type == typeof(DateTime))
			return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		if (type == typeof(TimeSpan))
			return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
		if (type.IsEnum)
			return Enum.Parse(type, (string)value, true);
		if (type == typeof(AssetBundleInfo))
			return Singleton<ABManager>.Instance.GetAssetBundleInfo((string)d["name"]) ?? Fill(new AssetBundleInfo(), d);
		if (type == typeof(BackgroundConfig))
			return new BackgroundConfig(d);
		if (type == typeof(TreasureElement[]))
			return new Treasure(null, 0, 0, d, null).elements;
		if (type == typeof(EventFFF2CheckPoint))
		{
			EventFFF2CheckPoint checkPoint = Fill(new EventFFF2CheckPoint(), d);
			if (d.ContainsKey("hidden") && (bool)d["hidden"])
				foreach (TreasureElement prize in checkPoint.GetPrizes())
					prize.hidden = true;
			return checkPoint;
		}
		if (type == typeof(LevelData[]))
		{
			LevelData[] levels = new LevelData[d.Count];
			foreach (KeyValuePair<string, object> level in d)
			{
				LevelData levelData = Level.ParseLevelConfig(level.Key, (Dictionary<string, object>)level.Value);
				levelData.IsWeekendEvent = true;
				levels[levelData.number] = levelData;
			}
			return levels;
		}
		if (type.IsArray)
		{
			List<object> list = (List<object>)value;
			Array array = Array.CreateInstance(type.GetElementType(), list.Count);
			for (int i = 0; i < list.Count; i++)
				array.SetValue(Value(list[i], type.GetElementType()), i);
			return array;
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}
}
