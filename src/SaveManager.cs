using ElmeNex.Interfaces.Facebook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Owns the current user's save: one local file per user id, the active id in PlayerPrefs, and
/// syncing with the backend after Facebook login.
/// </summary>
public class SaveManager : Singleton<SaveManager> {

    public const string USER_PLAYER_PREFS_KEY = "UserId";
    public const string LOGOUT_PLAYER_PREFS_KEY = "Logout";

    public bool UserInfoLoaded { get; private set; }

    public FrozenUser User { 
        get 
        {
            // Never returns null. With no user set, an "Anonymous" user is created on first
            // access.
            if (FacebookManager.Instance.User == null)
                FacebookManager.Instance.User = new FrozenUser() { FBUserID = "Anonymous" };

            return FacebookManager.Instance.User as FrozenUser;
        } 
        set 
        { 
            FacebookManager.Instance.User = value; 
        } 
    }

    private bool isInitialized = false;
    private bool saving = false;

    public bool IsSaving
    {
        get { return saving; }
    }

    public event Action OnUserInfoReceived;

    /// <summary>
    /// Runs once. The user is loaded before levels reload, before "UserInfoLoaded" is broadcast,
    /// and before lives and gifts initialize.
    /// </summary>
    public void Init()
    {
        if (isInitialized)
            return;

        UserInfoLoaded = false;

        FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnFBUserLogin;

        string userId = GetUserId();

        if (!string.IsNullOrEmpty(userId))
        {
            // A null result (missing, unreadable or hash-mismatched file) leaves the getter to
            // create a fresh anonymous user.
            User = LoadLocalUser(userId);    
        }
		// If we don't have an userId, try to load the Anonymous user...
        else if (!File.Exists(Application.persistentDataPath + "/UserData_Anonymous.dat"))
        {
            User = new FrozenUser() { FBUserID = "Anonymous" };
            SetUserId(User.FBUserID);
            SaveLocalUser();
        }
        else
        {
            SetUserId("Anonymous");
            User = LoadLocalUser(userId);   
		}        

        // With auto login, the user is marked loaded only when the login path finishes.
        if (!FrozenPeggleFacebookManager.AutoLogin)
        {
            User.FillStars();
            UserInfoLoaded = true;
        }

		Level.Instance.ReloadLevelsInfo();

        Messenger.Broadcast("UserInfoLoaded");
        
        Singleton<LivesSystem>.Instance.Init();

        Singleton<MessagesGiftsListener>.Instance.Init();

		isInitialized = true;

        Messenger.Broadcast("SaveManagerInitialized");
        // User Already Logged
        if (Facebook.Unity.AccessToken.CurrentAccessToken != null)
        {
            OnFBUserLogin(true);
        }
    }

    void OnFBUserLogin(bool login)
    {
        if (login)
        {
            // This lambda is the error callback of LoadInitialInfo, so it runs only when the
            // backend request fails: the Facebook session is dropped and the local user kept. On
            // success MergeUsers completes instead.
            LoadInitialInfo(() => {
                User.FillStars();
                FrozenPeggleFacebookManager.Logout();
                UserInfoLoaded = true;
                Messenger.Broadcast("CoinsUpdated");
                if (OnUserInfoReceived != null)
                    OnUserInfoReceived();
            });
        }
        else
        {
            User.FillStars();
            UserInfoLoaded = true;
            Messenger.Broadcast("CoinsUpdated");
            if (OnUserInfoReceived != null)
                OnUserInfoReceived();
        }
    }

    public void SaveUser(Action callback = null, bool forceProgress = false)
    {
        // While logged in, dirty flags survive the local save so the remote save can still send
        // them.
        SaveLocalUser(!FrozenPeggleFacebookManager.IsUserLogged);

        if (FrozenPeggleFacebookManager.IsUserLogged)
			SaveRemoteUser(callback, forceProgress);
		else if (callback != null)
			callback();
	}

	/// <summary>
	/// The file holds one serialized string, "json-&amp;&amp;-md5(json)". Returns null when the
	/// file is missing, unreadable or its hash differs from the JSON.
	/// </summary>
	FrozenUser LoadLocalUser(string userId)
	{
		FrozenUser user = null;
        FileStream file = null;

        try
        {
            if (string.IsNullOrEmpty(userId))
            {
                userId = "Anonymous";
                PlayerPrefs.DeleteKey("UserDataHash_" + User.FBUserID);
            }

            string fileName = "/UserData_" + userId + ".dat";

            if (File.Exists(Application.persistentDataPath + fileName))
            {
                BinaryFormatter Bf = new BinaryFormatter();
                // The binder refuses every named type, so only a file holding a plain string
                // deserializes. Anything else throws and is caught below.
                Bf.Binder = new StringOnlyBinder();
                file = File.Open(Application.persistentDataPath + fileName, FileMode.Open);
                string str = (string)Bf.Deserialize(file);

                string [] data = str.Split(new string[] { "-&&-" }, StringSplitOptions.None);
                string json = data[0];

                // A file with no hash part, or an empty one, loads without comparison.
                if (data.Length > 1)
                {
                    string prevHash = data[1];
                    string newHash = Encrypter.CalculateMD5Hash(json);

                    if (!string.IsNullOrEmpty(prevHash) && prevHash != newHash)
                    {
                        file.Close();
                        return null;
                    }

                    user = new FrozenUser(json);

                    file.Close();
                }
                else
                {
                    user = new FrozenUser(json);
                    file.Close();
                }
            }

            return user;
        }
        catch (Exception)
        {
            if (file != null)
            {
                file.Close();
            }
            return null;
        }
    }

    /// <summary>
    /// Writes a _TEMP file first and then copies it over the real one, so a failed write leaves the
    /// previous save in place. Errors are logged, not thrown.
    /// </summary>
    public void SaveLocalUser(bool cleanDirtyProperties = true)
    {
        FileStream file = null;

        try
        {
            string fileName = "/UserData_" + User.FBUserID + ".dat";
            string tempFileName = "/UserData_" + User.FBUserID + "_TEMP.dat";
            BinaryFormatter Bf = new BinaryFormatter();
            file = File.Open(Application.persistentDataPath + tempFileName, FileMode.Create, FileAccess.Write, FileShare.None);

            // Ticks are 100 ns, so dividing by 10,000 gives milliseconds. LastSave breaks score
            // ties in MergeUsers.
            User.LastSave = UnbiasedTime.Instance.Now().Ticks / 10000L;

            string json = User.ToJson();

            string hash = Encrypter.CalculateMD5Hash(json);

            Bf.Serialize(file, json + "-&&-" + hash);
            file.Close();

            File.Copy(Application.persistentDataPath + tempFileName, Application.persistentDataPath + fileName, true);

            if (cleanDirtyProperties)
                User.CleanDirtyProperties();

            if (Debug.isDebugBuild)
                Debug.Log("SaveLocalUser");
        }
        catch (Exception e)
        {
            if (file != null)
            {
                file.Close();
            }
            Debug.Log("SaveLocalUser ERROR" + e);
        }
	}

	/// <summary>
	/// Decides whether local or backend progress wins, and sets the booster and tutorial flags
	/// along the way.
	/// </summary>
	void MergeUsers(FrozenUser localUser, FrozenUser remoteUser, Action callback = null)
	{
        if (localUser.FBUserID == "Anonymous")
            DuplicatePlayerPrefs(remoteUser.FBUserID);

        bool removeBoosters = false;
        bool setDefautlBoosters = false;
        
        // Boosters are dropped when an existing account with a different id logs in on a device
        // that has no local file for it.
        if (remoteUser.IsNewUser == false 
            && remoteUser.FBUserID != localUser.FBUserID
            && Singleton<SaveManager>.Instance.UserHasLocalData(remoteUser.FBUserID) == false)
        {
            removeBoosters = true;
            Debug.Log("<color=orange>Boosters Removed</color>");
        }
        else if (remoteUser.IsNewUser && localUser.FBUserID != "Anonymous")
        {
            setDefautlBoosters = true;
            Debug.Log("<color=orange>Default Boosters</color>");
        }
        else
        {
            Debug.Log("<color=orange>Boosters keeped</color>");
        }

        if (remoteUser.IsNewUser && !PlayerPrefs.HasKey("LogFTUE"))
        {
            Debug.Log("<color=orange>FTUE 1</color>");
            PlayerPrefs.SetInt("LogFTUE", 1);
        }
        else if ((remoteUser.IsNewUser == false && remoteUser.FBUserID != localUser.FBUserID)
                 || (remoteUser.IsNewUser && remoteUser.FBUserID != "Anonymous" && remoteUser.FBUserID != localUser.FBUserID))
        {
            Debug.Log("<color=orange>FTUE 0</color>");
            PlayerPrefs.SetInt("LogFTUE", 0);
        }

        // When switching between two named accounts, the incoming account's own local file is
        // compared instead. Without that file, the remote user is taken as is.
        if (localUser.FBUserID != remoteUser.FBUserID
            && localUser.FBUserID != "Anonymous")
        {
            localUser = LoadLocalUser(remoteUser.FBUserID);

            if (localUser == null)
            {
                User = remoteUser;

                if (removeBoosters)
                    User.RemoveConsumableItems();

                if (setDefautlBoosters)
                    User.SetDefaultConsumableItems();

                if (!User.FillStars()) 
                    SaveLocalUser(false);
                if (User.IsDirty)
                    SaveRemoteUser();
            
                SetUserId(User.FBUserID);
                PlayerPrefs.SetInt(LOGOUT_PLAYER_PREFS_KEY, 0);
                UserInfoLoaded = true;
                Messenger.Broadcast("CoinsUpdated");
                if (OnUserInfoReceived != null)
                    OnUserInfoReceived();
                if (callback != null)
                    callback();
                
                return;
            }
        }
        // The player is asked only when the remote user isn't new, local has scores, and coins
        // differ. The answer arrives later through the callback.
        if (remoteUser.IsNewUser == false && localUser.NumScores > 0 
            && remoteUser.Coins != localUser.Coins)
        {
            Messenger.Broadcast<FrozenUser, FrozenUser, Action<bool>>("ShowDataConflict", localUser, remoteUser, (bool keepLocalData) => 
            {
                if (keepLocalData)
                {
                    remoteUser.ReplaceWithUser(localUser, false);
                    removeBoosters = false;
                }
                else
                {
                    remoteUser.GetLocalParamsFromUser(localUser);
                    remoteUser.MergeUserPrefsWithUser(localUser);
                }

                User = remoteUser;

                if (removeBoosters)
                    User.RemoveConsumableItems();

                DataMergeFinished(keepLocalData, callback);

                Messenger.Broadcast<Action>("CloseLoading", null);
            });
        }
        else
        {
            // Local wins if remote is new, has fewer scores, or has equal scores and an older
            // save. For example, with 12 scores each, remote LastSave 1000 and local 2000, local
            // is kept.
            if (remoteUser.IsNewUser
                || remoteUser.NumScores < localUser.NumScores
                || (remoteUser.NumScores == localUser.NumScores && remoteUser.LastSave < localUser.LastSave))
            {
                remoteUser.ReplaceWithUser(localUser);
            }
            else
            {
                remoteUser.GetLocalParamsFromUser(localUser);
                remoteUser.MergeUserPrefsWithUser(localUser);
            }

            User = remoteUser;

            if (removeBoosters)
                User.RemoveConsumableItems();

            if (setDefautlBoosters)
                User.SetDefaultConsumableItems();

            DataMergeFinished(false, callback);
        }
    }

    void DataMergeFinished(bool forceProgress = false, Action callback = null)
    {
        // The id and logout flag are stored first so the next Init loads this account's file.
        SetUserId(User.FBUserID);
        PlayerPrefs.SetInt(LOGOUT_PLAYER_PREFS_KEY, 0);

        if (!User.FillStars())
            SaveLocalUser(false);
        if (User.IsDirty)
            SaveRemoteUser(null, forceProgress);

        UserInfoLoaded = true;
        Messenger.Broadcast("CoinsUpdated");

        if (OnUserInfoReceived != null)
            OnUserInfoReceived();
            
        if (callback != null)
            callback();
    }

    public bool UserHasLocalData(string userId)
    {
        return File.Exists(Application.persistentDataPath + "/UserData_" + userId + ".dat");
    }

	/// <summary>
	/// Copies every existing "key+Anonymous" pref to "key+id" by its declared type. Other type
	/// names are skipped, and the anonymous keys stay.
	/// </summary>
	void DuplicatePlayerPrefs(string FBUserID)
	{
		Dictionary<string, string> playerPrefsKeys = Singleton<EventsManager>.Instance.GetPlayerPrefsKeys();
        
		foreach(KeyValuePair<string, string> kvp in playerPrefsKeys)
		{
			if (PlayerPrefs.HasKey(kvp.Key + "Anonymous"))
			{
				if (kvp.Value == "string")
				{
					PlayerPrefs.SetString(kvp.Key + FBUserID, PlayerPrefs.GetString(kvp.Key + "Anonymous"));
				}
				else if (kvp.Value == "int")
				{
					PlayerPrefs.SetInt(kvp.Key + FBUserID, PlayerPrefs.GetInt(kvp.Key + "Anonymous"));
				}
				else if (kvp.Value == "float")
				{
					PlayerPrefs.SetFloat(kvp.Key + FBUserID, PlayerPrefs.GetFloat(kvp.Key + "Anonymous"));
				}
			}
		}
	}
	#region Requests
	public void LoadInitialInfo(Action errorCallback = null)
	{
		StartCoroutine(LoadInitialInfoCoroutine(errorCallback));
	}

	private IEnumerator LoadInitialInfoCoroutine(Action errorCallback = null)
	{
		// wait until load is done
		while ( !Singleton<AppConfig>.Instance.ConfigLoaded || !Singleton<EventsManager>.Instance.EventsLoaded)
		{
			yield return new WaitForSeconds(0.1f);
		}

		Singleton<BackendManager>.Instance.LoadInitialInfo((BackendResponse.BackendErrorResponse Error, FrozenUser RemoteUser) =>
		{
			if (Error != null)
			{
				if (errorCallback != null)
					errorCallback();
			}
			else
			{
				MergeUsers(User, RemoteUser);
			}
		});
	}

	public void LoadFriendsProgress(List<string> friendsIds, Action<BackendResponse.BackendErrorResponse, List<FrozenUserProgress>> callback = null)
	{
		StartCoroutine(LoadFriendsProgressCoroutine(friendsIds, callback));
	}

	IEnumerator LoadFriendsProgressCoroutine(List<string> friendsIds, Action<BackendResponse.BackendErrorResponse, List<FrozenUserProgress>> callback = null)
	{
		// wait until load is done
		while (!Singleton<AppConfig>.Instance.ConfigLoaded)
		{
			yield return null;
		}

		Singleton<BackendManager>.Instance.LoadFriendsProgress(friendsIds, (BackendResponse.BackendErrorResponse Error, List<FrozenUserProgress> FriendsProgress) =>
		{
			callback(Error, FriendsProgress);
		});
	}

	void SaveRemoteUser(Action callback = null, bool ForceProgress = false)
	{
        // Only one backend save runs at a time, and a call made meanwhile is dropped along with
        // its callback. A user still dirty after success chains another save that carries the
        // callback.
        if (saving == false)
        {
            saving = true;
			Singleton<BackendManager>.Instance.SaveUser(User, (BackendResponse.BackendErrorResponse Error, FrozenUser NewUser) =>
			{
				saving = false;

				if (Error != null)
				{
					Debug.Log("SaveRemoteUser: " + Error.Desc);
				}
				else if (NewUser != null)
				{
					User.GetRemoteParamsFromUser(NewUser, true, true);
					User.UpdateWithPendingValues();
					Debug.Log("SaveRemoteUser");
					if (User.IsDirty)
					{
						SaveRemoteUser(callback, ForceProgress);
						return;
					}
				}
                else
                {
                    Debug.Log("<color=orange>[SaveManager] User saved is Null or it's not necessary to save the user in server</color>");
                }

				if (callback != null)
				{
					callback();
				}
			}, ForceProgress);
		}
    }

	public void DeleteUser(Action callback)
	{
		if (FrozenPeggleFacebookManager.IsUserLogged)
		{

			Singleton<BackendManager>.Instance.DeleteUser(User.FBUserID, (FrozenUser newUser) =>
			{
				if (newUser != null)
				{
					User = newUser;
					SaveLocalUser();
				}

				callback();
			});
		}
		else
		{
			User = new FrozenUser();
			SaveLocalUser();

			callback();
		}
	}
	#endregion

	#region User Id
	string GetUserId()
	{
		return PlayerPrefs.GetString(USER_PLAYER_PREFS_KEY, string.Empty);
	}

	void SetUserId(string userId)
	{
		PlayerPrefs.SetString(USER_PLAYER_PREFS_KEY, userId);
	}
	#endregion

	private sealed class StringOnlyBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			throw new SerializationException("Unexpected type in user data: " + typeName);
		}
	}
}
