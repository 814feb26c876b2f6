/*
 * Turns sections of the parsed remote config into typed values and records. Each public getter
 * reads its key through the private readers at the end. Get, GetDict and GetList return null for a
 * missing key, a JSON null or a null section, and the last two also do so for a value of another
 * shape, so nested lookups fall back instead of throwing. Numbers and text convert with the
 * invariant culture, enum names go through Enum.Parse and dates follow one fixed pattern; text
 * that will not convert throws. Getters whose fallbacks read AppConfig.Instance or
 * WheelManager.Instance need those instances to exist first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Reads the remote config (the MiniJSON dictionary) for AppConfig.ParseConfig, and compares the
/// parsed values.
/// </summary>
public static class ConfigUtils
{
	#region Getters
	// Each getter reads its own key of the parsed config; a missing key keeps AppConfig's current value
	// (or the record's own defaults), so a partial config still parses.

	public static string GetBackendUrl(Dictionary<string, object> d)
	{
		// This getter and the next three fall back to compiled-in constants, so a config without
		// the key restores the built-in value instead of keeping one parsed earlier.
		return GetString(d, "backendUrl", BackendManager.URL_BACKEND);
	}

	public static string GetBackendREUrl(Dictionary<string, object> d)
	{
		return GetString(d, "backendREUrl", RankedEventsAPI.URL_BACKEND_RE);
	}

	public static string GetFilesREUrl(Dictionary<string, object> d)
	{
		return GetString(d, "filesREUrl", RankedEventsAPI.URL_FILES_RE);
	}

	public static int GetBackendRequestTimeout(Dictionary<string, object> d)
	{
		return GetInt(d, "backendRequestTimeout", BackendManager.REQUEST_TIMEOUT);
	}

	public static string GetTestAB(Dictionary<string, object> d)
	{
		// These fall back to fixed literals, not to anything an earlier parse set.
		return GetString(d, "testAB", string.Empty);
	}

	public static string GetLocalizationVersion(Dictionary<string, object> d)
	{
		return GetString(d, "localizationVersion", "0");
	}

	public static string GetLevelsVersion(Dictionary<string, object> d)
	{
		return GetString(d, "levelsVersion", "0");
	}

	public static int GetRateCoinsReward(Dictionary<string, object> d)
	{
		return GetInt(d, "rateCoinsReward", AppConfig.Instance.RateCoinsReward);
	}

	public static int GetMaxFTUELevel(Dictionary<string, object> d)
	{
		return GetInt(d, "maxFTUELevel", AppConfig.Instance.MaxFTUELevel);
	}

	/// <summary>
	/// Free megabytes the game asks for, from key or else "minAvailableSpace".
	/// </summary>
	public static int GetMinAvailableSpace(Dictionary<string, object> d, string key)
	{
		// Whichever key is read, the fallback is AppConfig's one current MinAvailableSpace.
		return GetInt(d, key ?? "minAvailableSpace", AppConfig.Instance.MinAvailableSpace);
	}

	public static bool GetForceNetworkToSpendCoins(Dictionary<string, object> d)
	{
		return GetBool(d, "forceNetworkToSpendCoins", AppConfig.Instance.ForceNetworkToSpendCoins);
	}

	public static bool GetSnowgies(Dictionary<string, object> d)
	{
		return GetBool(d, "snowgies", AppConfig.Instance.Snowgies);
	}

	public static bool GetSnowgiesInBranchesFree(Dictionary<string, object> d)
	{
		return GetBool(d, "snowgiesInBranchesFree", AppConfig.Instance.SnowgiesInBranchesFree);
	}

	public static bool GetSpecialOffersActiveStatus(Dictionary<string, object> d)
	{
		return GetBool(d, "specialOffersActive", AppConfig.Instance.SpecialOffersActive);
	}

	public static bool GetVerticalControl(Dictionary<string, object> d)
	{
		return GetBool(d, "verticalControl", AppConfig.Instance.VerticalControl);
	}

	public static bool GetXPromo(Dictionary<string, object> d)
	{
		return GetBool(d, "xPromo", AppConfig.Instance.ShowXPromo);
	}

	public static bool GetSimpleContinue(Dictionary<string, object> d)
	{
		return GetBool(d, "simpleContinue", AppConfig.Instance.SimpleContinue);
	}

	public static bool GetSimpleContinueSmallButton(Dictionary<string, object> d)
	{
		return GetBool(d, "simpleContinueSmallButton", AppConfig.Instance.SimpleContinueSmallButton);
	}

	public static bool GetForceOptionalAssetBundles(Dictionary<string, object> d)
	{
		return GetBool(d, "forceOptionalAssetBundles", AppConfig.Instance.ForceOptionalAssetBundles);
	}

	/// <summary>
	/// "defaults": starting coins, lives, keys and power-ups of a new user.
	/// </summary>
	public static void GetDefaults(Dictionary<string, object> d, out int coins, out int lives, out int keys, out int snowgies, out int superAim, out int sunBlast, out int boostersPack, out int undo, out int fireball, out int growingBallPreLevel, out int doubleBallPreLevel, out int fireballPreLevel)
	{
		// All twelve fallbacks come from the AppConfig captured here. A missing "defaults" section
		// leaves c null, and then every value falls back.
		AppConfig a = AppConfig.Instance;
		Dictionary<string, object> c = GetDict(d, "defaults");
		coins = GetInt(c, "coins", a.DefaultCoins);
		lives = GetInt(c, "lives", a.DefaultLives);
		keys = GetInt(c, "keys", a.DefaultKeys);
		// The config keys differ from the out names: snowgies reads "snowgiesPowerUps", and the
		// other power-ups follow the same pattern.
		snowgies = GetInt(c, "snowgiesPowerUps", a.DefaultSnowgiesPowerUps);
		superAim = GetInt(c, "superAimPowerUps", a.DefaultSuperAimPowerUps);
		sunBlast = GetInt(c, "sunBlastPowerUps", a.DefaultSunBlastPowerUps);
		boostersPack = GetInt(c, "boostersPackPowerUps", a.DefaultBoostersPackPowerUps);
		undo = GetInt(c, "undoPowerUps", a.DefaultUndoPowerUps);
		fireball = GetInt(c, "fireballPowerUps", a.DefaultFireballPowerUps);
		growingBallPreLevel = GetInt(c, "growingBallPreLevelPowerUps", a.DefaultGrowingBallPreLevelPowerUps);
		doubleBallPreLevel = GetInt(c, "doubleBallPreLevelPowerUps", a.DefaultDoubleBallPreLevelPowerUps);
		fireballPreLevel = GetInt(c, "fireballPreLevelPowerUps", a.DefaultFireballPreLevelPowerUps);
	}

	/// <summary>
	/// "comingSoon": {maxLevel, unlockDate "yyyy-MM-dd HH:mm:ss"}.
	/// </summary>
	public static void GetComingSoon(Dictionary<string, object> d, out int maxLevel, out string unlockDate)
	{
		Dictionary<string, object> c = GetDict(d, "comingSoon");
		maxLevel = GetInt(c, "maxLevel", AppConfig.Instance.ComingSoonMaxLevel);
		// unlockDate stays text here, and its format is not checked while parsing.
		unlockDate = GetString(c, "unlockDate", AppConfig.Instance.ComingSoonUnlockDate);
	}

	public static void GetReplayKit(Dictionary<string, object> d, out bool enabled, out bool micro)
	{
		Dictionary<string, object> c = GetDict(d, "replayKit");
		enabled = GetBool(c, "enabled", AppConfig.Instance.ReplayKitEnabled);
		micro = GetBool(c, "micro", AppConfig.Instance.ReplayKitMicro);
	}

	/// <summary>
	/// "wheel": the profiles are weights, one per entry of keysDistribution, for free, bought and
	/// video spins; spinWaitTime in seconds.
	/// </summary>
	public static void GetWheelConfig(Dictionary<string, object> d, out bool active, out int spinWaitTime, out bool watchVideoAds, out List<int> freeProfiles, out List<int> premiumProfiles, out List<int> adsProfiles, out List<int> keysDistribution)
	{
		// The fallbacks come from WheelManager.Instance, so that instance must exist before the
		// config is parsed.
		WheelManager w = WheelManager.Instance;
		Dictionary<string, object> c = GetDict(d, "wheel");
		active = GetBool(c, "active", w.Active);
		spinWaitTime = GetInt(c, "spinWaitTime", w.SpinWaitTime);
		watchVideoAds = GetBool(c, "watchVideoAds", w.WatchVideoAds);
		// A profile list in the config replaces the whole current list, and an element that is not
		// an integer throws.
		freeProfiles = GetIntList(c, "freeProfiles", w.FreeProfiles);
		premiumProfiles = GetIntList(c, "premiumProfiles", w.PremiumProfiles);
		adsProfiles = GetIntList(c, "adsProfiles", w.AdsProfiles);
		keysDistribution = GetIntList(c, "keysDistribution", w.KeysDistribution);
	}

	/// <summary>
	/// "wheelChests": {name: WheelChest's own config}.
	/// </summary>
	public static Dictionary<string, WheelChest> GetWheelChests(Dictionary<string, object> d)
	{
		// With no section, or one that is not an object, the current chests come back as the same
		// dictionary. Otherwise a fresh dictionary holds only the chests listed, so chests missing
		// from the config drop out.
		if (GetDict(d, "wheelChests") == null)
			return WheelManager.Instance.WheelChests;
		Dictionary<string, WheelChest> chests = new Dictionary<string, WheelChest>();
		foreach (KeyValuePair<string, object> entry in Section(d, "wheelChests"))
			chests[entry.Key] = new WheelChest((Dictionary<string, object>)entry.Value);
		return chests;
	}

	public static UpdateAvailable GetUpdateAvailable(Dictionary<string, object> d)
	{
		Dictionary<string, object> c = GetDict(d, "updateAvailable");
		UpdateAvailable update = new UpdateAvailable();
		// Both flags default to false, not to an earlier value, so dropping the section turns the
		// update prompt off.
		update.enable = GetBool(c, "enable", false);
		update.forceUpdate = GetBool(c, "forceUpdate", false);
		return update;
	}

	public static GoalReminderConfig GetGoalReminderConfig(Dictionary<string, object> d)
	{
		Dictionary<string, object> c = GetDict(d, "goalReminder");
		// Defaults come from a new GoalReminderConfig, not from the current one.
		GoalReminderConfig goalReminder = new GoalReminderConfig();
		goalReminder.showAtStart = GetBool(c, "showAtStart", goalReminder.showAtStart);
		goalReminder.showAtEnd = GetBool(c, "showAtEnd", goalReminder.showAtEnd);
		goalReminder.delay = GetFloat(c, "delay", goalReminder.delay);
		return goalReminder;
	}

	/// <summary>
	/// Real-money coin packs in shop order, from key or else "inApps". Prices are the store's; the
	/// config's price and formattedPrice stand until it answers.
	/// </summary>
	public static List<InAppConfig> GetInApps(Dictionary<string, object> d, string key)
	{
		List<InAppConfig> inApps = new List<InAppConfig>();
		// A missing list gives no in-apps at all. Each element must be an object, or the foreach
		// cast throws.
		foreach (Dictionary<string, object> c in Items(d, key ?? "inApps"))
		{
			InAppConfig inApp = new InAppConfig();
			inApp.id = GetString(c, "id", null);
			// When the key is absent, conditions keeps InAppConfig's own initializer.
			inApp.conditions = GetString(c, "conditions", inApp.conditions);
			inApp.icon = GetString(c, "icon", null);
			inApp.coins = GetInt(c, "coins", 0);
			inApp.freeCoins = GetString(c, "freeCoins", string.Empty);
			inApp.price = GetFloat(c, "price", 0f);
			inApp.formattedPrice = GetString(c, "formattedPrice", string.Empty);
			inApp.mostPopular = GetBool(c, "mostPopular", false);
			inApp.bestValue = GetBool(c, "bestValue", false);
			inApp.notForChildren = GetBool(c, "notForChildren", false);
			inApp.unlimitedLivesTime = GetInt(c, "unlimitedLivesTime", 0);
			inApp.noConsumable = GetBool(c, "noConsumable", false);
			// offer is created only when the key holds an object. Such an offer must carry
			// initTime and endTime as "yyyy-MM-dd HH:mm:ss" text: the indexer throws
			// KeyNotFoundException on a missing one, and ParseExact throws on any other format.
			Dictionary<string, object> o = GetDict(c, "offer");
			if (o != null)
			{
				inApp.offer = new InAppConfigOffer();
				inApp.offer.upText = GetString(o, "upText", string.Empty);
				inApp.offer.downText = GetString(o, "downText", string.Empty);
				inApp.offer.oldId = GetString(o, "oldId", null);
				inApp.offer.initTime = ParseDate(o["initTime"]);
				inApp.offer.endTime = ParseDate(o["endTime"]);
				inApp.offer.conditions = GetString(o, "conditions", null);
				inApp.offer.offerId = GetString(o, "offerId", null);
				inApp.offer.maxPurchases = GetInt(o, "maxPurchases", -1);
			}
			inApps.Add(inApp);
		}
		return inApps;
	}

	public static List<PromoInAppConfig> GetPromoInApps(Dictionary<string, object> d)
	{
		List<PromoInAppConfig> promoInApps = new List<PromoInAppConfig>();
		foreach (Dictionary<string, object> c in Items(d, "promoInApps"))
		{
			PromoInAppConfig promo = new PromoInAppConfig();
			promo.id = GetString(c, "id", null);
			promo.coins = GetInt(c, "coins", 0);
			promo.name = GetString(c, "name", string.Empty);
			promo.noConsumable = GetBool(c, "noConsumable", false);
			promoInApps.Add(promo);
		}
		return promoInApps;
	}

	/// <summary>
	/// Coin prices of the virtual in-apps, by name.
	/// </summary>
	public static Dictionary<string, int> GetVirtualInApps(Dictionary<string, object> d)
	{
		// Values become integers with the invariant culture, and a missing section gives an empty
		// dictionary.
		return GetIntDict(d, "virtualInApps");
	}

	/// <summary>
	/// Units one purchase of a virtual in-app gives, by name.
	/// </summary>
	public static Dictionary<string, int> GetVirtualInAppsQuantities(Dictionary<string, object> d)
	{
		return GetIntDict(d, "virtualInAppsQuantities");
	}

	/// <summary>
	/// "continuesBoosters": {"continueMoreBalls{1|3|5}_&lt;attempt&gt;": [BallType names]}.
	/// </summary>
	public static Dictionary<string, List<BallType>> GetContinuesBoosters(Dictionary<string, object> d)
	{
		Dictionary<string, List<BallType>> boosters = new Dictionary<string, List<BallType>>();
		// Each value must be a list of strings that match BallType member names exactly, case
		// included; Enum.Parse throws otherwise.
		foreach (KeyValuePair<string, object> entry in Section(d, "continuesBoosters"))
		{
			List<BallType> balls = new List<BallType>();
			foreach (object ball in (List<object>)entry.Value)
				balls.Add(ParseEnum<BallType>(ball));
			boosters[entry.Key] = balls;
		}
		return boosters;
	}

	/// <summary>
	/// "virtualInAppsOffers": {name: {price, condition}}: a reduced coin price while the condition
	/// holds.
	/// </summary>
	public static Dictionary<string, VirtualInAppOffer> GetVirtualInAppsOffers(Dictionary<string, object> d)
	{
		Dictionary<string, VirtualInAppOffer> offers = new Dictionary<string, VirtualInAppOffer>();
		foreach (KeyValuePair<string, object> entry in Section(d, "virtualInAppsOffers"))
		{
			Dictionary<string, object> c = (Dictionary<string, object>)entry.Value;
			VirtualInAppOffer offer = new VirtualInAppOffer();
			offer.id = entry.Key;
			offer.price = GetInt(c, "price", 0);
			// id comes from the entry's key, not from a field inside it. condition keeps
			// VirtualInAppOffer's own default when absent.
			offer.condition = GetString(c, "condition", offer.condition);
			offers[entry.Key] = offer;
		}
		return offers;
	}

	/// <summary>
	/// key or else "specialOffers": [{id, priority, inapp, name, bundle {name, version, crc}, price,
	/// discount, initTime "yyyy-MM-dd HH:mm:ss", duration/offset/endOffset as TimeSpan text,
	/// repetitions, conditions, elements {FrozenUserProperty: quantity}}]. Offers naming one bundle
	/// share its AssetBundleInfo.
	/// </summary>
	public static List<SpecialOffer> GetSpecialOffers(Dictionary<string, object> d, string key)
	{
		List<SpecialOffer> offers = new List<SpecialOffer>();
		// Bundle infos are cached by name for this call only, so offers with the same bundle name
		// share one AssetBundleInfo object.
		Dictionary<string, AssetBundleInfo> bundles = new Dictionary<string, AssetBundleInfo>();
		foreach (Dictionary<string, object> c in Items(d, key ?? "specialOffers"))
		{
			SpecialOffer offer = new SpecialOffer();
			offer.id = GetString(c, "id", null);
			offer.priority = GetInt(c, "priority", 0);
			offer.inapp = GetString(c, "inapp", null);
			offer.name = GetString(c, "name", null);
			Dictionary<string, object> b = GetDict(c, "bundle");
			string bundleName = GetString(b, "name", string.Empty);
			// Only the first offer that names a bundle sets its version and crc. Later offers with
			// that name reuse the object, and their own version and crc are never read. An offer
			// with no bundle section reads the name fallback, so all such offers also share one
			// entry.
			if (!bundles.TryGetValue(bundleName, out offer.bundle))
			{
				// crc falls back to 0 when absent, and Convert.ToUInt32 throws OverflowException
				// on a negative number.
				offer.bundle = bundles[bundleName] = new AssetBundleInfo { name = bundleName, version = GetInt(b, "version", 0), crc = Convert.ToUInt32(Get(b, "crc") ?? 0u) };
			}
			offer.price = GetFloat(c, "price", 0f);
			offer.discount = GetString(c, "discount", null);
			string initTime = GetString(c, "initTime", null);
			// An absent or empty initTime leaves the SpecialOffer's own initial value in place.
			if (!string.IsNullOrEmpty(initTime))
				offer.initTime = ParseDate(initTime);
			offer.duration = GetTimeSpan(c, "duration");
			offer.repetitions = GetInt(c, "repetitions", 0);
			offer.offset = GetTimeSpan(c, "offset");
			offer.endOffset = GetTimeSpan(c, "endOffset");
			offer.conditions = GetString(c, "conditions", null);
			offer.elements = new Dictionary<FrozenUserProperty, int>();
			foreach (KeyValuePair<string, object> element in Section(c, "elements"))
				offer.elements[ParseEnum<FrozenUserProperty>(element.Key)] = Convert.ToInt32(element.Value);
			offers.Add(offer);
		}
		return offers;
	}

	/// <summary>
	/// "dynamicDiscounts": DynamicDiscounts' own config (absent: no discounts).
	/// </summary>
	public static DynamicDiscounts GetDynamicDiscounts(Dictionary<string, object> d)
	{
		return new DynamicDiscounts(GetDict(d, "dynamicDiscounts"));
	}

	/// <summary>
	/// "treasures": {id: {branch, level, elements {FrozenUserProperty: quantity}, message}}; level
	/// is one past the branch's last level number.
	/// </summary>
	public static Dictionary<string, Treasure> GetTreasures(Dictionary<string, object> d)
	{
		Dictionary<string, Treasure> treasures = new Dictionary<string, Treasure>();
		foreach (KeyValuePair<string, object> entry in Section(d, "treasures"))
		{
			Dictionary<string, object> c = (Dictionary<string, object>)entry.Value;
			// The raw elements section goes to Treasure as it is, and a missing branch or level
			// reads as 0.
			treasures[entry.Key] = new Treasure(entry.Key, GetInt(c, "branch", 0), GetInt(c, "level", 0), Section(c, "elements"), GetString(c, "message", string.Empty));
		}
		return treasures;
	}

	/// <summary>
	/// "roadblocks": {id: {level, hours}}.
	/// </summary>
	public static Dictionary<string, Roadblock> GetRoadblocks(Dictionary<string, object> d)
	{
		Dictionary<string, Roadblock> roadblocks = new Dictionary<string, Roadblock>();
		foreach (KeyValuePair<string, object> entry in Section(d, "roadblocks"))
		{
			Dictionary<string, object> c = (Dictionary<string, object>)entry.Value;
			// A missing level or hours value reads as 0.
			roadblocks[entry.Key] = new Roadblock(entry.Key, GetInt(c, "level", 0), GetInt(c, "hours", 0));
		}
		return roadblocks;
	}

	/// <summary>
	/// "encourageConnectToFb": EncourageConnectToFb's own config (absent: no reward).
	/// </summary>
	public static EncourageConnectToFb GetEncourageConnectToFb(Dictionary<string, object> d)
	{
		return new EncourageConnectToFb(GetDict(d, "encourageConnectToFb"));
	}

	public static List<int> GetRatePopoverLevels(Dictionary<string, object> d)
	{
		// A missing list gives an empty list instead of the current levels, so the popover levels
		// are cleared.
		return GetIntList(d, "ratePopoverLevels", new List<int>());
	}

	/// <summary>
	/// "undo": {surfacingTimes (-1 unlimited), afterExtraBalls, extraBeforeUndo, conditions}.
	/// </summary>
	public static UndoConfig GetUndoConfiguration(Dictionary<string, object> d)
	{
		// Each of the four fields falls back on its own to the current UndoConfiguration, so a
		// partial section changes only the keys it names.
		UndoConfig undo = AppConfig.Instance.UndoConfiguration;
		Dictionary<string, object> c = GetDict(d, "undo");
		return new UndoConfig(GetInt(c, "surfacingTimes", undo.surfacingTimes), GetBool(c, "afterExtraBalls", undo.afterExtraBalls), GetBool(c, "extraBeforeUndo", undo.extraBeforeUndo), GetString(c, "conditions", undo.conditions));
	}

	public static PowerUpType[] GetPowerUpsAvailable(Dictionary<string, object> d)
	{
		// A list here replaces the current array in config order, and duplicates are kept.
		return GetPowerUps(d, "powerUpsAvailable", AppConfig.Instance.PowerUpsAvailable);
	}

	public static PowerUpType[] GetPreLevelPowerUpsAvailable(Dictionary<string, object> d)
	{
		return GetPowerUps(d, "preLevelPowerUpsAvailable", AppConfig.Instance.PreLevelPowerUpsAvailable);
	}

	/// <summary>
	/// "limitedSummerBranches": {branch: {timeToComplete (hours), canBeReopened, reopenConditions
	/// {SoftCurrency: price}}}.
	/// </summary>
	public static Dictionary<int, SummerBranchLimitation> GetLimitedSummerBranches(Dictionary<string, object> d)
	{
		Dictionary<int, SummerBranchLimitation> branches = new Dictionary<int, SummerBranchLimitation>();
		foreach (KeyValuePair<string, object> entry in Section(d, "limitedSummerBranches"))
		{
			Dictionary<string, object> c = (Dictionary<string, object>)entry.Value;
			SummerBranchLimitation limitation = new SummerBranchLimitation();
			limitation.timeToComplete = GetInt(c, "timeToComplete", 0);
			limitation.canBeReopened = GetBool(c, "canBeReopened", false);
			foreach (KeyValuePair<string, object> price in Section(c, "reopenConditions"))
				limitation.reopenConditions[ParseEnum<SoftCurrency>(price.Key)] = Convert.ToInt32(price.Value);
			// Branch keys are JSON strings and must parse as integers, so "3" becomes 3; other
			// text throws FormatException.
			branches[int.Parse(entry.Key, CultureInfo.InvariantCulture)] = limitation;
		}
		return branches;
	}

	/// <summary>
	/// "assetBundles": the bundle list as given, read by ABManager.
	/// </summary>
	public static List<object> GetAssetBundles(Dictionary<string, object> d)
	{
		// A missing value, or one that is not a list, gives a new empty list.
		return GetList(d, "assetBundles") ?? new List<object>();
	}

	/// <summary>
	/// "resources": {asset path: bundle name}.
	/// </summary>
	public static Dictionary<string, string> GetResources(Dictionary<string, object> d)
	{
		Dictionary<string, string> resources = new Dictionary<string, string>();
		foreach (KeyValuePair<string, object> entry in Section(d, "resources"))
			resources[entry.Key] = (string)entry.Value;
		return resources;
	}

	/// <summary>
	/// "costumes": {Character: [costume names]}.
	/// </summary>
	public static Dictionary<Character, List<string>> GetCostumes(Dictionary<string, object> d)
	{
		Dictionary<Character, List<string>> costumes = new Dictionary<Character, List<string>>();
		foreach (KeyValuePair<string, object> entry in Section(d, "costumes"))
		{
			List<string> names = new List<string>();
			foreach (object name in (List<object>)entry.Value)
				names.Add((string)name);
			// Keys must match Character names exactly, and each value must be a list of strings.
			costumes[ParseEnum<Character>(entry.Key)] = names;
		}
		return costumes;
	}

	static object Get(Dictionary<string, object> d, string key)
	{
		object value;
		// A missing key, a JSON null and a null d all give null, so a getter on an absent section
		// falls back instead of throwing.
		return d != null && d.TryGetValue(key, out value) ? value : null;
	}

	static Dictionary<string, object> GetDict(Dictionary<string, object> d, string key)
	{
		// The as-cast turns a value of another type into null, so a key that holds a number is
		// treated like a missing section.
		return Get(d, key) as Dictionary<string, object>;
	}

	static List<object> GetList(Dictionary<string, object> d, string key)
	{
		return Get(d, key) as List<object>;
	}

	static Dictionary<string, object> Section(Dictionary<string, object> d, string key)
	{
		// The empty dictionary lets callers foreach over an absent section without null checks.
		// GetDict keeps returning null, so GetWheelChests can still tell an absent section from an
		// empty one.
		return GetDict(d, key) ?? new Dictionary<string, object>();
	}

	static IEnumerable<object> Items(Dictionary<string, object> d, string key)
	{
		return GetList(d, key) ?? new List<object>();
	}

	static string GetString(Dictionary<string, object> d, string key, string fallback)
	{
		object value = Get(d, key);
		// Any non-null value becomes text with the invariant culture, so a number 1.5 reads as
		// "1.5" whatever the device locale.
		return value == null ? fallback : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	static int GetInt(Dictionary<string, object> d, string key, int fallback)
	{
		object value = Get(d, key);
		// Convert.ToInt32 takes a long, a double or numeric text. A fraction rounds to the nearest
		// integer with ties to even, so 2.5 gives 2 and 3.5 gives 4. Text that is not an integer
		// throws FormatException, and a value outside the int range throws OverflowException.
		return value == null ? fallback : Convert.ToInt32(value, CultureInfo.InvariantCulture);
	}

	static float GetFloat(Dictionary<string, object> d, string key, float fallback)
	{
		object value = Get(d, key);
		// The double from the parsed JSON narrows to float precision here.
		return value == null ? fallback : Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	static bool GetBool(Dictionary<string, object> d, string key, bool fallback)
	{
		object value = Get(d, key);
		// Only a real bool counts: the text "true" or the number 1 keeps the fallback and does not
		// throw.
		return value is bool ? (bool)value : fallback;
	}

	static List<int> GetIntList(Dictionary<string, object> d, string key, List<int> fallback)
	{
		List<object> list = GetList(d, key);
		if (list == null)
			return fallback;
		List<int> result = new List<int>();
		foreach (object value in list)
			result.Add(Convert.ToInt32(value, CultureInfo.InvariantCulture));
		return result;
	}

	static Dictionary<string, int> GetIntDict(Dictionary<string, object> d, string key)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		foreach (KeyValuePair<string, object> entry in Section(d, key))
			result[entry.Key] = Convert.ToInt32(entry.Value, CultureInfo.InvariantCulture);
		return result;
	}

	static PowerUpType[] GetPowerUps(Dictionary<string, object> d, string key, PowerUpType[] fallback)
	{
		List<object> list = GetList(d, key);
		if (list == null)
			return fallback;
		// Names are parsed in config order, and one unknown name throws and discards the whole
		// list.
		PowerUpType[] result = new PowerUpType[list.Count];
		for (int i = 0; i < result.Length; i++)
			result[i] = ParseEnum<PowerUpType>(list[i]);
		return result;
	}

	static T ParseEnum<T>(object name)
	{
		// Enum.Parse is case-sensitive here, and numeric text such as "2" parses to the member
		// with that value. A value that is not a string throws InvalidCastException before any
		// parsing.
		return (T)Enum.Parse(typeof(T), (string)name);
	}

	static DateTime ParseDate(object text)
	{
		// The pattern is exact, with a 24-hour clock and two-digit fields. No time zone is read,
		// so the result has an unspecified kind.
		return DateTime.ParseExact((string)text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	static TimeSpan? GetTimeSpan(Dictionary<string, object> d, string key)
	{
		string text = GetString(d, key, null);
		// TimeSpan.Parse reads "[d.]hh:mm[:ss]": "12:00" is twelve hours and "1.06:00:00" is
		// thirty hours, while a bare "3" means three days.
		return string.IsNullOrEmpty(text) ? (TimeSpan?)null : TimeSpan.Parse(text, CultureInfo.InvariantCulture);
	}
	#endregion

	#region Comparers
	/// <summary>
	/// Same keys with equal values, in any order; two nulls are equal.
	/// </summary>
	public static bool CompareSimpleDict<K, V>(Dictionary<K, V> a, Dictionary<K, V> b)
	{
		if (a == null || b == null)
			return a == b;
		// Equal counts, plus every key of a being found in b with an equal value, prove that both
		// key sets match. Values use default equality, so list values compare by reference.
		if (a.Count != b.Count)
			return false;
		V value;
		foreach (KeyValuePair<K, V> entry in a)
		{
			// Example: {x:1, y:2} against {y:2, x:1} gives true. Against {x:1, z:2}, x passes but
			// y is missing from b, so the result is false.
			if (!b.TryGetValue(entry.Key, out value) || !EqualityComparer<V>.Default.Equals(entry.Value, value))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Same length with equal elements in the same order; two nulls are equal.
	/// </summary>
	public static bool CompareArrays<T>(T[] a, T[] b)
	{
		if (a == null || b == null)
			return a == b;
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
		{
			// Elements use default equality in position order, so [1,2] against [2,1] fails at
			// index 0.
			if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
				return false;
		}
		return true;
	}
	#endregion
}
