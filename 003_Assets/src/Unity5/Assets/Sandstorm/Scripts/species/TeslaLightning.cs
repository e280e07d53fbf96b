/*
 * Draws a flickering lightning bolt on a LineRenderer in this object's local space, from its
 * origin to the point given to SetTarget. UpdateLine places numMidPoints anchors along the
 * straight path, bowed along the displacement direction by a sine curve. It then fills each span
 * between anchors with randomly jittered points. Update fades the colour's alpha from 1 to 0 over
 * duration and rebuilds the bolt every updateLineRatio seconds; when the time runs out, it returns
 * the bolt to the pool or destroys it. With test set, the bolt keeps retargeting to targetTest and
 * never fades or expires.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TeslaLightning : FightPoolObject 
{

	public LineRenderer line;
	
	private Vector3 startPosition;
	private Vector3 endPosition;
	private Vector3 vectorDisplacement;
	
	public float stepSize = 0.5f;
	public float amplitude = 0.5f;
	
	public float duration = 10.0f;
	private float currentDuration;
	
	public int numMidPoints = 2;
	public float displacementSize = 5.0f;
	
	List<Vector3> midPoints = new List<Vector3>();
	
	public bool test;
	public Vector3 targetTest = new Vector3();
	public Vector3 displacementTest = Vector3.one;
	
	public Color lightColor;
	
	public float updateLineRatio = 0.05f;
	private float lineRatio;
	
	void Start ()
	{
		test = false;
	}

	
	public override void PoolStart()
	{
		
		currentDuration = duration;
		
		GetComponent<Renderer>().material.SetColor( "_Color", Color.white );
		
		// Zero makes the first Update rebuild the line immediately.
		lineRatio = 0.0f;
		
	}
	
	public void SetTarget( Vector3 _position, Vector3 _displace )
	{
		// The target is stored relative to this transform, and the start is the local origin.
		endPosition = transform.InverseTransformPoint( _position );
		startPosition = Vector3.zero;
		vectorDisplacement = _displace;
	}
	
	private void UpdateLine()
	{
		
		vectorDisplacement.Normalize();
		
		midPoints.Clear();
		
		midPoints.Add( startPosition );
		
		Vector3 diff = endPosition - startPosition;
		
		for( int i = 0 ; i < numMidPoints ; i++ )
		{
			// With numMidPoints 2, t is 1/3 and 2/3. Each anchor is pushed
			// displacementSize·sin(πt), about 4.33 for size 5, while the ends stay at zero offset.
			float t = (float)(i+ 1) / (float)(numMidPoints + 1);
			Vector3 midPoint = startPosition + diff * t;
			Vector3 displacement = vectorDisplacement * (displacementSize * Mathf.Sin(t * Mathf.PI));
			midPoint = midPoint + displacement;
			
			midPoints.Add(midPoint);
		}
		
		midPoints.Add(endPosition );
		
		
		// Example: length 10 with stepSize 0.5 gives 20 steps; over 3 spans that is 20/3 = 6 per
		// span in integer division, so 6·3+1 = 19 vertices. A bolt shorter than stepSize times the
		// span count gives 0 per span and a single vertex.
		int pointsBetween = (int)((endPosition - startPosition).magnitude / stepSize) / (midPoints.Count - 1);
		int totalPoints = pointsBetween * (midPoints.Count - 1) + 1;
		
		line.SetVertexCount(totalPoints);
		
		Vector3 randomVector = Vector3.zero;
		
		for( int i = 0; i < midPoints.Count - 1 ; i++ )
		{
			Vector3 origin = midPoints[ i ];
			Vector3 end = midPoints[ i + 1 ];
			Vector3 segment = end - origin;
			
			// Neighbouring spans share their boundary vertex: index pointsBetween·(i+1) is the end
			// of span i and the start of span i+1.
			line.SetPosition( (pointsBetween * i), origin );
			
			for( int j = 1; j < pointsBetween; j++ )
			{
				
				Vector3 increment = origin + segment * ((float)j / (float)pointsBetween);
				
				randomVector.x = UnityEngine.Random.Range( -amplitude, amplitude );
				randomVector.y = UnityEngine.Random.Range( -amplitude, amplitude );
				randomVector.z = UnityEngine.Random.Range( -amplitude, amplitude );
				
				line.SetPosition( (pointsBetween * i ) + j ,increment + randomVector );
				
			}
			
			line.SetPosition( pointsBetween * ( i + 1 ), end );
			
		}
		
		line.SetPosition( totalPoints - 1, endPosition );

	}

	void Update () 
	{
		
		currentDuration -= Time.deltaTime;
		
		// With duration 10, after 2.5 seconds alpha is 0.75; it goes negative after the duration
		// runs out.
		float alpha = currentDuration / duration;

		lineRatio -= Time.deltaTime;
		
		if( lineRatio <= 0.0f )
		{
			UpdateLine();
			lineRatio = updateLineRatio;
		}

		Color c = lightColor;
		c.a = alpha;
		
		if( test == false )
		{
			GetComponent<Renderer>().material.SetColor("_Color", c );
		}
		else
		{
			SetTarget( targetTest, displacementTest );
		}
		
		// Expiry is skipped in test mode, so a test bolt stays alive.
		if( test == false && currentDuration <= 0.0f )
		{
			
			if(pool!=null) 
			{
				PoolDestroy();
			}
			else
			{
				Destroy(gameObject);
			}

		}
		
	}

}
