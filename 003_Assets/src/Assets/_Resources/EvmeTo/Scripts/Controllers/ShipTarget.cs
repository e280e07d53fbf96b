/*
 * Passes damage from a target object to its ship's controller, found through the owner id of the
 * ShipView on the parent transform.
 */
using UnityEngine;

public class ShipTarget : MonoBehaviour 
{
	private ShipController controller = null;

	[HideInInspector]
	public long owner = -1;

	void Start()
	{
		// If the parent has no ShipView, owner stays −1.
		ShipView shipView = transform.parent.GetComponent<ShipView>();
		if (shipView != null) 
		{
			owner = shipView.model.owner;
		}
	}
	
	void Update () 
	{
	}

	public ShipController GetController()
	{
		// Lookup is cached once found and retried while still null.
		if (controller == null && InstanceManager.CurrentSceneManager != null)
		{
			controller = InstanceManager.CurrentSceneManager.GetShipById(owner);
		}
		return controller;
	}

	public void Damage(int damageDone)
	{
		if (controller == null) 
		{
			controller = GetController();
		}
		if (controller != null)
		{
			// Damage reaches the controller as a negative health change.
			controller.OnChangeHealth(-damageDone);
		}
	}
}
