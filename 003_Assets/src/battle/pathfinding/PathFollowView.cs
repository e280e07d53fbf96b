/*
 * Represents one drawn world-map edge between two map nodes, or a free path made only of
 * waypoints. GetWayPoints gathers its positions, and samples are supplied from outside through
 * SetSamples. PaintEdge lays the edge out once: a LineRenderer or a UITexture stretched between
 * the two node rims, an optional signal object at the midpoint, and a spacing pass over the
 * samples. SetAccess then switches material or UV range and color by access state. Setup must run
 * first, because the spacing and materials it stores are static and shared by all instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFollowView : MonoBehaviour
{
	public  List<WayPoint> middleWaypoints;
	public  WorldMapNodeView nodeFrom;
	public  WorldMapNodeView nodeTo;
	public  UITexture texture;

	private List<Vector3> samples;                            // Bezier samples + extrems
	private WorldMapManager.ENodeAccess access;
	private static Material edgeAccessibleMaterial;
	private static Material edgeInaccessibleMaterial;
	private bool edgeHasBeenPainted = false;
	private bool useLine = false;

	/// <summary>
	/// Static, so one spacing applies to all edges; only Setup sets it.
	/// </summary>
	private static float distanceBetweenPoints;
	private static Queue<Transform> edgePointsReady;
	
	public static string GetEdgePathSku( string _nodeFromSku, string _nodeToSku )
	{
		// GetNodeSkusFromPathSku splits on the same '-' character, so a node sku that itself
		// contains '-' splits into more than two parts.
		return _nodeFromSku+"-"+_nodeToSku;
	}

	public static string[] GetNodeSkusFromPathSku( string _pathSku )
	{
		return _pathSku.Split( '-' );
	}

	/// <summary>
	/// Must run before any PaintEdge, because painting reads the statics it fills.
	/// </summary>
	public static void Setup( Object _edgePointPrefab, Transform _parent, float _distanceBetweenPoints, Material _edgeAccessibleMaterial, Material _edgeInaccessibleMaterial )
	{
		distanceBetweenPoints = _distanceBetweenPoints;
		edgeAccessibleMaterial = _edgeAccessibleMaterial;
		edgeInaccessibleMaterial = _edgeInaccessibleMaterial;
	}

	void OnDestroy()
	{
		nodeFrom = null;
		nodeTo = null;
		middleWaypoints = null;
		// These fields are static, so destroying any one view clears the materials for all views
		// until Setup runs again.
		edgeAccessibleMaterial = null;
		edgeInaccessibleMaterial = null;
		texture = null;
	}

	public void Clear( )
	{
		ClearEdge( );
	}

	public string GetSku( )
	{
		// Falls back to the GameObject name unless both end nodes are set.
		string sku = gameObject.name;

		if ( IsAnEdgePath( ) )
		{
			sku = GetEdgePathSku( nodeFrom.GetNodeSku( ), nodeTo.GetNodeSku( ) );
		}

		return sku;
	}

	public bool IsAnEdgePath( )
	{
		return ( nodeFrom != null && nodeTo != null );
	}
	
	public List<Vector3> GetWayPoints( )
	{
		// The order is start node, then middle waypoints in list order, then end node; the end
		// nodes are added only for an edge path.
		List<Vector3> wayPoints = new List<Vector3>( );
		
		bool isAnEdgePath = IsAnEdgePath( );
		
		if ( isAnEdgePath )
		{
			wayPoints.Add( nodeFrom.GetPosition( ) );
		}
		
		int middleWaypointsCount = middleWaypoints.Count;
		for ( int i = 0; i < middleWaypointsCount; ++i )
		{
			WayPoint current = middleWaypoints[ i ];
			
			wayPoints.Add( current.transform.position );
		}
		
		if ( isAnEdgePath )
		{
			wayPoints.Add( nodeTo.GetPosition( ) );
		}
		
		return wayPoints;
	}

	void ClearEdge( )
	{
		edgeHasBeenPainted = false;
		samples = null;
		// Resetting access to None makes the next SetAccess with any other value repaint.
		access = WorldMapManager.ENodeAccess.None;
	}

	public bool HasBeenPainted( )
	{
		return edgeHasBeenPainted;
	}
	
	public void PaintEdge( WorldMapManager.ENodeAccess _access, GameObject _signalGO )
	{
		// Runs once until ClearEdge resets the flag. Without samples it does nothing, not even
		// SetAccess.
		if ( samples != null && !edgeHasBeenPainted )
		{
			edgeHasBeenPainted = true;

			int samplesCount = samples.Count;

			// Drawing needs at least two samples; with fewer, only SetAccess runs.
			if ( samplesCount > 1 )
			{
				//EDGE RE/DRAW START
				LineRenderer line = null;
				if ( useLine )
				{
					line = gameObject.AddComponent<LineRenderer>();
					if (texture != null)
						texture.enabled = false;
				}

				if ( texture != null || line != null )
				{
					if ( line != null )
					{
						line.material = edgeAccessibleMaterial;		//single sample parameters
						line.SetWidth( 0.01f, 0.01f );				//yes, both
						line.SetVertexCount( 2 );
					}


					Vector3 previous = samples[ 0 ];
					Vector3 last = samples[ samplesCount - 1 ];
					
					// reduce radius
					float radiusFrom = nodeFrom.GetNodeRadius();
					float radiusTo = nodeTo.GetNodeRadius();
					Vector3 distanceVector = last - previous;
					float distance = distanceVector.magnitude - radiusTo;
					last = previous + Vector3.ClampMagnitude(distanceVector, distance);
					previous += Vector3.ClampMagnitude(distanceVector, radiusFrom);
					
					if ( line != null )
					{
						line.SetPosition( 0, previous );			//first sample
						line.SetPosition( 1, last );				//last sample

						line.useWorldSpace = false;
					}
					
					//TILED TEXTURE START
					distanceVector = last - previous;
					distance = distanceVector.magnitude;
					if ( texture != null )
					{
						// The width is the shortened length truncated to whole units; the height
						// is fixed at 3.
						texture.width  = (int)distance;
						texture.height = 3;

						// Vector2.Angle gives an unsigned angle from the -x axis; the sign of the
						// cross product's z sets the direction of the z rotation.
						float angle = Vector2.Angle( -Vector3.right, distanceVector );
						angle *= Mathf.Sign( Vector3.Cross( -Vector3.right, distanceVector ).z );

						Transform textureTransform = texture.transform;
						textureTransform.localPosition = previous;
						textureTransform.localRotation = Quaternion.Euler( new Vector3( 0, 0, angle ) );
					}
					//TILED TEXTURE END

					//SIGNALS POSITION START
					if ( _signalGO != null )
					{
						Vector3 lineCenter = previous + Vector3.ClampMagnitude( distanceVector, distance / 2f );
						// Midpoint of the shortened segment, with z forced to -6 before it is used
						// as a local position.
						lineCenter.z = -6f;
						
						Transform _signalTransform = _signalGO.transform;
						
						_signalTransform.parent = transform;
						_signalTransform.localPosition = lineCenter;
					
						UIDragScrollView uiScroll = _signalGO.GetComponent<UIDragScrollView>();
						// Adds a UIDragScrollView only when the signal has none.
						if ( uiScroll == null )
							_signalGO.AddComponent<UIDragScrollView>();
					}
					//SIGNALS POSITION END
				}

				//POINTS START
				
				//busco el largo del path que me queda
				float len = 0;
				// This is the full polyline length over all samples, not the shortened straight
				// segment.
				for ( int i = 0; i < samplesCount - 1; ++i )
				{
					len += Vector3.Distance( samples[ i ], samples[ i + 1 ] );
				}
				
				float distanceBetweenCurrent = distanceBetweenPoints;
				// Rounds the segment count up and spreads len evenly. Example: len 10 with spacing
				// 3 gives 4 segments of 2.5 each.
				int segments = (int)(len / distanceBetweenCurrent);
				if ( len % distanceBetweenCurrent > 0 )
					segments++;
				
				distanceBetweenCurrent = len / segments;
				Vector3 from = samples[ 0 ];

				float distance2;
				float aux = distanceBetweenCurrent;
				
				int index = 1;
				// Walks the samples, excluding the last one, placing a point every
				// distanceBetweenCurrent. When the next sample is farther than the remaining gap
				// aux, from steps that gap toward it and aux resets. Otherwise aux shrinks by that
				// distance and the walk moves to the next sample.
				while ( index < samplesCount - 1 )
				{
					distance2 = Vector3.Distance( samples[ index ], from );

					if ( distance2 > aux )
					{
						from -= samples[ index ];
						from.Normalize();
						from *= distance2 - aux;
						from += samples[ index ];
		
						aux = distanceBetweenCurrent;
					}
					else
					{
						aux -= distance2;
						from = samples[ index ];
						++index;
					}
				}
				//POINTS END
			}

			// Repaint
			SetAccess( _access );
		}
	}
	
	public void SetAccess( WorldMapManager.ENodeAccess _value )
	{
		// Nothing changes when the value equals the current state.
		if ( access != _value )
		{
			access = _value;

			if ( useLine )
			{
				LineRenderer line = gameObject.GetComponent<LineRenderer>();
				if ( line != null )
				{		
					if ( _value == WorldMapManager.ENodeAccess.Accessible || _value == WorldMapManager.ENodeAccess.Selected )
					{
						line.material = edgeAccessibleMaterial;
					}
					else
					{
						line.material = edgeInaccessibleMaterial;
						float distance = ( samples[ 0 ] - samples[ samples.Count - 1 ] ).magnitude / 20f;
						line.material.mainTextureScale = new Vector2( distance, 1f );
					}
					
					line.material.color = WorldMap2DSetAccessView.GetColorForAccess( _value );
				}
			}
			else
			{
				if ( texture != null )
				{
					if ( _value == WorldMapManager.ENodeAccess.Accessible || _value == WorldMapManager.ENodeAccess.Selected )
					{
						texture.uvRect = new Rect( 0, 0, 0.5f, 1 );
					}
					else
					{
						// For blocked states the UV width is the straight sample length divided by
						// 20, so 60 units gives 3; accessible and selected states use a fixed
						// width of 0.5. Both branches need samples to be set.
						float distance = ( samples[ 0 ] - samples[ samples.Count - 1 ] ).magnitude / 20f;
						texture.uvRect = new Rect( 0, 0, distance, 1 );
					}
					
					texture.color = WorldMap2DSetAccessView.GetColorForAccess( _value );
				}
			}
		}
	}

	public void SetIsUnlocked( bool _value )
	{
		gameObject.SetActive( _value );
	}

	public bool HasSamples( )
	{
		return ( samples != null );
	}

	public void SetSamples( List<Vector3> _value )
	{
		samples = _value;
	}

	public void SetAsClickable( bool _value )
	{
		Transform pathRoot = transform;
		int count = pathRoot.childCount;
		// Visits only direct children; colliders deeper in the hierarchy are left unchanged.
		for( int c = 0; c < count; c++ )
		{
			Transform tr = pathRoot.GetChild( c );
			if( tr != null )
			{
				Collider col = tr.GetComponent<Collider>( );
				if( col != null )
				{
					col.enabled = _value;
				}
			}
		}
	}

	public void SetInvertDirection(bool invert)
	{
	}
}
