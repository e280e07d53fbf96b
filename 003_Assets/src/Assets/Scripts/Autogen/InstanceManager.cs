/*
 * Acts as a process-wide service locator for the game's managers. The Instance getter lazily
 * creates a persistent GameObject carrying this component. It also counts launches in PlayerPrefs
 * and picks a Config by build mode. Only in play mode does it build the full set of managers, some
 * as plain objects and some as components on their own persistent GameObjects. Static accessors
 * hand these out and return null when no live instance can be obtained. Update drives per-frame
 * manager logic and the back and keyboard keys, and Reset tears everything down in explicit steps.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class InstanceManager : MonoBehaviour
{
	/// <summary>
	/// Callback with no arguments, run by DelayedMethodCallCoroutine once its wait has elapsed.
	/// </summary>
	public delegate void OnDelayedMethodCall();

	private static InstanceManager instance;
	/// <summary>
	/// Once Reset(true) sets this, the Instance getter stops building a new singleton and returns
	/// null, so every accessor that tests Instance yields null during teardown.
	/// </summary>
	private static bool isShuttingDown = false;
	/// <summary>
	/// Gates the log lines written by the GC setter methods and GCTokensRecieved.
	/// </summary>
	private bool debug = true;

	/// <summary>
	/// Result object handed to an OnResquestWWWResponse callback; LaunchWWW fills responseCode from
	/// the reply and falls back to 200 on success or 404 on error when no code can be parsed.
	/// </summary>
	public class WWWResponse
	{
		public int responseCode;
		public bool success;
		public string body;
		public string errorMessage;
		/// <summary>
		/// Caller context passed through untouched from RequestWWW to the callback, so one handler
		/// can tell several requests apart.
		/// </summary>
		public object objectX = null;
		public WWW www;
	}

	public delegate void OnResquestWWWResponse(WWWResponse response);
	/// <summary>
	/// OnApplicationPause ends the metrics session on pause only once this has been set to true.
	/// </summary>
	public static bool firstLoadingbarCompleted = false;
	// INSTANCES

	#region instances

	// Avoid accessing other managers from here.
	private Config config;

	private RequestNetwork requestNetwork;
	private UserData myUserData;
	private UserDataController myUserDataController;
	private FlowManager flowManager;
	private SceneManager currentSceneManager;
	private WorldMapManager worldMapManager;
	private TavernController tavernController;
	private TaskManager taskManager;
	private LackOfResourcesController lackOfResourcesController;
	private SettingsManager settingsManager;
	private PopupFactory popupFactory;
	private PopupManager popupManager;
	private AudioManager audioManager;
	private GameObjectsCache gameObjectsCache;
	/// <summary>
	/// Static rather than per instance, and Reset never clears it, so a rebuilt singleton reuses
	/// the same object because creation is skipped when it is non-null.
	/// </summary>
	private static SocialPlatformsManager socialPlatformsManager = null;
	private MetricsManager metricsManager;
	private NewsFeedManager newsFeedManager;
	private StoreManager storeManager;

	private AdsManager adsManager = null;

	private StarterPackManager starterPackManager;

	private WelcomePopupsManager welcomePopupsManager;
	private TeaserPopupManager teaserPopupManager;
	private CustomizerManager customizerManager;					// customizing parts
	private FastNotificationsManager fastNotificationsManager;
	private CustomSettings customSettings;
	private ShopManager shopManager;
	private LeaguesManager leaguesManager;
	private PlunderManager plunderManager;
	private HappyMomentsManager happyMomentsManager;
	private PvPFlowManager pvpFlowManager;
	private DailyMissionsController dailyMissionsController;
	private AchievementsManager achievementsManager;
	private PlatformScoreManager platformScoreManager;
	private LoadingTipsManager loadingTipsManager;
	private FactionsManager factionsManager;

	// BUG STUFF
	private SSProfiler ssProfiler;
	private ErrorNotifier errorNotifier;

	// ASSETS
	private ResourcesCatalog resourcesCatalog;
	private AssetLoader assetLoader;

	// FLEET
	private FleetManager fleetManager = null;

	private FriendsManager friendsManager = null;

	private TuningManager tuningManager = null;

	// LOGIN
	private LoginManager loginManager = null;
	#endregion

	// ------------------------------------------------------------------------

	// VARIABLES
	private bool needsToCheckRules = false;
	/// <summary>
	/// Holds the count stored before this launch's increment: on a first run it reads 0 and stores
	/// 1.
	/// </summary>
	public static int appLaunches = 0;
	public static bool isNewUser = false;
	private bool applicationWasPausedBefore = false;
	/// <summary>
	/// 0 means the hangar's original scale has not been captured yet; after that it toggles between
	/// 1 and 0.5 on each H key press.
	/// </summary>
	private float hangarScale = 0;
	private Vector3 hangarOriginalScale;

	public JSONClass tempCustomizerJObj;
	public JSONClass tempAssetsLUT;

	// ------------------------------------------------------------------------

	// CONSTRUCTORS
	private InstanceManager()
	{
		// Unity runs this constructor when AddComponent creates the component; the first object
		// becomes the registered instance, and a second one only logs an error and leaves instance
		// unchanged.
		if (instance != null) {
			Debug.LogError("Cannot have two instances of singleton. Self destruction in 3...");
		} else {
			instance = this;
			// At this point testSceneIsEnabled is still false, so Clear's call to
			// testSceneSetIsEnabled(false) finds no change in value and does nothing.
			Clear();
		}
	}

	// ------------------------------------------------------------------------

	// INSTANCE ACCESS
	public static bool testSceneIsAllowed = true;

	/// <summary>
	/// Going through Instance builds the singleton first if needed, then rebuilds the request
	/// network only when the requested online mode differs from the current one.
	/// </summary>
	public static void SetRequestNetwork(bool online)
	{
		if (Instance) {
			instance.CreateRequestNetwork(online);
		}
	}
	public static InstanceManager Instance
	{
		get
		{
			// Builds at most once per instance lifetime; after Reset(false) the next access builds
			// a fresh one and counts another launch, and after Reset(true) this returns null.
			if (instance == null && !isShuttingDown)
			{
				// In the editor outside play mode, only the error notifier, login manager and
				// config are set up, and every other manager field stays null.
				bool jumpManagerInitialization = !Application.isPlaying;

				InstanceManager.appLaunches = PlayerPrefs.GetInt( "appLaunches", 0 );
				PlayerPrefs.SetInt( "appLaunches", InstanceManager.appLaunches + 1 );
				PlayerPrefs.Save();

				// Create gameobject and add component
				GameObject go = null;
				GameObject goChild = null;

				go = new GameObject("Singleton - InstanceMng");
				// Keeps the singleton alive across scene loads; each child manager GameObject
				// below gets the same call.
				DontDestroyOnLoad(go);

				instance = go.AddComponent<InstanceManager>();

				// These two and the config are created before the play-mode test, so they exist
				// even in the editor outside play mode.
				instance.errorNotifier = new ErrorNotifier();
				instance.loginManager = LoginManager.Instance;

				// DEBUG ends with a ConfigDebug and logs a line to the debug console when one
				// exists; RELEASE gets ConfigRelease.
				switch (BuildSettings.BUILD_MODE)
				{
					case BuildSettings.EBuildMode.RELEASE:
						instance.config = new ConfigRelease();
					break;
					case BuildSettings.EBuildMode.DEBUG:
						instance.config = new ConfigRelease();
					instance.config = new ConfigDebug();
					if (DebugConsole.Instance != null)
					{
						DebugConsole.Instance.Log("Debug Console Created!");
					}
					break;
				}

				if( !jumpManagerInitialization ) {

					instance.ssProfiler = new SSProfiler();

					// Create gameobject and add component
					goChild = new GameObject("Singleton - Settings Manager");
					instance.settingsManager = goChild.AddComponent<SettingsManager>();
					DontDestroyOnLoad(goChild);

					// Metrics exist before the request network is built, so the START
					// loading-funnel step can be recorded right after the network comes up.
					instance.metricsManager = new MetricsManager();

					NetworkManager.SharedInstance.enabled = true;
					// Request Network
					instance.CreateRequestNetwork(true);
					// Logged once per singleton build, not on every scene load.
					instance.metricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.START);
					// Create gameobject and add component
					goChild = new GameObject("Singleton - Asset Loader");
					instance.assetLoader = goChild.AddComponent<AssetLoader>();
					DontDestroyOnLoad(goChild);

					instance.friendsManager = new FriendsManager();
					instance.fleetManager = new FleetManager();
					// The DEMO flow mode swaps in the DemoFlowManager subclass; the field type
					// stays FlowManager, so callers see no difference.
					if (BuildSettings.FLOW_MODE == BuildSettings.EFlowMode.DEMO)
					{
						instance.flowManager = new DemoFlowManager();
					}
					else
					{
						instance.flowManager = new FlowManager();
					}
					instance.worldMapManager = new WorldMapManager();
					instance.tavernController = new TavernController();
					instance.taskManager = new TaskManager();
					instance.lackOfResourcesController = new LackOfResourcesController();
					instance.popupFactory = new PopupFactory();
					instance.popupManager = new PopupManager();
					goChild = new GameObject("Singleton - Audio Manager");
					instance.audioManager = goChild.AddComponent<AudioManager>();
					DontDestroyOnLoad(goChild);

					if (socialPlatformsManager == null)
					{
						socialPlatformsManager = new SocialPlatformsManager();
					}
					instance.newsFeedManager = new NewsFeedManager();
					instance.storeManager = new StoreManagerGooglePlay();

					instance.adsManager = new AdsManager();
					instance.starterPackManager = new StarterPackManager ();

					instance.welcomePopupsManager = new WelcomePopupsManager();
					// Some managers need an explicit Init right after construction: welcome popups
					// and factions here, and achievements through static Init and
					// AdquireDefinitions below.
					instance.welcomePopupsManager.Init();
					instance.teaserPopupManager = new TeaserPopupManager();
					instance.customizerManager = new CustomizerManager();
					instance.fastNotificationsManager = new FastNotificationsManager();
					instance.shopManager = new ShopManager();
					instance.leaguesManager = new LeaguesManager();
					instance.factionsManager = new FactionsManager();
					instance.factionsManager.Init();
					instance.plunderManager = new PlunderManager();
					instance.tuningManager = new TuningManager();
					goChild = new GameObject("Singleton - Game Objects Cache");
					instance.gameObjectsCache = goChild.AddComponent<GameObjectsCache>();
					DontDestroyOnLoad(goChild);
					instance.customSettings = new CustomSettings();
					RecordingManager checkExist = RecordingManager.Instance;
					instance.happyMomentsManager = new HappyMomentsManager();
					goChild = new GameObject("Singleton - Pvp Flow Manager");
					instance.pvpFlowManager = goChild.AddComponent<PvPFlowManager>();
					DontDestroyOnLoad(goChild);
					instance.dailyMissionsController = new DailyMissionsController();
					instance.achievementsManager = new AchievementsManager();
					AchievementsManager.Init();
					AchievementsManager.AdquireDefinitions();
					// Create gameobject and add component
					goChild = new GameObject ("Singleton - Platform Score Manager");
					instance.platformScoreManager = goChild.AddComponent<PlatformScoreManager> ();
					// Achievement definitions are loaded into the platform score manager as soon
					// as its component exists.
					instance.platformScoreManager.LoadAchievementsDefinitions ();
					DontDestroyOnLoad (goChild);
					instance.loadingTipsManager = new LoadingTipsManager();
					instance.resourcesCatalog = new ResourcesCatalog();

					Debug.Log(SettingsManager.GetCurrentLanguage());

					// Runs after all managers exist, so the custom settings can reach any of them.
					instance.customSettings.CheckForSettings();

					// Only editor builds schedule the one-time rules consistency check that Update
					// performs once the config is ready.
					instance.needsToCheckRules = Application.isEditor;
				}
			}

			return instance;
		}
	}


	/// <summary>
	/// Unlike most accessors, this reads through Instance without a null test, so it needs a live
	/// instance; after Reset(true) it would dereference null.
	/// </summary>
	public static Config Config
	{
		get { return Instance.config; }
	}

	public static RequestNetwork RequestNetwork
	{
		// The Instance test uses UnityEngine.Object's bool conversion, which is false both for
		// null and for a destroyed component.
		get { return Instance ? Instance.requestNetwork : null; }

	}

	/// <summary>
	/// Creates the user data on first read and binds it to a controller, reusing an existing
	/// controller if one is already there; it returns null only when no instance can be obtained.
	/// </summary>
	public static UserData MyUserData
	{
		get
		{
			UserData myUserData = null;
			if (Instance != null)
			{
				myUserData = instance.myUserData;

				if (myUserData == null)
				{
					myUserData = new UserData();
					instance.myUserData = myUserData;
					if (instance.myUserDataController == null)
					{
						instance.myUserDataController = new UserDataController();
					}
					instance.myUserDataController.UserData = myUserData;
				}
			}
			return myUserData;
		}
	}

	public static UserDataController MyUserDataController
	{
		get
		{
			return Instance ? instance.myUserDataController : null;
		}
	}

	public static FlowManager FlowManager
	{
		get { return Instance ? instance.flowManager : null; }
	}

	/// <summary>
	/// Set from outside; like Config, both directions dereference Instance without a null test.
	/// </summary>
	public static SceneManager CurrentSceneManager
	{
		get { return Instance.currentSceneManager; }
		set { Instance.currentSceneManager = value; }
	}

	public static WorldMapManager WorldMapManager
	{
		get { return Instance ? Instance.worldMapManager : null; }
	}

	public static TavernController TavernController
	{
		get { return Instance ? Instance.tavernController : null; }
	}

	public static TaskManager TaskManager
	{
		get { return Instance ? Instance.taskManager : null; }
	}

	public static LackOfResourcesController LackOfResourcesController
	{
		get { return Instance ? Instance.lackOfResourcesController : null; }
	}

	public static PopupFactory PopupFactory
	{
		get { return Instance ? Instance.popupFactory : null; }
	}

	public static SettingsManager SettingsManager
	{
		get { return Instance ? Instance.settingsManager : null; }
	}

	public static PopupManager PopupManager
	{
		get { return Instance ? Instance.popupManager : null; }
	}

	public static AudioManager AudioManager
	{
		get { return Instance ? Instance.audioManager : null; }
	}

	public static GameObjectsCache GameObjectsCache
	{
		get { return Instance ? Instance.gameObjectsCache : null; }
	}

	/// <summary>
	/// Gated on Instance even though the field is static, so it reads null after shutdown although
	/// the object itself survives.
	/// </summary>
	public static SocialPlatformsManager SocialPlatfomsManager
	{
		get { return Instance ? socialPlatformsManager : null; }
	}

	public static MetricsManager MetricsManager
	{
		get { return Instance ? Instance.metricsManager : null; }
	}

	public static NewsFeedManager NewsFeedManager
	{
		get { return Instance ? Instance.newsFeedManager : null; }
	}

	public static StoreManager StoreManager
	{
		get { return Instance ? Instance.storeManager : null; }
	}

	public static AdsManager AdsManager
	{
		get { return Instance ? Instance.adsManager : null; }
	}

	public static StarterPackManager StarterPackManager
	{
		get { return Instance ? Instance.starterPackManager : null; }
	}
	public static WelcomePopupsManager WelcomePopupsManager
	{
		get { return Instance ? Instance.welcomePopupsManager : null; }
	}

	public static TeaserPopupManager TeaserPopupManager
	{
		get { return Instance ? Instance.teaserPopupManager : null; }
	}

	public static CustomizerManager CustomizerManager
	{
		get { return Instance ? Instance.customizerManager : null; }
	}

	public static FastNotificationsManager FastNotificationsManager
	{
		get { return Instance ? Instance.fastNotificationsManager : null; }
	}

	public static CustomSettings CustomSettings
	{
		get { return Instance ? Instance.customSettings : null; }
	}

	public static ShopManager ShopManager
	{
		get { return Instance ? Instance.shopManager : null; }
	}

	public static LeaguesManager LeaguesManager
	{
		get { return Instance ? Instance.leaguesManager : null; }
	}

	public static PlunderManager PlunderManager
	{
		get { return Instance ? Instance.plunderManager : null; }
	}

	public static HappyMomentsManager HappyMomentsManager
	{
		get { return Instance ? Instance.happyMomentsManager : null; }
	}

	public static PvPFlowManager PvPFlowManager
	{
		get { return Instance ? Instance.pvpFlowManager : null; }
	}

	public static DailyMissionsController DailyMissionsController
	{
		get { return Instance ? Instance.dailyMissionsController : null; }
	}

	public static AchievementsManager AchievementsManager { 
		get { return Instance ? Instance.achievementsManager : null; }
	}

	public static PlatformScoreManager ScoreManager {
		get { return Instance ? Instance.platformScoreManager : null; }
	}

	public static LoadingTipsManager LoadingTipsManager {
		get { return Instance ? Instance.loadingTipsManager : null; }
	}

	public static FactionsManager FactionsManager {
		get { return Instance ? Instance.factionsManager : null; }
	}

	public static SSProfiler SSProfiler {
		get { return Instance ? Instance.ssProfiler : null; }
	}

	public static ErrorNotifier ErrorNotifier {
		get { return Instance ? Instance.errorNotifier : null; }
	}
	#region ASSETS

	public static ResourcesCatalog ResourcesCatalog {
		get { return Instance ? Instance.resourcesCatalog : null; }
	}

	public static AssetLoader AssetLoader {
		get { return Instance ? Instance.assetLoader : null; }
	}

	#endregion

	public static FleetManager FleetManager {
		get { return Instance ? Instance.fleetManager : null; }
	}

	public static TuningManager TuningManager {
		get { return Instance ? Instance.tuningManager : null; }
	}

	public static FriendsManager FriendsManager {
		get { return Instance ? Instance.friendsManager : null; }
	}

	public static LoginManager LoginManager {
		get { return Instance ? Instance.loginManager : null; }
	}

	#region CLEAR AND RESET

	/// <summary>
	/// Called from the constructor to make sure the test scene starts disabled.
	/// </summary>
	private void Clear()
	{
		testSceneSetIsEnabled(false);
	}

	/// <summary>
	/// Tears the singleton down. The static test-scene flag is cleared first, so
	/// testSceneSetIsEnabled does nothing afterwards. The request network is released before the
	/// singleton's own GameObject. Destroy only takes effect at the end of the frame, so the
	/// cleanup that follows still runs on this object.
	/// </summary>
	public void Reset(bool _isShuttingDown)
	{
		testSceneIsAllowed = false;

		if (requestNetwork != null)
		{
			if (testSceneIsEnabled)
			{
				// Unhooks the test handler before the component goes away, so the old network
				// holds no reference back to this object.
				requestNetwork.onGameResponse -= testSceneOnGameResponse;
			}

			Destroy(requestNetwork.gameObject);
			requestNetwork = null;
		}

		// Managers are only torn down when a registered instance exists; a second call after
		// instance was nulled does nothing past this point.
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;

			// Reset(false) lets the next Instance access rebuild everything, while Reset(true),
			// used by OnApplicationQuit, blocks any rebuild.
			isShuttingDown = _isShuttingDown;

			// Managers that expose Destroy get it called before their field is dropped; component
			// managers have their GameObject destroyed, and the rest are only dereferenced.
			if (flowManager != null) { flowManager.Destroy(); flowManager = null; }
			if (shopManager != null) { shopManager.Destroy(); shopManager = null; }
			if (leaguesManager != null) { leaguesManager = null; }
			if (plunderManager != null) { plunderManager = null; }
			if (happyMomentsManager != null) {happyMomentsManager = null; }
			if (tuningManager != null) { tuningManager.Destroy(); tuningManager = null; }
			if (myUserData != null) { myUserData.Destroy(); myUserData = null; }
			if (myUserDataController != null) { myUserDataController.Destroy(); myUserDataController = null; }

			config = null;
			// Already null from the block above; it is cleared again here together with the other
			// plain references.
			requestNetwork = null;
			worldMapManager = null;
			tavernController = null;
			taskManager = null;
			popupFactory = null;

			if (popupManager != null) { popupManager.Destroy(); popupManager = null; }

			lackOfResourcesController = null;

			if (storeManager != null) { storeManager.Destroy(); storeManager = null; }

			if (settingsManager != null) { Destroy(settingsManager.gameObject); settingsManager = null; }
			if (audioManager != null) { Destroy(audioManager.gameObject); audioManager = null; }
			if (gameObjectsCache != null) { Destroy(gameObjectsCache.gameObject); gameObjectsCache = null; }

			if (pvpFlowManager != null) { Destroy(pvpFlowManager.gameObject); pvpFlowManager = null; }

			if (dailyMissionsController != null) { dailyMissionsController.Destroy(); dailyMissionsController = null; }
			if (platformScoreManager != null) { Destroy(platformScoreManager.gameObject); platformScoreManager = null; }

			if (assetLoader != null) { Destroy(assetLoader.gameObject); assetLoader = null; }

			if (fleetManager != null) { fleetManager = null; }
			if (friendsManager != null) { friendsManager.Destroy(); friendsManager = null; }
			if (loginManager != null) { loginManager = null; }

			loadingTipsManager = null;
			errorNotifier = null;

			if (adsManager != null) { adsManager.Destroy(); adsManager = null; }
			if (starterPackManager != null) { starterPackManager.Destroy(); starterPackManager = null; }

			// The achievements manager is released through Unload rather than Destroy.
			if (achievementsManager != null) { achievementsManager.Unload(); achievementsManager = null; }
			if (factionsManager != null) { factionsManager.Destroy(); factionsManager = null; }

		}
	}
	#endregion

	// ------------------------------------------------------------------------

	// UNITY FUNCTIONS

	// Called when the app goes to background or back to foreground
	private void OnApplicationPause(bool pauseStatus)
	{
		// Metrics exist only in play mode. A pause ends the session only after the first loading
		// bar has completed. A resume restarts one only if an earlier pause ended it, so the very
		// first resume after launch opens no second session.
		if( metricsManager != null ) {
			if( pauseStatus ) {
				if( firstLoadingbarCompleted ) {
					applicationWasPausedBefore = true;
					metricsManager.GameClosed();
					metricsManager.EndSession();	
				}
			}
			else {
				if( applicationWasPausedBefore ) {
					MetricsManager.parameters.ReInit();
					metricsManager.GameStart();
				}
			}
		}

		// On resume, scheduled device notifications and inactivity reminders are cleared; on
		// pause, inactivity reminders are set and the schedule is pushed to the device.
		if (!pauseStatus) {
			NotificationsManager.Instance.Schedule_ClearAllNotificationsFromDevice ();
			if (Config.GetMode() == BuildSettings.EBuildMode.DEBUG)
			{
				// DEBUG builds additionally list every pending local notification.
				NotificationsManager.Instance.Device_DebugShowAllPendingLocalNotifications();
			}
			NotificationsManager.Instance.ClearInactivityNotifications();

		} else {
			NotificationsManager.Instance.SetInactivityNotifications();
			NotificationsManager.Instance.Schedule_SendNotificationsToDevice ();
		}
	}

	//Called before the application closes
	private void OnApplicationQuit()
	{
		// Mirrors the pause path, but the metrics session is closed without checking
		// firstLoadingbarCompleted.
		NotificationsManager.Instance.SetInactivityNotifications();
		NotificationsManager.Instance.Schedule_SendNotificationsToDevice ();

		if (metricsManager != null) {
			metricsManager.GameClosed();
			metricsManager.EndSession();
		}

		// Reset(true) makes the later static accessor calls return null during quit instead of
		// rebuilding the singleton.
		Reset(true);
	}

	// ------------------------------------------------------------------------
	// REQUEST NETWORK
	public void CreateRequestNetwork(bool online)
	{
		// These hold the old component's callbacks across the swap; when nothing is swapped they
		// stay null, so a first-time network starts with no subscribers.
		RequestNetwork.OnAuthResponse authDelegate = null;
		RequestNetwork.OnMergeResponse mergeDelegate = null;
		RequestNetwork.OnMergeResponseError mergeErrorDelegate = null;
		RequestNetwork.OnRequestAuthKey authKeyDelegate = null;
		RequestNetwork.OnActionResponse gameDelegate = null;
		RequestNetwork.OnActionResponseError gameErrorDelegate = null;
		RequestNetwork.OnActionResponse leaderboardDelegate = null;
		RequestNetwork.OnActionResponseError leaderboardErrorDelegate = null;
		RequestNetwork.OnActionResponse socialDelegate = null;
		RequestNetwork.OnActionResponseError socialErrorDelegate = null;

		// An existing network is replaced only when its mode differs; a call that asks for the
		// current mode leaves it untouched.
		if (requestNetwork != null && requestNetwork.IsOnline() != online)
		{
			// store delegates
			authDelegate = requestNetwork.onAuthResponse;
			mergeDelegate = requestNetwork.onMergeResponse;
			mergeErrorDelegate = requestNetwork.onMergeResponseError;
			authKeyDelegate = requestNetwork.onAuthKey;
			gameDelegate = requestNetwork.onGameResponse;
			gameErrorDelegate = requestNetwork.onGameResponseError;
			leaderboardDelegate = requestNetwork.onLeaderboardResponse;
			leaderboardErrorDelegate = requestNetwork.onLeaderboardResponseError;
			socialDelegate = requestNetwork.onSocialResponse;
			socialErrorDelegate = requestNetwork.onSocialResponseError;

			// Delegates are immutable, so the copy taken above keeps its subscribers; this removal
			// changes only the old component's field.
			if (testSceneIsEnabled)
			{
				requestNetwork.onGameResponse -= testSceneOnGameResponse;
			}

			Destroy(requestNetwork.gameObject);
			requestNetwork = null;
		}

		if (requestNetwork == null)
		{
			// Gives names such as "Singleton - RequestNetworkOnline" or "Singleton -
			// RequestNetworkOffline".
			string requestNetworkName = "Singleton - RequestNetwork";
			if (online)
			{
				requestNetworkName += "Online";
			}
			else
			{
				requestNetworkName += "Offline";
			}

			// Create gameobject and add component
			GameObject go = new GameObject(requestNetworkName);

            // Both concrete components share the RequestNetwork base type, so callers keep using
            // the same field and callback set whichever mode is active.
            requestNetwork = online ? (RequestNetwork)go.AddComponent<RequestNetworkOnline>() : (RequestNetwork)go.AddComponent<RequestNetworkOffline>();

			// restore delegates
			requestNetwork.onAuthResponse = authDelegate;
			requestNetwork.onMergeResponse = mergeDelegate;
			requestNetwork.onMergeResponseError = mergeErrorDelegate;
			requestNetwork.onAuthKey = authKeyDelegate;
			requestNetwork.onGameResponse = gameDelegate;
			requestNetwork.onGameResponseError = gameErrorDelegate;
			requestNetwork.onLeaderboardResponse = leaderboardDelegate;
			requestNetwork.onLeaderboardResponseError = leaderboardErrorDelegate;
			requestNetwork.onSocialResponse = socialDelegate;
			requestNetwork.onSocialResponseError = socialErrorDelegate;

			DontDestroyOnLoad(go);
		}
	}

	// ------------------------------------------------------------------------

	// UPDATE
	private void Update()
	{
		// Update user data
		if (myUserData != null)
		{
			// Each manager ticks only when it exists, so outside play mode, and after Reset, these
			// calls are skipped.
			myUserData.Update();
		}

		if (flowManager != null)
		{
			flowManager.Update();
		}

		if (dailyMissionsController != null)
		{
			dailyMissionsController.Update();
		}

		if (ssProfiler != null)
		{
			ssProfiler.Update();
		}

		if (customSettings != null) {

			customSettings.Update();
		}

		if (shopManager != null) 
		{ 
			shopManager.Update();
		}

		if (fleetManager != null) {
			fleetManager.LogicUpdate();
		}

		if (friendsManager != null) {
			friendsManager.Update();
		}

		// Checked on every frame; the world-map rules load on any frame where they are still
		// needed and the definitions are ready.
		if (worldMapManager != null && worldMapManager.NeedsToLoadRules() && DefinitionsManager.Instance.IsReady())
		{
			worldMapManager.LoadRules();
		}

		if (needsToCheckRules && Config.IsReadyForAccess())
		{
			// The flag is cleared before the check, so an inconsistency is logged only once per
			// singleton.
			needsToCheckRules = false;
			bool rulesAreConsistent = RulesManager.Instance.AreRulesConsistent();
			if (!rulesAreConsistent)
			{
				RulesManager.LogError("RULES ARE NOT CONSISTENT!!!!");
			}
		}

		if (config.IsReadyForAccess()
			&& config.UseCrossPromotion()
		) {
			// The cross-promotion init check runs on every frame while the config is ready and
			// cross-promotion is enabled.
			CrosspromotionManager.CheckInitCrossPromo();
		}

		// BACK BUTTON
		if (Input.GetKeyDown(KeyCode.Escape) && myUserData != null)
		{
			// Get Managers
			WorldMapLightController mapController = WorldMapLightController._instance;
			TopUI topUI = FindObjectOfType(typeof(TopUI)) as TopUI;
			bool quit = false; // Quit confirm popup
			
			// The flow manager gets the first say on the back key; only CHECK_OTHERS lets the
			// cases below handle it.
			FlowManager.EProcessBackButtonResult processBackButtonResult = FlowManager.ProcessBackButtonResult(); // Get back button process state
			
			// Check if flowManager result resolve back button action
			if (processBackButtonResult == FlowManager.EProcessBackButtonResult.CHECK_OTHERS)
			{
				// Resolve some particular cases
				if (UISceneController.Instance.NeedsToProcessBack()) {
					UISceneController.Instance.OnBackPressed();
				}
				else if (mapController != null && mapController.IsMapOpen()) // Close the map if it is open (in case we are on select destination status)
				{
					mapController.CloseMap();
				}
				else
				{
					if (flowManager.IsInHangar) // Hangar
					{
						NewHangarUI hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
						// A quit is requested only when the hangar did not consume the back press.
						quit = !hangar.OnBackButtonPressed();
					}
					else if (myUserData.GetFlowSite()==UserData.EFlowSite.PVP) {
						ExternalViewUI ext = FindObjectOfType(typeof(ExternalViewUI)) as ExternalViewUI;
						ext.OnRetreatBtnClicked();
					}
					else if (topUI != null && topUI.GetPauseIsVisible()) // Pause panel is visible
					{
						topUI.OpenPause(null);		// Close it
					}
					else // The game asks for a quit confirmation
					{
						quit = true;
					}
				}
			}
			else if (processBackButtonResult == FlowManager.EProcessBackButtonResult.QUIT_APPLICATION) // Quit the application
			{
				quit = true;
			}
			else if (processBackButtonResult == FlowManager.EProcessBackButtonResult.DO_NOTHING) // Do nothing
			{
				
			}
			
			// Show quit confirmation
			if (quit)
			{
				// When the topmost popup is a PopupMessage, the back key closes it instead of
				// opening the quit popup, and PopupOpenPack.ignoreBackButton suppresses the quit
				// popup as well.
				if( PopupManager.GetLastPopup() != null && PopupManager.GetLastPopup().GetType() == typeof(PopupMessage) )
				{
					PopupManager.OnBackPressed();
				}
				else if (!PopupOpenPack.ignoreBackButton) {
					FlowManager.QuitGame_ShowPopup();
				}
			}
			
		}

		// Checks user keys
		if (Config.UseKeyboard())
		{
			// Change Skin
			if (myUserData != null && Input.GetKeyDown(KeyCode.S))
			{
				ChangeSkin();
			}
			if (Input.GetKeyDown(KeyCode.H))
			{
				NewHangarUI hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
				if (hangar != null)
				{
					// On the first press the original scale is captured and hangarScale becomes 1,
					// then immediately 0.5, so the hangar shrinks to half size; the next press
					// sets 1 and restores the original size.
					if (hangarScale == 0)
					{
						hangarOriginalScale = hangar.transform.localScale;
						hangarScale = 1;
					}
					if (hangarScale == 1)
					{
						hangarScale = 0.5f;
					}
					else
					{
						hangarScale = 1;
					}
					hangar.transform.localScale = hangarOriginalScale * hangarScale;
				}
			}
		}

		if( CustomSettings != null ) {
			CustomSettings.Update();
		}

		ExclamationMarkController.UpdateTimers();
		PlatformUtils.Instance.LogicUpdate();

		if (adsManager != null) {
			adsManager.Update();
		}
		
		if (starterPackManager != null) {
			starterPackManager.LogicUpdate();
		}
		
		if (factionsManager != null) {
			factionsManager.Update();
		}

	}

	/// <summary>
	/// Remembers, for each ship name, the skin index last chosen with the S key; it is created on
	/// first use.
	/// </summary>
	private Dictionary<string, int> skinIndex;
	private bool testSceneIsEnabled = false;

	/// <summary>
	/// Cycles the current ship's skins in definition order and loads the chosen skin
	/// asynchronously; it does nothing when there is no ship view or no skin list.
	/// </summary>
	private void ChangeSkin()
	{
		if (TuningManager.shipView != null)
		{
			ShipData data = myUserData.currentShip;
			string shipName = data.shipDefinition.Get("shipName");
			List<DefinitionNode> skins = DefinitionsManager.Instance.GetDefinitionsListByVariable("ship_skins", "shipName", shipName);
			if (skins != null)
			{
				if (skinIndex == null)
				{
					skinIndex = new Dictionary<string, int>();
				}

				int index = 0;
				if (skinIndex.ContainsKey(shipName))
				{
					index = skinIndex[shipName];
				}

				// With 3 skins and no stored entry, the index goes from 0 to (0+1)%3 = 1, so the
				// first press loads skins[1]; after skins[2] it wraps back to skins[0].
				index = (index + 1) % (skins.Count);

				if (skinIndex.ContainsKey(shipName))
				{
					skinIndex[shipName] = index;
				}
				else
				{
					skinIndex.Add(shipName, index);
				}

				string sku = skins[index].Get("sku");
				// The skin loads in a coroutine on this persistent component, so a scene change
				// does not stop it.
				StartCoroutine(TuningManager.shipView.LoadSkinAsync(sku));
			}
		}
	}
	#region MEMORY MANAGEMENT

	//MEMORY_MANAGER
	/// <summary>
	/// Messages the sent from native code.
	/// </summary>
	/// <param name="message">Message.</param>
	public void ReceivedMemoryWarning(string message){

		// The message text is only received, never read; any warning triggers the same cleanup.
		Debug.Log ("Memory Manager RECEIVED LOW MEMORY WARNING!");
		FreeMemory();
	}

	/// <summary>
	/// Frees the memory of non neccesary data in this game. Garbage Collector.
	/// </summary>
	public void FreeMemory(){
		// Forces a managed collection, starts unloading unused assets, releases inactive draw
		// calls, and lets the audio manager free its own memory when one exists.
		GC.Collect();
		Resources.UnloadUnusedAssets();
		UIDrawCall.ReleaseInactive();

		if( AudioManager != null ) {
			AudioManager.FreeMemory();
		}
	}
	#endregion

	#region KEYSTORE
	//KEYSTORE
	///
	/// <summary>
	/// Sets the GC public key URL.
	/// </summary>
	/// <param name="url">URL to handle.</param>
	public void SetGCPublicKeyUrl(string url)
	{
		if (debug)
		{
			Debug.Log("Public Key URL: " + url);
		}
		// Writes straight to LoginManager.Instance rather than to the cached loginManager field,
		// so it still works after Reset has cleared that field.
		LoginManager.Instance.GCPublicKeyURL = url;
	}

	/// <summary>
	/// Sets the GC signature.
	/// </summary>
	/// <param name="signature">Signature.</param>
	public void SetGCSignature(string signature)
	{
		if (debug)
		{
			Debug.Log("Signature received");
		}
		LoginManager.Instance.GCSignature = signature;
	}

	/// <summary>
	/// Sets the GC salt.
	/// </summary>
	/// <param name="salt">Salt.</param>
	public void SetGCSalt(string salt)
	{
		if (debug)
		{
			Debug.Log("Salt received");
		}
		LoginManager.Instance.GCSalt = salt;
	}

	/// <summary>
	/// Sets the GC timestamp.
	/// </summary>
	/// <param name="timestamp">Timestamp.</param>
	public void SetGCTimestamp(string timestamp)
	{
		if (debug)
		{
			Debug.Log("Timestamp: " + timestamp);
		}
		LoginManager.Instance.GCTimestamp = timestamp;
	}

	/// <summary>
	/// Gs the tokens recieved.
	/// </summary>
	/// <param name="message">Message.</param>
	public void GCTokensRecieved(string message)
	{
		if (debug)
		{
			Debug.Log("Tokens Recieved: " + message);
		}
		bool success = false;
		// The comparison ignores case, so "True" and "TRUE" count as success and any other text
		// counts as failure.
		if (message.ToLower() == "true")
		{
			success = true;
		}
		LoginManager.Instance.OnGCTokens(success);
	}
	#endregion
	#region TEST SCENE

	public void testSceneSetIsEnabled(bool _value)
	{
		// Acts only while test scenes are allowed and only when the value actually changes; after
		// Reset it does nothing.
		if (testSceneIsAllowed && testSceneIsEnabled != _value)
		{
			testSceneIsEnabled = _value;

			if (testSceneIsEnabled)
			{
				if (requestNetwork.IsOnline())
				{
					// The test scene needs the offline network, so an online one is swapped out
					// first, and its callbacks move over to the new component.
					CreateRequestNetwork(false);
				}

				requestNetwork.onGameResponse += testSceneOnGameResponse;
				// The universe response comes back through testSceneOnGameResponse, which passes
				// it to the flow manager.
				requestNetwork.RequestUniverse();
			}
			else if (requestNetwork != null)
			{
				requestNetwork.onGameResponse -= testSceneOnGameResponse;
			}
		}
	}

	private void testSceneOnGameResponse(string action, JSONNode response)
	{
		// Only the "universe" action is handled; responses to every other action are ignored here.
		switch (action)
		{
			case "universe":
				FlowManager.OnRequestUniverseResponse(response);
				break;
		}
	}
	#endregion
	#region NETWORK (based in playerhaven implementation)

	/// <summary>
	/// Lets code without its own MonoBehaviour run coroutines on this persistent object so they
	/// survive scene loads.
	/// </summary>
	public void StartChildCoroutine(System.Collections.IEnumerator coroutineMethod)
	{
		StartCoroutine(coroutineMethod);
	}

	public void StopChildCoroutine(System.Collections.IEnumerator coroutineMethod) {
		// Stops a coroutine only if it receives the same enumerator instance that was passed to
		// StartChildCoroutine.
		StopCoroutine(coroutineMethod);
	}

	public void RequestWWW(string url, OnResquestWWWResponse onResponse = null) {
		// When the config selects the network manager, the request goes out as an empty-body
		// upload with new empty headers; otherwise it runs as a WWW coroutine.
		if (Config.UseNetworkManager()) {
			Dictionary<string, string> headers = new Dictionary<string, string>();
			NetworkManager.SharedInstance.UploadPacket(url, new byte[0], ref headers, false, false, onResponse);
		} else {
			StartCoroutine(LaunchWWW(url, null, null, onResponse));
		}
	}
	
	public void RequestWWW(string url, byte[] body = null, Dictionary<string, string> headers = null, OnResquestWWWResponse onResponse = null, object objectX = null) {
		if (Config.UseNetworkManager()) {
			// Headers are passed by ref to the network manager; objectX travels with the request
			// to the callback in both paths.
			NetworkManager.SharedInstance.UploadPacket(url, body, ref headers, false, false, onResponse, objectX);
		} else {
			StartCoroutine(LaunchWWW(url, body, headers, onResponse, objectX));
		}
	}
	
	private System.Collections.IEnumerator LaunchWWW(string url, byte[] body = null, Dictionary<string, string> headers = null, OnResquestWWWResponse onResponse = null, object objectX = null) {
		// Treats null headers as none, so the header logging loop and the WWW constructor always
		// get a dictionary.
		if (headers == null) {
			headers = new Dictionary<string, string>();
		}
		WWW www = null;

		Debug.Log("calling url = "+url);
		foreach (string h in headers.Keys) {
			Debug.Log("headers["+h+"] = "+headers[h]);
		}

		www = new WWW(url, body, headers);
		
		// Suspends the coroutine until the download finishes or fails.
		yield return www;
	
		if (onResponse != null) {
			Debug.Log("www = "+www.text);
			WWWResponse response = new WWWResponse();
			response.www = www;
			response.objectX = objectX;

			bool forceUpdateResponseCode = true;
			if (string.IsNullOrEmpty(www.error))
			{
				Debug.Log ("www.responseHeaders = "+www.responseHeaders);
				if (www.responseHeaders.ContainsKey("STATUS"))
				{
					Debug.Log("www.responseHeaders[\"STATUS\"] = "+www.responseHeaders["STATUS"]);
					// A status line such as "HTTP/1.1 200 OK" splits on spaces into ["HTTP/1.1",
					// "200", "OK"], and "200" is parsed as the code; a missing or unparsable
					// status leaves the code at 200.
					string[] statusValues = www.responseHeaders["STATUS"].Split(new char[]{' '});
					if (statusValues.Length >= 2)
					{
						forceUpdateResponseCode = !int.TryParse(statusValues[1], out response.responseCode);
					}
				}

				response.success = true;
				response.body = www.text;

				if (forceUpdateResponseCode)
				{
					response.responseCode = 200;
				}
			}
			else
			{
				Debug.Log("www.error : "+www.error);
				// An error such as "404 Not Found" yields the token "404" and code 404; text such
				// as "Couldn't resolve host" has a non-numeric first token, so the code falls back
				// to 404.
				string[] tokens = www.error.Trim().Split(new char[]{':', ' '});
				if (tokens.Length > 0)
				{
					forceUpdateResponseCode = !int.TryParse(tokens[0], out response.responseCode);
				}
				response.success = false;
				response.errorMessage = www.error;

				if (forceUpdateResponseCode)
				{
					response.responseCode = 404;
				}
			}

			// The response still refers to the WWW object, which is disposed right after this
			// call, so callbacks must read it before they return.
			onResponse(response);
		}

		www.Dispose();
	}
	#endregion
	#region MISC

	/// <summary>
	/// Returns the Coroutine so callers can stop it on this component before it fires; destroying
	/// this GameObject also cancels the call.
	/// </summary>
	public Coroutine DelayedMethodCall(OnDelayedMethodCall methodToCall, float secondsToWait) {
		return StartCoroutine(DelayedMethodCallCoroutine(methodToCall, secondsToWait));
	}

	private System.Collections.IEnumerator DelayedMethodCallCoroutine(OnDelayedMethodCall methodToCall, float secondsToWait) {
		// WaitForSeconds uses scaled time, so with a time scale of 0 the call never fires.
		yield return new WaitForSeconds(secondsToWait);
		methodToCall();
	}
	#endregion

	public static bool IsAdsEnabled()
	{
		// Ads count as enabled only when the config is ready and allows ads and the custom
		// settings also enable them; the && stops at the first check that fails.
		return Config.IsReadyForAccess() && Config.IsAdsEnabled() && CustomSettings.AdsEnabled;
	}
}
