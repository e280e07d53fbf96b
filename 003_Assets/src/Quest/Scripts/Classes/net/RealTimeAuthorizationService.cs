/*
 * Links a battle scene to the real-time connection. Player actions are packed into one reused
 * Message and sent through RealTimeNetwork, and incoming messages are turned into calls on
 * sceneManager. StartService must run before any send, since it stores the network and hooks the
 * receive handler; StopService unhooks it. Update watches for a socket that has dropped and raises
 * the same RealTimeNetFailure event that PvPFlowManager reacts to.
 */
using GameMessage;
using UnityEngine;

public class RealTimeAuthorizationService : AuthorizationService
{
	private RealTimeNetwork realTimeNet;

	/// <summary>
	/// One Message is reused for every send; the action and targeted sub-objects are set to null
	/// after sending so they are not carried into the next message.
	/// </summary>
	private Message msg = new Message();

	~RealTimeAuthorizationService()
	{
	}

	/// <summary>
	/// StopService runs first so that starting twice does not subscribe the handler twice.
	/// </summary>
	public override void StartService()
	{
		StopService();
		realTimeNet = RealTimeNetwork.Instance;
		realTimeNet.onRecieveMessage += onRecieveMessage;
	}

	public override void StopService()
	{
		if (realTimeNet != null)
		{
			realTimeNet.onRecieveMessage -= onRecieveMessage;
		}
	}

	public override void SceneReady()
	{
		msg.type = Message.MessageType.SCENE_READY;
		realTimeNet.Send(msg);
	}

	public override void ActivateRoom(long owner, int index)
	{
		msg.type = Message.MessageType.ACTION;
		msg.action = new Action();
		msg.action.subjectId = index;
		msg.userId = owner;
		realTimeNet.Send(msg, displayLoading: false);
		msg.action = null;
	}

	/// <summary>
	/// The target owner is narrowed to int for the message field.
	/// </summary>
	public override void ActivateRoomOn(long owner, int index, long otherOwner, int otherIndex)
	{
		msg.type = Message.MessageType.TARGETED_ACTION;
		msg.targeted = new TargetedAction();
		msg.targeted.subjectId = index;
		msg.targeted.targetUserId = (int)otherOwner;
		msg.targeted.targetId = otherIndex;
		msg.userId = owner;
		realTimeNet.Send(msg, displayLoading: false);
		msg.targeted = null;
	}

	/// <summary>
	/// Sent with the DEFEAT state and the given winner id.
	/// </summary>
	public override void AuthEndGame(long winner)
	{
		msg.type = Message.MessageType.END_BATTLE;
		msg.endBattle = new EndBattle();
		msg.endBattle.endBattleState = EndBattle.BattleStateType.DEFEAT;
		msg.endBattle.winnerId = winner;
		realTimeNet.Send(msg);
		msg.targeted = null;
	}

	/// <summary>
	/// The retreating owner is also written as winnerId.
	/// </summary>
	public override void Retreat(long owner)
	{
		msg.type = Message.MessageType.END_BATTLE;
		msg.endBattle = new EndBattle();
		msg.endBattle.endBattleState = EndBattle.BattleStateType.RETREAT;
		msg.endBattle.winnerId = owner;
		msg.userId = owner;
		realTimeNet.Send(msg, displayLoading: false);
		msg.targeted = null;
	}

	/// <summary>
	/// Always sends the fixed code 999.
	/// </summary>
	public override void SendError(long owner)
	{
		msg.type = Message.MessageType.ERROR;
		msg.error = new Error();
		msg.error.code = 999;
		msg.userId = owner;
		realTimeNet.Send(msg, displayLoading: false);
	}

	/// <summary>
	/// A socket marked ready but no longer connected counts as dropped: it is closed, reported and
	/// turned into the failure event.
	/// </summary>
	public override void Update(float deltaTime)
	{
		if (realTimeNet.socketReady && !realTimeNet.IsConnected())
		{
			realTimeNet.Disconnect();
			PvPFlowManager.DebugAction_TrackError(PvPFlowManager.PvPNetError.SOCKED_CLOSED);
			EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
		}
	}

	/// <summary>
	/// Messages are ignored while no scene manager is attached.
	/// </summary>
	private void onRecieveMessage(Message message)
	{
		if (sceneManager == null)
		{
			return;
		}
		Debug.Log(string.Concat("onRecieveMessage ", message.type, " :: ", message.deltaState));
		switch (message.type)
		{
		case Message.MessageType.START_FIGHT:
			InstanceManager.RequestNetwork.DebugAction("pvp_startFight", null);
			sceneManager.StartEvent();
			break;
		case Message.MessageType.TARGETED_ACTION:
		{
			// The DeltaState comes from a pool, is filled only on an OK status, and is reset and
			// returned right after the scene call, so the scene must not keep it.
			DeltaState fromPool2 = DeltaState.pool.GetFromPool();
			TargetedAction targeted = message.targeted;
			fromPool2.owner = targeted.targetUserId;
			if (targeted.status == ActionResponseCode.OK)
			{
				fromPool2.FromMessage(message.deltaState);
				sceneManager.ActivateSomethingOn(message.userId, targeted.subjectId, targeted.targetUserId, targeted.targetId, fromPool2);
			}
			else
			{
				SceneManager.ErrorCode errorCode = TransformErrorCode(targeted.status);
				sceneManager.ActivateSomethingOnError(message.userId, targeted.subjectId, targeted.targetUserId, targeted.targetId, fromPool2, errorCode);
			}
			fromPool2.Reset();
			DeltaState.pool.ReturnToPool(fromPool2);
			break;
		}
		case Message.MessageType.ACTION:
		{
			DeltaState fromPool = DeltaState.pool.GetFromPool();
			Action action = message.action;
			if (action.status == ActionResponseCode.OK)
			{
				fromPool.FromMessage(message.deltaState);
				sceneManager.ActivateSomething(message.userId, action.subjectId, fromPool);
			}
			else
			{
				SceneManager.ErrorCode errorCode2 = TransformErrorCode(action.status);
				sceneManager.ActivateSomethingError(message.userId, action.subjectId, fromPool, errorCode2);
			}
			fromPool.Reset();
			DeltaState.pool.ReturnToPool(fromPool);
			break;
		}
		case Message.MessageType.DELAYED_ACTION:
		{
			DeltaState fromPool3 = DeltaState.pool.GetFromPool();
			fromPool3.FromMessage(message.deltaState);
			Delayed delayed = message.delayed;
			fromPool3.owner = message.userId;
			fromPool3.subjectId = delayed.subjectId;
			fromPool3.targetUserId = delayed.targetUserId;
			fromPool3.targetId = delayed.targetId;
			sceneManager.DelayedAction(message.userId, delayed.subjectId, delayed.targetUserId, delayed.targetId, fromPool3, delayed.origin);
			fromPool3.Reset();
			DeltaState.pool.ReturnToPool(fromPool3);
			break;
		}
		case Message.MessageType.HAZARD:
		{
			Hazard hazard = message.hazard;
			DeltaState deltaState = null;
			SceneManager.HazardCommand hazardCommand = SceneManager.HazardCommand.UNKNOWN;
			// Only the ACTION type carries a DeltaState; START and END pass null, and any other
			// type is passed as UNKNOWN.
			switch (hazard.actionType)
			{
			case Hazard.HazardActionType.START:
				hazardCommand = SceneManager.HazardCommand.START;
				break;
			case Hazard.HazardActionType.ACTION:
				hazardCommand = SceneManager.HazardCommand.ACTIVITY;
				deltaState = DeltaState.pool.GetFromPool();
				deltaState.FromMessage(message.deltaState);
				break;
			case Hazard.HazardActionType.END:
				hazardCommand = SceneManager.HazardCommand.END;
				break;
			}
			sceneManager.HazardAction(hazard.sku, hazardCommand, deltaState);
			break;
		}
		case Message.MessageType.END_BATTLE:
		{
			Debug.Log("End Battle Message");
			EndBattle.RankingOutcome rankingOutcome;
			EndBattle.RankingOutcome rankingOutcome2;
			// The outcomes are swapped so that the first PvPPlayerInfo always holds the local
			// player's outcome and the second the opponent's, whichever side won.
			if ((int)message.endBattle.winnerId == InstanceManager.RequestNetwork.i_uid)
			{
				rankingOutcome = message.endBattle.winnerOutcome;
				rankingOutcome2 = message.endBattle.loserOutcome;
			}
			else
			{
				rankingOutcome = message.endBattle.loserOutcome;
				rankingOutcome2 = message.endBattle.winnerOutcome;
			}
			SceneManager.PvPPlayerInfo winner = new SceneManager.PvPPlayerInfo();
			winner.Setup(rankingOutcome.globalRank, rankingOutcome.currentELO, rankingOutcome.deltaELO, rankingOutcome.currentLeaguePoints, rankingOutcome.deltaLeaguePoints, rankingOutcome.currentLeague, rankingOutcome.leagueRank);
			SceneManager.PvPPlayerInfo loser = new SceneManager.PvPPlayerInfo();
			loser.Setup(rankingOutcome2.globalRank, rankingOutcome2.currentELO, rankingOutcome2.deltaELO, rankingOutcome2.currentLeaguePoints, rankingOutcome2.deltaLeaguePoints, rankingOutcome2.currentLeague, rankingOutcome2.leagueRank);
			sceneManager.EndFight(message.endBattle.winnerId, (int)message.endBattle.endBattleState, winner, loser);
			break;
		}
		}
	}

	/// <summary>
	/// Any code not listed, OK included, maps to NO_ENERGY.
	/// </summary>
	public static SceneManager.ErrorCode TransformErrorCode(ActionResponseCode code)
	{
		switch (code)
		{
		case ActionResponseCode.DESTROYED:
			return SceneManager.ErrorCode.DESTROYED;
		case ActionResponseCode.INVALID_SUBJECT:
			return SceneManager.ErrorCode.INVALID_SUBJECT;
		case ActionResponseCode.INVALID_TARGET:
			return SceneManager.ErrorCode.INVALID_TARGET;
		case ActionResponseCode.NO_ENERGY:
			return SceneManager.ErrorCode.NO_ENERGY;
		case ActionResponseCode.STUNNED:
			return SceneManager.ErrorCode.STUNNED;
		default:
			return SceneManager.ErrorCode.NO_ENERGY;
		}
	}
}
