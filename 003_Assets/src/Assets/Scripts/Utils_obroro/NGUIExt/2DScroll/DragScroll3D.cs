/*
 * Moves this camera object in response to drags reported by a SceneTouchController. Each drag step
 * adds a world-space offset to destinationPosition, and Update eases the transform toward it.
 * Start subscribes to the controller's touch events. A new touch, disabling the component, or a
 * call to CancelMove resets the destination to the current position, so any remaining glide stops.
 * EDragAxis picks which two world axes the drag drives, and clampDestination optionally keeps
 * those axes within minPosition and maxPosition.
 */
using UnityEngine;



////////////////////////////////////////////////////////////////////////////////////////
//This script has to be used with SceneTouchController component.
////////////////////////////////////////////////////////////////////////////////////////
public class DragScroll3D : MonoBehaviour 
{
	public enum EDragAxis
	{
		XY = 0,
		XZ,
		ZY
	}
	
	[HideInInspector]
	public Vector3 destinationPosition = Vector3.zero;

	public float speed = 5;

	public bool clampDestination = false;

	public EDragAxis axis;
	
	public Vector3 minPosition = Vector3.zero;
	
	public Vector3 maxPosition = Vector3.zero;
	
	private SceneTouchController controller;
	
	private void Start()
	{
		controller = FindObjectOfType(typeof(SceneTouchController)) as SceneTouchController;
		
		if (controller != null)
		{
			controller.onTouchBegan += OnTouchBegan;
			controller.onTouchMove += OnTouchMove;
		}
		else
			Debug.LogError("No Scene Touch controller");

		CancelMove();
	}
	
	private void OnDisable()
	{
		CancelMove();
	}
	
	private void OnTouchMove(int id, Vector2 pos, Vector2 deltaPos)
	{
		// Both screen points are projected at the same depth, far minus near clip distance. Their
		// difference is the world offset for the finger's pixel delta, with the sign reversed.
		float distance = GetComponent<Camera>().farClipPlane - GetComponent<Camera>().nearClipPlane;
		Vector3 oldPositionWorld = GetComponent<Camera>().ScreenToWorldPoint(new Vector3(deltaPos.x, deltaPos.y, distance));
		Vector3 newPositionWorld = GetComponent<Camera>().ScreenToWorldPoint(new Vector3(0, 0, distance));
		
		oldPositionWorld = newPositionWorld - oldPositionWorld;
		
		switch (axis)
		{
		case EDragAxis.XY:
			destinationPosition.x +=  oldPositionWorld.x;
			destinationPosition.y +=  oldPositionWorld.y;
			break;
		// On this axis the vertical component of the offset drives world z instead of y.
		case EDragAxis.XZ:
			destinationPosition.x +=  oldPositionWorld.x;
			destinationPosition.z +=  oldPositionWorld.y;
			break;	
		case EDragAxis.ZY:
			destinationPosition.z +=  oldPositionWorld.x;
			destinationPosition.y +=  oldPositionWorld.y;
			break;
		}
		
		
	}
	
	
	private void OnTouchBegan(int id, Vector2 pos)
	{
		CancelMove();
	}
	
	private void Update()
	{
		if (clampDestination)
			ClampDestination();
		
		// Lerping by deltaTime times speed covers a fixed fraction of the remaining gap each
		// frame. For example, speed 5 at 0.02 s per frame moves 10% of the way.
		transform.position = Vector3.Lerp(transform.position,destinationPosition, Time.deltaTime * speed);
	}
	
	public void CancelMove()
	{
		destinationPosition = transform.position;
	}
	
	public void ClampDestination()
	{
		switch (axis)
		{
		case EDragAxis.XY:
			destinationPosition.x = Mathf.Clamp(destinationPosition.x,minPosition.x, maxPosition.x);
	 		destinationPosition.y = Mathf.Clamp(destinationPosition.y,minPosition.y, maxPosition.y);
			break;
		case EDragAxis.XZ:
			destinationPosition.x = Mathf.Clamp(destinationPosition.x,minPosition.x, maxPosition.x);
	 		destinationPosition.z = Mathf.Clamp(destinationPosition.z,minPosition.z, maxPosition.z);
			break;	
		case EDragAxis.ZY:
			destinationPosition.y = Mathf.Clamp(destinationPosition.y,minPosition.y, maxPosition.y);
	 		destinationPosition.z = Mathf.Clamp(destinationPosition.z,minPosition.z, maxPosition.z);
			break;
		}
	}
}
