/*
 * Event reporting an activated room view and its target game object.
 */
using UnityEngine;

public class RoomActivated : CustomEvent
{
	public RoomView room;
	public GameObject target;

	public RoomActivated()
	{
		type = EventManager.EventName.RoomActivated;
	}
}
