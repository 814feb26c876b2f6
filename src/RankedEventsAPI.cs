using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client of the ranked-events server. Registering and scoring are JSON POSTs to URL_BACKEND_RE
/// through BackendManager; the rankings are read from the score files under URL_FILES_RE, one
/// file per groupsPerFile groups of a league: {"&lt;group&gt;": ["userId:points", ...], ...}.
/// </summary>
public class RankedEventsAPI : Singleton<RankedEventsAPI>
{
	public static string URL_BACKEND_RE = "http://127.0.0.1:8089/re/";
	public static string URL_FILES_RE = "http://127.0.0.1:8089/re/files/";

	/// <summary>
	/// Puts the user with their first points into a group of the event's league that has fewer than
	/// maxGroupItems members (a new one when all are full) and answers the group, -1 on error.
	/// </summary>
	public void RankedEventRegisterUser(string user, string eventId, int league, int points, int maxGroupItems, Action<BackendResponse.BackendErrorResponse, int> callback)
	{
		Dictionary<string, object> body = Body(user, eventId, league);
		body["points"] = points;
		body["maxGroupItems"] = maxGroupItems;
		Singleton<BackendManager>.Instance.Send(URL_BACKEND_RE + "register", body, response => callback(response.Error, response.Error == null ? (int)(long)response.Success.Dict["group"] : -1));
	}

	/// <summary>
	/// Adds score to the user's points in the group and answers the new total, -1 on error.
	/// </summary>
	public void RankedEventUpdateScore(string user, string eventId, int league, int group, int score, Action<BackendResponse.BackendErrorResponse, int> callback)
	{
		Dictionary<string, object> body = Body(user, eventId, league);
		body["group"] = group;
		body["score"] = score;
		Singleton<BackendManager>.Instance.Send(URL_BACKEND_RE + "score", body, response => callback(response.Error, response.Error == null ? (int)(long)response.Success.Dict["points"] : -1));
	}

	/// <summary>
	/// Answers the group's "userId:points" rows. The score file is read anew on every call, so the
	/// rows are always reloaded (true), whether or not the caller forces a reload.
	/// </summary>
	public void GetScores(string eventId, int league, int group, int groupsPerFile, Action<BackendResponse.BackendErrorResponse, string[], bool> callback, bool forceReload = false)
	{
		string url = URL_FILES_RE + eventId + "/" + league + "/" + group / Mathf.Max(1, groupsPerFile) + ".json?groups=" + Mathf.Max(1, groupsPerFile);
		Singleton<BackendManager>.Instance.Send(url, null, response =>
		{
			if (response.Error != null)
			{
				callback(response.Error, null, false);
				return;
			}
			object rows;
			List<string> ranking = new List<string>();
			if (response.Success.Dict.TryGetValue(group.ToString(), out rows))
			{
				foreach (object row in (List<object>)rows)
					ranking.Add(row.ToString());
			}
			callback(null, ranking.ToArray(), true);
		});
	}

	Dictionary<string, object> Body(string user, string eventId, int league)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["user"] = user;
		body["event"] = eventId;
		body["league"] = league;
		return body;
	}
}
