/*
 * Holds the game's feature flags, service keys and tuning numbers as named, typed parameters. A
 * subclass fills them with defaults, and a JSON response from the server may overwrite them. Init
 * must run first: it registers every allowed key, has the subclass set defaults through the
 * SetParamAs methods, then checks that each key got one. PopulateRewritableParamsFromServer later
 * parses each key's server value into the type its default already has, and marks the parameters
 * ready. Public getters read through the private GetParamAs methods, which fall back to false,
 * empty, zero or null when a key is absent or stored with another type.
 */
using UnityEngine;


using System.Collections.Generic;

using SimpleJSON;



/// <summary>
/// Each concrete subclass supplies the build mode, the remaining abstract switches and the default
/// for every registered parameter. All parameter state lives in mapParams and the two key lists
/// below.
/// </summary>
public abstract class Config

{

	#region DEBUG PARAMS NAMES AND DEFAULT VALUES

	// Param names: ---------------------------------

	private const string DEBUG_CHANNEL = "[CONFIG_PARAMS] ";

	/// <summary>
	/// Each PARAM_ string is both the key in mapParams and the JSON field name read from the server
	/// response, so editing a string changes which server field feeds that parameter.
	/// </summary>
	protected const string PARAM_CHEATS = "cheats";

	protected const string PARAM_IS_VIP = "isVip";

	protected const string PARAM_ARENA_ENABLED = "arenaEnabled";

	protected const string PARAM_DEBUG_VERBOSE_ENABLED = "debugVerboseEnabled";

	protected const string PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED = "debugJunkyardVerboseEnabled";

	protected const string PARAM_DEBUG_USERDATA_ENABLED = "debugUserDataEnabled";

	protected const string PARAM_USE_OMNIATA_CUSTOMIZER = "useOmniataCustomizer";

	protected const string PARAM_OMNIATA_API_KEY = "omniataApiKey";

	protected const string PARAM_GAMEPLAY_ACTIONS_ENCRYPTED = "gameplayActionsEncrypted";

	protected const string PARAM_FACEBOOK_APP_ID = "facebookAppId";

	protected const string PARAM_FLURRY_API_KEY = "flurryApiKey";

	protected const string PARAM_PLATFORM_STORE_URL = "platformStoreUrl";

	protected const string PARAM_MOBILE_APP_TRACKING = "mobileAppTracking";

	protected const string PARAM_INTRO_ENABLED = "introEnabled";

	protected const string PARAM_HAPPY_MOMENTS_ENABLED = "happyMomentsEnabled";

	protected const string PARAM_FACTIONS_ENABLED = "factionsEnabled";

	protected const string PARAM_FACTIONS_WARS_CACHE_TIME = "factionsWarsCacheTime";

	protected const string PARAM_USE_MESSAGING_TRACKING = "useMessagingTracking";

	protected const string PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR = "numberOfRetriesOnServerResponseError";

	protected const string PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS = "allowSendDebugActionsInOutOfSyncReports";

	protected const string PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS = "allowSendDebugActionsInWarningReports";

	protected const string PARAM_DYNAMIC_MAP_EVENTS_ENABLED = "dynamicMapEventsEnabled";

	protected const string PARAM_METRICS_ENABLED = "metricsEnabled";

	protected const string PARAM_METRICS_USE_FLURRY = "useFlurry";

	protected const string PARAM_METRICS_USE_OMNIATA = "useOmniata";

	protected const string PARAM_METRICS_USE_RAZOLYTICS = "useRazolytics";

	protected const string PARAM_METRICS_USE_MOBILE_APP_TRACKER = "useMobileAppTracker";

	protected const string PARAM_METRICS_USE_FACEBOOK_TRACKING = "useFacebookTracking";

	protected const string PARAM_ADS_ENABLED = "adsEnabled";

	protected const string PARAM_USE_MOPUB = "useMoPub";

	protected const string PARAM_ADS_REQUEST_VIDEO_TIMEOUT = "adsRequestVideoTimeOut";

	protected const string PARAM_ADS_PLAY_VIDEO_TIMEOUT = "adsPlayVideoTimeOut";

	protected const string PARAM_MOPUB_GOOGLE_PLAY_PHONE_AD_UNIT = "moPubGooglePlayPhoneAdUnit";

	protected const string PARAM_MOPUB_GOOGLE_PLAY_TABLET_AD_UNIT = "moPubGooglePlayTabletAdUnit";

	protected const string PARAM_MOPUB_GAME_CENTER_PHONE_AD_UNIT = "moPubGameCenterPhoneAdUnit";

	protected const string PARAM_MOPUB_GAME_CENTER_TABLET_AD_UNIT = "moPubGameCenterTabletAdUnit";

	protected const string PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP = "showPendingTransactionsViaWelcomePopup";

	protected const string PARAM_SHOW_PROFILE_BUTTON = "showProfileButton";

	protected const string PARAM_USE_HAZARDS = "useHazards";

	protected const string PARAM_USE_ERROR_METRICS = "useErrorMetrics";

    protected const string PARAM_USE_LEAGUES = "useLeagues";

	protected const string PARAM_USE_RESUME_END_BATTLE = "useResumeEndBattle";

	protected const string PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH = "useCustomizerRequestAfterAuth";

	protected const string PARAM_USE_ADCOLONY = "useAdColony";

	protected const string PARAM_ADCOLONY_API_KEY = "adColonyApiKey";

	protected const string PARAM_ADCOLONY_API_ZONES = "adColonyApiZones";

	protected const string PARAM_ADCOLONY_API_ZONE_NAMES = "adColonyApiZoneNames";

	protected const string PARAM_DAILY_MISSIONS_ENABLED = "dailyMissionsEnabled";

	protected const string PARAM_USE_SYNC_FOR_PVE_DAILY_MISSIONS = "useSyncForPvEDailyMissions";

	protected const string PARAM_USE_DAILY_MISSIONS_AUTO_FLOW = "useDailyMissionsAutoFlow";

	protected const string PARAM_USE_LIMIT_SIDE_MISSIONS = "useLimitSideMissions";

	protected const string PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS = "useWholeMapForCandidateSideMissions";

	protected const string PARAM_USE_SOCIAL_PLATFORMS= "useSocialPlatforms";

	protected const string PARAM_BANNED_SOCIAL_PLATFORMS= "bannedSocialPlatforms";

	protected const string PARAM_USE_TEASER_POPUP = "useTeaserPopup";

	protected const string PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP = "useDarBackgroundInEditShip";

	protected const string PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST = "useServerCallToPreventCustomizerRequest";

	protected const string PARAM_USE_FEAT_LOG_SYNC = "useFeatsLogSync";

	protected const string PARAM_USE_FLEET_MANAGEMENT = "useFleetManagement";

	protected const string PARAM_USE_STARTER_PACK = "useStarterPack";

	protected const string PARAM_USE_TUNNING = "useTunning";

	protected const string PARAM_USE_CONCISE_PLUNDER_IN_PVE = "useConcisePlunderInPvE";

	protected const string PARAM_CHECK_SERVER_CONNEXION_BEFORE_OPENING_APPLE_SHOP = "checkServerConnexionBeforeOpeningAppleShop";

	protected const string PARAM_SYNC_TIME_AFTER_PAUSE = "syncTimeAfterPause";

	protected const string PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_OLD_NAME = "sendMetricTutoFunnelViaOldName";

	protected const string PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_NEW_NAME = "sendMetricTutoFunnelViaNewName";

	protected const string PARAM_SEND_METRIC_AB_TEST = "sendMetricABTest";

	protected const string PARAM_NOTIFICATIONS_FLEET_EXPLORATION_FORGOTTEN_DELAY = "notificationFleetExplorationForgottenDelay";
	protected const string PARAM_NOTIFICATIONS_DAILY_SCHEDULE_START = "notificationsDailyScheduleStart";
	protected const string PARAM_NOTIFICATIONS_DAILY_SCHEDULE_STOP = "notificationsDailyScheduleStop";

	protected const string PARAM_USE_FREE_REPAIRUPGRADE = "useFreeRepairUpgrade";

	protected const string PARAM_USE_CROSSPROMOTION = "useCrosspromotion";

	protected const string PARAM_CROSSPROMO_CODE = "crossPromoCode";

	protected const string PARAM_USE_ANTISPAM_BUTTON = "useAntispamButton";

	protected const string PARAM_USE_ARENA_IN_MAP = "useArenaInMap";

	protected const string PARAM_USE_STUNNED_SHIELD_EFFECTS_IN_HUD = "useStunnedShieldEffectsInHud";

	protected const string PARAM_SHOW_INFO_POPUP_IF_GOOGLE_MERGE_FAILS = "showInfoPopupIfGoogleMergeFails";

	protected const string PARAM_CALL_TO_FACEBOOK_DEEP_LINKING = "callToFacebookDeepLinking";

	protected const string PARAM_USE_SHARING = "sharing";

	private const bool VERBOSE = true;

	//Parameters format: -------------------------------------------

	public class MobileAppTrackingIds

	{

		/// <summary>
		/// Filled from the server object's "advertiserId" field, next to CONVERSION_KEY from
		/// "conversionKey"; the server pair is kept only when both fields read as non-null.
		/// </summary>
		public string ADVERTISER_ID;

		public string CONVERSION_KEY;

	}

	/// <summary>
	/// Set by whichever SetParamAs call stores a parameter; server parsing follows this tag rather
	/// than the JSON value's own kind.
	/// </summary>
	private enum EParamType

	{

		Bool,

		String,

		Int,

		MobileAppTrackingIds,

	}

	/// <summary>
	/// One boxed value plus its type tag. The typed getters refuse a mismatched tag and hand back
	/// that type's default value instead of letting an invalid cast throw.
	/// </summary>
	private class ParamData

	{

		EParamType type;

		public EParamType Type{get{return type;}}

		/// <summary>
		/// Boxed as object; each getter unboxes it with a cast that runs only after the type tag
		/// has matched.
		/// </summary>
		object value;

		

		/// <summary>
		/// Left empty, so the tag reads Bool and the value null until a Setup call; every
		/// SetParamAs method makes that call before storing the object.
		/// </summary>
		public ParamData()

		{

		}

		private void Setup(EParamType _type, object _value)

		{

			type = _type;

			value = _value;

		}

		/// <summary>
		/// Overwrites both tag and value, so calling a different Setup method on an existing object
		/// retypes it.
		/// </summary>
		public void SetupBool(bool _value)

		{

			type = EParamType.Bool;

			value = _value;

		}

		public void SetupString(string _value)

		{

			type = EParamType.String;

			value = _value;

		}

		public void SetupInt(int _value)

		{

			type = EParamType.Int;

			value = _value;

		}

		public void SetupMobileAppTrackingIds(MobileAppTrackingIds _value)

		{

			type = EParamType.MobileAppTrackingIds;

			value = _value;

		}

		public object GetValue()

		{

			return value;

		}

		/// <summary>
		/// Example: a parameter stored with SetupInt(3) and read here logs an invalid access and
		/// returns false, not 3.
		/// </summary>
		public bool GetValueAsBool()

		{

			bool ret = false;

			EParamType paramType = EParamType.Bool;

			if(type == paramType)

			{

				ret = (bool)value;

			}

			else

			{

				LogInvalidAccess(paramType);

			}

			return ret;

		}

		/// <summary>
		/// Returns string.Empty on a type mismatch, but a String parameter whose stored value is
		/// null comes back as null; isSocialPlatformBanned relies on that difference.
		/// </summary>
		public string GetValueAsString()

		{

			string ret = string.Empty;

			EParamType paramType = EParamType.String;

			if(type == paramType)

			{

				ret = (string)value;

			}

			else

			{

				LogInvalidAccess(paramType);

			}

			return ret;

		}

		/// <summary>
		/// A mismatch returns 0, which looks like a real value to callers such as the timeout and
		/// delay getters.
		/// </summary>
		public int GetValueAsInt()

		{

			int ret = 0;

			EParamType paramType = EParamType.Int;

			if(type == paramType)

			{

				ret = (int)value;

			}

			else 

			{

				LogInvalidAccess(paramType);

			}

			return ret;

		}

		/// <summary>
		/// A mismatch returns null, the same result a missing parameter gives through
		/// GetParamAsMobileAppTrackingIds.
		/// </summary>
		public MobileAppTrackingIds GetValueAsMobileAppTrackingIds()

		{

			MobileAppTrackingIds ret = null;

			EParamType paramType = EParamType.MobileAppTrackingIds;

			if(type == paramType)

			{

				ret = (MobileAppTrackingIds)value;

			}

			else 

			{

				LogInvalidAccess(paramType);

			}

			return ret;

		}

		/// <summary>
		/// Tracking ids print both fields or "null"; every other type relies on string
		/// concatenation of the boxed value, so a bool prints as True or False and a null string
		/// prints as nothing.
		/// </summary>
		public string ToPrintString()

		{

			string ret = string.Empty;

			switch(Type)

			{

			case EParamType.MobileAppTrackingIds:

			{

				MobileAppTrackingIds valueOfParam = GetValueAsMobileAppTrackingIds();

				if(valueOfParam == null)

				{

					ret += "null";

				}

				else

				{

					ret += "ADVERTISER_ID: " + valueOfParam.ADVERTISER_ID 

						+ " CONVERSION_KEY:" + valueOfParam.CONVERSION_KEY;

				}

			}

				break;

			default:

			{

				ret += GetValue();

			}

				break;

			}

			return ret;

		}

		/// <summary>
		/// The message names the stored type and the requested one, for example "You can't access a
		/// parameter of type Int as Bool".
		/// </summary>
		void LogInvalidAccess(EParamType _paramType)

		{

			LogError("You can't access a parameter of type " + Type + " as " + _paramType);

		}

	}

	#endregion



	/// <summary>
	/// Must give every key registered in DefineRewritableParams a default. A key without one is
	/// skipped when server data is applied and always reads as false, empty, zero or null. The type
	/// chosen here fixes how the server value is parsed.
	/// </summary>
	protected abstract void PopulateRewritableParamsByDefault();

	protected Config()

	{

	}



	/// <summary>
	/// Static access goes through InstanceManager.Config, so GetMode and every other static caller
	/// depend on that instance already existing.
	/// </summary>
	public static Config GetConfig()

	{

		return InstanceManager.Config;

	}

	public static BuildSettings.EBuildMode GetMode()

	{

		return GetConfig().GetConfigMode();

	}

	public abstract BuildSettings.EBuildMode GetConfigMode ();

	public abstract bool getDefinitionsFromAssetsLUT();



	/// <summary>
	/// The order matters. SetParamData rejects keys not yet in rewritableParamKeys, so keys must be
	/// defined before defaults are populated. The missing-default check needs the defaults already
	/// in place.
	/// </summary>
	protected void Init()

	{

		DefineRewritableParams();

		PopulateRewritableParamsByDefault();

		CheckRewritableParamsByDefault();

	}

	/**Indicates whether unity pro is enabled for the current platform.*/

	public bool IsUnityProEnabled()

	{

		return true;

	}

	/**Use touch input.*/

	public bool IsInputTouchEnabled()

	{

		return true;

	}

	public bool Is3DTouchEnabled()

	{

		return true;

	}

	/**Indicates whether the message "Get off. Life is too short to live near black holes." must be shown or not.*/

	public bool IsNearDeathWarningEnabled()

	{

		return true;

	}

	public abstract bool UsePersistenceInitialValuesOffline();

	public abstract bool	IsJumpEventTestEnabled();

	public abstract bool	UseNetworkManager();



	public virtual bool getBundlesFromCache(){

		return true;

	}

	/// <summary>
	/// All three conditions must hold. The low-memory test comes first, so on a low-memory device
	/// neither SharingEnabled nor the sharing parameter is read.
	/// </summary>
	public bool UseShareInBattle()

	{

		return !InstanceManager.CustomSettings.HasLowMemory() && InstanceManager.CustomSettings.SharingEnabled
			&& UseShare();
	}

	private bool UseShare()

	{

		return GetParamAsBool(PARAM_USE_SHARING);

	}

	public bool UseLegalPolicyOnLoading()

	{

		return false;

	}

	#region REGION TO HANDLE CONFIG PARAMS AND ASSIGN VALUES



    

	/// <summary>
	/// Recreates rewritableParamKeys on each call, while paramsThatMushBePopulatedByServer keeps
	/// its earlier entries. Keys added with false skip the warning GetParam raises when a key is
	/// read before server data arrives; four keys here are added that way.
	/// </summary>
	private void DefineRewritableParams()

	{

        rewritableParamKeys = new List<string>();

		AddParameter(PARAM_CHEATS);

		AddParameter(PARAM_IS_VIP);

		AddParameter(PARAM_ARENA_ENABLED);

		AddParameter(PARAM_DEBUG_VERBOSE_ENABLED);

		AddParameter(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED);

		AddParameter(PARAM_DEBUG_USERDATA_ENABLED);

		AddParameter(PARAM_USE_OMNIATA_CUSTOMIZER);

		AddParameter(PARAM_OMNIATA_API_KEY);

		AddParameter(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED);

		AddParameter(PARAM_FACEBOOK_APP_ID);

		AddParameter(PARAM_FLURRY_API_KEY);

		AddParameter(PARAM_PLATFORM_STORE_URL);

		AddParameter(PARAM_MOBILE_APP_TRACKING);

		AddParameter(PARAM_INTRO_ENABLED);

		AddParameter(PARAM_HAPPY_MOMENTS_ENABLED);

		AddParameter(PARAM_FACTIONS_ENABLED);

		AddParameter(PARAM_FACTIONS_WARS_CACHE_TIME);

		AddParameter(PARAM_USE_MESSAGING_TRACKING);

		AddParameter(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR, false);

		AddParameter(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS);

		AddParameter(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS, false);

		AddParameter(PARAM_DYNAMIC_MAP_EVENTS_ENABLED);

		AddParameter(PARAM_DAILY_MISSIONS_ENABLED);

		AddParameter(PARAM_METRICS_ENABLED);

		AddParameter(PARAM_METRICS_USE_FLURRY);

		AddParameter(PARAM_METRICS_USE_OMNIATA);

		AddParameter(PARAM_METRICS_USE_RAZOLYTICS);

		AddParameter(PARAM_METRICS_USE_MOBILE_APP_TRACKER);

		AddParameter(PARAM_METRICS_USE_FACEBOOK_TRACKING);

		AddParameter(PARAM_ADS_ENABLED);

        AddParameter(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP);

		AddParameter(PARAM_SHOW_PROFILE_BUTTON);

		AddParameter(PARAM_USE_HAZARDS);

		AddParameter(PARAM_USE_ERROR_METRICS);

        AddParameter(PARAM_USE_LEAGUES);

		AddParameter(PARAM_USE_RESUME_END_BATTLE);

		AddParameter(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH);

		AddParameter(PARAM_USE_ADCOLONY);

		AddParameter(PARAM_ADCOLONY_API_KEY);

		AddParameter(PARAM_ADCOLONY_API_ZONES);

		AddParameter(PARAM_ADCOLONY_API_ZONE_NAMES);

		AddParameter(PARAM_USE_SYNC_FOR_PVE_DAILY_MISSIONS);

		AddParameter(PARAM_USE_DAILY_MISSIONS_AUTO_FLOW);

		AddParameter(PARAM_USE_LIMIT_SIDE_MISSIONS);

		AddParameter(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS);

		AddParameter(PARAM_USE_SOCIAL_PLATFORMS);

		AddParameter(PARAM_BANNED_SOCIAL_PLATFORMS);

		AddParameter(PARAM_USE_TEASER_POPUP);

		AddParameter(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP, false);

		AddParameter(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST);

		AddParameter(PARAM_USE_FEAT_LOG_SYNC);

		AddParameter(PARAM_USE_FLEET_MANAGEMENT);

		AddParameter(PARAM_USE_STARTER_PACK);

		AddParameter(PARAM_USE_TUNNING);

		AddParameter(PARAM_USE_CONCISE_PLUNDER_IN_PVE);

		AddParameter(PARAM_CHECK_SERVER_CONNEXION_BEFORE_OPENING_APPLE_SHOP);

		AddParameter(PARAM_SYNC_TIME_AFTER_PAUSE, false);

		AddParameter(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_OLD_NAME);

		AddParameter(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_NEW_NAME);

		AddParameter(PARAM_SEND_METRIC_AB_TEST);

		AddParameter(PARAM_NOTIFICATIONS_FLEET_EXPLORATION_FORGOTTEN_DELAY);

		AddParameter(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_START);

		AddParameter(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_STOP);

		AddParameter(PARAM_USE_MOPUB);

		AddParameter(PARAM_ADS_REQUEST_VIDEO_TIMEOUT);

		AddParameter(PARAM_ADS_PLAY_VIDEO_TIMEOUT);

		AddParameter(PARAM_MOPUB_GOOGLE_PLAY_PHONE_AD_UNIT);

		AddParameter(PARAM_MOPUB_GOOGLE_PLAY_TABLET_AD_UNIT);

		AddParameter(PARAM_MOPUB_GAME_CENTER_PHONE_AD_UNIT);

		AddParameter(PARAM_MOPUB_GAME_CENTER_TABLET_AD_UNIT);

		AddParameter(PARAM_USE_FREE_REPAIRUPGRADE);

		AddParameter(PARAM_USE_CROSSPROMOTION);

		AddParameter(PARAM_CROSSPROMO_CODE);

		AddParameter(PARAM_USE_ANTISPAM_BUTTON);

		AddParameter(PARAM_USE_ARENA_IN_MAP);

		AddParameter(PARAM_USE_STUNNED_SHIELD_EFFECTS_IN_HUD);

		AddParameter(PARAM_SHOW_INFO_POPUP_IF_GOOGLE_MERGE_FAILS);

		AddParameter(PARAM_CALL_TO_FACEBOOK_DEEP_LINKING);

		AddParameter(PARAM_USE_SHARING);

	}

	/// <summary>
	/// Every call adds to rewritableParamKeys, so a key can be allowed without being
	/// server-required, but a server-required key is always also allowed.
	/// </summary>
	private void AddParameter(string param, bool mushBePopulatedByServer = true)

	{

		if (mushBePopulatedByServer)

			paramsThatMushBePopulatedByServer.Add(param);

		rewritableParamKeys.Add(param);

	}



	public bool IsMetricsEnabled()

	{

		return GetParamAsBool(PARAM_METRICS_ENABLED);

	}

	public bool 	Metrics_UseFlurry()

	{

		return GetParamAsBool(PARAM_METRICS_USE_FLURRY);

	}

	public bool 	Metrics_UseOmniata()

	{

		return GetParamAsBool(PARAM_METRICS_USE_OMNIATA);

	}

	public bool 	Metrics_UseRazolytics()

	{

		return GetParamAsBool(PARAM_METRICS_USE_RAZOLYTICS);

	}

	public bool 	Metrics_UseMobileAppTracker()

	{

		return GetParamAsBool(PARAM_METRICS_USE_MOBILE_APP_TRACKER);

	}

	public bool Metrics_UseFacebookTracking()

	{

		return GetParamAsBool(PARAM_METRICS_USE_FACEBOOK_TRACKING);

	}

    /// <summary>
    /// On the Facebook source platform this returns false without reading the parameter, so neither
    /// the default nor the server value matters there.
    /// </summary>
    public bool IsAdsEnabled()

	{
		if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			return false;
		}
	
		return GetParamAsBool(PARAM_ADS_ENABLED);

	}



	public bool AreCheatsEnabled()

	{

		return GetParamAsBool(PARAM_CHEATS);

	}

	public bool IsVipEnabled()

	{

		return GetParamAsBool(PARAM_IS_VIP);

	}

	public bool IsArenaEnabled()

	{

		return GetParamAsBool(PARAM_ARENA_ENABLED);

	}

	public bool UseDebugVerbose()

	{

		return GetParamAsBool(PARAM_DEBUG_VERBOSE_ENABLED);

	}

	public bool UseDebugJunkyardVerbose()

	{

		return GetParamAsBool(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED);

	}

	public bool UseDebugUserData()

	{

		return GetParamAsBool(PARAM_DEBUG_USERDATA_ENABLED);

	}

	public bool UseOmniataCustomizer()

	{

		return GetParamAsBool(PARAM_USE_OMNIATA_CUSTOMIZER);

	}

	public string GetOmniataApiKey()

	{

		return GetParamAsString(PARAM_OMNIATA_API_KEY);

	}

	public bool IsGameplayEncryptedEnabled()

	{

		return GetParamAsBool(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED);

	}



	public string GetFacebookAppId()

	{

		return GetParamAsString(PARAM_FACEBOOK_APP_ID);

	}

	public string GetFlurryApiKey()

	{

		return GetParamAsString(PARAM_FLURRY_API_KEY);

	}

	public string GetPlatformStoreUrl()

	{

		return GetParamAsString(PARAM_PLATFORM_STORE_URL);

	}

	public MobileAppTrackingIds GetMobileAppTrackingIds()

	{

		return GetParamAsMobileAppTrackingIds(PARAM_MOBILE_APP_TRACKING);

	}

	public bool IsIntroEnabled()

	{

		return GetParamAsBool(PARAM_INTRO_ENABLED);

	}

	public bool UseHappyMoments()

	{

		return GetParamAsBool(PARAM_HAPPY_MOMENTS_ENABLED);

	}

	public bool IsFactionsEnabled()

	{

		return GetParamAsBool(PARAM_FACTIONS_ENABLED);

	}

	public int GetFactionsWarsCacheTime()

	{

		return GetParamAsInt(PARAM_FACTIONS_WARS_CACHE_TIME);

	}

	public bool UseMessagingTracking()

	{

		return GetParamAsBool(PARAM_USE_MESSAGING_TRACKING);

	}

	public int GetNumberOfRetriesOnServerResponseError()

	{

		return GetParamAsInt(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR);

	}

	public bool AllowSendDebugActionsInOutOfSyncReports()

	{

		return GetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS);

	}

	public bool AllowSendDebugActionsInWarningReports()

	{

		return GetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS);

	}

	public bool UseDynamicMapEvents()

	{

		return GetParamAsBool(PARAM_DYNAMIC_MAP_EVENTS_ENABLED);

	}

	public bool UseDailyMissions()

	{

		return GetParamAsBool(PARAM_DAILY_MISSIONS_ENABLED);

	}

	public bool ShowPendingTransactionsViaWelcomePopup()

	{

		return GetParamAsBool(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP);

	}

	public bool ShowProfileButton()

	{

		return GetParamAsBool(PARAM_SHOW_PROFILE_BUTTON);

	}

	public bool UseHazards()

	{

		return GetParamAsBool(PARAM_USE_HAZARDS);

	}

	public bool UseErrorMetrics()
	{

		return GetParamAsBool(PARAM_USE_ERROR_METRICS);

	}

	public bool UseLeagues()
	{

		return GetParamAsBool(PARAM_USE_LEAGUES);

	}

	public bool UseResumeEndBattle()
	{
		return GetParamAsBool(PARAM_USE_RESUME_END_BATTLE);
	}

	public bool UseCustomizerRequestAfterAuth()
	{
		return GetParamAsBool(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH);
	}

	public bool UseAdColony()

	{

		return GetParamAsBool(PARAM_USE_ADCOLONY);

	}

	public string GetAdColonyApiKey()

	{

		return GetParamAsString(PARAM_ADCOLONY_API_KEY);

	}

	public string GetAdcolonyApiZones()

	{

		return GetParamAsString(PARAM_ADCOLONY_API_ZONES);

	}

	public string GetAdcolonyApiZoneNames()

	{

		return GetParamAsString(PARAM_ADCOLONY_API_ZONE_NAMES);

	}



	public bool UseSyncForPvEDailyMissions()

	{

		return GetParamAsBool(PARAM_USE_SYNC_FOR_PVE_DAILY_MISSIONS);

	}

	public bool UseDailyMissionsAutoFlow()

	{

		return GetParamAsBool(PARAM_USE_DAILY_MISSIONS_AUTO_FLOW);

	}

	public bool UseLimitSideMissions()

	{

		return GetParamAsBool(PARAM_USE_LIMIT_SIDE_MISSIONS);

	}

	public bool UseWholeMapForCandidateSideMissions()

	{

		return GetParamAsBool(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS);

	}

	/// <summary>
	/// Same Facebook short-circuit as IsAdsEnabled: that platform never reads the
	/// useSocialPlatforms parameter.
	/// </summary>
	public bool UseSocialPlatforms()

	{
		if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			return false;
		}

		return GetParamAsBool(PARAM_USE_SOCIAL_PLATFORMS);

	}

	/// <summary>
	/// Matches by substring, not by list entry: with "googleplay,gamecenter" stored, "google"
	/// counts as banned. A null stored value counts as banned. A missing parameter yields an empty
	/// string, which bans nothing except an empty platformName, because "".Contains("") is true.
	/// </summary>
	public bool isSocialPlatformBanned(string platformName)

	{

		string bannedPlatoforms = GetParamAsString(PARAM_BANNED_SOCIAL_PLATFORMS);

		if (bannedPlatoforms != null)
		{
			return bannedPlatoforms.Contains(platformName);
		}

		return true;
	}



	public bool UseTeaserPopup()

	{

		return GetParamAsBool(PARAM_USE_TEASER_POPUP);

	}

	public bool UseDarkBackgroundInEditShip()

	{

		return GetParamAsBool(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP);

	}

	public bool useServerCallToPreventCustomizerRequest()

	{

		return GetParamAsBool(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST);

	}



	public bool UseFeatLogSync()

	{

		return GetParamAsBool(PARAM_USE_FEAT_LOG_SYNC);

	}



	public bool UseFleetManagement()

	{

		return GetParamAsBool(PARAM_USE_FLEET_MANAGEMENT);

	}



	/// <summary>
	/// The starter pack is off on the Facebook source platform whatever the parameter holds.
	/// </summary>
	public bool UseStarterPack()

	{
		if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			return false;
		}

		return GetParamAsBool(PARAM_USE_STARTER_PACK);

	}



	public bool UseTunning()

	{

		return GetParamAsBool(PARAM_USE_TUNNING);

	}



	public bool UseConcisePlunderInPvE()

	{

		return GetParamAsBool(PARAM_USE_CONCISE_PLUNDER_IN_PVE);

	}



	/// <summary>
	/// IsReadyForAccess is tested first. Before server data arrives this returns false without
	/// reading the cheats parameter, and so without GetParam's early-access warning for that
	/// server-required key.
	/// </summary>
	public bool UseKeyboard()

	{

		return(IsReadyForAccess() && AreCheatsEnabled());

	}



	public bool CheckServerConnexionBeforeOpeningAppleShop()

	{

		return GetParamAsBool(PARAM_CHECK_SERVER_CONNEXION_BEFORE_OPENING_APPLE_SHOP);

	}

	public bool UseSyncTimeAfterPause()

	{

		return GetParamAsBool(PARAM_SYNC_TIME_AFTER_PAUSE);

	}

	public bool SendMetricTutoFunnelViaOldName()

	{

		return GetParamAsBool(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_OLD_NAME);

	}

	public bool SendMetricTutoFunnelViaNewName()

	{

		return GetParamAsBool(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_NEW_NAME);

	}

	public bool SendMetricABTest()

	{

		return GetParamAsBool(PARAM_SEND_METRIC_AB_TEST);

	}

	public int GetNotificationFleetExplorationForgottenDelay() {

		return GetParamAsInt(PARAM_NOTIFICATIONS_FLEET_EXPLORATION_FORGOTTEN_DELAY);

	}



	public int GetNotificationDailyScheduleStart() {

		return GetParamAsInt(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_START);

	}



	public int GetNotificationDailyScheduleStop() {

		return GetParamAsInt(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_STOP);

	}



	public bool UseMoPub()

	{

		return GetParamAsBool(PARAM_USE_MOPUB);

	}



	public int GetAdsRequestVideoTimeOut()

	{

		return GetParamAsInt(PARAM_ADS_REQUEST_VIDEO_TIMEOUT);

	}

	public int GetAdsPlayVideoTimeOut()

	{

		return GetParamAsInt(PARAM_ADS_PLAY_VIDEO_TIMEOUT);

	}



	public string GetMoPubGooglePlayPhoneAdUnit()

	{

		return GetParamAsString(PARAM_MOPUB_GOOGLE_PLAY_PHONE_AD_UNIT);

	}

	public string GetMoPubGooglePlayTabletAdUnit()

	{

		return GetParamAsString(PARAM_MOPUB_GOOGLE_PLAY_TABLET_AD_UNIT);

	}

	public string GetMoPubGameCenterPhoneAdUnit()

	{

		return GetParamAsString(PARAM_MOPUB_GAME_CENTER_PHONE_AD_UNIT);

	}

	public string GetMoPubGameCenterTabletAdUnit()

	{

		return GetParamAsString(PARAM_MOPUB_GAME_CENTER_TABLET_AD_UNIT);

	}



	public bool UseFreeRepairUpdate()

	{

		return GetParamAsBool(PARAM_USE_FREE_REPAIRUPGRADE);

	}



	public bool UseCrossPromotion()

	{

		return GetParamAsBool(PARAM_USE_CROSSPROMOTION);

	}

	public string GetCrossPromotionCode()

	{

		return GetParamAsString(PARAM_CROSSPROMO_CODE);

	}



	public bool UseAntispamButton()

	{

		return GetParamAsBool(PARAM_USE_ANTISPAM_BUTTON);

	}



	public bool UseArenaInMap()

	{

		return GetParamAsBool(PARAM_USE_ARENA_IN_MAP);

	}



	public bool UseStunnedShieldEffectsInHud()

	{

		return GetParamAsBool(PARAM_USE_STUNNED_SHIELD_EFFECTS_IN_HUD);

	}



	public bool ShowInfoPopupIfGoogleMergeFails()

	{

		return GetParamAsBool(PARAM_SHOW_INFO_POPUP_IF_GOOGLE_MERGE_FAILS);

	}



	public bool CallToFacebookDeepLinking()

	{

		return GetParamAsBool(PARAM_CALL_TO_FACEBOOK_DEEP_LINKING);

	}



	/// <summary>
	/// Wraps CheckMissingRewritableParams as the last step of Init.
	/// </summary>
	private void CheckRewritableParamsByDefault()

	{

		CheckMissingRewritableParams();

	}



	/// <summary>
	/// True from the first PopulateRewritableParamsFromServer call onward, even when that call
	/// received null data; nothing here sets it back to false.
	/// </summary>
	public bool IsReadyForAccess()

	{

		return(paramsAreReadyForAccess);

	}

	

	#endregion

	/// <summary>
	/// Created lazily by SetParamData when the first default is stored. GetParam treats a null map
	/// as every key missing.
	/// </summary>
	private Dictionary<string, ParamData> mapParams = null;

	private bool paramsAreReadyForAccess = false;



	/// <summary>
	/// Returns false before DefineRewritableParams has run, since the list is still null;
	/// SetParamData then rejects every key.
	/// </summary>
	private bool IsARewritableParamKey(string _value)

	{

		return(rewritableParamKeys != null 

			&& rewritableParamKeys.Contains(_value));

	}



	/// <summary>
	/// Reads with error checks off, so a missing default produces one message naming the key and
	/// this config's ToString, rather than GetParam's generic message as well.
	/// </summary>
	private void CheckMissingRewritableParams()

	{

		if (IsLogErrorsEnabled() && rewritableParamKeys != null)

		{

			int paramKeyCount = rewritableParamKeys.Count;

			for (int i = 0; i < paramKeyCount; i++)

			{

				string key = rewritableParamKeys[i];

				ParamData param = GetParam(key, false);



				if (null == param)

				{

					LogError("Default value for parameter " + key + " needs to be defined in " + this);

				}

			}

		}

	}



	protected virtual void PopulateRewritableParamsAfterServer()

	{

	}



	/// <summary>
	/// Read only by GetParam's early-access warning; it does not stop a read, it only decides
	/// whether one is reported.
	/// </summary>
	List<string> paramsThatMushBePopulatedByServer = new List<string>();



	/// <summary>
	/// Only keys that already have a default are updated, and each value is parsed as that
	/// default's type. An empty or unparsable value leaves the default in place. The Setup calls
	/// change the ParamData object held in mapParams, so no SetParamData call is needed.
	/// </summary>
	public void PopulateRewritableParamsFromServer(JSONNode _data)

	{

		// Set before the loop so the GetParam calls below do not raise the early-access warning;
		// it stays set even when _data is null and no defaults change.
		paramsAreReadyForAccess = true;



		string msg = DEBUG_CHANNEL + " : PopulateRewritableParamsFromServer: ";



		if (null == _data)

		{

			msg += "null";

		}

		else

		{

			msg += _data.ToString();

			if (rewritableParamKeys != null)

			{

				int paramKeyCount = rewritableParamKeys.Count;

				for (int i = 0; i < paramKeyCount; i++)

				{

					string key = rewritableParamKeys[i];

					// Checks are on here, so a key with no default is reported and then skipped by
					// the null test below.
					ParamData param = GetParam(key, true);



					if (param != null)

					{

						// SimpleJSON's string conversion of the field. Arrays and objects get
						// their own handling in the String and MobileAppTrackingIds cases.
						string paramValue = _data[key];



						switch (param.Type)

						{



						case EParamType.Bool:

						{

							// bool.TryParse accepts "true" or "FALSE" in any letter case but not
							// "1" or "0"; on failure the default stays.
							if (paramValue != null && paramValue.Length > 0)

							{

								bool i_paramValue = false;

								bool resultParse = bool.TryParse(paramValue, out i_paramValue);

								if (resultParse)

								{

									param.SetupBool(i_paramValue);

								}

							}

						}

							break;



						case EParamType.String:

						{

							// When the plain string is null or empty, the field is retried as an
							// array and its elements are joined with no separator: ["ab","cd"]
							// becomes "abcd".
							if (string.IsNullOrEmpty(paramValue))

							{

								var node = _data[key].AsArray;

								if (node != null)

								{

									int nNode = node.Count;

									paramValue = string.Empty;

									for (int i_node = 0; i_node < nNode; ++i_node)

									{

										paramValue += node[i_node];

									}

								}

							}

							// An empty result keeps the default, so server data cannot set a
							// string parameter to empty.
							if (paramValue != null && paramValue.Length > 0)

							{

								param.SetupString(paramValue);

							}

						}

							break;



						case EParamType.Int:

						{

							if (paramValue != null && paramValue.Length > 0)

							{

								int i_value = 0;

								// int.TryParse rejects "12.5", "abc" and anything past
								// int.MaxValue, such as "3000000000", leaving the default.
								bool resultParse = int.TryParse(paramValue, out i_value);

								if (resultParse)

								{

									param.SetupInt(i_value);

								}

							}

						}

							break;



						case EParamType.MobileAppTrackingIds:

						{

							// Expects an object with "advertiserId" and "conversionKey" fields.
							JSONNode node = _data[key].AsObject;



							if (node != null)

							{

								MobileAppTrackingIds ids = new MobileAppTrackingIds();

								ids.ADVERTISER_ID = node["advertiserId"];

								ids.CONVERSION_KEY = node["conversionKey"];



								// Both ids must be present; a half-filled pair is discarded and
								// the default ids remain.
								if (ids.ADVERTISER_ID != null && ids.CONVERSION_KEY != null)

								{

									param.SetupMobileAppTrackingIds(ids);

								}

							}

						}

							break;

						}

					}

				}

			}

		}



		// Logs the whole payload, or "null", before the per-key dump that follows.
		Debug.Log(msg);



		PrintRewritableParams();

	}

	/// <summary>
	/// Null until DefineRewritableParams runs. It lists the keys SetParamData accepts and sets the
	/// order that the server loop, the default check and the dump walk.
	/// </summary>
	private List<string> rewritableParamKeys;



	/// <summary>
	/// Reads each key with checks on, so a key without a default prints as "null" and may also be
	/// reported by GetParam.
	/// </summary>
	void PrintRewritableParams()

	{

		Debug.Log("[CONFIG_PARAMS] ------------------------------------------");

		Debug.Log("[CONFIG_PARAMS] CONFIG VERBOSE: Rewritable parameters KEYs:");



		if (rewritableParamKeys != null)

		{
			int paramKeyCount = rewritableParamKeys.Count;

			for (int i = 0; i < paramKeyCount; i++)

			{

				string paramKey = rewritableParamKeys[i];

				ParamData param = GetParam(paramKey, true);



				string msg = "     key:  " + paramKey + " = ";



				if (null == param)

				{

					msg += "null";

				}

				else

				{

					msg += param.ToPrintString(); 

				}



				Debug.Log(DEBUG_CHANNEL + msg);

			}

		}



		Debug.Log("[CONFIG_PARAMS] ------------------------------------------");

	}



	#region REGION TO GET AND SET VALUES BY THE KEYS



	/// <summary>
	/// With _checkErrors true, reports a server-required key read before server data arrived, and
	/// any key with no stored value. Either way it returns the stored ParamData or null. Both
	/// reports also depend on IsLogErrorsEnabled.
	/// </summary>
	private ParamData GetParam(string _key, bool _checkErrors)

	{

		ParamData param = null;



		bool logErrors = _checkErrors && IsLogErrorsEnabled();



		// This only reports; the default value is still returned below, so early reads quietly get
		// the subclass default.
		if (logErrors && !paramsAreReadyForAccess && paramsThatMushBePopulatedByServer.Contains(_key))

		{

			LogError("Params from server haven't been received yet. You shouldn't use this param before the the xml the response from server with the params is received.");

		}



		if (mapParams == null || !mapParams.ContainsKey(_key))

		{

			if (logErrors)

			{

				LogError("No value assigned to param " + _key);

			}

		}

		else

		{

			param = mapParams[_key];

		}



		return param;

	}



	/// <summary>
	/// A missing parameter and a type mismatch both give false, so callers cannot tell an unset
	/// flag from one set to false.
	/// </summary>
	private bool GetParamAsBool(string _key)

	{

		bool ret = default(bool);



		ParamData param = GetParam(_key, true);



		if (param != null)

		{

			ret = param.GetValueAsBool();

		}



		return ret;

	}



	/// <summary>
	/// The fallback is string.Empty for a missing key, but a stored null string still comes back as
	/// null through GetValueAsString.
	/// </summary>
	private string GetParamAsString(string _key)

	{

		string ret = string.Empty;



		ParamData param = GetParam(_key, true);



		if (param != null)

		{

			ret = param.GetValueAsString();

		}



		return ret;

	}



	/// <summary>
	/// A missing or mistyped parameter gives 0.
	/// </summary>
	private int GetParamAsInt(string _key)

	{

		int ret = 0;



		ParamData param = GetParam(_key, true);



		if (param != null)

		{

			ret = param.GetValueAsInt();

		}



		return ret;

	}



	/// <summary>
	/// Returns null when the key is missing, mistyped, or stored with null ids.
	/// </summary>
	private MobileAppTrackingIds GetParamAsMobileAppTrackingIds(string _key)

	{

		MobileAppTrackingIds ret = null;



		ParamData param = GetParam(_key, true);



		if (param != null)

		{

			ret = param.GetValueAsMobileAppTrackingIds();

		}



		return ret;

	}



	/// <summary>
	/// Keys outside rewritableParamKeys are reported and dropped. Each new parameter therefore
	/// needs an AddParameter call in DefineRewritableParams before its default can be set.
	/// </summary>
	void SetParamData(string _key, ParamData _value)

	{

		if (IsARewritableParamKey(_key))

		{

			if (mapParams == null)

			{

				mapParams = new Dictionary<string, ParamData>();

			}



			// When the setter reused the existing object, this stores the same instance again; a
			// new object replaces the old one.
			if (mapParams.ContainsKey(_key))

			{

				mapParams[_key] = _value;

			}

			else

			{

				mapParams.Add(_key, _value);

			}

		}

		else

		{

			LogError("You forgot to add the parameter " + _key + " in the list of valid rewritable parameters in DefineRewritableParams()");

		}

	}



	/// <summary>
	/// Reuses an existing ParamData. A type mismatch is reported, but the parameter is still
	/// retyped to Bool and stored.
	/// </summary>
	protected void SetParamAsBool(string _key, bool _value)

	{

		ParamData param = GetParam(_key, false);



		if (null == param)

		{

			param = new ParamData();

		}

		else if (param.Type != EParamType.Bool)

		{

			LogError("Param " + _key + " already exists with a different type: " + param.Type);

		}



		param.SetupBool(_value);

		SetParamData(_key, param);

	}



	/// <summary>
	/// Same flow as SetParamAsBool. A null _value is stored as is and later reads back as null, not
	/// empty.
	/// </summary>
	protected void SetParamAsString(string _key, string _value)

	{

		ParamData param = GetParam(_key, false);



		if (null == param)

		{

			param = new ParamData();

		}

		else if (param.Type != EParamType.String)

		{

			LogError("Param " + _key + " already exists with a different type: " + param.Type);

		}



		param.SetupString(_value);

		SetParamData(_key, param);

	}



	/// <summary>
	/// Same flow as SetParamAsBool; a mismatched parameter is reported and then retyped to Int.
	/// </summary>
	protected void SetParamAsInt(string _key, int _value)

	{

		ParamData param = GetParam(_key, false);



		if (null == param)

		{

			param = new ParamData();

		}

		else if (param.Type != EParamType.Int)

		{

			LogError("Param " + _key + " already exists with a different type: " + param.Type);

		}



		param.SetupInt(_value);

		SetParamData(_key, param);

	}



	/// <summary>
	/// Same flow as SetParamAsBool. Null ids are accepted here, unlike the server path, which keeps
	/// only a complete pair.
	/// </summary>
	protected void SetParamAsMobileAppTrackingIds(string _key, MobileAppTrackingIds _value)

	{

		ParamData param = GetParam(_key, false);



		if (null == param)

		{

			param = new ParamData();

		}

		else if (param.Type != EParamType.MobileAppTrackingIds)

		{

			LogError("Param " + _key + " already exists with a different type: " + param.Type);

		}



		param.SetupMobileAppTrackingIds(_value);

		SetParamData(_key, param);

	}



	#endregion

	#region ERROR LOG MANAGEMENT

	private static bool IsLogErrorsEnabled	()

	{

		bool ret = false;



		if (!Application.isPlaying)

		{

			ret = false;

		}



		return ret;

	}

	/// <summary>
	/// Prefixes "CONFIG ERROR: " and writes through Debug.LogError only when IsLogErrorsEnabled
	/// returns true; otherwise the message is dropped.
	/// </summary>
	private static void LogError(string _message)

	{

		if(IsLogErrorsEnabled())

		{

			Debug.LogError("CONFIG ERROR: " + _message);

		}

	}

	#endregion

}
