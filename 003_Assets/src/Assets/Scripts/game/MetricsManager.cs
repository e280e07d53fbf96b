/*
 * Builds analytics events and ships them as JSON. Each public method names an event and passes
 * alternating keys and values to Send. Send merges them with the session parameters, adds a
 * timestamp and any user source, logs the result, and posts it to the server's metrics path when
 * metrics are enabled and the network is the online kind. Init resets the session parameters and
 * tutorial funnel. Start and EndSession bracket a session.
 */
using System.Collections.Generic;
using System.Text;
using Metrics.Parameters;
using SimpleJSON;

public class MetricsManager
{
	/// <summary>
	/// Enum values are sent through ToString, so renaming a member changes the value reported.
	/// </summary>
	public enum ELoadingFunnelStep
	{
		START, PREPROCESS, ASSETS_LUT, END
	}

	public enum EAdsStateStep
	{
		Clicked, Shown, Success, Abandoned, Error, VideoLoadedEvent, VideoFailedEvent, VideoExpiredEvent, VideoShownEvent, VideoFailedToPlayEvent, VideoReceivedRewardEvent, VideoClosedEvent, VideoLeavingApplicationEvent
	}

	public enum EAdsReadyStep
	{
		Started, Done, Error
	}

	public enum FactionInWar
	{
		no, late, yes
	}

	public enum EStarterPackAction
	{
		Icon, Shown, Clicked, Purchased, Ignored
	}

	public enum ETeaserPopupAction
	{
		closed, notOpennedByLock, notOpennedByNoInfo, notOpennedByNoNewThings, openFleet, openPirateArena, openSystemPack, openTavern
	}

	public enum ERewardType
	{
		other, dailyMission, main_mission, side_mission
	}

	public enum EGainCurrency
	{
		other, dailyMission, faction_war, fleet_exploration, league_reward, mm_reward, plunder, purchased, sm_reward, unbolt
	}

	public enum ESpentCurrency
	{
		other, craft, nec_popup, pack, pc_plunder, sc_pack, sc_plunder, ship_part, ship_premium_upgrade, ship_repair, ship_upgrade, ships, systems_pack
	}

	public enum EItemAction
	{
		crafted, faction_war, free_plunder, pc_plunder, sc_plunder, systems_pack, unbolt
	}

	public enum EResource
	{
		R1, R2, R3
	}

	public enum EFleetMngResult
	{
		canceled, done
	}

	public enum EGameState
	{
		PvE_Battle, PvP_Battle
	}

	public enum StoreId
	{
		currency, ships
	}

	/// <summary>
	/// Supplies the session time, currency totals, battle start, retries and store fields read by
	/// several events, and is merged into every event.
	/// </summary>
	public TutorialFunnel tutorialFunnel;
	public SessionParameters parameters;

	/// <summary>
	/// Lets EndSession send session_end only once per Start.
	/// </summary>
	private bool sessionStarted;
	/// <summary>
	/// Once set, every later event carries it as a top-level source field.
	/// </summary>
	private string userSource;

	public MetricsManager()
	{
		tutorialFunnel = new TutorialFunnel();
		parameters = new SessionParameters();
	}

	// Every event goes through here: logged, and uploaded to the game server's metrics path when metrics are on.
	private void Send(string _event, params object[] _kv)
	{
		Dictionary<string, string> map = new Dictionary<string, string>();
		// Arguments pair up as key then value, and an odd trailing key is dropped: ("a", 1, "b")
		// yields only a=1.
		for (int i = 0; i + 1 < _kv.Length; i += 2)
		{
			// A repeated key keeps its last value, and a null value is sent as an empty string;
			// bools and enums use their ToString text, such as True or PvP_Battle.
			map[_kv[i].ToString()] = _kv[i + 1] != null ? _kv[i + 1].ToString() : string.Empty;
		}
		// The map then passes through parameters.AddTo before being copied into params.
		parameters.AddTo(map);
		JSONClass json = new JSONClass();
		json["event"] = _event;
		// Stamped from parameters.getCurrentTimeMillis and stored as a string.
		json["ts"] = parameters.getCurrentTimeMillis().ToString();
		if (userSource != null)
		{
			json["source"] = userSource;
		}
		JSONClass p = new JSONClass();
		foreach (KeyValuePair<string, string> kv in map)
		{
			p[kv.Key] = kv.Value;
		}
		json["params"] = p;
		Debug.Log("[METRICS] " + json.ToString());
		// Without an InstanceManager, config stays null and the event is only logged.
		Config config = InstanceManager.Instance != null ? InstanceManager.Config : null;
		RequestNetworkOnline online = InstanceManager.RequestNetwork as RequestNetworkOnline;
		// Upload needs a config, metrics enabled and a RequestNetworkOnline; in any other case
		// Send stops after the log line.
		if (config == null || !config.IsMetricsEnabled() || online == null)
		{
			return;
		}
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		// The body is the same JSON that was logged, UTF-8 encoded, posted to the online server's
		// name plus /metrics.
		NetworkManager.SharedInstance.UploadPacket(online.GetServerName() + "/metrics", Encoding.UTF8.GetBytes(json.ToString()), ref headers, false, false, null);
	}

	// Session

	public void Init()
	{
		// Resets state only and sends nothing.
		parameters.ReInit();
		tutorialFunnel.Init();
	}

	public void Start()
	{
		// Marks the session as open so EndSession will report it.
		sessionStarted = true;
		Send("session_start");
	}

	public void GameStart()
	{
		Send("game_start");
	}

	public void GameClosed()
	{
		Send("game_closed", "sessionTime", parameters.sessionTime);
	}

	public void EndSession()
	{
		// A second call without a new Start sends nothing.
		if (sessionStarted)
		{
			sessionStarted = false;
			Send("session_end", "pc", parameters.sessionPC, "sc", parameters.sessionSC);
		}
	}

	public void NotifyUserSourceMetricForHasOffers(string _source)
	{
		// Stored before sending, so this event already carries the source at the top level too.
		userSource = _source;
		Send("user_source", "source", _source);
	}

	public void LoadingFunnel(ELoadingFunnelStep _step, bool _send = true)
	{
		Debug.Log("[METRICS] loading funnel " + _step);
		// The step is always logged, while _send false keeps it off the metrics stream.
		if (_send)
		{
			Send("loading_funnel", "step", _step);
		}
	}

	public void LegalAccepted()
	{
		Send("legal_accepted");
	}

	public void GameStageChanged(EGameState _state)
	{
		Send("game_stage", "state", _state);
	}

	// Tutorial

	public void TutorialStepCompleted(TutorialFunnel.Step _step, Dictionary<Param, string> _map)
	{
		// Step key and chapter come first, then each pair from the caller's Param map, with each
		// Param key turned to text by Send.
		List<object> kv = new List<object> { "step", _step.key, "chapter", _step.chapter };
		if (_map != null)
		{
			foreach (KeyValuePair<Param, string> p in _map)
			{
				kv.Add(p.Key);
				kv.Add(p.Value);
			}
		}
		Send("tutorial_step", kv.ToArray());
	}

	public void DebugTutorialFunnelDelayed(TutorialFunnel.Step _step, string _chapter)
	{
		// Unlike TutorialStepCompleted, the chapter here is the passed string, not the step's own.
		Send("tutorial_delayed", "step", _step.key, "chapter", _chapter);
	}

	// Battles

	public void PVPBattleStartSearch()
	{
		Send("pvp_search");
	}

	public void PVPBattleStartBattle(bool _isBot)
	{
		Send("pvp_start", "bot", _isBot);
	}

	public void BattleIsOver(bool _pvp, bool _win, string _roomsUser, string _roomsRival, string _shipSku)
	{
		// Duration is 0 unless a battle start time was recorded: a start at 5000 ms and a current
		// time of 65000 gives 60000.
		long ms = parameters.mBattleStartAt > 0 ? parameters.getCurrentTimeMillis() - parameters.mBattleStartAt : 0;
		Send("battle_over", "pvp", _pvp, "win", _win, "roomsUser", _roomsUser, "roomsRival", _roomsRival, "ship", _shipSku, "durationMs", ms);
	}

	public void BattleIsOverInfo(bool _pvp, bool _win, int _specialsUsed, int _score)
	{
		// Retries come from parameters.mainMissionRetries, not from the caller.
		Send("battle_info", "pvp", _pvp, "win", _win, "specials", _specialsUsed, "score", _score, "retries", parameters.mainMissionRetries);
	}

	public void LeaguesScoreChangedAfterBattle(string _leagueSku, long _score, long _delta)
	{
		Send("league_score", "league", _leagueSku, "score", _score, "delta", _delta);
	}

	// Missions

	public void ObjectiveCompleted(string _missionSku)
	{
		Send("objective_completed", "mission", _missionSku);
	}

	public void MainMissionOver(string _missionSku)
	{
		Send("main_mission_over", "mission", _missionSku, "retries", parameters.mainMissionRetries);
	}

	public void SideMissionStart(string _missionSku, Mission.EDifficulty _difficulty)
	{
		Send("side_mission_start", "mission", _missionSku, "difficulty", _difficulty);
	}

	public void SideMissionOver(string _missionSku, bool _success)
	{
		Send("side_mission_over", "mission", _missionSku, "success", _success);
	}

	public void DailyMissionStart(string _sku, int _missionsNeeded)
	{
		Send("daily_mission_start", "sku", _sku, "needed", _missionsNeeded);
	}

	public void DailyMissionCompleted(string _sku, int _missionsNeeded, bool _claimed)
	{
		Send("daily_mission_completed", "sku", _sku, "needed", _missionsNeeded, "claimed", _claimed);
	}

	// Economy

	public void RewardReceived(ERewardType _type)
	{
		Send("reward", "type", _type);
	}

	public void PlayerGainCurrency(bool _premium, long _amount, EGainCurrency _reason)
	{
		// pc when premium and sc otherwise; the spend, shortage and buy events use the same split.
		Send("currency_gain", "currency", _premium ? "pc" : "sc", "amount", _amount, "reason", _reason);
	}

	public void PlayerSpentCurrency(bool _premium, long _amount, string _itemSku, ESpentCurrency _reason)
	{
		Send("currency_spent", "currency", _premium ? "pc" : "sc", "amount", _amount, "item", _itemSku, "reason", _reason);
	}

	public void PlayerGainResources(EResource _resource, long _amount, EGainCurrency _reason)
	{
		Send("resource_gain", "resource", _resource, "amount", _amount, "reason", _reason);
	}

	public void PlayerSpentResources(EResource _resource, long _amount, string _itemSku, ESpentCurrency _reason)
	{
		Send("resource_spent", "resource", _resource, "amount", _amount, "item", _itemSku, "reason", _reason);
	}

	public void PlayerGainOrLostItem(string _itemSku, EItemAction _action)
	{
		Send("item", "item", _itemSku, "action", _action);
	}

	public void NotifyNotEnoughtResources(bool _premium, long _needed, long _missing, ESpentCurrency _reason, string _itemSku)
	{
		Send("not_enough_resources", "currency", _premium ? "pc" : "sc", "needed", _needed, "missing", _missing, "reason", _reason, "item", _itemSku);
	}

	public void BuyItem(bool _premium, string _itemSku, StoreId _store)
	{
		Send("buy_item", "currency", _premium ? "pc" : "sc", "item", _itemSku, "store", _store);
	}

	public void ShipPartObtained(string _itemSku, string _source)
	{
		Send("ship_part_obtained", "item", _itemSku, "source", _source);
	}

	public void ShipPartUnlocked(string _pieceSku)
	{
		Send("ship_part_unlocked", "item", _pieceSku);
	}

	public void ShipUpgradeDone(string _shipSku)
	{
		Send("ship_upgrade", "ship", _shipSku);
	}

	public void ShopOpened()
	{
		Send("shop_opened", "prePath", parameters.storePrePath);
	}

	public void ShopClosed()
	{
		Send("shop_closed", "prePath", parameters.storePrePath, "page", parameters.storePageVisited, "scroll", parameters.storeScrollDone, "outcome", parameters.storeOutcome);
		// The shop fields are read into the event first, and only then does PrimaryStoreClosed
		// run.
		parameters.PrimaryStoreClosed();
	}

	public void StarterPackAction(EStarterPackAction _action, string _campaign, string _offerSku)
	{
		Send("starter_pack", "action", _action, "campaign", _campaign, "offer", _offerSku);
	}

	// Features

	public void FleetManagementStart(double _time)
	{
		Send("fleet_start", "time", _time);
	}

	public void FleetManagementEnd(EFleetMngResult _result, double _time, double _timeLeft)
	{
		Send("fleet_end", "result", _result, "time", _time, "timeLeft", _timeLeft);
	}

	public void FactionShowPopup(bool _firstTime, FactionInWar _inWar)
	{
		Send("faction_popup", "first", _firstTime, "inWar", _inWar);
	}

	public void FactionPlayerJoin(int _hoursLeft, string _factionSku)
	{
		Send("faction_join", "hoursLeft", _hoursLeft, "faction", _factionSku);
	}

	public void FactionBattleFinised(bool _victory, int _scoreForFaction, string _factionSku, long _factionPoints, int _userScore)
	{
		Send("faction_battle", "win", _victory, "score", _scoreForFaction, "faction", _factionSku, "points", _factionPoints, "userScore", _userScore);
	}

	public void FactionClaimRewards(bool _inTheLead, string _factionSku, long _factionScore, int _userScore, int _rewards)
	{
		Send("faction_rewards", "lead", _inTheLead, "faction", _factionSku, "score", _factionScore, "userScore", _userScore, "rewards", _rewards);
	}

	public void TeaserPopupAction(ETeaserPopupAction _action)
	{
		Send("teaser_popup", "action", _action);
	}

	public void TeaserPopupCrash(string _error)
	{
		Send("teaser_popup_crash", "error", _error);
	}

	public void PushNotificationRequestShow()
	{
		Send("push_request_shown");
	}

	public void PushNotificationRequestResult(bool _accepted)
	{
		Send("push_request_result", "accepted", _accepted);
	}

	// Ads

	public void AdsNewState(string _zone, EAdsStateStep _step, int _totalWatched = 0, int _watchedInBatch = 0)
	{
		// The counts default to 0 for steps that do not pass them.
		Send("ads_state", "zone", _zone, "step", _step, "total", _totalWatched, "batch", _watchedInBatch);
	}

	public void AdsReady(string _zone, EAdsReadyStep _step)
	{
		Send("ads_ready", "zone", _zone, "step", _step);
	}

	// Social and tracking

	public void SocialPlatformAction(string _action, string _platform, int _friends)
	{
		Send("social", "action", _action, "platform", _platform, "friends", _friends);
	}

	public void SendFacebookGameLaunchedEvent()
	{
		Send("fb_game_launched");
	}

	public void SendMobileAppTrakingDeepLink(string _url)
	{
		Send("deep_link", "url", _url);
	}

	public void DebugNotifyError(string _error, Dictionary<string, string> _map)
	{
		// The error text goes first, then each map entry as its own pair; a map key named error
		// replaces it, since Send keeps the last value.
		List<object> kv = new List<object> { "error", _error };
		if (_map != null)
		{
			foreach (KeyValuePair<string, string> p in _map)
			{
				kv.Add(p.Key);
				kv.Add(p.Value);
			}
		}
		Send("debug_error", kv.ToArray());
	}
}
