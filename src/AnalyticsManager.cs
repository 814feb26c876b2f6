using UnityEngine;

/// <summary>
/// One analytics hub per GameObject. Across scenes, uniqueness comes from the singleton check in
/// Awake.
/// </summary>
[DisallowMultipleComponent]
public class AnalyticsManager : Singleton<AnalyticsManager>
{
    /// <summary>
    /// Member names are lower snake case because AdAction sends type.ToString(). For example,
    /// offer_accepted goes out as "offer_accepted", so renaming a member changes the reported
    /// event.
    /// </summary>
    public enum AdActionType { qualified_user, trigger_achieved, offer_extended, offer_accepted, reward_received }

    /// <summary>
    /// Kept out of serialization so it always starts false and is set only by Initialize. Every
    /// event method returns silently while it is false.
    /// </summary>
    [System.NonSerialized]
    public bool initialized;

    /// <summary>
    /// This inspector value only takes effect in debug builds.
    /// </summary>
    public bool enableLogs = true;

    /// <summary>
    /// Fixed location and label strings sent with daily reward and message events. Changing them
    /// changes the values reported to the backend.
    /// </summary>
    private const string REWARD_LOCATION = "Saga Map";
    private const string ITEM_NAME = " Gold Coins";
    private const string SEND_RECEIVE_LOCATION = "Saga Map Messages";

    /// <summary>
    /// Counts accepted "game_start" game actions for this app session. Being static, it is not
    /// reset when an instance is destroyed.
    /// </summary>
    public static int gameStartCounter;

    /// <summary>
    /// The single backend that receives every event. It is set only through Initialize.
    /// </summary>
    private AnalyticsWrapper analytics;

    private string levelName;
    /// <summary>
    /// Starts at -1 so the first GetLevelName call always builds a name. levelName is only valid
    /// after that call.
    /// </summary>
    private int lastLevelDataCodifiedIndex = -1;

    public static bool mainLoading = false;

    void Awake()
    {
        // Only the first instance claims the singleton slot and is kept across scene loads. A
        // later instance leaves the existing one in place and is not itself made persistent.
        if (Singleton<AnalyticsManager>._instance == null)
        {
            Singleton<AnalyticsManager>._instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Start runs after Awake, so outside debug builds logging is always off whatever the
        // inspector says. If Initialize runs before Start, its log line follows the inspector
        // value.
        if (!Debug.isDebugBuild)
        {
            enableLogs = false;
        }
        // No scene holds the platform logger: the manager adds it as its own default.
        if (Singleton<AnalyticsManager>._instance == this && GetComponent<AnalyticsWrapper>() == null)
            gameObject.AddComponent<DisneyIOSAndroidLogger>();
    }

    // ***************************** Initialize *****************************

    public void Initialize(AnalyticsWrapper wrapper)
    {
        // A second call replaces the existing wrapper. It only warns and does not block.
        if (analytics != null)
        {
            Debug.LogWarning("Analytics Wrapper wasn't null.");
        }

        // A null wrapper leaves the previous wrapper and the initialized flag unchanged. Nothing
        // shown here ever sets initialized back to false.
        if (wrapper != null)
        {
            analytics = wrapper;
            initialized = true;

            if (enableLogs)
            {
                if (initialized)
                {
                    Debug.Log("<color=green>Analytics Manager initialized.</color>");
                }
            }
        }
        else
        {
            Debug.LogError("Analytics wrapper is null.");
        }
    }
    
    // ***************************** Public Method *****************************

    // Send Player Info 
    public void PlayerInfo()
    {
        if (!initialized)
        {
            return;
        }

        // The id is empty when the user is not logged in to Facebook, so backends must accept an
        // empty player id.
        string player_id = FrozenPeggleFacebookManager.IsUserLogged ? Singleton<SaveManager>.Instance.User.FBUserID : string.Empty;
        int superaim_balance = Singleton<SaveManager>.Instance.User.SuperAimPowerUps;
        int sunblast_balance = Singleton<SaveManager>.Instance.User.SunBlastPowerUps;
        int boosterspack_balance = Singleton<SaveManager>.Instance.User.BoostersPackPowerUps;
        // The cast drops any fractional part of the coin balance. For example, 12.9 is sent as 12.
        int goldcoins_balance = (int)Singleton<SaveManager>.Instance.User.Coins;
        // The score field carries the highest level reached, as a string.
        string score = Singleton<SaveManager>.Instance.User.MaxLevel.ToString();


        if (analytics != null)
        {
            analytics.PlayerInfo(player_id, superaim_balance, sunblast_balance, boosterspack_balance, goldcoins_balance, score);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - PlayerInfo, player_id: " + player_id + ", superaim_balance: " + superaim_balance + ", sunblast_balance: " + sunblast_balance + ", boosterspack_balance: " + boosterspack_balance + ", goldcoins_balance: " + goldcoins_balance + ", score: " + score + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send User Info
    public void UserInfo()
    {
        if (!initialized)
        {
            return;
        }

        // The id comes from the current Facebook access token and is only read while the user is
        // logged in. Otherwise an empty id is sent.
        string user_id = FrozenPeggleFacebookManager.IsUserLogged ? Facebook.Unity.AccessToken.CurrentAccessToken.UserId : string.Empty;

        if (analytics != null)
        {
            // The id domain is always "Facebook", even when the id is empty.
            analytics.UserInfo(user_id, "Facebook");
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - PlayerInfo, user_id: " + user_id + ", user_id_domain: Facebook</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send IAC action
    public void InAppCurrencyAction(string player_id, float amount, string item, int quantity, string context, string action, float balance, string type, int level, string currency = "coins")
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.InAppCurrencyAction(player_id, amount, item, quantity, context, action, balance, type, level, currency);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - InAppCurrencyAction, player_id: " + player_id + ", currency: " + currency + ", amount: " + amount + ", item: " + item + ", quantity: " + quantity + ", context: " + context + ", action: " + action + ", balance: " + balance + ", type: " + type + ", level: " + level + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send Game Action 
    public void GameAction(string context, string action, string type = "", string message = "", int level = 0, string player_id = "")
    {
        if (!initialized)
        {
            return;
        }

        // The match is exact and case-sensitive. The static counter only increases while the
        // manager is initialized, and it is shared by every instance.
        if(action == "game_start")
        {
            gameStartCounter++;
        }


        if (analytics != null)
        {
            analytics.GameAction(context, action, type, message, level, player_id);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - GameAction, context: " + context + ", action: " + action
                          + ", type: " + type + ", message: " + message + ", level: " + level + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send Payment Action
    public void PaymentAction(string currency, string locale, string amount_paid, string item, int quantity,
        string type, string context, int level)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.PaymentAction(currency, locale, amount_paid, item, quantity, type, context, level);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - PaymentAction, currency: " + currency + ", locale: " + locale
                          + ", amount_paid: " + amount_paid + ", item: " + item + ", quantity: " + quantity + ", type: " + type
                          + ", subtype: consumable, context: " + context + ", level: " + level + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Failed Receipt
    public void FailedReceipt(string itemId, string receiptId, int errorCode)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.FailedReceipt(itemId, receiptId, errorCode);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - FailedReceipt, itemId: " + itemId + ", receiptId: " + receiptId + ", errorCode: " + errorCode + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // AB Testing
    public void TestAB(string testABName)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            // The enum value is read fresh on each call, so a segment change shows up on the next
            // test event.
            int variant = (int)Singleton<AppConfig>.Instance.SegmentChosen;
            // Control is 0 when the test name is null or empty and 1 otherwise. The variant is the
            // chosen segment's enum value cast to int.
            analytics.TestAB(testABName, string.IsNullOrEmpty(testABName) ? 0 : 1, variant);

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - TestAB, test: " + testABName + " control: 0"
                          + ", variant: " + variant + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Ad action
    public void AdAction(AdActionType type, string placement = "")
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            // The enum is sent by name, not by numeric value.
            analytics.SendAdAction(type.ToString(), placement);

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - AdAction, type: " + type + " palcement: " + placement + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Timing
    public void Timing(string context, string location, string elapsed_time, string path_name, string result)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.Timing(context, location, elapsed_time, path_name, result);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - Timing, context: " + context + ", location: " + location
                          + ", elapsed_time: " + elapsed_time + ", path_name: " + path_name + ", result: " + result + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Page View
    public void PageView(string location, string page_url, string message)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.PageView(location, page_url, message);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - PageView, location: " + location
                          + ", page_url: " + page_url + ", message: " + message + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Navigation Action
    public void NavigationAction(string button_pressed, string from_location, string to_location, string target_url)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            analytics.NavigationAction(button_pressed, from_location, to_location, target_url);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - NavigationAction, button_pressed: " + button_pressed
                          + ", from_location: " + from_location + ", to_location: " + to_location
                          + ", target_url: " + target_url + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Level Started
    public void LevelStarted(LevelData level)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            // GetLevelName is called again for the log line, and the cache returns the same string
            // without rebuilding it.
            analytics.LevelStarted(GetLevelName(level), level.type.ToString());
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelStarted, Level: " + GetLevelName(level) 
                          + ", Type: " + level.type + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Level Finished Success
    public void LevelFinishedSuccess(LevelData level, string remainingMoves)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            // The second value is passed through as given and is not parsed or checked.
            analytics.LevelFinishedSuccess(GetLevelName(level), remainingMoves);

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelFinishedSuccess, Level: " + GetLevelName(level) 
                          + ", Type: " + remainingMoves + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Level Finished Fail
    public void LevelFinishedFail(LevelData level, string completedPercentaje)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.LevelFinishedFail(GetLevelName(level), completedPercentaje);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelFinishedFail, Level: " + GetLevelName(level) 
                          + ", completedPercentaje: " + completedPercentaje + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Level Quit
    public void LevelQuit(LevelData level, string completedPercentaje)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.LevelQuit(GetLevelName(level), completedPercentaje);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelQuit, Level: " + GetLevelName(level) 
                          + ", completedPercentaje: " + completedPercentaje + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Level Retry
    public void LevelRetry(LevelData level)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.LevelRetry(GetLevelName(level));
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelRetry, Level: " + GetLevelName(level) + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Use Powerups
    public void UsePowerup(LevelData level, string powerups)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.UsePowerup(GetLevelName(level), powerups);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - UsedPowerups, Level: " + GetLevelName(level)
                          + ", powerups used: " + powerups + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Earn Powerups
    public void EarnPowerup(LevelData level, string powerups)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.EarnPowerup(GetLevelName(level), powerups);

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - EarnedPowerups, Level: " + GetLevelName(level)
                          + ", powerups earned: " + powerups + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Daily Reward
    public void DailyReward(string rewardItemName)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            // Builds the item label by appending " Gold Coins" to the reward name. For example,
            // "50" becomes "50 Gold Coins", and an empty name gives " Gold Coins".
            analytics.DailyReward(REWARD_LOCATION, rewardItemName + ITEM_NAME);

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - DailyReward, Reward Location: Saga Map, Item: " 
                          + rewardItemName + " Gold Coins</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Out of Lives
    public void OutOfLives(LevelData level)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.OutOfLives(GetLevelName(level));
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - OutOfLives, Last Level: " + GetLevelName(level) + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send Facebook Message
    public void SendFacebookMessage(string sentItem)
    {
        if (!initialized)
        {
            return;
        }

        if (analytics != null)
        {
            // The backend gets the mapped item name, while the debug log below shows the raw id.
            analytics.SendFacebookMessage(SEND_RECEIVE_LOCATION, GetItemNameByFacebookObjectId(sentItem));

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SendFacebookMessage, Sent Location: Saga Map Messages, Item: " 
                          + sentItem + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Receive Facebook Message
    public void ReceiveFacebookMessage(string receivedItem)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.ReceiveFacebookMessage(SEND_RECEIVE_LOCATION, GetItemNameByFacebookObjectId(receivedItem));

            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - ReceiveMessage, Receive Location: Saga Map Messages, Item: " 
                          + receivedItem + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Log FTUE events
    public void LogFTUE(string ftueEvent)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            // Goes through the same backend call as CompleteTutorialStep. The two methods differ
            // only in their debug log label.
            analytics.CompleteTutorialStep(ftueEvent);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LogFTUE: " + ftueEvent + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    /// <summary>
    /// Reports a tutorial step by name. The step string is forwarded unchanged.
    /// </summary>
    public void CompleteTutorialStep(string tutorialStep)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.CompleteTutorialStep(tutorialStep);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - CompleteTutorialStep, Step: " + tutorialStep + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }
    
    // Send an invitation to the social gate
    public void SendInviteUnlockSocialGate(LevelData previousLevel, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.SendInviteUnlockSocialGate(GetLevelName(previousLevel), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SendInviteUnlockSocialGate, Previous Level: " 
                          + GetLevelName(previousLevel) + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Unlock a social gate with coins
    public void PaidUnlockSocialGate(LevelData previousLevel)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.PaidUnlockSocialGate(GetLevelName(previousLevel));
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - PaidUnlockSocialGate, Previous Level: " 
                          + GetLevelName(previousLevel) + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Help the user to unlock the social gate by add a new player to game
    public void ReceiveHelpUnlockSocialGate(LevelData previousLevel, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.ReceiveHelpUnlockSocialGate(GetLevelName(previousLevel), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - ReceiveHelpUnlockSocialGate, Previous Level: " 
                          + GetLevelName(previousLevel) + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }
    
    // Send a Life to a player's friend
    public void SendFacebookHeart(LevelData level, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.SendFacebookHeart(GetLevelName(level), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SendFacebookHeart, Level: " + GetLevelName(level)
                          + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Receive a facebook life
    public void ReceiveFacebookHeart(LevelData level, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.ReceiveFacebookHeart(GetLevelName(level), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - ReceiveFacebookHeart, Level: " + GetLevelName(level)
                          + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send a Facebook invitation to be able to play the game
    public void SendFacebookInvitation(LevelData level, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.SendFacebookInvitation(GetLevelName(level), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SendFacebookInvitation, Level: " + GetLevelName(level)
                          + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // A Facebook user has joined to the game
    public void SentFacebookInvitation(LevelData level, string fbFriendId)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.SentFacebookInvitation(GetLevelName(level), fbFriendId);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SentFacebookInvitation, Level: " + GetLevelName(level)
                          + ", fbFriendId: " + fbFriendId + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send rebounds
    public void Rebounds(LevelData level, string rebounds)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.Rebounds(GetLevelName(level), rebounds);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - Rebounds, Level: " + GetLevelName(level)
                          + ", rebounds number: " + rebounds + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send number of special shots
    public void SpecialShots(LevelData level, string specialShots)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.SpecialShots(GetLevelName(level), specialShots);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - SpecialShots, Level: " + GetLevelName(level)
                          + ", special shots number: " + specialShots + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Send number of slides
    public void Slides(LevelData level, string slides)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.Slides(GetLevelName(level), slides);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - Slides, Level: " + GetLevelName(level)
                          + ", slides number: " + slides + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Used booster
    public void UsedBoosters(LevelData level, string booster_name)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.UsedBoosters(GetLevelName(level), booster_name);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelQuit, Level: " + GetLevelName(level)
                          + ", used booster: " + booster_name + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Earned Booster
    public void EarnedBoosters(LevelData level, string booster_name)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            analytics.EarnedBoosters(GetLevelName(level), booster_name);
            if (enableLogs)
            {
                Debug.Log("<color=yellow>Analytics - LevelQuit, Level: " + GetLevelName(level)
                          + ", earned booster: " + booster_name + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // Spend Money
    public void SpendMoney(float amount, string itemName, LevelData level)
    {
        if (!initialized)
        {
            return;
        }
        
        if (analytics != null)
        {
            // A null level is reported as the level string "0" instead of going through
            // GetLevelName, which would throw on null.
            if (level == null)
            {
                // The float amount becomes an integer count of hundredths and is floored, not
                // rounded. For example, 2.5 becomes 250 and 0.015 becomes 1.
                analytics.SpendMoney((int)System.Math.Floor((decimal)amount * 100m), itemName, "0");
            }
            else
            {
                analytics.SpendMoney((int)System.Math.Floor((decimal)amount * 100m), itemName, GetLevelName(level));
            }
            
            if (enableLogs)
            {
                // This logs the LevelData object's own string form, not the formatted level name
                // that was sent.
                Debug.Log("<color=yellow>Analytics - SpendMoney, amount: " + amount 
                          + ", item: " + itemName + ", level: " + level + "</color>");
            }
        }
        else
        {
            Debug.LogError("analytics is null!");
        }
    }

    // ***************************** Private methods *****************************

    private string GetLevelName(LevelData levelData)
    {
        // Names are cached by codifiedIndex alone, so two LevelData objects that share a
        // codifiedIndex get the same string even if their branch or number differ. A null
        // levelData throws here, so every level-based event needs a non-null level.
        if (lastLevelDataCodifiedIndex != levelData.codifiedIndex)
        {
            lastLevelDataCodifiedIndex = levelData.codifiedIndex;

            // Branch 0 is the main path and the others carry their branch id. The shown number is
            // one-based: branch 0 with number 4 gives "Level_5", and branch 2 with number 0 gives
            // "Branch_2_1".
            if (levelData.branch == 0)
            {
                levelName = "Level_" + (levelData.number + 1);
            }
            else
            {
                levelName = "Branch_" + levelData.branch + "_" + (levelData.number + 1);
            }
        }
        return levelName;
    }

    /// <summary>
    /// Turns the two Facebook object types into readable labels. Any other id, including null or
    /// empty, passes through unchanged.
    /// </summary>
    private string GetItemNameByFacebookObjectId(string itemId)
    {
        string itemName = itemId;
        // String equality here is ordinal and case-sensitive, so an id that differs only in case
        // is not mapped.
        if (itemId == FrozenPeggleFacebookManager.LifeObjectType)
        {
            itemName = ("Lives");
        }
        else if (itemId == FrozenPeggleFacebookManager.FlowerObjectType)
        {
            itemName = ("Flowers");
        }
        return itemName;
    }
}
