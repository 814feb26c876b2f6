using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;
using System.Text;

public class MobileUser : FacebookUser {		
	protected bool coinsDirty;
	protected bool wheelTimeDirty;
	protected bool progressDirty;	
	protected bool starsDirty;
	protected bool progressPrefsDirty;
	protected bool userPrefsDirty;
	protected bool pendingTransactionsDirty;	

	protected int coins;	
	protected int coinsDifference = 0;
	protected int wheelTime;	

	// Used while the game is saving to store values temporarily
	protected int coinsDifferencePending = 0;	

	protected bool wheelTimeDirtyPending;
	protected int wheelTimePending;
	protected Dictionary<int, int> ScoresDictPending = new Dictionary<int, int>();
	protected Dictionary<int, int> StarsDictPending = new Dictionary<int, int>();	
	protected Dictionary<string,object> UserPrefsDictPending = new Dictionary<string, object>();
	protected Dictionary<string,object> ProgressPrefsDictPending = new Dictionary<string, object>();
	protected List<string> PendingTransactionsListPending = new List<string>();
	

	protected Dictionary<int, int> ScoresDict = new Dictionary<int, int>();
	protected Dictionary<int, int> StarsDict = new Dictionary<int, int>();	
	protected Dictionary<string,object> UserPrefsDict = new Dictionary<string, object>();
	protected Dictionary<string,object> ProgressPrefsDict = new Dictionary<string, object>();
	protected List<string> PendingTransactionsList = new List<string>();
	protected List<string> ConsumedTransactionsList = new List<string>();

	StringBuilder stringBuilder = new StringBuilder();
	
	public MobileUser() : base() {		
		// Set init values
		Coins = Singleton<AppConfig>.Instance.DefaultCoins;
		WheelTime = 0;
		UserPrefs = "{}";
		PendingTransactions = "[]";
		ProgressPrefs = "{}";	
		IsNewUser = false;
		// Clearing last keeps the defaults assigned above from being reported as changes on the
		// first save.
		CleanDirtyProperties();
	}
	
	public int Coins
	{
		get{ return this.coins; }
		set{
			if(value != this.coins) {
				if (!Singleton<SaveManager>.Instance.IsSaving) {
					// Coins are saved as a running difference, not a total: 100 -> 80 -> 95 gives
					// coinsDifference -5. While a save is in flight the change goes to the pending
					// difference and coinsDirty stays as it was, so the save in progress does not
					// pick it up.
					coinsDifference += value - this.coins;
					coinsDirty = true;
				} else {
					coinsDifferencePending += value - this.coins;
				}
				// Only decreases count as spending. In the 100 -> 80 -> 95 example SpentCoins
				// grows by 20, and the later rise back to 95 does not reduce it.
				int difference = this.coins - value;
				if (difference > 0) {
					int spent = SpentCoins;
					if (Singleton<SaveManager>.Instance.IsSaving && UserPrefsDictPending.ContainsKey("int_spentCoins")) {
						spent = int.Parse(UserPrefsDictPending["int_spentCoins"].ToString());
					}
					SpentCoins = spent + difference;
				}
				this.coins = value;
				Messenger.Broadcast("CoinsUpdated");
			}
		}
	}

	public int WheelTime {
		get {
			// A stored 0 is never returned; the getter turns it into 1 and keeps it.
			if (this.wheelTime == 0) {
				this.wheelTime = 1;
			}
			return this.wheelTime;
		}
		set {
			if (value != this.wheelTime) {
				// During a save the value is kept for later but is also applied and marked dirty
				// at once, unlike Coins.
				if (Singleton<SaveManager>.Instance.IsSaving) {
					wheelTimePending = value;
					wheelTimeDirtyPending = true;
				}
				this.wheelTimeDirty = true;
				this.wheelTime = value;
			}
		}
	}

	public string UserPrefs {
		get {
			return Json.Serialize(this.UserPrefsDict);
		}
		set {
			// Compares serialized JSON, so an equal dictionary in a different text form still
			// counts as a change only if its serialization differs.
			if (value != this.UserPrefs) {
				this.UserPrefsDict = Json.Deserialize(value) as Dictionary<string,object>;
				this.userPrefsDirty = true;
			}
		}
	}

	public string PendingTransactions 
	{
		get{ return Json.Serialize(this.PendingTransactionsList); }
		set{ 
			// The list is cleared first, so input that is not a JSON array leaves no transactions.
			// This setter never marks transactions dirty.
			this.PendingTransactionsList.Clear();
			List<object> obj = Json.Deserialize(value) as List<object>;
			if(obj != null){
				foreach(object o in obj) {
					PendingTransactionsList.Add(o.ToString());
				}
			}
		}
	}

	public string Scores
	{
		get{ return this.EncodeProgress(this.ScoresDict); }
		set{ 
			if( value != this.Scores ){
				this.ScoresDict = DecodeProgress(value);
				this.CalculateMaxLevel();
				this.progressDirty = true;
			}
		}
	}

	public string Stars
	{
		get{ return this.EncodeStars(this.StarsDict); }
		set{ 
			if( value != this.Stars ){
				this.StarsDict = DecodeStars(value);
				this.starsDirty = true;
			}
		}
	}

	public string ProgressPrefs 
	{
		get{ return Json.Serialize(this.ProgressPrefsDict); }
		set{ 
			// Non-object JSON falls back to an empty dictionary. This setter does not mark
			// progress prefs dirty either.
			this.ProgressPrefsDict = Json.Deserialize(value) as Dictionary<string,object>;	
			if (ProgressPrefsDict == null) {
				ProgressPrefsDict = new Dictionary<string, object>();
				Debug.LogError("ProgressPrefsDict was null!! What happened?! " + value);
			}
		}
	}
	
	public int MaxLevel { get; set; }
	public long LastSave { get; set; }
	
	public bool IsNewUser { get; protected set; }
		
	/// <summary>
	/// Removes all the dirty properties.
	/// </summary>
	public void CleanDirtyProperties(){
		// Only the flags and the coin difference are reset; the pending buffers and pending
		// difference are left untouched.
		this.coinsDirty = false;		
		this.wheelTimeDirty = false;
		this.userPrefsDirty = false;
		this.pendingTransactionsDirty = false;		
		this.coinsDifference = 0;
		this.progressDirty = false;
		this.starsDirty = false;
		this.progressPrefsDirty = false;
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is dirty or not
	/// </summary>
	/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
	public virtual bool IsDirty {
		get{ return this.coinsDirty || this.wheelTimeDirty || this.userPrefsDirty || this.pendingTransactionsDirty || this.progressPrefsDirty || this.progressDirty || this.starsDirty; }
	}

	public string GetStringUserPref(string key, string defaultValue = ""){
		if(this.UserPrefsDict.ContainsKey("string_"+key)){
			return this.UserPrefsDict["string_"+key].ToString();
		}else{
			return defaultValue;
		}
	}
	
	public int GetIntUserPref(string key, int defaultValue){
		int result = defaultValue;
		if(this.UserPrefsDict.ContainsKey("int_"+key)){
			try{
				result = int.Parse(this.UserPrefsDict["int_"+key].ToString());
			}catch(Exception ex){
				Debug.LogWarning("[FrozenUser] Error parsing int pref: " + key + ". Returning default value.  -> " + ex.ToString());
			}
		}
		return result;
	}
	
	public float GetFloatUserPref(string key, float defaultValue){
		float result = defaultValue;
		if(this.UserPrefsDict.ContainsKey("float_"+key)){
			try{
				result = float.Parse(this.UserPrefsDict["float_"+key].ToString());
			}catch(Exception ex){
				Debug.LogWarning("[FrozenUser] Error parsing float pref: " + key + ". Returning default value.  -> " + ex.ToString());
			}
		}
		return result;
	}
	
	public void SetStringUserPref(string key, string value){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			if(!this.UserPrefsDict.ContainsKey("string_"+key) || this.UserPrefsDict["string_"+key].ToString() != value){
				this.UserPrefsDict["string_"+key] = value;
				this.userPrefsDirty = true;
			}
		} else {
			// While saving, the value is buffered with no comparison, and a later write to the
			// same key replaces an earlier one.
			UserPrefsDictPending["string_"+key] = value;
		}
	}
	
	public void SetIntUserPref(string key, int value){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			// Ints and floats are stored as their string form, so change detection compares
			// strings.
			if(!this.UserPrefsDict.ContainsKey("int_"+key) || this.UserPrefsDict["int_"+key].ToString() != value.ToString()){
				this.UserPrefsDict["int_"+key] = value.ToString();
				this.userPrefsDirty = true;
			}
		} else {
			UserPrefsDictPending["int_"+key] = value.ToString();
		}
	}
	
	public void SetFloatUserPref(string key, float value){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			if(!this.UserPrefsDict.ContainsKey("float_"+key) || this.UserPrefsDict["float_"+key].ToString() != value.ToString()){
				this.UserPrefsDict["float_"+key] = value.ToString();
				this.userPrefsDirty = true;
			}
		} else {
			UserPrefsDictPending["float_"+key] = value.ToString();
		}
	}
	
	//
	// PROGRESS PREFS
	//
	
	public string GetStringProgressPref(string key, string defaultValue){
		if (ProgressPrefsDict == null) {
			Debug.LogError("ProgressPrefsDict was null!! What happened?!");
			ProgressPrefsDict = new Dictionary<string, object>();
		}
		if(this.ProgressPrefsDict.ContainsKey("string_"+key)){
			return this.ProgressPrefsDict["string_"+key].ToString();
		}else{
			return defaultValue;
		}
	}
	
	public int GetIntProgressPref(string key, int defaultValue){
		int result = defaultValue;
		if (ProgressPrefsDict == null) {
			ProgressPrefsDict = new Dictionary<string, object>();
			Debug.LogError("ProgressPrefsDict was null!! What happened?!");
		}
		if(this.ProgressPrefsDict.ContainsKey("int_"+key)){
			try{
				result = int.Parse(this.ProgressPrefsDict["int_"+key].ToString());
			}catch(Exception ex){
				Debug.LogWarning("[FrozenUser] Error parsing int pref: " + key + ". Returning default value.  -> " + ex.ToString());
			}
		}
		return result;
	}
	
	public float GetFloatProgressPref(string key, float defaultValue){
		float result = defaultValue;
		if (ProgressPrefsDict == null) {
			ProgressPrefsDict = new Dictionary<string, object>();
			Debug.LogError("ProgressPrefsDict was null!! What happened?!");
		}
		if(this.ProgressPrefsDict.ContainsKey("float_"+key)){
			try{
				result = float.Parse(this.ProgressPrefsDict["float_"+key].ToString());
			}catch(Exception ex){
				Debug.LogWarning("[FrozenUser] Error parsing float pref: " + key + ". Returning default value.  -> " + ex.ToString());
			}
		}
		return result;
	}
	
	public void SetStringProgressPref(string key, string value){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			if(!this.ProgressPrefsDict.ContainsKey("string_"+key) || this.ProgressPrefsDict["string_"+key].ToString() != value){
				this.ProgressPrefsDict["string_"+key] = value;
				this.progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["string_"+key] = value;
		}
	}
	
	public void SetIntProgressPref(string key, int value, bool force = false){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			// force marks progress prefs dirty even when the stored value is identical.
			if(force || !this.ProgressPrefsDict.ContainsKey("int_"+key) || this.ProgressPrefsDict["int_"+key].ToString() != value.ToString()){
				this.ProgressPrefsDict["int_"+key] = value.ToString();
				this.progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["int_"+key] = value.ToString();
		}
	}
	
	public void SetFloatProgressPref(string key, float value){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			if(!this.ProgressPrefsDict.ContainsKey("float_"+key) || this.ProgressPrefsDict["float_"+key].ToString() != value.ToString()){
				this.ProgressPrefsDict["float_"+key] = value.ToString();
				this.progressPrefsDirty = true;
			}
		} else {
			ProgressPrefsDictPending["float_"+key] = value.ToString();
		}
	}
	
	//
	// PENDING TRASACTIONS
	//
	
	public void AddPendingTransaction(string requestId){
		if (!Singleton<SaveManager>.Instance.IsSaving) {
			// Duplicate request ids are kept; Remove later drops only one occurrence.
			PendingTransactionsList.Add(requestId);
			this.pendingTransactionsDirty = true;
		} else {
			PendingTransactionsListPending.Add(requestId);
		}
	}
	
	public int GetPendingTransactionsCount(){
		return PendingTransactionsList.Count;
	}
	
	public string GetPendingTransactionWithIndex(int index){
		return PendingTransactionsList[index];
	}
	
	public bool RemovePendingTransaction(string requestId, bool consumed){
		Debug.Log("RemovePendingTransaction: " + requestId);
		bool removed = PendingTransactionsList.Remove(requestId); 		
		Debug.Log("Removed: " + removed);
		if(removed){
			this.pendingTransactionsDirty = true;
		}
		
		// A request id is recorded as consumed whenever consumed is true or a save is running,
		// even if it was not in the pending list.
		if (consumed || Singleton<SaveManager>.Instance.IsSaving) {
			ConsumedTransactionsList.Add(requestId);
		}
		return removed;
	}
	
	/// <summary>
	/// Gets all the modified properties and send the json used to send only those changes.
	/// </summary>
	/// <returns>The modified properties to save user.</returns>
	public virtual string GetModifiedPropertiesToSaveUser() {
		// Save or create only the dirty properties
		string properties = string.Empty;
		
		// Coins sends the accumulated difference as a bare number. WheelTime and Stars are sent as
		// quoted strings, and the pref and transaction values are embedded as raw JSON. The result
		// has no enclosing brackets and is empty when nothing is dirty, e.g.
		// {"Key":"Coins","Value":-5},{"Key":"WheelTime","Value":"3"}.
		if(coinsDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"Coins\",\"Value\":" + coinsDifference + "}";
		}
		if(wheelTimeDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"WheelTime\",\"Value\":\"" + WheelTime + "\"}";
		}
		if(userPrefsDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"UserPrefs\",\"Value\":" + UserPrefs + "}";
		}
		if(pendingTransactionsDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"PendingTransactions\",\"Value\":" + PendingTransactions + "}";
		}
		if(progressPrefsDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"ProgressPrefs\",\"Value\":" + ProgressPrefs + "}";
		}
		if(starsDirty){
			properties += (properties.Length > 0 ? "," : string.Empty) + "{\"Key\":\"Stars\",\"Value\":\"" + Stars + "\"}";
		}
		return properties;
	}

	/// <summary>
	/// Scores are never part of GetModifiedPropertiesToSaveUser; callers fetch them here, and null
	/// means unchanged.
	/// </summary>
	public string GetProgressIfModified() {
		if (progressDirty)
			return Scores;
		return null;
	}

	public string GetStarsIfModified() {
		if (starsDirty)
			return Stars;
		return null;
	}
		
	protected string EncodeProgress(Dictionary<int,int> scores){

		// The builder is shared, so it is emptied before each encode. Output is "levelId,value;"
		// per entry with a trailing ';', e.g. "12,3500;40,900;", in dictionary enumeration order.
		stringBuilder.Length = 0;
		// level_id,score;
		foreach( KeyValuePair<int,int> kv in scores ){
			stringBuilder.Append(kv.Key);
			stringBuilder.Append(",");
			stringBuilder.Append(kv.Value);
			stringBuilder.Append(";");
		}
		return stringBuilder.ToString();
	}

	protected string EncodeStars(Dictionary<int,int> stars){

		stringBuilder.Length = 0;
		// level_id,stars;
		foreach( KeyValuePair<int,int> kv in stars ){
			stringBuilder.Append(kv.Key);
			stringBuilder.Append(",");
			stringBuilder.Append(kv.Value);
			stringBuilder.Append(";");
		}
		return stringBuilder.ToString();
	}
	
	public static Dictionary<int,int> DecodeProgress (string progress){		

		Dictionary<int,int> result = new Dictionary<int, int>();
		if( string.IsNullOrEmpty(progress) ){
			return result;
		}
		// The encoded progress is raw-encoded
		// Format "level_id,score;"
		// So to decode that, we need first to split it by ";"
		// And later by ","
		string[] levelArray = progress.Split(';');
		// Foreach level on that array
		foreach( string s in levelArray){
			// Empty segments come from the trailing ';' and are skipped.
			if( string.IsNullOrEmpty(s) ){
				continue;
			}
			// split by comma
			string[] values = s.Split(',');
			// Any malformed entry, such as three fields, a single field, non-numeric text or a
			// repeated level id, makes the whole result null rather than a partial dictionary.
			if( values.Length > 2 ){
				Debug.LogError(string.Empty); 
				return null;
			}
			try{
				result.Add(int.Parse(values[0]), int.Parse(values[1]));
			} catch (Exception ex) {
				Debug.LogError("[FrozenUser] Parsing user progress error: " + progress + " - " + ex.ToString());
				return null;
			}
		}
		
		return result;
		
	}

	public static Dictionary<int,int> DecodeStars (string stars){	

		Dictionary<int,int> result = new Dictionary<int, int>();
		if( string.IsNullOrEmpty(stars) ){
			return result;
		}
		// The encoded progress is raw-encoded
		// Format "level_id,stars;"
		// So to decode that, we need first to split it by ";"
		// And later by ","
		string[] levelArray = stars.Split(';');
		// Foreach level on that array
		foreach( string s in levelArray){
			if( string.IsNullOrEmpty(s) ){
				continue;
			}
			// split by comma
			string[] values = s.Split(',');
			if( values.Length > 2 ){
				Debug.LogError(string.Empty); 
				return null;
			}
			try{
				result.Add(int.Parse(values[0]), int.Parse(values[1]));
			} catch (Exception ex) {
				Debug.LogError("[FrozenUser] Parsing user stars error: " + stars + " - " + ex.ToString());
				return null;
			}
		}
		
		return result;
		
	}
	
	public void SetScore(int level, int score)
	{		
		// Scores only ever go up; a lower score for a known level is ignored.
		if (!ScoresDict.ContainsKey(level) || score > ScoresDict[level]) 
		{
			ScoresDict[level] = score;
			progressDirty = true;
			int oldMax = MaxLevel;
			CalculateMaxLevel();
			// Analytics are reported only when the highest reached level actually changes.
			if(oldMax != MaxLevel){
				Singleton<AnalyticsManager>.Instance.PlayerInfo();
			}
		}
	}
	
	public int GetScore(int level)
	{
		// -1 means the level has no recorded score.
		if (ScoresDict.ContainsKey(level))
			return ScoresDict[level];
		else
			return -1;
	}

	public void DeleteScore(int level)
	{
		if (ScoresDict.ContainsKey(level))
		{
			ScoresDict.Remove(level);
			progressDirty = true;
			int oldMax = MaxLevel;
			CalculateMaxLevel();
			if(oldMax != MaxLevel){
				Singleton<AnalyticsManager>.Instance.PlayerInfo();
			}
		}
	}
	
	public void SetStar(int level, int star)
	{		
		// Stars keep the best value; lower values are ignored.
		if (!StarsDict.ContainsKey(level) || star > StarsDict[level]) 
		{
			StarsDict[level] = star;
			starsDirty = true;
		}
	}
	
	public int GetStars(int level)
	{
		if (StarsDict.ContainsKey(level))
			return StarsDict[level];
		else
			return -1;
	}

	public void DeleteStars(int level)
	{
		if (StarsDict.ContainsKey(level))
		{
			StarsDict.Remove(level);
			starsDirty = true;
		}
	}
	
	public int NumScores{
		get{
			return ScoresDict.Count;
		}
	}
	
	public int NumStars{
		get{
			return StarsDict.Count;
		}
	}
	
	
	protected void CalculateMaxLevel()
	{
		// Only branch 0 counts. MaxLevel is one past the highest level number, e.g. numbers 0 to 4
		// give 5, and it is 0 with no scores.
		MaxLevel = 0;
		foreach(var item in ScoresDict)
		{
			Level.LevelIndex levelIndex = new Level.LevelIndex(item.Key, true);
			if (levelIndex.Branch == 0 && MaxLevel < levelIndex.Number + 1)
			{
				MaxLevel = levelIndex.Number + 1;
			}
		}		
	}

	// Returns true if it have complete the stars
	public bool FillStars () {
		bool result = false;
		// Runs only when the counts differ. Missing stars are derived from each score, and stars
		// without a score are dropped only when stars outnumber scores.
		if (ScoresDict.Count != StarsDict.Count) {
			foreach(KeyValuePair<int, int> entry in ScoresDict) {
				if (!StarsDict.ContainsKey(entry.Key)) {
					result = true;
					StarsDict[entry.Key] = Level.Instance.GetStarsByLevelAndScore(entry.Key,entry.Value);
				}
			}
			if (StarsDict.Count > ScoresDict.Count) {
				// Keys are collected first because a dictionary cannot be modified while it is
				// enumerated.
				List<int> itemsToDelete = new List<int>();
				foreach(KeyValuePair<int, int> entry in StarsDict) {
					if (!ScoresDict.ContainsKey(entry.Key)) {
						result = true;
						itemsToDelete.Add(entry.Key);
					}
				}
				if (itemsToDelete.Count > 0) {
					for(int j = 0; j < itemsToDelete.Count; j++) {
						StarsDict.Remove(itemsToDelete[j]);
					}
				}
			}
		}
		if (result) {
			starsDirty = true;
			// Any repair triggers a save straight away.
			Singleton<SaveManager>.Instance.SaveUser(null, false);
		}
		return result;
	}
	
	// HELPER ANALYTICS
	
	public int SpentCoins{
		get{ return GetIntUserPref("spentCoins", 0);}
		set{ SetIntUserPref("spentCoins", value); }
	}
	
	public int CoinsBought{
		get{ return GetIntUserPref("coinsBought", 0);}
		set{ SetIntUserPref("coinsBought", value); }
	}
	
	public float CoinsLTV{
		get{ 
			// Clamping to at least 1 avoids division by zero: 500 coins bought gives 500 at
			// MaxLevel 0 and 50 at MaxLevel 10.
			int max = Mathf.Clamp(MaxLevel, 1, 3000);
			return (float)CoinsBought / max;
		}
	}
	
	//
	// EVENTS
	//
	
	public bool HasPlayedEvent(string eventId){
		return GetPlayedEvents().Contains(eventId);
	}
	
	public void SetEventPlayed(string eventId){
		List<string> list = GetPlayedEvents();
		if(!list.Contains(eventId)){
			list.Add(eventId);
			// Played events are a JSON array stored as a string user pref, so they follow the same
			// saving rules as other prefs.
			SetStringUserPref("PlayedEvents", Json.Serialize(list));
		}
	}
	
	
	public List<string> GetPlayedEvents(){
		List<string> list = new List<string>();
		string value = GetStringUserPref("PlayedEvents", "[]");
		foreach(object item in Json.Deserialize(value) as List<object>){
			list.Add(item as string);
		}
		return list;
	}
	
	public bool HasCompletedEvent(string eventId){
		return EventCompletedTimes(eventId) >= 1;
	}

	public int EventCompletedTimes(string eventId){
			foreach(string item in GetCompletedEvents()){
				// Entries have the form "eventId_count", and the id is taken as the text before
				// the first '_'.
				if(item.Split('_')[0] == eventId){
					return int.Parse(item.Split('_')[1]);
				}
			}
		return 0;
	}
	
	public void SetEventCompleted(string eventId){
		bool found = false;
		List<string> list = GetCompletedEvents();
		for (int i = 0; i < list.Count; i ++){
			string item = list[i];
			if(item.Split('_')[0] == eventId){
				// A repeat completion bumps the count, e.g. "abc_2" becomes "abc_3"; a first
				// completion adds "abc_1".
				int newNum = int.Parse(item.Split('_')[1]) + 1;
				list[i] = eventId + "_" + newNum;
				found = true;
				break;
			}
		}
		if(!found)
			list.Add(eventId + "_1");
		
		SetStringUserPref("CompletedEvents", Json.Serialize(list));
	}
	
	
	public List<string> GetCompletedEvents(){
		List<string> list = new List<string>();
		string value = GetStringUserPref("CompletedEvents", "[]");
		foreach(object item in Json.Deserialize(value) as List<object>){
			list.Add(item as string);
		}
		return list;
	}
}
