// Stand-in for the DMO analytics SDK: each event is written with Debug.Log as its name and MiniJSON payload.
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Disney.DMOAnalytics
{
	public class DMOAnalytics
	{
		public static DMOAnalytics SharedAnalytics { get; } = new DMOAnalytics();

		public void initWithAnalyticsKeySerect(MonoBehaviour gameObject, string key, string secret)
		{
		}

		public void LogAppStart() => Log("app_start", null);

		public void LogAppBackground() => Log("app_background", null);

		public void LogAppForeground() => Log("app_foreground", null);

		public void LogAppEnd() => Log("app_end", null);

		public void LogAnalyticsEventWithContext(string eventName, Dictionary<string, object> data) => Log(eventName, data);

		public void LogGameAction(Dictionary<string, object> data) => Log("game_action", data);

		static void Log(string eventName, Dictionary<string, object> data)
		{
			Debug.Log("[DMOAnalytics] " + eventName + (data != null ? " " + Json.Serialize(data) : ""));
		}
	}
}
