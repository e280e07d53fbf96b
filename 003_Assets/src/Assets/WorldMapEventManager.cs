/*
 * Decides which event happens when the player jumps between two world-map nodes. The event is kept
 * in one reused WorldMapEvent. The flow manager may fill it first; otherwise the event comes from
 * the edge's data, built by the map manager. Any rolls go through the network request layer.
 */
using UnityEngine;
using System;


public class WorldMapEventManager
{
	protected WorldMapManager		manager;


	WorldMapEdgeInfo				edgeInfo;

	WorldMapEvent					worldMapEvent;
	
	
	public WorldMapEventManager(WorldMapManager _manager)
	{
		manager = _manager;
	}

	public virtual void						Clear()
	{
		manager = null;
		if (edgeInfo!=null)
		{
			edgeInfo.Clear();
		}
		edgeInfo = null;
		if (worldMapEvent!=null)
		{
			worldMapEvent.Clear();
			worldMapEvent = null;
		}
	}

	/// <summary>
	/// Checks the edge's events in priority order. The main-mission event is taken unconditionally.
	/// Otherwise each side mission in turn rolls 1 to 100 and is taken if the roll is at most its
	/// weight. Otherwise a battle event is chosen by one roll over the summed map-event weights.
	/// </summary>
	void							SetupJumpEvent(WorldMapEvent _event, string _nodeFrom, string _nodeTo, bool _showResults, bool _nullIsAllowed=false)
	{
		if (_event!=null)
		{
			_event.Clear();
		}

		WorldMapEventType eventType = null;

		int		diceValue = 0;

		if (edgeInfo == null)
		{
			edgeInfo = new WorldMapEdgeInfo();
		}

		// The single edgeInfo is reused, so its previous events are released by the map manager's
		// setup.
		manager.SetupWorldMapEdgeInfo(edgeInfo, _nodeFrom, _nodeTo);
		
		if (edgeInfo.MainMissionEvent!=null)
		{
			// EVENT FOR MAIN MISSION (non-battle event)
			eventType = edgeInfo.MainMissionEvent;
			diceValue = 0;
		}

		if (eventType==null && edgeInfo.SideMissionsEvents!=null)
		{
			// EVENTS FOR SIDE MISSIONS (non-battle event)
			int				numEvents = edgeInfo.SideMissionsEvents.Count;

			int				eventIndex = 0;
			
			while (eventIndex<numEvents && eventType==null)
			{
				eventType = edgeInfo.SideMissionsEvents[eventIndex];
	
				diceValue = GetRandomRangeInSync (1, 100);
				// Each side mission's roll is recorded on it, including the rolls that fail.
				eventType.Dice = diceValue;
				
				if (diceValue>eventType.Weight)
				{
					eventType = null;
				}
				eventIndex++;
			}
		}

		if (eventType==null && edgeInfo.MapEvents!=null)
		{
			// BATTLE EVENTS (battle event)
			int				totalMaxValue = edgeInfo.GetMapEventsTotalWeights();
			
			diceValue = GetRandomRangeInSync(1, totalMaxValue);
			edgeInfo.DiceMapEvents = diceValue;
			eventType = edgeInfo.GetMapEventTypeForWeight (diceValue);
		}
		
		// eventType can still be null here when no group yielded an event.
		_event.Setup (_nodeFrom, _nodeTo, eventType, manager.GetMissionData(), edgeInfo, _showResults, _nullIsAllowed);
	}
	
	int			GetRandomRangeInSync(int _min, int _max)
	{
		// Random is deterministic but this deterministic values are synced through the network battle messages
		return InstanceManager.RequestNetwork.GetWorldMapRandomInRange (_min, _max);
	}

	/// <summary>
	/// The returned object is the manager's own instance, and the next call clears and refills it.
	/// </summary>
	public WorldMapEvent				CalculateJumpEvent(string _nodeFromSku, string _nodeToSku, bool _showResults, bool _nullIsAllowed=false)
	{
		if (worldMapEvent==null)
		{
			worldMapEvent = new WorldMapEvent();
		}
		else
		{
			worldMapEvent.Clear();
		}
		InstanceManager.FlowManager.CalculateJumpEvent (worldMapEvent, _nodeFromSku, _nodeToSku);
		if (worldMapEvent.GetEventType()==null)
		{
			SetupJumpEvent(worldMapEvent, _nodeFromSku, _nodeToSku, _showResults, _nullIsAllowed);
		}
		return worldMapEvent;
	}
	
	/// <summary>
	/// This stays true after ClearJumpEvent, which empties the event without dropping it.
	/// </summary>
	public bool							IsThereAJumpEvent()
	{
		return (worldMapEvent!=null);
	}
	
	public void							ClearJumpEvent()
	{
		if (worldMapEvent!=null)
		{
			worldMapEvent.Clear();
		}
	}
	
	/// <summary>
	/// Requires a prior CalculateJumpEvent; before one, worldMapEvent is null.
	/// </summary>
	public string 						GetJumpToResumeNodeFrom()
	{
		return worldMapEvent.NodeFromSku;
	}

	public string						GetJumpToResumeNodeTo()
	{
		return worldMapEvent.NodeToSku;
	}

	public WorldMapEvent				GetWorldMapEvent()
	{
		return worldMapEvent;
	}

	public Transaction					GetRewardBattlePvEAfterLoosing()
	{
		Transaction	transaction = null;
		if (IsThereAJumpEvent())
		{
			transaction = RulesManager.Instance.GetRewardBattlePvEAfterLoosing(worldMapEvent.Power);
		}
		return transaction;
	}
}
