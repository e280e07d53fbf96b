/*
 * Keeps a UI element over a world object. Each LateUpdate projects the target plus offset through
 * the main camera to the screen, then back through the UI camera to a world position. Optional
 * steps force the local z, scale the element by camera distance through a curve, clamp it within
 * half-screen extents derived from the UIRoot height, or disable the component after the first
 * placement. Start computes those extents and finds the UI camera among the parents.
 */
using UnityEngine;


public class Follow3D : MonoBehaviour
{
	
	// object to follow
	public Vector3 offset;
	public Transform follow;
	
	public bool followOnce = false;

	[HideInInspector]
	public Camera uiCam;
	private Camera mainCam;
	
	public bool depthScale = false;
	public AnimationCurve curve;
	public bool clampToScreen = false;
	public Vector3 center = Vector2.zero;
	public Vector2 halfSize = Vector2.zero;
	
	private Vector3 currentCenter = Vector2.zero;
	private Vector2 currentHalfSize = Vector2.zero;
	
	private float currentScale = 1f;
	private float height, width; //UI element size
	
	public float rootHeight  = 768f; //default UiRoot's height

    private bool needsToForceZ;
    private float zToForce;
	
	private void Start()
	{
        if (mainCam == null)
        {
            mainCam = Camera.main;
        }

		//Get rootHeight
		UIRoot uiRoot = gameObject.GetComponentInParent<UIRoot>();
		if(uiRoot != null){
			rootHeight = (float)uiRoot.activeHeight;
		}
		
		height = rootHeight / 2f;
		// For example, a root height of 768 on a 1920x1080 screen gives a height of 384 and a
		// width of about 682.7.
		width = height  * Screen.width/Screen.height; 
		
		//Get UiCamera
		if(uiCam == null){
			UICamera uiCamera = gameObject.GetComponentInParent<UICamera>();
			
			if(uiCamera != null){
				uiCam = uiCamera.GetComponent<Camera>();
			}
		}	
	}
	
	private void LateUpdate()
	{
        if (mainCam == null)
        {
            mainCam = Camera.main;
        }

		if (follow != null && mainCam != null)
		{
			// Storing the result in a Vector2 drops the screen depth, so the UI camera unprojects
			// at z zero.
			Vector2 screenPos = mainCam.WorldToScreenPoint(follow.position + offset);
			// uiCam must be set by this point. Start fills it in only when it is null and a
			// UICamera exists among the parents.
			Vector3 pos = uiCam.ScreenToWorldPoint(screenPos);
			transform.position = pos;

            if(needsToForceZ)
            {                
                // The forced z is applied in local space, after the world placement above.
                pos = transform.localPosition;
                pos.z = zToForce;
                transform.localPosition = pos;   
            }

			//Extra features
			//Scale by depth
			if(depthScale){
				// Scale is keyed to the distance from the camera to the target itself, without the
				// offset.
				float posZ = Vector3.Distance(follow.position, mainCam.transform.position);
				currentScale = curve.Evaluate(posZ);
                transform.localScale = Vector3.one * currentScale;
			}

			//Clamp to screen
			if(clampToScreen){
				if(depthScale){
					currentCenter = center * currentScale;
					currentHalfSize = halfSize * currentScale;
				}else{
					currentCenter = center;
					currentHalfSize = halfSize;
				}
				
				Vector3 localPos = transform.localPosition;
				// The clamp acts on the box centre. For example, with a height of 384, halfSize.y
				// of 50 and a centred y of 360, the box top would reach 410, so y is moved to 334
				// before the centre shift is removed.
				localPos += currentCenter;
				
				if(localPos.y + currentHalfSize.y > height)   {localPos.y = height - currentHalfSize.y;}
				if(localPos.y - currentHalfSize.y < -height)  {localPos.y = -height + currentHalfSize.y;}
				if(localPos.x + currentHalfSize.x > width)    {localPos.x = width - currentHalfSize.x;}
				if(localPos.x - currentHalfSize.x < -width)   {localPos.x = -width + currentHalfSize.x;}
				
				localPos -= currentCenter;
				
				transform.localPosition = localPos;
			}
			
			
			//Follow once
			if(followOnce){
				// Turning the component off stops LateUpdate after the first frame that had both a
				// target and a camera.
				enabled = false;
			}
			
		}	
	}
	
	private void OnDrawGizmosSelected()
	{
		if(clampToScreen){
			Color color = Color.blue;
			color.a = 0.25f;
			Gizmos.color = color;
			Vector3 anchorPos  = transform.TransformPoint(center);
			// The gizmo size is the distance from the position to the halfSize corner, doubled to
			// give the full box.
			Vector3 size = transform.position - transform.TransformPoint(new Vector3(halfSize.x, halfSize.y, 0f));
			Gizmos.DrawCube(anchorPos, size * 2f);
		}
	}

    public void SetMainCamera(Camera _value)
    {
        mainCam = _value;
    }

    public void SetZForced(bool _enabled, float _value = 0)
    {
        needsToForceZ = _enabled;
        // The value is used only while forcing is enabled.
        zToForce = _value;
    }
}
