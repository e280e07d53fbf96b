/*
 * Finds the cheapest route between two PathNodes with a uniform-cost search. Each queue entry is a
 * whole path prefix keyed by its summed edge costs, so the first dequeued path that ends at the
 * goal is returned, with that sum as its cost. PriorityQueue re-sorts on every insert, so Dequeue
 * always takes the lowest priority.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class Pathfinding
{

	/// <summary>
	/// Returns an empty list and cost 0 when end cannot be reached. A node enters closed only when
	/// it is expanded, so neighbours already expanded are skipped. A node queued twice before its
	/// first expansion can still be dequeued and expanded again.
	/// </summary>
	static public List<PathNode> SearchPath(PathNode start, PathNode end, out float cost)
	{
		PriorityQueue<List<PathNode>> Queue = new PriorityQueue<List<PathNode>>( );
		List<PathNode> closed = new List<PathNode>();
		List<PathNode> s = new List<PathNode>();
		s.Add(start);
		Queue.Enqueue(0, s);

		while (Queue.size() > 0) 
		{
			float priority;
			
			List<PathNode> currentPath = Queue.Dequeue (out priority);
			PathNode currentNode = currentPath [currentPath.Count - 1];
			
			if (currentNode == end) 
			{
				cost = priority;
				return currentPath;
			}

			int count = currentNode.connections.Count;
			for (int i = 0; i < count; ++i) 
			{
				PathNode.SConnection conexToNode = currentNode.connections[i];
				bool found = false;
				
				int closedCount = closed.Count;
				for (int j = 0; j < closedCount; ++j) 
				{
					if (closed [j] == conexToNode.node) 
					{
						found = true;
						break;
					}
				}
				if( !found )
				{
					List<PathNode> ss = new List<PathNode>(currentPath);
					ss.Add(conexToNode.node);
					// Each new path is a copy of its prefix, so queued paths never share a list.
					// Example: a prefix costing 3 plus an edge of 2 is queued at 5.
					Queue.Enqueue(priority + conexToNode.val, ss);
				}
			}
			closed.Add (currentNode);
			
		}
		cost = 0;
		return new List<PathNode>();
	}
}

public class PriorityQueue<T>
{
	readonly List<PriorityQueueItem> _inner = new List<PriorityQueueItem>( );

	public void Enqueue( float priority, T item ) 
	{
		_inner.Add( new PriorityQueueItem( item, priority ) );
		// A full sort after each insert keeps the lowest priority at index 0. List.Sort is not
		// stable, so equal priorities may come out in any order.
		_inner.Sort( );
	}

	public T Dequeue( out float priority )
	{
		if ( _inner.Count > 0 ) 
		{
			var result = _inner[0];
			_inner.RemoveAt( 0 );
			priority = result._priority;
			return result._item;
		}

		priority = 0;
		return default(T);
	}
	
	public T GetAt( int index )
	{
		if ( index < _inner.Count) 
		{
			return _inner[index]._item;
		}
		
		return default(T);
	}
	
	public void Remove(T item)
	{
		for (int i = 0; i < _inner.Count; i++) 
		{
			T obj = _inner[i]._item;
			// Removes only the first item equal to the argument; nothing changes when none
			// matches.
			if( obj.Equals( item ) )
			{
				_inner.RemoveAt(i);
				return;
			}
		}
	}

	public int size()
	{
		return _inner.Count;
	}

	public void Clear()
	{
		_inner.Clear ();
	}

	class PriorityQueueItem : System.IComparable<PriorityQueueItem>
	{
		public readonly T _item;
		public readonly float _priority;

		public PriorityQueueItem( T obj, float priority ) 
		{
			_item = obj;
			_priority = priority;
		}

		public int CompareTo( PriorityQueueItem obj ) 
		{
			if ( _priority < obj._priority ) 
			{
				return -1;
			}
			if ( _priority > obj._priority ) 
			{
				return 1;
			}
			return 0;
		}
	}
}
