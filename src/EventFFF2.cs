using System;

/// <summary>
/// An event of the events file, filled by EventsManager from its entry: id, kind, dates, the
/// checkpoints with their prizes and the bundles holding its prefabs and scenes. Dates are read
/// against UTC or local time as utcTime says. With a duration, the event ends that long after
/// selectedTime, the moment this player first saw it running, instead of at endTime.
/// </summary>
public abstract class EventFFF2
{
	public string id;
	public EventFFF2Type type;
	public EventFFF2CheckPoint[] checkpoints = new EventFFF2CheckPoint[0];
	public DateTime initTime, endTime;
	public bool utcTime;
	public TimeSpan? duration;
	public DateTime? selectedTime;
	public AssetBundleInfo prefabsAssetBundle, scenesAssetBundle;

	public DateTime EndTime
	{
		get { return duration.HasValue && selectedTime.HasValue ? selectedTime.Value.Add(duration.Value) : endTime; }
	}

	/// <summary>
	/// NotStarted before initTime, Active until EndTime, Finished after.
	/// </summary>
	public virtual EventFFF2Status Status
	{
		get
		{
			DateTime now = utcTime ? Singleton<AppConfig>.Instance.UtcNowDateFromServer : Singleton<AppConfig>.Instance.NowDateFromServer;
			return now < initTime ? EventFFF2Status.NotStarted : now < EndTime ? EventFFF2Status.Active : EventFFF2Status.Finished;
		}
	}

	/// <summary>
	/// Fits the event to the current player; nothing to do unless the kind of event needs it.
	/// </summary>
	public virtual void Configure()
	{
	}

	/// <summary>
	/// Context of the event's analytics, e.g. "weekend_xmas".
	/// </summary>
	public string GetAnalyticsContext()
	{
		return type.ToString().ToLower() + "_" + id;
	}
}
