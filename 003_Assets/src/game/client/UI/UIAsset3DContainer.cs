/*
 * Shows a room or ship 3D model inside a UI element. A model is requested asynchronously from
 * RoomData or ShipData, and its load callback places it under a generated "Asset3DParent" child,
 * turns off its colliders, shadows and particles, and swaps ship-shader materials for a shop
 * shader with fixed lighting. Fitting is deferred through hasToCreateSphere to the next Update,
 * which scales the model into the container collider, fires OnRoomObjectLoaded and then spins the
 * parent every frame. If a load finishes while the container is inactive, forceReload keeps the
 * model hidden and OnEnable replays the callback. StopLoading sets canceled so that late callbacks
 * are ignored.
 */
using UnityEngine;

public class UIAsset3DContainer : MonoBehaviour
{
    /// <summary>
    /// Receives the object that was actually fitted, which for a DRONE room is the drone instance
    /// rather than the room prefab.
    /// </summary>
    public delegate void OnRoomObjectLoadedDelegate(GameObject asset3D);

    /// <summary>
    /// Spun in Update while present, and hidden once a load callback finishes its processing.
    /// </summary>
    public GameObject loading;

    /// <summary>
    /// When set, Update turns the parent 0.5 degrees about its local up axis per frame, not scaled
    /// by deltaTime.
    /// </summary>
    public bool autoRotateAsset = true;

    [HideInInspector]
    public RoomData roomData;

    [HideInInspector]
    public ShipData shipData;

    /// <summary>
    /// NaN means fit automatically from the bounds; any other value is used directly as the scale
    /// multiplier in ScaleAsset.
    /// </summary>
    [HideInInspector]
    public float specialScale = float.NaN;

    /// <summary>
    /// The displayed model; for drone rooms it is replaced by the drone instance after loading.
    /// </summary>
    private GameObject asset3DObject;

    /// <summary>
    /// Id returned by CreatePrefabAsync; room callbacks carrying any other id are stale and
    /// destroyed, and StopLoading passes it to StopCreatePrefab.
    /// </summary>
    private int loadProcessId;

    private bool canceled;

    private Collider containerCollaider;

    /// <summary>
    /// True when a load completed while the container was inactive; Update does nothing until
    /// OnEnable replays the callback.
    /// </summary>
    private bool forceReload;

    public OnRoomObjectLoadedDelegate OnRoomObjectLoaded;

    public bool rotateFromPivot;

    /// <summary>
    /// Recreated by each Locate3DObject; scale, rotation and pivot position go here so the model's
    /// own transform holds only the centering offset.
    /// </summary>
    private GameObject parentGameObject;

    private bool showBehindTutorialCurtain = false;

    /// <summary>
    /// Set by the load callbacks and consumed once by the next Update, which fits the model and
    /// raises OnRoomObjectLoaded.
    /// </summary>
    private bool hasToCreateSphere;

    private void Awake()
    {
        // Cached collider whose extents define the box the model is fitted into.
        containerCollaider = gameObject.GetComponent<Collider>();
    }

    private void OnEnable()
    {
        // roomData decides which callback is replayed; the room path passes the current
        // loadProcessId so its stale-load check passes.
        if (forceReload && asset3DObject != null)
        {
            if (roomData != null)
            {
                LoadCallbackRoom(asset3DObject, loadProcessId);
            }
            else
            {
                LoadCallbackShip(asset3DObject);
            }
        }
    }

    /// <summary>
    /// A repeat request for the loaded sku returns early, but the curtain flag is still updated
    /// first; the collider is re-enabled because ScaleAsset turns it off after fitting.
    /// </summary>
    public void Create3DRoomObject(string roomSku, bool showBehindTutorialCurtain = false)
    {
        this.showBehindTutorialCurtain = showBehindTutorialCurtain;
        if (roomData != null && roomData.sku == roomSku)
        {
            return;
        }
        canceled = false;
        GetComponent<Collider>().enabled = true;
        roomData = RoomData.CreateRoomData(roomSku);
        // The new id supersedes any pending earlier load, whose callback will then be discarded.
        loadProcessId = roomData.CreatePrefabAsync(LoadCallbackRoom);
        forceReload = false;
    }

    public void Create3DShipObject(string shipSku)
    {
        showBehindTutorialCurtain = false;
        if (shipData != null && shipData.sku == shipSku)
        {
            return;
        }
        canceled = false;
        GetComponent<Collider>().enabled = true;
        shipData = ShipData.GetShipDataBySku(shipSku);
        // Ship loads carry no id, so LoadCallbackShip runs with its default id and only the
        // canceled flag can stop it.
        shipData.CreatePrefabAsync(0L, LoadCallbackShip);
        forceReload = false;
    }

    private void Locate3DObject(GameObject go)
    {
        asset3DObject = go;
        // While inactive, the object is only hidden and flagged; parenting happens when OnEnable
        // replays the callback.
        if (!gameObject.activeInHierarchy)
        {
            forceReload = true;
            asset3DObject.SetActive(false);
            return;
        }
        asset3DObject.SetActive(true);
        forceReload = false;
        // HUD when shown behind the tutorial curtain, otherwise Over2D; the drone branch of
        // LoadCallbackRoom picks the layer the same way.
        string layer = (showBehindTutorialCurtain) ? "HUD" : "Over2D";
        // A fresh parent with unit scale, so ScaleAsset's multiplication acts on a scale of one.
        parentGameObject = new GameObject();
        parentGameObject.name = "Asset3DParent";
        parentGameObject.transform.parent = transform;
        parentGameObject.transform.localScale = Vector3.one;
        parentGameObject.transform.localPosition = Vector3.zero;
        asset3DObject.transform.parent = parentGameObject.transform;
        asset3DObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
        asset3DObject.transform.MoveToLayer(layer, false);
    }

    private void DisableCollider()
    {
        BoxCollider component = asset3DObject.GetComponent<BoxCollider>();
        if (component != null)
        {
            component.enabled = false;
        }
    }

    private void DisableShadows()
    {
        Renderer[] componentsInChildren = asset3DObject.GetComponentsInChildren<Renderer>();
        Renderer[] array = componentsInChildren;
        foreach (Renderer renderer in array)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    private void DisableParticles()
    {
        ParticleSystem[] componentsInChildren = asset3DObject.GetComponentsInChildren<ParticleSystem>();
        ParticleSystem[] array = componentsInChildren;
        foreach (ParticleSystem particleSystem in array)
        {
            particleSystem.gameObject.SetActive(false);
            // Both deactivates the particle object and stops emission, so nothing is emitted if it
            // is reactivated.
            particleSystem.enableEmission = false;
        }
    }

    public void ShowUpgradedParticle()
    {
        // Does nothing until a model has been placed; the particle is parented under the model's
        // parent so it follows its scale and spin and is destroyed with it in Remove3DObject.
        if (parentGameObject != null)
        {
            GameObject original = Resources.Load("prefabs/particles/particle_upgrade_rooms") as GameObject;
            GameObject gameObject = Object.Instantiate(original, parentGameObject.transform.position, parentGameObject.transform.rotation) as GameObject;
            gameObject.transform.parent = parentGameObject.transform;
        }
    }

    private void LoadCallbackShip(GameObject go, int endCourutineId = 0)
    {
        // Unlike the room callback, there is no id check here, and processing continues even when
        // Locate3DObject has just flagged forceReload.
        if (!canceled)
        {
            Locate3DObject(go);
            ShipView componentInChildren = asset3DObject.GetComponentInChildren<ShipView>();
            if (componentInChildren != null)
            {
                componentInChildren.localMoves = false;
            }
            DisableCollider();
            DisableShadows();
            ChangeShaders(asset3DObject);
            DisableParticles();
            hasToCreateSphere = true;
            if (loading != null)
            {
                loading.SetActive(false);
            }
        }
    }

    private void LoadCallbackRoom(GameObject go, int callbackId)
    {
        if (canceled)
        {
            return;
        }
        // A callback from a superseded request: its object is destroyed so only the latest load is
        // shown.
        if (callbackId != loadProcessId)
        {
            Object.Destroy(go);
            return;
        }
        Locate3DObject(go);
        // The container is inactive, so the rest waits until OnEnable replays this callback.
        if (forceReload)
        {
            return;
        }
        DisableCollider();
        // For drone rooms, the drone prefab from DroneRoomView is shown instead, under the same
        // parent and layer, with its behaviour and collider disabled; the room model is hidden and
        // the drone becomes asset3DObject, so shading, fitting and OnRoomObjectLoaded all apply to
        // the drone.
        if (roomData.type == RoomData.ERoomType.DRONE)
        {
            DroneRoomView component = asset3DObject.GetComponent<DroneRoomView>();
            GameObject gameObject = Object.Instantiate<GameObject>(component.GetDronePrefab());
            gameObject.transform.parent = parentGameObject.transform;
            string layer = (showBehindTutorialCurtain) ? "HUD" : "Over2D";
            gameObject.transform.MoveToLayer(layer, false);
            gameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
            DroneView component2 = gameObject.GetComponent<DroneView>();
            component2.enabled = false;
            Collider component3 = component2.GetComponent<Collider>();
            if (component3 != null)
            {
                component3.enabled = false;
            }
            Animator componentInChildren = gameObject.GetComponentInChildren<Animator>();
            if (componentInChildren != null)
            {
                // Defense drones are frozen at 99% of the "Repair" state by setting speed to 0,
                // giving a fixed pose; other drones have the animator switched off.
                if (roomData.category == RoomData.ERoomCategory.DEFENSE)
                {
                    componentInChildren.Play("Repair", 0, 0.99f);
                    componentInChildren.speed = 0f;
                }
                else
                {
                    componentInChildren.enabled = false;
                }
            }
            // The hidden room model stays a child of parentGameObject, so Remove3DObject destroys
            // it together with the parent.
            asset3DObject.SetActive(false);
            asset3DObject = gameObject;
        }
        else
        {
            RoomView component4 = asset3DObject.GetComponent<RoomView>();
            if (component4 != null)
            {
                component4.enabled = false;
            }
            // The cast yields null when there is no RoomView or it is not a NapalmGunView.
            NapalmGunView napalmGunView = component4 as NapalmGunView;
            if (napalmGunView != null)
            {
                napalmGunView.RemoveBullet();
            }
            Animator componentInChildren2 = asset3DObject.GetComponentInChildren<Animator>();
            // Animators stay enabled only for the asset named "minigun"; every other room model is
            // shown unanimated.
            if (componentInChildren2 != null && roomData.definition.Get("assetName") != "minigun")
            {
                componentInChildren2.enabled = false;
            }
        }
        // Post-processing shared by both branches, applied to whichever object is now
        // asset3DObject.
        DisableShadows();
        ChangeShaders(asset3DObject);
        DisableParticles();
        hasToCreateSphere = true;
        if (loading != null)
        {
            loading.SetActive(false);
        }
    }

    //Format: AmbientColor=rgba(125,131,131,255) ; LightDir = (8.63f, 2.38f, 4.03f, 0.7f)
    //LightColor = rgba(141,99, 61,255)
    public void ChangeShaders(GameObject go)
    {
        // Each material whose shader is "Sandstorm/Ship Shader" is replaced by a new
        // "Sandstorm/Shop Shader" material that copies shininess, main texture and bump map and
        // sets the fixed lighting; all other materials are left as they are.
        if (go != null)
        {
            Renderer[] componentsInChildren = go.GetComponentsInChildren<Renderer>();
            if (componentsInChildren != null)
            {
                Color aColor = MyUtils.RGBAColor(125, 131, 131, 255);
                Vector4 lDir = new Vector4(8.63f, 2.38f, 4.03f, 0.7f);
                Color lColor = MyUtils.RGBAColor(141, 99, 61, 255);
                foreach (Renderer renderer in componentsInChildren)
                {
                    // The array is edited in place and assigned back to the renderer, since edits
                    // to it alone would not change the renderer.
                    Material[] materials = renderer.materials;
                    if (materials != null)
                    {
                        for (int i = 0; i < materials.Length; i++)
                        {
                            if (materials[i] == null)
                            {
                                Debug.Log("ChangeShaders rendererMaterials[" + i + "] is null");
                            }
                            else if (materials[i].shader == null)
                            {
                                Debug.Log("ChangeShaders rendererMaterials[" + i + "].shader is null");
                            }
                            // The null checks are repeated because the log branches above only
                            // report and do not skip the entry.
                            if (materials[i] != null && materials[i].shader != null && materials[i].shader.name == "Sandstorm/Ship Shader")
                            {
                                Shader shader = Shader.Find("Sandstorm/Shop Shader");
                                if (shader != null)
                                {
                                    Material material = new Material(shader);
                                    material.SetFloat("_Shininess", materials[i].GetFloat("_Shininess"));
                                    material.SetTexture("_MainTex", materials[i].GetTexture("_MainTex"));
                                    material.SetTexture("_BumpMap", materials[i].GetTexture("_BumpMap"));
                                    material.SetColor("_AmbientColor", aColor);
                                    material.SetVector("_LightDir", lDir);
                                    material.SetColor("_LightColor", lColor);
                                    materials[i] = material;
                                }
                                else
                                {
                                    Debug.Log("ChangeShaders Shop Shader is null");
                                }
                            }
                        }
                        renderer.materials = materials;
                    }
                    else
                    {
                        Debug.Log("ChangeShaders rendererMaterials is null");
                    }
                }
            }
        }
        else
        {
            Debug.Log("ChangeShaders go is null");
        }
    }

    /// <summary>
    /// Prefers a skinned mesh renderer over a plain mesh renderer anywhere in the hierarchy, and
    /// returns null if there is neither.
    /// </summary>
    private Renderer GetRenderer(GameObject asset)
    {
        SkinnedMeshRenderer componentInChildren = asset.GetComponentInChildren<SkinnedMeshRenderer>();
        if (componentInChildren != null)
        {
            return componentInChildren;
        }
        MeshRenderer componentInChildren2 = asset.GetComponentInChildren<MeshRenderer>();
        if (componentInChildren2 != null)
        {
            return componentInChildren2;
        }
        return null;
    }

    /// <summary>
    /// The starting center is the average of the non-particle renderer centers, and then each
    /// bounds is encapsulated into a zero-size box at that point. Example: centers (0,0,0) and
    /// (2,0,0), each with extents 1, give center (1,0,0) and extents (2,1,1). Finally the center is
    /// made relative to the asset's world position; rotation and scale are not removed.
    /// </summary>
    private Bounds GetBounds(GameObject asset)
    {
        Vector3 zero = Vector3.zero;
        Bounds result = new Bounds(Vector3.zero, Vector3.zero);
        int num = 0;
        Renderer[] componentsInChildren = asset.GetComponentsInChildren<Renderer>();
        Renderer[] array = componentsInChildren;
        for (int i = 0; i < array.Length; i++)
        {
            if (!(array[i] is ParticleSystemRenderer))
            {
                zero += array[i].bounds.center;
                num++;
            }
        }
        // With no qualifying renderers the count stays 0, and the result is an empty bounds at the
        // origin, offset by the asset position.
        if (num > 0)
        {
            zero /= num;
        }
        result.center = zero;
        Renderer[] componentsInChildren2 = asset.GetComponentsInChildren<Renderer>();
        Renderer[] array2 = componentsInChildren2;
        for (int j = 0; j < array2.Length; j++)
        {
            if (!(array2[j] is ParticleSystemRenderer))
            {
                result.Encapsulate(array2[j].bounds);
            }
        }
        result.center -= asset.transform.position;
        return result;
    }

    /// <summary>
    /// The container is temporarily detached and reset to unit scale, so the collider and asset
    /// bounds are measured without the UI hierarchy's scaling; the original parent, scale and
    /// position are restored at the end.
    /// </summary>
    public void ScaleAsset(GameObject asset)
    {
        Transform transform = base.transform;
        Transform parent = transform.parent;
        Vector3 localPosition = transform.localPosition;
        Vector3 localScale = transform.localScale;
        transform.parent = null;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        // The fitting radius is the smaller of the collider's x and y extents.
        float num = (containerCollaider.bounds.extents.x <= containerCollaider.bounds.extents.y) ? containerCollaider.bounds.extents.x : containerCollaider.bounds.extents.y;
        if (containerCollaider != null)
        {
            Bounds bounds = GetBounds(asset);
            // Automatic fit divides the radius by the largest asset extent, with 0 treated as 1.
            // Example: collider extents (50,30) and asset extents (2,3,1) give 30/3 = 10.
            if (float.IsNaN(specialScale))
            {
                float num2 = bounds.extents.x;
                if (num2 < bounds.extents.y)
                {
                    num2 = bounds.extents.y;
                }
                if (num2 < bounds.extents.z)
                {
                    num2 = bounds.extents.z;
                }
                if (num2 == 0f)
                {
                    num2 = 1f;
                }
                num /= num2;
            }
            else
            {
                num = specialScale;
            }
            asset.transform.localPosition = Vector3.zero;
            // Behind the tutorial curtain, depth is not recentred and only x and y are offset.
            float z = (showBehindTutorialCurtain) ? 0f : (0f - bounds.center.z);
            // With rotateFromPivot, the model stays on its own pivot and the parent is moved
            // instead, further below.
            if (rotateFromPivot)
            {
                asset.transform.localPosition = Vector3.zero;
            }
            else
            {
                Vector3 vector = new Vector3(0f - bounds.center.x, 0f - bounds.center.y, z);
                asset.transform.localPosition = vector;
            }
            // Multiplied rather than assigned, so each call compounds on the parent's current
            // scale.
            parentGameObject.transform.localScale *= num;
            // A fixed 90-degree turn about up; auto-rotation in Update continues from this
            // orientation.
            parentGameObject.transform.localRotation = Quaternion.Euler(Vector3.up * 90f);
        }
        else
        {
            parentGameObject.transform.localScale = Vector3.one * 100f;
        }
        // The pivot offset comes from the first of RoomView on the root, ShipView in the children,
        // then DroneView on the root; without any of them, the parent stays at the origin.
        if (rotateFromPivot)
        {
            RoomView component = asset.GetComponent<RoomView>();
            ShipView componentInChildren = asset.GetComponentInChildren<ShipView>();
            if (component != null)
            {
                parentGameObject.transform.localPosition = component.asset3DPosition;
            }
            else if (componentInChildren != null)
            {
                parentGameObject.transform.localPosition = componentInChildren.asset3DPosition;
            }
            else
            {
                DroneView component2 = asset.GetComponent<DroneView>();
                if (component2 != null)
                {
                    parentGameObject.transform.localPosition = component2.asset3DPosition;
                }
            }
        }
        // The parent is restored first, so the saved local scale and position are reapplied
        // relative to it.
        transform.parent = parent;
        transform.localScale = localScale;
        transform.localPosition = localPosition;
        // Switched off after fitting; the Create methods switch it back on for the next load.
        Collider component3 = GetComponent<Collider>();
        if (component3 != null)
        {
            component3.enabled = false;
        }
    }

    private void Update()
    {
        if (forceReload)
        {
            return;
        }
        // Fitting runs here, on the first Update after the callback, rather than in the callback
        // itself.
        if (hasToCreateSphere)
        {
            ScaleAsset(asset3DObject);
            hasToCreateSphere = false;
            if (OnRoomObjectLoaded != null)
            {
                OnRoomObjectLoaded(asset3DObject);
            }
        }
        if (autoRotateAsset && parentGameObject != null)
        {
            parentGameObject.transform.Rotate(Vector3.up * 0.5f, Space.Self);
        }
        if (loading != null)
        {
            // Spins the loading indicator at 50 degrees per second.
            loading.transform.Rotate(Vector3.back * Time.deltaTime * 50f);
        }
    }

    /// <summary>
    /// Cancels a pending room load, and clearing the data means a later Create call with the same
    /// sku reloads instead of returning early; destroying the parent also removes the hidden room
    /// model and any upgrade particles.
    /// </summary>
    public void Remove3DObject()
    {
        StopLoading();
        if (roomData != null)
        {
            roomData = null;
        }
        shipData = null;
        if (asset3DObject != null)
        {
            Object.Destroy(asset3DObject);
            Object.Destroy(parentGameObject);
        }
    }

    /// <summary>
    /// Only room loads have an id to stop; pending ship loads are ignored through the canceled flag
    /// alone.
    /// </summary>
    public void StopLoading()
    {
        canceled = true;
        if (roomData != null)
        {
            roomData.StopCreatePrefab(loadProcessId);
        }
    }

    /// <summary>
    /// May be the ship, the room model, or for drone rooms the drone instance.
    /// </summary>
    public GameObject RoomObject
    {
        get
        {
            return asset3DObject;
        }
    }

    /// <summary>
    /// The collider cached in Awake, which ScaleAsset disables after fitting.
    /// </summary>
    public Collider GetCollider()
    {
        return containerCollaider;
    }
}
