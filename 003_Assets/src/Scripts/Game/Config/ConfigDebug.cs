/*
 * Debug-build configuration that reads "key:value" lines from a text resource into a dictionary.
 * Two of its entries decide the values returned by getDefinitionsFromAssetsLUT and
 * UsePersistenceInitialValuesOffline. It also fills the base class's rewritable parameters with
 * debug defaults. Cheats, VIP, verbose logging and metrics follow the single local isDebug flag,
 * and every other parameter gets a fixed value.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConfigDebug : Config
{
	/// <summary>
	/// Matched exactly against the text before the colon in the resource, so spacing and case must
	/// agree, e.g. "Use Local Definitions:true".
	/// </summary>
	public const string USE_LOCAL_ASSETS_LUT = "Use Local Definitions";
	public const string USE_UNIVERSE_OFFLINE = "Use Universe Offline";

	/// <summary>
	/// Created at field initialisation so it already exists when the constructor calls ParseValues.
	/// </summary>
	private Dictionary<string, string> m_ConfigStringValues = new Dictionary<string, string> ();

	public ConfigDebug()
	{
		// Runs before Init so the dictionary is already filled when base-class initialisation
		// starts.
		ParseValues();

		Init();
	}

	private void ParseValues()
	{
		// Clearing first lets a repeated parse start fresh instead of failing on keys that were
		// already added.
		m_ConfigStringValues.Clear ();
		// Needs a text resource named debug_config under a Resources folder. Entries are split on
		// newlines only, so each one must sit on its own line.
		TextAsset textAsset = (TextAsset)Resources.Load ("debug_config", typeof(TextAsset)); 
		string[] keys = textAsset.text.Split ('\n');

		for(int i = 0; i < keys.Length; ++i)
		{
			string[] keyValue = keys[i].Split(':');
			
			// Only lines with exactly one colon count. Blank lines, lines without a colon and
			// values that contain a colon (three or more pieces) are skipped.
			if(keyValue.Length == 2)
			{
				// Add throws on a repeated key, so each key may appear only once in the file.
				m_ConfigStringValues.Add(keyValue[0], keyValue[1]);
			}
		}
	}

	public override BuildSettings.EBuildMode GetConfigMode()
	{
		return BuildSettings.EBuildMode.DEBUG;
	}

	public override bool getDefinitionsFromAssetsLUT ()
	{
		bool returnValue;

		// The entry is used only when the key exists and its value parses as a bool; the parse
		// ignores case, so "True" works too.
		if(m_ConfigStringValues.ContainsKey (USE_LOCAL_ASSETS_LUT) && bool.TryParse (m_ConfigStringValues [USE_LOCAL_ASSETS_LUT], out returnValue))
		{
			// The parsed value is negated: "Use Local Definitions:true" returns false and
			// "…:false" returns true.
			return !returnValue;
		}

		// A missing key or an unparsable value such as "yes" falls back to true, which is what
		// ConfigRelease always returns.
		return true;
	}

	public override bool getBundlesFromCache ()
	{
		// Off in the editor, on in player builds.
		if(Application.isEditor)
			return false;

		return true;
	}

	public override bool UsePersistenceInitialValuesOffline ()
	{
		bool returnValue; 

		// Same check and negation as getDefinitionsFromAssetsLUT, but on the "Use Universe
		// Offline" entry; "Use Universe Offline:true" returns false.
		if(m_ConfigStringValues.ContainsKey (USE_UNIVERSE_OFFLINE) && bool.TryParse (m_ConfigStringValues [USE_UNIVERSE_OFFLINE], out returnValue))
		{
			return !returnValue;
		}

		return true;
	}

	public override bool IsJumpEventTestEnabled ()
	{
		return false;
	}

	public override bool UseNetworkManager ()
	{
		return true;
	}
	
	protected override void PopulateRewritableParamsByDefault()
	{
		// Setting this to false turns off cheats, VIP, both verbose flags, user-data debugging and
		// metrics together.
		bool isDebug = true;

		SetParamAsBool(PARAM_CHEATS, isDebug);
		SetParamAsBool(PARAM_IS_VIP, isDebug);
		// The arena stays off here even though isDebug is true; ConfigRelease turns it on.
		SetParamAsBool(PARAM_ARENA_ENABLED, false);
		SetParamAsBool(PARAM_DEBUG_VERBOSE_ENABLED, isDebug);
		SetParamAsBool(PARAM_DEBUG_JUNKYARD_VERBOSE_ENABLED, isDebug);
		SetParamAsBool(PARAM_DEBUG_USERDATA_ENABLED, isDebug);
		
		SetParamAsBool(PARAM_USE_OMNIATA_CUSTOMIZER, false);
		SetParamAsString(PARAM_OMNIATA_API_KEY, string.Empty);
		
		SetParamAsBool(PARAM_GAMEPLAY_ACTIONS_ENCRYPTED, false);
		
		SetParamAsString(PARAM_FACEBOOK_APP_ID, string.Empty);
		SetParamAsString(PARAM_FLURRY_API_KEY, string.Empty);
		SetParamAsString(PARAM_PLATFORM_STORE_URL, "https://play.google.com/store/apps/details?id=com.valdemex.sandstormpiratewars");
		SetParamAsMobileAppTrackingIds(PARAM_MOBILE_APP_TRACKING, null);
		
		SetParamAsBool(PARAM_INTRO_ENABLED, false);
		SetParamAsBool(PARAM_HAPPY_MOMENTS_ENABLED, true);
		
		SetParamAsBool(PARAM_FACTIONS_ENABLED, true);
		SetParamAsInt(PARAM_FACTIONS_WARS_CACHE_TIME, 600);
		
		SetParamAsBool(PARAM_USE_MESSAGING_TRACKING, true);
		
		SetParamAsInt(PARAM_NUMBER_OF_RETRIES_ON_SERVER_RESPONSE_ERROR, 1);
		
		SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_OUT_OF_SYNC_REPORTS, true);
		SetParamAsBool(PARAM_ALLOW_SEND_DEBUG_ACTIONS_IN_WARNING_REPORTS, true);
		
		SetParamAsBool(PARAM_DYNAMIC_MAP_EVENTS_ENABLED, true);
		
		SetParamAsBool(PARAM_DAILY_MISSIONS_ENABLED, true);
		SetParamAsBool(PARAM_USE_SYNC_FOR_PVE_DAILY_MISSIONS, true);
		SetParamAsBool(PARAM_USE_DAILY_MISSIONS_AUTO_FLOW, true);
		
		SetParamAsBool(PARAM_METRICS_ENABLED, isDebug);
		SetParamAsBool(PARAM_METRICS_USE_FLURRY, true);
		SetParamAsBool(PARAM_METRICS_USE_OMNIATA, false);
		SetParamAsBool(PARAM_METRICS_USE_RAZOLYTICS, true);
		SetParamAsBool(PARAM_METRICS_USE_MOBILE_APP_TRACKER, true);
		SetParamAsBool(PARAM_METRICS_USE_FACEBOOK_TRACKING, true);

		SetParamAsBool(PARAM_ADS_ENABLED, true);

		SetParamAsBool(PARAM_SHOW_PENDING_TRANSACTIONS_VIA_WELCOME_POPUP, false);
		SetParamAsBool(PARAM_SHOW_PROFILE_BUTTON, true);
		SetParamAsBool(PARAM_USE_HAZARDS, true);

		SetParamAsBool(PARAM_USE_ERROR_METRICS, true);
		
		SetParamAsBool(PARAM_USE_LEAGUES, true);
		SetParamAsBool(PARAM_USE_RESUME_END_BATTLE, true);

		SetParamAsBool(PARAM_USE_CUSTOMIZER_REQUEST_AFTER_AUTH, false);
		SetParamAsBool(PARAM_USE_SERVER_CALL_TO_PREVENT_CUSTOMIZER_REQUEST, false);

		// Here this ad network is on and its three strings are filled; ConfigRelease turns it off
		// and leaves the strings empty.
		SetParamAsBool(PARAM_USE_ADCOLONY, true);
		SetParamAsString(PARAM_ADCOLONY_API_KEY, "YOUR_ADCOLONY_APP_ID");
		SetParamAsString(PARAM_ADCOLONY_API_ZONES, "YOUR_ADCOLONY_ZONE_ID");
		SetParamAsString(PARAM_ADCOLONY_API_ZONE_NAMES, "EnterCity");

		SetParamAsBool(PARAM_USE_LIMIT_SIDE_MISSIONS, true);
		SetParamAsBool(PARAM_USE_WHOLE_MAP_FOR_CANDIDATE_SIDE_MISSIONS, true);

		SetParamAsBool(PARAM_USE_SOCIAL_PLATFORMS, true);
		SetParamAsString(PARAM_BANNED_SOCIAL_PLATFORMS, "weibo");

		SetParamAsBool(PARAM_USE_TEASER_POPUP, true);
		SetParamAsBool(PARAM_USE_DARK_BACKGROUND_IN_EDITSHIP, false);

		SetParamAsBool(PARAM_USE_FEAT_LOG_SYNC, true);

		SetParamAsBool(PARAM_USE_FLEET_MANAGEMENT, true);

		SetParamAsBool(PARAM_USE_STARTER_PACK, true);
		SetParamAsBool(PARAM_USE_TUNNING, true);
		SetParamAsBool(PARAM_USE_CONCISE_PLUNDER_IN_PVE, false);
		SetParamAsBool(PARAM_CHECK_SERVER_CONNEXION_BEFORE_OPENING_APPLE_SHOP, true);
		SetParamAsBool(PARAM_SYNC_TIME_AFTER_PAUSE, true);

		SetParamAsBool(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_OLD_NAME, true);
		SetParamAsBool(PARAM_SEND_METRIC_TUTO_FUNNEL_VIA_NEW_NAME, false);

		SetParamAsBool(PARAM_SEND_METRIC_AB_TEST, true);

		SetParamAsInt(PARAM_NOTIFICATIONS_FLEET_EXPLORATION_FORGOTTEN_DELAY, 60);
		SetParamAsInt(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_START, 8);
		SetParamAsInt(PARAM_NOTIFICATIONS_DAILY_SCHEDULE_STOP, 23);

		SetParamAsBool(PARAM_USE_MOPUB, true);
		SetParamAsInt(PARAM_ADS_REQUEST_VIDEO_TIMEOUT, 60);
		SetParamAsInt(PARAM_ADS_PLAY_VIDEO_TIMEOUT, 60);
		// All four ad-unit strings are filled here and empty in ConfigRelease.
		SetParamAsString(PARAM_MOPUB_GOOGLE_PLAY_PHONE_AD_UNIT, "YOUR_MOPUB_GOOGLE_PLAY_PHONE_AD_UNIT_ID");
		SetParamAsString(PARAM_MOPUB_GOOGLE_PLAY_TABLET_AD_UNIT, "YOUR_MOPUB_GOOGLE_PLAY_TABLET_AD_UNIT_ID");
		SetParamAsString(PARAM_MOPUB_GAME_CENTER_PHONE_AD_UNIT, "YOUR_MOPUB_GAME_CENTER_PHONE_AD_UNIT_ID");
		SetParamAsString(PARAM_MOPUB_GAME_CENTER_TABLET_AD_UNIT, "YOUR_MOPUB_GAME_CENTER_TABLET_AD_UNIT_ID");
		
		SetParamAsBool(PARAM_USE_FREE_REPAIRUPGRADE, true);
		SetParamAsBool(PARAM_USE_CROSSPROMOTION, false);
		SetParamAsString(PARAM_CROSSPROMO_CODE, "sandstorm");

		SetParamAsBool(PARAM_USE_ANTISPAM_BUTTON, true);
		SetParamAsBool(PARAM_USE_ARENA_IN_MAP, true);
		SetParamAsBool(PARAM_USE_STUNNED_SHIELD_EFFECTS_IN_HUD, false);
		SetParamAsBool(PARAM_SHOW_INFO_POPUP_IF_GOOGLE_MERGE_FAILS, true);

		SetParamAsBool(PARAM_CALL_TO_FACEBOOK_DEEP_LINKING, true);
		SetParamAsBool(PARAM_USE_SHARING, true);
	}

	/// <summary>
	/// The empty body means this hook changes no parameters in debug builds; ConfigRelease does not
	/// override it and keeps the base behaviour.
	/// </summary>
	protected override void PopulateRewritableParamsAfterServer ()
	{
	}
}
