/*
 * Holds the player's inventory in three ItemManager instances, for rooms, items and tuning, and
 * routes each call to one of them by EItemType. When a caller passes ANY, GetItemTypeFromSku
 * resolves the type from the sku's definition category. It only yields ROOM or UNKOWN, and UNKOWN
 * maps to no manager, so such calls read 0 or do nothing. LoadData and ToJSON use the keys "room",
 * "item" and "tuning". The room queries walk owned rooms, look each sku up in DefinitionsManager
 * and RulesManager, and can filter by a ship's requirements.
 */
using UnityEngine;

using System.Collections.Generic;
using SimpleJSON;


public class InventoryData
{
	/// <summary>
	/// AddAmount fires this whenever a manager exists for the type, even if that manager refused
	/// the change. _off is the requested delta, not the new total.
	/// </summary>
	public delegate void OnAmountAdded(InventoryData.EItemType type, string _sku, long _off, bool _notifyUI);


	// Item types
	public enum EItemType
	{
	  	ANY,
		ROOM,
		ITEM,
		TUNING,
		UNKOWN
	};
	
	private ItemManager roomsManager;
	private ItemManager itemsManager;
	private ItemManager tuningManager;

	/// <summary>
	/// Event is invoked after an amount is added
	/// </summary>
	public InventoryData.OnAmountAdded onAmountAdded;
	
	/// <summary>
	/// Class for control of the exclamation marks
	/// </summary>
	public ExclamationMark exclamationMark;

	/// <summary>
	/// Tuning is the only set-like manager, so each tuning sku can be held at most once.
	/// _canBeNegative is passed to all three managers.
	/// </summary>
	public InventoryData(bool _canBeNegative = false) {
		roomsManager = new ItemManager(false, _canBeNegative);
		itemsManager = new ItemManager(false, _canBeNegative);
		tuningManager = new ItemManager(true, _canBeNegative);
		exclamationMark = new ExclamationMark();
	}
	
	public void Clear() {
		roomsManager.Clear();
        itemsManager.Clear();
		tuningManager.Clear();
	}

	public void LoadData(JSONNode _data) {
		// Clearing first matters because ItemManager.LoadData adds loaded amounts onto what is
		// already held.
		Clear();
       
		Debug.Log(_data["room"].ToString());
		Debug.Log(_data["item"].ToString());
		
		// Load data
		roomsManager.LoadData(_data["room"]);
        // Only the item manager loads with pack checking, so each "roomPack" sku in the saved
        // items is opened once per unit during loading.
        itemsManager.LoadData(_data["item"], true);
		tuningManager.LoadData(_data["tuning"]);
	}
	
  	public JSONNode ToJSON()
	{
		JSONNode ret = new JSONClass();
		
		ret["room"] = roomsManager.ToJSON();
        ret["item"] = itemsManager.ToJSON();
		ret["tuning"] = tuningManager.ToJSON();
		
		return ret;
	}
	
	public long GetAmount(InventoryData.EItemType type, string _sku)
	{
		long ret = 0;
		
		if (type == EItemType.ANY)
			type = GetItemTypeFromSku(_sku);
		
		ItemManager itemManager = GetManagerFromType(type);
		
		if (itemManager != null)
		{
			ret = itemManager.GetAmount(_sku);
		}
		
		return ret;
	}
	
	public void AddAmount(InventoryData.EItemType type, string sku, long off, bool _notifyUI = true)
	{
		if (type == EItemType.ANY)
			type = GetItemTypeFromSku(sku);
		
		ItemManager itemManager = GetManagerFromType(type);
		
		if (itemManager != null)
		{
			itemManager.AddAmount(sku, off);
		
			// Notify listeners
			if(onAmountAdded != null) 
			{
				// _notifyUI is only forwarded to listeners; the inventory itself does not read it.
				onAmountAdded(type, sku, off, _notifyUI);
			}
		}
	}

	public void SetAmount(InventoryData.EItemType type, string sku, long amount)
	{
		if (type == EItemType.ANY)
			type = GetItemTypeFromSku(sku);
		
		ItemManager itemManager = GetManagerFromType(type);
		
		if (itemManager != null)
		{
			itemManager.SetAmount(sku, amount);
		}
	}

	public bool HasItem(EItemType type, string sku) {
		return GetAmount(type, sku) > 0;
	}

	public void AddTunningFromData(ShipData s) {
		//--------------------------------
		// Skin                          |
		//--------------------------------
		string tunningSku = s.GetSkin();
		if(!string.IsNullOrEmpty(tunningSku))
		{
			if(!HasItem(EItemType.TUNING, tunningSku))
			{
				AddAmount(EItemType.TUNING, tunningSku, 1, false);
			}
		}
		
		//--------------------------------
		// Tuning                        |
		//--------------------------------
		for(int i = 0; i < 5; ++i)
		{
			tunningSku = s.GetPartSku(i);
			if(!string.IsNullOrEmpty(tunningSku))
			{
				// Player already have this tuning?
				if(!HasItem(EItemType.TUNING, tunningSku))
				{
					AddAmount(EItemType.TUNING, tunningSku, 1, false);
				}
			}
		}
	}
	
	public Dictionary<string, long> GetItems(EItemType type)
	{
		ItemManager itemManager = GetManagerFromType(type);
		
		if (itemManager != null)
		{
			return itemManager.GetAllItems();
		}
        
        // An unknown type gives a fresh empty dictionary rather than null, so callers can iterate
        // the result directly.
        return new Dictionary<string, long>();
	}

	/// <summary>
	/// Gets the item type of the sku.
	/// </summary>
	/// <returns>The item type from sku.</returns>
	/// <param name="sku">Sku.</param>
	public EItemType GetItemTypeFromSku(string sku) 
	{
		EItemType type = InventoryData.EItemType.UNKOWN;
		string categoryName = DefinitionsManager.Instance.GetCategoryForSku(sku);

		// Any category outside these five room categories leaves the type as UNKOWN, which
		// GetManagerFromType maps to null.
		switch(categoryName)
		{
		case "attack":
		case "defense":
		case "special":
		case "drone":
		case "empty":
			type = EItemType.ROOM;
			break;
		}
		return type;
	}

	public ItemManager GetManagerFromType(EItemType type) {
		ItemManager itemManager = null;
		
		switch (type)
		{
		case EItemType.ITEM:
			itemManager = itemsManager;
			break;
		case EItemType.ROOM:
			itemManager = roomsManager;
			break;
		case EItemType.TUNING:
			itemManager = tuningManager;
			break;
		default:
			break;
		}
		
		return itemManager;
	}

	public string GetRoomItemCategory(string sku)
	{
		DefinitionNode roomItemDefinition;
		roomItemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", sku);
		return roomItemDefinition.Get("category"); 
	}

	public long GetNumRoomsOfCategory(RoomData.ERoomCategory category, ShipData ship)
	{
		long qy = 0;
		
		ItemManager itemManager = GetManagerFromType(EItemType.ROOM);

		if (itemManager != null)
		{
			Dictionary<string, long> rooms = itemManager.GetAllItems();
			
			if (rooms != null)
			{
				// One RoomData is created on the first match and reloaded with LoadSkuData for
				// later skus, so the loop builds at most one RoomData.
				RoomData room = null;
				RulesManager rm = RulesManager.Instance;
				DefinitionsManager dm = DefinitionsManager.Instance;
				DefinitionNode def;
				string sku;
				
				foreach (KeyValuePair<string, long> item in rooms)
				{
					if(item.Value > 0)
					{
						sku = item.Key;
						
						def = dm.GetDefinitionFromCategory("rooms", sku);
						
						if(def != null)
						{
							RoomData.ERoomCategory itemCategory = rm.Rooms_GetCategory(def);
							
							RoomData.ERoomType itemType = rm.Rooms_GetType(def);
							
							// EMPTY rooms are never counted, even in the requested category. With
							// no ship every owned unit counts; otherwise only skus whose RoomData
							// meets the ship's requirements count.
							if(itemCategory == category && itemType != RoomData.ERoomType.EMPTY)
							{
								if (ship == null)
								{
									qy += item.Value;
								}
								else
								{
									if (room == null)
									{
										room = RoomData.CreateRoomData(sku);
									}
									else
									{
										room.LoadSkuData(sku);
									}
									
									if (room.MeetsRequierements(ship))
									{
										qy += item.Value;
									}
								}
								
							}
						}
					}
				}
			}
		}
		
		return qy;
	}
	
	public long GetNumRoomsOfSku(string roomSku, ShipData ship)
	{
		long qy = 0;
		
		ItemManager itemManager = GetManagerFromType(EItemType.ROOM);
		
		if (itemManager != null)
		{
			Dictionary<string, long> rooms = itemManager.GetAllItems();
			
			if (rooms != null)
			{
				// The stored count is returned as is, but if a ship is given and the room fails
				// its requirements, the whole count becomes 0.
				if (rooms != null && rooms.ContainsKey(roomSku))
				{
					qy = rooms[roomSku];
					
					if (ship != null)
					{
						RoomData room = RoomData.CreateRoomData(roomSku);
						
						if (!room.MeetsRequierements(ship))
						{
							qy = 0;
						}
					}
				}
			}
		}
		
		return qy;
	}

	public long GetNumRoomsOfName(string name, ShipData ship)
	{
		long qy = 0;
		
		ItemManager itemManager = GetManagerFromType(EItemType.ROOM);

		if (itemManager != null)
		{
			Dictionary<string, long> rooms = itemManager.GetAllItems();

			if (rooms != null)
			{
				RoomData room = null;
				RulesManager rm = RulesManager.Instance;
				DefinitionsManager dm = DefinitionsManager.Instance;
				DefinitionNode def;
				string sku;
				
				foreach (KeyValuePair<string, long> item in rooms)
				{
					if(item.Value > 0)
					{
						sku = item.Key;
						
						def = dm.GetDefinitionFromCategory("rooms", sku);
						
						// This matches by the name from RulesManager, so the counts of several
						// skus that share one name add up together.
						if(def != null && rm.Rooms_GetName(def) == name)
						{
							if (ship == null)
							{
								qy += item.Value;
							}
							else
							{
								if (room == null)
								{
									room = RoomData.CreateRoomData(sku);
								}
								else
								{
									room.LoadSkuData(sku);
								}
								
								if (room.MeetsRequierements(ship))
								{
									qy += item.Value;
								}
							}
							
						}
					}
				}
			}
		}
		
		return qy;
	}

	public string GetRoomSkuWithHighestRatingsOfName(string name, ShipData ship)
	{
		string bestRoomSku = null;
		
		ItemManager itemManager = GetManagerFromType(EItemType.ROOM);

		if (itemManager != null)
		{
			Dictionary<string, long> rooms = itemManager.GetAllItems();
			
			if (rooms != null)
			{
				RoomData room = null;
				RulesManager rm = RulesManager.Instance;
				DefinitionsManager dm = DefinitionsManager.Instance;
				DefinitionNode def;
				string sku;
				// Because the rating starts at 0, a room rated 0 or below is never chosen, and the
				// method returns null when nothing qualifies.
				int rating = 0;
				
				foreach (KeyValuePair<string, long> item in rooms)
				{
					if(item.Value > 0)
					{
						sku = item.Key;
						
						def = dm.GetDefinitionFromCategory("rooms", sku);
						
						if(def != null && rm.Rooms_GetName(def) == name)
						{
							bool meetsRequierements;
							
							if (ship == null)
							{
								meetsRequierements = true;
							}
							else
							{
								if (room == null)
								{
									room = RoomData.CreateRoomData(sku);
								}
								else
								{
									room.LoadSkuData(sku);
								}
								
								meetsRequierements = room.MeetsRequierements(ship);
								
							}
							
							if (meetsRequierements)
							{
								int itemRating = rm.Rooms_GetRating(def);
											
								// The strict greater-than keeps the first sku found among equal
								// ratings, in dictionary order; for example, ratings 3, 5, 5 pick
								// the first 5.
								if (itemRating > rating)
								{
									rating = itemRating;
									bestRoomSku = sku;
								}
							}							
							
						}
					}
				}
			}
		}
			
		return bestRoomSku;
	}
}
