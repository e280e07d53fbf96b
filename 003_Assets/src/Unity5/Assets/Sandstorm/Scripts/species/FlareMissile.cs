/*
 * A pooled flare that trails a missile. SetMissile must be called before it moves: it records the
 * source transform and a travel time equal to the missile's travelTime divided by 2.5. Each Update
 * lerps from the source's current position toward the missile's halfway movement point by elapsed
 * time over that travel time. Once the missile reports a travel delta of 0.5 or more, the flare
 * snaps onto the missile instead. Explode cuts both links, spawns the explosion (from the
 * FightPool given to SetFightPool, or by Instantiate), plays the destroy sound and returns or
 * destroys itself.
 */
using UnityEngine;

public class FlareMissile : FightPoolObject 
{
	private Vector3 startPos;
	private Vector3 endPos;

	float deltaTime;
	float travelTime;

	public  Missile missile;

	Transform from;

	public GameObject explosionPrefab;

	public AudioClip onActivationSound;
	public AudioClip onDestroySound;

	public long owner;

	private FightPool fightPool;

	/// <summary>OnDestroy this instance.</summary>
	public override void OnDestroy() {

		missile = null;
		from = null;
		explosionPrefab = null;
		onActivationSound = null;
		onDestroySound = null;

		PoolDestroy();

		fightPool = null;

	}

	public override void PoolStart()
	{

		startPos = GetComponent<Transform>().position;
		deltaTime= 0.0f;

		if( onActivationSound != null )
		{
			InstanceManager.AudioManager.PlayClipAtPoint( onActivationSound, transform.position, 1.0f );
		}

	}

	public void SetFightPool( FightPool _fightPool )
	{
		fightPool = _fightPool;    
	}


	public void SetMissile( GameObject _from, Missile _missile )
	{

		this.missile = _missile;
		// A missile travelTime of 5 gives the flare 2 seconds to reach the halfway point; past
		// that, Vector3.Lerp clamps the ratio at 1.
		travelTime = this.missile.travelTime / 2.5f;

		from = _from.GetComponent<Transform>();

	}

	void Update () 
	{
	
		if( from != null )
		{

			if( missile != null )
			{

				deltaTime += Time.deltaTime;

				// From the missile's halfway point on, the flare sticks to the missile, and both
				// the lerp and the LookAt are skipped.
				if( missile.GetTravelDelta() >= 0.5f )
				{
					transform.position = missile.transform.position;
					return;
				}

				float ratio = deltaTime / travelTime;

				// The start point is resampled each frame so the path follows a moving source.
				startPos = from.position;
				endPos = missile.GetMovementPosition( 0.5f );

				Vector3 pos = Vector3.Lerp( startPos, endPos, ratio );
				transform.position = pos;

				transform.LookAt( missile.transform.position );

			}

		}
	}

	public override void PoolDestroy()	
	{
		gameObject.SetActive(false);

		// pool comes from FightPoolObject; without one, the object is destroyed instead of
		// recycled.
		if(pool!=null) {
			ReturnToPool();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void Explode()
	{

		// Clearing these first means Update stops moving the flare from this point on.
		from = null;
		missile = null;

		if( explosionPrefab != null )
		{

			if( fightPool != null )
			{

				// A pooled explosion needs an explicit PoolStart, while an instantiated one is
				// simply parented next to the flare.
				GameObject aux = fightPool.Get( explosionPrefab );

				aux.transform.position = transform.position;
				aux.transform.rotation = transform.rotation;

				PoolableParticle pp = aux.GetComponent<PoolableParticle>();

				if( pp != null )
				{
					pp.PoolStart();
				}

			}
			else
			{

				GameObject aux = Instantiate( explosionPrefab, transform.position, transform.rotation ) as GameObject;

				if( aux != null )
				{
					aux.transform.parent = transform.parent;
				}

			}

		}

		if( onDestroySound != null )
		{
			InstanceManager.AudioManager.PlayClipAtPoint( onDestroySound, transform.position, 1.0f );
		}

		PoolDestroy();

	}

}
