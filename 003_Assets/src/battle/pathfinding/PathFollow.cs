/*
 * Builds a smoothed, sampled polyline from waypoint lists and answers distance queries over it.
 * Instances are pooled: the private constructor forces creation through GetPathFromWaypoints or
 * ClonePath, which reuse instances handed back with ReturnPath. The sampled points come from
 * MyUtils.CatmullRom at the chosen sample resolution. Length and the index lookups sum
 * straight-line distances between consecutive sampled nodes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PathFollow
{
	static Queue<PathFollow> pathsReady;

	List<Vector3> nodes;
	public List<Vector3> Nodes { get { return nodes; } private set { nodes = value; } }

	int sampleResolution = 10;
	public int SampleResolution {
		get { return sampleResolution; }
		// Clamped to 1..32; for example, 50 is stored as 32.
		set { sampleResolution = Mathf.Clamp( value, 1, 32 ); }
	}

	private PathFollow( ) { }

	static PathFollow GetPathReady()
	{
		PathFollow follow = null;
		
		if ( pathsReady != null && pathsReady.Count > 0 )
		{
			follow = pathsReady.Dequeue();
		}
		else
		{
			follow = new PathFollow( );
		}

		// Dropping the old nodes means a reused instance carries nothing over from its previous
		// use.
		follow.Clear( );

		return follow;
	}

	public static void ReturnPath( PathFollow _value )
	{
		if ( pathsReady == null )
			pathsReady = new Queue<PathFollow>( );

		// The Contains check keeps one path from being queued twice, which would hand the same
		// instance to two callers.
		if( !pathsReady.Contains( _value ) )
			pathsReady.Enqueue( _value );
	}
	
	public static PathFollow GetPathFromWaypoints( List<Vector3> _list, bool _reverse = false, int _sampleResolution = 10 )
	{
		PathFollow path = GetPathReady( );
		
		// Reverses the caller's list in place, so the caller sees it reversed afterwards.
		if ( _reverse )
			_list.Reverse( );

		// Must be set before SetPositions, because sampling reads the resolution.
		path.SampleResolution = _sampleResolution;

		path.SetPositions( _list );

		return path;
	}


	public static PathFollow ClonePath( PathFollow _path )
	{
		PathFollow path = GetPathReady( );
		
		path.Clone( _path );
		return path;
	}

	void Clear()
	{
		nodes = null;
	}

	void Clone( PathFollow _path )
	{
		sampleResolution = _path.SampleResolution;
		// Copies the node list so the clone and the source can change independently.
		nodes = new List<Vector3>( _path.Nodes );
	}
	
	public Vector3 GetNode( int _index )
	{
		return nodes[ _index ];
	}
	
	public Vector3 GetPositionPerpendicularToNodeIndex( int _index, float _distance )
	{
		// Clamps to the last segment, so the final node uses the direction of the segment that
		// ends at it. Needs at least two nodes.
		if ( _index >= nodes.Count - 1 ) _index = nodes.Count - 2;
		
		Vector3 currentPosition = GetNode( _index );
		Vector3 nextPosition = GetNode( _index + 1 );
		
		Vector3 toNextPosition = nextPosition - currentPosition;
		toNextPosition.Normalize( );
		
		// Crossing the direction with world up gives a horizontal vector at right angles to the
		// path; the sign of _distance picks the side.
		Vector3 perp = Vector3.Cross( toNextPosition, Vector3.up );
		perp *= _distance;
		
		return ( currentPosition + perp );
	}
	
	//PATH SETUP
	public void SetPositions( List<Vector3> _positions )
	{
		MyUtils.CatmullRom( _positions, out nodes, SampleResolution, true );
	}
	
	/// <summary>
	/// Sums segment lengths and returns the first index whose running length reaches the request.
	/// Returns -1 when there are no nodes or the request exceeds the full length. A request of 0 or
	/// less yields 1 when there are at least two nodes.
	/// </summary>
	public int GetNodeIndexForLength( float _lengthRequired )
	{
		int nodeIndex = -1;

		if ( nodes != null )
		{
			int count = nodes.Count;

			if ( count > 0 )
			{
				Vector3 current;
				Vector3 previous = nodes[0];
				
				float lengthOfPath = 0;
				
				for ( int i = 1; i < count && nodeIndex == -1; ++i )
				{
					current = nodes[i];
					lengthOfPath += Vector3.Distance( current, previous );
					previous = nodes[i];
					
					if ( lengthOfPath >= _lengthRequired )
						nodeIndex = i;
				}
			}
		}

		return nodeIndex;
	}
	
	public int GetNodeIndexForPercentLength( int _percentLength )
	{
		if ( _percentLength < 0 )
			_percentLength = 0;
		else if ( _percentLength > 100 )
			_percentLength = 100;
			
		float pathLength = Length;
		
		// Example: 25 percent of a 40 unit path searches for 10 units.
		float percentFloat = (float)_percentLength / 100f;
		float lengthOfSearch = pathLength * percentFloat;
		
		return GetNodeIndexForLength( lengthOfSearch );
	}
	
	float GetPathLength()
	{
		float pathLength = 0;

		if( Nodes != null && Nodes.Count >= 2 )
		{
			for ( int i = 0; i < Nodes.Count-1; ++i )
			{
				pathLength += Vector3.Distance( Nodes[i], Nodes[i+1] );
			}
		}
		
		return pathLength;
	}

	public float Length
	{
		get { return GetPathLength( ); }
	}
}
