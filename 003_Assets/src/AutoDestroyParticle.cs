/*
 * Destroys its own GameObject once the attached ParticleSystem stops being alive, checked each
 * frame.
 */
using UnityEngine;

public class AutoDestroyParticle : MonoBehaviour 
{
	private ParticleSystem ps;


	private void Start() {
		if(ps == null) {
			ps = GetComponent<ParticleSystem>();
		}
	}

	private void LateUpdate() {
		if(ps != null) {
			if(!ps.IsAlive()) {
				Destroy(gameObject);
			}
		}
	}


}
