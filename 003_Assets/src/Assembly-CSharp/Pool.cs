/*
 * Keeps a generic pool that hands out reused instances from a free list. When that list is empty
 * it creates new ones with the parameterless constructor, and it tracks lent items in a second
 * list until they are returned, with both operations serialized by a lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pool<T> where T : new()
{
    private List<T> free = new List<T>();
    private List<T> notFree = new List<T>();
    readonly UnityEngine.Object locker = new UnityEngine.Object();

    public int GetCurrentSize()
    {
        return free.Count + notFree.Count;
    }

    public int GetFreeCount()
    {
        return free.Count;
    }

    public T GetFromPool()
    {
        lock (locker)
        {
            if (free.Count > 0)
            {
                T item = free[0];
                free.RemoveAt(0);
                notFree.Add(item);
                return item;
            }
            else
            {
                T item = new T();
                notFree.Add(item);
                return item;
            }
        }
    }

    public void ReturnToPool(T item)
    {
        lock (locker)
        {
            // Items this pool did not lend are ignored, so returning the same item twice has no
            // further effect.
            if (notFree.Contains(item) == true)
            {
                notFree.Remove(item);
                free.Add(item);
            }
        }
    }
}
