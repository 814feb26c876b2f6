// Stand-in for the Facebook SDK for Unity: login signs in the user id set in PlayerPrefs or the environment (GAME_FB_USER), else is cancelled; Graph and request calls answer from what was recorded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum OGActionType
	{
		SEND,
		ASKFOR
	}

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult, IAppRequestResult
	{
		public Result(Dictionary<string, object> data, string error = null)
		{
			ResultDictionary = data;
			Error = error;
		}

		public string Error { get; }
		public IDictionary<string, object> ResultDictionary { get; }
		public bool Cancelled { get; set; }
		public Texture2D Texture { get; set; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; }
		public string UserId { get; }
		public DateTime ExpirationTime { get; }
		public IEnumerable<string> Permissions { get; }
	}

	// One app request as sent; To loses each recipient whose request is deleted.
	public class AppRequestRecord
	{
		public string RequestId, From, Message, Data, ObjectId;
		public OGActionType? ActionType;
		public List<string> To;
		public DateTime CreatedTime;
	}

	public class GraphCall
	{
		public string Query;
		public HttpMethod Method;
		public IDictionary<string, string> FormData;
	}

	public static class FB
	{
		public static readonly List<GraphCall> GraphCalls = new List<GraphCall>();
		public static readonly List<AppRequestRecord> SentRequests = new List<AppRequestRecord>();
		static long lastId;

		// Not the production id: the game runs against its development environment.
		public static string AppId => "0";
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			// Initialization completes at once and onHideUnity is never called; the real SDK runs
			// onInitComplete after its platform layer loads, and onHideUnity when its dialogs
			// cover the game.
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		/// <summary>
		/// Empty here; the real call logs an app activation event to Facebook.
		/// </summary>
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string id = PlayerPrefs.GetString("GAME_FB_USER");
			if (string.IsNullOrEmpty(id))
			{
				id = Environment.GetEnvironmentVariable("GAME_FB_USER");
			}
			if (string.IsNullOrEmpty(id))
			{
				callback?.Invoke(Cancel());
				return;
			}
			AccessToken old = AccessToken.CurrentAccessToken;
			// Every asked permission is granted and added to those of a token already held for the
			// same id; the real login dialog can let the user decline some.
			List<string> granted = (old != null && old.UserId == id ? old.Permissions : new string[0]).Union(permissions ?? new string[0]).ToList();
			AccessToken token = AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), id, DateTime.UtcNow.AddDays(60), granted);
			callback?.Invoke(new Result(new Dictionary<string, object>
			{
				{ "user_id", id },
				{ "access_token", token.TokenString },
				{ "granted_permissions", string.Join(",", granted) },
				{ "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds() }
			}));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			GraphCalls.Add(new GraphCall { Query = query, Method = method, FormData = formData });
			AccessToken token = AccessToken.CurrentAccessToken;
			string path = query.Split('?')[0].Trim('/');
			Result result;
			if (token == null)
			{
				result = new Result(null, "An active access token must be used to query information about the current user.");
			}
			else if (method == HttpMethod.DELETE)
			{
				result = Delete(path) ? new Result(new Dictionary<string, object> { { "success", true } }) : new Result(null, "Unsupported delete request.");
			}
			else if (method == HttpMethod.POST)
			{
				// Any POST succeeds with a fresh id, whatever the path or form data; the real
				// Graph API checks the call and can answer with an error.
				result = new Result(new Dictionary<string, object> { { "id", NewId() } });
			}
			else if (path == "me" || path == token.UserId)
			{
				result = new Result(User(token.UserId, true));
			}
			else if (path == "me/apprequests" || path == token.UserId + "/apprequests")
			{
				result = new Result(Data(SentRequests.Where(r => r.To.Contains(token.UserId)).Select(r => (object)Request(r, token.UserId)).ToList()));
			}
			else
			{
				// Other GET paths give an empty data list, and no result here carries a Texture,
				// which the real SDK fills when a query answers with an image.
				result = new Result(Data(new List<object>()));
			}
			// The callback runs before API returns; the real SDK calls it once the Graph request
			// completes.
			callback?.Invoke(result);
		}

		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) => Send(message, actionType, objectId, to, data, title, callback);

		/// <summary>
		/// filters, excludeIds and maxRecipients are dropped here, so no recipients reach Send; the
		/// real SDK hands them to its friend picker.
		/// </summary>
		public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) => Send(message, actionType, objectId, null, data, title, callback);

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) => Send(message, null, null, to, data, title, callback);

		// Without recipients the dialog would offer friends to pick; there are none, so it is closed (cancelled).
		static void Send(string message, OGActionType? actionType, string objectId, IEnumerable<string> to, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			List<string> ids = to == null ? new List<string>() : to.ToList();
			if (!IsLoggedIn)
			{
				callback?.Invoke(new Result(null, "The user is not logged in."));
				return;
			}
			if (ids.Count == 0)
			{
				callback?.Invoke(Cancel());
				return;
			}
			AppRequestRecord request = new AppRequestRecord { RequestId = NewId(), From = AccessToken.CurrentAccessToken.UserId, Message = message, Data = data, ObjectId = objectId, ActionType = actionType, To = new List<string>(ids), CreatedTime = DateTime.UtcNow };
			SentRequests.Add(request);
			callback?.Invoke(new Result(new Dictionary<string, object> { { "request", request.RequestId }, { "to", ids.Cast<object>().ToList() } }));
		}

		// "<request>_<recipient>" removes one recipient's request, "<request>" the whole request.
		static bool Delete(string id)
		{
			int cut = id.LastIndexOf('_');
			foreach (AppRequestRecord r in SentRequests)
			{
				if (r.RequestId == id)
				{
					SentRequests.Remove(r);
					return true;
				}
				if (cut > 0 && r.RequestId == id.Substring(0, cut) && r.To.Remove(id.Substring(cut + 1)))
				{
					if (r.To.Count == 0)
					{
						SentRequests.Remove(r);
					}
					return true;
				}
			}
			return false;
		}

		static Dictionary<string, object> Request(AppRequestRecord r, string userId)
		{
			Dictionary<string, object> json = new Dictionary<string, object>
			{
				{ "id", r.RequestId + "_" + userId },
				{ "from", User(r.From, false) },
				{ "to", User(userId, false) },
				{ "message", r.Message },
				{ "data", r.Data },
				{ "created_time", r.CreatedTime.ToString("s") + "+0000" }
			};
			if (r.ActionType != null)
			{
				json["action_type"] = r.ActionType.ToString().ToLowerInvariant();
			}
			if (r.ObjectId != null)
			{
				json["object"] = new Dictionary<string, object> { { "id", r.ObjectId } };
			}
			return json;
		}

		// Names are derived from the id: "User <id>".
		static Dictionary<string, object> User(string id, bool full)
		{
			Dictionary<string, object> user = new Dictionary<string, object> { { "id", id }, { "name", "User " + id } };
			if (full)
			{
				user["first_name"] = "User";
				user["last_name"] = id;
			}
			return user;
		}

		static Dictionary<string, object> Data(List<object> list) => new Dictionary<string, object> { { "data", list } };

		static Result Cancel() => new Result(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };

		static string NewId()
		{
			lastId = Math.Max(lastId + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			return lastId.ToString();
		}
	}
}
