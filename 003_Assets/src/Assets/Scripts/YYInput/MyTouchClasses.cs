/*
 * Holds plain data records for touch input: where and when a finger's touch began, a one-finger
 * touch snapshot, and a two-finger pinch snapshot, plus one static pool of touch records shared
 * across the program. Each CopyTo writes every field onto an existing instance rather than
 * creating one.
 */
using UnityEngine;

public class MyTouchClasses 
{

	public static Pool<MyTouch> touchPool = new Pool<MyTouch>();

	public class MyFingerInfo 
	{
		public Vector2 startPosition;
		public float startTime;
		public bool checkSwipe;
		public bool ngui = false;
	}
	
	public class MyTouch
	{
		public int fingerId;
		public TouchPhase phase;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float time;
		
		/// <summary>
		/// Overwrites all five fields of obj, which must not be null.
		/// </summary>
		public void CopyTo(MyTouch obj) 
		{
			obj.fingerId = fingerId;
			obj.phase = phase;
			obj.position = position;
			obj.deltaPosition = deltaPosition;
			obj.time = time;
		}
	}


	public class MyPinch 
	{
		public int fingerId_1;
		public TouchPhase fingerPhase_1;
		public Vector2 position_1;
		public Vector2 position_delta_1;
		
		public int fingerId_2;
		public TouchPhase fingerPhase_2;
		public Vector2 position_2;
		public Vector2 position_delta_2;
		
		public Vector2 middlePos;
		
		/// <summary>
		/// middlePos is copied as stored, not recomputed from the two finger positions.
		/// </summary>
		public void CopyTo(MyPinch obj)
		{
			obj.fingerId_1 = fingerId_1;
			obj.fingerPhase_1 = fingerPhase_1;
			obj.position_1 = position_1;
			obj.position_delta_1 = position_delta_1;
			obj.fingerId_2 = fingerId_2;
			obj.fingerPhase_2 = fingerPhase_2;
			obj.position_2 = position_2;
			obj.position_delta_2 = position_delta_2;
			obj.middlePos = middlePos;
		}
	}


}
