/*
 * Holds one jump between two map nodes and resolves how it ends. Setup fills it from the two
 * nodes, the chosen event type and the edge's hazard. CompleteJump then picks where the ship ends
 * up through WorldMapManager.SetShipCurrentNodeSku, runs the event's outcome transaction, and
 * advances side-mission counters and the mission's jump step. Clear returns the object to an empty
 * state, where LostSideMissionServerId of -1 means no side mission was lost. The event type can
 * come from the WorldMapEventType pool, so SetEventType can hand the previous one back.
 */
using System.Collections.Generic;

public class WorldMapEvent
{
	private WorldMapEventType eventType;
	private MissionData missionData;
	private string hazardSku;
	private bool needsToTurnAround;

	public string NodeFromSku { get; private set; }
	public string NodeToSku { get; private set; }
	public bool ShowResultsScreen { get; private set; }
	public bool NeedsToCompleteJump { get; private set; }
	public bool NeedsToEnterInSettlement { get; private set; }
	public int LostSideMissionServerId { get; private set; }

	public WorldMapEvent()
	{
		Clear();
	}

	public void Clear()
	{
		eventType = null;
		missionData = null;
		hazardSku = null;
		needsToTurnAround = false;
		NodeFromSku = null;
		NodeToSku = null;
		ShowResultsScreen = false;
		NeedsToCompleteJump = false;
		NeedsToEnterInSettlement = false;
		LostSideMissionServerId = -1;
	}

	public void Setup(string _nodeFromSku, string _nodeToSku, WorldMapEventType _eventType, MissionData _missionData, WorldMapEdgeInfo _edgeInfo, bool _showResults, bool _nullIsAllowed, bool _isScripted = false)
	{
		NodeFromSku = _nodeFromSku;
		NodeToSku = _nodeToSku;
		missionData = _missionData;
		ShowResultsScreen = _showResults;
		// The hazard comes from the edge info when one is given. Otherwise the manager looks it up
		// for the node pair in either direction.
		hazardSku = _edgeInfo != null ? _edgeInfo.HazardType : InstanceManager.WorldMapManager.GetEdgeHazardSku(_nodeFromSku, _nodeToSku);
		// A null event type becomes a None event of weight 100 unless the caller allows null.
		// Setup does not reset needsToTurnAround or NeedsToEnterInSettlement; only Clear does.
		eventType = _eventType == null && !_nullIsAllowed ? WorldMapEventType.GetNoneEventType(100) : _eventType;
		NeedsToCompleteJump = true;
		LostSideMissionServerId = -1;
	}

	public WorldMapEventType GetEventType()
	{
		return eventType;
	}

	public void SetEventType(WorldMapEventType _value, bool _returnPrevious)
	{
		// The old instance goes back to the pool only when it differs from the new one, so an
		// instance still in use is never pooled.
		if (_returnPrevious && eventType != _value)
		{
			WorldMapEventType.ReturnWorldMapEventType(eventType);
		}
		eventType = _value;
	}

	public RulesManager.EPower Power
	{
		get { return eventType != null ? eventType.Power : RulesManager.EPower.None; }
	}

	public bool EnemyHasToLose
	{
		get { return eventType != null && eventType.EnemyHasToLose; }
	}

	public string HazardSku
	{
		get { return hazardSku; }
	}

	public bool NeedsToTurnAroundToStartingNode()
	{
		return needsToTurnAround;
	}

	public bool WasGeneratedByMainMission()
	{
		Mission m = eventType != null ? eventType.GetMission() : null;
		return m != null && m.Type == Mission.EType.Main;
	}

	public void NotifyStartJumpToServer()
	{
		InstanceManager.RequestNetwork.SaveWorldMapJumpStarted(NodeFromSku, NodeToSku);
	}

	private static void Perform(string _raw)
	{
		// Invalid raw transactions are skipped. The pooled transaction is returned after it has
		// been performed.
		if (Transaction.IsAValidRawTransaction(_raw))
		{
			Transaction t = Transaction.GetTransaction();
			t.JoinRaw(_raw);
			t.Perform();
			Transaction.ReturnTransaction(t);
		}
	}

	// The end of the jump: a defeat tows the ship to the latest hangar, a retreat or a refused
	// battle-or-back turns it around, else it reaches the node; penalties, rewards and mission steps apply.
	public void CompleteJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated, string _startingNodeSku, string _destinationNodeSku, int _roomsDestroyed)
	{
		// This is cleared before any branch, so the early-return paths also mark the jump as done.
		NeedsToCompleteJump = false;
		WorldMapManager map = InstanceManager.WorldMapManager;
		WorldMapEventType.EType type = eventType != null ? eventType.Type : WorldMapEventType.EType.None;
		bool battle = eventType != null && eventType.IsABattle();
		Mission mission = eventType != null ? eventType.GetMission() : null;
		// An accepted battle that was lost without retreating moves the ship to the latest hangar
		// and skips every penalty, reward and mission step below.
		if (battle && _accepted && !_success && !_hasRetreated)
		{
			map.SetShipCurrentNodeSku(map.GetLatestHangarNodeSku());
			NeedsToEnterInSettlement = true;
			return;
		}
		if (_hasRetreated || (type == WorldMapEventType.EType.BattleOrBack && !_accepted))
		{
			needsToTurnAround = true;
			map.SetShipCurrentNodeSku(NodeFromSku);
			return;
		}
		// Refusing a battle-or-penalty applies the penalty. If the event belongs to a side mission
		// without a baton, its server id is recorded as lost.
		if (type == WorldMapEventType.EType.BattleOrPenalty && !_accepted)
		{
			Perform(eventType.OutcomeRawTransaction);
			if (mission != null && mission.Type == Mission.EType.Side && !mission.HasBaton && missionData != null)
			{
				LostSideMissionServerId = missionData.SideMissionToServerId(mission);
			}
		}
		else if (_accepted && (type == WorldMapEventType.EType.Explore || (_success && type == WorldMapEventType.EType.BattleAndReward)))
		{
			Perform(eventType.OutcomeRawTransaction);
		}
		// For each won battle, every accumulative side-mission goal whose label is empty or equals
		// this event's label gains one.
		if (battle && _success && missionData != null)
		{
			List<int> ids = missionData.GetSideMissionServerIds();
			for (int i = 0; ids != null && i < ids.Count; i++)
			{
				Mission m = missionData.GetSideMissionByServerId(ids[i]);
				if (m != null && m.Goal != null && m.Goal.IsAccumulative && (string.IsNullOrEmpty(m.Goal.Label) || m.Goal.Label == eventType.Label))
				{
					m.Goal.AccumCurrentAmount++;
				}
			}
		}
		// Only the arrival paths reach this point. The position is updated before the mission's
		// jump step is checked.
		map.SetShipCurrentNodeSku(NodeToSku);
		if (mission != null && missionData != null && missionData.NeedsToMarkJumpStepAsCompleted(mission.Id, NodeFromSku, NodeToSku))
		{
			missionData.CompleteJumpStepMission(mission.Id, NodeFromSku, NodeToSku);
		}
	}
}
