/*
 * Room view that runs the base activation and then, for a support room whose delta has a positive
 * total shield, sends that amount as a ShieldEvent for the parent ship; other room types add
 * nothing.
 */
using UnityEngine;

public class SimpleRoomBehaviour : RoomView
{
	public override void Activate(DeltaState _deltaState)
	{
		
		base.Activate(_deltaState);
		RoomData.ERoomType type = model.roomData.type;
		switch (type)
		{
		case RoomData.ERoomType.SUPPORT:
			if (_deltaState.GetTotalShield() > 0)
			{
				ShieldEvent shieldEvent = new ShieldEvent();
				shieldEvent.ship = parentSlot.parentShip;
				shieldEvent.ammount = _deltaState.GetTotalShield();
				EventManager.Instance.DispatchEvent(shieldEvent);
			}
			break;
		default:
			break;
		}
	}

}
