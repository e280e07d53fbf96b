/*
 * Drives the visible side of one ship. It covers idle bobbing, hit shakes, drifting and banking
 * toward a ship it is set to collide with, falling under physics with repeated explosions, damage
 * particles driven by the model's HP, material swaps for locked, unlocked and repair looks, and
 * the loading of a skin and five customization pieces. Awake caches the starting pose and the
 * original materials and adds a trigger rigidbody. Start registers four EventManager listeners,
 * which OnCustomEvent handles and OnDestroy removes. Update rebuilds the local pose each frame
 * from several offset fields until Fall hands control to the rigidbody. CollideAgainstView arms a
 * target and a cloned DeltaState, and OnCollideWithShipTarget applies that delta on contact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0168

public class ShipView : MonoBehaviour, EventListener
{
	/// <summary>
	/// ChangeBumpMap matches materials on this exact shader name. GreenLightEffect swaps them to
	/// GREEN_LINE_SHADER, and GreeLineGoingUp swaps them back when the sweep ends.
	/// </summary>
	private const string BUMP_SHADER = "Sandstorm/Ship Shader";
	/// <summary>
	/// Materials on this shader receive the _LineY float that GreeLineGoingUp animates.
	/// </summary>
	private const string GREEN_LINE_SHADER = "Custom/Bumped Specular (1 Directional Light) + Green Line";
	
	// ----------------------------- Customization Pieces --------------------------------

	public delegate void Callback(GameObject go);
    /// <summary>
    /// LoadPart and LoadPartAsync instantiate customization pieces under this parent. If it is
    /// null, Awake logs an error and both loaders skip instantiation.
    /// </summary>
    public Transform levelPiecesAnchor;
	/// <summary>
	/// Written only by the ParentTransform getter, on the first read while null. It is not
	/// refreshed later, even when Fall reparents the ship.
	/// </summary>
	private Transform parentTransform;

    /// <summary>
    /// Five slots, indexed by part index 0 to 4 and created in Awake. Each holds the instantiated
    /// piece, its LevelPiece, the loaded sku and the pending async load id.
    /// </summary>
    private TunningPiece[] tunningPieces;

    // ----------------------- Vars ------------------------
    public ShipModel model;

    public ShieldView rightShield;
    public ShieldView leftShield;
    /// <summary>
    /// Start collects the BoxCollider of each direct child into explosionAreas. Exploding then uses
    /// those boxes as spawn volumes.
    /// </summary>
    public GameObject OnDestroyExplosionsRoot;
    /// <summary>
    /// If unassigned, Start looks it up in the children and sets its owner from model.owner.
    /// OnTriggerEnter passes it to the other ship so that ship can react to this one.
    /// </summary>
    public ShipTarget shipTarget;    
    /// <summary>
    /// Played when Exploding starts, if non-null, and again on the first floor contact after Fall.
    /// </summary>
    public AudioClip shipDestroyedSound;

    /// <summary>
    /// Holds the main collider and the renderer that skins modify. Awake, CreateRigidbody and
    /// SetColliderToTrigger dereference its Collider, so it must be assigned.
    /// </summary>
    public GameObject shipBody;

    /// <summary>
    /// Phase of the idle bob. Update advances it only on frames with no active shake.
    /// </summary>
    private float sinTime = 0;
    /// <summary>
    /// The inspector value of currentAmplitude, captured in Awake so SetOriginalMovementAmplitude
    /// can return to it.
    /// </summary>
    private float originalAmplitude;
    /// <summary>
    /// Awake randomizes both speeds to between 0.5 and 1, so ships placed side by side bob out of
    /// step. sinSpeed drives the y bob and cosSpeed the z bob, both through Mathf.Sin.
    /// </summary>
    public float sinSpeed = 0;
    public float cosSpeed = 0;

    /// <summary>
    /// Seconds left on the current hit shake. Update counts it down and ImpactVibration starts or
    /// extends it.
    /// </summary>
    private float shakeTime = 0;
    /// <summary>
    /// The length the shake was given. Update divides shakeTime by it to get a fraction running
    /// from 1 down to 0.
    /// </summary>
    private float shakeTotalTime = 0;

	/// <summary>
	/// Shake strength. It scales the sideways push in local units and the bank angle, which is 5
	/// degrees per unit of force.
	/// </summary>
	private float shakeForce = 0;
	/// <summary>
	/// A Time.timeSinceLevelLoad value. Before it passes, only an equal or stronger hit may replace
	/// shakeForce; after it, any hit may.
	/// </summary>
	private float shakeForceTimeExpiresAt = 0;

    /// <summary>
    /// Prefab spawned at each contact point when the falling ship touches the Floor layer. It is
    /// set by SetImpactParcicle or, in Fall, from a DefaultTraveler.
    /// </summary>
    private GameObject impactParticle = null;
    /// <summary>
    /// Set to 1 on a floor impact and counted down each frame in Update while localMoves is false.
    /// </summary>
    private float impactTime = 0;

    /// <summary>
    /// Set by StartUsingPhysics. While true, TravelerMovesBack events shift this ship's world
    /// position.
    /// </summary>
    private bool usingPhysics = false;
	/// <summary>
	/// Set by Fall. It enables the lift and push forces in FixedUpdate and the floor-impact
	/// handling in OnCollisionEnter.
	/// </summary>
	private bool falling = false;

    /// <summary>
    /// Played when a HangarUpgradeShip event refers to this ship's data.
    /// </summary>
    public ParticleSystem upgradeParticle;

    /// <summary>
    /// Loop condition for the HangarSmoke coroutine. EndHangarSmoke clears it, and the loop exits
    /// after its current wait.
    /// </summary>
    private bool hangarSmokeEnabled = false;
    public GameObject hangarSmokePrefab;
    /// <summary>
    /// Its children are the smoke spawn points. HangarSmoke parents each smoke instance to a random
    /// child.
    /// </summary>
    public Transform smokeSpawns;

    #region Visual Effect in the hangar
    /// <summary>
    /// Camera presets per aspect ratio. GetCameraConfig appends a defaulted entry for any aspect it
    /// does not find.
    /// </summary>
    public List<ShipView.CameraSetup> cameraSetups = new List<ShipView.CameraSetup>();
    public Vector3 asset3DPosition;
    /// <summary>
    /// Hidden in Awake, shown by SpecialEffect while the first room stays activated, then hidden
    /// again. specialEffectDeactivate is toggled the opposite way.
    /// </summary>
    public GameObject specialEffectActivate;
    public GameObject specialEffectDeactivate;
	#endregion

    /// <summary>
    /// Camera framing for four views: battle targeting, battle idle, own ship and navigation. Each
    /// view is a displacement, a look-at point and a field of view.
    /// </summary>
    [System.Serializable]
    public class CameraSetup
    {
        public CameraUtils.EAspectRatio aspect;
        public Vector3 battleTargetingDisplacement;
        public Vector3 battleTargetingLookAt;
        public float battleTargetingFov;
        public Vector3 battleIdleDisplacement;
        public Vector3 battleIdleLookAt;
        public float battleIdleFov;
        public Vector3 battleMyShipDisplacement;
        public Vector3 battleMyShipIdleLookAt;
        public float battleMyShipFov;
        public Vector3 navigationDisplacement;
        public Vector3 navigationLookAt;
        public float navigationFov;

        public CameraSetup()
        {

        }

        /// <summary>
        /// Fills every framing field with built-in values. Any aspect other than 16:9 falls through
        /// the shared default label to the 4:3 set. The own-ship and navigation values are the same
        /// for both sets.
        /// </summary>
        public void SetDefault(CameraUtils.EAspectRatio _aspect)
        {
            switch (_aspect)
            {
                default:
                case CameraUtils.EAspectRatio.Aspect_4_3:
                    this.battleTargetingDisplacement = new Vector3(15.53f, 8.3f, 10.6f);
                    this.battleTargetingLookAt = new Vector3(2.72f, 0.06f, -12.3f);
                    this.battleTargetingFov = 32.57f;

                    this.battleIdleDisplacement = new Vector3(17.2f, 8.3f, 13.9f);
                    this.battleIdleLookAt = new Vector3(3.0f, 0.06f, -12.3f);
                    this.battleIdleFov = 34.71f;

                    this.battleMyShipDisplacement = new Vector3(15.6f, 8.48f, 12.35f);
                    this.battleMyShipIdleLookAt = new Vector3(7.6f, 0.06f, -21.0f);
                    this.battleMyShipFov = 30.50f;

                    this.navigationDisplacement = new Vector3(10.82f, 4.78f, 10.2f);
                    this.navigationLookAt = new Vector3(26.35f, -3.6f, -48.2f);
                    this.navigationFov = 51.50f;

                    break;
                case CameraUtils.EAspectRatio.Aspect_16_9:

                    this.battleTargetingDisplacement = new Vector3(11.53f, 7.57f, 11.13f);
                    this.battleTargetingLookAt = new Vector3(1.3f, 2.15f, -10.59f);
                    this.battleTargetingFov = 33.4f;

                    this.battleIdleDisplacement = new Vector3(12.6f, 7.71f, 11.13f);
                    this.battleIdleLookAt = new Vector3(2.15f, 0.53f, -10.59f);
                    this.battleIdleFov = 34.18f;

                    this.battleMyShipDisplacement = new Vector3(15.6f, 8.48f, 12.35f);
                    this.battleMyShipIdleLookAt = new Vector3(7.6f, 0.06f, -21.0f);
                    this.battleMyShipFov = 30.50f;

                    this.navigationDisplacement = new Vector3(10.82f, 4.78f, 10.2f);
                    this.navigationLookAt = new Vector3(26.35f, -3.6f, -48.2f);
                    this.navigationFov = 51.50f;
                    break;
            }
        }
    }

    /// <summary>
    /// Linear search returning the first entry whose aspect matches. On a miss it builds a setup
    /// filled by SetDefault, appends it to cameraSetups and returns it.
    /// </summary>
    public ShipView.CameraSetup GetCameraConfig(CameraUtils.EAspectRatio _aspect)
    {
        for (int i = 0; i < cameraSetups.Count; i++)
        {
            if (cameraSetups[i].aspect == _aspect)
            {
                return cameraSetups[i];
            }
        }
        ShipView.CameraSetup newSetup = new ShipView.CameraSetup();
        newSetup.SetDefault(_aspect);
        cameraSetups.Add(newSetup);
        return newSetup;
    }

    #region Slots

    // ----------------------- List of Room Slots ------------------------
    public List<SlotView> slots = new List<SlotView>();

    #endregion

    #region Particles

    /// <summary>
    /// SetEngineParticlesEnabled toggles these objects, and the CloakedView getter registers the
    /// non-null ones for hiding.
    /// </summary>
    public List<GameObject> engineParticles = new List<GameObject>();

    /// <summary>
    /// Exploding picks prefabs from here at random, so the list needs at least one entry before
    /// Fall runs.
    /// </summary>
    public List<GameObject> explosionParticles = new List<GameObject>();

    /// <summary>
    /// Filled in Start from the children of OnDestroyExplosionsRoot. Exploding indexes it at
    /// random, so it also needs at least one entry.
    /// </summary>
    private List<BoxCollider> explosionAreas = new List<BoxCollider>();

    /// <summary>
    /// Exploding waits this plus a random 0 to randomTimeBetweenExplosions seconds between spawns.
    /// With the defaults the gaps fall between 0.1 and 1.1 seconds.
    /// </summary>
    private float minTimeBetweenExplosions = 0.1f;

    private float randomTimeBetweenExplosions = 1f;

    /// <summary>
    /// Pairs an HP threshold with a particle system. CheckDamageParticles plays the system while
    /// the HP percentage is below the threshold and stops it otherwise.
    /// </summary>
    [System.Serializable]
    public class DamageStruct
    {
        /// <summary>
        /// Percentage from 0 to 100, compared strictly. At exactly this percentage the particle is
        /// stopped.
        /// </summary>
        public float damageLevel;
        public ParticleSystem particle;
    }

    public List<DamageStruct> damageParticles = new List<DamageStruct>();

    #endregion

    #region Movement
    /// <summary>
    /// Local position captured in Awake. Update adds the bob, collision and shake offsets to it
    /// each frame instead of accumulating into the transform.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;
    /// <summary>
    /// While true, Update writes the local pose. StartUsingPhysics clears it so the rigidbody takes
    /// over.
    /// </summary>
    public bool localMoves = true;
    /// <summary>
    /// Peak bob offset, in local units, on both y and z.
    /// </summary>
    public float currentAmplitude = 0.34f;

    /// <summary>
    /// Accumulated drift toward the ship being collided with. It grows while shipToCollideWith is
    /// set and decays once it is cleared.
    /// </summary>
    private Vector3 collideMovement = Vector3.zero;
    /// <summary>
    /// Yaw and roll added while closing on a target, eased toward plus or minus 20 degrees, then
    /// decaying back to zero.
    /// </summary>
    private Vector3 collideRotation = Vector3.zero;

    /// <summary>
    /// Current bob offset. Its y and z are rewritten only on frames with no shake, so a shake
    /// freezes the bob where it was.
    /// </summary>
    private Vector3 localMove = Vector3.zero;
    /// <summary>
    /// Roll added during a shake; only its z is written.
    /// </summary>
    private Vector3 shakeRotation = Vector3.zero;
    /// <summary>
    /// Hit direction in local space with y and z zeroed, leaving only x. Its sign flips the
    /// direction of the bank.
    /// </summary>
    private Vector3 shakeDir = Vector3.up;
    /// <summary>
    /// Hit point in local space. Only the sign of its y is used, to choose the bank direction.
    /// </summary>
    private Vector3 shakePos = Vector3.zero;

    /// <summary>
    /// Speed Fall uses to build fallingVector: 10 unless a traveler supplies its own speed.
    /// </summary>
    private float travelingSpeed = 20f;
	/// <summary>
	/// Extra force added in each FixedUpdate while falling. It shrinks by its own fraction every
	/// physics step.
	/// </summary>
	private Vector3 fallingVector = Vector3.zero;
    #endregion

	#region HangarVars
	public float hangarFov = 42f;
	public Vector2 pinch = new Vector2(10, 80);
	#endregion
	
	public string onBuyParticle = string.Empty;

    /// <summary>
    /// Sets up the state the rest of the class relies on: the cached start pose, five empty piece
    /// slots, random bob speeds, the original-material snapshot, and a rigidbody with the body
    /// collider as a trigger and gravity off.
    /// </summary>
    public void Awake()
    {
        if (levelPiecesAnchor == null)
        {
            Log("ERROR!!! LINK missing in ship prefab: GameObject 'Upgrades' " +
                "link into 'ShipView/levelPiecesAnchor' " +
                "Customization pieces won't be loaded");
        }

        // Captured before any SetMovementAmplitude call, so SetOriginalMovementAmplitude restores
        // the inspector value.
        originalAmplitude = currentAmplitude;

        if (specialEffectActivate != null)
        {
            specialEffectActivate.SetActive(false);
        }

        // Captured once. While localMoves is on, Update overwrites the local position every frame
        // relative to this value, so moving the transform from elsewhere lasts only until the next
        // frame.
        startPosition = transform.localPosition;

        // Fixed count of five parts. SetAs, EndUpgradingPieces, CheckUpgradePieces and
        // AllPartsLoaded all loop over indices 0 to 4 of this array.
        tunningPieces = new TunningPiece[5];
        for (int i = 0; i < 5; i++)
        {
            tunningPieces[i] = new TunningPiece();
        }

        sinTime = 0;
        sinSpeed = UnityEngine.Random.Range(0.5f, 1f);
        cosSpeed = UnityEngine.Random.Range(0.5f, 1f);

        // The body collider becomes an enabled trigger, so contacts with other ships arrive
        // through OnTriggerEnter rather than as physical pushes.
        if (shipBody != null && shipBody.GetComponent<Collider>() != null)
        {
            SetColliderToTrigger(true);
        }

        //Save Original
        originalMaterials = new Dictionary<Renderer, Material[]>();
		// Renderer.materials hands back per-renderer material instances. ResetShipMaterials
		// reassigns these arrays later.
		Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in allRenderers)
		{
            // Dictionary.Add throws on a duplicate key. Each renderer appears once in
            // GetComponentsInChildren, so every key here is unique.
            originalMaterials.Add(renderer, renderer.materials);
		}

        // Passing true keeps the collider a trigger and gravity off. Fall later calls the same
        // setup with false through StartUsingPhysics.
        CreateRigidbody(true);
    }

    /// <summary>
    /// Keyed by renderer. Renderers added after the snapshot, such as loaded customization pieces,
    /// have no entry, and ResetShipMaterials leaves them unchanged.
    /// </summary>
    private Dictionary<Renderer, Material[]> originalMaterials; 

    /// <summary>
    /// Rebuilds the snapshot from the renderers currently in the children and discards the previous
    /// one.
    /// </summary>
    private void StoreOriginalMaterials()
    { 
        if(originalMaterials == null)
        {
            originalMaterials = new Dictionary<Renderer, Material[]>();
        }
        else
        {
            originalMaterials.Clear();
        }

        Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in allRenderers)
        {
            originalMaterials.Add(renderer, renderer.materials);
        }
    }

    /// <summary>
    /// Caches transform.parent on the first read while the field is null.
    /// </summary>
    private Transform ParentTransform
    {
        get
        {
            if (parentTransform == null)
            {
                parentTransform = transform.parent;
            }
            return parentTransform;
        }
    }

    /// <summary>
    /// Converts HP to a percentage; the float casts avoid integer division. For example, 30 of 120
    /// HP gives 25. Each entry's particle then plays if 25 is below its damageLevel and stops
    /// otherwise. The isPlaying checks avoid restarting a running system, since Update calls this
    /// every frame.
    /// </summary>
    public void CheckDamageParticles()
    {
        if (model != null)
        {
            float hpPercentage = ((float)model.currentHP / (float)model.maxHP) * 100;
            foreach (DamageStruct dStruc in damageParticles)
            {
                // Check damage level
                if (hpPercentage < dStruc.damageLevel)
                {
                    if (!dStruc.particle.isPlaying)
                    {
                        // Play(true) and Stop(true) also act on child particle systems.
                        dStruc.particle.Play(true);
                    }
                }
                else
                {
                    if (dStruc.particle.isPlaying)
                    {
						dStruc.particle.Stop(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Puts the locked material from Resources into every material slot of every child renderer. It
    /// then turns the engine effects off and disables the ship's mesh collider and the room
    /// colliders. If the material fails to load, the materials stay as they are but the other two
    /// steps still run.
    /// </summary>
    public void SetNotBuyable()
    {
        Material lockedMaterial = null;

        if (lockedMaterial == null)
        {
            lockedMaterial = Resources.Load("Materials/LockedMaterial") as Material;
        }

        if (lockedMaterial != null)
        {
            Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in allRenderers)
            {
                Material[] shipPartMaterials = renderer.materials;
                for (int i = 0; i < shipPartMaterials.Length; i++)
                {
                    // Every slot gets the same material asset. Writing the array back to
                    // renderer.materials is what applies it, because materials returns a copy of
                    // the array.
                    shipPartMaterials[i] = lockedMaterial;
                }
                renderer.materials = shipPartMaterials;
            }
        }
        SetEngineParticlesEnabled(false);

        DeactivateShipAndRoomColliders();
    }

    /// <summary>
    /// For each material slot that has a _BumpMap property, makes a new instance of the unlocked
    /// material carrying over that slot's _MainTex, _BumpMap and _Shininess. Other slots get the
    /// locked material. Both assets must load or no material changes; engine particles are turned
    /// off either way.
    /// </summary>
    public void SetUnlocked(bool inShop = false)
    {
        Material lockedMaterial = Resources.Load("Materials/LockedMaterial") as Material;
        Material unlockedMaterial = Resources.Load("Materials/UnLockedMaterial") as Material;

        if (lockedMaterial != null && unlockedMaterial != null)
        {
            Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in allRenderers)
            {
                Material[] materials = renderer.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = materials[i];

                    if (material.HasProperty("_BumpMap"))
                    {
                        Texture texture = materials[i].GetTexture("_MainTex");
                        Texture bumpMap = materials[i].GetTexture("_BumpMap");

                        // Stays 0 when the source shader has no _Shininess property.
                        float currentShineness = 0;
                        if (materials[i].HasProperty("_Shininess"))
                        {
                            currentShineness = materials[i].GetFloat("_Shininess");
                        }

                        Material newMat = new Material(unlockedMaterial);
                        newMat.SetTexture("_MainTex", texture);
                        newMat.SetTexture("_BumpMap", bumpMap);
                        newMat.SetFloat("_Shininess", currentShineness);

                        materials[i] = newMat;
                    }
                    else
                    {
                        materials[i] = lockedMaterial;
                    }
                }
                renderer.materials = materials;
            }
        }
        SetEngineParticlesEnabled(false);
    }

    /// <summary>
    /// Disables the first MeshCollider found in the children and the collider on each slot's room
    /// view, skipping slots with no room.
    /// </summary>
    public void DeactivateShipAndRoomColliders()
    {
        MeshCollider meshCollider = GetComponentInChildren<MeshCollider>();

        if(meshCollider != null)
            meshCollider.enabled = false;
        
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].roomView != null && slots[i].roomView.GetComponent<Collider>() != null)
                slots[i].roomView.GetComponent<Collider>().enabled = false;
        }
    }

    /// <summary>
    /// Reassigns the arrays captured in Awake or by StoreOriginalMaterials. This undoes
    /// SetNotBuyable, SetUnlocked, ChangeBumpMap and LoadSkin for the renderers present at capture
    /// time.
    /// </summary>
    public void ResetShipMaterials()
    {
        //Restore Original
        if(originalMaterials != null)
        {
            Renderer[] allRenderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in allRenderers)
            {
                if(originalMaterials.ContainsKey(renderer))
                    renderer.materials = originalMaterials[renderer];
            }
        }
    }

    /// <summary>
    /// Adds a ShipViewParent on the parent object that points back here, hides the ship when fleet
    /// management reports it exploring, collects explosion areas, links shipTarget and registers
    /// the event listeners. It needs transform.parent and OnDestroyExplosionsRoot to be non-null.
    /// </summary>
    public void Start()
    {
        ShipViewParent parent = transform.parent.gameObject.AddComponent<ShipViewParent>();
        parent.shipView = this;

        // Only for the local player's own ship with fleet management on: the GameObject is
        // deactivated while that ship's sku is out exploring.
        if (InstanceManager.Config.UseFleetManagement() && model != null && model.owner == InstanceManager.RequestNetwork.i_uid)
        {
            gameObject.SetActive(!InstanceManager.FleetManager.IsShipExploring(model.shipData.sku));
        }

        foreach (Transform area in OnDestroyExplosionsRoot.transform)
        {
            explosionAreas.Add(area.GetComponent<Collider>() as BoxCollider);
        }

        if (shipTarget == null)
        {
            shipTarget = gameObject.GetComponentInChildren<ShipTarget>();
        }
        if (shipTarget != null && model != null)
        {
            shipTarget.owner = model.owner;
        }

        // OnDestroy removes these same four listeners.
        EventManager.Instance.AddEventListener(EventManager.EventName.TravelerMovesBack, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipRepaired, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this, false);
        // With null future data, pieces get the current level and, only while the model is
        // upgrading, the target level.
        CheckUpgradePieces(null);
    }

    /// <summary>
    /// Loads each of the five parts from the sku the data gives for that index. It then passes the
    /// data to CheckUpgradePieces so the pieces can treat its level as the upcoming one.
    /// </summary>
    public void SetAs(ShipData _shipdata)
    {
        for (int i = 0; i < 5; i++)
        {
            LoadPart(i, _shipdata.GetPartSku(i));
        }
        CheckUpgradePieces(_shipdata);
    }

    /// <summary>
    /// Runs when a HangarUpgradeShip event matches this ship. It plays the level-up effect on each
    /// piece that is mid-upgrade, then reapplies levels from the model's current state.
    /// </summary>
    private void EndUpgradingPieces()
    {
        for (int i = 0; i < 5; i ++)
        {
            LevelPiece levelPiece = tunningPieces[i].levelScript;
            if (levelPiece != null && levelPiece.IsUpgradingLevels())
            {
                levelPiece.OnLevelUpEffect();
            }
        }
        CheckUpgradePieces();
    }

    /// <summary>
    /// Reads the current levelId from the model's ship definition, or -1 when missing. The
    /// upgrading level comes from the upgradeSku definition while the state is UPGRADING, otherwise
    /// from futureData, otherwise it stays 0; upgrading is true only in the UPGRADING case. Every
    /// loaded piece then receives SetLevel with these three values. A null model does nothing.
    /// </summary>
    private void CheckUpgradePieces(ShipData futureData = null)
    {
        if (model != null)
        {
            int level = 0;
            level = model.shipData.shipDefinition.GetAsInt("levelId", -1);

            int upgradingLevel = 0;
            bool upgrading = false;
            if (model.shipData.CurrentState == ShipData.EState.UPGRADING)
            {
                var def = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", model.shipData.upgradeSku);
                upgradingLevel = def.GetAsInt("levelId", -1);
                upgrading = true;
            }
            else if(futureData != null)
            {
                upgradingLevel = futureData.shipDefinition.GetAsInt("levelId", -1);
            }

            for (int i = 0; i < 5; i++)
            {
                LevelPiece levelPiece = tunningPieces[i].levelScript;
                if (levelPiece != null)
                {
                    levelPiece.SetLevel(level, upgradingLevel, upgrading);
                }
            }
        }
    }

    #region Events
    /// <summary>
    /// Handles the four events registered in Start. Each case casts ev to the type expected for its
    /// name. ShipRepaired, HangarUpgradeShip and RoomActivated also dereference model.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        Log("[ShipView] OnCustomEvent() type: " + type.ToString() + "  event: " + ev.ToString());
        switch (type)
        {
            case EventManager.EventName.TravelerMovesBack:
                // Only ships under physics are shifted. A traveler moving back by d moves this
                // ship and its world-space particles d units along -x, so they stay aligned with
                // the scene.
                if (usingPhysics)
                {
                    TravelerMovesBack tmb = ev as TravelerMovesBack;
                    transform.position += Vector3.left * tmb.distance;
                    MyUtils.MoveWorldParticles(gameObject, Vector3.left * tmb.distance);
                }
                break;
            case EventManager.EventName.ShipRepaired:
                // Repair feedback applies only while the player's flow site is SETTLEMENT and the
                // event's ship data is this model's. The HP is copied before the green sweep
                // starts.
                if (InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.SETTLEMENT)
                {
                    ShipRepaired shipRepaired = ev as ShipRepaired;
                    if (shipRepaired.ship == model.shipData)
                    {
                        model.currentHP = shipRepaired.ship.currentHP;
                        GreenLightEffect();
                    }
                }
                break;
            case EventManager.EventName.HangarUpgradeShip:
                HangarUpgradeShip hus = ev as HangarUpgradeShip;
                if (hus.upgrade == model.shipData)
                {
                    if (upgradeParticle != null)
                        upgradeParticle.Play();
                    EndUpgradingPieces();
                }
                break;
            case EventManager.EventName.RoomActivated:
                RoomActivated rA = ev as RoomActivated;
                // Reacts only to a special room with the same owner as this ship.
                if (rA.room.model.owner == model.owner && rA.room.model.IsSpecial())
                {
                    StartCoroutine(SpecialEffect());
                }
                break;
        }
    }

    /// <summary>
    /// Shows specialEffectActivate and hides specialEffectDeactivate, polls every frame until
    /// model.rooms[0] is no longer activated, waits one extra frame, then swaps them back. It
    /// watches rooms[0] whichever room raised the event.
    /// </summary>
    private System.Collections.IEnumerator SpecialEffect()
    {
        if (specialEffectActivate != null)
        {
            specialEffectActivate.SetActive(true);
        }
        if (specialEffectDeactivate != null)
        {
            specialEffectDeactivate.SetActive(false);
        }

        while (model.rooms[0].IsActivated())
        {
            yield return null;
        }

        yield return null;
        if (specialEffectActivate != null)
        {
            specialEffectActivate.SetActive(false);
        }
        if (specialEffectDeactivate != null)
        {
            specialEffectDeactivate.SetActive(true);
        }
    }

    #endregion

    /// <summary>
    /// Only stores the prefab; OnCollisionEnter spawns it when a falling ship hits the floor.
    /// </summary>
    public void SetImpactParcicle(GameObject impactPrefab)
    {
        impactParticle = impactPrefab;
    }

    /// <summary>
    /// Floor impacts are handled only while falling and with an impact prefab set; any other
    /// collision only logs.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
		Log("OnCollisionEnter");
		if (falling && impactParticle != null && collision.gameObject.layer == LayerMask.NameToLayer("Floor"))
        {
            if (explodeSoundOnCollision)
            {

                // Fall arms this flag and it is cleared here, so the destroyed sound plays on the
                // first floor contact only. Particles and the ShipCrash dispatch repeat on every
                // qualifying contact.
                explodeSoundOnCollision = false;
                InstanceManager.AudioManager.PlayClipAtPoint(shipDestroyedSound, this.transform.position, 1);

            }
			foreach (ContactPoint hit in collision.contacts)
			{
			   // One effect per contact point, parented to the ship so it follows the tumbling
			   // body.
			   GameObject particles = Instantiate(impactParticle, hit.point, transform.rotation) as GameObject;
			   particles.transform.parent = transform;
			}
            impactTime = 1;

			EventManager.Instance.DispatchEvent(EventManager.EventName.ShipCrash);
        }
    }

    /// <summary>
    /// Advances model time and refreshes damage particles every frame. While localMoves is on, it
    /// rebuilds the pose from scratch: position is startPosition plus collideMovement plus
    /// localMove, plus the shake offset during a shake. Rotation is collideRotation, plus
    /// shakeRotation during a shake.
    /// </summary>
    private void Update()
    {
        if (model != null)
            model.UpdateTime(Time.deltaTime);

        CheckDamageParticles();

        if (localMoves)
        {
            //Collider Handling
            if (shipToCollideWith != null)
            {
                // The target's position in the parent's space minus this ship's local position
                // gives a vector toward the target. With y dropped the drift stays horizontal, and
                // collideMovement moves along it at twice that vector per second.
                var localPoint = transform.parent.InverseTransformPoint(shipToCollideWith.transform.position);
                localPoint -= transform.localPosition;
                localPoint.y = 0;
                collideMovement += localPoint * Time.deltaTime * 2f;

                // With the target on the +x side, yaw eases toward +20 degrees and roll toward
                // -20; otherwise the angles are mirrored. Roll eases twice as fast as yaw.
                if (localPoint.x > 0)
                {
                    collideRotation.y = Mathf.Lerp(collideRotation.y, 20, Time.deltaTime);
                    collideRotation.z = Mathf.Lerp(collideRotation.z, -20, Time.deltaTime * 2f);
                }
                else
                {
                    collideRotation.y = Mathf.Lerp(collideRotation.y, -20f, Time.deltaTime);
                    collideRotation.z = Mathf.Lerp(collideRotation.z, 20f, Time.deltaTime * 2f);
                }
            }
            else
            {
                // Exponential decay back to rest: movement loses 1.6 and rotation 0.8 of itself
                // per second. At 60 fps that is about 2.7% of the movement per frame.
                collideMovement -= collideMovement * 0.8f * Time.deltaTime * 2f;
                collideRotation -= collideRotation * 0.8f * Time.deltaTime * 1f;
            }

            // Random hit vibration handling
            if (shakeTime > 0)
            {
                shakeTime -= Time.deltaTime;
                // A shake that runs out on this frame takes the else branch, which snaps to the
                // unshaken pose. The bob resumes on the next frame.
                if (shakeTime > 0)
                {
                    // Authored linear 0..1
                    float fractionComplete = shakeTime / shakeTotalTime;

                    // Lateral sway
                    float swayFactor = 0;
                    // swayFactor runs from 1 down to 0 over the first half of the shake and stays
                    // 0 for the second half. Sin of swayFactor times pi is therefore a single
                    // hump; at fraction 0.75, swayFactor is 0.5 and the bank is at its peak.
                    if (fractionComplete > .5)
                    {
                        swayFactor = fractionComplete / .5f - 1;
                    }

                    // Compute forcing factor for banking, sign waveform
                    float bankFactor = shakePos.y;
                    // A hit point at or above the local center gives -5 times the force, one below
                    // gives +5 times the force. The sign of shakeDir.x then flips it, and
                    // Mathf.Sign(0) counts as +1. A force of 5 peaks at 25 degrees.
                    if (bankFactor >= 0)
                    {
                        // Hit on left side, bank right
                        bankFactor = -shakeForce * 5;
                    }
                    else
                    {
                        bankFactor = shakeForce * 5;
                    }

                    shakeRotation.z = bankFactor * Mathf.Sin(swayFactor * Mathf.PI)
                                                 * Mathf.Sign(shakeDir.x); // Direction inversion for
                                                                           // reverse sway on +x hits

                    // UI Rotation application
                    transform.localEulerAngles = collideRotation + shakeRotation;

                    // Compute x/z circle
                    float distanceFromCenter = 1f - Mathf.Sqrt(1f - fractionComplete * fractionComplete);
                    // distanceFromCenter is 1 minus the square root of 1 minus f squared. It is 1
                    // at the hit (f = 1) and falls to 0; for example f = 0.6 gives 0.2. The ship
                    // is pushed furthest along shakeDir right at impact and eases back on a
                    // circular-arc profile.
                    transform.localPosition = collideMovement + startPosition +
                        localMove + shakeDir * distanceFromCenter * shakeForce;
                }
                else
                {
                    transform.localEulerAngles = collideRotation;
                    transform.localPosition = collideMovement + startPosition + localMove;
                }
            }
            else
            {
                // The bob phase advances only while no shake is active, so the bob picks up from
                // where it paused.
                sinTime += Time.deltaTime;
                // y and z use independent speeds, so the two axes drift out of step, each within
                // plus or minus currentAmplitude.
                localMove.y = Mathf.Sin(sinTime * sinSpeed) * currentAmplitude;
                localMove.z = Mathf.Sin(sinTime * cosSpeed) * currentAmplitude;
                transform.localPosition = collideMovement + startPosition + localMove;
                transform.localEulerAngles = collideRotation;
            }
        }
        else
        {
            // With localMoves off, the rigidbody owns the pose and only impactTime is counted down
            // here.
            impactTime -= Time.deltaTime;
        }
    }
 
    /// <summary>
    /// Arms a ship-to-ship collision. It stores the target, which Update then drifts toward, and a
    /// clone of delta to apply on contact. Any clone still pending is disposed first, so only one
    /// is held at a time. A strike sound that follows this ship is played.
    /// </summary>
    public void CollideAgainstView(ShipView collideAgainsTo, DeltaState delta)
    {
        // Set pending delta to be applied on vibration end
        if (shipCollideDelta != null)
        {
            // clean up any old delta waiting for vibration end (stop hurting)
            shipCollideDelta.DisposeClone();
            shipCollideDelta = null;
        }
        if (delta != null)
        {
            shipCollideDelta = delta.GetClone(); // Local copy on entry
        }
        // Loaded through Resources on every call.
        AudioClip target_crash = Resources.Load("sfx/Strike_inicio") as AudioClip;        
        InstanceManager.AudioManager.PlayClipAndFollow(target_crash, transform, 1f);        

        shipToCollideWith = collideAgainsTo;
    }

    /// <summary>
    /// Handles contact with another ship's ShipTarget. A hit from a ship with a controller while no
    /// collision is armed only starts a shake. With a collision armed and st owned by the target's
    /// owner, it dispatches ShipsCollision, applies the pending delta, clears the target and plays
    /// the strike sound.
    /// </summary>
    public void OnCollideWithShipTarget(ShipTarget st)
    {
        // Vibration calcuation
        if (st.GetController() != null && shipToCollideWith == null)
        {
            // The shake origin is 10 units above the ship, so for an upright ship the local hit
            // point is above center. The direction points from the other ship toward this one, and
            // the force is 5.
            ImpactVibration(base.transform.position + Vector3.up * 10f,
                (base.transform.position - st.GetController().view.transform.position ).normalized, 5f);
        }

        // Check collision against me, is not his target
        if (shipToCollideWith != null && st.owner == shipToCollideWith.model.owner)
        {
            ShipsCollision action = new ShipsCollision();
            action.ship1 = this;
            if (st.GetController() != null)
            {
                action.ship2 = st.GetController().view;
            }
            EventManager.Instance.DispatchEvent(action);

            // Compute dmg taked on this belonging players
            if (shipCollideDelta != null)
            {
                // Assumes every user key resolves to a ship in the current scene. A pilot's HP
                // changes by shipHP once, and zeroing it afterwards keeps a later pass from
                // applying it again. Room stuns are applied only inside this branch, so a user
                // with no HP change gets no stun.
                foreach (KeyValuePair<long, UserDelta> item in shipCollideDelta.usersDelta)
                {
                    ShipController pilot = InstanceManager.CurrentSceneManager.GetShipById(item.Key);
                    UserDelta ud = item.Value;

                    // Ship HP
                    if (ud.shipHP != 0)
                    {
                        pilot.OnChangeHealth(ud.shipHP);
                        ud.shipHP = 0; // Disable again

                        // Room stun
                        Dictionary<int, int> s = ud.stunned;
                        if (s != null)
                        {
                            foreach (KeyValuePair<int, int> room in s)
                            {
                                // Only positive stun values are applied, keyed by room index into
                                // pilot.model.rooms.
                                if (room.Value > 0)
                                {
                                    pilot.model.rooms[room.Key].ModStun(room.Value);
                                }
                            }
                        }
                    }
                }

                // Apply flare gain
                if (shipCollideDelta.usersDelta.ContainsKey(shipToCollideWith.model.owner))
                {
                    // Flares go to the collision target's owner only, and only if that owner
                    // appears in the delta.
                    shipToCollideWith.model.CurrentFlares += shipCollideDelta.usersDelta[shipToCollideWith.model.owner].flare;
                }

                // The clone made in CollideAgainstView is released once applied and the field
                // cleared, so it cannot be applied twice.
                shipCollideDelta.DisposeClone(); // Dispose local copy
                shipCollideDelta = null;
            }

            // Destroy
            shipToCollideWith = null;

            //Play Shield Damage sound
            InstanceManager.AudioManager.PlayClip("sfx/Strike", 1f);

        }
    }    

    /// <summary>
    /// Ignored unless this view has an armed target. Otherwise it handles the hit locally and then
    /// calls the other ship's view with this ship's own shipTarget, so both sides process the same
    /// contact.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
		ShipTarget st = (other.GetComponentInChildren<ShipTarget>());
        // If colliding against other ship and our view is set to a valid ship
        if (st != null && this.shipToCollideWith != null)
        {
            OnCollideWithShipTarget(st);
            ShipController remote = st.GetController();
            if (remote != null)
            {
                remote.view.OnCollideWithShipTarget(shipTarget);
            }
        }
    }

    /// <summary>
    /// Announces ShipStart with this view, then forwards StartEvent to each slot in list order.
    /// </summary>
    public void StartEvent()
    {
		ShipStart evt = new ShipStart();
		evt.ship = this;
		EventManager.Instance.DispatchEvent(evt);

        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].StartEvent();
        }
    }

    /// <summary>
    /// Removes the four listeners and dispatches GameObjectDestroyed only when
    /// EventManager.Instance is still non-null. It then drops references, disposes any pending
    /// collision delta clone and destroys the cloaked view if one was created.
    /// </summary>
    private void OnDestroy()
    {
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.TravelerMovesBack, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipRepaired, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
			GameObjectDestroyed goEvt = new GameObjectDestroyed();
			goEvt.go = gameObject;
			EventManager.Instance.DispatchEvent(goEvt);
		}

        slots = null;
        tunningPieces = null;
    
        model = null;
        rightShield = null;
        leftShield = null;
        engineParticles = null;
        explosionParticles = null;
        explosionAreas = null;
        OnDestroyExplosionsRoot = null;
        shipTarget = null;        
        damageParticles = null;

        shipDestroyedSound = null;       

        shipBody = null;
        impactParticle = null;
        upgradeParticle = null;
        hangarSmokePrefab = null;
        smokeSpawns = null;

        originalMaterials = null;        

		if (shipCollideDelta != null)
		{
			shipCollideDelta.DisposeClone();
			shipCollideDelta = null;
		}
		
        if (cloakedView != null)
        {
            cloakedView.Destroy();
            cloakedView = null;
        }

    }

    public void Recreate()
    {

    }

    // Physics Stuff ////////////////////////////////////////////////////////////////////////////
#region Physics

    public void ImpactVibration(Vector3 _pos, Vector3 _normal, float newShakeForce = 1)
    {
        // The normal is taken into local space and its y and z are zeroed, leaving only local x. A
        // normal straight along local z leaves shakeDir at zero, so there is no sideways push, and
        // the bank sign counts as +1.
        shakeDir = transform.InverseTransformDirection(_normal);
        shakeDir.y = shakeDir.z = 0; // normalize in horizontal world (ignore y/vertical axe and front z)		

        // This local shadows the field; every hit asks for a 1-second shake.
        float shakeTime = 1f;
        shakePos = transform.InverseTransformPoint(_pos);

        // When idle, it starts a fresh 1-second shake with the new force and leaves the expiry
        // time as it was. When already shaking, the remaining time becomes at least 1 second. The
        // force is replaced only by an equal or stronger hit, or once the previous force has
        // expired. For example, a force of 5 followed within a second by a force of 1 keeps 5.
        if (this.shakeTime <= 0)
        {
            this.shakeTime = shakeTime;
            this.shakeTotalTime = shakeTime;
            this.shakeForce = newShakeForce;
        }
        else
        {
            this.shakeTime = Mathf.Max(this.shakeTime, shakeTime);
            this.shakeTotalTime = Mathf.Max(this.shakeTotalTime, shakeTime);
            if (newShakeForce >= shakeForce || Time.timeSinceLevelLoad >= shakeForceTimeExpiresAt)
            {
                // Overwrite by greater force, renew expiration time
                this.shakeForce = newShakeForce;
                this.shakeForceTimeExpiresAt = Time.timeSinceLevelLoad + this.shakeTime;
            }
        }
    }

    /// <summary>
    /// While falling, cancels 85% of gravity with a mass-1 force, so the ship sinks at about 15% of
    /// g. It also pushes with fallingVector, which loses its own fraction per step, about 2% at 50
    /// Hz.
    /// </summary>
    void FixedUpdate()
    {
        if (falling)
        {
            GetComponent<Rigidbody>().AddForce(Vector3.up * -Physics.gravity.y * 0.85f + fallingVector);
            fallingVector -= fallingVector * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Sets the active state of each non-null engine effect object.
    /// </summary>
    private void SetEngineParticlesEnabled(bool value)
    {
        foreach (GameObject ps in engineParticles)
        {
            if (ps != null)
                ps.SetActive(value);
        }
    }

    /// <summary>
    /// Puts the ship under rigidbody control: fallingVector is cleared, Update stops writing the
    /// pose, and the body collider becomes solid with gravity on.
    /// </summary>
    public void StartUsingPhysics()
    {
        fallingVector = Vector3.zero;
        usingPhysics = true;
        localMoves = false;
        CreateRigidbody(false);
    }

    /// <summary>
    /// Adds a rigidbody (mass 1, drag 0.15, interpolated) only if none exists, so repeated calls
    /// keep the first one's settings. The body collider is then enabled and made either a trigger
    /// with gravity off or solid with gravity on.
    /// </summary>
    private void CreateRigidbody(bool trigger)
    {
        if (GetComponent<Rigidbody>() == null)
        {
            Rigidbody rb = gameObject.AddComponent<Rigidbody>();
            rb.mass = 1f;
            rb.drag = 0.15f;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
        }

        if (trigger)
        {
            shipBody.GetComponent<Collider>().enabled = true;
            shipBody.GetComponent<Collider>().isTrigger = true;
            GetComponent<Rigidbody>().useGravity = false;
        }
        else
        {
            shipBody.GetComponent<Collider>().enabled = true;
            shipBody.GetComponent<Collider>().isTrigger = false;
            GetComponent<Rigidbody>().useGravity = true;
        }
    }

    /// <summary>
    /// isTrigger and enabled take the same value, so false makes the collider solid and also
    /// disables it.
    /// </summary>
    public void SetColliderToTrigger(bool _b)
    {
        shipBody.GetComponent<Collider>().isTrigger = _b;
        shipBody.GetComponent<Collider>().enabled = _b;
    }

    /// <summary>
    /// Starts the crash. It dispatches ShipStartCrashing, switches to physics and sets falling.
    /// When a traveler exists it takes the traveler's speed and reparents the ship. It then sets
    /// the initial velocity and spin and starts Exploding, which never ends on its own.
    /// fallingSpeedCoef scales only the continuing push, not the initial velocity.
    /// </summary>
    public void Fall(float fallingSpeedCoef)
    {
        ShipStartCrashing shipCrash = new ShipStartCrashing();
        shipCrash.go = this.gameObject;
        EventManager.Instance.DispatchEvent(shipCrash);

        StartUsingPhysics();
        falling = true;

        travelingSpeed = 10f;
        if (InstanceManager.CurrentSceneManager.GetTraveler() != null)
        {
            Traveler traveler = InstanceManager.CurrentSceneManager.GetTraveler();
            travelingSpeed = traveler.speed;
            if (traveler is DefaultTraveler)
                impactParticle = (traveler as DefaultTraveler).collisionParticlePrefab;
            // Reparenting to the traveler's parent detaches the ship from its moving anchor. From
            // then on, TravelerMovesBack events move it by hand because usingPhysics is set.
            transform.parent = traveler.transform.parent;
        }

        // Forward along the ship's facing. For example, traveler speed 20 facing +z gives (0, 0,
        // 20): the initial velocity is 0.75 of that, 15, and the FixedUpdate push starts at 20
        // times fallingSpeedCoef.
        fallingVector = transform.rotation * Vector3.forward * travelingSpeed;
        // The integer overloads exclude the maximum. The yaw torque is a whole number from -500 to
        // 499. The roll torque is -position.z times 0 to 3, so ships on opposite sides of z = 0
        // roll opposite ways.
        GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(0, Random.RandomRange(-500, 500), -transform.position.z * Random.RandomRange(0, 4)));
        GetComponent<Rigidbody>().velocity = fallingVector * 0.75f;
        fallingVector = fallingVector * fallingSpeedCoef;
        explodeSoundOnCollision = true;
        StartCoroutine(Exploding());
    }

    #endregion

    /// <summary>
    /// Set by CollideAgainstView and cleared when OnCollideWithShipTarget resolves the collision.
    /// While set, Update drifts toward it and OnTriggerEnter reacts to contacts.
    /// </summary>
    ShipView shipToCollideWith = null;
    /// <summary>
    /// Cloned delta owned by this view. Each path that drops it calls DisposeClone first.
    /// </summary>
    DeltaState shipCollideDelta = null;

    /// <summary>
    /// One-shot flag for the destroyed sound on the first floor contact after Fall.
    /// </summary>
    bool explodeSoundOnCollision = false;

    /// <summary>
    /// Set at the end of LoadSkin and LoadSkinAsync, even when the skin definition is missing.
    /// </summary>
    private bool skinLoaded;

    /// <summary>
    /// Returns the first slot whose room view's model has this roomId, or null.
    /// </summary>
    public SlotView GetSlotFromRoomId(int roomId)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].roomView != null && slots[i].roomView.model.roomId == roomId)
            {
                return slots[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Each pass picks a random area and a random prefab and spawns the prefab at the area's
    /// GetRandomPoint passed through the area's TransformPoint. It parents the instance to the area
    /// and waits 0.1 to 1.1 seconds by default. The loop only ends when the coroutine is stopped or
    /// the object is destroyed or deactivated.
    /// </summary>
    private System.Collections.IEnumerator Exploding()
    {
        int index = 0;
        if (shipDestroyedSound != null)
        {
            InstanceManager.AudioManager.PlayClipAtPoint(shipDestroyedSound, this.transform.position, 1);
        }

        while (true)
        {
            index = UnityEngine.Random.Range(0, explosionAreas.Count);
            BoxCollider bc = explosionAreas[index];
            index = UnityEngine.Random.Range(0, explosionParticles.Count);
            Vector3 p = bc.transform.TransformPoint(bc.GetRandomPoint());

            GameObject go = GameObject.Instantiate(explosionParticles[index], p, bc.transform.rotation) as GameObject;
            go.transform.parent = bc.transform;

            yield return new WaitForSeconds(minTimeBetweenExplosions + UnityEngine.Random.Range(0, randomTimeBetweenExplosions));
        }
    }
    
    #region Slots, rooms and assemblage stuff

    /// <summary>
    /// Removes a room from the view, the model and the data. The slot's room view scales to zero
    /// over 0.25 seconds and is destroyed at that moment. Every RoomModel with this data is
    /// removed, and finally the ship data disassembles it.
    /// </summary>
    public void Disassemble(RoomData room)
    {
        foreach (SlotView sv in slots)
        {
            if (sv.roomView != null && sv.roomView.model.roomData == room)
            {
                sv.roomView.gameObject.transform.scaleTo(0.25f, Vector3.zero);
                Destroy(sv.roomView.gameObject, 0.25f);
                sv.roomView = null;
            }
        }

        // Walking backward lets Remove run without skipping the entry that slides into the removed
        // index.
        for (int i = model.rooms.Count - 1; i >= 0; i--)
        {
            if (model.rooms[i].roomData == room)
            {
                model.rooms.Remove(model.rooms[i]);
            }
        }
        model.shipData.Disassemble(room);
    }

	/// <summary>
	/// Fills only an empty slot that accepts the room; otherwise it returns null and changes
	/// nothing. The room prefab grows from zero to its authored scale over 0.25 seconds.
	/// </summary>
	public SlotView Assemble(RoomData data, int slotIndex, int roomIndex)
	{
		if (slots[slotIndex].roomView == null && slots[slotIndex].IsValidRoom(data))
		{
			GameObject go = data.CreatePrefab();
			go.GetComponent<Collider>().enabled = true;

			RoomView rv = go.GetComponent<RoomView>();
			SlotView slot = slots[slotIndex];

			slot.SetRoom(rv);
            slot.parentShip = this; 

			Vector3 localScale = go.transform.localScale;
			go.transform.localScale = Vector3.zero;
			go.transform.scaleTo(0.25f, localScale);

			rv.model.roomId = roomIndex;

			// Pads model.rooms with blank RoomModels so Insert stays in range. With 2 rooms and
			// roomIndex 4, two blanks are added and the room lands at index 4. Insert shifts later
			// entries up without changing their roomId.
			while (model.rooms.Count < roomIndex)
			{
				model.rooms.Add(new RoomModel());
			}
			model.rooms.Insert(roomIndex, rv.model);
			model.shipData.Assemble(data, roomIndex);

			return slot;
		}
		return null;
	}

    /// <summary>
    /// Sets roomId to list position for as many entries as shipData.rooms has, so model.rooms must
    /// hold at least that many.
    /// </summary>
    void FixIds()
    {
        for (int i = 0; i < model.shipData.rooms.Count; i++)
        {
            model.rooms[i].roomId = i;
        }
    }

    #endregion


    #region Color/Materials handling
    /// <summary>
    /// Plays the repair sound and swaps ship-shader materials to the green-line shader, collecting
    /// the new instances. It then starts the line sweep on them.
    /// </summary>
    public void GreenLightEffect()
    {
        InstanceManager.AudioManager.PlayClip("sfx/Repair in Hangar", 1f);
        List<Material> materials = new List<Material>();
        ChangeBumpMap(GREEN_LINE_SHADER, BUMP_SHADER, materials);

        StartCoroutine(GreeLineGoingUp(materials));
    }

    /// <summary>
    /// Raises _LineY by 20 units over 5 seconds; at t = 2.5 the line sits 10 units above startY.
    /// The materials are then swapped back to the ship shader. startY is fixed when the sweep
    /// begins, so ship movement during it is not followed.
    /// </summary>
    private System.Collections.IEnumerator GreeLineGoingUp(List<Material> ms)
    {
        float t = 0, duration = 5;
        float startY = transform.position.y - 2.75f; // 0 es en medio de la nave, restar -2.75 es el +/- limite inferior de la nave, +20 deja un margen de 4 por  encima de la 'seta' superior de la nave
        
        while (t <= duration)
        {
            float y = startY + (t / duration) * 20;
            foreach (Material m in ms)
            {
                m.SetFloat("_LineY", y);
            }

            yield return null;
            t += Time.deltaTime;
        }

        ChangeBumpMap(BUMP_SHADER, GREEN_LINE_SHADER);
    }

    /// <summary>
    /// For each child renderer, replaces every material whose shader name equals oldShaderName with
    /// a new material on newShaderName. _Shininess, _MainTex and _BumpMap are copied over, and the
    /// array is written back. When newMaterials is given, it collects every material on that
    /// renderer now using newShaderName, including ones that already did.
    /// </summary>
    public void ChangeBumpMap(string newShaderName, string oldShaderName, List <Material> newMaterials = null)
    {
        Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in allRenderers)
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].shader.name == oldShaderName)
                {
                    Shader bumpShader = Shader.Find(newShaderName);
                    Material newMat = new Material(bumpShader);
                    newMat.SetFloat("_Shininess", materials[i].GetFloat("_Shininess"));
                    newMat.SetTexture("_MainTex", materials[i].GetTexture("_MainTex"));
                    newMat.SetTexture("_BumpMap", materials[i].GetTexture("_BumpMap"));
                    materials[i] = newMat;
                }
            }
            renderer.materials = materials;

            if (newMaterials != null)
            {
                // Collected from renderer.materials after the assignment, so these are the
                // materials the renderer now uses.
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    if (renderer.materials[i].shader.name == newShaderName)
                    {
                        newMaterials.Add(renderer.materials[i]);
                    }
                }
            }

        }
    }

    #endregion
    
    #region Effects
    /// <summary>
    /// Sets the loop flag and starts a coroutine. Calling it again while one is running starts a
    /// second loop on the same flag, so a single EndHangarSmoke stops both.
    /// </summary>
    public void StartHangarSmoke(float _startDelay)
    {
        hangarSmokeEnabled = true;
        StartCoroutine(HangarSmoke(_startDelay));
    }

    public void EndHangarSmoke()
    {
        hangarSmokeEnabled = false;       
    }

    /// <summary>
    /// After the start delay, while enabled, spawns one smoke instance at a random spawn child and
    /// then waits. The integer Range excludes childCount, so r is always a valid child. With no
    /// children r is 0, and the check skips spawning.
    /// </summary>
    System.Collections.IEnumerator HangarSmoke(float _startDelay)
    {
        yield return new WaitForSeconds(_startDelay);

        while (hangarSmokeEnabled)
        {
            if (smokeSpawns != null)
            {
                int r = UnityEngine.Random.Range(0, smokeSpawns.childCount);
                if (r < smokeSpawns.childCount)
                {
                    GameObject go = GameObject.Instantiate<GameObject>(hangarSmokePrefab);
                    go.transform.parent = smokeSpawns.GetChild(r);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
            }

            // The float overload applies, so the wait is any value from 1 to 10 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(1, 10f));
        }
    }

    #endregion
    #region Skin / Piece Loading

    /// <summary>
    /// Splits the skin definition's "materials" value on commas. It assigns each loaded material to
    /// shipBody's renderer slot at the same position. Entries that fail to load, or that go past
    /// the slot count, leave the slot unchanged; three names on a two-slot renderer apply the first
    /// two and ignore the third.
    /// </summary>
    public void LoadSkin(string skin_sku)
    {
        DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", skin_sku);

        if (def != null)
        {
            string materialsSet = def.Get("materials");
            if (!string.IsNullOrEmpty(materialsSet))
            {
                // Load material set on "materials" node
                string[] materialsChanges = materialsSet.Split(',');

                Material[] materialsToModify = shipBody.GetComponent<Renderer>().materials;
                int index = 0;
                foreach (string materialChange in materialsChanges)
                {
                    Material newMat = InstanceManager.AssetLoader.Load(materialChange) as Material;
                    if (newMat != null && index < materialsToModify.Length)
                    {
                        materialsToModify[index] = newMat;
                    }
                    index++;
                }

                shipBody.GetComponent<Renderer>().materials = materialsToModify;
            }
        }
        skinLoaded = true;
    }

    /// <summary>
    /// Same mapping as LoadSkin, but each material is requested with LoadAsync and awaited frame by
    /// frame before the next request, so loads run one after another. The array is applied only if
    /// shipBody still exists. After one more frame skinLoaded is set and the callback runs if this
    /// view is still alive.
    /// </summary>
    public IEnumerator LoadSkinAsync(string skin_sku, Callback _callback = null)
    {
        DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", skin_sku);
        if (def != null)
        {
            string materialsSet = def.Get("materials");
            if (!string.IsNullOrEmpty(materialsSet))
            {
                // Load material set on "materials" node
                string[] materialsChanges = materialsSet.Split(',');

                Material[] materialsToModify = shipBody.GetComponent<Renderer>().materials;
                // Async loading:
                // - Wait per change replacement (async loading)
                int index = 0;
                bool wait;
                Material newMat;
                foreach (string materialChange in materialsChanges)
                {
                    // Each wait
                    wait = true;
                    newMat = null;
                    InstanceManager.AssetLoader.LoadAsync(materialChange, delegate (UnityEngine.Object objectMat, int id)
                    {
                        if (objectMat != null)
                        {
                            newMat = objectMat as Material;
                        }
                        wait = false;
                    });

                    // Waits until the load callback clears wait; newMat, set in the same callback,
                    // is read only after that.
                    while (wait)
                    {
                        yield return null;
                    }

                    // Apply once loaded
                    if (newMat != null && index < materialsToModify.Length)
                    {
                        materialsToModify[index] = newMat;
                    }
                    index++;
                }

                if(shipBody)
                {
                    shipBody.GetComponent<Renderer>().materials = materialsToModify;
                }                
            }
        }

        yield return null;
        skinLoaded = true;
        // Unity overloads this comparison, so it is false once the component has been destroyed
        // and the callback is skipped.
        if (this != null && _callback != null)
        {
            _callback(gameObject);
        }
    }

    public bool IsSkinLoaded()
    {
        return skinLoaded;
    }

    /// <summary>
    /// Does nothing if the slot already holds this sku; otherwise it destroys the slot's current
    /// piece. For a non-empty sku with a ship_parts definition and an asset name, it loads the
    /// prefab synchronously and instantiates it under levelPiecesAnchor with an identity local
    /// pose, then records it. An empty sku just clears the slot. model must be set when the piece
    /// has a LevelPiece.
    /// </summary>
    public void LoadPart(int partIndex, string part_sku)
    {
        Log("(customization) Request piece ' " + part_sku + "' ...");
        bool needsToChange = true;

        if (tunningPieces[partIndex].currentSku == part_sku)
        {
            needsToChange = false;
        }
        else
        {
            RemovePartAt(partIndex);
        }

        // Check and load skin and tunning piece
        if (needsToChange && !string.IsNullOrEmpty(part_sku))
        {
            var def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", part_sku);
            if (def != null)
            {
                string assetName = def.Get("assetName");
                if (!string.IsNullOrEmpty(assetName) && levelPiecesAnchor != null)
                {
                    Log("(customization) Loading piece '" + part_sku + "' / " + assetName + ".prefab (SUCCESS)");
                    GameObject go = InstanceManager.AssetLoader.Load(assetName) as GameObject;
                    if (go == null)
                    {
                        LogError("(customization) Loading " + part_sku + " / " + assetName + ".prefab (NOT FOUND!)");
                    }
                    else
                    {
                        GameObject newPiece = GameObject.Instantiate<GameObject>(go) as GameObject;
                        newPiece.transform.parent = levelPiecesAnchor;
                        newPiece.transform.localPosition = Vector3.zero;
                        newPiece.transform.localRotation = Quaternion.identity;
                        newPiece.transform.localScale = Vector3.one;

                        //Store new piece
                        TunningPiece piece = tunningPieces[partIndex];
                        // The slot gets no pending async id. A LoadPartAsync completion for this
                        // slot compares its own id against this value.
                        piece.asyncLoadingId = -1;
                        piece.gameObject = newPiece;
                        piece.currentSku = part_sku;

                        //Find LevelPiece inside (ReassemblyScript)
                        LevelPiece[] levelScripts = newPiece.GetComponentsInChildren<LevelPiece>(true);
                        // The search includes inactive children, and only the first LevelPiece
                        // found is used.
                        if (levelScripts.Length > 0)
                        {
                            LevelPiece levelPiece = levelScripts[0];
                            piece.levelScript = levelPiece;
                            if (levelPiece != null)
                            {
                                levelPiece.SetTierToUnlock(model.shipData.GetLevelNecessaryForIndexPiece(partIndex));
                            }
                        }
                        else
                        {
                            LogError("(customization) Error loading piece" + part_sku);
                        }
                    }
                }
                else // Loaded/Not found
                {
                    LogError("(customization) Loading " + part_sku + " / " + assetName + ".prefab (NOT FOUND!)");
                }
            }
            else
            {
                LogError("(customization) Part '" + part_sku + "' Not Found in content (shipPartsDefinitions.xml)");
            }
        }
    }

    /// <summary>
    /// Destroys the slot's piece instance, if any, and clears its sku, level script and async id.
    /// </summary>
    public void RemovePartAt(int partIndex)
    {
        TunningPiece piece = tunningPieces[partIndex];
        piece.Reset();
    }

    /// <summary>
    /// Coroutine version of LoadPart. If the slot already holds this sku, the callback fires at
    /// once. Otherwise the slot is reset and the prefab requested with LoadAsync, and the returned
    /// id is stored on the slot. The completion acts only while that id still matches, so a later
    /// request or reset for the slot makes an older completion drop its result. Unlike LoadPart, an
    /// empty sku still goes to the definition lookup.
    /// </summary>
    public IEnumerator LoadPartAsync(int partIndex, string part_sku, Callback _callback = null)
    {
        Log("(customization) Request piece '" + part_sku + "' ...");
        bool needsToChange = true;

        if (tunningPieces[partIndex].currentSku == part_sku)
        {
            needsToChange = false;

            if (this != null && _callback != null)
            {
                _callback(gameObject);
                _callback = null; // Don't double-execute invokation
            }
        }
        else
        {
            RemovePartAt(partIndex);
        }

        if (needsToChange)
        {
            var def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", part_sku);
            if (def != null)
            {
                string assetName = def.Get("assetName");
                // With no asset name or no anchor, nothing is requested; loaded starts true and
                // the wait below ends at once.
                bool loaded = string.IsNullOrEmpty(assetName) || levelPiecesAnchor == null;
                if (!string.IsNullOrEmpty(assetName) && levelPiecesAnchor != null)
                {
                    TunningPiece newPiece = tunningPieces[partIndex];
                    newPiece.asyncLoadingId = InstanceManager.AssetLoader.LoadAsync(assetName, delegate (UnityEngine.Object go, int loadingId)
                    {
                        // A completion whose id no longer matches the slot goes to the else
                        // branch: nothing is instantiated and the callback is cleared.
                        if (loadingId == newPiece.asyncLoadingId)
                        {
                            if (go != null && levelPiecesAnchor != null)
                            {
                                Log("(customization) Loading piece '" + part_sku + "' / " + assetName + ".prefab (SUCCESS)");
                                GameObject newObj = GameObject.Instantiate(go) as GameObject;
                                newObj.transform.parent = levelPiecesAnchor;
                                newObj.transform.localPosition = Vector3.zero;
                                newObj.transform.localRotation = Quaternion.identity;
                                newObj.transform.localScale = Vector3.one;

                                newPiece.gameObject = newObj;
                                newPiece.currentSku = part_sku;

                                //Find LevelPiece inside (ReassemblyScript)
                                LevelPiece[] levelScripts = newObj.GetComponentsInChildren<LevelPiece>(true);
                                if (levelScripts.Length > 0)
                                {
                                    LevelPiece levelPiece = levelScripts[0];
                                    newPiece.levelScript = levelPiece;
                                    if (levelPiece != null)
                                    {
                                        levelPiece.SetTierToUnlock(model.shipData.GetLevelNecessaryForIndexPiece(partIndex));
                                    }
                                }
                                else
                                {
                                    Log("(customization) Error loading piece: " + part_sku);
                                }
                            }
                            else// Loaded/Not found
                            {
                                Log("(customization) Loading " + part_sku + " / " + assetName + ".prefab (NOT FOUND!)");
                            }
                            loaded = true;
                        }
                        else
                        {
                            // The lambda and the coroutine share the captured _callback, so
                            // clearing it here means no callback runs for a superseded request.
                            _callback = null;
                            loaded = true;
                        }
                    });
                }

                // The completion lambda sets this same captured local, which ends the wait.
                while (!loaded)
                {
                    yield return null;
                }

                if (this != null && _callback != null)
                {
                    _callback(gameObject);
                    _callback = null; // Don't double-execute invokation
                }
            }
            else
            {
                Log("(customization) Part '" + part_sku + "' Not Found in content (shipPartsDefinitions.xml)");
            }
        }
    }

    /// <summary>
    /// Returns true unless some part index that the ship data says to show has a non-empty sku but
    /// no instantiated piece. The loop stops at the first such index and the result is logged.
    /// </summary>
    public bool AllPartsLoaded()
    {
        bool loaded = true;
        for (int i = 0; i < 5 && loaded; i++)
        {
            if (model.shipData.ShouldShowPiece(i))
            {
                if (!string.IsNullOrEmpty(model.shipData.GetPartSku(i)))
                {
                    if (tunningPieces[i].gameObject == null)
                    {
                        loaded = false;
                    }
                }
            }
        }
        Log("(customization) AllPartsLoaded() of ship '" + model.shipData.sku + "': " + (loaded ? "SUCCESS" : "FAILED"));
        return loaded;
    }
    
    /// <summary>
    /// Checks only that an instance exists, not which sku it is.
    /// </summary>
    public bool IsPartLoaded(int index)
    {
        return tunningPieces[index].gameObject != null;
    }

    #endregion

    #region Special Upgrade Handling
    /// <summary>
    /// Lets the model replace its special room, then dispatches SpecialReplaced carrying
    /// model.rooms[0] as it stands after the replacement.
    /// </summary>
    public void ExecuteSpecialReplacement()
    {
        model.ReplaceWithNextSpecial();
        SpecialReplaced evt = new SpecialReplaced();
        evt.room = model.rooms[0];
        EventManager.Instance.DispatchEvent(evt);
    }
    #endregion

    #region Advancement Handling

    /// <summary>
    /// Update uses the new amplitude for the idle bob from the next frame.
    /// </summary>
    public void SetMovementAmplitude(float newAplitude)
    {
        currentAmplitude = newAplitude;
    }

    public void SetOriginalMovementAmplitude()
    {
        SetMovementAmplitude(originalAmplitude);
    }

    #endregion

    #region Logs

    /// <summary>
    /// Both helpers prefix "[ShipView]" and depend on the log field, which is true by default.
    /// Setting it false silences errors as well.
    /// </summary>
    private void Log(string str)
    {
        if(log)
        {
            UnityEngine.Debug.Log("[ShipView] " + str);
        }
    }
    private void LogError(string str)
    {
        if (log)
        {
            UnityEngine.Debug.LogError("[ShipView] " + str);
        }
    }

    #endregion

    private CloakedView cloakedView = null;

    /// <summary>
    /// Created on first access: set up on this GameObject and given every non-null engine effect
    /// and damage particle object to hide. Entries added to those lists afterwards are not
    /// registered. OnDestroy destroys it only if it was created.
    /// </summary>
    public CloakedView CloakedView
    {
        get
        {
            if (cloakedView == null)
            {
                cloakedView = new CloakedView();
                cloakedView.Setup(gameObject);

                if (engineParticles != null)
                {
                    for (int i = 0, cnt = engineParticles.Count; i < cnt; i++)
                    {
                        if (engineParticles[i] != null)
                        {
                            cloakedView.AddParticleToHide(engineParticles[i]);
                        }
                    }
                }

                if (damageParticles != null)
                {
                    for (int i = 0, cnt = damageParticles.Count; i < cnt; i++)
                    {
                        if (damageParticles[i].particle != null)
                        {
                            cloakedView.AddParticleToHide(damageParticles[i].particle.gameObject);
                        }
                    }
                }
            }

            return cloakedView;
        }
    }

    bool log = true;
    /// <summary>
    /// Record for one customization slot. Reset destroys the instance and returns every field to
    /// the constructor values; an asyncLoadingId of -1 means no async load is pending.
    /// </summary>
    private class TunningPiece
    {
        public GameObject gameObject;
        public LevelPiece levelScript;
        public string currentSku;
        public int asyncLoadingId;

        public TunningPiece()
        {
            gameObject = null;
            levelScript = null;
            currentSku = string.Empty;
            asyncLoadingId = -1;
        }

        public void Reset()
        {
            if (gameObject != null)
            {
                UnityEngine.MonoBehaviour.Destroy(gameObject);
            }
            gameObject = null;
            levelScript = null;
            currentSku = string.Empty;
            asyncLoadingId = -1;
        }
    }
}
