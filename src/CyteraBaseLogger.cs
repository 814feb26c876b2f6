using UnityEngine;

/// <summary>
/// RequireComponent makes Unity add an AnalyticsManager whenever this component is added in the
/// editor, which is why InitializeManager expects GetComponent to find one on the same GameObject.
/// </summary>
[RequireComponent( typeof(AnalyticsManager) )]
public class CyteraBaseLogger : AnalyticsWrapper{
	/// <summary>
	/// Hands this logger to the AnalyticsManager on the same GameObject, or logs an error if there
	/// is none. Nothing in this class calls it, so the call must come from a subclass or other
	/// code.
	/// </summary>
	protected virtual void InitializeManager() {
		// Obtengo la referencia a AnalyticsManager
		AnalyticsManager manager = GetComponent<AnalyticsManager>();
		// Si existe el componente
		if( manager != null ){
			// Inicializo el tracking con esta instancia
			manager.Initialize( this );
		}else{
			// Si lo anterior ha fallado es que no se encuentra AnalyticsManager en el GameObject
			Debug.LogError( "No se ha encontrado AnalyticsManager." );
		}
	}

	/// <summary>
	/// Events from PlayerInfo through NavigationAction pass their arguments unchanged to the Log
	/// hook of the same name.
	/// </summary>
	public override void PlayerInfo( string player_id, int superaim_balance, int sunblast_balance, int boosterspack_balance, int goldcoins_balance, string score ){
		LogPlayerInfo( player_id, superaim_balance, sunblast_balance, boosterspack_balance, goldcoins_balance, score );
	}

	public override void UserInfo( string user_id, string user_id_domain ){
		LogUserInfo( user_id, user_id_domain );
	}

	public override void InAppCurrencyAction( string player_id, float amount, string item, int quantity, string context, string action, float balance, string type, int level, string currency ){
		LogInAppCurrencyAction( player_id, amount, item, quantity, context, action, balance, type, level, currency );
	}

	public override void GameAction( string context, string action, string type, string message, int level, string player_id ){
		LogDetailedGameAction( context, action, type, message, level, player_id );
	}

	public override void PaymentAction( string currency, string locale, string amount_paid, string item, int quantity, string type, string context, int level ){
		LogPaymentAction( currency, locale, amount_paid, item, quantity, type, context, level );
	}

	public override void FailedReceipt( string itemId, string receiptId, int errorCode ){
		LogFailedReceipt( itemId, receiptId, errorCode );
	}

	public override void Timing( string context, string location, string elapsed_time, string path_name, string result ){
		LogTiming( context, location, elapsed_time, path_name, result );
	}

	public override void PageView( string location, string page_url, string message ){
		LogPageView( location, page_url, message );
	}

	public override void NavigationAction( string button_pressed, string from_location, string to_location, string target_url ){
		LogNavigationAction( button_pressed, from_location, to_location, target_url );
	}

	/// <summary>
	/// Level events all go through LogGameAction, with the level as context, a fixed action string,
	/// and the event's extra value as message. For example, LevelStarted("12", "moves") becomes
	/// LogGameAction("12", "game_start", "moves").
	/// </summary>
	public override void LevelStarted( string level, string levelType){
		LogGameAction( level, "game_start", levelType );
	}

	public override void LevelFinishedSuccess( string level, string remainingMoves){
		LogGameAction( level, "success", remainingMoves );
	}

	public override void LevelFinishedFail( string level, string completedPercentaje){
		LogGameAction( level, "fail", completedPercentaje );
	}

	public override void LevelQuit( string level, string completedPercentaje){
		LogGameAction( level, "quit", completedPercentaje );
	}

	/// <summary>
	/// Retry has no extra value, so the message is an empty string rather than null.
	/// </summary>
	public override void LevelRetry( string level){
		LogGameAction( level, "retry", string.Empty);
	}

	public override void UsePowerup( string level, string powerups){
		LogGameAction( level, "use_powerup", powerups );
	}

	public override void EarnPowerup( string level, string powerups){
		LogGameAction( level, "earn_powerup", powerups );
	}

	/// <summary>
	/// The reward location takes the context slot that level events use for the level.
	/// </summary>
	public override void DailyReward( string rewardLocation, string rewardItemName){
		LogGameAction( rewardLocation, "daily_reward", rewardItemName );
	}

	public override void OutOfLives( string level){
		LogGameAction( level, "out_of_lives", string.Empty);
	}

	public override void SendFacebookMessage( string sentLocation, string sentItem){
		LogGameAction( sentLocation, "send", sentItem );
	}

	public override void ReceiveFacebookMessage( string receiveLocation, string receivedItem){
		LogGameAction( receiveLocation, "receive", receivedItem );
	}

	/// <summary>
	/// Tutorial steps go to their own LogFTUEEvent hook instead of LogGameAction, so they reach a
	/// different hook from the other events.
	/// </summary>
	public override void CompleteTutorialStep( string tutorialStep ){
		LogFTUEEvent( tutorialStep );
	}

	/// <summary>
	/// Social-gate events use the previous level as context and the friend id, if any, as message.
	/// </summary>
	public override void SendInviteUnlockSocialGate( string previousLevel, string fbFriendId ){
		LogGameAction( previousLevel, "invite_friends_sent", fbFriendId );
	}

	public override void PaidUnlockSocialGate( string previousLevel ){
		LogGameAction( previousLevel, "paid_unlock", string.Empty);
	}

	public override void ReceiveHelpUnlockSocialGate( string previousLevel, string fbFriendId ){
		LogGameAction( previousLevel, "invite_friends_receive", fbFriendId );
	}

	public override void SendFacebookHeart( string level, string fbFriendId ){
		LogGameAction( level, "facebook_heart_give", fbFriendId );
	}

	public override void ReceiveFacebookHeart( string level, string fbFriendId ){
		LogGameAction( level, "facebook_heart_receive", fbFriendId );
	}

	public override void SendFacebookInvitation( string level, string fbFriendId ){
		LogGameAction( level, "facebook_invite_send", fbFriendId );
	}

	/// <summary>
	/// Differs from SendFacebookInvitation only in its action string, "facebook_invite_sent" versus
	/// "facebook_invite_send".
	/// </summary>
	public override void SentFacebookInvitation( string level, string fbFriendId ){
		LogGameAction( level, "facebook_invite_sent", fbFriendId );
	}

	public override void Rebounds(string level, string rebounds ){
		LogGameAction( level, "rebounds", rebounds );
	}

	public override void SpecialShots(string level, string specialShots){
		LogGameAction( level, "specialShots", specialShots );
	}

	public override void Slides(string level, string slides){
		LogGameAction( level, "slides", slides );
	}

	public override void UsedBoosters(string level, string booster_name){
		LogGameAction( level, "use_booster", booster_name );
	}

	public override void EarnedBoosters(string level, string booster_name){
		LogGameAction( level, "earn_booster", booster_name );
	}

	/// <summary>
	/// The amount always reaches LogSpendMoney as zero or a negative number. A negative amount is
	/// kept as is, and zero or a positive amount is negated, so 199 becomes "-199", -50 stays "-50"
	/// and 0 gives "0". The currency "cash_UScents" and the source "CCBILL" are fixed, and the
	/// sub-type is empty.
	/// </summary>
	public override void SpendMoney( int amount, string itemName, string level ){
		LogSpendMoney( "cash_UScents", (amount < 0) ? amount.ToString() : (amount * -1).ToString(), itemName, "CCBILL", string.Empty, level );
	}

	public override void TestAB( string testABName, int control, int variant ){
		LogTestImpression( testABName, control, variant );
	}

	/// <summary>
	/// The wrapper's SendAdAction is routed to a hook named AdAction, not LogAdAction.
	/// </summary>
	public override void SendAdAction( string type, string placement ){
		AdAction( type, placement );
	}

	/// <summary>
	/// Receives the player balances as separate ints, one per item kind, and the score as a string.
	/// </summary>
	protected virtual void LogPlayerInfo( string player_id, int superaim_balance, int sunblast_balance, int boosterspack_balance, int goldcoins_balance, string score )
	{
	}

	protected virtual void LogUserInfo( string user_id, string user_id_domain ) {
	}

	protected virtual void LogInAppCurrencyAction( string player_id, float amount, string item, int quantity, string context, string action, float balance, string type, int level, string currency ) {
	}

	protected virtual void LogDetailedGameAction( string context, string action, string type, string message, int level, string player_id ) {
	}

	protected virtual void LogPaymentAction( string currency, string locale, string amount_paid, string item, int quantity, string type, string context, int level ) {
	}

	protected virtual void LogFailedReceipt( string itemId, string receiptId, int errorCode ) {
	}

	protected virtual void LogFTUEEvent( string type ) {
	}

	protected virtual void LogTiming( string context, string location, string elapsed_time, string path_name, string result ) {
	}

	protected virtual void LogPageView( string location, string page_url, string message ) {
	}

	protected virtual void LogNavigationAction( string button_pressed, string from_location, string to_location, string target_url ) {
	}

	/// <summary>
	/// Catch-all hook that most game, level and social events reach. Overriding it alone captures
	/// all of them, told apart by the action argument.
	/// </summary>
	protected virtual void LogGameAction(string context, string action, string message) 
	{
	}

	/// <summary>
	/// The amount arrives as a string that is already negated by SpendMoney.
	/// </summary>
	protected virtual void LogSpendMoney( string currency, string amount, string type, string source, string subType, string level ){
	}

	protected virtual void LogTestImpression( string test, int control, int variant ){
	}

	protected virtual void AdAction( string type, string placement ){
	}
}
