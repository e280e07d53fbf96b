/*
 * Drives the small "new content" badges in the UI. Each badge registers itself in a static list on
 * Start and unregisters on OnDestroy. LogicUpdate turns the badge's location into a yes/no answer
 * from the inventory, shop, tuning, fleet, mission and flow managers, then shows or hides the
 * badge's own GameObject. Static calls refresh every badge or only those of one location, and a
 * static availability table can switch whole locations off. UpdateTimers lets the inventory, shop
 * and tuning badge sources run their own LogicUpdate while their screens are flagged visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExclamationMarkController : MonoBehaviour
{		
	/// <summary>
	/// Picks the rule used in LogicUpdate. NOT_ASSIGNED badges never register and never evaluate
	/// themselves. CUSTOMIZATION_SKIN has no case in LogicUpdate, so it always evaluates to false.
	/// </summary>
	public enum ELocation
	{
		NOT_ASSIGNED,
		
		CITY_GO_TO_HANGAR_ICON,
		
		HANGAR_EDIT_SHIP_BUTTON,
		EDIT_ROOM_TAB_ATTACK,
		EDIT_ROOM_TAB_DEFENSE,
		EDIT_ROOM_ITEM,
		
		SHOP_MAIN_BUTTON,
		SHOP_TAB_ATTACK,
		SHOP_TAB_SUPPORT,
		SHOP_TAB_SHIP,
		SHOP_ITEM,

		DAILY_MISSIONS_MAJOR_UPDATE,	
		
		HANGAR_GO_TO_CITY_BUTTON,
		GO_TO_MAP_BUTTON,

		TUNNIN_ELEMENT,
		
		FLEET_MANAGEMENT_BUTTON,
		
		//customization
		CUSTOMIZATION_SKIN,
		CUSTOMIZATION_FRONT,
		CUSTOMIZATION_ENGINE,
		CUSTOMIZATION_BODY,
		CUSTOMIZATION_CABIN,
		CUSTOMIZATION_TAIL,
		CUSTOMIZATION_ITEM,

		ARENA_MAJOR_UPDATE,
	}
	
	public ELocation location;
	[HideInInspector]
	public string sku;
	
	/// <summary>
	/// Tracks the last active state set by SetIsVisible. Starting at true means the first false
	/// result deactivates the object, while a first true result changes nothing.
	/// </summary>
	bool isVisible = true;
	
	void Start()
	{
		isVisible = true;

		// Only badges with a real location join the shared list and compute their state at once;
		// unassigned ones keep whatever active state the scene gave them.
		if(this.location != ELocation.NOT_ASSIGNED)
		{
			AddListener(this);
			LogicUpdate();
		}
	}
	
	void OnDestroy()
	{
		// Unregistering stops static refreshes from reaching a destroyed instance. Hiding through
		// SetActive(false) does not call OnDestroy, so a hidden badge stays registered and a later
		// refresh can show it again.
		if(this.location != ELocation.NOT_ASSIGNED)
		{
			RemoveListener(this);
		}	
	}
	
	/// <summary>
	/// Starts from false, so missing user, inventory or mission data, or a location switched off in
	/// the availability table, leaves the badge hidden. The tutorial gate at the end overrides
	/// every case.
	/// </summary>
	void LogicUpdate()
	{
		bool value = false;
		UserData ud = InstanceManager.MyUserData;
		if (ud != null)
		{
			InventoryData inv = ud.inventoryData;
			ShopManager sm = InstanceManager.ShopManager;
			if(inv != null && ud.missionData != null)
			{
				ExclamationMark excShop = inv.exclamationMark;
				ExclamationMark excSM = sm.exclamationMark;
				
				if(LocationIsAvailable(this.location) == true)
				{
					switch(this.location)
					{
					case ELocation.CITY_GO_TO_HANGAR_ICON:
						// The hangar icon lights up for either new inventory items or a fleet
						// flagged as needing attention.
						value = excShop.HasNewItems() || InstanceManager.FleetManager.IsExclamationMarkNeeded();;
						break;
					case ELocation.HANGAR_EDIT_SHIP_BUTTON:
						value = excShop.HasNewItems();
						break;
					case ELocation.HANGAR_GO_TO_CITY_BUTTON:
						value = ud.missionData.NeedsMainMissionToBeOffered();
						break;
					case ELocation.GO_TO_MAP_BUTTON:
						value = ud.missionData.NeedsAnyMissionToBePresented();
						break;
					case ELocation.EDIT_ROOM_TAB_ATTACK:
						value = excShop.HasNewItemsOfCategory("attack");
						break;
					case ELocation.EDIT_ROOM_TAB_DEFENSE:
						value = excShop.HasNewItemsOfCategory("defense");
						break;
					case ELocation.EDIT_ROOM_ITEM:
						value = excShop.ShowNewItemExclamationMark(this.sku);
						break;
					case ELocation.SHOP_MAIN_BUTTON:
						value = excSM.HasNewItems();
						break;
					case ELocation.SHOP_TAB_ATTACK:
						value = excSM.HasNewItemsOfCategory("attack");
						break;
					case ELocation.SHOP_TAB_SUPPORT:
						// The support tab reads the "defense" category of the shop's marks.
						value = excSM.HasNewItemsOfCategory("defense");
						break;
					case ELocation.SHOP_TAB_SHIP:
						value = excSM.HasNewItemsOfCategory("ship");				
						break;
					case ELocation.SHOP_ITEM:
						value = excSM.ShowNewItemExclamationMark(this.sku);
						break;
						
					case ELocation.DAILY_MISSIONS_MAJOR_UPDATE:
						value = InstanceManager.DailyMissionsController.IsThereMajorUpdatePending;
						break;
					case ELocation.FLEET_MANAGEMENT_BUTTON:
						value = InstanceManager.FleetManager.IsExclamationMarkNeeded();
						break;
					case ELocation.CUSTOMIZATION_ITEM:
						value = InstanceManager.TuningManager.exclamationMark.HasNewItems();
						// HasNewItems looks at the whole tuning source, not this sku; the
						// IsDefault test then keeps the badge off for default parts.
						value &= !InstanceManager.TuningManager.IsDefault(sku);
						break;
					case ELocation.TUNNIN_ELEMENT:
						value = InstanceManager.TuningManager.exclamationMark.HasNewItems();
						break;
					case ELocation.CUSTOMIZATION_FRONT: 
						value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("front");
						break;
					case ELocation.CUSTOMIZATION_ENGINE: 
						value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("engine");
						break;
					case ELocation.CUSTOMIZATION_BODY: 
						value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("lateral");
						break;
					case ELocation.CUSTOMIZATION_CABIN: 
						value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("cabin");
						break;
					case ELocation.CUSTOMIZATION_TAIL: 
						value = InstanceManager.TuningManager.exclamationMark.HasNewItemsOfCategory("back");
						break;
					case ELocation.ARENA_MAJOR_UPDATE: 
						value = InstanceManager.FlowManager.IsFactionsWarsUnlocked() && !InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachFactionsWars);
						break;
					}
				}
			}
		}

		// Every badge stays hidden until the TeachInstallRoomBought tutorial has been played, and
		// while any tutorial is running, whatever the location result.
		if (!InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachInstallRoomBought) || InstanceManager.FlowManager.IsATutorialRunning())
		{
			value = false;
		}

		SetIsVisible(value); 

	}

	public void UpdateExclamationMark()
	{
		LogicUpdate();
	}
	
	public void SetIsVisible(bool value)
	{
		// Only a change toggles the GameObject, so repeated refreshes with the same result make no
		// SetActive calls.
		if(isVisible != value)
		{
			isVisible = value;
			this.gameObject.SetActive(isVisible);
		}
	}
	
	//////////////////////////////////
	//////STATIC   ///////////////////
	//////////////////////////////////
	
	static List<ExclamationMarkController> allExclamationMarkViews = new List<ExclamationMarkController>();


	/// <summary>
	/// The static list is shared by all badges; the Contains check keeps each controller in it at
	/// most once, so a second AddListener adds nothing.
	/// </summary>
	public static void AddListener(ExclamationMarkController controller)
	{
		if(allExclamationMarkViews.Contains(controller) == false)
		{
			allExclamationMarkViews.Add(controller);
		}
	}
	

	public static void RemoveListener(ExclamationMarkController controller)
	{
		if(allExclamationMarkViews.Contains(controller) == true)
		{
			allExclamationMarkViews.Remove(controller);
		}
	}
	
	
	public static void UpdateAllExclamationsMarkViews()
	{
		foreach(ExclamationMarkController excV in allExclamationMarkViews)
		{
			// Unity's overloaded null comparison also skips components destroyed while still
			// listed.
			if(excV != null)
			{
				excV.UpdateExclamationMark();
			}
		}
	}
	
	public static void UpdateLocationExclamationsMarkViews(ELocation location)
	{
		foreach(ExclamationMarkController excV in allExclamationMarkViews)
		{
			if(excV != null && excV.location == location)
			{
				excV.UpdateExclamationMark();
			}
		}
	}

	/// <summary>
	/// Screen flags read by UpdateTimers to choose which badge sources to tick.
	/// </summary>
	public static bool editShipIsVisible = false;
	public static bool shopIsVisible = false;
	public static bool tuningIsVisible = false;
	
	public static void UpdateTimers()
	{
		// Nothing is ticked while no badge is registered.
		if(allExclamationMarkViews.Count > 0)
		{
			// The inventory source ticks only with edit-ship up and shop down; with both flags
			// true only the shop source ticks.
			if (editShipIsVisible == true && shopIsVisible == false)
			{
				ExclamationMark excShop = InstanceManager.MyUserData.inventoryData.exclamationMark;
				if (excShop != null)
				{
					// trigger only whne hangar or shop is visible
					excShop.LogicUpdate();
				}
			}
			
			if (shopIsVisible == true)
			{
				ExclamationMark excSM = InstanceManager.ShopManager.exclamationMark;
				if (excSM != null)
				{
					excSM.LogicUpdate();
				}
			}
			if (tuningIsVisible == true)
			{
				ExclamationMark excTM = InstanceManager.TuningManager.exclamationMark;
				if (excTM != null)
				{
					excTM.LogicUpdate();
				}
			}
		}
	}
	
	// LOCATIONS 
	
	static Dictionary<ELocation, bool> locationsAvailability;
	
	/// <summary>
	/// Lazily creates the table. It starts empty, because SetAllLocationsAreAvailable(true) runs
	/// over no keys, and LocationIsAvailable treats any location without an entry as available.
	/// </summary>
	static Dictionary<ELocation, bool> GetLocationsAvailability()
	{
		if(locationsAvailability == null)
		{
			locationsAvailability = new Dictionary<ELocation, bool>();
			SetAllLocationsAreAvailable(true);
		}
		
		return locationsAvailability;
	}
	
	public static void ResetLocationsAvailability()
	{
		// Dropping the table makes every location available again on next access, without
		// refreshing any badge.
		locationsAvailability = null;
	}
	
	/// <summary>
	/// Only touches locations already in the table; on a fresh table
	/// SetAllLocationsAreAvailable(false) hides nothing. The keys are copied first because
	/// SetLocationIsAvailable writes into the dictionary during the loop.
	/// </summary>
	public static void SetAllLocationsAreAvailable(bool value)
	{
		Dictionary<ELocation, bool> locationsAvailability = GetLocationsAvailability();
				
		if(locationsAvailability != null)
		{
			foreach(ELocation key in new List<ELocation>(locationsAvailability.Keys))
			{
				SetLocationIsAvailable(key, value);
			}
		}
	}
	
	public static void SetLocationIsAvailable(ELocation location, bool value)
	{
		// Works only on a real change. Example: on a fresh table,
		// SetLocationIsAvailable(SHOP_ITEM, true) sees the default true and adds nothing.
		// SetLocationIsAvailable(SHOP_ITEM, false) adds the entry and refreshes every registered
		// badge, not just SHOP_ITEM ones.
		bool currentValue = LocationIsAvailable(location);
		if(currentValue != value)
		{
			Dictionary<ELocation, bool> locationsAvailability = GetLocationsAvailability();
			if(locationsAvailability != null)
			{
				if(locationsAvailability.ContainsKey(location) == true)
				{
					locationsAvailability[location] = value;	
				}
				else
				{
					locationsAvailability.Add(location, value);
				}
				
				ExclamationMarkController.UpdateAllExclamationsMarkViews();
			}
		}
	}
	
	public static bool LocationIsAvailable(ELocation location)
	{
		bool result = true;
		
		Dictionary<ELocation, bool> locationsAvailability = GetLocationsAvailability();
				
		if(locationsAvailability != null)
		{
			if(locationsAvailability.ContainsKey(location) == true)
			{
				result = locationsAvailability[location];
			}
		}
		
		return result;
	}
}
