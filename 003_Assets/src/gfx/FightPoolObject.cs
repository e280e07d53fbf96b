/*
 * Base for pooled scene objects. PoolDestroy deactivates the object and hands it back to its pool;
 * without a pool it does nothing.
 */
using UnityEngine;

public class FightPoolObject : MonoBehaviour 
{
	[HideInInspector]
	public PoolGameObjects pool;
	
	public virtual void PoolStart()
	{
	}
	
	public virtual void PoolDestroy()
	{
		ReturnToPool();
	}
	
	public void ReturnToPool()
	{
		if(pool!=null)
		{
			gameObject.SetActive( false );
			pool.ReturnToPool( gameObject );
		}
	}

	public virtual void OnDestroy()
	{
	}
}
