/*
 * Each LateUpdate, while fleet management is enabled, hides the linked ship view when its ship
 * belongs to the local user and its sku is exploring; every other ship view stays shown.
 */
using UnityEngine;

public class ShipViewParent : MonoBehaviour
{
	public ShipView shipView;

	
	void LateUpdate ()
	{
		if (InstanceManager.Config.UseFleetManagement ())
		{
			if (shipView != null)
			{
				ShipModel ship = shipView.model;
				if (ship != null && ship.owner == InstanceManager.RequestNetwork.i_uid && ship.shipData != null && !string.IsNullOrEmpty (ship.shipData.sku))
					shipView.gameObject.SetActive (!InstanceManager.FleetManager.IsShipExploring(ship.shipData.sku));
				else
					shipView.gameObject.SetActive (true);
			}
		}
	}
}
