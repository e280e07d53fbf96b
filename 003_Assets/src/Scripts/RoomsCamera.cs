/*
 * Touch- and scroll-driven camera that eases toward initialPosition and then offsets itself by a
 * pan and a zoom in its own axes. Pinch gestures and the scroll wheel change the zoom, touch drags
 * change the pan, and selecting a slot moves the pan toward that slot's room anchor. LateUpdate
 * eases the current values toward their targets each frame.
 */
using UnityEngine;

public class RoomsCamera : MonoBehaviour, EventListener
{
    public Transform initialPosition;
    public SceneTouchController controller;

    public bool goSmoothToStart;

    Vector3 startPosition;
    Quaternion startRotation;

    public float zoom;
    float currentZoom;

    public Vector2 minPanLimit;
    public Vector2 maxPanLimit;

    public float transformSpeed = 0.9f;
    public float panFactor = 0.01f;
    public float panSpeed = 0.9f;
    public float zoomClamp = 1.5f;
    public float zoomSpeed = 0.9f;

    public Vector3 pan = Vector3.zero;
    public Vector3 currentPan = Vector3.zero;

    public bool allowMovePan = true;
    void Start()
    {
        if (!goSmoothToStart)
        {
            this.transform.position = initialPosition.position;
            this.transform.rotation = initialPosition.rotation;
        }
        // With goSmoothToStart set, the camera starts where it was placed and then eases toward
        // initialPosition.
        GetStartPosition();

        controller.onPinch += OnPinch;
        controller.onTouchBegan += OnTouchBegan;
        controller.onTouchMove += OnTouchMove;

        EventManager.Instance.AddEventListener(EventManager.EventName.SlotSelected, this);
    }

    void OnDestroy()
    {
        if(EventManager.Instance != null)
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotSelected, this);
    }

    public void GetStartPosition()
    {
        startPosition = transform.position;
        startRotation = transform.rotation;
    }

    void LateUpdate()
    {
        // These eased values are reassigned before the offset is applied, so pan and zoom never
        // build up in the base pose.
        startPosition = Vector3.Lerp(startPosition, initialPosition.position, transformSpeed * Time.deltaTime);
        startRotation = Quaternion.Lerp(startRotation, initialPosition.rotation, transformSpeed * Time.deltaTime);

        currentPan = Vector3.Lerp(currentPan, pan, panSpeed * Time.deltaTime);
        currentZoom = Mathf.Lerp(currentZoom, zoom, zoomSpeed * Time.deltaTime);

        this.transform.rotation = startRotation;
        this.transform.position = startPosition;
        // The offset is computed in the camera's own axes and subtracted. Positive zoom moves the
        // camera forward, and a positive pan.x moves it toward its local left.
        Vector3 moveBack = transform.TransformDirection(currentPan - Vector3.forward * currentZoom);
        transform.position = startPosition - moveBack;

        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            zoom += Input.GetAxis("Mouse ScrollWheel");
            zoom = Mathf.Clamp(zoom, -zoomClamp, zoomClamp);
        }
    }

    void OnPinch(MyTouchClasses.MyPinch pinch)
    {
        Vector2 prePos = pinch.position_1 - pinch.position_delta_1; //We store the position of the first finger
        Vector2 prePos2 = pinch.position_2 - pinch.position_delta_2; //We store the position of the second finger

        float preDist = (prePos - prePos2).magnitude; //We calc the distance between our fingers

        prePos = pinch.position_1;
        prePos2 = pinch.position_2;

        float currentDist = (prePos - prePos2).magnitude; //... and the current distance

        // The finger-distance change is scaled by a quarter of the screen width. On a 1000 px wide
        // screen, fingers spreading 50 px add 0.2 to zoom.
        zoom += (currentDist - preDist) / (Screen.width * 0.25f);
        zoom = Mathf.Clamp(zoom, -zoomClamp, zoomClamp);
    }

    void OnTouchBegan(int id, Vector2 pos)
    {
        // Sets the pan target to the current eased pan, so the drift left from an earlier drag
        // stops on a new touch.
        pan = currentPan;
    }

    public void StopPan()
    {
        pan = currentPan;
    }

    public void OnTouchMove(int id, Vector2 pos, Vector2 deltaPos)
    {
        if (allowMovePan)
        {
            // Drag pixels become pan units through panFactor. With the default 0.01, a 100 px drag
            // moves the pan by 1.
            pan.x += deltaPos.x * panFactor;
            pan.y += deltaPos.y * panFactor;
            ClampPan();
        }
    }

    public void ClampPan()
    {
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.SlotSelected:
                SlotSelected slotSelected = ev as SlotSelected;
                if (slotSelected.slot != null)
                {
                    FocusCamera(slotSelected.slot.roomAnchor.transform.position);
                    pan.x += 1;
                }
                break;
        }
    }

    public void FocusCamera(Vector3 pos)
    {
        // Maps the world z offset to horizontal pan and the world height difference to vertical
        // pan, both measured from initialPosition.
        pan.x = pos.z - initialPosition.position.z;
        pan.y = initialPosition.position.y - pos.y;
    }
}
