using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

namespace ElmeNex.Interfaces.Facebook
{
	/// <summary>
	/// Wraps the sign-in SDK: init, login and logout, the player's profile, friends and avatars, app
	/// requests (lives and flowers), invites and stories. Every answer comes back through a
	/// callback; a failed call answers false, empty or not at all where nothing waits for it.
	/// </summary>
	public class FacebookManager : Singleton<FacebookManager>
	{
		const string FRIEND_FIELDS = "?fields=id,name,first_name,last_name";
		const string PUBLISH_PERMISSION = "publish_actions";

		public event Action<bool> OnInitializedEvent;
		public event Action<bool> OnUserLoggedInEvent;
		public event Action<bool> OnUserLoggedOutEvent;
		public event Action OnFriendsInfoReceivedEvent;
		public event Action<Texture2D> OnUserAvatarReceived;

		/// <summary>
		/// The saved player (SaveManager keeps a FrozenUser here), not rebuilt by login or logout.
		/// </summary>
		public FacebookUser User { get; set; }

		public List<FacebookUser> UserFriends { get; private set; } = new List<FacebookUser>();
		public List<FacebookUser> UserInvitableFriends { get; private set; }

		public bool IsInitialized
		{
			get { return FB.IsInitialized; }
		}

		public bool IsUserLogged
		{
			get { return FB.IsLoggedIn; }
		}

		public void Init()
		{
			FB.Init(() => OnInitializedEvent?.Invoke(FB.IsInitialized));
		}

		/// <summary>
		/// permissions: comma-separated read permissions; empty asks for the profile and friends.
		/// Answers OnUserLoggedInEvent(false) when cancelled or failed.
		/// </summary>
		public void Login(string permissions)
		{
			FB.LogInWithReadPermissions(string.IsNullOrEmpty(permissions) ? new[] { "public_profile", "user_friends" } : permissions.Split(','), result =>
			{
				OnUserLoggedInEvent?.Invoke(FB.IsLoggedIn && result.Error == null && !result.Cancelled);
			});
		}

		public void Logout()
		{
			FB.LogOut();
			UserFriends = new List<FacebookUser>();
			UserInvitableFriends = null;
			OnUserLoggedOutEvent?.Invoke(true);
		}

		public void GetCompleteUserNameInfo(Action<string, string, string> callback)
		{
			FB.API("me" + FRIEND_FIELDS, HttpMethod.GET, result =>
			{
				if (result.Error == null)
					callback(Field(result.ResultDictionary, "name"), Field(result.ResultDictionary, "first_name"), Field(result.ResultDictionary, "last_name"));
			});
		}

		/// <summary>
		/// The picture goes to the callback (null when there is none) and, when there is one, to
		/// OnUserAvatarReceived.
		/// </summary>
		public void RequestUserAvatar(int width, int height, Action<Texture2D> callback)
		{
			FB.API("me/picture?type=square&width=" + width + "&height=" + height, HttpMethod.GET, result =>
			{
				callback?.Invoke(result.Texture);
				if (result.Texture != null)
					OnUserAvatarReceived?.Invoke(result.Texture);
			});
		}

		/// <summary>
		/// Answers the player's currency code and its units per US dollar, when the service tells
		/// them.
		/// </summary>
		public void RequestUserPaymentsInfo(Action<string, float> callback)
		{
			FB.API("me?fields=currency", HttpMethod.GET, result =>
			{
				Dictionary<string, object> info = Child(result.ResultDictionary, "currency");
				if (info != null)
					callback(Field(info, "user_currency"), info.ContainsKey("usd_exchange_inverse") ? Convert.ToSingle(info["usd_exchange_inverse"]) : 1f);
			});
		}

		/// <summary>
		/// Friends who play the game.
		/// </summary>
		public void RequestUserFriends(Action<bool> callback)
		{
			RequestFriends("me/friends", true, callback);
		}

		/// <summary>
		/// Friends who don't play yet and can be invited.
		/// </summary>
		public void RequestUserInvitableFriends(Action<bool> callback)
		{
			RequestFriends("me/invitable_friends", false, callback);
		}

		void RequestFriends(string query, bool appFriends, Action<bool> callback)
		{
			FB.API(query + FRIEND_FIELDS, HttpMethod.GET, result =>
			{
				if (result.Error == null)
				{
					List<FacebookUser> friends = new List<FacebookUser>();
					foreach (Dictionary<string, object> data in Data(result))
					{
						friends.Add(new FacebookUser { FBUserID = Field(data, "id"), Name = Field(data, "name"), FirstName = Field(data, "first_name"), LastName = Field(data, "last_name"), IsAppFriend = appFriends });
					}
					if (appFriends)
						UserFriends = friends;
					else
						UserInvitableFriends = friends;
					OnFriendsInfoReceivedEvent?.Invoke();
				}
				callback?.Invoke(result.Error == null);
			});
		}

		/// <summary>
		/// Fetches the friend's picture and keeps it in friend.Avatar.
		/// </summary>
		public void GetFriendAvatar(FacebookUser friend, Action<Texture2D> callback)
		{
			FB.API(friend.FBUserID + "/picture?type=square&width=64&height=64", HttpMethod.GET, result =>
			{
				if (result.Texture != null)
					friend.Avatar = result.Texture;
				callback(result.Texture);
			});
		}

		public FacebookUser GetFriendData(string fbId)
		{
			FacebookUser friend = UserFriends == null ? null : UserFriends.Find(f => f.FBUserID == fbId);
			if (friend == null && UserInvitableFriends != null)
				friend = UserInvitableFriends.Find(f => f.FBUserID == fbId);
			return friend;
		}

		/// <summary>
		/// The requests the player received for that object type and action; none on failure.
		/// </summary>
		public void GetObjectRequests(string objectType, OGActionType actionType, Action<FacebookRequestData[]> callback)
		{
			FB.API("me/apprequests?fields=id,from,message,data,action_type,object", HttpMethod.GET, result =>
			{
				List<FacebookRequestData> requests = new List<FacebookRequestData>();
				foreach (Dictionary<string, object> data in Data(result))
				{
					Dictionary<string, object> from = Child(data, "from");
					if (Field(Child(data, "object"), "id") != objectType || Field(data, "action_type") != actionType.ToString().ToLowerInvariant())
						continue;
					string fromName = Field(from, "name") ?? string.Empty;
					requests.Add(new FacebookRequestData { id = Field(data, "id"), fromId = Field(from, "id"), fromName = fromName, fromFirstName = fromName.Split(' ')[0], objectId = objectType, actionType = actionType });
				}
				callback(requests.ToArray());
			});
		}

		/// <summary>
		/// Deletes each request; onSuccess once all are gone, else onFail with the first error.
		/// </summary>
		public void DeleteRequests(string[] requestIds, Action onSuccess = null, Action<string> onFail = null)
		{
			int pending = requestIds.Length;
			string error = null;
			if (pending == 0)
				onSuccess?.Invoke();
			foreach (string requestId in requestIds)
			{
				FB.API(requestId, HttpMethod.DELETE, result =>
				{
					if (error == null)
						error = result.Error;
					if (--pending > 0)
						return;
					if (error == null)
						onSuccess?.Invoke();
					else
						onFail?.Invoke(error);
				});
			}
		}

		public void SendObjectRequest(OGActionType actionType, string objectType, string[] to, string message, string title, string data, Action onSuccess, Action<string> onFail, Action onCancel = null)
		{
			FB.AppRequest(message, actionType, objectType, to, data, title, result =>
			{
				if (result.Error != null)
					onFail?.Invoke(result.Error);
				else if (result.Cancelled)
					onCancel?.Invoke();
				else
					onSuccess?.Invoke();
			});
		}

		/// <summary>
		/// Sends the object request to the friends; with none, the service's own friend picker
		/// opens.
		/// </summary>
		public void SendObjectOP(string title, string message, OGActionType actionType, string objectType, List<FacebookUser> friends, Action<bool> callback)
		{
			if (friends == null || friends.Count == 0)
				FB.AppRequest(message, actionType, objectType, null, null, null, string.Empty, title, result => callback(Succeeded(result)));
			else
				FB.AppRequest(message, actionType, objectType, friends.ConvertAll(f => f.FBUserID), string.Empty, title, result => callback(Succeeded(result)));
		}

		public void SendGameInvite(string title, string message, List<FacebookUser> friends, Action<bool> callback)
		{
			FB.AppRequest(message, friends.ConvertAll(f => f.FBUserID), null, null, null, string.Empty, title, result => callback(Succeeded(result)));
		}

		/// <summary>
		/// Posts the story, first asking for the publish permission when the player hasn't given it.
		/// </summary>
		public void PostStoryWithPermissions(string storyCode, bool explicitlyShared, Dictionary<string, string> properties)
		{
			Dictionary<string, string> form = new Dictionary<string, string>(properties);
			if (explicitlyShared)
				form["fb:explicitly_shared"] = "true";
			AccessToken token = AccessToken.CurrentAccessToken;
			if (token != null && token.Permissions.Contains(PUBLISH_PERMISSION))
			{
				FB.API(storyCode, HttpMethod.POST, null, form);
				return;
			}
			FB.LogInWithPublishPermissions(new[] { PUBLISH_PERMISSION }, result =>
			{
				if (result.Error == null && !result.Cancelled)
					FB.API(storyCode, HttpMethod.POST, null, form);
			});
		}

		static bool Succeeded(IResult result)
		{
			return result.Error == null && !result.Cancelled;
		}

		static List<Dictionary<string, object>> Data(IResult result)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			object data;
			if (result.Error == null && result.ResultDictionary != null && result.ResultDictionary.TryGetValue("data", out data) && data is List<object>)
			{
				list.AddRange(((List<object>)data).OfType<Dictionary<string, object>>());
			}
			return list;
		}

		static Dictionary<string, object> Child(IDictionary<string, object> data, string key)
		{
			object value;
			return data != null && data.TryGetValue(key, out value) ? value as Dictionary<string, object> : null;
		}

		static string Field(IDictionary<string, object> data, string key)
		{
			object value;
			return data != null && data.TryGetValue(key, out value) && value != null ? value.ToString() : null;
		}
	}
}
