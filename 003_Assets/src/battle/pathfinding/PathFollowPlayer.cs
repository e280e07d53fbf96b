/*
 * Moves its GameObject along a PathFollow's sampled nodes, frame by frame, in a coroutine. Play
 * resets speed and callbacks, places the object on the start node and calls Resume, which starts
 * CRPathing. Pause stops the coroutine, and Resume restarts it from the current node. Each frame
 * the coroutine spends a distance budget: it snaps across nodes it fully passes and steers toward
 * the next node with the rest. It fires onNodeAdvanced for each node reached and onPathDone at the
 * end.
 */
using UnityEngine;
using System.Collections;

public class PathFollowPlayer : MonoBehaviour
{
	public delegate void OnPathDone();
	public delegate void OnNodeAdvanced( int _currentNodeIndex );

	private OnPathDone onPathDone;
	private OnNodeAdvanced onNodeAdvanced;

	float speed = 1;

	/// <summary>
	/// Starts true so the first Resume starts the coroutine. Stop and Resume test it to keep at
	/// most one CRPathing running.
	/// </summary>
	bool isPaused = true;
    
	float maxSpeed;
	float acceleration;

	/// <summary>
	/// A value of +1 walks toward the last node, and -1 walks toward node 0.
	/// </summary>
	int increment = 1;

	PathFollow attachedPath;
	int currentNodeIndex;

    const float ROTATION_SPEED = 14.0f;

    Transform thisTransform;

	Vector3 velocity;

	void Awake( )
	{
		thisTransform = transform;
	}

	public bool AtEndOfPath {
		// Needs an attached path; Nodes is read on every call.
		get { return increment == 1 ? currentNodeIndex >= attachedPath.Nodes.Count - 1 : currentNodeIndex <= 0; }
	}

	public int GetCurrentNodeIndex( )
	{
		return currentNodeIndex;
	}

	public PathFollow GetPath( )
	{
		return attachedPath;
	}
	
	public int GetPercentCompleted( )
	{
		int lastIndex = attachedPath.Nodes.Count - 1;
		
		int currentIndex = ( increment == 1 ? currentNodeIndex : lastIndex - currentNodeIndex );
		
		// Example: with 50 nodes the last index is 49, and forward index 10 gives 20 percent after
		// integer truncation. A single-node path makes lastIndex 0, and the division throws.
		return ( currentIndex * 100 / lastIndex );
	}

	public float GetSpeed( )
	{
		return speed;
	}

	/// <summary>
	/// Speed moves toward _maxSpeed by _value per second and stops there. Call this after Play,
	/// because Play resets both values.
	/// </summary>
	public void SetAcceleration( float _value, float _maxSpeed )
	{
		acceleration = _value;
		maxSpeed = _maxSpeed;
	}
	
	public void Play( PathFollow _path, float _speed, int _startNodeIndex = 0, OnPathDone _onPathDone = null, OnNodeAdvanced _onNodeAdvanced = null )
	{
		speed = _speed;

		maxSpeed = _speed;
		acceleration = 0;

		velocity = Vector3.forward;
		// Stops before rebinding, so a coroutine from an earlier path does not keep running
		// alongside the new one.
		Stop( );


		onPathDone = _onPathDone;
		onNodeAdvanced = _onNodeAdvanced;

		// With no path, the callbacks are still replaced but the object stays stopped.
		if ( _path == null )
			return;
		
		attachedPath = _path;

		increment = 1;

		currentNodeIndex = _startNodeIndex;
		transform.position = attachedPath.Nodes[ currentNodeIndex ];

		Resume( );
	}
	
	void Stop( )
	{
		if ( !isPaused )
		{
			isPaused = true;
			StopAllCoroutines( );
		}
	}
	
	public void Pause( )
	{
		Stop( );
	}
	
	public void Resume( )
	{
		if ( isPaused )
		{
			isPaused = false;
			StartCoroutine( CRPathing( ) );
		}
	}

	/// <summary>
	/// A running coroutine picks this up on its next frame, since AtEndOfPath and every next-node
	/// lookup read increment.
	/// </summary>
	public void Reverse( )
	{
		increment *= -1;
	}
	
	public float GetTimeToFinishPath( )
	{
		float time = 0f;

		if ( attachedPath != null )
		{
			float length = attachedPath.Length;
			// Uses the current speed and the full path length, not the remaining part, and ignores
			// acceleration.
			time = length / speed;
		}

		return time;
	}

	float DistanceToNextNode()
	{
		// Returns zero at the end of the walking direction, which lets the catch-up loop stop.
		if ( ( increment == 1 && currentNodeIndex == attachedPath.Nodes.Count - 1 ) || ( increment == -1 && currentNodeIndex == 0 ) )
			return 0;

		return ( Vector3.Distance( thisTransform.position, attachedPath.Nodes[ currentNodeIndex + increment ] ) );
	}
	
	void AdvanceNode()
	{
		currentNodeIndex += increment;

		if ( onNodeAdvanced != null )
			onNodeAdvanced( currentNodeIndex );
	}
	
	IEnumerator CRPathing( )
	{
		//STARTUP
		// 1. position to starting node
		// 2. adjust rotation to next node's direction

		Vector3 _forward;

		// Turns in place toward the next node only when starting at node 0, and keeps turning
		// until within half a degree of the target.
		if ( currentNodeIndex == 0 )
		{
			_forward = attachedPath.Nodes[ currentNodeIndex + increment ] - thisTransform.position;
			Quaternion _rotationTarget = Quaternion.LookRotation( _forward );
			
			while ( Quaternion.Angle( thisTransform.rotation, _rotationTarget ) > 0.5f ) // Sphere. From 0.5 degrees in angle
			{
				thisTransform.rotation = Quaternion.Slerp( thisTransform.rotation, _rotationTarget, Time.deltaTime * ROTATION_SPEED );
				yield return null;
			}
		}
		
		//GO!
		while ( !AtEndOfPath )
		{
			float _distanceToTravel = speed * Time.deltaTime;
			float _distanceToNextNode = DistanceToNextNode( );

			// follow the path
			while ( _distanceToNextNode < _distanceToTravel && !AtEndOfPath )
			{
				_distanceToTravel -= _distanceToNextNode;

				//move to next node at full speed
				transform.position = attachedPath.Nodes[ currentNodeIndex + increment ];

				AdvanceNode( );

				_distanceToNextNode = DistanceToNextNode( );
			}

			if ( AtEndOfPath )
			{
				//move to the final point
				int _index = ( increment == 1 ? attachedPath.Nodes.Count - 1 : 0 );
				transform.position = attachedPath.Nodes[ _index ];
			}
			else
			{
				_forward = Vector3.Normalize( attachedPath.Nodes[ currentNodeIndex + increment ] - thisTransform.position );

				// Speed changes by acceleration per second and is capped at maxSpeed in the
				// direction of the acceleration.
				speed += acceleration * Time.deltaTime;
				if ( ( acceleration > 0 && speed > maxSpeed ) || ( acceleration < 0 && speed < maxSpeed ) )
				{
					speed = maxSpeed;
				}

				Vector3 desiredVelocity = _forward * speed;
				Vector3 steering = desiredVelocity - velocity;
				
				// Adding the full steering term makes velocity equal forward times speed for this
				// frame's move.
				velocity += steering;

				thisTransform.position += velocity * Time.deltaTime;

				// Normalized afterwards so LookRotation receives a direction; the next frame
				// rebuilds the full velocity anyway.
				velocity.Normalize( );

				if ( speed > 0.0f )
				{
					thisTransform.rotation = Quaternion.Slerp( thisTransform.rotation, Quaternion.LookRotation( velocity ), Time.deltaTime * ROTATION_SPEED );
				}
			}

			yield return null;
		}

		// Stop sets isPaused before onPathDone runs, so a Resume or Play from the callback passes
		// the paused check.
		Stop( );

		if ( onPathDone != null )
			onPathDone( );
		yield return null;
	}
}
