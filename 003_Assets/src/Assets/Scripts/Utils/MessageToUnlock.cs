/*
 * Shows a timed tooltip explaining why a locked control can't be used. The component sits on a
 * child of the locked control and listens for clicks on its own BoxCollider, which is enabled only
 * while the parent's collider is disabled. A click picks a text ID from customMessage, spawns
 * messageToUnlockPrefab as a child showing that text, and Update deletes it after seconds. A
 * static reference keeps one message on screen across all instances.
 */
using UnityEngine;

public class MessageToUnlock : MonoBehaviour 
{
	public string tid;
	public ECustomMessages customMessage = ECustomMessages.DEFAULT;
	public bool showMessageEnabled = true;
	public float seconds =  3.5f;
	public GameObject messageToUnlockPrefab;
	/// <summary>
	/// Owner of the message currently on screen, shared by every instance.
	/// </summary>
	private static GameObject currentMessageGO;
	/// <summary>
	/// Counts down from seconds once a message is shown; 0 or less means idle.
	/// </summary>
	private float timer;
	
	public enum ECustomMessages
	{
		DEFAULT,
		SHOP,
		PROFILE,
		ARENA,
		TAVERN,
		SHIP_LOCKED,
		HANGAR_SHIP_CUSTOMIZATION,
		HANGAR_SHIP_UPGRADE,
		HANGAR_SHIP_MANAGE,
		FLEET_MANAGEMENT,
		FLEET_MANAGEMENT_EXPLORATION,
		FACTIONS_WARS,
	}
	
	void Awake()
	{
		// Adding an UIEventListener to allow ShowMessage all over the child collider/game objs
		this.gameObject.AddComponent<UIEventListener>();
		UIEventListener.Get(this.gameObject).onClick	+= ShowMessage; // -> Register; We're using delegates to avoid casting problems
		
		// When this object has no BoxCollider, a trigger copy of the parent's BoxCollider is
		// added, offset by this object's local position so both cover the same area. In that case
		// the parent must have a BoxCollider. The copy is enabled only while the parent's collider
		// is off, so clicks reach this object only while the control is locked.
		BoxCollider myCollider = transform.GetComponent<Collider>() as BoxCollider;
		if (myCollider == null)
		{
			myCollider = this.gameObject.AddComponent<BoxCollider>() as BoxCollider;
			myCollider.isTrigger = true;

			BoxCollider refCollider = transform.parent.GetComponent<Collider>() as BoxCollider;
			myCollider.center = refCollider.center - transform.localPosition;
			myCollider.size = refCollider.size;
			SetEnabled(!refCollider.enabled);
		}
		else 
		{
			SetEnabled(true);
		}
	}
	
	void OnDestroy()
	{
		// Same here, to unbind the delegate
		UIEventListener.Get(this.gameObject).onClick	-= ShowMessage; // -> Unregister; We're using delegates to avoid casting problems
	}
	
	void Update()
	{
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			if (timer <= 0)
			{
				// Deletes the spawned message once the countdown crosses zero.
				NGUITools.DestroyAllChildren(this.gameObject.transform);
			}
		}
	}
	
	public static void RemovePreviousMessage()
	{
		if (currentMessageGO != null)
		{
			// Clears the message under the last owner so a new click replaces it instead of
			// stacking.
			NGUITools.DestroyAllChildren(currentMessageGO.transform);
			currentMessageGO = null;
		}
	}
	
	public void SetEnabled(bool enabled)
	{
		BoxCollider myCollider = transform.GetComponent<BoxCollider>();
		if (myCollider != null)
		{
			myCollider.enabled = enabled;
		}
	}
	
	public void ShowMessage(GameObject go)
	{
		// Check if feature is enabled, if not return.
		if (!showMessageEnabled)
		{
			return;
		}

		BoxCollider refCollider = transform.parent.GetComponent<Collider>() as BoxCollider;
		// An enabled parent collider means the control is usable, so no lock message is shown.
		if (refCollider != null && refCollider.enabled)
		{
			return;
		}
		
		//show the message to explain the user that the mission must be done first.
		SSString messageRequired = populate(customMessage);
		
		// A null result (tutorial running, or fleet management off for HANGAR_SHIP_MANAGE) shows
		// nothing.
		if (messageRequired == null)
		{
			//do nothing
		}
		else 
		{
			RemovePreviousMessage();
			currentMessageGO = this.gameObject;
			GameObject go1 = NGUITools.AddChild(this.gameObject, messageToUnlockPrefab);
			go1.GetComponentInChildren<UILabel>().ssString = messageRequired;
			timer = seconds;
		}
	}
	
	/// <summary>
	/// Builds the message text; the tid field is the default, and each case may override it, with
	/// later checks in a case overriding earlier ones.
	/// </summary>
	private SSString populate(ECustomMessages customMessage)
	{
		FlowManager flowManager = InstanceManager.FlowManager;
		if (flowManager.IsATutorialRunning())
		{
			return null;
		}
		
		// Any non-DEFAULT message always lasts 3.5 seconds, so a custom seconds value only holds
		// for DEFAULT.
		if (customMessage != ECustomMessages.DEFAULT) 
			seconds = 3.5f;
		
		SSString ssString = SSString.GetSSString();
		ssString.Tid = tid;
		
		switch (customMessage)
		{
			case ECustomMessages.DEFAULT:
				ssString.Tid = tid;
				break;
			case ECustomMessages.ARENA:
				ssString.Tid = "TID_TOOLTIP_ARENA_UNLOCK_CONDITION";
				break;
			case ECustomMessages.TAVERN:
				ssString.Tid = "TID_TOOLTIP_TAVERN_UNLOCK_CONDITION";
				break;
			case ECustomMessages.SHOP:
			case ECustomMessages.PROFILE:
				ssString.Tid = "TID_TOOLTIP_SHOP_PROFILE_UNLOCK_CONDITION";
				break;
			case ECustomMessages.SHIP_LOCKED:
				ssString.Tid = "TID_TOOLTIP_COMING_SOON";
				NewHangarUI hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
				if (hangar != null)
				{	
					string shipSku = hangar.GetShipSelectedSku();
					string itemSku = RulesManager.Instance.GetItemSkuFromShipSku(shipSku);
					DefinitionNode itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
					// Only a mission requirement replaces "coming soon", with the chapter order
					// and the mission's order within that chapter as parameters 0 and 1.
					if ("mission".Equals(RulesManager.Instance.GetRequirementType(itemDefinition)))
					{
						//we've got a mission
						string paramSku = RulesManager.Instance.GetRequirementParam(itemDefinition);
						RulesManager.ChapterOrderData cod = RulesManager.Instance.GetMissionChapterOrderData(paramSku);	
						ssString.Tid = "TID_TOOLTIP_SHIP_UNLOCK_CONDITION";
						ssString.SetUParamText(0, "" + cod.ChapterOrder);
						ssString.SetUParamText(1, "" + cod.MissionOrderInChapter);
					}
				}
				break;
			case ECustomMessages.HANGAR_SHIP_UPGRADE:
				ssString.Tid = "TID_TOOLTIP_CUSTOMIZATION_UNLOCK_CONDITION";
				
				if (InstanceManager.Config.UseFleetManagement())
				{
					hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
					if (hangar != null && hangar.GetCurrentShip() != null && InstanceManager.FleetManager.IsShipExploring(hangar.GetCurrentShip().sku))
					{
						ssString.Tid = "TID_FLEET_TOOLTIP_UPGRADE";
					}
				}
				
				// Max level is checked last, so it wins over the fleet exploring text.
				ShipData shipData = InstanceManager.MyUserData.currentShip;
				if (shipData.level == shipData.GetMaxLevel())
				{
					ssString.Tid = "TID_UPGRADE_MAX_LVL";
				}
				break;
			case ECustomMessages.HANGAR_SHIP_CUSTOMIZATION:
				if (!InstanceManager.Config.UseTunning())
				{
					ssString.Tid = "TID_TOOLTIP_COMING_SOON";
				}
				else if (!InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip))
				{
					ssString.Tid = "TID_TOOLTIP_CUSTOMIZATION_UNLOCK_CONDITION";
				}
				else
				{
					ssString.Tid = "TID_TOOLTIP_CUSTOMIZATION_UNLOCK_UPGRADE_CONDITION";
				}
				
				// An exploring ship overrides whichever customization text was chosen above.
				if (InstanceManager.Config.UseFleetManagement())
				{
					hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
					if (hangar != null && hangar.GetCurrentShip() != null && InstanceManager.FleetManager.IsShipExploring(hangar.GetCurrentShip().sku))
					{
						ssString.Tid = "TID_FLEET_TOOLTIP_MANAGE";
					}
				}
				break;
			case ECustomMessages.HANGAR_SHIP_MANAGE:
				// With fleet management on but the ship not exploring, the text stays the tid
				// field.
				if (InstanceManager.Config.UseFleetManagement())
				{
					hangar = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;
					if (hangar != null && hangar.GetCurrentShip() != null && InstanceManager.FleetManager.IsShipExploring(hangar.GetCurrentShip().sku))
					{
						ssString.Tid = "TID_FLEET_TOOLTIP_MANAGE";
					}
				}
				else
				{
					return null;
				}
				break;
			case ECustomMessages.FLEET_MANAGEMENT:
				ssString.Tid = "TID_FLEET_TOOLTIP_EXPLORE";
				break;
			case ECustomMessages.FLEET_MANAGEMENT_EXPLORATION:
				ssString.Tid = "TID_FLEET_TOOLTIP_NOTAVAILABLE";
				break;
			case ECustomMessages.FACTIONS_WARS:
				string defaultFactionSku = RulesManager.Instance.FactionSettings_GetUnlockFactionWars();
				
				// An empty faction wars setting leaves the text as the tid field.
				if (!string.IsNullOrEmpty(defaultFactionSku))
				{
					RulesManager.ChapterOrderData cod = RulesManager.Instance.GetMissionChapterOrderData(defaultFactionSku);	
					ssString.Tid = "TID_TOOLTIP_SHIP_UNLOCK_CONDITION";
					ssString.SetUParamText(0, "" + cod.ChapterOrder);
					ssString.SetUParamText(1, "" + cod.MissionOrderInChapter);
				}
				
				break;
		}
		
		return ssString;
	}
}
