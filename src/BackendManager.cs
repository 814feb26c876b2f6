using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Client of the game server. Every call is a JSON POST to URL_BACKEND + path that answers
/// {"success": value} or {"error": {"code", "name", "desc"}}; a server that can't be reached or
/// answers anything else gives the callback an error response, and callers keep their local data.
/// </summary>
public class BackendManager : Singleton<BackendManager>
{
	public static string URL_BACKEND = "http://127.0.0.1:8089/";
	public static int REQUEST_TIMEOUT = 10;

	public class PaymentInfo
	{
		public string Status { get; set; }
	}

	/// <summary>
	/// Loads the signed-in account; an account the server doesn't know yet comes back as a new
	/// user holding the default coins.
	/// </summary>
	public void LoadInitialInfo(Action<BackendResponse.BackendErrorResponse, FrozenUser> callback)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["FBUserID"] = AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null;
		body["DefaultCoins"] = Singleton<AppConfig>.Instance.DefaultCoins;
		Send(URL_BACKEND + "user/load", body, response => callback(response.Error, response.Error == null ? new FrozenUser(response.Success.Dict) : null));
	}

	public void LoadFriendsProgress(List<string> friendsIds, Action<BackendResponse.BackendErrorResponse, List<FrozenUserProgress>> callback)
	{
		Send(URL_BACKEND + "user/friends", new Dictionary<string, object> { { "ids", friendsIds } }, response =>
		{
			List<FrozenUserProgress> progress = new List<FrozenUserProgress>();
			if (response.Error == null)
			{
				foreach (object friend in response.Success.List)
					progress.Add(new FrozenUserProgress(friend as Dictionary<string, object>));
			}
			callback(response.Error, progress);
		});
	}

	/// <summary>
	/// Sends only what changed: the properties MobileUser marks dirty (coins as a difference) and
	/// the scores if modified. force makes the server take the sent scores and stars as they are
	/// instead of keeping the best of both. A clean user is not sent and gets (null, null).
	/// </summary>
	public void SaveUser(FrozenUser user, Action<BackendResponse.BackendErrorResponse, FrozenUser> callback, bool force)
	{
		if (!user.IsDirty)
		{
			callback(null, null);
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["FBUserID"] = user.FBUserID;
		body["Force"] = force;
		body["LastSave"] = user.LastSave;
		body["Properties"] = Json.Deserialize("[" + user.GetModifiedPropertiesToSaveUser() + "]");
		if (user.GetProgressIfModified() != null)
			body["Progress"] = user.GetProgressIfModified();
		Send(URL_BACKEND + "user/save", body, response => callback(response.Error, response.Error == null ? new FrozenUser(response.Success.Dict) : null));
	}

	/// <summary>
	/// Erases the account on the server and hands back the fresh user it starts again with, or
	/// null when the server could not do it.
	/// </summary>
	public void DeleteUser(string userId, Action<FrozenUser> callback)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["FBUserID"] = userId;
		body["DefaultCoins"] = Singleton<AppConfig>.Instance.DefaultCoins;
		Send(URL_BACKEND + "user/delete", body, response => callback(response.Error == null ? new FrozenUser(response.Success.Dict) : null));
	}

	public void CheckPaymentsInfo(List<string> paymentIds, Action<BackendResponse.BackendErrorResponse, List<PaymentInfo>> callback)
	{
		Send(URL_BACKEND + "payments/check", new Dictionary<string, object> { { "ids", paymentIds } }, response =>
		{
			List<PaymentInfo> payments = new List<PaymentInfo>();
			if (response.Error == null)
			{
				foreach (object payment in response.Success.List)
				{
					Dictionary<string, object> dict = payment as Dictionary<string, object>;
					payments.Add(new PaymentInfo { Status = dict["status"].ToString() });
				}
			}
			callback(response.Error, payments);
		});
	}

	/// <summary>
	/// POSTs body as JSON (a GET when body is null). A reply in the envelope is unwrapped; any other
	/// JSON from a GET is the success value; a network error, an HTTP error or text that is no JSON
	/// gives an error response with code -1.
	/// </summary>
	public void Send(string url, object body, Action<BackendResponse> callback)
	{
		StartCoroutine(SendCoroutine(url, body, callback));
	}

	IEnumerator SendCoroutine(string url, object body, Action<BackendResponse> callback)
	{
		UnityWebRequest request = body == null ? UnityWebRequest.Get(url) : new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Json.Serialize(body))));
		request.SetRequestHeader("Content-Type", "application/json");
		request.timeout = REQUEST_TIMEOUT;
		yield return request.SendWebRequest();

		object reply = Json.Deserialize(request.downloadHandler.text);
		Dictionary<string, object> dict = reply as Dictionary<string, object>;
		BackendResponse response;
		if (dict != null && (dict.ContainsKey("error") || dict.ContainsKey("success")))
			response = new BackendResponse(dict.ContainsKey("error") ? dict["error"] : null, dict.ContainsKey("success") ? dict["success"] : null);
		else if (reply == null || request.isHttpError || body != null)
			response = new BackendResponse(request.error ?? "Invalid response from " + url, null);
		else
			response = new BackendResponse(null, reply);
		request.Dispose();
		callback(response);
	}
}
