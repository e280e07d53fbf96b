/*
 * Controls one room slot marker in edit mode. It shows or hides its assigned room button and
 * pointer according to the room inventory category, and tints the pointer with the button's back
 * colour. A category event sets isValid and visibility for the slot. Each frame it also turns the
 * button's encourage-upgrade effect on or off according to whether the next upgrade is affordable.
 * The next-upgrade definition and its price transaction are cached and rebuilt only when the
 * assigned room definition changes.
 */
using UnityEngine;

public class EditShipSlot : MonoBehaviour, EventListener
{
	public int slotIndex = -1;
	
	public int roomIndex = -1;
	
	public RoomData.ERoomCategory category;
	
	public RoomButton asignedButton;
	
	public bool isValid;
	
	public GameObject buttonRoot;
	
	public GameObject pointer;
	
	public GameObject defensePointer;
	
	/// <summary>
	/// Upgrade cache, valid only while encourageUpgradeCurrentDef is the assigned room's
	/// definition.
	/// </summary>
	private Transaction encourageUpgradePriceTransaction;
	
	private DefinitionNode encourageUpgradeCurrentDef;
	
	private DefinitionNode encourageUpgradeNextDef;
	
	private void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomsInventoryCategory, this, false);
	}

	private void Start()
	{
		UIWidget component = this.pointer.GetComponent<UIWidget>();
		if (component != null && this.asignedButton != null)
		{
			component.color = this.asignedButton.GetBackColor();
		}
	}

	private void OnDestroy()
	{
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomsInventoryCategory, this);
		}
		this.asignedButton = null;
		this.buttonRoot = null;
		this.pointer = null;
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.RoomsInventoryCategory:
		{
			RoomsInventoryCategory roomsInventoryCategory = ev as RoomsInventoryCategory;
			// A slot matching the chosen category shows its button and pointer; any other slot
			// hides them and is marked invalid. The flip is applied either way.
			if (this.category == roomsInventoryCategory.selectedCategory)
			{
				this.isValid = true;
				if (this.asignedButton != null)
				{
					this.asignedButton.gameObject.SetActive(true);
				}

				if (this.pointer != null)
				{
					this.pointer.gameObject.SetActive(true);
				}
			}
			else
			{
				this.isValid = false;
				if (this.asignedButton != null)
				{
					this.asignedButton.gameObject.SetActive(false);
				}

				if (this.pointer != null)
				{
					this.pointer.gameObject.SetActive(false);
				}
			}
			if (this.asignedButton != null)
			{
				this.asignedButton.SetFlip(roomsInventoryCategory.flipped);
			}
			break;
		}
		}
		// The pointer colour is refreshed for every event received.
		this.UpdateColor();
	}

	public void SetCategory(RoomData.ERoomCategory cat)
	{
		this.category = cat;
		// Attack slots follow one unit above their target. Defense slots follow one unit below,
		// move the pointer under defensePointer, and mirror the button root by negating its local
		// position. Each DEFENSE call negates that position again.
		switch (this.category)
		{
		case RoomData.ERoomCategory.ATTACK:
		{
			Follow3D follow3D = base.GetComponent<Follow3D>();
			if (follow3D != null)
			{
				follow3D.offset = Vector3.up * 1f;
			}
			break;
		}
		case RoomData.ERoomCategory.DEFENSE:
		{
			Follow3D follow3D = base.GetComponent<Follow3D>();
			if (follow3D != null)
			{
				follow3D.offset = Vector3.down * 1f;
			}
			this.pointer.transform.parent = this.defensePointer.transform;
			this.pointer.transform.localPosition = Vector3.zero;
			this.pointer.transform.localRotation = Quaternion.Euler(Vector3.zero);
			this.buttonRoot.transform.localPosition = -this.buttonRoot.transform.localPosition;
			break;
		}
		}
	}

	public void SetAssignedRoombutton(RoomButton rb)
	{
		this.asignedButton = rb;
		this.UpdateColor();
	}

	public void UpdateColor()
	{
		if (this.asignedButton != null)
		{
			UIWidget component = this.pointer.GetComponent<UIWidget>();
			if (component != null)
			{
				component.color = this.asignedButton.GetBackColor();
			}
		}
	}

	private void Update()
	{
		this.EncourageUpgrade_Update();
	}

	private void EncourageUpgrade_Update()
	{
		if (this.asignedButton != null)
		{
			if (this.asignedButton.data != null && !this.asignedButton.data.IsEmpty())
			{
				// The effect is judged only for a non-empty room in EDIT_NORMAL view with no
				// tutorial running. Otherwise any playing effect is stopped.
				if (this.asignedButton.currentViewMode == RoomButton.EButtonViewMode.EDIT_NORMAL && InstanceManager.FlowManager != null && !InstanceManager.FlowManager.IsATutorialRunning())
				{
					bool flag = false;
					RulesManager rulesManager = RulesManager.Instance;
					if (rulesManager != null)
					{
						// Compares by reference, so the cache is rebuilt when the assigned
						// definition object changes. An empty next-upgrade sku leaves the next
						// definition null, so the effect stays off.
						if (this.encourageUpgradeCurrentDef == null || (object)this.encourageUpgradeCurrentDef != (object)this.asignedButton.data.definition)
						{
							this.encourageUpgradePriceTransaction = null;
							this.encourageUpgradeNextDef = null;
							this.encourageUpgradeCurrentDef = this.asignedButton.data.definition;
							string text = rulesManager.Rooms_GetNextUpgradeSku(rulesManager.GetSku(this.encourageUpgradeCurrentDef));
							if (!string.IsNullOrEmpty(text))
							{
								this.encourageUpgradeNextDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", text);
							}
						}
						if (this.encourageUpgradeNextDef != null && this.encourageUpgradePriceTransaction == null)
						{
							// Built once per next definition. Premium conversion is disallowed, so
							// only the resources the player holds decide affordability.
							this.encourageUpgradePriceTransaction = rulesManager.Rooms_GetUpgradeToTransaction(this.encourageUpgradeNextDef);
							this.encourageUpgradePriceTransaction.IsConversionWithPCAllowed = false;
						}
						if (this.encourageUpgradePriceTransaction != null)
						{
							flag = this.encourageUpgradePriceTransaction.HasEnoughResources();
						}
					}
					bool encourageUpgrade_IsEffectOn = this.asignedButton.EncourageUpgrade_IsEffectOn;
					// Plays or stops the effect only when the wanted state differs from the
					// current one, instead of restarting it every frame.
					if (flag != encourageUpgrade_IsEffectOn)
					{
						if (flag)
						{
							this.asignedButton.EncourageUpgrade_PlayEffect();
						}
						else
						{
							this.asignedButton.EncourageUpgrade_StopEffect();
						}
					}
				}
				else if (this.asignedButton.EncourageUpgrade_IsEffectOn)
				{
					this.asignedButton.EncourageUpgrade_StopEffect();
				}
			}
		}
	}
}
