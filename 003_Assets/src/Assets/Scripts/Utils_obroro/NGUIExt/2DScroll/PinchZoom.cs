/*
 * Turns pinch gestures from a SceneTouchController into a smoothed zoom of the main camera. It
 * changes orthographicSize for an orthographic camera and fieldOfView otherwise. OnPinch moves
 * destinationZoom within minZoom to maxZoom, and Update eases zoom toward it each frame and writes
 * it to the camera.
 */
using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////
//This script has to be used with SceneTouchController component.
////////////////////////////////////////////////////////////////////////////////////////
public class PinchZoom : MonoBehaviour 
{
	[HideInInspector]
	public float	destinationZoom;
	
	private Camera 	thisCamera;
	
	[HideInInspector]
	public float	zoom;
	
	public float	maxZoom = 180;
	
	public float	minZoom = 10;

	private SceneTouchController controller;
	
	public float	speed = 5.0f;
	
	void Start()
	{	
		thisCamera = Camera.main;
		
		if (thisCamera != null)
		{
			if (thisCamera.orthographic)
				zoom = thisCamera.orthographicSize;
			else
				zoom = thisCamera.fieldOfView;

			destinationZoom = zoom;
		}

		controller = FindObjectOfType(typeof(SceneTouchController)) as SceneTouchController;

		if (controller != null)
		{
			controller.onPinch += OnPinch;
		}
		else
			Debug.LogError("No Scene Touch controller");
		
		destinationZoom = Mathf.Clamp(destinationZoom, minZoom, maxZoom);
	}
	
	private void OnDestroy()
	{
		if (controller != null)
		{
			controller.onPinch -= OnPinch;
		}
	}
	
	void OnDisable()
	{
		// Dropping the pending target means that when the component is re-enabled, the camera
		// stays where it is instead of finishing an old pinch.
		destinationZoom = zoom;
	}
	
	void OnPinch(MyTouchClasses.MyPinch pinch)
	{	
		Vector2 pos = pinch.position_1 - pinch.position_delta_1;
		Vector2 pos2 = pinch.position_2 - pinch.position_delta_2;
		float downDistance = (pos - pos2).magnitude;
		
		pos = pinch.position_1;
		pos2 = pinch.position_2;
		 
		float distance = (pos - pos2).magnitude;
		
		// Spreading the fingers lowers the target, which zooms in. The change is divided by a term
		// based on screen area. On 1920x1080 the divisor is 207.36, so a 100 px spread lowers the
		// target by about 0.48.
		destinationZoom -= (distance - downDistance) / (Screen.width * Screen.height * 0.0001f);
		destinationZoom = Mathf.Clamp(destinationZoom, minZoom, maxZoom);
	}

    private void Update()
	{
		if (thisCamera != null)
		{		
			zoom = Mathf.Lerp(zoom, destinationZoom, Time.deltaTime * speed);
			
			if (thisCamera.orthographic)
			{
				zoom = Mathf.Max(zoom,0.1f);
					
				thisCamera.orthographicSize = zoom;
			}
			else
				thisCamera.fieldOfView = Mathf.Clamp(zoom,0.1f,179.9f);
		}
	}
}
