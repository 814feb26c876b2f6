using UnityEngine;

/// <summary>
/// Analytics wrapper to connect Analytics Manager with all Analytics apis
/// </summary>
public abstract class AnalyticsWrapper : MonoBehaviour
{
    // ***************************** Public Methods *****************************
    /// <summary>
    /// Send Player Info
    /// </summary>
    public abstract void PlayerInfo(string player_id, int superaim_balance, int sunblast_balance, int boosterspack_balance, 
        int goldcoins_balance, string score);

    /// <summary>
    /// Send User Info
    /// </summary>
    public abstract void UserInfo(string user_id, string user_id_domain);

    /// <summary>
    /// Send In App Currency Action
    /// </summary>
    public abstract void InAppCurrencyAction(string player_id, float amount, string item, int quantity, 
        string context, string action, float balance, string type, int level, string currency = "coins");

    /// <summary>
    /// Send Game Action 
    /// </summary>
    public abstract void GameAction(string context, string action, string type, string message, int level, 
        string player_id);

    /// <summary>
    /// Send Payment Action
    /// </summary>
    public abstract void PaymentAction(string currency, string locale, string amount_paid, string item,
        int quantity, string type, string context, int level);

    /// <summary>
    /// Failed Receipt
    /// </summary>
    public abstract void FailedReceipt(string itemId, string receiptId, int errorCode);
    
    /// <summary>
    /// Timing
    /// </summary>
    public abstract void Timing(string context, string location, string elapsed_time, string path_name, string result);

    /// <summary>
    /// Page View
    /// </summary>
    public abstract void PageView(string location, string page_url, string message);

    /// <summary>
    /// Navigation Action
    /// </summary>
    public abstract void NavigationAction(string button_pressed, string from_location, string to_location,
        string target_url);
    
    /// <summary>
    /// Level Started
    /// </summary>
    public abstract void LevelStarted(string level, string levelType);

    /// <summary>
    /// Level Finished Success
    /// </summary>
    public abstract void LevelFinishedSuccess(string level, string remainingMoves);

    /// <summary>
    /// Level Finished Fail
    /// </summary>
    public abstract void LevelFinishedFail(string level, string completedPercentaje);

    /// <summary>
    /// Level Quit
    /// </summary>
    public abstract void LevelQuit(string level, string completedPercentaje);

    /// <summary>
    /// Level Retry
    /// </summary>
    public abstract void LevelRetry(string level);

    /// <summary>
    /// Use Powerups
    /// </summary>
    public abstract void UsePowerup(string level, string powerups);

    /// <summary>
    /// Earn Powerups
    /// </summary>
    public abstract void EarnPowerup(string level, string powerups);

    /// <summary>
    /// Daily Reward
    /// </summary>
    public abstract void DailyReward(string rewardLocation, string rewardItemName);

    /// <summary>
    /// Out of Lives
    /// </summary>
    public abstract void OutOfLives(string level);

    /// <summary>
    /// Send Facebook Message
    /// </summary>
    public abstract void SendFacebookMessage(string sentLocation, string sentItem);

    /// <summary>
    /// Receive Facebook Message
    /// </summary>
    public abstract void ReceiveFacebookMessage(string receiveLocation, string receivedItem);

    /// <summary>
    /// Tutorial Steps
    /// </summary>
    public abstract void CompleteTutorialStep(string tutorialStep);
    
    /// <summary>
    /// Send an invitation to the social gate
    /// </summary>
    public abstract void SendInviteUnlockSocialGate(string previousLevel, string fbFriendId);

    /// <summary>
    /// Unlock a social gate with coins
    /// </summary>
    public abstract void PaidUnlockSocialGate(string previousLevel);

    /// <summary>
    /// Help the user to unlock the social gate by add a new player to game
    /// </summary>
    public abstract void ReceiveHelpUnlockSocialGate(string previousLevel, string fbFriendId);

    /// <summary>
    /// Send a Life to a player's friend
    /// </summary>
    public abstract void SendFacebookHeart(string level, string fbFriendId);

    /// <summary>
    /// Receive a Life from a player's friend
    /// </summary>
    public abstract void ReceiveFacebookHeart(string level, string fbFriendId);

    /// <summary>
    /// Send a Facebook invitation to be able to play the game
    /// </summary>
    public abstract void SendFacebookInvitation(string level, string fbFriendId);

    /// <summary>
    /// A Facebook user has joined to the game
    /// </summary>
    public abstract void SentFacebookInvitation(string level, string fbFriendId);

    /// <summary>
    /// Send rebounds
    /// </summary>
    public abstract void Rebounds(string level, string rebounds);

    /// <summary>
    /// Send special shots
    /// </summary>
    public abstract void SpecialShots(string level, string specialShots);

    /// <summary>
    /// Send slides
    /// </summary>
    public abstract void Slides(string level, string slides);

    /// <summary>
    /// Used booster
    /// </summary>
    public abstract void UsedBoosters(string level, string booster_name);

    /// <summary>
    /// Earned Booster
    /// </summary>
    public abstract void EarnedBoosters(string level, string booster_name);

    /// <summary>
    /// Spend Money
    /// </summary>
    public abstract void SpendMoney(int amount, string itemName, string level);

    /// <summary>
    /// AB Testing
    /// </summary>
    public abstract void TestAB(string testABName, int control, int variant);

    /// <summary>
    /// Ad action
    /// </summary>
    public abstract void SendAdAction(string type, string placement);
}
