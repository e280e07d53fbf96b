/*
 * Defines the payload classes for events, each a subclass of CustomEvent. Every constructor stamps
 * the inherited type field with one EventManager.EventName value and fills the payload fields with
 * defaults (null, zero, false, an empty string or an enum's neutral member). A sender then sets
 * the payload fields it needs. A receiver can check type before casting to the matching class to
 * read them.
 */
using UnityEngine;


public class GameObjectDestroyed : CustomEvent
{
    public GameObjectDestroyed()
    {
        type = EventManager.EventName.GameObjectDestroyed;
        go = null;
    }

    public GameObject go;
}


public class ShipStartCrashing : CustomEvent
{
    public ShipStartCrashing()
    {
        type = EventManager.EventName.ShipStartCrashing;
        go = null;
    }

    public GameObject go;
}


public class NetError : CustomEvent
{
    public NetError()
    {
        type = EventManager.EventName.NetError;
        response_code = 0;
        error_msg = string.Empty;
        // A new NetError starts with response code 0, an empty message and isOutOfSync false until
        // the sender fills them in.
        isOutOfSync = false;
    }

    public int response_code;
    public string error_msg;

    public bool isOutOfSync;

}

public class ShipControllerStart : CustomEvent
{
    public ShipControllerStart()
    {
        // This class is tagged ShipBehaviourStart, not a name matching the class, so listeners
        // must subscribe under that name to receive it.
        type = EventManager.EventName.ShipBehaviourStart;
        ship = null;
    }

    public ShipController ship;
}

public class ShipStart : CustomEvent
{
    public ShipStart()
    {
        type = EventManager.EventName.ShipStart;
        ship = null;
    }

    public ShipView ship;
}

public class ShipRepaired : CustomEvent
{
    public ShipRepaired()
    {
        type = EventManager.EventName.ShipRepaired;
        ship = null;
    }

    public ShipData ship;
}

public class SlotStart : CustomEvent
{
    public SlotStart()
    {
        type = EventManager.EventName.SlotStart;
        slot = null;
    }

    public SlotView slot;
}

public class SlotSelected : CustomEvent
{
    public SlotSelected()
    {
        type = EventManager.EventName.SlotSelected;
        slot = null;
        // owner is a long that defaults to -1 until the sender assigns a value.
        owner = -1;
    }

    public SlotView slot;
    public long owner;
}

public class ObjectRequested : CustomEvent
{
    public ObjectRequested()
    {
        type = EventManager.EventName.ObjectRequested;
        obj = null;
        // The id stays CacheId.NONE unless the requester sets the cache id it wants.
        id = GameObjectsCache.CacheId.NONE;
    }

    public GameObject obj;
    public GameObjectsCache.CacheId id;
}

public class RoomButtonSelected : CustomEvent
{
    public RoomButtonSelected()
    {
        type = EventManager.EventName.RoomButtonSelected;
        room = null;
    }

    public RoomView room;
}

public class BattleSavedCommand : CustomEvent
{
    public BattleSavedCommand()
    {
        type = EventManager.EventName.BattleSavedCommand;
        savedRoom = null;
        savedTarget = null;
        // The saved target type defaults to UNDEFINED alongside null room and target.
        savedTargetType = RoomModel.ETargetType.UNDEFINED;
    }

    public RoomView savedRoom;
    public GameObject savedTarget;
    public RoomModel.ETargetType savedTargetType;
}

public class ShipDamageImpact : CustomEvent
{
    public ShipDamageImpact()
    {
        type = EventManager.EventName.ShipDamageImpact;
        isFromShip = false;
        isCritical = false;
        hitShield = false;
        // normal defaults to Vector3.one, which is (1,1,1) with length about 1.73, not a unit
        // vector; the SlotView field to is left at its default null.
        normal = Vector3.one;
        position = Vector3.zero;
    }

    public SlotView to;
    public bool isFromShip;
    public bool isCritical;
    public bool hitShield;
    public Vector3 normal;
    public Vector3 position;
}

public class DroneDamageImpact : CustomEvent
{
    public DroneDamageImpact()
    {
        type = EventManager.EventName.DroneDamageImpact;
        to = null;
        isCritical = false;
    }

    public DroneView to;   // юнит который получил урон
    public bool isCritical; // урон критический
}

public class ShowTarget : CustomEvent
{
    public ShowTarget()
    {
        type = EventManager.EventName.ShowTarget;
        target = null;
    }

    public GameObject target;
}

/// <summary>
/// Holds only the event tag; the subclasses assign it in their constructors.
/// </summary>
public class CustomEvent
{
    public EventManager.EventName type;
}
