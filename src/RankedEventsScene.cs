using UnityEngine;

/// <summary>
/// Tool scene listing the ranked events of the events file, one EventListElement each (id, dates,
/// leagues the main branch spans), where the local state the player keeps for an event can be wiped.
/// </summary>
public class RankedEventsScene : MonoBehaviour
{
	public EventListElement eventListElement;
	public Transform eventsList;

	void Start()
	{
		foreach (EventFFF2 ev in Singleton<EventsManager>.Instance.Events)
		{
			RankedEvent rankedEvent = ev as RankedEvent;
			if (rankedEvent == null)
				continue;
			EventListElement element = Instantiate(eventListElement, eventsList);
			element.rankedEventScene = this;
			element.EventID = rankedEvent.id;
			element.initTime.text = rankedEvent.initTime.ToString();
			element.endTime.text = rankedEvent.EndTime.ToString();
			element.maxLeagues.text = Mathf.CeilToInt(Level.levelsInMainBranch / (float)rankedEvent.levelsPerLeague).ToString();
		}
	}

	/// <summary>
	/// Forgets the player's points, id, group, league and played flag for the event, as if never
	/// joined, and picks the running events again.
	/// </summary>
	public void CleanEvent(string eventID)
	{
		foreach (string key in new[] { "rankedEvent_points_", "rankedEvent_userID_", "rankedEvent_group_", "rankedEvent_league_", "REPlayed_" })
			PlayerPrefs.DeleteKey(key + eventID);
		Singleton<EventsManager>.Instance.RefreshEvents();
	}
}
