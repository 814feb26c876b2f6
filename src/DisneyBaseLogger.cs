/*
 * Translates the game's analytics calls into a small set of protected logging hooks. Each public
 * override of AnalyticsWrapper forwards straight to a hook. The hooks either share the same
 * argument list or are one of two shapes: LogGameAction (context, action, message) for gameplay
 * and social events, and LogSpendMoney for cash spending. Every hook is an empty virtual, so a
 * subclass decides which events its backend records. InitializeManager hands this logger to the
 * AnalyticsManager on the same GameObject, and each subclass must call it during its own startup.
 */
using UnityEngine;

/// <summary>
/// RequireComponent makes Unity add an AnalyticsManager whenever this component is added, so the
/// GetComponent lookup in InitializeManager normally succeeds; the null branch only logs an error
/// and leaves the logger unregistered.
/// </summary>
[RequireComponent (typeof(AnalyticsManager))]
public class DisneyBaseLogger : AnalyticsWrapper {

	/// <summary>
	/// Registers this instance with the sibling AnalyticsManager by calling Initialize(this). It is
	/// not called automatically: subclasses call it from their own startup (the mobile logger in
	/// Start, the web logger in AppStart), and until then the manager has no reference to this
	/// logger.
	/// </summary>
	protected virtual void InitializeManager(){
		AnalyticsManager i = GetComponent<AnalyticsManager>();
		if (i != null) {
			i.Initialize (this);
		} else {
			Debug.LogError("No se ha encontrado AnalyticsManager.");
		}
	}

	public override void PlayerInfo (string player_id, int superaim_balance, int sunblast_balance, int boosterspack_balance, int goldcoins_balance, string score)
	{
		LogPlayerInfo (player_id, superaim_balance, sunblast_balance, boosterspack_balance, goldcoins_balance, score);
	}

	public override void UserInfo (string user_id, string user_id_domain)
	{
		LogUserInfo (user_id, user_id_domain);
	}

	public override void InAppCurrencyAction (string player_id, float amount, string item, int quantity, string context,
	                                          string action, float balance, string type, int level, string currency)
	{
		LogInAppCurrencyAction (player_id, amount, item, quantity, context, action, balance, type, level, currency);
	}

	public override void GameAction (string context, string action, string type, string message, int level, string player_id)
	{
		LogDetailedGameAction (context, action, type, message, level, player_id);
	}

	public override void PaymentAction (string currency, string locale, string amount_paid, string item, int quantity,
	                                    string type, string context, int level)
	{
		LogPaymentAction(currency, locale, amount_paid, item, quantity, type, context, level);
	}

	public override void FailedReceipt (string itemId, string receiptId, int errorCode)
	{
		LogFailedReceipt (itemId, receiptId, errorCode);
	}

	public override void Timing (string context, string location, string elapsed_time, string path_name, string result)
	{
		LogTiming (context, location, elapsed_time, path_name, result);
	}

	public override void PageView (string location, string page_url, string message)
	{
		LogPageView (location, page_url, message);
	}

	public override void NavigationAction (string button_pressed, string from_location, string to_location,
	                                         string target_url)
	{
		LogNavigationAction (button_pressed, from_location, to_location, target_url);
	}

	/// <summary>
	/// The level, reward, social and booster events from here on all become LogGameAction calls
	/// with the level or location as context, a fixed action string and the event detail as
	/// message. For example, LevelFinishedSuccess("12", "3") logs context "12", action "success",
	/// message "3". Retry and out_of_lives pass an empty message.
	/// </summary>
	public override void LevelStarted(string level, string levelType){
		LogGameAction(level, "game_start", levelType);
	}
	
	public override void LevelFinishedSuccess(string level, string remainingMoves){
		LogGameAction(level, "success", remainingMoves);
	}
	
	public override void LevelFinishedFail(string level, string completedPercentaje){
		LogGameAction(level, "fail", completedPercentaje);
	}
	
	public override void LevelQuit(string level, string completedPercentaje){
		LogGameAction(level, "quit", completedPercentaje);
	}
	
	public override void LevelRetry(string level){
		LogGameAction(level, "retry", string.Empty);
	}
	
	public override void UsePowerup(string level, string powerups){
		LogGameAction(level, "use_powerup", powerups);
	}
	
	public override void EarnPowerup(string level, string powerups){
		LogGameAction(level, "earn_powerup", powerups);
	}

	public override void DailyReward(string rewardLocation, string rewardItemName)
	{
		LogGameAction(rewardLocation, "daily_reward", rewardItemName);
	}

	public override void OutOfLives(string level){
		LogGameAction(level, "out_of_lives", string.Empty);
	}
	
	public override void SendFacebookMessage (string sentLocation, string sentItem)
	{
		LogGameAction(sentLocation, "send", sentItem);
	}

	public override void ReceiveFacebookMessage (string receiveLocation, string receivedItem)
	{
		LogGameAction(receiveLocation, "receive", receivedItem);
	}

	/// <summary>
	/// Tutorial steps go to LogFTUEEvent rather than LogGameAction, so only a subclass that
	/// overrides that hook records them.
	/// </summary>
	public override void CompleteTutorialStep(string tutorialStep){
		LogFTUEEvent(tutorialStep);
	}
	
	public override void SendInviteUnlockSocialGate(string previousLevel, string fbFriendId)
	{
		LogGameAction(previousLevel, "invite_friends_sent", fbFriendId);
	}
	
	public override void PaidUnlockSocialGate(string previousLevel)
	{
		LogGameAction(previousLevel, "paid_unlock", string.Empty);
	}
	
	public override void ReceiveHelpUnlockSocialGate(string previousLevel, string fbFriendId)
	{
		LogGameAction(previousLevel, "invite_friends_receive", fbFriendId);
	}
	
	public override void SendFacebookHeart(string level, string fbFriendId)
	{
		LogGameAction(level, "facebook_heart_give", fbFriendId);
	}
	
	public override void ReceiveFacebookHeart(string level, string fbFriendId)
	{
		LogGameAction(level, "facebook_heart_receive", fbFriendId);
	}
	
	public override void SendFacebookInvitation(string level, string fbFriendId)
	{
		LogGameAction(level, "facebook_invite_send", fbFriendId);
	}
	
	public override void SentFacebookInvitation(string level, string fbFriendId)
	{
		LogGameAction(level, "facebook_invite_sent", fbFriendId);
	}

	public override void Rebounds(string level, string rebounds){
		LogGameAction(level, "rebounds", rebounds);
	}

	public override void SpecialShots(string level, string specialShots){
		LogGameAction(level, "specialShots", specialShots);
	}

	public override void Slides(string level, string slides){
		LogGameAction(level, "slides", slides);
	}

	public override void UsedBoosters (string level, string booster_name)
	{
		LogGameAction (level, "use_booster", booster_name);
	}

	public override void EarnedBoosters (string level, string booster_name)
	{
		LogGameAction (level, "earn_booster", booster_name);
	}

	/// <summary>
	/// Forces the amount to be zero or negative before it is turned into a string: 250 becomes
	/// "-250", -250 stays "-250", and 0 stays "0". Currency is fixed to "cash_UScents" and source
	/// to "CCBILL". The item name is passed in the type slot, and subType is left empty.
	/// </summary>
	public override void SpendMoney (int amount, string itemName, string level)
	{
		LogSpendMoney ("cash_UScents", (amount < 0 ? amount : amount * (-1)).ToString(), itemName, "CCBILL", string.Empty, level);
	}

	public override void TestAB (string testABName, int control, int variant)
	{
		LogTestImpression(testABName, control, variant);
	}

	public override void SendAdAction (string type, string placement)
	{
		AdAction(type, placement);
	}

	#region WRAPPER

	/// <summary>
	/// The hooks below are empty by default, so an event that a subclass does not override is
	/// dropped without any error. For example, the web logger overrides only LogGameAction and
	/// LogSpendMoney.
	/// </summary>
	protected virtual void LogPlayerInfo (string player_id, int superaim_balance, int sunblast_balance, 
	                                      int boosterspack_balance, int goldcoins_balance, string score){
	}

	protected virtual void LogUserInfo (string user_id, string user_id_domain){
	}

	protected virtual void LogInAppCurrencyAction (string player_id, float amount, string item, int quantity,
												   string context, string action, float balance, string type,
												   int level, string currency){
	}

	protected virtual void LogDetailedGameAction (string context, string action, string type, string message, int level, string player_id){
	}

	protected virtual void LogPaymentAction (string currency, string locale, string amount_paid, string item, 
	                                         int quantity, string type, string context, int level){
	}

	protected virtual void LogFailedReceipt (string itemId, string receiptId, int errorCode){
	}

	protected virtual void LogFTUEEvent(string type){
	}

	protected virtual void LogTiming (string context, string location, string elapsed_time, string path_name, string result){
	}

	protected virtual void LogPageView (string location, string page_url, string message){
	}

	protected virtual void LogNavigationAction (string button_pressed, string from_location, string to_location, string target_url){
	}

	/// <summary>
	/// Most public events reach this three-argument hook. GameAction instead goes to
	/// LogDetailedGameAction, which also carries a type, a level and a player id.
	/// </summary>
	protected virtual void LogGameAction (string context, string action, string message){
	}

	protected virtual void LogSpendMoney (string currency, string amount, string type, string source, string subType, string level){
	}

	protected virtual void LogTestImpression (string test, int control, int variant){
	}

	protected virtual void AdAction(string type, string placement){
	}

	#endregion
}
