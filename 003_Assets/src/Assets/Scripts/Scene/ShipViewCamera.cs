/*
 * Orbits the camera around a target ship using yaw, pitch and distance targets set by drag, pinch
 * and mouse-wheel input, and Update eases the current values toward those targets each frame.
 * Awake gathers the outside lights that affect the Ship layer. OnEnter frames the ship, applies
 * this view's ambient colour and turns those lights off, and OnExit restores both. Start
 * subscribes to the touch controller, so UISceneController.Instance must exist by then.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipViewCamera : MonoBehaviour {

    public float targetDistance = 20;
    private float currentDistance = 20;
    public float movementSpeed = 10;
    public Vector3 upDisplacement = Vector3.up;

    public List<Light> sceneLights = new List<Light>();

    public Transform target;
    public float targetX;
    public float currentX;

    public float minY = -20f;
    public float maxY = 45;
    public float targetY;
    public float currentY;

    public Color ambientLight;
    private Color sceneAmbientLight;

    public float minPinch, maxPinch;

    public void Awake() {
        Light[] l = FindObjectsOfType(typeof(Light)) as Light[];
        // Lights whose cullingMask includes this layer bit, and which are not inside this camera's
        // own hierarchy, are the ones OnEnter switches off.
        int alllayer = 1 << LayerMask.NameToLayer("Ship");

        foreach (Light _l in l) {
            if((_l.cullingMask & alllayer) != 0
                && !_l.transform.IsChildOf(transform))
            {
                sceneLights.Add(_l);
            }
        }

        sceneAmbientLight = RenderSettings.ambientLight;
        wheelpos = targetDistance;
    }

    void Start () {
        UISceneController.Instance.sceneTouchController.onTouchMove += onTouchMove;
        UISceneController.Instance.sceneTouchController.onPinch += onPinch;
        SetMovementToEnd();
    }

    public void SetPosition(int _x, int _y) {
        targetX = _x;
        targetY = _y;
    }

    /// <summary>
    /// Snaps the eased values to their targets so the next frame shows the final framing with no
    /// glide.
    /// </summary>
    public void SetMovementToEnd() {
        currentDistance = targetDistance;
        currentX = targetX;
        currentY = targetY;
    }
    public void ResetCamera() {
        upDisplacement = Vector3.up;
        targetDistance = 16.5f;
        SetPosition(-152, -5);     
    }

    public void StopMovement() {
        targetDistance = currentDistance;
        targetX = currentX;
        targetY = currentY;
    }

    private void Destroy() {
        if (UISceneController.Instance != null) {
            UISceneController.Instance.sceneTouchController.onTouchMove -= onTouchMove;
            UISceneController.Instance.sceneTouchController.onPinch -= onPinch;
        }
    }

    public void onTouchMove(int id, Vector2 pos, Vector2 deltaPos) {
        float dim = 0.0025f;
        // Drag maps to degrees through screen density: at 160 dpi the divisor is 0.4, so a
        // 10-pixel horizontal drag turns the yaw target by 25 degrees; vertical drag is inverted
        // for pitch.
        targetX += deltaPos.x / (Screen.dpi * dim);
        targetY -= deltaPos.y / (Screen.dpi * dim);

        targetY = Mathf.Clamp(targetY, -75, 75);
    }

    public void onPinch(MyTouchClasses.MyPinch pinch) {
        Vector2 delta1;
        Vector2 delta2;
        float prevDist;
        float newDist;

        // Finger positions before this move are recovered by subtracting each delta, giving the
        // previous spread to compare with the current one.
        delta1 = pinch.position_1 - pinch.position_delta_1;
        delta2 = pinch.position_2 - pinch.position_delta_2;
        prevDist = (delta1 - delta2).magnitude;

        // current distance between fingers
        delta1 = pinch.position_1;
        delta2 = pinch.position_2;
        newDist = (delta1 - delta2).magnitude;
        
        float dim = 0.00001f;

        // Spreading the fingers lowers the distance to zoom in: on 1920x1080 the divisor is about
        // 20.7, so widening the spread by 100 pixels pulls the target in by roughly 4.8 units.
        targetDistance -= (newDist - prevDist) / (Screen.width * Screen.height * dim);

        targetDistance = Mathf.Clamp(targetDistance, minPinch, maxPinch);
    }

    public float wheelpos;
    public void OnPinchMouseWheel() {
        if (UISceneController.Instance.IsSceneTouchControllerEnabled()) {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // Any nonzero scroll moves the distance target by exactly one unit, outward for
            // positive scroll and inward for negative, however far the wheel turned.
            if (scroll != 0f) {
                wheelpos = targetDistance;
                if (scroll > 0f) {
                    wheelpos++;
                }
                else {
                    wheelpos--;
                }
                wheelpos = Mathf.Clamp(wheelpos, minPinch, maxPinch);
                targetDistance = wheelpos;
            }
        }
    }

    void Update() {
        OnPinchMouseWheel();
        // Each frame closes a share of the gap equal to movementSpeed times deltaTime, for example
        // 10 × 0.016 gives 16%; Lerp caps that share at 1.
        currentX = Mathf.Lerp(currentX, targetX, movementSpeed * Time.deltaTime);
        currentY = Mathf.Lerp(currentY, targetY, movementSpeed * Time.deltaTime);
        currentDistance = Mathf.Lerp(currentDistance, targetDistance, movementSpeed * Time.deltaTime);

        Quaternion rotation = Quaternion.Euler(currentY, currentX, 0);
                
        // The offset uses targetDistance rather than the eased value, so zoom changes reach the
        // position at once unless useLerp smooths the final transform.
        Vector3 Displacement = new Vector3(0, 0, -targetDistance);
        Vector3 position = rotation * Displacement + target.position + upDisplacement;

        if (useLerp) {
            transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime);
        }
        else {
            transform.rotation = rotation;
            transform.position = position;
        }
    }

    private bool useLerp = false;
    public void SetUseLerp(bool _use) {
        useLerp = _use;
    }

    public void OnEnter() {
        upDisplacement.y = 3;

        ShipView sv = target.GetComponentInChildren<ShipView>();
        if (sv != null) {
            minPinch = sv.pinch.x;
            maxPinch = sv.pinch.y;
        }

        SetPosition(-152, -5);
        // Starts a quarter of the way into the zoom range: with a range of 10 to 30 that is 15.
        targetDistance = minPinch + (maxPinch - minPinch) * 0.25f;
        SetMovementToEnd();

        RenderSettings.ambientLight = ambientLight;

        for (int i = 0; i < sceneLights.Count; i++) {
            sceneLights[i].gameObject.SetActive(false);
        }
    }

    public void OnExit() {
        RenderSettings.ambientLight = sceneAmbientLight;

        for (int i = 0; i < sceneLights.Count; i++) {
            sceneLights[i].gameObject.SetActive(true);
        }
    }
}
