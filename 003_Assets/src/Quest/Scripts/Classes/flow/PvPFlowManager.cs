/*
 * Runs a player-versus-player match from the request through to the battle and back, as a state
 * machine held in State. StartOnlineMatch asks the request network for a match. The "pvp/match"
 * reply in onGameCommand opens the real-time connection and moves to SEEKING_ENEMY, a MATCH_FOUND
 * message in onRecieveMessage moves on to loading, and GoToPvPBattle enters BATTLE. StartFakeMatch
 * skips the network, and Update walks the same states on timers. Cancels, request errors,
 * real-time failures and battle end all set State back to NONE, which also undoes the season
 * change applied to room definitions on entering CONNECTING.
 */
using GameMessage;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PvPFlowManager : MonoBehaviour, EventListener
{
	public enum PvPNetError
	{
		NONE,
		SOCKED_CLOSED,
		SEND_EXCEPTION,
		SERVER_ERROR
	}

	public enum PvPFlowState
	{
		NONE,
		CONNECTING,
		SEEKING_ENEMY,
		ENEMY_FOUND,
		BATTLE,
		LOADING_BATTLE
	}

	/// <summary>
	/// Opponent shown during loading and battle, filled by the MATCH_FOUND handler for online
	/// matches or by SetFakeEnemy for fake ones.
	/// </summary>
	public struct EnemyPlayerConfig
	{
		public long id;

		public ShipData ship;

		public bool isBot;

		public string name;

		public string facebookId;

		public string pictureUrl;

		/// <summary>
		/// An id of -1 marks that no real enemy user is known.
		/// </summary>
		public void Reset()
		{
			id = -1L;
			ship = null;
			isBot = false;
			name = string.Empty;
			facebookId = string.Empty;
			pictureUrl = null;
		}

		/// <summary>
		/// Besides filling the fields, this sets up the battle enemy on Session with the AI sku the
		/// rules give for this ship and whether it has to lose; id stays -1 because there is no
		/// real user.
		/// </summary>
		public void SetFakeEnemy(string _enemySku, bool _isLoser, string _name, string _pictureUrl)
		{
			id = -1L;
			Session.Instance.SetupBattleEnemy(_enemySku, RulesManager.Instance.GetEnemyShipAISku(_enemySku), _isLoser);
			ship = ShipData.GetShipDataBySku(_enemySku);
			isBot = false;
			name = _name;
			pictureUrl = _pictureUrl;
			facebookId = string.Empty;
		}
	}

	private const string DEBUG_TAG = "[PvP] ";

	private PvPFlowState state;

	/// <summary>
	/// Used only by fake matches: seconds left in CONNECTING, set to 1 by StartFakeMatch and
	/// counted down in Update.
	/// </summary>
	private float connectingTime;

	/// <summary>
	/// Seconds left in the current search window, counted down in Update and read by callers
	/// through GetSeekingTime.
	/// </summary>
	private float seekingTime;

	/// <summary>
	/// Sum of all search windows so far, so seekingTime can be shown against it as progress.
	/// </summary>
	private float seekingTotalTime;

	/// <summary>
	/// Becomes true once the first online search window runs out and another search message is
	/// sent; cleared when a new online search starts.
	/// </summary>
	private bool extendedSearch;

	private bool isFakePvP;

	/// <summary>
	/// Set when a real-time failure drops the player out of loading or battle;
	/// ResumeFlowAfterBattle consumes it once to show the lost-match screen.
	/// </summary>
	private bool connectionError;

	/// <summary>
	/// Stays -1, like lastBattleReason, until BattleIsOver stores the result; both are reset when a
	/// battle starts.
	/// </summary>
	private long lastBattleWinner;

	private int lastBattleReason;

	/// <summary>
	/// Set by NotifyBattleStartedFromServer; decides whether a battle broken by a network failure
	/// still counts for daily missions.
	/// </summary>
	private bool battleHasStartedOnServerSide;

	/// <summary>
	/// Server time taken when the match request was sent, compared with the reply time in
	/// onGameCommand.
	/// </summary>
	private double matchStartedAt;

	public EnemyPlayerConfig enemyPlayerConfig;

	public PvPFlowState State
	{
		get
		{
			return state;
		}
		// Assigning State has side effects: NONE removes any season change, and CONNECTING applies
		// the current season for online matches only. Because of this, every path out of a match
		// has to pass through NONE, or the room definitions keep the season multiplier.
		private set
		{
			state = value;
			switch (state)
			{
			case PvPFlowState.NONE:
				UnapplySeason();
				break;
			case PvPFlowState.CONNECTING:
				if (!isFakePvP)
				{
					string currentSeasonSku = GetCurrentSeasonSku();
					ApplySeason(currentSeasonSku);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Returns null when leagues are off, which ApplySeason treats as no season.
	/// </summary>
	private string GetCurrentSeasonSku()
	{
		string result = null;
		if (InstanceManager.Config.UseLeagues())
		{
			result = InstanceManager.LeaguesManager.GetLeagueData().seasonSku;
		}
		return result;
	}

	public bool IsFakePvP
	{
		get
		{
			return isFakePvP;
		}
	}

	public void NotifyBattleStartedFromServer()
	{
		battleHasStartedOnServerSide = true;
	}

	/// <summary>
	/// Ignored unless no match is running. State goes to CONNECTING before the request so that the
	/// reply handler accepts the answer.
	/// </summary>
	public void StartOnlineMatch(FlowManager.EScene _scene, bool _openMapAfterBattle)
	{
		if (State == PvPFlowState.NONE)
		{
			battleHasStartedOnServerSide = false;
			isFakePvP = false;
			State = PvPFlowState.CONNECTING;
			ShipData currentShip = InstanceManager.MyUserData.currentShip;
			InstanceManager.MyUserData.PrepareForPvP(false, _scene, _openMapAfterBattle);
			InstanceManager.RequestNetwork.RequestPvPMatch(currentShip.currentHP, currentShip.sid, GetCurrentSeasonSku());
			// Recorded right after the request is sent; a reply that comes too long after this is
			// treated as a failure.
			matchStartedAt = InstanceManager.RequestNetwork.GetServerTime();
		}
	}

	/// <summary>
	/// Without a configured enemy sku this logs and returns, leaving State at NONE. isFakePvP is
	/// set before State so the setter skips the season change.
	/// </summary>
	public void StartFakeMatch(FlowManager.EScene _scene, bool _openMapAfterBattle)
	{
		if (State == PvPFlowState.NONE)
		{
			battleHasStartedOnServerSide = false;
			string pvPFakeEnemySku = InstanceManager.FlowManager.GetPvPFakeEnemySku();
			if (string.IsNullOrEmpty(pvPFakeEnemySku))
			{
				DebugLogError("No enemy sku defined in settings for Arena tutorial");
				return;
			}
			InstanceManager.MyUserData.PrepareForPvP(_isTutorial: true, _scene, _openMapAfterBattle);
			enemyPlayerConfig.SetFakeEnemy(pvPFakeEnemySku, InstanceManager.FlowManager.GetPvPFakeEnemyHasToLose(), InstanceManager.FlowManager.GetPvPFakeEnemyName(), InstanceManager.FlowManager.GetPvPFakeEnemyPictureUrl());
			isFakePvP = true;
			connectingTime = 1f;
			State = PvPFlowState.CONNECTING;
		}
	}

	/// <summary>
	/// State goes to NONE first so the season change is undone, then HP is restored, the socket is
	/// closed and the match is finished with the Cancel reason before returning to the settlement.
	/// </summary>
	public void CancelMatch()
	{
		State = PvPFlowState.NONE;
		InstanceManager.MyUserData.RestoreHpAfterPvP();
		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}
		if (InstanceManager.MyUserData != null)
		{
			InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.Cancel);
			InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
		}
	}

	/// <summary>
	/// Same teardown as CancelMatch but with the RtError reason, and the flow site is left for the
	/// caller (CheckNetError) to choose.
	/// </summary>
	public void RealTimeError()
	{
		State = PvPFlowState.NONE;
		InstanceManager.MyUserData.RestoreHpAfterPvP();
		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}
		if (InstanceManager.MyUserData != null)
		{
			InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.RtError);
		}
	}

	/// <summary>
	/// Unhooks the handlers added in Awake and Start and closes any open real-time connection.
	/// </summary>
	public void OnDestroy()
	{
		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
		if (requestNetwork != null)
		{
			requestNetwork.onGameResponse -= onGameCommand;
			requestNetwork.onGameResponseError -= onGameCommandError;
		}
		if (RealTimeNetwork.Instance != null)
		{
			if (RealTimeNetwork.Instance.IsConnected())
			{
				RealTimeNetwork.Instance.Disconnect();
			}
			RealTimeNetwork.Instance.onRecieveMessage -= onRecieveMessage;
		}
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RealTimeNetFailure, this);
		}
	}

	/// <summary>
	/// Indexed by the PvPNetError value, so its order must match the enum.
	/// </summary>
	private static List<string> pveNetErrorSkus = new List<string>
	{
		"none",
		"socked_closed",
		"send_exception",
		"server_error"
	};

	/// <summary>
	/// Values outside the list give "none"; for example (PvPNetError)7 gives "none".
	/// </summary>
	public static string PvPNetErrorToSku(PvPNetError _value)
	{
		int num = (int)_value;
		return (num >= 0 && num < pveNetErrorSkus.Count) ? pveNetErrorSkus[num] : "none";
	}

	public static void DebugAction_TrackError(PvPNetError _error, string _message = null)
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["reason"] = PvPNetErrorToSku(_error);
		if (!string.IsNullOrEmpty(_message))
		{
			dictionary["message"] = _message;
		}
		InstanceManager.RequestNetwork.DebugAction("debug/pvp_error", dictionary);
	}

	/// <summary>
	/// The failure listener is registered here, while the network handlers are added in Start.
	/// </summary>
	private void Awake()
	{
		enemyPlayerConfig.Reset();
		EventManager.Instance.AddEventListener(EventManager.EventName.RealTimeNetFailure, this);
		ResetLastBattleResults();
	}

	private void Start()
	{
		InstanceManager.RequestNetwork.onGameResponse += onGameCommand;
		InstanceManager.RequestNetwork.onGameResponseError += onGameCommandError;
		RealTimeNetwork.Instance.onRecieveMessage += onRecieveMessage;
	}

	/// <summary>
	/// Only CONNECTING and SEEKING_ENEMY do any work per frame.
	/// </summary>
	private void Update()
	{
		switch (State)
		{
		default:
			return;
		// An online match waits here for the "pvp/match" reply instead; only a fake match counts
		// down.
		case PvPFlowState.CONNECTING:
			if (!isFakePvP || !(connectingTime > 0f))
			{
				return;
			}
			connectingTime -= Time.deltaTime;
			if (!(connectingTime <= 0f))
			{
				return;
			}
			State = PvPFlowState.SEEKING_ENEMY;
			seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeFirst", 10f);
			seekingTotalTime = seekingTime;
			break;
		case PvPFlowState.SEEKING_ENEMY:
			// A fake match goes to loading once a quarter of the search time has passed: with the
			// default 10 seconds, after 2.5 seconds. GoToPvPLoading sets ENEMY_FOUND, so this case
			// is not reached again.
			if (isFakePvP && seekingTime < seekingTotalTime * 0.75f)
			{
				GoToPvPLoading();
			}
			if (!(seekingTime > 0f))
			{
				return;
			}
			seekingTime -= Time.deltaTime;
			// Each time an online search window runs out, another search message is sent and a new
			// window is added; with both defaults of 10, the total goes 10, 20, 30 and so on until
			// a match is found.
			if (!(seekingTime <= 0f) || isFakePvP)
			{
				return;
			}
			RealTimeNetwork.Instance.SendSearchMessage();
			seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeSecond", 10f);
			seekingTotalTime += seekingTime;
			extendedSearch = true;
			break;
		}
	}

	public float GetSeekingTime()
	{
		return seekingTime;
	}

	public float GetTotalSeekTime()
	{
		return seekingTotalTime;
	}

	public bool IsExtendedSearch()
	{
		return extendedSearch;
	}

	/// <summary>
	/// Only "pvp/match" is handled, and only while CONNECTING, so a reply arriving after a cancel
	/// is dropped.
	/// </summary>
	private void onGameCommand(string action, JSONNode res)
	{
		switch (action)
		{
		case "pvp/match":
			if (State != PvPFlowState.CONNECTING)
			{
				break;
			}
			// A reply arriving 5.0 or more server-time units after the request counts as a failed
			// match.
			if ((double)InstanceManager.RequestNetwork.GetServerTime() - matchStartedAt >= 5.0)
			{
				PvPMatchError();
				break;
			}
			if (res["battlesDisabled"].AsBool)
			{
				EventManager.Instance.DispatchEvent(EventManager.EventName.PvPBattleDisabled);
				if (InstanceManager.MyUserData != null)
				{
					InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.BattlesDisabled);
					InstanceManager.MyUserData.RestoreHpAfterPvP();
				}
				State = PvPFlowState.NONE;
				break;
			}
			string text = (string)res["host"];
			int asInt = res["port"].AsInt;
			// The connection is checked right after Connect returns; if it is not open, the match
			// fails.
			RealTimeNetwork.Instance.Connect(text, asInt);
			if (RealTimeNetwork.Instance.IsConnected())
			{
				string text2 = (string)res["ticket"];
				State = PvPFlowState.SEEKING_ENEMY;
				extendedSearch = false;
				seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeFirst", 10f);
				seekingTotalTime = seekingTime;
				// Processing is resumed so the auth reply and MATCH_FOUND get handled;
				// GoToPvPLoading pauses it again.
				RealTimeNetwork.Instance.pauseProcessing = false;
				RealTimeNetwork.Instance.SendAuthMessage(text2);
				InstanceManager.MetricsManager.PVPBattleStartSearch();
			}
			else
			{
				PvPMatchError();
			}
			break;
		}
	}

	private void onGameCommandError(string action, JSONNode res)
	{
		switch (action)
		{
		case "pvp/match":
			PvPMatchError();
			break;
		}
	}

	/// <summary>
	/// Common failure path for the match request: notifies listeners, finishes the match with
	/// RtError, restores HP and returns to NONE.
	/// </summary>
	private void PvPMatchError()
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.PvPCannotConnect);
		if (InstanceManager.MyUserData != null)
		{
			InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.RtError);
			InstanceManager.MyUserData.RestoreHpAfterPvP();
		}
		State = PvPFlowState.NONE;
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		if (type == EventManager.EventName.RealTimeNetFailure)
		{
			CheckNetError();
		}
	}

	/// <summary>
	/// The reaction to a real-time failure depends on the stage. While searching it goes back to
	/// the settlement, and while loading it goes back to the scene that started the match. During
	/// the FIGHT stage of a battle, the fight is ended locally; at any other battle stage it is
	/// handled like a loading failure. Other states ignore the failure.
	/// </summary>
	private void CheckNetError()
	{
		switch (State)
		{
		case PvPFlowState.SEEKING_ENEMY:
			RealTimeError();
			if (InstanceManager.MyUserData != null)
			{
				InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
			}
			break;
		case PvPFlowState.ENEMY_FOUND:
			RealTimeError();
			connectionError = true;
			GoToFlowSiteBeforePvPBattle();
			break;
		case PvPFlowState.BATTLE:
		{
			bool flag = false;
			PvPFightManager pvPFightManager = UnityEngine.Object.FindObjectOfType(typeof(PvPFightManager)) as PvPFightManager;
			if (pvPFightManager != null)
			{
				switch (pvPFightManager.state)
				{
				case PvPFightManager.EFightState.FIGHT:
				{
					InstanceManager.RequestNetwork.DebugAction("debug/pvp_client_forces_disconnected", null);
					// The enemy ship is looked up by the local user id, and its owner is passed as
					// the winner with reason 3.
					ShipController enemyShip = pvPFightManager.GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
					pvPFightManager.EndFight(enemyShip.model.owner, 3, null, null);
					break;
				}
				default:
					flag = true;
					break;
				}
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				// The battle counts as played for daily missions only if the server reported that
				// it had started.
				if (battleHasStartedOnServerSide)
				{
					InstanceManager.DailyMissionsController.Notify_PvPBattleDone(false);
				}
				RealTimeError();
				connectionError = true;
				GoToFlowSiteBeforePvPBattle();
			}
			break;
		}
		}
	}

	private void GoToFlowSiteBeforePvPBattle()
	{
		if (InstanceManager.FlowManager != null)
		{
			InstanceManager.FlowManager.GoToSceneThatTriggeredPvPBattle();
		}
	}

	private void onRecieveMessage(Message msg)
	{
		DebugLog("onRecieveMessage " + msg.type);
		switch (msg.type)
		{
		// Accepted only while searching. When msg.vs is null the enemy fields are left as they
		// were, but the flow still moves on to loading.
		case Message.MessageType.MATCH_FOUND:
			if (State != PvPFlowState.SEEKING_ENEMY)
			{
				break;
			}
			if (msg.vs != null)
			{
				enemyPlayerConfig.name = msg.vs.name;
				enemyPlayerConfig.facebookId = msg.vs.fbid;
				enemyPlayerConfig.pictureUrl = null;
				ShipData shipData = new ShipData();
				shipData.LoadData(JSON.Parse(msg.vs.shipConfig));
				enemyPlayerConfig.ship = shipData;
				enemyPlayerConfig.isBot = msg.vs.bot;
				enemyPlayerConfig.id = msg.userId;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary["enemy"] = msg.vs.shipConfig;
				dictionary["isBot"] = enemyPlayerConfig.isBot.ToString();
				dictionary["id"] = msg.userId + string.Empty;
				InstanceManager.RequestNetwork.DebugAction("debug/pvp_versus", dictionary);
				InstanceManager.MetricsManager.PVPBattleStartBattle(enemyPlayerConfig.isBot);
			}
			InstanceManager.RequestNetwork.CleanLeaderboardCache();
			GoToPvPLoading();
			break;
		case Message.MessageType.ERROR:
			// A server error is reported and turned into the local failure event, which reaches
			// CheckNetError through OnCustomEvent.
			DebugAction_TrackError(PvPNetError.SERVER_ERROR);
			EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
			break;
		case Message.MessageType.START_FIGHT:
			break;
		}
	}

	public void SceneReady()
	{
		Message message = new Message();
		message.type = Message.MessageType.SCENE_READY;
		RealTimeNetwork.Instance.Send(message);
	}

	/// <summary>
	/// Real-time processing is paused so incoming messages wait while the loading scene runs.
	/// </summary>
	private void GoToPvPLoading()
	{
		InstanceManager.MyUserData.mode = UserData.EGameMode.FIGHT;
		State = PvPFlowState.ENEMY_FOUND;
		RealTimeNetwork.Instance.pauseProcessing = true;
		InstanceManager.FlowManager.GoToPvPLoading();
	}

	/// <summary>
	/// Old results are cleared before entering BATTLE so that a result from an earlier battle
	/// cannot be read as this one.
	/// </summary>
	public void GoToPvPBattle()
	{
		ResetLastBattleResults();
		State = PvPFlowState.BATTLE;
		InstanceManager.FlowManager.GoToPvPBattle();
	}

	public void AllowSceneActivation(bool allow)
	{
		Session.Instance.loadingLevel.allowSceneActivation = allow;
	}

	/// <summary>
	/// The result is stored before State goes to NONE. Daily missions sync here only with auto flow
	/// on; otherwise ResumeFlowAfterBattle does it.
	/// </summary>
	public void BattleIsOver(long winner, int reason)
	{
		lastBattleWinner = winner;
		lastBattleReason = reason;
		State = PvPFlowState.NONE;
		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}
		if (InstanceManager.MyUserData != null)
		{
			InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.Battle);
		}
		if (InstanceManager.Config.UseDailyMissions() && InstanceManager.Config.UseDailyMissionsAutoFlow())
		{
			InstanceManager.DailyMissionsController.ServerOverwriteSync();
		}
	}

	public void ResumeFlowAfterBattle()
	{
		// Collects a trace of the decisions below, sent to the server at the end as a debug
		// action.
		string text = "connectionError = " + connectionError;
		if (connectionError)
		{
			connectionError = false;
			UISceneController.Instance.ShowPvPMatchLost();
		}
		if (InstanceManager.MyUserData != null)
		{
			UserData.EFlowSite eFlowSite = FlowManager.SceneToFlowSite(InstanceManager.MyUserData.PvP_SceneTriggeredBattle);
			text = text + " previousFlowSite = " + eFlowSite;
			InstanceManager.MyUserData.SetFlowSite(eFlowSite);
		}
		if (InstanceManager.Config.UseDailyMissions() && !InstanceManager.Config.UseDailyMissionsAutoFlow())
		{
			InstanceManager.DailyMissionsController.ServerOverwriteSync();
		}
		// Feats are told about the battle only for real matches that ended with reason 0;
		// enemyPlayerConfig.ship must be set by then.
		if (!IsFakePvP && lastBattleReason == 0 && InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null)
		{
			text = text + " featManager.BattleEnd  victory = " + WasLastBattleAVictory() + " user sku = " + InstanceManager.MyUserData.currentShip.sku + " enemy sku = " + enemyPlayerConfig.ship.sku;
			InstanceManager.MyUserData.featManager.NotifyBattleEnd(_pve: false, WasLastBattleAVictory(), InstanceManager.MyUserData.currentShip.sku, enemyPlayerConfig.ship.sku);
		}
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["IsFakePvP"] = IsFakePvP.ToString();
		dictionary["lastBattleReason"] = lastBattleReason + string.Empty;
		dictionary["debug"] = text;
		InstanceManager.RequestNetwork.DebugAction("debug/pvp_resumeAfterBattle", dictionary);
	}

	public void LandUserFromPvP()
	{
		InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.UserQuitted);
		InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
	}

	private void ResetLastBattleResults()
	{
		lastBattleReason = -1;
		lastBattleWinner = -1L;
	}

	/// <summary>
	/// False before any battle has ended, since both fields are -1 then.
	/// </summary>
	public bool WasLastBattleAVictory()
	{
		return lastBattleReason == 0 && lastBattleWinner == InstanceManager.RequestNetwork.i_uid;
	}

	private void DebugLog(string msg)
	{
		UnityEngine.Debug.Log("[PvP] " + msg);
	}

	private void DebugLogError(string msg)
	{
		UnityEngine.Debug.LogError("[PvP] " + msg);
	}

	/// <summary>
	/// Remembers which season was applied so UnapplySeason can undo it even if the league data has
	/// changed since.
	/// </summary>
	private string SeasonSku { get; set; }

	/// <summary>
	/// Only the RoomName condition has an effect. Each room whose name equals the target is reset
	/// to its original values, then the named variable is multiplied by the percentage: a value of
	/// 200 with 1.5 becomes 300, and a missing variable (read as 1) becomes 1.5. Resetting first
	/// keeps repeated applies from compounding.
	/// </summary>
	private void ApplySeason(string seasonSku)
	{
		SeasonSku = seasonSku;
		if (string.IsNullOrEmpty(seasonSku))
		{
			return;
		}
		DefinitionNode definitionFromCategory = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
		if (definitionFromCategory == null)
		{
			DebugLog("No definition found for season sku " + seasonSku);
			return;
		}
		RulesManager instance = RulesManager.Instance;
		RulesManager.ESeasonConditionType eSeasonConditionType = instance.Seasons_GetConditionType(definitionFromCategory);
		string text = instance.Seasons_GetConditionTarget(definitionFromCategory);
		string text2 = instance.Seasons_GetConditionVariable(definitionFromCategory);
		float num = instance.Seasons_GetConditionPercentage(definitionFromCategory);
		RulesManager.ESeasonConditionType eSeasonConditionType2 = eSeasonConditionType;
		if (eSeasonConditionType2 != RulesManager.ESeasonConditionType.RoomName)
		{
			return;
		}
		Dictionary<string, DefinitionNode> definitions = DefinitionsManager.Instance.GetDefinitions("rooms");
		foreach (KeyValuePair<string, DefinitionNode> item in definitions)
		{
			if (instance.Rooms_GetName(item.Value) == text)
			{
				item.Value.ResetToOriginalValues();
				float num2 = item.Value.GetAsFloat(text2, 1f);
				num2 *= num;
				item.Value.changeValue(text2, num2 + string.Empty);
			}
		}
	}

	/// <summary>
	/// SeasonSku is cleared before the definition is checked, so a missing definition is not looked
	/// up again. Matching rooms are only reset, not recomputed.
	/// </summary>
	private void UnapplySeason()
	{
		if (string.IsNullOrEmpty(SeasonSku))
		{
			return;
		}
		string seasonSku = SeasonSku;
		DefinitionNode definitionFromCategory = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
		SeasonSku = null;
		if (definitionFromCategory == null)
		{
			DebugLog("No definition found for season sku " + seasonSku);
			return;
		}
		RulesManager instance = RulesManager.Instance;
		RulesManager.ESeasonConditionType eSeasonConditionType = instance.Seasons_GetConditionType(definitionFromCategory);
		string text = instance.Seasons_GetConditionTarget(definitionFromCategory);
		RulesManager.ESeasonConditionType eSeasonConditionType2 = eSeasonConditionType;
		if (eSeasonConditionType2 != RulesManager.ESeasonConditionType.RoomName)
		{
			return;
		}
		Dictionary<string, DefinitionNode> definitions = DefinitionsManager.Instance.GetDefinitions("rooms");
		foreach (KeyValuePair<string, DefinitionNode> item in definitions)
		{
			if (instance.Rooms_GetName(item.Value) == text)
			{
				item.Value.ResetToOriginalValues();
			}
		}
	}
}
