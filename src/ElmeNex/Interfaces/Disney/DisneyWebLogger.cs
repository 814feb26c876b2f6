/*
 * Builds tracking query URLs for the web build. LogInfo assembles BaseURL with the app, tag, user
 * and locale fields and then appends an event-specific query fragment. The two overridden hooks
 * and AppStart supply those fragments. The TrackURL setter takes a landing URL, drops the "params"
 * key from its query, rebuilds the query on FacebookUrl, quotes it and URL-escapes it for
 * embedding. DoWWWRequest does not send anything and only raises OnLogOK, while the WWWRequest
 * callbacks format success and error reports for the events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeNex;
using ElmeNex.Engine;
using ElmeNex.Engine.Network;
using ElmeNex.Interfaces;

namespace ElmeNex.Interfaces.Disney
{
	[RequireComponent (typeof(AnalyticsManager))]
	public class DisneyWebLogger : DisneyBaseLogger {

		public delegate void LogStart(string url);
		public event LogStart OnLogStart;
		
		public delegate void LogOK(string response);
		public event LogOK OnLogOK;
		
		public delegate void LogError(string error);
		public event LogError OnLogError;

		/// <summary>
		/// BaseURL must end in "?" (or "&amp;"), because LogInfo appends "app=..." directly after
		/// it.
		/// </summary>
		public string BaseURL = "https://log.analytics.example/cp?";
		public string FacebookUrl = "https://apps.facebook.com/frozenbreaktheice";
		public string App = "frozenbreaktheice";
		public string NetworkPlatform = "f";
		public string Platform = "f";
		public string UserId = "-1";
		public string AppLocale = string.Empty;
		public string ForceAppLocale = "en_US";
		
		private string _sessionId;
		private string _browserId;

		// parampass is always different -- if kept all other params are same
		private string[] excludeKeys = new string[]{"params"};
		
		/// <summary>
		/// A static reference that OnDestroy sets back to null.
		/// </summary>
		static public DisneyWebLogger instance;
		
		private string _trackURL;
		public string TrackURL
		{
			get { return _trackURL; }
			// Parses the query of an absolute URL into a dictionary. new Uri throws on null or
			// relative input, and only the first value of a repeated key is kept.
			set 
			{
				if (Debug.isDebugBuild)
				{
					Debug.Log("DisneyWebLogger, _trackURL: " + value);
				}

				Uri myUri = new Uri(value);
				// Splitting on '=' drops empty pieces. So "a=b=c" keeps "b=c" as the value, "k"
				// alone gets an empty value, and "a==b" yields "b".
				var dict = myUri.Query.TrimStart('?').Split(new char[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(kvp => kvp.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).GroupBy(kvp => kvp[0]).Select(g => g.First())
						.ToDictionary(kvp => kvp[0], kvp => kvp.Length > 2 ? string.Join("=", kvp, 1, kvp.Length - 1) : kvp.Length > 1 ? kvp[1] : string.Empty);

				string formattedUrl = string.Empty;
				// Rebuilds the query in dictionary enumeration order and skips excluded keys. For
				// example, "?ref=ad&params=9&k=1" becomes "ref=ad&k=1".
				foreach(KeyValuePair<string, string> kvp in dict)
				{
					if(excludeKeys.Contains(kvp.Key))
					{
						continue;
					}
					
					if(formattedUrl.Length > 0)
					{
						formattedUrl += "&";
					}
					
					formattedUrl += string.Format("{0}={1}", kvp.Key, kvp.Value);
					
				}
				
				// If nothing is left after filtering, the bare FacebookUrl is used with no "?".
				if(string.IsNullOrEmpty(formattedUrl))
				{
					_trackURL = FacebookUrl;
				}
				else
				{
					_trackURL = string.Format("{0}?{1}", FacebookUrl, formattedUrl);
				}
				
				// Keep a logging string in quotes for copy pasta in logging analytics
				_trackURL = WWW.EscapeURL(string.Format("\"{0}\"", _trackURL));
				
				if (Debug.isDebugBuild)
				{
					Debug.Log("DisneyWebLogger, PROCESSED _trackURL: " + _trackURL);
				}
			}
		}
		
		void Awake () {
			Destroy(this);
		}
		
		/// <summary>
		/// Debug builds send under "qa_" plus the app name, for example "qa_frozenbreaktheice".
		/// </summary>
		void Start()
		{
			if (Debug.isDebugBuild)
			{
				this.App = string.Format("qa_{0}", this.App);
			}
		}
		
		void OnDestroy()
		{
			instance = null;
		}
		
		/// <summary>
		/// Logs a clicked_link event, where isNewUser becomes 1 or 0. track_url is added only after
		/// TrackURL has been set, because an unset getter returns null. Registration with the
		/// manager happens after this event.
		/// </summary>
		public void AppStart(bool isNewUser)
		{
			if (string.IsNullOrEmpty(TrackURL))
			{
				LogInfo("clicked_link", string.Format("tracking_code=none&is_new_user={0}&ref_id=0&send_timestamp={1}&ref_source=unknown&transaction_id={2}&browser_id={3}", isNewUser ? 1 : 0, getTimeStamp(), _sessionId, _browserId));
			}
			else
			{
				LogInfo("clicked_link", string.Format("tracking_code=none&is_new_user={0}&ref_id=0&send_timestamp={1}&ref_source=unknown&track_url={2}&transaction_id={3}&browser_id={4}", isNewUser ? 1 : 0, getTimeStamp(), TrackURL, _sessionId, _browserId));
			}
			
			InitializeManager ();
		}

		#region WRAPPER
		protected override void LogGameAction (string context, string action, string message){
			LogInfo("game_action", string.Format("action={0}&context={1}&message={2}&transaction_id={3}&browser_id={4}", WWW.EscapeURL(action ?? string.Empty), WWW.EscapeURL(context ?? string.Empty), WWW.EscapeURL(message ?? string.Empty), _sessionId, _browserId));
		}

		protected override void LogSpendMoney (string currency, string amount, string type, string source, string subType, string level){
			LogInfo("money", string.Format("currency={0}&amount={1}&type={2}&source={3}&level={4}", currency, amount, type, source, level));
		}
		#endregion
		
		private void LogInfo(string tag, string data)
		{	
			// Validate Data
			if(string.IsNullOrEmpty(UserId))
			{
				Debug.LogWarning("UserId not set");
				UserId = "-1";
			}
			
			if(string.IsNullOrEmpty(ForceAppLocale) && string.IsNullOrEmpty(AppLocale))
			{
				Debug.LogWarning("AppLocale not set");
			}
			
			// A non-empty ForceAppLocale always wins over AppLocale. Its "en_US" default means
			// AppLocale is used only if it is cleared.
			string usedAppLocale = string.IsNullOrEmpty(ForceAppLocale) ? AppLocale : ForceAppLocale;
			
			// Setup URL
			string url = string.Format("{0}app={1}&tag={2}&user_id={3}&app_locale={4}&network={5}&view_network={6}&{7}", 
			                           BaseURL, this.App, tag, UserId, usedAppLocale, NetworkPlatform, this.Platform, data);
			
			// Do Request
			DoWWWRequest(url);
			
			// Log it for debugging
			if (Debug.isDebugBuild)
			{
				Debug.LogWarning(string.Format("Sending Log - {0}", url));
			}
			else
			{
				Debug.Log(string.Format("Sending Log - {0}", url));
			}
		}
		
		/// <summary>
		/// No request is issued: the only effect is that OnLogOK is raised with a fixed message, if
		/// anyone is subscribed.
		/// </summary>
		private void DoWWWRequest(string url)
		{
			if(OnLogOK != null) { OnLogOK(string.Format("OnFinishedWWWRequest: Faked! Not on WebPlayer")); }
		}
		
		private void OnFinishedWWWRequest(WWWRequest sender)
		{
			// The handler removes itself first, so each request reports only once.
			sender.OnFinishedRequest -= OnFinishedWWWRequest;
			
			if(sender.HasFinishedOk)
			{
				RaiseOnLogOk(sender);
			}
			else
			{
				RaiseOnLogError(sender);
			}
		}
		
		private void RaiseOnLogStart(WWWRequest sender)
		{
			if(OnLogStart != null) { OnLogStart(string.Format("OnStartedWWWRequest: url: {0}", sender.URL)); }
		}
		
		private void RaiseOnLogOk(WWWRequest sender)
		{
			if(OnLogOK != null) { OnLogOK(string.Format("OnFinishedWWWRequest: ok download from: {0}\nHeaders: {1}\nResponse: {2}", sender.URL, GetHeaders(sender), sender.Response.text)); }
		}
		
		private void RaiseOnLogError(WWWRequest sender)
		{
			if(OnLogError != null) { OnLogError(string.Format("OnFinishedWWWRequest: failed download from: {0}\nHeaders: {1}\nError: {2}", sender.URL, GetHeaders(sender), sender.Response.error)); }
			else { Debug.LogWarning(string.Format("OnFinishedWWWRequest: failed download from: {0}\nHeaders: {1}\nError: {2}", sender.URL, GetHeaders(sender), sender.Response.error)); }
		}
		
		private string GetHeaders(WWWRequest sender)
		{
			string headersString = string.Empty;
			foreach(KeyValuePair<string, string> kvp in sender.Response.responseHeaders)
			{
				headersString += string.Format("{0}={1}\n", kvp.Key, kvp.Value);
			}
			return headersString;
		}
		
		/// <summary>
		/// Returns whole seconds since 1970-01-01, built from the TimeSpan parts. For example, 1
		/// day, 2 h, 3 min and 4 s gives ((1*24+2)*60+3)*60+4 = 93784.
		/// </summary>
		private static string getTimeStamp()
		{
			DateTime dtNow = DateTime.UtcNow;
			DateTime result2 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TimeSpan result = dtNow.Subtract(result2);
			
			return ((long)(((result.Days * 24 + result.Hours) * 60 + result.Minutes) * 60 + result.Seconds)).ToString();
		}
	}
}
