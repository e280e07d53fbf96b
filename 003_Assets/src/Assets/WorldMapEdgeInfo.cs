/*
 * Describes one world-map edge between two nodes and picks among its weighted events. Setup stores
 * the edge's main-mission event, side-mission events and map events. The map events' weights are
 * laid end to end, so a roll from 1 to their total falls into exactly one event's range.
 * GetMapEventsTotalWeights gives that total, GetMapEventTypeForWeight resolves a roll to an event,
 * and GetMapEventTypeWeightInterval gives one event's range.
 */
using UnityEngine;
using System.Collections.Generic;


public class WorldMapEdgeInfo
{
	string		nodeFromSku;
	string		nodeToSku;

	WorldMapEventType				mainMissionEvent;
	List<WorldMapEventType> 		sideMissionsEvents;
	List<WorldMapEventType>			mapEvents;

	/// <summary>
	/// Shared by every instance: each GetMapEventTypeWeightInterval call overwrites the array the
	/// previous caller was given.
	/// </summary>
	static int[]					weightInterval;
	/// <summary>
	/// Last roll against the map-event weights; Clear resets it to -1.
	/// </summary>
	int								diceMapEvents;
	
	string							hazardType;
	
	
	public WorldMapEdgeInfo()
	{
	}

	public List<WorldMapEventType> MapEvents		{ get { return mapEvents; } }
	public WorldMapEventType MainMissionEvent		{ get { return mainMissionEvent; } }
	public List<WorldMapEventType> SideMissionsEvents		{ get { return sideMissionsEvents; } }
	public string NodeFromSku		{ get { return nodeFromSku; } }
	public string NodeToSku			{ get { return nodeToSku; } }
	public int DiceMapEvents		{ get { return diceMapEvents; } set { diceMapEvents = value; } }
	public string HazardType		{ get { return hazardType; } }
	
	/// <summary>
	/// Clear runs first so any previously held events go back through ReturnWorldMapEventType
	/// before the new list references are stored.
	/// </summary>
	public void Setup(string _nodeFromSku, string _nodeToSku, List<WorldMapEventType> _mapEvents, WorldMapEventType _mainMissionEvent, List<WorldMapEventType> _sideMissionsEvents, string _hazardType)
	{
		Clear ();

		nodeFromSku = _nodeFromSku;
		nodeToSku = _nodeToSku;
		mapEvents = _mapEvents;
		mainMissionEvent = _mainMissionEvent;
		sideMissionsEvents = _sideMissionsEvents;
		hazardType = _hazardType;
	}

	public void Clear()
	{
		nodeFromSku = null;
		nodeToSku = null;

		if (mainMissionEvent!=null)
		{
			WorldMapEventType.ReturnWorldMapEventType (mainMissionEvent);
			mainMissionEvent = null;
		}

		int numItems;
		int i;

		if (sideMissionsEvents!=null)
		{
			numItems = sideMissionsEvents.Count;
			for (i=0 ; i<numItems ; ++i)
			{
				WorldMapEventType.ReturnWorldMapEventType (sideMissionsEvents[i]);
			}
			sideMissionsEvents = null;
		}

		if (mapEvents!=null)
		{
			numItems = mapEvents.Count;
			for (i=0 ; i<numItems ; ++i)
			{
				WorldMapEventType.ReturnWorldMapEventType (mapEvents[i]);
			}
			mapEvents = null;
		}

		// -1 means no map-event roll has been made for this edge yet.
		diceMapEvents = -1;
	}

	public int GetMapEventsTotalWeights()
	{
		WorldMapEventType		weightDesc;
		int						total = 0;

		if (mapEvents!=null)
		{
			int		numItems = mapEvents.Count;

			for (int i=0 ; i<numItems ; ++i)
			{
				weightDesc = mapEvents[i];
				total += weightDesc.Weight;
			}
		}
		return total;
	}

	/// <summary>
	/// Returns the first event whose running weight total reaches _weight. With weights 30, 50, 20
	/// and _weight 60, the totals are 30 (below 60) and then 80, so the second event is returned. A
	/// _weight of 0 or less returns the first event, and one above the total returns null.
	/// </summary>
	public WorldMapEventType GetMapEventTypeForWeight(int _weight)
	{
		WorldMapEventType			weightDesc = null;

		if (mapEvents!=null)
		{
			int		numItems = mapEvents.Count;
			int		i = 0;
			int		total = 0;

			while (i<numItems && weightDesc==null)
			{
				weightDesc = mapEvents[i];
				total += weightDesc.Weight;

				if (total<_weight)
				{
					i++;
					weightDesc = null;
				}
			}
		}
		return weightDesc;
	}

	public int[] GetMapEventTypeWeightInterval(int _mapEventTypeIndex)
	{
		if (weightInterval==null)
		{
			weightInterval = new int[2];
		}
		weightInterval[0] = 0;
		weightInterval[1] = 0;

		if (mapEvents!=null)
		{
			if (_mapEventTypeIndex<0 || _mapEventTypeIndex>=mapEvents.Count)
			{
				Debug.LogError("Index out of bounds");
			}
			else
			{
				WorldMapEventType		weightDesc;
				int		i =	0;

				for (i=0 ; i<_mapEventTypeIndex ; ++i)
				{
					weightDesc = mapEvents[i];
					weightInterval[0] += weightDesc.Weight;
				}
				weightInterval[1] = weightInterval[0] + mapEvents[_mapEventTypeIndex].Weight;
				// Makes the range inclusive on both ends. With weights 30, 50, index 1 gives [31,
				// 80]; an out-of-range index leaves [0, 0].
				weightInterval[0]++;
			}
		}
		return weightInterval;
	}
}
