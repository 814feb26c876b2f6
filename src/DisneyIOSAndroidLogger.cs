/*
 * Sends each analytics hook to the SharedAnalytics SDK object as a keyed event map. Awake sets up
 * the shared eventData dictionary and initializes the SDK. Start then logs app start, registers
 * with the AnalyticsManager and sends a launch_app game action. The pause and quit callbacks
 * report background, foreground and end. Every override clears eventData, fills it, sometimes adds
 * nested dictionaries for item or currency data, and makes one SDK call, either
 * LogAnalyticsEventWithContext under a named event or the SDK's LogGameAction. Player id comes
 * from the saved Facebook user when one is logged in, and from the advertising id for ad events.
 */
using UnityEngine;
using System.Collections.Generic;
using Disney.DMOAnalytics;
using Disney.MobileConnector;
using Disney.MobileConnector.Ads;

public class DisneyIOSAndroidLogger : DisneyBaseLogger {

	public string IOS_DMOAnalyticsKey;
	public string IOS_DMOAnalyticsSecret;
	public string Android_DMOAnalyticsKey;
	public string Android_DMOAnalyticsSecret;

	/// <summary>
	/// One scratch map is shared by every hook. Each hook clears it first, so keys from the
	/// previous event never carry over, for example a "location" key from a page view into a later
	/// user_info event.
	/// </summary>
	private Dictionary<string, object> eventData;

	/// <summary>
	/// Awake runs before Start, so the dictionary and the SDK initialization are in place before
	/// LogAppStart and any hook uses them.
	/// </summary>
	void Awake()
	{
		eventData = new Dictionary<string, object> (10);
		DMOAnalytics.SharedAnalytics.initWithAnalyticsKeySerect(this, Android_DMOAnalyticsKey, Android_DMOAnalyticsSecret);
	}

	/// <summary>
	/// The order matters here. The SDK logs app start first. The logger then registers with the
	/// AnalyticsManager, and only after that does the launch_app action go through the
	/// AnalyticsManager singleton.
	/// </summary>
	void Start () {
		DMOAnalytics.SharedAnalytics.LogAppStart ();
		InitializeManager ();
		Singleton<AnalyticsManager>.Instance.GameAction("notification", "launch_app", string.Empty, string.Empty, 0, string.Empty);

	}

	/// <summary>
	/// paused == true means the app is going to the background; false means it is returning to the
	/// foreground.
	/// </summary>
	void OnApplicationPause (bool paused)
	{
		if (paused) {
			DMOAnalytics.SharedAnalytics.LogAppBackground();
		} else {
			DMOAnalytics.SharedAnalytics.LogAppForeground();
		}
	}

	void OnApplicationQuit ()
	{
		DMOAnalytics.SharedAnalytics.LogAppEnd ();
	}

	#region WRAPPER
	
	/// <summary>
	/// The result is a nested map such as { player_id, soft_currency: { silver, gold },
	/// hard_currency: { gems }, score }. The currency values stay boxed ints, and score is sent as
	/// the string it arrives as.
	/// </summary>
	protected override void LogPlayerInfo (string player_id, int superaim_balance, int sunblast_balance, 
	                                       int boosterspack_balance, int goldcoins_balance, string score){
		eventData.Clear ();
		eventData["player_id"] = player_id;
		Dictionary<string, object> soft_currency_balance = new Dictionary<string, object>(2);
		soft_currency_balance["silver"] = superaim_balance;
		soft_currency_balance["gold"] = boosterspack_balance;
		eventData["soft_currency"] = soft_currency_balance;
		Dictionary<string, object> hard_currency_balance = new Dictionary<string, object>(1);
		hard_currency_balance["gems"] = goldcoins_balance;
		eventData["hard_currency"] = hard_currency_balance;
		eventData["score"] = score;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("player_info", eventData);
	}
	
	protected override void LogUserInfo (string user_id, string user_id_domain){
		eventData.Clear ();
		eventData["user_id"] = user_id;
		eventData["user_id_domain"] = user_id_domain;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("user_info", eventData);
	}
	
	protected override void LogInAppCurrencyAction (string player_id, float amount, string item, int quantity,
	                                                string context, string action, float balance, string type,
	                                                int level, string currency){
		// Amount and balance are sent as strings from float.ToString, while level stays an int.
		// Item id and count are nested under "item".
		eventData.Clear ();
		eventData["player_id"] = player_id;
		eventData["currency"] = currency;
		eventData["amount"] = amount.ToString();
		Dictionary<string, object> itemData = new Dictionary<string, object>(2);
		itemData["item_id"] = item;
		itemData["item_count"] = quantity;
		eventData["item"] = itemData;
		eventData["context"] = context;
		eventData["action"] = action;
		eventData["balance"] = balance.ToString();
		eventData["type"] = type;
		eventData["message"] = type;
		eventData["level"] = level;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("in_app_currency_action", eventData);
	}
	
	/// <summary>
	/// This goes through the SDK's game-action call rather than a named event, so no event name is
	/// given.
	/// </summary>
	protected override void LogDetailedGameAction (string context, string action, string type, string message, int level, string player_id){
		eventData.Clear ();
		eventData["player_id"] = player_id;
		eventData["context"] = context;
		eventData["action"] = action;
		eventData["type"] = type;
		eventData["message"] = message;
		eventData["level"] = level;
		DMOAnalytics.SharedAnalytics.LogGameAction(eventData);
	}

	/// <summary>
	/// "method" is set to "payment_action", and the same name is used as the event name.
	/// amount_paid is prefixed with "-", so "4.99" is sent as "-4.99". subtype is always
	/// "consumable". player_id is the Facebook user id when logged in, otherwise an empty string.
	/// </summary>
	protected override void LogPaymentAction (string currency, string locale, string amount_paid, string item, 
	                                          int quantity, string type, string context, int level){
		eventData.Clear ();
		eventData["method"] = "payment_action";
		eventData["player_id"] = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["currency"] = currency;
		eventData["locale"] = locale;
		eventData["amount_paid"] = "-" + amount_paid;
		Dictionary<string, object> itemData = new Dictionary<string, object>(2);
		itemData["item_id"] = item;
		itemData["item_count"] = quantity;
		eventData["item"] = itemData;
		eventData["type"] = type;
		eventData["subtype"] = "consumable";
		eventData["context"] = context;
		eventData["level"] = level;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("payment_action", eventData);
	}
	
	/// <summary>
	/// Fills the same key set as a game action: the item id goes in "type", the receipt id in
	/// "message", and the numeric error code in "level".
	/// </summary>
	protected override void LogFailedReceipt (string itemId, string receiptId, int errorCode){
		eventData.Clear ();
		eventData["player_id"] =  FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["context"] = "IAP";
		eventData["action"] = "failed_receipt";
		eventData["type"] = itemId;
		eventData["message"] = receiptId;
		eventData["level"] = errorCode;
		DMOAnalytics.SharedAnalytics.LogGameAction(eventData);
	}
	
	/// <summary>
	/// Records a tutorial step as a game action with context "ftue". The step name goes in "type",
	/// and player_id follows the same logged-in rule as the other hooks.
	/// </summary>
	protected override void LogFTUEEvent(string type){
		eventData.Clear ();
		eventData["player_id"] =  FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["context"] = "ftue";
		if (Singleton<AppConfig>.Instance != null)
		{
			string segment = Singleton<AppConfig>.Instance.SegmentChosen.ToString();
			if (segment == "A" || segment == "B")
			{
				eventData["action"] = "ftue";				
			}
			else		
			{
				eventData["action"] = "ftue";
			}		
		}
		else
		{
			eventData["action"] = "ftue";
		}
		
		eventData["type"] = type;
		
		DMOAnalytics.SharedAnalytics.LogGameAction(eventData);
	}
	
	protected override void LogTiming (string context, string location, string elapsed_time, string path_name, string result){
		eventData.Clear ();
		eventData["player_id"] = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["context"] = context;
		eventData["location"] = location;
		eventData["elapsed_time"] = elapsed_time;
		eventData["path_name"] = path_name;
		eventData["result"] = result;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("step_timing", eventData);
	}
	
	protected override void LogPageView (string location, string page_url, string message){
		eventData.Clear ();
		eventData["player_id"] = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["location"] = location;
		eventData["page_url"] = page_url;
		eventData["message"] = message;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("page_view", eventData);
	}
	
	protected override void LogNavigationAction (string button_pressed, string from_location, string to_location, string target_url){
		eventData.Clear ();
		eventData["player_id"] = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["button_pressed"] = button_pressed;
		eventData["from_location"] = from_location;
		eventData["to_location"] = to_location;
		eventData["target_url"] = target_url;
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("navigation_action", eventData);
	}

	/// <summary>
	/// Variant and control ids are sent as strings rather than ints.
	/// </summary>
	protected override void LogTestImpression (string test, int control, int variant){
		eventData.Clear ();
		eventData["player_id"] = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
		eventData["test"] = test;
		eventData["variant"] = variant.ToString();
		eventData["control"] = control.ToString();
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("test_impression", eventData);
	}

	/// <summary>
	/// The creative is always "rewarded_video". Placement is left out only for the qualified_user
	/// type, and player_id here is the advertising id rather than a Facebook id.
	/// </summary>
	protected override void AdAction(string type, string placement){
		eventData.Clear ();
		eventData["creative"] = "rewarded_video";
		// The check compares against the enum member name, so callers must pass type strings that
		// are spelled exactly like the AdActionType names.
		if (type != AdActionType.qualified_user.ToString())
		{
			eventData["placement"] = placement;
		}
		eventData["type"] = type;
		eventData["player_id"] = MCAdsBinding.GetAdvertisingId();
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("ad_action", eventData);
	}

	#endregion

	public enum AdActionType
	{
		qualified_user,
		trigger_achieved,
		offer_extended,
		offer_accepted,
		reward_received
	}
}
