using Facebook.Unity;
using ElmeNex;
using ElmeNex.Core;
using ElmeNex.Interfaces.Facebook;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// It handles the Facebook API
/// </summary>
public static class FrozenPeggleFacebookManager
{
	#region CONSTANTS

	/// <summary>
	/// Requested at login as the default permission string.
	/// </summary>
	public const string DEFAULT_PERMISSIONS = "publish_actions";
	public const string APP_ICON_URL = "https://cdn.example/Resources/app_icon.png";

	#endregion

	#region ATTRIBUTES

	/// <summary>Flag that indicates if friends were requested</summary>
	private static bool FriendsCalled = false;
	/// <summary>List of friends ids</summary>
	private static List<string> friendsIds;
	/// <summary>List of scores of all user's Facebook friends</summary>
	private static List<FrozenUserProgress> friendsScores;
	/// <summary>Flag that indicates if a login was requested and is still pending</summary>
	public static bool isLogin = false;

	#endregion

	#region SIGNALS

	/// <summary>Facebook manager has finished initializing</summary>
	public static event Action<bool> OnInitializedEvent
	{
		// Forwards to the FacebookManager singleton. If the instance is still null, the handler is
		// dropped without error, so subscribing before the singleton exists has no effect.
		add
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnInitializedEvent += value;
			}
		}
		remove
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnInitializedEvent -= value;
			}
		}
	}

	/// <summary>User has logged in</summary>
	public static event Action<bool> OnUserLoggedInEvent
	{
		add
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnUserLoggedInEvent += value;
			}
		}
		remove
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnUserLoggedInEvent -= value;
			}
		}
	}

	/// <summary>User has logged out</summary>
	public static event Action<bool> OnUserLoggedOutEvent
	{
		add
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnUserLoggedOutEvent += value;
			}
		}
		remove
		{
			if (Singleton<FacebookManager>.Instance != null)
			{
				Singleton<FacebookManager>.Instance.OnUserLoggedOutEvent -= value;
			}
		}
	}

	/// <summary>All Facebook friend's scores received</summary>
	public static event Action OnFriendsScoresReceivedEvent;

	#endregion

	#region PROPERTIES

	#region GETTERS & SETTERS (USED FOR FACEBOOK)

	/// <summary>Returns the Facebook Object type GUID for lives' ask/send graph actions</summary>
	public static string LifeObjectType
	{
		get
		{
			switch (Singleton<AppConfig>.Instance.Environment)
			{
				case EnvironmentType.PRODUCTION: return "LIFE_OBJECT_TYPE_PRODUCTION_ID";
				case EnvironmentType.DEVELOPMENT: return "LIFE_OBJECT_TYPE_DEVELOPMENT_ID";
			}

			return "Environment not recognized";
		}
	}

	/// <summary>Returns the Facebook Object type GUID for flowers' ask/send graph actions</summary>
	public static string FlowerObjectType
	{
		get
		{
			switch (Singleton<AppConfig>.Instance.Environment)
			{
				case EnvironmentType.PRODUCTION: return "FLOWER_OBJECT_TYPE_PRODUCTION_ID";
				case EnvironmentType.DEVELOPMENT: return "FLOWER_OBJECT_TYPE_DEVELOPMENT_ID";
			}

			return "Environment not recognized";
		}
	}

	/// <summary>Returns the Facebook Object ID/URL for 'Level' object type</summary>
	public static string LevelObjectType
	{
		get
		{
			switch (Singleton<AppConfig>.Instance.Environment)
			{
				case EnvironmentType.PRODUCTION: return "frozenbreaktheice:level";
				case EnvironmentType.DEVELOPMENT: return "frozenbreaktheicedev:level";
			}

			return "Environment not recognized";
		}
	}

	/// <summary>Returns the Facebook code that defines the graph action when user beats a friend</summary>
	public static string BeatStoryCode
	{
		get
		{
			switch (Singleton<AppConfig>.Instance.Environment)
			{
				case EnvironmentType.PRODUCTION: return "me/frozenbreaktheice:beat";
				case EnvironmentType.DEVELOPMENT: return "me/frozenbreaktheicedev:beat";
			}

			return "Environment not recognized";
		}
	}

	/// <summary>Returns the Facebook code that defines the graph action when user completes a level</summary>
	public static string CompleteLevelStoryCode
	{
		get
		{
			switch (Singleton<AppConfig>.Instance.Environment)
			{
				case EnvironmentType.PRODUCTION: return "me/frozenbreaktheice:complete";
				case EnvironmentType.DEVELOPMENT: return "me/frozenbreaktheicedev:complete";
			}

			return "Environment not recognized";
		}
	}

	#endregion

	#region GETTERS & SETTERS

	/// <summary>Returns the user's Facebook friends</summary>
	public static List<FacebookUser> UserFriends
	{
		get { return Singleton<FacebookManager>.Instance.UserFriends; }
	}

	/// <summary>Returns the user's Facebook friends that can be invited to the game via dialogs</summary>
	public static List<FacebookUser> UserInvitableFriends
	{
		get { return Singleton<FacebookManager>.Instance.UserInvitableFriends; }
	}

	/// <summary>Returns whether the user is logged or not</summary>
	public static bool IsUserLogged
	{
		get { return Singleton<FacebookManager>.Instance.IsUserLogged; }
	}

	/// <summary>Returns whether the user wants to automatically login</summary>
	public static bool AutoLogin
	{
		get
		{
			// Set to 1 on every successful login and to 0 on logout. A missing key counts as off.
			return PlayerPrefs.GetInt("AutoLogin", 0) == 1;
		}
	}

	/// <summary>Returns the scores of the user's Facebook friends</summary>
	public static List<FrozenUserProgress> FriendsScores
	{
		get
		{
			// Created on demand so readers never get null. A null assigned through the setter is
			// also replaced by an empty list on the next read.
			if (friendsScores == null)
			{
				friendsScores = new List<FrozenUserProgress>();
			}

			return friendsScores;
		}
		private set
		{
			friendsScores = value;
		}
	}

	#endregion

	#endregion

	#region METHODS

	/// <summary>Inits the Facebook manager</summary>
	public static void Init()
	{
		// Handlers are attached before Init so that an event raised during Init still reaches
		// them.
		Singleton<FacebookManager>.Instance.OnInitializedEvent += OnInitializedCallback;
		Singleton<FacebookManager>.Instance.OnUserLoggedInEvent += OnLoginCallback;
		Singleton<FacebookManager>.Instance.Init();

		// Automatic login waits for the save manager, because the login flow writes into
		// SaveManager.User.
		Messenger.AddListener("SaveManagerInitialized", OnSaveManagerInitialized);
	}

	/// <summary>Facebook manager is initialized callback</summary>
	private static void OnInitializedCallback(bool isInitalized)
	{
		FB.ActivateApp();
	}

	/// <summary>The local save manager has been initialized</summary>
	private static void OnSaveManagerInitialized()
	{
		AutomaticLogin(FB.IsInitialized);
	}

	/// <summary>If the user wants to log in automatically, calls to login function</summary>
	public static void AutomaticLogin(bool isInitialized)
	{
		if (isInitialized)
		{
			if (AutoLogin)
			{
				Debug.Log("**** Automatic login!! ****");
				Singleton<FacebookManager>.Instance.Login(string.Empty);
			}
			OnInitializedEvent -= AutomaticLogin;
		}
		else
		{
			OnInitializedEvent += AutomaticLogin;
		}
	}

	/// <summary>Facebook login</summary>
	public static void Login()
	{
		// Stays true until OnLoginCallback clears it, whether the login succeeded or failed.
		// Automatic login never sets it.
		isLogin = true;
		Singleton<FacebookManager>.Instance.Login(string.Empty);
	}

	/// <summary>Facebook logout</summary>
	public static void Logout()
	{
		// Clearing AutoLogin stops the next launch from logging in automatically. Resetting
		// FriendsCalled and friendsIds makes the next login request friends and profile data
		// again. Clearing friendsScores drops the friends' scores of the account that left.
		PlayerPrefs.SetInt("AutoLogin", 0);
		PlayerPrefs.SetInt("Logout", 1);

		FriendsCalled = false;
		friendsIds = null;
		friendsScores = null;

		Singleton<FacebookManager>.Instance.Logout();
	}

	/// <summary>Requests the user's Facebook friends</summary>
	private static void RequestUserFriends()
	{
		// With no ids yet, or an empty friends list, no progress is loaded and this handler stays
		// subscribed.
		if (IsUserLogged && friendsIds != null && friendsIds.Count > 0)
		{
			Singleton<SaveManager>.Instance.OnUserInfoReceived -= RequestUserFriends;
			Singleton<SaveManager>.Instance.LoadFriendsProgress(friendsIds, (BackendResponse.BackendErrorResponse Error, List<FrozenUserProgress> FriendsProgress) =>
				{
					FriendsScores = FriendsProgress;
					if (OnFriendsScoresReceivedEvent != null)
					{
						OnFriendsScoresReceivedEvent();
					}
				}
			);
		}

		// Name, avatar and payment data are requested once per login, guarded by FriendsCalled.
		if (!FriendsCalled)
		{
			Singleton<FacebookManager>.Instance.GetCompleteUserNameInfo((string name, string firstName, string lastName) =>
				{
					// Only non-empty values that differ overwrite the stored fields, so an empty
					// answer keeps the saved name.
					if(Singleton<SaveManager>.Instance.User.Name != name && !string.IsNullOrEmpty(name)) Singleton<SaveManager>.Instance.User.Name = name;
					if(Singleton<SaveManager>.Instance.User.FirstName != firstName && !string.IsNullOrEmpty(firstName)) Singleton<SaveManager>.Instance.User.FirstName = firstName;
					if(Singleton<SaveManager>.Instance.User.LastName != lastName && !string.IsNullOrEmpty(lastName)) Singleton<SaveManager>.Instance.User.LastName = lastName;
				}
			);

			Singleton<FacebookManager>.Instance.RequestUserAvatar(64, 64, (Texture2D avatar) =>
				{
					Singleton<SaveManager>.Instance.User.Avatar = avatar;
				}
			);

			Singleton<FacebookManager>.Instance.RequestUserPaymentsInfo((string currency, float exchangeRate) =>
				{
					if(!string.IsNullOrEmpty(currency) && Singleton<SaveManager>.Instance.User.LocalCurrency.ToString() != currency)
					{
						try
						{
							// Enum.Parse is case-sensitive and throws for a code that is not in
							// Currency, which falls back to USD.
							Singleton<SaveManager>.Instance.User.LocalCurrency = (Currency)Enum.Parse(typeof(Currency), currency);
						}
						catch(Exception)
						{
							Singleton<SaveManager>.Instance.User.LocalCurrency = Currency.USD;
						}
					}

					if(Singleton<SaveManager>.Instance.User.ExchangeRate != exchangeRate)
					{
						Singleton<SaveManager>.Instance.User.ExchangeRate = exchangeRate;
					}
				}
			);
		}

		// Set after the block so the friends-list callback can tell that the save manager step has
		// already run.
		FriendsCalled = true;
	}

	/// <summary>Login callback</summary>
	private static void OnLoginCallback(bool isLoggedIn)
	{
		Debug.Log("User Logged in Facebook: " + isLoggedIn.ToString());

		isLogin = false;

		if (isLoggedIn)
		{
			// User info is sent to analytics only when AutoLogin was still 0, so automatic
			// re-logins don't send it again.
			var autoLogin = PlayerPrefs.GetInt("AutoLogin", 0);
			if(autoLogin == 0) {
				Singleton<AnalyticsManager>.Instance.UserInfo();
			}

			PlayerPrefs.SetInt("AutoLogin", 1);

			//Friends are requested when the SaveManager has finished loading, to also save them
			Singleton<SaveManager>.Instance.OnUserInfoReceived += RequestUserFriends;

			// Reset here so the friends-list callback calls RequestUserFriends only if the save
			// manager event has already fired.
			FriendsCalled = false;
			Singleton<FacebookManager>.Instance.RequestUserFriends((bool success) =>
				{
					// Rebuilt from UserFriends whatever the success flag says. After a failure
					// this list may be empty.
					friendsIds = new List<string>();
					foreach (FacebookUser user in UserFriends)
					{
						friendsIds.Add(user.FBUserID);
					}

					if(FriendsCalled)
					{
						RequestUserFriends();
					}
				}
			);
		}
	}

	#region LIVES

	/// <summary>Asks for lives to all sent friends. If no friends were sent, the dialog is generic.</summary>
	public static void AskForLives(List<FacebookUser> selectedFriends, Action callback = null)
	{
		// When the user is not logged in, the callback still runs so callers can continue. The
		// other send and ask methods do the same.
		if (!IsUserLogged)
		{
			if (callback != null) callback();
			return;
		}
		
		Singleton<FacebookManager>.Instance.SendObjectOP(Singleton<Localization>.Instance.Get("ask_lives_title"), Singleton<Localization>.Instance.Get("ask_lives_message"), OGActionType.ASKFOR, LifeObjectType, selectedFriends, (bool success) =>
		{
			if (success)
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - AskForLives: Lives asked correctly");
			}
			else
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - AskForLives: No lives asked");
				// On failure, reachability decides between the connection error and the generic
				// error overlay.
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					PersistentSingleton<Overlay>.Instance.ShowConnectionError();
				}
				else
				{
					PersistentSingleton<Overlay>.Instance.ShowGenericError();
				}
			}

			if (callback != null) callback();
		});
	}

	/// <summary>Sends lives to all Facebook friends. If no friends were sent, the lives are sent to everyone.</summary>
	public static void SendLives(List<FacebookUser> selectedFriends, Action callback = null)
	{
		if (!IsUserLogged)
		{
			if (callback != null) callback();
			return;
		}

		// One analytics event per selected friend is sent before the send, whatever its result.
		for(int i = 0; i < selectedFriends.Count; i++)
		{
			Singleton<AnalyticsManager>.Instance.SendFacebookHeart(Level.Instance.SelectedLevel, selectedFriends[i].FBUserID);
		}

		Singleton<FacebookManager>.Instance.SendObjectOP(Singleton<Localization>.Instance.Get("send_lives_title"), Singleton<Localization>.Instance.Get("send_lives_message"), OGActionType.SEND, LifeObjectType, selectedFriends, (bool success) =>
		{
			if (success)
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendLives: Lives sent correctly");
			}
			else
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendLives: No lives sent");
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					PersistentSingleton<Overlay>.Instance.ShowConnectionError();
				}
				else
				{
					PersistentSingleton<Overlay>.Instance.ShowGenericError();
				}
			}

			if (callback != null) callback();
		});
	}

	/// <summary>Gets the lives that the user has requested (user sends -> 'request sends')</summary>
	public static void GetPendingLives(Action<FacebookRequestData[]> callback, bool filtered = false)
	{
		if(!IsUserLogged)
		{
			// When not logged in, callers get an empty array, never null.
			callback(new FacebookRequestData[0]);
			return;
		}

		Singleton<FacebookManager>.Instance.GetObjectRequests(LifeObjectType, OGActionType.SEND, (FacebookRequestData[] requests) =>
			{
				// Filtering also deletes the dropped requests on Facebook, so it has side effects.
				callback(filtered ? FilterRequestsByUserId(requests) : requests);
			}
		);
	}

	/// <summary>Gets the lives that Facebook friends have requested (user receives -> 'request asks')</summary>
	public static void GetLivesRequests(Action<FacebookRequestData[]> callback, bool filtered = false)
	{
		if(!IsUserLogged)
		{
			callback(new FacebookRequestData[0]);
			return;
		}

		Singleton<FacebookManager>.Instance.GetObjectRequests(LifeObjectType, OGActionType.ASKFOR, (FacebookRequestData[] requests) =>
			{
				callback(filtered ? FilterRequestsByUserId(requests) : requests);
			}
		);
	}

	/// <summary>Accept the requests for life</summary>
	public static void AcceptReceivedLives(FacebookRequestData[] requests, Action onSuccess, Action<string> onFail)
	{
		if (!IsUserLogged)
		{
			onFail("[FrozenPeggleFacebookManager] User is not logged in.");
			return;
		}

		List<string> requestIds = new List<string>();
		foreach (FacebookRequestData request in requests)
		{
			requestIds.Add(request.id);
		}

		// Accepting a request means deleting it. onSuccess and onFail come from that deletion.
		Singleton<FacebookManager>.Instance.DeleteRequests(requestIds.ToArray(), onSuccess, onFail);
	}

	/// <summary>Sends lives to the specified Facebook players</summary>
	public static void SendRequestedLives(FacebookRequestData[] requests, Action onSendSuccess, Action<string> onFail, Action onCancel)
	{
		if (!IsUserLogged)
		{
			onFail("[FrozenPeggleFacebookManager] User is not logged in.");
			return;
		}

		List<string> fromIds = new List<string>();
		List<string> requestIds = new List<string>();

		foreach (FacebookRequestData request in requests)
		{
			fromIds.Add(request.fromId);
			requestIds.Add(request.id);
			Singleton<AnalyticsManager>.Instance.SendFacebookHeart(Level.Instance.SelectedLevel, request.fromId);
		}

		// The answered requests are deleted right after the send call, independently of the
		// onSendSuccess, onFail and onCancel callbacks.
		Singleton<FacebookManager>.Instance.SendObjectRequest(OGActionType.SEND, LifeObjectType, fromIds.ToArray(), Singleton<Localization>.Instance.Get("send_lives_message"), Singleton<Localization>.Instance.Get("send_lives_title"), "", onSendSuccess, onFail, onCancel);
		Singleton<FacebookManager>.Instance.DeleteRequests(requestIds.ToArray());
	}

	#endregion

	#region FLOWERS

	/// <summary>Asks for flowers to all sent friends</summary>
	public static void AskForFlowers(List<FacebookUser> selectedFriends, Action callback = null)
	{
		if (!IsUserLogged)
		{
			if (callback != null) callback();
			return;
		}
		
		Singleton<FacebookManager>.Instance.SendObjectOP(Singleton<Localization>.Instance.Get("ask_flowers_title"), Singleton<Localization>.Instance.Get("ask_flowers_message"), OGActionType.ASKFOR, FlowerObjectType, selectedFriends, (bool success) =>
		{
			if (success)
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - AskForFlowers: Flowers asked correctly");
			}
			else
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - AskForFlowers: No flowers asked");
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					PersistentSingleton<Overlay>.Instance.ShowConnectionError();
				}
				else
				{
					PersistentSingleton<Overlay>.Instance.ShowGenericError();
				}
			}

			if (callback != null) callback();
		});
	}

	/// <summary>Sends flowers to the selected Facebook friends</summary>
	public static void SendFlowers(List<FacebookUser> selectedFriends, Action callback = null)
	{
		if (!IsUserLogged)
		{
			if (callback != null) callback();
			return;
		}

		Singleton<FacebookManager>.Instance.SendObjectOP(Singleton<Localization>.Instance.Get("send_flowers_title"), Singleton<Localization>.Instance.Get("send_flowers_message"), OGActionType.SEND, FlowerObjectType, selectedFriends, (bool success) =>
		{
			if (success)
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendFlowers: Flowers sent correctly");
			}
			else
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendFlowers: No flowers sent");
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					PersistentSingleton<Overlay>.Instance.ShowConnectionError();
				}
				else
				{
					PersistentSingleton<Overlay>.Instance.ShowGenericError();
				}
			}

			if (callback != null) callback();
		});
	}

	/// <summary>Gets the flowers that the user has requested (user sends -> 'request sends')</summary>
	public static void GetPendingFlowers(Action<FacebookRequestData[]> callback, bool filtered = false)
	{
		if(!IsUserLogged)
		{
			callback(new FacebookRequestData[0]);
			return;
		}

		Singleton<FacebookManager>.Instance.GetObjectRequests(FlowerObjectType, OGActionType.SEND, (FacebookRequestData[] requests) =>
			{
				// Passes filterFlowers, so senders already recorded for the next roadblock are
				// dropped and deleted as well.
				callback(filtered ? FilterRequestsByUserId(requests, true) : requests);
			}
		);
	}

	/// <summary>Gets the flowers that Facebook friends have requested (user receives -> 'request asks')</summary>
	public static void GetFlowersRequests(Action<FacebookRequestData[]> callback, bool filtered = false)
	{
		if(!IsUserLogged)
		{
			callback(new FacebookRequestData[0]);
			return;
		}

		Singleton<FacebookManager>.Instance.GetObjectRequests(FlowerObjectType, OGActionType.ASKFOR, (FacebookRequestData[] requests) =>
			{
				callback(filtered ? FilterRequestsByUserId(requests) : requests);
			}
		);
	}

	/// <summary>Accept the requests for flowers</summary>
	public static void AcceptReceivedFlowers(FacebookRequestData[] requests, Action onSuccess, Action<string> onFail)
	{
		if (!IsUserLogged)
		{
			onFail("[FrozenPeggleFacebookManager] User is not logged in.");
			return;
		}

		List<string> requestIds = new List<string>();
		foreach (FacebookRequestData request in requests)
		{
			requestIds.Add(request.id);
		}

		Singleton<FacebookManager>.Instance.DeleteRequests(requestIds.ToArray(), onSuccess, onFail);
	}

	/// <summary>Sends flowers to the specified Facebook players</summary>
	public static void SendRequestedFlowers(FacebookRequestData[] requests, Action onSendSuccess, Action<string> onFail)
	{
		if (!IsUserLogged)
		{
			onFail("[FrozenPeggleFacebookManager] User is not logged in.");
			return;
		}

		List<string> fromIds = new List<string>();
		List<string> requestIds = new List<string>();

		foreach (FacebookRequestData request in requests)
		{
			fromIds.Add(request.fromId);
			requestIds.Add(request.id);
		}

		Singleton<FacebookManager>.Instance.SendObjectRequest(OGActionType.SEND, FlowerObjectType, fromIds.ToArray(), Singleton<Localization>.Instance.Get("send_flowers_message"), Singleton<Localization>.Instance.Get("send_flowers_title"), "", onSendSuccess, onFail);
		Singleton<FacebookManager>.Instance.DeleteRequests(requestIds.ToArray());
	}

	#endregion

	#region REQUESTS

	/// <summary>Returns a filtered list of requests that delete duplicated request from the same Facebook user id</summary>
	public static FacebookRequestData[] FilterRequestsByUserId(FacebookRequestData[] requests, bool filterFlowers = false)
	{
		List<FacebookRequestData> filteredRequests = new List<FacebookRequestData>();
		List<FacebookRequestData> duplicatedRequests = new List<FacebookRequestData>();
		List<string> fromIds = new List<string>();
		foreach (FacebookRequestData req in requests)
		{
			// Keeps the first request per fromId. With filterFlowers it also needs a NextRoadblock
			// and a sender not yet in FlowersSenders for it; with no NextRoadblock every request
			// is dropped. For example, requests from A, A, B keep the first A and B.
			if (!fromIds.Contains(req.fromId) && (!filterFlowers || (MapController.NextRoadblock != null && !FlowersSenders.ContainsId(MapController.NextRoadblock.id, req.fromId))))
			{
				filteredRequests.Add(req);
				fromIds.Add(req.fromId);
				continue;
			}

			duplicatedRequests.Add(req);
		}

		// Every rejected request is deleted on Facebook, not only duplicates.
		DeleteRequests(duplicatedRequests.ToArray());

		return filteredRequests.ToArray();
	}

	/// <summary>Deletes the specified requests</summary>
	public static void DeleteRequests(FacebookRequestData[] requests)
	{
		List<string> ids = new List<string>();
		foreach (FacebookRequestData request in requests)
		{
			ids.Add(request.id);
		}

		Singleton<FacebookManager>.Instance.DeleteRequests(ids.ToArray());
	}

	#endregion

	#region INVITES

	/// <summary>Sends a game invite to the specified friends</summary>
	public static void SendGameInvite(List<FacebookUser> selectedFriends, Action callback = null)
	{
		if (!IsUserLogged)
		{
			if (callback != null) callback();
			return;
		}

		List<string> inviteIds = new List<string>();
		for(int i = 0; i < selectedFriends.Count; i++)
		{
			// Friends already playing are skipped. If every selected friend already plays, nothing
			// is sent and the callback runs.
			if(selectedFriends[i].IsAppFriend)
				continue;
			
			inviteIds.Add(selectedFriends[i].FBUserID);
		}

		if(inviteIds == null || inviteIds.Count == 0)
		{
			if (callback != null) callback();
			return;
		}

		// Analytics and the invite call get the full selection. inviteIds only decides whether to
		// send and drives the success analytics.
		for(int i = 0; i < selectedFriends.Count; i++)
		{
			Singleton<AnalyticsManager>.Instance.SendFacebookInvitation(Level.Instance.SelectedLevel, selectedFriends[i].FBUserID);
		}

		Messenger.Broadcast("ShowGenericLoading");

		Singleton<FacebookManager>.Instance.SendGameInvite(Singleton<Localization>.Instance.Get("invite_title"), Singleton<Localization>.Instance.Get("invite_message"), selectedFriends, (bool success) =>
		{
			if (success)
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendGameInvite: Invites sent succesfully");

				for(int i = 0; i < inviteIds.Count; i++)
				{
					Singleton<AnalyticsManager>.Instance.SentFacebookInvitation(Level.Instance.SelectedLevel, inviteIds[i]);
				}
			}
			else
			{
				Debug.LogWarning("[FrozenPeggleFacebookManager] - SendGameInvite: No invites sent");
				
				if(Application.internetReachability == NetworkReachability.NotReachable)
				{
					PersistentSingleton<Overlay>.Instance.ShowConnectionError();
				}
				else
				{
					PersistentSingleton<Overlay>.Instance.ShowGenericError();
				}
			}

			if (callback != null) callback();
		});
	}

	#endregion

	#region SEND SCORES

	/// <summary>Shares the score of a Facebook friend that the user has just beaten</summary>
	public static void ShareFriendBeaten(string userId, int level, bool explicitlyShared)
	{
		if(!IsUserLogged) {
			return;
		}

		var properties = new Dictionary<string, string> {
			{ "profile", userId },
			{ "level", level.ToString() }
		};

		Singleton<FacebookManager>.Instance.PostStoryWithPermissions (BeatStoryCode, explicitlyShared, properties);
	}

	/// <summary>Shares the user current level button</summary>
	public static void ShareLevelCompleted(int levelNumber, int stars, bool explicitlyShared) {

		if(!IsUserLogged) {
			return;
		}

		var properties = new Dictionary<string, string> {
			{ "levelnumber", levelNumber.ToString() },
			{ "stars", stars.ToString() },
			{ "level", SerializeLevel(levelNumber, stars) }
		};
		
		Singleton<FacebookManager>.Instance.PostStoryWithPermissions (CompleteLevelStoryCode, explicitlyShared, properties);
	}

	private static string SerializeLevel(int levelNumber, int stars) {
		// Builds the Open Graph object by concatenation; stars doesn't appear in it. For example,
		// level 12 in production gives {"og": {"type": "frozenbreaktheice:level", "title": "Level
		// 12", "image": {"url": APP_ICON_URL}}}.
		return "{\"og\": {\"type\": \"" + FrozenPeggleFacebookManager.LevelObjectType + "\", \"title\": \"Level " + levelNumber + "\", \"image\": {\"url\": \"" + FrozenPeggleFacebookManager.APP_ICON_URL + "\"}}}";
	}
	#endregion

	#endregion
}
