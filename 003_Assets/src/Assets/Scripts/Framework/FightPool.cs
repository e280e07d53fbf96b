/*
 * Hands out pooled instances of fight prefabs, with one PoolGameObjects component added to this
 * object per prefab the first time that prefab is requested. New instances come from a
 * CreatorClass callback, which parents them under this transform and links any FightPoolObject
 * back to its pool. An EndFight event starts a coroutine that cleans every pool once per second,
 * and a StartFight event clears the flag so the loop stops at its next check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FightPool : MonoBehaviour, EventListener 
{
   	/// <summary>
   	/// Set on EndFight and cleared on StartFight; the cleaning coroutine reads it before each pass.
   	/// </summary>
   	bool continueCleaning;
 
    private Dictionary<GameObject, PoolGameObjects> pools = new Dictionary<GameObject, PoolGameObjects>();
    /// <summary>
    /// Holds one CreatorClass for each AddPrefab call, next to the pool whose create callback
    /// points at it.
    /// </summary>
    private List<CreatorClass> creators = new List<CreatorClass>();

    private class CreatorClass
    {
        public GameObject prefab;
        public Transform parent;
        public PoolGameObjects pool;
        
        public CreatorClass(GameObject _go, PoolGameObjects _pool, Transform _t)
        {
            prefab = _go;
            parent = _t;
            pool = _pool;
        }
        
        public GameObject CreateCallback()
        {
            GameObject go = GameObject.Instantiate(prefab) as GameObject;
        	// Instances are parented to the pool's own transform, which is the same transform
        	// CleanPools passes to FreeObjectsWithParent.
        	go.transform.parent = parent;
        	FightPoolObject fpo = go.GetComponent<FightPoolObject>();
            if(fpo!=null)
            {
        	    fpo.pool = pool;
            }
        	
            return go;
        }
    }
    
    void Awake()
    {
    }
    
    // Use this for initialization
    void Start ()
    {
    	EventManager.Instance.AddEventListener(EventManager.EventName.StartFight,this);
    	EventManager.Instance.AddEventListener(EventManager.EventName.EndFight,this);
    }
    
   
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
    	switch (type)
    	{
    		case EventManager.EventName.StartFight:
            {
           		StopCleaning();
            }break;
            case EventManager.EventName.EndFight:
            { 
            	StartCleaning();
            }break; 
    	}
    }
    
    public virtual void OnDestroy()
    {
    	if(EventManager.Instance!=null)
    	{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
    	}
    }
 
    public GameObject Get(GameObject prefab)
    {
        if(!pools.ContainsKey(prefab))
        {
            AddPrefab(prefab);
        }
        // AddPrefab has just run when the prefab was new, so the indexer cannot miss here.
        GameObject requestedObject=pools[prefab].GetFromPool();
        requestedObject.SetActive(true);
        return requestedObject;
    }
 
    public bool HasPrefab(GameObject go)
    {
        return pools.ContainsKey(go);
    }
    
    public void AddPrefab(GameObject objectToPool)
    {
        PoolGameObjects pool = gameObject.AddComponent<PoolGameObjects>();
        CreatorClass creator = new CreatorClass(objectToPool, pool, transform);
        creators.Add(creator);
        pool.SetCreateCallback(creator.CreateCallback);
        // Dictionary.Add throws on a prefab that is already present, so direct callers should
        // check HasPrefab first, as Get does.
        pools.Add(objectToPool, pool);
    }
    
    void StartCleaning()
    {
    	continueCleaning = true;
        StartCoroutine(CleanPools());
    }
    
    void StopCleaning()
    {
    	continueCleaning = false;
    }
 
    IEnumerator CleanPools()
    {
        // The loop also ends once every pool has been dropped, and after that only a later
        // EndFight starts it again.
        while(continueCleaning && pools.Count>0)
        {
            // Keys are collected and removed after the foreach, because removing from a dictionary
            // while enumerating it throws InvalidOperationException.
            List<GameObject> keysToRemove = new List<GameObject>();
            foreach(KeyValuePair<GameObject, PoolGameObjects> p in pools)
            {
                p.Value.FreeObjectsWithParent(transform);
                if(p.Value.GetCurrentSize() == 0)
                {
                    keysToRemove.Add(p.Key);
                }
            }
 
            foreach(GameObject go in keysToRemove)
            {
                pools.Remove(go);
            }
 
            keysToRemove.Clear();
 
            yield return new WaitForSeconds(1f);
        }
        yield return null;
    }
 
}
