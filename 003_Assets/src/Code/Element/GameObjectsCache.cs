using UnityEngine;
using System.Collections.Generic;
using System.Collections;


// Cache of the major game objects
public class GameObjectsCache : MonoBehaviour
{
    public enum CacheId
    {
        NONE = 0,
        
        //Modelo no animado
        MY_SHIP = 1,
        
    }

    // Dictionary of references to indexed templates (bound to the local variables)
    private Dictionary<CacheId, GameObject> cache = new Dictionary<CacheId, GameObject>();
	private Dictionary<CacheId, bool> loading = new Dictionary<CacheId, bool>();
    // Dispatched event
    private ObjectRequested requestedEvent = new ObjectRequested();
	
	 //lastLoaded	
	private ShipData lastLoadedShip = null;

    // Dispatches the cached object, loading it first when missing or outdated
    public void RequestObject(CacheId id, bool forceReload = false)
    {
        // If no template has been previously created 
        if ((!cache.ContainsKey(id) || forceReload || OtherChecks(id)) && !(loading.ContainsKey(id) && loading[id]))
            Load(id);

        else if (!loading.ContainsKey(id) || !loading[id])
        {
            // The same event instance is reused, so its fields are overwritten on every dispatch.
            requestedEvent.id = id;
            requestedEvent.obj = cache[id];

            EventManager.Instance.DispatchEvent((CustomEvent) requestedEvent);
        }
    }

    private bool OtherChecks(CacheId id)
    {
        switch (id)
        {
			case CacheId.MY_SHIP:
			{ 
				if (lastLoadedShip == null || lastLoadedShip != InstanceManager.MyUserData.currentShip)
				{
					return true;
				}
				break;
			}
        }
		
		return false;
    }


    // Creates the templates asynchronously
    private void Load(CacheId id)
	{
		// Set before the coroutine starts so that repeated requests in the meantime are ignored.
		loading[id] = true;
		switch (id) 
		{
			case CacheId.MY_SHIP:
			{
				lastLoadedShip = InstanceManager.MyUserData.currentShip;
				StartCoroutine(LoadingShip(InstanceManager.MyUserData.currentShip));
				break;
			}
		}
	}
	
	IEnumerator LoadingShip(ShipData _ship)
	{
		// Defers the prefab creation by one frame.
		yield return null;

		ShipData ship = _ship; //we do this to avoid changing the player ship while we are doing this operation ...
		
		GameObject shipTemplate = ship.CreatePrefab(InstanceManager.RequestNetwork.i_uid);
		cache[CacheId.MY_SHIP] = shipTemplate;
		
		loading[CacheId.MY_SHIP] = false;
		// Loading is now false, so this dispatches. If currentShip changed meanwhile, it starts
		// another load instead.
		RequestObject(CacheId.MY_SHIP);
	}

    // Assign new games object to the identified place holder
    private void AssignNewObject(CacheId id, GameObject go)
    {
        if (cache[id] != null)
            Destroy(cache[id]);

        cache[id] = go;
    }


    // Correct the game objects parenting returning them to cache parent
    public void RecoverGameObjects()
    {
        // Reparents every cached object back under this cache's transform.
        foreach (KeyValuePair<CacheId, GameObject> it in cache)
            it.Value.transform.parent = transform;
    }
}
