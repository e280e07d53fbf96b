using UnityEngine;

/// <summary>
/// Pooled particle effect that replays its ParticleSystem on each PoolStart and, once finished,
/// returns to its pool, or is destroyed without one.
/// </summary>
public class PoolableParticle : FightPoolObject {

	private ParticleSystem ps;


	private void Start() {
		if(ps == null) {
			ps = GetComponent<ParticleSystem>();
		}
	}

	public override void PoolStart() {

		if(ps == null) {
			ps = GetComponent<ParticleSystem>();
		}

		if(ps != null)
		{
			ps.Play();
		}
		
	}

	private void LateUpdate() {
		if(ps != null) {
			if(!ps.IsAlive()) {
				if(pool != null){
					PoolDestroy();
				} else {
					Destroy(gameObject);
				}
			}
		}
	}


}
