/*
 * Pools GameObjects inside a MonoBehaviour. New objects come from a callback, which must be set
 * with SetCreateCallback before GetFromPool is called on an empty pool. Items move between the
 * free list and the lent list, and FreeObjectsWithParent destroys idle items under a given parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PoolGameObjects : MonoBehaviour
{
    public delegate GameObject CreateCallback();
    
    private CreateCallback createCallback;
    private List<GameObject> free = new List<GameObject>();
    private List<GameObject> notFree = new List<GameObject>();

    public void SetCreateCallback(CreateCallback c)
    {
        createCallback = c;
    }

    public int GetCurrentSize()
    {
        return free.Count + notFree.Count;
    }

    public int GetFreeCount()
    {
        return free.Count;
    }

    public GameObject GetFromPool()
    {
        if (free.Count > 0)
        {
            GameObject item = free[0];
            free.RemoveAt(0);
            notFree.Add(item);
            return item;
        }
        else
        {
            GameObject item = createCallback();
            notFree.Add(item);
            return item;
        }
    }

    public void ReturnToPool(GameObject item)
    {
        if (notFree.Contains(item) == true)
        {
            notFree.Remove(item);
            free.Add(item);
        }
    }

    public void FreeObjectsWithParent(Transform parent)
    {
        // Walks backward so that RemoveAt does not shift entries not yet visited; lent objects are
        // left untouched.
        for (int i = free.Count - 1; i >= 0; --i)
        {
            if (free[i].transform.parent == parent)
            {
                Destroy(free[i]);
                free.RemoveAt(i);
            }
        }
    }
}
