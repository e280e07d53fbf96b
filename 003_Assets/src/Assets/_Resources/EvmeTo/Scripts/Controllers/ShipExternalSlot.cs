/*
 * An empty MonoBehaviour that marks an external ship slot.
 */
using UnityEngine;

public class ShipExternalSlot : MonoBehaviour 
{

	#region defines
	#endregion defines
	
	#region MonoBehaviour
	#endregion MonoBehaviour
}
