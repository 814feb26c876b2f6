using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Player profile that adds lives, keys and power-ups to MobileUser, with a JSON round trip and a
/// local/cloud merge. Consumables come through GetLocalParamsFromUser, while progress and prefs
/// come through GetRemoteParamsFromUser.
/// </summary>
public class FrozenUser : MobileUser
{
	// Consumable items
	protected int lives;
	protected int keys;
	protected string waitTime;

	// Power ups
	protected int snowgiesPowerUps;
	protected int superAimPowerUps;
	protected int undoPowerUps;
	protected int boostersPackPowerUps;
	protected int sunBlastPowerUps;
	protected int fireballPowerUps;
	protected int growingBallPreLevelPowerUps;
	protected int doubleBallPreLevelPowerUps;
	protected int fireballPreLevelPowerUps;

	// New Lives System
	public int Lives
	{
		get { return lives; }
		set
		{
			if (value < 0)
				value = 0;

			// Clamping comes first, so setting a negative value while already at 0 broadcasts
			// nothing. LivesUpdated fires only on an actual change.
			if(value != lives)
			{
				lives = value;
				Messenger.Broadcast("LivesUpdated");
			}
		}
	}

	public int Keys
	{
		get { return keys; }
		set
		{
			if (value < 0)
				value = 0;

			keys = value;
		}
	}

	public string WaitTime
	{
		get { return waitTime; }
		set
		{ waitTime = value; }
	}

	public List<string> PendingLivesRequests { get; set; }
	public List<string> ConsumedLivesRequests { get; set; }


	// Power Ups
	public int SnowgiesPowerUps
	{
		get { return snowgiesPowerUps; }
		set
		{
			// Counts never go below 0, so spending more than the stock, or adding a negative
			// quantity through IncreaseProperty, leaves 0.
			if (value < 0)
				value = 0;

			snowgiesPowerUps = value;
		}
	}

	public int SuperAimPowerUps
	{
		get { return superAimPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			superAimPowerUps = value;
		}
	}

	public int UndoPowerUps 
	{
		get { return undoPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			undoPowerUps = value;
		}
	}

	public int BoostersPackPowerUps
	{
		get { return boostersPackPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			boostersPackPowerUps = value;
		}
	}

	public int SunBlastPowerUps
	{
		get { return sunBlastPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			sunBlastPowerUps = value;
		}
	}

	public int FireballPowerUps
	{
		get { return fireballPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			fireballPowerUps = value;
		}
	}

	public int GrowingBallPreLevelPowerUps
	{
		get { return growingBallPreLevelPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			growingBallPreLevelPowerUps = value;
		}
	}

	public int DoubleBallPreLevelPowerUps
	{
		get { return doubleBallPreLevelPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			doubleBallPreLevelPowerUps = value;
		}
	}

	public int FireballPreLevelPowerUps
	{
		get { return fireballPreLevelPowerUps; }
		set
		{
			if (value < 0)
				value = 0;

			fireballPreLevelPowerUps = value;
		}
	}

	// IsPayer = Has EVER paid anything during the game
	public bool IsPayer
	{
		get { return GetIntUserPref("tag_Payer", 0) != 0; }
		// The tag can only be set, never cleared: assigning false leaves the stored tag as it is.
		set { if (value) SetIntUserPref("tag_Payer", 1); }
	}


	// String builder that replaces json serializer
	StringBuilder stringBuilder = new StringBuilder();


	// Constructors
	public FrozenUser() : base()
	{
		// Init
		Lives = Singleton<AppConfig>.Instance.DefaultLives;
		Keys = Singleton<AppConfig>.Instance.DefaultKeys;
		WaitTime = "0";

		// Init with deafault values
		SnowgiesPowerUps = Singleton<AppConfig>.Instance.DefaultSnowgiesPowerUps;
		SuperAimPowerUps = Singleton<AppConfig>.Instance.DefaultSuperAimPowerUps;
		UndoPowerUps = Singleton<AppConfig>.Instance.DefaultUndoPowerUps;
		BoostersPackPowerUps = Singleton<AppConfig>.Instance.DefaultBoostersPackPowerUps;
		SunBlastPowerUps = Singleton<AppConfig>.Instance.DefaultSunBlastPowerUps;
		FireballPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPowerUps;
		GrowingBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultGrowingBallPreLevelPowerUps;
		DoubleBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultDoubleBallPreLevelPowerUps;
		FireballPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPreLevelPowerUps;

		// Init pending lists
		PendingLivesRequests = new List<string>();
		ConsumedLivesRequests = new List<string>();

		Scores = String.Empty;
		Stars = String.Empty;
		// Always init at 0 the maximum level gathered from passed data
		MaxLevel = 0;

		// The defaults assigned above must not count as unsaved changes, so this has to stay after
		// all assignments.
		CleanDirtyProperties();
	}

	// Construct from a MobileUser
	public FrozenUser(MobileUser mobileUser) : this()
	{
		FBUserID = mobileUser.FBUserID;
		Name = mobileUser.Name;
		FirstName = mobileUser.FirstName;
		Score = mobileUser.Score;
		Coins = mobileUser.Coins;
		WheelTime = mobileUser.WheelTime;
		UserPrefs = mobileUser.UserPrefs;
		PendingTransactions = mobileUser.PendingTransactions;
		ProgressPrefs = mobileUser.ProgressPrefs;
		CleanDirtyProperties();
	}

	// Construct from json string
	public FrozenUser(string fromJson) : this(MiniJSON.Json.Deserialize(fromJson) as Dictionary<string, object>)
	{
	}
	
	public FrozenUser(Dictionary<string, object> dict) : this()
	{
		// Keys absent from dict keep the defaults set by the parameterless constructor. If the
		// text given to the string constructor is not a JSON object, dict is null and this line
		// throws.
		if (dict.ContainsKey("FBUserID"))
		{
			this.FBUserID = dict["FBUserID"].ToString();
		}
		if (dict.ContainsKey("Coins"))
		{
			// MiniJSON parses integers as long, and a boxed long can only be unboxed as long. So
			// the cast goes through long before narrowing to int, as for every numeric field
			// below.
			Coins = (int)(long)dict["Coins"];
		}
		if (dict.ContainsKey("Lives"))
		{
			Lives = (int)(long)dict["Lives"];
		}
		if (dict.ContainsKey("Keys"))
		{
			Keys = (int)(long)dict["Keys"];
		}
		if (dict.ContainsKey("WaitTime"))
		{
			WaitTime = dict["WaitTime"].ToString();
		}

		// Power Ups
		if (dict.ContainsKey("SnowgiesPowerUps"))
		{
			SnowgiesPowerUps = (int)(long)dict["SnowgiesPowerUps"];
		}
		if (dict.ContainsKey("SuperAimPowerUps"))
		{
			SuperAimPowerUps = (int)(long)dict["SuperAimPowerUps"];
		}
		if (dict.ContainsKey("UndoPowerUps"))
		{
			UndoPowerUps = (int)(long)dict["UndoPowerUps"];
		}
		if (dict.ContainsKey("BoostersPackPowerUps"))
		{
			BoostersPackPowerUps = (int)(long)dict["BoostersPackPowerUps"];
		}
		if (dict.ContainsKey("SunBlastPowerUps"))
		{
			SunBlastPowerUps = (int)(long)dict["SunBlastPowerUps"];
		}
		if (dict.ContainsKey("FireballPowerUps"))
		{
			FireballPowerUps = (int)(long)dict["FireballPowerUps"];
		}
		if (dict.ContainsKey("GrowingBallPreLevelPowerUps"))
		{
			GrowingBallPreLevelPowerUps = (int)(long)dict["GrowingBallPreLevelPowerUps"];
		}
		if (dict.ContainsKey("DoubleBallPreLevelPowerUps"))
		{
			DoubleBallPreLevelPowerUps = (int)(long)dict["DoubleBallPreLevelPowerUps"];
		}
		if (dict.ContainsKey("FireballPreLevelPowerUps"))
		{
			FireballPreLevelPowerUps = (int)(long)dict["FireballPreLevelPowerUps"];
		}

		if (dict.ContainsKey("PendingLivesRequests"))
		{
			// The list is rebuilt rather than appended to, replacing the empty default.
			PendingLivesRequests = new List<string>();
			foreach (object element in ((List<object>) dict["PendingLivesRequests"]))
			{
				PendingLivesRequests.Add(element.ToString());
			}
		}

		if (dict.ContainsKey("ConsumedLivesRequests"))
		{
			ConsumedLivesRequests = new List<string>();
			foreach (object element in ((List<object>) dict["ConsumedLivesRequests"]))
			{
				ConsumedLivesRequests.Add(element.ToString());
			}
		}

		if (dict.ContainsKey("WheelTime"))
		{
			// This is parsed from text because the deserialized value is a boxed long.
			WheelTime = Int32.Parse(dict["WheelTime"].ToString());
		}
		if (dict.ContainsKey("UserPrefs"))
		{
			// Prefs are kept as a JSON string. ToJson writes it back unquoted, so it must always
			// hold valid JSON text.
			UserPrefs = MiniJSON.Json.Serialize(dict["UserPrefs"]);
		}
		if (dict.ContainsKey("PendingTransactions"))
		{
			PendingTransactions = MiniJSON.Json.Serialize(dict["PendingTransactions"]);
		}
		if (dict.ContainsKey("Progress"))
		{
			// The "Progress" key carries Scores, and ToJson writes Scores under the same key.
			Scores = (string)dict["Progress"];
		}
		if (dict.ContainsKey("ProgressPrefs"))
		{
			ProgressPrefs = MiniJSON.Json.Serialize(dict["ProgressPrefs"]);
		}
		if (dict.ContainsKey("Stars"))
		{
			Stars = (string)dict["Stars"];
		}
		if (dict.ContainsKey("LastSave"))
		{
			LastSave = (long)dict["LastSave"];
		}
		if (dict.ContainsKey("NewUser"))
		{
			// MiniJSON yields a bool, and its text "True" or "False" is accepted by Boolean.Parse.
			IsNewUser = Boolean.Parse(dict["NewUser"].ToString());
		}

		// This clears the flags the property setters raised while loading, so a freshly loaded
		// profile is not seen as changed.
		CleanDirtyProperties();
	}


	// Json representation
	public string ToJson()
	{
		// The builder is shared by every call, and resetting the length discards the previous
		// output before building again.
		stringBuilder.Length = 0;
		
		stringBuilder.Append("{\"FBUserID\":\"");
		stringBuilder.Append(FBUserID);
		stringBuilder.Append("\",\"Name\":\"");
		stringBuilder.Append(Name);
		stringBuilder.Append("\",\"Score\":");
		stringBuilder.Append(Score);
		stringBuilder.Append(",\"Lives\":");
		stringBuilder.Append(Lives);
		stringBuilder.Append(",\"Keys\":");
		stringBuilder.Append(Keys);
		stringBuilder.Append(",\"WaitTime\":\"");
		stringBuilder.Append(WaitTime);
		stringBuilder.Append("\"");

		// Power Ups data
		stringBuilder.Append(",\"SnowgiesPowerUps\":");
		stringBuilder.Append(SnowgiesPowerUps);
		stringBuilder.Append(",\"SuperAimPowerUps\":");
		stringBuilder.Append(SuperAimPowerUps);
		stringBuilder.Append(",\"UndoPowerUps\":");
		stringBuilder.Append(UndoPowerUps);
		stringBuilder.Append(",\"BoostersPackPowerUps\":");
		stringBuilder.Append(BoostersPackPowerUps);
		stringBuilder.Append(",\"SunBlastPowerUps\":");
		stringBuilder.Append(SunBlastPowerUps);
		stringBuilder.Append(",\"FireballPowerUps\":");
		stringBuilder.Append(FireballPowerUps);
		stringBuilder.Append(",\"GrowingBallPreLevelPowerUps\":");
		stringBuilder.Append(GrowingBallPreLevelPowerUps);
		stringBuilder.Append(",\"DoubleBallPreLevelPowerUps\":");
		stringBuilder.Append(DoubleBallPreLevelPowerUps);
		stringBuilder.Append(",\"FireballPreLevelPowerUps\":");
		stringBuilder.Append(FireballPreLevelPowerUps);
		stringBuilder.Append(",\"PendingLivesRequests\":");
		stringBuilder.Append(MiniJSON.Json.Serialize(PendingLivesRequests));
		stringBuilder.Append(",\"ConsumedLivesRequests\":");
		stringBuilder.Append(MiniJSON.Json.Serialize(ConsumedLivesRequests));
		stringBuilder.Append(",\"Coins\":");
		stringBuilder.Append(Coins);
		stringBuilder.Append(",\"WheelTime\":");
		stringBuilder.Append(WheelTime);
		stringBuilder.Append(",\"UserPrefs\":");
		// These three values are appended raw, not quoted, because they already hold serialized
		// JSON.
		stringBuilder.Append(UserPrefs);
		stringBuilder.Append(",\"PendingTransactions\":");
		stringBuilder.Append(PendingTransactions);
		stringBuilder.Append(",\"Progress\":\"");
		stringBuilder.Append(Scores);
		stringBuilder.Append("\"");
		stringBuilder.Append(",\"ProgressPrefs\": ");
		stringBuilder.Append(ProgressPrefs);
		stringBuilder.Append(",\"Stars\":\"");
		stringBuilder.Append(Stars);
		stringBuilder.Append("\"");
		stringBuilder.Append(",\"LastSave\":");
		stringBuilder.Append(LastSave);
		stringBuilder.Append("}");
		
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Returns false and changes nothing for properties it does not handle. Power-up events are
	/// broadcast even when quantity is 0 or negative.
	/// </summary>
	public bool IncreaseProperty(FrozenUserProperty property, int quantity, bool wheelBehavior = false)
	{
		if (property == FrozenUserProperty.SnowgiesPowerUps)
		{
			SnowgiesPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.SNOWGIES);
		}
		else if (property == FrozenUserProperty.SuperAimPowerUps)
		{
			SuperAimPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.SUPER_AIM);
		}
		else if (property == FrozenUserProperty.UndoPowerUps)
		{
			UndoPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.UNDO);
		}
		else if (property == FrozenUserProperty.BoostersPackPowerUps)
		{
			BoostersPackPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.BOOSTERS_PACK);
		}
		else if (property == FrozenUserProperty.SunBlastPowerUps)
		{
			SunBlastPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.SUN_BLAST);
		}
		else if (property == FrozenUserProperty.FireballPowerUps)
		{
			FireballPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.FIREBALL);
		}
		else if (property == FrozenUserProperty.GrowingBallPreLevelPowerUps)
		{
			GrowingBallPreLevelPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.GROWING_BALL_PRE_LEVEL);
		}
		else if (property == FrozenUserProperty.DoubleBallPreLevelPowerUps)
		{
			DoubleBallPreLevelPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.DOUBLE_BALL_PRE_LEVEL);
		}
		else if (property == FrozenUserProperty.FireballPreLevelPowerUps)
		{
			FireballPreLevelPowerUps += quantity;
			Messenger.Broadcast("PowerUpsAdded", PowerUpType.FIREBALL_PRE_LEVEL);
		}
		else if (property == FrozenUserProperty.Coins)
		{
			Coins += quantity;
		}
		else if (property == FrozenUserProperty.Lives)
		{
			// This is the coin value of one life, truncated by integer division, times quantity.
			// With refillLives 90 and MaxLives 5, one life is worth 18 coins, so 2 lives are worth
			// 36. With 100 over 6, one life is worth 16.
			int linkedCoins = quantity * (Singleton<AppConfig>.Instance.VirtualInApps["refillLives"] / Singleton<LivesSystem>.Instance.MaxLives);

			if (wheelBehavior)
			{
				// If the reward are lives, check for replacing them with coins
				if (Singleton<LivesSystem>.Instance.Lives + quantity > Singleton<LivesSystem>.Instance.MaxLives)
				{
					Coins += linkedCoins;
				}
				else
				{
					Singleton<LivesSystem>.Instance.AddLives(quantity);
				}
			}
			else
			{
				Singleton<LivesSystem>.Instance.AddLives(quantity);
			}
		}
		else if (property == FrozenUserProperty.InfiniteLives)
		{
			Singleton<LivesSystem>.Instance.GiveInfiniteLives(quantity);
		}
		else if (property == FrozenUserProperty.ElsaDressSpring)
		{
			SetIntUserPref("elsa_spring", 1);
		}
		else
		{
			return false;
		}

		return true;
	}

	// Get just the non local parameteres from user
	public void GetRemoteParamsFromUser(FrozenUser otherUser, bool cleanDirty = true, bool mergeProgressPrefs = true)
	{
		if(null == otherUser)
			return;

		Coins = otherUser.Coins;
		WheelTime = otherUser.WheelTime;

		PendingTransactions = otherUser.PendingTransactions;
		Scores = otherUser.Scores;
		Stars = otherUser.Stars;
		LastSave = otherUser.LastSave;

		IsNewUser = otherUser.IsNewUser;

		// Join both progress prefs if needed
		if (mergeProgressPrefs == true)
		{
			MergeProgressPrefsWithUser(otherUser);
		}
		else
		{
			ProgressPrefs = otherUser.ProgressPrefs;
			// A wholesale copy is marked dirty so the taken prefs are saved again, unless
			// cleanDirty clears it below.
			progressPrefsDirty = true;
		}

		// Also merge user prefs to avoid loosing some info from being added when initting the game
		MergeUserPrefsWithUser(otherUser);

		// This runs after both merges, so with cleanDirty true any dirty flags the merges raised
		// are cleared too. ReplaceWithUser passes false to keep them.
		if (cleanDirty == true)
		{
			CleanDirtyProperties();
		}
	}

	// Get just the local parameteres from user
	public void GetLocalParamsFromUser(FrozenUser otherUser)
	{
		if (null == otherUser)
			return;

		GetFBDataFromUser(otherUser);

		// New Lives system
		Lives = otherUser.Lives;
		Keys = otherUser.Keys;
		WaitTime = otherUser.WaitTime;

		// Power Ups
		SnowgiesPowerUps = otherUser.SnowgiesPowerUps;
		SuperAimPowerUps = otherUser.SuperAimPowerUps;
		UndoPowerUps = otherUser.UndoPowerUps;
		BoostersPackPowerUps = otherUser.BoostersPackPowerUps;
		SunBlastPowerUps = otherUser.SunBlastPowerUps;
		FireballPowerUps = otherUser.FireballPowerUps;
		GrowingBallPreLevelPowerUps = otherUser.GrowingBallPreLevelPowerUps;
		DoubleBallPreLevelPowerUps = otherUser.DoubleBallPreLevelPowerUps;
		FireballPreLevelPowerUps = otherUser.FireballPreLevelPowerUps;

		// New Lives system
		PendingLivesRequests = otherUser.PendingLivesRequests;
		ConsumedLivesRequests = otherUser.ConsumedLivesRequests;
	}

	public void ReplaceWithUser(FrozenUser otherUser, bool mergeProgressPrefs = false)
	{
		if (null == otherUser)
			return;

		// First the ones belonging to the remote user
		GetRemoteParamsFromUser(otherUser, false, mergeProgressPrefs);

		// Then the ones we decided
		GetLocalParamsFromUser(otherUser);
	}

	// Reset consumable items to their default values
	public void SetDefaultConsumableItems()
	{
		// New Lives system
		Lives = Singleton<AppConfig>.Instance.DefaultLives;
		Keys = Singleton<AppConfig>.Instance.DefaultKeys;
		WaitTime = "0";

		// Power Ups
		SnowgiesPowerUps = Singleton<AppConfig>.Instance.DefaultSnowgiesPowerUps;
		SuperAimPowerUps = Singleton<AppConfig>.Instance.DefaultSuperAimPowerUps;
		UndoPowerUps = Singleton<AppConfig>.Instance.DefaultUndoPowerUps;
		BoostersPackPowerUps = Singleton<AppConfig>.Instance.DefaultBoostersPackPowerUps;
		SunBlastPowerUps = Singleton<AppConfig>.Instance.DefaultSunBlastPowerUps;
		FireballPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPowerUps;
		GrowingBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultGrowingBallPreLevelPowerUps;
		DoubleBallPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultDoubleBallPreLevelPowerUps;
		FireballPreLevelPowerUps = Singleton<AppConfig>.Instance.DefaultFireballPreLevelPowerUps;
	}

	// Remove consumable items
	public void RemoveConsumableItems()
	{
		// Lives are left as they are; only keys and power-ups are zeroed.
		Keys = 0;

		// Power Ups
		SnowgiesPowerUps = 0;
		SuperAimPowerUps = 0;
		UndoPowerUps = 0;
		BoostersPackPowerUps = 0;
		SunBlastPowerUps = 0;
		FireballPowerUps = 0;
		GrowingBallPreLevelPowerUps = 0;
		DoubleBallPreLevelPowerUps = 0;
		FireballPreLevelPowerUps = 0;
	}

	public void UpdateWithPendingValues()
	{	
		// Update all the local parameters if anything has been editd
		Coins += coinsDifferencePending;

		if (wheelTimeDirtyPending == true)
		{
			wheelTimeDirtyPending = false;
			WheelTime = wheelTimePending;
		}

		// Do the same for the scores dictionay
		foreach (var item in ScoresDictPending)
		{
			// For each level, the higher pending score wins. A lower pending value is dropped, and
			// a missing key is simply added.
			if (!(ScoresDict.ContainsKey(item.Key)) || item.Value > ScoresDict[item.Key])
			{
				ScoresDict[item.Key] = item.Value;
				progressDirty = true;
			}
		}

		foreach (var item in StarsDictPending)
		{
			// Stars follow the same rule: the higher value per level is kept.
			if (!(StarsDict.ContainsKey(item.Key)) || item.Value > StarsDict[item.Key])
			{
				StarsDict[item.Key] = item.Value;
				starsDirty = true;
			}
		}

		// Do the same for progress prefs
		foreach (var item in ProgressPrefsDictPending)
		{
			// Prefs are compared as text, so a value that reads the same is not rewritten and does
			// not mark the set dirty.
			if (!(ProgressPrefsDict.ContainsKey(item.Key)) || ProgressPrefsDict[item.Key].ToString() != item.Value.ToString())
			{
				ProgressPrefsDict[item.Key] = item.Value;
				progressPrefsDirty = true;
			}
		}

		// Do the same for user prefs
		foreach (var item in UserPrefsDictPending)
		{
			if (!UserPrefsDict.ContainsKey(item.Key) || UserPrefsDict[item.Key].ToString() != item.Value.ToString())
			{
				UserPrefsDict[item.Key] = item.Value;
				userPrefsDirty = true;
			}
		}

		// Same with transactions
		foreach (string item in PendingTransactionsListPending)
		{
			// A transaction that is already pending or already consumed is not added again.
			if (!(PendingTransactionsList.Contains(item)) && !(ConsumedTransactionsList.Contains(item)))
			{
				PendingTransactionsList.Add(item);
				pendingTransactionsDirty = true;
			}
		}

		// Re-calculate maxLevel based on the updated datasets
		CalculateMaxLevel();

		// Clear datasets after updating references
		wheelTimePending = 0;
		coinsDifferencePending = 0;
		ScoresDictPending = new Dictionary<int, int>();
		StarsDictPending = new Dictionary<int, int>();
		ProgressPrefsDictPending = new Dictionary<string, object>();
		UserPrefsDictPending = new Dictionary<string, object>();
		PendingTransactionsListPending = new List<string>();
	}

	/// <summary>
	/// Merges the progress prefs with user.
	/// </summary>
	/// <param name="remoteUser">Remote user.</param>
	private new void MergeProgressPrefsWithUser(FrozenUser remoteUser)
	{
		// Work with our current snapshot
		foreach (string remoteKey in remoteUser.ProgressPrefsDict.Keys)
		{
			object remoteValue = remoteUser.ProgressPrefsDict[remoteKey];

			if(remoteKey == "int_RoadblockWaitTime")
			{
				// This must run before IsUserInRoadblock is read, so the check reflects the
				// current map state.
				MapController.RefreshRoadblockInfo();

				// If right now we are in roadblock --> Check incoming value for merge
				if (MapController.IsUserInRoadblock == true)
				{
					object localValue;
					ProgressPrefsDict.TryGetValue(remoteKey, out localValue);
					// Values are parsed from their text because numbers loaded from JSON arrive as
					// long, while locally set ones may be int. A missing key gives null, which
					// maps to -1.
					int localIntValue = localValue != null ? Int32.Parse(localValue.ToString()) : -1;

					object remoteIntValue;
					remoteUser.ProgressPrefsDict.TryGetValue(remoteKey, out remoteIntValue);
					int remoteIntValueToTake = remoteIntValue != null ? Int32.Parse(remoteIntValue.ToString()) : -1;

					// If local was not set --> Pick remote
					int mergedValue = localIntValue == -1 ? remoteIntValueToTake : localIntValue;

					// If both are not -1 and local is lower than remote --> Pick local
					if(localIntValue != -1 && remoteIntValueToTake != -1 && localIntValue < remoteIntValueToTake)
						mergedValue = localIntValue;

					// If both are not -1 and remote is equal or lower than local --> Pick remote
					if (localIntValue != -1 && remoteIntValueToTake != -1 && localIntValue >= remoteIntValueToTake)
						mergedValue = remoteIntValueToTake;

					SetValueInProgressPrefs(remoteKey, mergedValue);
				}
				else // If right now we do not know and don't care for remote
				{
					// Outside a roadblock, the stored wait time is reset to "-1" whatever either
					// side held.
					SetValueInProgressPrefs(remoteKey, "-1");
				}
			}
			// if the key does not exist --> Insert it
			else if (!ProgressPrefsDict.ContainsKey(remoteKey))
			{
				// Existing local progress prefs are kept. The remote side only fills keys the
				// local side lacks.
				SetValueInProgressPrefs(remoteKey, remoteValue);
			}
		}

		// After inserting the missing keys
		foreach (string localKey in ProgressPrefsDict.Keys)
		{
			// If remote does not have any value --> Mark it as dirty
			if (!remoteUser.ProgressPrefsDict.ContainsKey(localKey))
			{
				progressPrefsDirty = true;
				break;
			}
		}
	}

	public void MergeUserPrefsWithUser(FrozenUser remoteUser)
	{
		// Work with our current snapshot
		foreach (string remoteKey in remoteUser.UserPrefsDict.Keys)
		{
			object remoteValue = remoteUser.UserPrefsDict[remoteKey];

			// if the key does not exist --> Insert it
			if (!UserPrefsDict.ContainsKey(remoteKey))
			{
				SetValueInUserPrefs(remoteKey, remoteValue);
			}
			// If it does exist ---> Compare values according to each key
			else
			{
				switch(remoteKey)
				{
					// In this case we want to take same value than higher date save, not higher number
					case "string_WheelFreeSpins":
					case "string_WheelPremiumSpins":
					case "string_WheelAdsSpins":

						List<string> localList = new List<string>();
						foreach (object i in MiniJSON.Json.Deserialize(UserPrefsDict[remoteKey].ToString()) as List<object>)
						{
							localList.Add(i as string);
						}
						
						List<string> remoteList = new List<string>();
						foreach (object i in MiniJSON.Json.Deserialize(remoteUser.UserPrefsDict[remoteKey].ToString()) as List<object>)
						{
							remoteList.Add(i as string);
						}

						// Compare date save
						if (Int32.Parse(localList[localList.Count - 1].Split(',')[0]) < Int32.Parse(remoteList[remoteList.Count - 1].Split(',')[0]))
						{
							SetValueInUserPrefs(remoteKey, remoteUser.UserPrefsDict[remoteKey]);
						}

						break;

					default:
						// Numeric prefs keep the larger of the two values, e.g. local 3 and remote
						// 5 give 5.
						if (remoteKey.StartsWith("int_"))
						{
							int localIntValue = Int32.Parse(UserPrefsDict[remoteKey].ToString());
							int remoteIntValueToTake = Int32.Parse(remoteUser.UserPrefsDict[remoteKey].ToString());

							if (localIntValue != remoteIntValueToTake)
								SetValueInUserPrefs(remoteKey, Math.Max(localIntValue, remoteIntValueToTake));
						}
						else if (remoteKey.StartsWith("float_"))
						{
							float localFloatValue = float.Parse(UserPrefsDict[remoteKey].ToString());
							float remoteFloatValueToTake = float.Parse(remoteUser.UserPrefsDict[remoteKey].ToString());

							if (localFloatValue != remoteFloatValueToTake)
								SetValueInUserPrefs(remoteKey, Math.Max(localFloatValue, remoteFloatValueToTake));
						}
						else if (remoteKey.StartsWith("string_"))
						{
							// Take later
							if (LastSave < remoteUser.LastSave && UserPrefsDict[remoteKey] != remoteUser.UserPrefsDict[remoteKey])
							{
								SetValueInUserPrefs(remoteKey, remoteUser.UserPrefsDict[remoteKey]);
							}
						}

						break;
				}
			}
		}

		// After inserting the missing keys
		foreach (string localKey in UserPrefsDict.Keys)
		{
			// If remote does not have any value --> Mark it as dirty
			if (!remoteUser.UserPrefsDict.ContainsKey(localKey))
			{
				userPrefsDirty = true;
				break;
			}
		}
	}

	// Shortcut functions
	void SetValueInProgressPrefs(string key, object value)
	{
		// The prefix picks the setter and is removed from the key. Keys without int_, float_ or
		// string_ are ignored.
		if (key.StartsWith("int_"))
		{
			SetIntProgressPref(key.Replace("int_", String.Empty), Int32.Parse(value.ToString()), false);
		}
		else if (key.StartsWith("float_"))
		{
			SetFloatProgressPref(key.Replace("float_", String.Empty), float.Parse(value.ToString()));
		}
		else if (key.StartsWith("string_"))
		{
			SetStringProgressPref(key.Replace("string_", String.Empty), value.ToString());
		}
	}

	void SetValueInUserPrefs(string key, object value)
	{
		if (key.StartsWith("int_"))
		{
			SetIntUserPref(key.Replace("int_", String.Empty), Int32.Parse(value.ToString()));
		}
		else if (key.StartsWith("float_"))
		{
			SetFloatUserPref(key.Replace("float_", String.Empty), float.Parse(value.ToString()));
		}
		else if (key.StartsWith("string_"))
		{
			SetStringUserPref(key.Replace("string_", String.Empty), value.ToString());
		}
	}
}
