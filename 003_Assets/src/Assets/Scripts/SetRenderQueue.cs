/*
 * Sets render queues on this renderer's materials by index, once on Awake.
 */
using UnityEngine;

[AddComponentMenu("Rendering/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour {

	[SerializeField]
	protected int[] m_queues = new int[1];
	
	protected void Awake() {
		Material[] materials = this.GetComponent<Renderer>().materials;
		// Stops at the shorter array, so extra materials or extra queue values are ignored.
		for( int i = 0; i < materials.Length && i < m_queues.Length; i++ ) {
			materials[i].renderQueue = m_queues[i];
		}
	}
}
