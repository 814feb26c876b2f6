using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ElmeNex.Engine.Network;

/// <summary>
/// Singleton class that contain all dinamic consts of the game: Lives, Prices, and urls
/// </summary>
public class AppConfig:Singleton<AppConfig> {

	#region Configuratión variables
	/// <summary>
	/// DateTime.Subtract ignores Kind, so the Utc kind here does not convert the value being
	/// subtracted.
	/// </summary>
	public DateTime baseDate = new DateTime(2015,8,1,0,0,0, DateTimeKind.Utc);
	
	//Version de la plataforma de desarrollo
	public const string Platform = "Android";

    public UpdateAvailable updateAvailable { get; private set; }
	public GoalReminderConfig goalReminderConfig { get; private set; }

    #region In App Config Variables
    public List<InAppConfig> InApps { get; private set; }
    public List<PromoInAppConfig> PromoInApps { get; private set; }
    public Dictionary<string, int> VirtualInApps { get; private set; }
    public Dictionary<string, int> VirtualInAppsQuantities { get; private set; }
    public Dictionary<string, VirtualInAppOffer> VirtualInAppsOffers { get; private set; }
    #endregion

    #region Special Offers
    public bool SpecialOffersActive { get; private set; }
    public List<SpecialOffer> SpecialOffers { get; private set; }
    #endregion

    #region Dynamic Discounts variables
    public DynamicDiscounts dynamicDiscounts { get; private set; }
    #endregion

    #region Defaults variables
    public int DefaultCoins
    {
        get { return _defaultCoins; }
        private set { _defaultCoins = value; }
    }
    public int DefaultLives
    {
        get { return _defaultLives; }
        private set { _defaultLives = value; }
    }
    public int DefaultKeys
    {
        get { return _defaultKeys; }
        private set { _defaultKeys = value; }
    }
    public int DefaultSnowgiesPowerUps
    {
        get { return _defaultSnowgiesPowerUps; }
        private set { _defaultSnowgiesPowerUps = value; }
    }
    public int DefaultSuperAimPowerUps
    {
        get { return _defaultSuperAimPowerUps; }
        private set { _defaultSuperAimPowerUps = value; }
    }
    public int DefaultSunBlastPowerUps
    {
        get { return _defaultSunBlastPowerUps; }
        private set { _defaultSunBlastPowerUps = value; }
    }
    public int DefaultBoostersPackPowerUps
    {
        get { return _defaultBoostersPackPowerUps; }
        private set { _defaultBoostersPackPowerUps = value; }
    }
    public int DefaultUndoPowerUps
    {
        get { return _defaultUndoPowerUps; }
        private set { _defaultUndoPowerUps = value; }
    }
    public int DefaultFireballPowerUps
    {
        get { return _defaultFireballPowerUps; }
        private set { _defaultFireballPowerUps = value; }
    }
    public int DefaultGrowingBallPreLevelPowerUps
    {
        get { return _defaultGrowingBallPreLevelPowerUps; }
        private set { _defaultGrowingBallPreLevelPowerUps = value; }
    }
    public int DefaultDoubleBallPreLevelPowerUps
    {
        get { return _defaultDoubleBallPreLevelPowerUps; }
        private set { _defaultDoubleBallPreLevelPowerUps = value; }
    }
    public int DefaultFireballPreLevelPowerUps
    {
        get { return _defaultFireballPreLevelPowerUps; }
        private set { _defaultFireballPreLevelPowerUps = value; }
    }
    #endregion

    #region Game Config Variables
    public bool ForceNetworkToSpendCoins { get; private set; }
    public bool Snowgies { get; private set; }
    public bool SnowgiesInBranchesFree;
    public Dictionary<string, Treasure> Treasures { get; private set; }
    public Dictionary<string, Roadblock> Roadblocks { get; private set; }
    public List<int> RatePopoverLevels { get; private set; }
    public int RateCoinsReward { get; private set; }
    public int MaxFTUELevel { get; private set; }
    #endregion

    #region Update Controls
    public bool VerticalControl { get; private set; }
    #endregion

    #region X-Promo
    public bool ShowXPromo { get; private set; }
    #endregion

    #region Simple Continue
    public bool SimpleContinue { get; private set; }
    public bool SimpleContinueSmallButton { get; private set; }
    #endregion

    #region Assets
    public List<string> AssetBundles { get; private set; } 
    public List<object> AssetBundlesList { get; private set; }
    public bool ForceOptionalAssetBundles { get; private set; }
    public Dictionary<string, string> ResourcesInAssetBundles { get; private set; }
    #endregion
    #endregion

    #region Constants
    public const string storeURL = "https://play.google.com/store/apps/details?id=com.cytera.frozenletitroll_goo";
    public const int MaxLevelInBuild = 30;
    #endregion

    #region Scenes
    public static readonly string MAP_SCENE = "Castle_Zone_Water";
	public static readonly string GAME_SCENE = "GameLandscape";
    public static readonly string EVENT_SCENE = "EventScene";
    #endregion  

    #region URLs Environment
    public static string S3_PREFIX = "https://assets.example/";
	/// <summary>
	/// This path is derived from S3_PREFIX only once, so any code that changes the prefix must
	/// rebuild it, as Awake does.
	/// </summary>
	static string BUILD_PATH = S3_PREFIX + "<<environment>>/Config/<<build_version>>/" + Platform + "/";
	public static string BundleURL = S3_PREFIX + "<<environment>>/AssetBundle/<<build_version>>/";
    public static string EventsURL = S3_PREFIX + "<<environment>>/Events/<<build_version>>/";

    string CONFIG_URL;
    string CONFIG_URL_DEFAULT;
    #endregion

    #region Configuration Settings
    public bool ReplayKitEnabled;
    public bool ReplayKitMicro;
    #endregion

    #region A/B Testing
    string testAB = string.Empty;
	bool logNewTestAB;
    #endregion

    #region Properties
    public int LastPlayableLevel
    {
        // The coming soon cap applies only while ComingSoonMaxLevel is positive and the countdown
        // has time left. Otherwise the main branch length is used.
        get { return ComingSoonMaxLevel > 0 && ComingSoonButton.ComingSoonTime() > 0 ? ComingSoonMaxLevel : Level.levelsInMainBranch; }
    }

    public int MinAvailableSpace { get; private set; }

    public DateTime NowDateFromServer
    {
        get { return UnbiasedTime.Instance.Now(); }
    }

    public DateTime UtcNowDateFromServer
    {
        get { return UnbiasedTime.Instance.UtcNow(); }
    }

    public int TotalSecondsFromBaseDate
    {
        // Whole seconds since baseDate, truncated toward zero. One day after baseDate gives 86400.
        // An int holds up to 2,147,483,647 seconds, about 68 years.
        get { return (int)NowDateFromServer.Subtract(baseDate).TotalSeconds; }
    }

    public int UtcTotalSecondsFromBaseDate
    {
        get { return (int)UtcNowDateFromServer.Subtract(baseDate).TotalSeconds; }
    }

    public int TotalDaysFromBaseDate
    {
        // Days truncate toward zero. 36 hours after baseDate gives 1.
        get { return (int)NowDateFromServer.Subtract(baseDate).TotalDays; }
    }
    #endregion

    #region ComingSoon Variables
    public int ComingSoonMaxLevel;
    public string ComingSoonUnlockDate;
    #endregion

    #region ConnectToFb Variables
    public EncourageConnectToFb encourageConnectToFb;
    #endregion

    #region Payment Link
	string paymentRequestURL;
    #endregion

    #region Costumes
    public Dictionary<Character, List<string>> Costumes { get; private set; }
    #endregion

    #region Undo Configuration

    public UndoConfig UndoConfiguration { get; private set; }

    #endregion

    #region PowerUps Configuration
    public PowerUpType[] PowerUpsAvailable { get; private set; }

    public PowerUpType[] PreLevelPowerUpsAvailable { get; private set; }
    public Dictionary<string, List<BallType>> ContinuesBoosters { get; private set; }
    #endregion

    #region Booster Limitations
    protected Dictionary<int, SummerBranchLimitation> LimitedSummerBranches { get; private set; }
    #endregion

    #region Config Loaded variables
    public bool ConfigLoaded { get; private set; }
    public bool ConfigPending { get; private set; }
    #endregion

    #region Environment Configuration

    public EnvironmentType Environment
    {
        get { return ENVIRONMENT; }
    }

    public QualityLevel Quality { get; private set; }
    #endregion

    #region Segmentation
    public Segment SegmentChosen  { get; private set; }
    #endregion

    #region Betas
    Action configCallback;
    #endregion

    #region Local Vars
    private EnvironmentType ENVIRONMENT;
    private bool isLogin;

    /// <summary>
    /// "0" means nothing has been downloaded. The stored versions start at "0" as well, so any
    /// other config version triggers a download.
    /// </summary>
    private string levelsVersion = "0";
    private string localizationVersion = "0";
    /// <summary>
    /// The &lt;&lt;build_version&gt;&gt; placeholder is replaced in Awake.
    /// </summary>
    private string levelsFilename = "/LevelsDataUpdated_<<build_version>>.dat";
    private string configFilename = "/ConfigUpdated_<<build_version>>.dat";
    private string localizationFilename = "/TranslationsUpdated_<<build_version>>.csv";

    private string levelsDefaultFilename = "LevelsData";
    private Dictionary<Segment, Dictionary<string, object>> levelsWP = new Dictionary<Segment, Dictionary<string, object>>();
    #endregion

    private int _defaultCoins = 100;
    private int _defaultLives = 5;
    private int _defaultKeys = 0;
    private int _defaultSnowgiesPowerUps = 3;
    private int _defaultSuperAimPowerUps = 3;
    private int _defaultSunBlastPowerUps = 3;
    private int _defaultBoostersPackPowerUps = 3;    
    private int _defaultUndoPowerUps = 3;
    private int _defaultFireballPowerUps = 3;            
    private int _defaultGrowingBallPreLevelPowerUps = 1;
    private int _defaultDoubleBallPreLevelPowerUps = 1;
    private int _defaultFireballPreLevelPowerUps = 1;

	public bool focus = true;


    #region Unity Methods
    void Awake() {
        AddTrustedCertificates();

        ConfigLoaded = false;
        ConfigPending = false;

        // The benchmark runs only while its stored run count is below 6.
        if ( PlayerPrefs.GetInt( "QualityBenchmarkCount", 0 ) < 6 ) {
            Singleton<QualityBenchmark>.Instance.Init();
        }

        SetQualityLevel();

        // These defaults apply until a config is parsed, so the getters never return null before
        // LoadConfig finishes.
        Roadblocks = new Dictionary<string, Roadblock>();
        Treasures = new Dictionary<string, Treasure>();
        RatePopoverLevels = new List<int>();
        ResourcesInAssetBundles = new Dictionary<string, string>();
        AssetBundles = new List<string>(); 
        // -1 stands until a config sets MaxFTUELevel.
        MaxFTUELevel = -1;  
        ForceNetworkToSpendCoins = true;
        Snowgies = true;
        SnowgiesInBranchesFree = true;
        VerticalControl = true;
        ShowXPromo = true;
        SimpleContinue = false;
        SimpleContinueSmallButton = false;
        UndoConfiguration = new UndoConfig(-1, true, false, null);
        PowerUpsAvailable = new PowerUpType[] { PowerUpType.SUPER_AIM, PowerUpType.FIREBALL, PowerUpType.BOOSTERS_PACK };
        PreLevelPowerUpsAvailable = new PowerUpType[] { PowerUpType.SNOWGIES, PowerUpType.GROWING_BALL_PRE_LEVEL, PowerUpType.FIREBALL_PRE_LEVEL, PowerUpType.DOUBLE_BALL_PRE_LEVEL };
        LimitedSummerBranches = new Dictionary<int, SummerBranchLimitation>();

		// A stored 0 means no segment has been chosen yet. Outside the editor a segment from 0 to
		// 15 is rolled and stored. A roll of 0 is stored as 0, so the next launch rolls again. In
		// the editor the stored value is used as is.
		int threadChosen = PlayerPrefs.GetInt("ActualSegment", 0);
        if(threadChosen == 0 && !Application.isEditor)
        {
            int chunkOfSegmentation = new System.Random().Next(0, 16);
            SegmentChosen = (Segment)chunkOfSegmentation;
            PlayerPrefs.SetInt("ActualSegment", (int)SegmentChosen);
        }else
        {
            SegmentChosen = (Segment)threadChosen;
        }
        
		Debug.Log("[AppConfig] Segment: "+SegmentChosen+"  "+((Segment)((int)SegmentChosen-1)).ToString("X"));
        // ParseConfig persists "S3_PREFIX", so a changed prefix takes effect only from the next
        // launch. The derived paths were built from the initial prefix and must be rebuilt here.
        if (PlayerPrefs.HasKey("S3_PREFIX"))
        {
            S3_PREFIX = PlayerPrefs.GetString("S3_PREFIX");
			BUILD_PATH = S3_PREFIX + "<<environment>>/Config/<<build_version>>/" + Platform + "/";
			BundleURL = S3_PREFIX + "<<environment>>/AssetBundle/<<build_version>>/";
			EventsURL = S3_PREFIX + "<<environment>>/Events/<<build_version>>/";   
        }

		// These URLs still hold the <<environment>> and <<build_version>> placeholders. LoadConfig
		// resolves them once the environment is known.
		CONFIG_URL = BUILD_PATH + "Config_"+SegmentChosen.ToString()+".json";
		CONFIG_URL_DEFAULT = BUILD_PATH + "Config.json";

        // Cache file names carry the build version, so a new build never reads files cached by
        // another build.
        levelsFilename = levelsFilename.Replace("<<build_version>>", BuildVersion.Version);
        configFilename = configFilename.Replace("<<build_version>>", BuildVersion.Version);
        localizationFilename = localizationFilename.Replace("<<build_version>>", BuildVersion.Version);
    }

    /// <summary>
    /// The Facebook login state is captured at pause time. On resume, a pause longer than 60
    /// seconds counts as another boot unless the player was logged in when the pause began.
    /// </summary>
    void OnApplicationPause( bool pauseState ) {
        if ( pauseState ) {
            isLogin = FrozenPeggleFacebookManager.isLogin;
            PlayerPrefs.SetInt( "PauseTimestamp", TotalSecondsFromBaseDate );
        }
        else {
            int lastPauseTimestamp = PlayerPrefs.GetInt( "PauseTimestamp", 0 );
            int difference = TotalSecondsFromBaseDate - lastPauseTimestamp;

            if ( difference > 60 && !isLogin ) {
                int boots = PlayerPrefs.GetInt( "boots" , 0 );
                PlayerPrefs.SetInt( "boots" , boots + 1 );
            }

            // The captured login state is used for one resume only.
            isLogin = false;
        }
    }

    void OnApplicationFocus(bool focusState)
    {
		// Focus changes are ignored in the editor, so focus keeps its last value there.
		if( Application.isEditor ) {
			return;
		}

		focus = focusState;
        Messenger.Broadcast( "AppFocusChanged" );
    }
    #endregion

    #region Functions
    /// <summary>
    /// Configura la calidad de sonido y efectos que se usaran en el juego.
    /// </summary>
    /// <param name="quality"></param>
    public void SetQualityLevel(QualityLevel quality) {
        Quality = quality;
    }

    public void SetQualityLevel() {
        // With no stored benchmark result (-1), quality defaults to LOW.
        int quality= PlayerPrefs.GetInt("LastQualityBenchmark" , -1);
        if(quality == -1) {
            Quality = QualityLevel.LOW;
        } else {
            Quality = (QualityLevel)quality;
        }

    }

    /// <summary>
    /// Cambia los Frames Per Second del juego dependiendo de si se muestran efectos o no
    /// </summary>
    public void ConfigureTimeSettingsInGame()
    {
        // A fixed step of 0.033 s is about 30 updates per second and 0.023 s about 43. A timeScale
        // of 1.15 runs gameplay 15% faster. ConfigureTimeSettingsInMap restores 1.
        Time.fixedDeltaTime = Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW
			? 0.033f : 0.023f; //30 o 45 fps
        Time.timeScale = 1.15f;
    }

    public void ConfigureTimeSettingsInMap()
    {
        Time.timeScale = 1;
    }

	private string GetEnvironmentString() {
		// Any environment other than PRODUCTION maps to the "Development" path segment.
		return ENVIRONMENT == EnvironmentType.PRODUCTION ? "Production" : "Development";
	}

    /// <summary>
    /// Realiza la solicitud de la configuración tratando de poner la configuración inicial del servidor
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void LoadConfig(Action callback=null) {

        // With under 2 MB free the load stops before setting ConfigPending or storing the
        // callback, so the callback never runs and the message cannot be closed.
        if ( ElmeNex.DiskSpacePlugin.AvailableSpaceMb < 2.0f ) {
            Messenger.Broadcast<string>( "ShowUnclosableMessage", "You need at least 2MB of free space to play the game. Please, free some memory and restart the app." );
            return;
        }

        // Only one load runs at a time. A call made while a load is pending is dropped, and its
        // callback is never invoked.
        if ( !ConfigPending ) {
            ConfigPending = true;
            configCallback = callback;

            // Only an exact match of this AppId selects production. Any other AppId selects
            // development.
            if ( Facebook.Unity.FB.AppId == "YOUR_FACEBOOK_APP_ID" ) {
                ENVIRONMENT = EnvironmentType.PRODUCTION;
            }
            else {
                ENVIRONMENT = EnvironmentType.DEVELOPMENT;
            }

            Debug.Log("<color=green>Environment: " + ENVIRONMENT.ToString() + ", Segment: " + SegmentChosen.ToString() + "</color>");
			
			// BundleURL, EventsURL and CONFIG_URL_DEFAULT are overwritten with resolved values, so
			// later calls find no placeholders and the Replace calls do nothing. CONFIG_URL keeps
			// its placeholders.
			string url = CONFIG_URL.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			CONFIG_URL_DEFAULT = CONFIG_URL_DEFAULT.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			BundleURL = BundleURL.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);
			EventsURL = EventsURL.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version);

            // Fallback chain: the segment config, then on error the shared Config.json, then on
            // error or timeout the cached file, then the bundled resource. A timeout on the first
            // request skips the shared config and goes straight to the cache.
            WWWRequest request = WWWRequest.CreateNew(url, null, true, 3);
            request.OnFinishedRequest += HandleOnFinishedConfigRequest;
            request.OnErrorRequest += RequestDefaultConfig;
            request.OnTimeOutRequest += OnTimeoutConfig;
        }
    }

    /// <summary>
    /// Carga el json de configuración guardado localmente en caso de no haber internet
    /// </summary>
    private void LoadCachedConfig() {
        Debug.Log("<color=orange>Using cached Config</color>");
		var localFileName = Application.persistentDataPath + this.configFilename+"_"+ SegmentChosen.ToString();
        if(File.Exists(localFileName)) {
            try {
                string configJson = File.ReadAllText(localFileName);
                string md5 = Encrypter.CalculateMD5Hash(configJson);
                // "configHash" is written only by SaveConfig from the exact text it saved. Any
                // other content, or a file saved for another segment after this one, fails the
                // check and the bundled config is used.
                if(md5 != PlayerPrefs.GetString("configHash")) {
                    LoadDefaultConfig();
                } else {
                    ParseConfig(configJson);
                }
            } catch(Exception) {
                LoadDefaultConfig();
            }
		}else
		{
			LoadDefaultConfig();
        }
    }

    /// <summary>
    /// Carga el json de configuración local por defecto
    /// </summary>
    private void LoadDefaultConfig() {
		// The bundled segment config is preferred, with the shared "Config" resource as fallback.
		var textLevelsDefault = Resources.Load("Config_"+SegmentChosen.ToString()) as TextAsset;

		if( textLevelsDefault == null) {
			Debug.Log("<color=orange>Using Local DEFAULT Config</color>");
			textLevelsDefault = Resources.Load("Config") as TextAsset;
		}
		
        ParseConfig(textLevelsDefault.text);
    }

    /// <summary>
    /// Evento disparado una vez que la solicitud de la configuración es finalizada
    /// </summary>
    /// <param name="sender">Sender.</param>
    private void HandleOnFinishedConfigRequest(WWWRequest sender) {
        // The server Date header sets "unbiasedOffset" as server time minus device time in
        // seconds. For example, a server time of 10:00:30 against a device time of 10:00:00 stores
        // 30.
        string gmt;
        sender.Response.responseHeaders.TryGetValue("DATE", out gmt);
        if (!string.IsNullOrEmpty(gmt))
        {
            DateTime serverDate;
            DateTime.TryParse(gmt, out serverDate);
            PlayerPrefs.SetInt("unbiasedOffset", (int)serverDate.Subtract(UnbiasedTime.Instance.SimpleNow()).TotalSeconds);
        }

        // The text is saved before parsing. A text that is not a JSON object is not saved and takes
        // the path of a failed request, to the cache or the bundled config.
        if (SaveConfig(sender.Response.text))
            ParseConfig(sender.Response.text);
        else
            OnErrorConfig(sender);
    }

    /// <summary>
    /// Evento disparado una vez que finalizo la solicitud de los niveles
    /// </summary>
    /// <param name="sender">Sender.</param>
    void HandleOnFinishedLevelsRequest(WWWRequest sender) {
        // The levels version is recorded only after a successful save, so a failed save retries on
        // the next launch.
        if ( SaveLevels( sender.Response.text ) ) {
            PlayerPrefs.SetString( "levelsVersion_"+BuildVersion.Version, levelsVersion );
        }

        // The callback is cleared after it runs, so each LoadConfig callback runs at most once.
        ConfigLoaded = true;

        if ( configCallback != null ) {
            configCallback();
        }
        configCallback = null;
    }

    void HandleOnFinishedLocalizationRequest(WWWRequest sender) {
		// The version is recorded only after a successful save. Localization is reset so the new
		// file is read.
		if ( SaveLocalization( sender.Response.text ) ) {
            PlayerPrefs.SetString( "localizationVersion", localizationVersion );
            Singleton<Localization>.Instance.ResetLocalization();
        }
    }

    /// <summary>
    /// Realiza una solicitud de la configuración por defecto
    /// </summary>
    /// <param name="sender">Sender.</param>
    void RequestDefaultConfig( WWWRequest sender ) {
        Debug.Log("[AppConfig] Requesting DEFAULT config to server.");
        // Failure of the shared config goes to the cache, not to another request.
        WWWRequest request = WWWRequest.CreateNew(CONFIG_URL_DEFAULT , null, true, 3);
        request.OnFinishedRequest += HandleOnFinishedConfigRequest;
        request.OnErrorRequest += OnErrorConfig;
        request.OnTimeOutRequest += OnTimeoutConfig;
    }

    /// <summary>
    /// Realiza una solicitud de los niveles por defecto
    /// </summary>
    /// <param name="sender">Sender.</param>
    void RequestDefaultLevels(WWWRequest sender) {
        Debug.Log("[AppConfig] Requesting DEFAULT levels to server.");
		// The shared levels file has no segment suffix. Its error or timeout still completes the
		// load.
		string url = BUILD_PATH.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version)+"LevelsData.json";
        WWWRequest request = WWWRequest.CreateNew(url, null, true, 3);
        request.OnFinishedRequest += HandleOnFinishedLevelsRequest;
        request.OnErrorRequest += OnErrorLevels;
        request.OnTimeOutRequest += OnTimeoutLevels;
    }

    /// <summary>
    /// En caso de error en la solicitund de la configuración se trata de cargar el archivo en caché
    /// </summary>
    /// <param name="sender">Sender.</param>
    void OnErrorConfig(WWWRequest sender) {
        ConfigPending = false;
        LoadCachedConfig();
    }

    /// <summary>
    /// En caso de error en la solicitud de los niveles, se carga lo que ya esta en la caché o se carga lo que viene en el archivo
    /// local por defecto
    /// </summary>
    /// <param name="sender">Sender.</param>
    void OnErrorLevels(WWWRequest sender) {
        // A failed levels download still completes the load. LoadLevels later serves the cached or
        // bundled levels. The stored version stays unchanged, so the next launch downloads again.
        ConfigLoaded = true;

        if ( configCallback != null ) {
            configCallback();
        }
        configCallback = null;
    }

    void OnTimeoutConfig( WWWRequest sender ) {
        ConfigPending = false;
        LoadCachedConfig();
    }

    void OnTimeoutLevels( WWWRequest sender ) {
        ConfigLoaded = true;

        if ( configCallback != null ) {
            configCallback();
        }
        configCallback = null;
    }

    /// <summary>
    /// Toma la respuesta de la solicitud de configuración y parsea cada una de sus variables
    /// </summary>
    /// <param name="stringConfig">Respuesta.</param>
    private void ParseConfig( string stringConfig ) {
        // "lifetime" records the first time a config was ever parsed and is never overwritten.
        if(!PlayerPrefs.HasKey("lifetime"))
        {
            PlayerPrefs.SetInt("lifetime", TotalSecondsFromBaseDate);
        }

        // Every parse counts as a boot, including ones served from the cache or the bundled file.
        int boots = PlayerPrefs.GetInt( "boots" , 0 );
        PlayerPrefs.SetInt( "boots" , boots + 1 );

        // ConfigPending is cleared before parsing, so a new LoadConfig may start even while this
        // parse continues.
        ConfigPending = false;
        Dictionary<string , object> parametros = MiniJSON.Json.Deserialize( stringConfig ) as Dictionary<string , object>;

		if( parametros.ContainsKey("S3_PREFIX") ) {
			PlayerPrefs.SetString("S3_PREFIX", parametros["S3_PREFIX"] as string);
		}

        //Backend
        BackendManager.URL_BACKEND = ConfigUtils.GetBackendUrl(parametros);
        RankedEventsAPI.URL_BACKEND_RE = ConfigUtils.GetBackendREUrl(parametros);
        RankedEventsAPI.URL_FILES_RE = ConfigUtils.GetFilesREUrl(parametros);
        // The development backend is derived from the parsed production URL by substring
        // replacement, so it must follow the assignment above.
        if (Environment == EnvironmentType.DEVELOPMENT ) {
            BackendManager.URL_BACKEND = BackendManager.URL_BACKEND.Replace("breaktheice", "breaktheicedev");
        }
        BackendManager.REQUEST_TIMEOUT = ConfigUtils.GetBackendRequestTimeout(parametros);

        //Defaults Values
        ConfigUtils.GetDefaults(parametros
        , out _defaultCoins
        , out _defaultLives
        , out _defaultKeys
        , out _defaultSnowgiesPowerUps
        , out _defaultSuperAimPowerUps
        , out _defaultSunBlastPowerUps
        , out _defaultBoostersPackPowerUps
        , out _defaultUndoPowerUps
        , out _defaultFireballPowerUps
        , out _defaultGrowingBallPreLevelPowerUps
        , out _defaultDoubleBallPreLevelPowerUps
        , out _defaultFireballPreLevelPowerUps);

        //Force network to spend coins
        this.ForceNetworkToSpendCoins = ConfigUtils.GetForceNetworkToSpendCoins(parametros);

        //Snowgies
        this.Snowgies = ConfigUtils.GetSnowgies(parametros);
        this.SnowgiesInBranchesFree = ConfigUtils.GetSnowgiesInBranchesFree( parametros );

        //A/B Testing
        this.testAB = ConfigUtils.GetTestAB(parametros);
        // The tested value is stored per build and starts empty. A non-empty value different from
        // the stored one is flagged for logging. An empty value on a fresh install is never
        // logged.
        if(!PlayerPrefs.HasKey("testAB_" + BuildVersion.Version))
        {
            PlayerPrefs.SetString("testAB_" + BuildVersion.Version, string.Empty);
        }
        if(this.testAB != PlayerPrefs.GetString("testAB_" + BuildVersion.Version))
        {
            this.logNewTestAB = true;
        }
                
        //Update Available
        this.updateAvailable = ConfigUtils.GetUpdateAvailable(parametros);

        //Goal Reminder
        this.goalReminderConfig = ConfigUtils.GetGoalReminderConfig(parametros);
        
        //In App Config variables
        this.InApps = ConfigUtils.GetInApps(parametros, null);
        this.PromoInApps = ConfigUtils.GetPromoInApps(parametros);
        this.VirtualInApps  = ConfigUtils.GetVirtualInApps(parametros);
        this.VirtualInAppsQuantities = ConfigUtils.GetVirtualInAppsQuantities(parametros);
        this.ContinuesBoosters = ConfigUtils.GetContinuesBoosters(parametros);
        this.VirtualInAppsOffers = ConfigUtils.GetVirtualInAppsOffers(parametros);
 
        this.SpecialOffersActive = ConfigUtils.GetSpecialOffersActiveStatus(parametros);
        if(this.SpecialOffersActive)
        {
            this.SpecialOffers = ConfigUtils.GetSpecialOffers(parametros, null);       
        
            // An empty cached offer is deleted. Otherwise the cached string is rebuilt into the
            // current offer.
            SpecialOffer currentSpecialOffer = null;
            string cachedSpecialOffer = string.Empty;;
            if (PlayerPrefs.HasKey("CurrentSpecialOffer"))
            {     
                cachedSpecialOffer = PlayerPrefs.GetString("CurrentSpecialOffer");           
                if(string.IsNullOrEmpty(cachedSpecialOffer))
                {
                    SpecialOffer.DeleteCurrentSpecialOffer(cachedSpecialOffer);
                }
                else
                {             
                    currentSpecialOffer = new SpecialOffer(cachedSpecialOffer);
                }
            }

            //Found the current Special Offer
            if(currentSpecialOffer != null)
            {   
                if(!string.IsNullOrEmpty(currentSpecialOffer.id))
                {
                    //If exists in the SpecialOffers List
                    bool currentSpecialOfferFound = false;
                    // When the current offer is still configured, its configured data is saved
                    // over the cached copy.
                    for(int i = SpecialOffers.Count - 1; i >= 0; i--)
                    {
                        if(string.Compare(currentSpecialOffer.id, SpecialOffers[i].id, StringComparison.Ordinal) == 0)
                        {
                            currentSpecialOfferFound = true;
                            SpecialOffers[i].SaveToPlayerPrefs();
                            break;
                        }
                    }
                    
                    //Not in the array of special offers then must be added manually
                    if(!currentSpecialOfferFound)
                    {
                        if(currentSpecialOffer.initTime == null)
                        {
                            SpecialOffer.DeleteCurrentSpecialOffer(currentSpecialOffer.id);
                        }
                        else
                        {
                            InAppConfig squalifierSpecial = new InAppConfig();
                            squalifierSpecial.id = currentSpecialOffer.inapp;
                            squalifierSpecial.price = currentSpecialOffer.price;
                            squalifierSpecial.formattedPrice = currentSpecialOffer.formattedPrice;
                            squalifierSpecial.isSpecialOffer = true;
                            
                            this.InApps.Add(squalifierSpecial);  
                        }                           
                    }
                }                
                else
                {
                    SpecialOffer.DeleteCurrentSpecialOffer(cachedSpecialOffer);
                }
            }    
            
            //Add Special Offers as In App Configs

            for(int i = SpecialOffers.Count - 1; i >= 0; i--)
            {
                InAppConfig squalifierSpecial = new InAppConfig();
                squalifierSpecial.id = SpecialOffers[i].inapp;
                squalifierSpecial.price = SpecialOffers[i].price;
                squalifierSpecial.formattedPrice = SpecialOffers[i].formattedPrice;
                squalifierSpecial.isSpecialOffer = true;
                
                this.InApps.Add(squalifierSpecial);        
            }
        }
        else    
        {
            // An empty list, never null, keeps GetSpecialOffersBundles working when offers are
            // disabled.
            SpecialOffers = new List<SpecialOffer>();
            if (UnityEngine.Debug.isDebugBuild) { UnityEngine.Debug.Log("Special Offers are disabled by config"); }
        }
        
        //Dynamic Discounts
        this.dynamicDiscounts = ConfigUtils.GetDynamicDiscounts(parametros);
        
        //Treasures
        this.Treasures = ConfigUtils.GetTreasures(parametros);

        //Roadblocks
        this.Roadblocks = ConfigUtils.GetRoadblocks(parametros);

        //ComingSoon
        ConfigUtils.GetComingSoon(parametros, out ComingSoonMaxLevel, out ComingSoonUnlockDate);

        //Encourage Connect to Facebook
        encourageConnectToFb = ConfigUtils.GetEncourageConnectToFb(parametros);
        
        //RATE DIALOG
        this.RatePopoverLevels = ConfigUtils.GetRatePopoverLevels(parametros);
        this.RateCoinsReward = ConfigUtils.GetRateCoinsReward(parametros);
        
        //Undo Config
        this.UndoConfiguration = ConfigUtils.GetUndoConfiguration(parametros);
        
        //PowerUps Available
        this.PowerUpsAvailable = ConfigUtils.GetPowerUpsAvailable(parametros);
        this.PreLevelPowerUpsAvailable = ConfigUtils.GetPreLevelPowerUpsAvailable(parametros);

        //Min Available Space
        this.MinAvailableSpace = ConfigUtils.GetMinAvailableSpace(parametros, null);

        //Limited Summer Branches
        this.LimitedSummerBranches = ConfigUtils.GetLimitedSummerBranches(parametros);
        
        //Localization
        localizationVersion = ConfigUtils.GetLocalizationVersion(parametros);
        // Translations are downloaded only when the config version differs from the stored one.
        // The request has no error handler, so on failure the old file and stored version stay
        // until the next attempt.
        string locUrl = BUILD_PATH.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version)+"translations.csv";
        if ( !PlayerPrefs.HasKey( "localizationVersion" ) ) {
            PlayerPrefs.SetString( "localizationVersion", "0" );
        }

        if(localizationVersion != PlayerPrefs.GetString("localizationVersion") ) {
			WWWRequest localizationRequest = WWWRequest.CreateNew(locUrl , null, true, 3);
			localizationRequest.OnFinishedRequest += HandleOnFinishedLocalizationRequest;
        }

       	//FTUE
		MaxFTUELevel = ConfigUtils.GetMaxFTUELevel(parametros);
        //Wheel
        ConfigUtils.GetWheelConfig( parametros,
                                    out WheelManager.Instance.Active,
                                    out WheelManager.Instance.SpinWaitTime,
                                    out WheelManager.Instance.WatchVideoAds,
                                    out WheelManager.Instance.FreeProfiles,
                                    out WheelManager.Instance.PremiumProfiles,
                                    out WheelManager.Instance.AdsProfiles,
                                    out WheelManager.Instance.KeysDistribution );
        WheelManager.Instance.WheelChests = ConfigUtils.GetWheelChests( parametros );

        //Vertical Control
        VerticalControl = ConfigUtils.GetVerticalControl(parametros);  
        ShowXPromo = ConfigUtils.GetXPromo(parametros);
        SimpleContinue = ConfigUtils.GetSimpleContinue(parametros);
        SimpleContinueSmallButton = ConfigUtils.GetSimpleContinueSmallButton(parametros);

        //Replay Kit
        ConfigUtils.GetReplayKit(parametros, out ReplayKitEnabled, out ReplayKitMicro);

        //Assets Bundles
        AssetBundlesList = ConfigUtils.GetAssetBundles(parametros);
		ForceOptionalAssetBundles = ConfigUtils.GetForceOptionalAssetBundles(parametros);
        ResourcesInAssetBundles = ConfigUtils.GetResources( parametros );

        //Costumes
        Costumes = ConfigUtils.GetCostumes(parametros);

        //Levels
        levelsVersion = ConfigUtils.GetLevelsVersion(parametros);
		string levelsUrl = BUILD_PATH.Replace("<<environment>>", GetEnvironmentString()).Replace("<<build_version>>", BuildVersion.Version)+"LevelsData_"+SegmentChosen.ToString()+".json";
        if(!PlayerPrefs.HasKey("levelsVersion_"+BuildVersion.Version)) {
            PlayerPrefs.SetString("levelsVersion_"+BuildVersion.Version, "0");
        }

        // The callback must fire on every path. Here it fires at once when the segment is
        // IN_PROGRESS or the stored levels version already matches. Otherwise it fires from the
        // levels handlers, including error and timeout.
        if(SegmentChosen != Segment.IN_PROGRESS && levelsVersion != PlayerPrefs.GetString("levelsVersion_"+BuildVersion.Version)) {
            WWWRequest levelsRequest = WWWRequest.CreateNew(levelsUrl , null, true, 3);
            levelsRequest.OnFinishedRequest += HandleOnFinishedLevelsRequest;
            levelsRequest.OnErrorRequest += RequestDefaultLevels;
			levelsRequest.OnTimeOutRequest += OnTimeoutLevels;
        } else {
            ConfigLoaded = true;

            if ( configCallback != null ) {
                configCallback();
            }
            configCallback = null;
        }
    }

    /// <summary>
    /// Guarda la configuración en formato json en un archivo local
    /// </summary>
    /// <param name="configJson">Config json.</param>
    private bool SaveConfig(string configJson) {
        // The text is checked as a JSON object before anything is written, so a broken response
        // never replaces a valid cache.
        Dictionary<string , object> parametros = MiniJSON.Json.Deserialize( configJson ) as Dictionary<string , object>;

        if ( parametros == null ) {
            return false;
        }

        try {
		    File.WriteAllText(Application.persistentDataPath + this.configFilename+"_"+ SegmentChosen.ToString(), configJson);
            // The hash is taken over the exact text written, matching what LoadCachedConfig
            // recomputes from the file.
            string md5 = Encrypter.CalculateMD5Hash(configJson);
            PlayerPrefs.SetString("configHash", md5);
            return true;
        } catch (Exception e)
        { Debug.Log("Error saving config: " + e);
            return false;
        }
    }


    private bool SaveLocalization( string localizationCsv ) {
        try {
            // Translations are written as UTF-8.
            File.WriteAllText( Application.persistentDataPath + this.localizationFilename, localizationCsv, System.Text.Encoding.UTF8 );
            return true;
        }
        catch ( Exception ) {
            return false;
        }
    }

    public string LoadTranslations() {
        if ( File.Exists( Application.persistentDataPath + this.localizationFilename ) ) {
            string locCache = File.ReadAllText( Application.persistentDataPath + this.localizationFilename );
            return locCache;
        }
        // With no cached translations, the bundled "translations" resource is returned.
        return ( Resources.Load( "translations", typeof( TextAsset ) ) as TextAsset ).text;
    }

    /// <summary>
    /// Guarda en un archivo local los niveles
    /// </summary>
    /// <param name="levelsJson">Levels json.</param>
    private bool SaveLevels(string levelsJson) {
        Dictionary<string, object> parametros = MiniJSON.Json.Deserialize(levelsJson) as Dictionary<string, object>;

        if(parametros == null) {
            return false;
        }

        // A level file that does not exist yet is written in place and deleted if the write fails
        // part way. An existing file is replaced through a "tmp" sibling, so a failed write leaves
        // the previous levels intact.
        string levelsFilePath = Application.persistentDataPath + this.levelsFilename + "_" + SegmentChosen.ToString();

        bool saveOK = true;

        if(!File.Exists(levelsFilePath)) {
            try {
                File.WriteAllText(levelsFilePath, levelsJson);
            } catch(Exception e) {
                saveOK = false;
                Debug.LogError("Failed to serialize. Reason: " + e.Message);
            }

            if(!saveOK && File.Exists(levelsFilePath)) {
                File.Delete(levelsFilePath);
            }
        } else {
            string tempFilePath = levelsFilePath + "tmp";

            try {
                File.WriteAllText(tempFilePath, levelsJson);
            } catch(Exception e) {
                saveOK = false;
                Debug.LogError("Failed to serialize. Reason: " + e.Message);
            }

            if(File.Exists(tempFilePath)) {
                if(saveOK) {
                    // The old file is deleted before the move because File.Move throws when the
                    // destination already exists.
                    File.Delete(levelsFilePath);
                    File.Move(tempFilePath, levelsFilePath);
                } else {
                    File.Delete(tempFilePath);
                }
            }
        }

        // The hash is stored only after a successful write, because LoadLevels rejects any file
        // whose MD5 differs from "levelsHash" and falls back to the bundled levels.
        if(saveOK) {
            //Save Levels MD5
            string md5 = Encrypter.CalculateMD5Hash(levelsJson);
            PlayerPrefs.SetString("levelsHash", md5);
        }

        return saveOK;
    }

    /// <summary>
    /// Carga el json de los niveles local
    /// </summary>
    /// <returns>The levels.</returns>
    public Dictionary<string, object> LoadLevels() {
        string levelsFilePath = Application.persistentDataPath + this.levelsFilename+"_" + SegmentChosen.ToString();

        if(File.Exists(levelsFilePath)) {
            try {
                string levelsJson = File.ReadAllText(levelsFilePath);
                string md5 = Encrypter.CalculateMD5Hash(levelsJson);

                Dictionary<string, object> parametros = MiniJSON.Json.Deserialize(levelsJson) as Dictionary<string, object>;

                // A hash mismatch or text that is not a JSON object both fall back to the bundled
                // levels. A read error does the same through the catch.
                if(md5 != PlayerPrefs.GetString("levelsHash") || parametros == null) {
                    return LoadDefaultLevels();
                }

                return parametros;
            } catch(Exception) {
                return LoadDefaultLevels();
            }
        } else {
            return LoadDefaultLevels();
        }
    }

    /// <summary>
    /// Carga el json de los niveles por defecto
    /// </summary>
    /// <returns>The default levels.</returns>
    Dictionary<string, object> LoadDefaultLevels()
    {
		// The bundled segment levels are preferred, with the shared "LevelsData" resource as
		// fallback.
		TextAsset textLevelsDefault = Resources.Load<TextAsset>(levelsDefaultFilename + "_" + SegmentChosen.ToString());
		if(textLevelsDefault == null)
		{
			textLevelsDefault = Resources.Load<TextAsset>(levelsDefaultFilename);
		}
		return MiniJSON.Json.Deserialize(textLevelsDefault.text) as Dictionary<string, object>;
    }

    /// <summary>
    /// Verifica si se debe nuevamente enviar el AB de los test
    /// </summary>
    public void CheckTestAB()
    {
		if( logNewTestAB ) {
			StartCoroutine( LogTestAB() );
		}
    }

    /// <summary>
    /// Envía de nuevo el AB test en caso de ser enviado muy temprano
    /// </summary>
    IEnumerator LogTestAB()
    {
        // Polls every 0.1 s until analytics is initialized. The value is stored only after it is
        // sent, so an unsent value is retried on a later launch.
        while(!Singleton<AnalyticsManager>.Instance.initialized)
            yield return new WaitForSeconds(.1f);

        Singleton<AnalyticsManager>.Instance.TestAB(testAB);
        PlayerPrefs.SetString("testAB_" + BuildVersion.Version, testAB);
    }

    /// <summary>
    /// Configuration of Treasures
    /// </summary>
    /// <param name="id">Identifier.</param>
    public Treasure GetTreasure(string id)
    {
        // Returns null when the id is absent or nothing is loaded. A null id makes TryGetValue
        // throw.
        Treasure treasure = null;
        if (Treasures != null)
            Treasures.TryGetValue(id, out treasure);
        return treasure;
    }

    /// <summary>
    /// Configuration of Treasures
    /// </summary>
    /// <param name="branch">Branch.</param>
    public Treasure GetTreasure(int branch)
    {
        // Returns the first treasure on the branch in dictionary order, or null when none matches.
        Treasure treasure = null;
        foreach (var item in Treasures)
        {
            if(item.Value.branch == branch)
            {
                treasure = item.Value;
                break;
            }
        }
        return treasure;
    }

    public string GetEnvironmentPath()
    {
        // This repeats LoadConfig's AppId test, so it gives the right path even before LoadConfig
        // has run.
        if (Facebook.Unity.FB.AppId == "YOUR_FACEBOOK_APP_ID")
        {
            return "Production";
        }

        return "Development";
    }

    #region Rate App
    /// <summary>
    /// Gets the can show rate popover
    /// </summary>
    /// <returns>true, if show rate popover was canned, false if not.</returns>
    public bool CanShowRatePopover()
    {
        // The popover shows only when the player's max level equals a configured level, the
        // popover was not already shown at that level, and the player has not rated.
        FrozenUser user = Singleton<SaveManager>.Instance.User;

        if (user.GetIntUserPref("UserRatedApp", 0) > 0)
            return false;

        int levelShown = user.GetIntUserPref("LevelRateAppShown", -1);
        foreach (int rateLevel in RatePopoverLevels)
        {
            if (rateLevel == user.MaxLevel && levelShown != rateLevel)
            {
                return true;
            }
        }

        return false;
    }
    #endregion

    #region In App Configuration

    /// <summary>
    /// Matches the product id or an offer's oldId, so a purchase made under a replaced id still
    /// resolves. The first match in list order wins, and null is returned when none match.
    /// </summary>
    public InAppConfig GetInAppById(string id)
    {
        InAppConfig result = null;

        foreach(var item in InApps)
        {
            if(item.id == id)
            {
                result = item;
                break;
            }

            if(item.offer != null && item.offer.oldId == id) {
            	result = item;
            	break;
            }
        }

        return result;
    }

    public PromoInAppConfig GetPromoInApp(string id) {
        PromoInAppConfig result = null;

        foreach ( var item in PromoInApps ) {
            if ( item.id == id ) {
                result = item;
                break;
            }
        }

        return result;
    }

    /// <summary>
    ///  Return the list of AssetBundles that has registrated Special Offers that not exists in cached, so can be downloaded
    /// </summary>
    /// <returns> List of AssetBundleInfo instances </returns>
    public List<AssetBundleInfo> GetSpecialOffersBundles()
    {
        // Each bundle is listed once. Contains uses the bundle's equality.
        List<AssetBundleInfo> bundles = new List<AssetBundleInfo>();
        for (int i = 0, ii = SpecialOffers.Count; i < ii; i++)
        {
            if (!bundles.Contains(SpecialOffers[i].bundle))
            {
                bundles.Add(SpecialOffers[i].bundle);
            }
        }
        
        return bundles;
    }
    #endregion

    #region Booster Limitations
    /// <summary>
    /// A configured branch is limited unless its stored unlock value is negative. The default of 0
    /// counts as limited.
    /// </summary>
    public bool BranchHasLimitation(int branchNumber)
    {
        if(LimitedSummerBranches.ContainsKey(branchNumber)
           && Singleton<SaveManager>.Instance.User.GetIntProgressPref("unlocked_time_branch_" + branchNumber, 0) >= 0)
        {
            return true;
        }        
        return false;
    }

    /// <summary>
    /// Returns null for branches without an active limitation.
    /// </summary>
    public SummerBranchLimitation GetBranchLimitation(int branchNumber)
    {
        if(BranchHasLimitation(branchNumber))
            return LimitedSummerBranches[branchNumber];
        return null;
    }
    #endregion

    #region Assets Manager
    /// <summary>
    /// Runs first in Awake, so the certificates are registered before any request.
    /// </summary>
    private void AddTrustedCertificates() {
        string cert = "-----BEGIN CERTIFICATE-----\nMIIFYzCCBEugAwIBAgIRAJvRCchiz8600u0CzM+D2+owDQYJKoZIhvcNAQELBQAw\ngZAxCzAJBgNVBAYTAkdCMRswGQYDVQQIExJHcmVhdGVyIE1hbmNoZXN0ZXIxEDAO\nBgNVBAcTB1NhbGZvcmQxGjAYBgNVBAoTEUNPTU9ETyBDQSBMaW1pdGVkMTYwNAYD\nVQQDEy1DT01PRE8gUlNBIERvbWFpbiBWYWxpZGF0aW9uIFNlY3VyZSBTZXJ2ZXIg\nQ0EwHhcNMTYwMTIxMDAwMDAwWhcNMTcwMzI1MjM1OTU5WjBgMSEwHwYDVQQLExhE\nb21haW4gQ29udHJvbCBWYWxpZGF0ZWQxHDAaBgNVBAsTE0NPTU9ETyBTU0wgV2ls\nZGNhcmQxHTAbBgNVBAMMFCouaW50ZXJhY3RpdmVjZG4uY29tMIIBIjANBgkqhkiG\n9w0BAQEFAAOCAQ8AMIIBCgKCAQEAumR54HIyquH8Ui25fsM3lDv40hBDCv3mWafQ\nLI4cE9MIj0tiZIOXOyQ0bd2rB3Hi1ZLBo3ueJhiHnUhBlBGfQZJoKoC8+GsL/Xg6\nxwxlPE+1zBbts10b75A6w8++yRIorqCSuljGHLhc4VXKMDxNoQSVC82rEZxz1f+D\n7JaLJEIbbmNDG7C2OPmIeQxSGbJ1SUBs/ZShnQf5G78Ijw7SCBL2D212WV82r3Oi\n/f76uirLoRBQ+RkNJdpdtu74EnOlh6CZd2aMOxNF5HRcQr45+hOx9P79VSos3wBA\nFnQYKMr9izwiuRPTd0dkT+qDylU2yDEs+RG+p8TV3bPba8Hj5QIDAQABo4IB5TCC\nAeEwHwYDVR0jBBgwFoAUkK9qOpRaC9iQ6hJWc99DtDoo2ucwHQYDVR0OBBYEFCb0\nDUxTQsyhWu1UVhlCGOG+mPpaMA4GA1UdDwEB/wQEAwIFoDAMBgNVHRMBAf8EAjAA\nMB0GA1UdJQQWMBQGCCsGAQUFBwMBBggrBgEFBQcDAjBPBgNVHSAESDBGMDoGCysG\nAQQBsjEBAgIHMCswKQYIKwYBBQUHAgEWHWh0dHBzOi8vc2VjdXJlLmNvbW9kby5j\nb20vQ1BTMAgGBmeBDAECATBUBgNVHR8ETTBLMEmgR6BFhkNodHRwOi8vY3JsLmNv\nbW9kb2NhLmNvbS9DT01PRE9SU0FEb21haW5WYWxpZGF0aW9uU2VjdXJlU2VydmVy\nQ0EuY3JsMIGFBggrBgEFBQcBAQR5MHcwTwYIKwYBBQUHMAKGQ2h0dHA6Ly9jcnQu\nY29tb2RvY2EuY29tL0NPTU9ET1JTQURvbWFpblZhbGlkYXRpb25TZWN1cmVTZXJ2\nZXJDQS5jcnQwJAYIKwYBBQUHMAGGGGh0dHA6Ly9vY3NwLmNvbW9kb2NhLmNvbTAz\nBgNVHREELDAqghQqLmludGVyYWN0aXZlY2RuLmNvbYISaW50ZXJhY3RpdmVjZG4u\nY29tMA0GCSqGSIb3DQEBCwUAA4IBAQBAO187O5UmnRlBvuxyJoF4xXBajvYP+q39\nGNUW36NmfQ8Y9hZ4prwB5zeDjcabP7kXz69SNbI4ShyRDfmbIjFFQYE1Xhi132Nm\nagJUMZnCBOnH44bpwQGGYeTUEtcxh/nTyI8ZZMB9dORalQSCYV3lRrqOtu2e/bEs\nM+t9M2i3Pi3IdQ4pVcjAtdFDPouErIOGE90poELbPZjEFissk3Q/mJ5eTDN7TBdI\nVn0QOOQU53mx5IjETq15JTKjdI/lf8ppy3XcuCXYnxjp9+aUbMqzf+xtqRkUd9xM\nmKz11aOqBqJoJTm8H69HjtqQCFei23ozq4jTpZk+7mTNy8xhDvCi\n-----END CERTIFICATE-----";
        AndroidHttpsHelper.AddCertificate(cert);

        cert = "-----BEGIN CERTIFICATE-----\nMIIE6TCCA9GgAwIBAgIQda4+BvJnDaiKn2CAMJPnfTANBgkqhkiG9w0BAQsFADB+\nMQswCQYDVQQGEwJVUzEdMBsGA1UEChMUU3ltYW50ZWMgQ29ycG9yYXRpb24xHzAd\nBgNVBAsTFlN5bWFudGVjIFRydXN0IE5ldHdvcmsxLzAtBgNVBAMTJlN5bWFudGVj\nIENsYXNzIDMgU2VjdXJlIFNlcnZlciBDQSAtIEc0MB4XDTE1MDkxNzAwMDAwMFoX\nDTE2MTIxNTIzNTk1OVowajELMAkGA1UEBhMCVVMxEzARBgNVBAgMCldhc2hpbmd0\nb24xEDAOBgNVBAcMB1NlYXR0bGUxGTAXBgNVBAoMEEFtYXpvbi5jb20sIEluYy4x\nGTAXBgNVBAMMECouY2xvdWRmcm9udC5uZXQwggEiMA0GCSqGSIb3DQEBAQUAA4IB\nDwAwggEKAoIBAQCDrJ0Z2KMhNFvi0Ugsb2PafdUkq5xQSr+LN9j3iyVm3RrsLGDQ\nDE/pn/Xu2wHLMHhEh9XqeNhH/k2sMCjLb/YWJ+Ko17cWSV/PyjarTcG7c7w9NyYL\nSIbdWBdWYxgrbQH78haPQRYvvkRavuuzfr8jPAwEMadHpFC7pzPzkBomAKTKCN6X\nwm5TQpT9BIKqEIepwh17Q0BZoa0ptqxEU1hGtl6JGwyRGA9H0gMBjwgTUJeHOeX5\nQrdh0pc5CLjZivmvSc/4MldGvbkvBAXeFli8ag833KtN5c+yDtegynjpQFWZ6Gzw\nvJxeUZLpxgKAuuVwcNf170VuqCBnaOEiwm/TAgMBAAGjggF1MIIBcTArBgNVHREE\nJDAigg5jbG91ZGZyb250Lm5ldIIQKi5jbG91ZGZyb250Lm5ldDAJBgNVHRMEAjAA\nMA4GA1UdDwEB/wQEAwIFoDAdBgNVHSUEFjAUBggrBgEFBQcDAQYIKwYBBQUHAwIw\nYQYDVR0gBFowWDBWBgZngQwBAgIwTDAjBggrBgEFBQcCARYXaHR0cHM6Ly9kLnN5\nbWNiLmNvbS9jcHMwJQYIKwYBBQUHAgIwGRoXaHR0cHM6Ly9kLnN5bWNiLmNvbS9y\ncGEwHwYDVR0jBBgwFoAUX2DPYZBV34RDFIpgKrL1evRDGO8wKwYDVR0fBCQwIjAg\noB6gHIYaaHR0cDovL3NzLnN5bWNiLmNvbS9zcy5jcmwwVwYIKwYBBQUHAQEESzBJ\nMB8GCCsGAQUFBzABhhNodHRwOi8vc3Muc3ltY2QuY29tMCYGCCsGAQUFBzAChhpo\ndHRwOi8vc3Muc3ltY2IuY29tL3NzLmNydDANBgkqhkiG9w0BAQsFAAOCAQEANKKz\nU35E8ayXRcwY8N7KjpiDSfryEuUXw3wiOBrH0IoHbaQcdfqmwe4EmGOPrz6l+FKw\n97Qv4BiwNYBW/Vp3H4oeikx7Tc0iYkLKarfjufykAm8DaWwcbe2Q540bZP1tIBTE\nRzkMmbBI0fgTUAgM1/ts7upvwJTTOIvpypQRN+M1S/iELdK7bNUxX8wT2lDAdT3O\nscE5btZGhLPCNE7fOCfGxfGE8GHD26+lTcWdAa7cqskIVWBEMttpb9rzm00uzBbx\nQ5VxsnxdDxywkmTah0Zprw/J68y4O1rhsluDQoBHfkd8ggk1pOQay/9TuqSRO/b7\nuVRSvs/HJXLwRXiJKA==\n-----END CERTIFICATE-----";
        AndroidHttpsHelper.AddCertificate(cert);

        cert = "-----BEGIN CERTIFICATE-----\nMIIFYzCCBEugAwIBAgIRANgrZskqCKbhCs+aNbRxYkQwDQYJKoZIhvcNAQELBQAw\ngZAxCzAJBgNVBAYTAkdCMRswGQYDVQQIExJHcmVhdGVyIE1hbmNoZXN0ZXIxEDAO\nBgNVBAcTB1NhbGZvcmQxGjAYBgNVBAoTEUNPTU9ETyBDQSBMaW1pdGVkMTYwNAYD\nVQQDEy1DT01PRE8gUlNBIERvbWFpbiBWYWxpZGF0aW9uIFNlY3VyZSBTZXJ2ZXIg\nQ0EwHhcNMTcwMjEzMDAwMDAwWhcNMTgwNDI0MjM1OTU5WjBgMSEwHwYDVQQLExhE\nb21haW4gQ29udHJvbCBWYWxpZGF0ZWQxHDAaBgNVBAsTE0NPTU9ETyBTU0wgV2ls\nZGNhcmQxHTAbBgNVBAMMFCouaW50ZXJhY3RpdmVjZG4uY29tMIIBIjANBgkqhkiG\n9w0BAQEFAAOCAQ8AMIIBCgKCAQEAvugHnH/PYhERnqCjUAFdLHPf8NsPXe73jPfR\nGyyVQlrzuurImd5tZKOaKyKVvSXmZbeWwINDUj9fswxmuVo91xWDljgXgH/G8w/d\nXncOVTlXZaeBXnAjHlLbUViiF1Y9lJbLI+CuCxkpwoO4Vuy56ordSeLq3wQBsfOc\neY8dRdrBO8cG5S2oTRleoR8kFEeoRGdzEfO0rw74fIjphkT3lJ7H7n9KteKzmNPq\nzGZKbrfzSUps1sV+4rP7FYZSOeyEWEibiq5TlwWKHx/2V35H87s7hRqXX3C6DcbU\nZK48k+JGlsjirNZKp8KdJQ9omhkU9VjHBHRX4Cc2KgAUi7/pRwIDAQABo4IB5TCC\nAeEwHwYDVR0jBBgwFoAUkK9qOpRaC9iQ6hJWc99DtDoo2ucwHQYDVR0OBBYEFLDT\nA6Ycz8YNfJZPM37msq66CQL+MA4GA1UdDwEB/wQEAwIFoDAMBgNVHRMBAf8EAjAA\nMB0GA1UdJQQWMBQGCCsGAQUFBwMBBggrBgEFBQcDAjBPBgNVHSAESDBGMDoGCysG\nAQQBsjEBAgIHMCswKQYIKwYBBQUHAgEWHWh0dHBzOi8vc2VjdXJlLmNvbW9kby5j\nb20vQ1BTMAgGBmeBDAECATBUBgNVHR8ETTBLMEmgR6BFhkNodHRwOi8vY3JsLmNv\nbW9kb2NhLmNvbS9DT01PRE9SU0FEb21haW5WYWxpZGF0aW9uU2VjdXJlU2VydmVy\nQ0EuY3JsMIGFBggrBgEFBQcBAQR5MHcwTwYIKwYBBQUHMAKGQ2h0dHA6Ly9jcnQu\nY29tb2RvY2EuY29tL0NPTU9ET1JTQURvbWFpblZhbGlkYXRpb25TZWN1cmVTZXJ2\nZXJDQS5jcnQwJAYIKwYBBQUHMAGGGGh0dHA6Ly9vY3NwLmNvbW9kb2NhLmNvbTAz\nBgNVHREELDAqghQqLmludGVyYWN0aXZlY2RuLmNvbYISaW50ZXJhY3RpdmVjZG4u\nY29tMA0GCSqGSIb3DQEBCwUAA4IBAQAws+XsxP2YOK5eldIJYSFuKPPINy/Xgss2\nj+tvfLTX29xxaLiyoyiFN5C51wCF/NoF8Gru4jHg5VRHzarnM0fJGij6V8iD0DOC\nKJ5FMH1U1sU35R6Nwacpqn22b+XrBG2JCs3ZuQS/fqgcZgrUgQljCdVGhGZGke23\n5z7QVuKMcV78bpfF0lCiJZrOJJxIXNkzM+QykSe3V/IR0jX+z98gEBk0Xx5dDA9m\nsyBRhZnZ2GhmXumjPCqpFzEApPDt+gejlm3ZGxpPSiMotqI59Q0Y9mfmPXnylROY\njYuavwrMsyCm3cxKe1Y+XnQcQTd8LAMjjPbY3blzyHiVjkhxvVMz\n-----END CERTIFICATE-----";
        AndroidHttpsHelper.AddCertificate(cert);
    }
    #endregion
    #endregion
}
