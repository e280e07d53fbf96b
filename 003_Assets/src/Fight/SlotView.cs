/*
 * Slot on a ship that holds one room view. SetRoom parents and orients the room, with extra
 * rotations for defense and attack slots, and links it back through parentSlot and onDetach so
 * that either side can break the link. Damage, stun and burning go to the held room, impacts go
 * out as one reused ShipDamageImpact event, and IsValidRoom matches room data to the slot type. In
 * the editor it draws a context line at contextAngle and contextDistance, measured in screen
 * pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SlotView : MonoBehaviour, EventListener {
	
	public enum ESlotType {
		NONE,
		SPECIAL,
		DEFENSE,
		ATTACK,
	}
	[HideInInspector]
	public Collider selectionArea;
	[HideInInspector]
	public RoomView roomView;
	[HideInInspector]
	public Transform roomAnchor;
	[HideInInspector]
	public ShipView parentShip;
	public ESlotType slotType;
	/// <summary>
	/// One impact event object is reused for every SlotImpact, with its fields overwritten before
	/// each dispatch.
	/// </summary>
	private ShipDamageImpact sdi = new ShipDamageImpact();
	[Range(0,360)]
	public float contextAngle = 45;
	public  int contextDistance = 70;
	
	void Awake ()
	{
		// The slot's own transform is the anchor and is reset to unit scale.
		roomAnchor = transform;
		if (roomAnchor != null)
		{
			roomAnchor.localScale =	Vector3.one;
		}
		
		sdi.to = this;
	}
	void Start ()
	{
		
	}
	public void StartEvent()
	{
		SlotStart ss = new SlotStart();
		ss.slot = this;
		EventManager.Instance.DispatchEvent(ss);
	}
	void OnDestroy()
	{
		selectionArea = null;
		roomView = null;
		roomAnchor = null;
		parentShip = null;
		sdi = null;
	}
	public void SetRoom(RoomView room)
	{
		// Setting the same room again does nothing.
		if (room == roomView)
			return;
		
		// Any previous room is detached first, which unsubscribes and unparents it.
		DetachRoom();
		
		if (room != null && gameObject != null)
		{
			room.transform.parent = transform;
			
			if (roomAnchor != null)
			{
				room.transform.position = roomAnchor.position;
			}
			room.transform.rotation = gameObject.transform.rotation;
			// Defense and attack slots add a fixed local rotation after copying the slot's
			// rotation; other types keep the slot's rotation.
			if (slotType == ESlotType.DEFENSE)
			{
				room.transform.Rotate(new Vector3(0,90,90),Space.Self);
			}
			else if (slotType == ESlotType.ATTACK)
			{
				room.transform.Rotate(new Vector3(90,90,90),Space.Self);
			}
			
			roomView = room;
			// Lets the room break the link itself by raising onDetach.
			room.onDetach += this.DetachRoom;
			room.parentSlot = this;
		}
	}
	
	public void SetParentShip(ShipView ship)
	{
		parentShip = ship;
	}
	
	public void DetachRoom()
	{
		// Unity's implicit bool is also false for a destroyed room.
		if (roomView)
		{
			roomView.onDetach -= this.DetachRoom;
			// The room is unparented only if it is still under this slot, so a room already moved
			// elsewhere keeps its new parent.
			if (roomView.transform.parent == this.transform)
			{
				roomView.transform.parent  = null;
			}
			roomView = null;
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
	}
	
	public void SlotDamage(int baseDamage,float stun = 0,float burning = 0,int burningDamage = 0)
	{
		// With no room in the slot, damage and effects are dropped.
		if (roomView != null)
		{
			roomView.Damage(baseDamage);
			if (stun > 0)
			{
				roomView.Stun(stun);
			}
			if (burning > 0)
			{
				roomView.Burning(burning,burningDamage);
			}
		}
	}
	
	public void SlotImpact(Vector3 _position, Vector3 _normal, bool isFromShip, bool isCritical,bool hitShield = false)
	{
		sdi.position = _position;
		sdi.normal = _normal;
		sdi.isFromShip = isFromShip;
		sdi.isCritical = isCritical;
		sdi.hitShield = hitShield;
		
		EventManager.Instance.DispatchEvent(sdi);
	}
	
	public bool IsValidRoom(RoomData rd)
	{
		// Special rooms need a SPECIAL slot, and attack and defense categories need matching
		// slots; anything else is rejected.
		if ( (rd.IsSpecial() && slotType == ESlotType.SPECIAL) ||
			(rd.category == RoomData.ERoomCategory.ATTACK && slotType == ESlotType.ATTACK) ||
			(rd.category == RoomData.ERoomCategory.DEFENSE && slotType == ESlotType.DEFENSE) )
		{
			return true;
		}
		return false;
	}

	public void OnDrawGizmos()
	{
		Gizmos.color = new Color(0,0.9411765f,0.99215686f);
		
		float drawAngle = contextAngle;
		// Angles strictly between 85 and 95 are drawn as 85, so 90 becomes 85 and its tail goes
		// right.
		if (drawAngle > 85 && drawAngle < 95)
			drawAngle = 85;
		
		float angle = Mathf.Deg2Rad * drawAngle;
		
		// Offsets are applied in screen pixels, so the gizmo keeps its on-screen size at any zoom.
		Vector3 screenStart = Camera.current.WorldToScreenPoint(transform.position);
		screenStart.x += Mathf.Cos(angle)*contextDistance;
		screenStart.y += Mathf.Sin(angle)*contextDistance;
		
		Vector3 worldContextPosition = Camera.current.ScreenToWorldPoint(screenStart);
		Gizmos.DrawLine(transform.position,worldContextPosition);
		
		// The 70-pixel tail extends toward the side the angle points to.
		if (drawAngle < 90 || drawAngle > 270)//derecha
		{
			screenStart.x += 70;
			Vector3 worldLinePosition = Camera.current.ScreenToWorldPoint(screenStart);
			Gizmos.DrawLine(worldContextPosition,worldLinePosition);
		}
		else//izquierda
		{
			screenStart.x -= 70;
			Vector3 worldLinePosition = Camera.current.ScreenToWorldPoint(screenStart);
			Gizmos.DrawLine(worldContextPosition,worldLinePosition);
		}
	}
}
