/*
 * Drives one ship room tile in the UI. It builds the tile's icon and labels from room data, picks
 * which widgets show and in which colors for each mode and view mode, and animates battle
 * feedback. SetInfo or SetRoomData must run first, since Update returns early while room is null.
 * In battle mode, each frame UpdateBattleMode reads the room model to choose a view mode and a
 * feedback state, which SetViewMode and SetFeedback then apply. Events subscribed in Start and
 * removed in OnDestroy trigger the activation flash, hit shake and repair particles for the
 * matching room, while selection swaps to BATTLE_SELECTED and Deselect restores the saved view
 * mode.
 */
using UnityEngine;


/// <summary>
/// A MonoBehaviour for a single tile. Implementing EventListener lets EventManager deliver the four
/// subscribed events to OnCustomEvent.
/// </summary>
public class RoomButton : MonoBehaviour, EventListener {

    //BG
    private bool selected = false;
    /// <summary>
    /// Parent for particle and repair prefabs spawned by CheckEffect and RepairEffect. HitEffect
    /// shakes it and EndHitEffect recenters it, and FlipRoom hides it while the background flips.
    /// </summary>
    public GameObject anchor;
    /// <summary>
    /// Set only by SetInfo. UpdateBattleMode asks it whether the room is ready, so battle mode
    /// needs SetInfo and not SetRoomData alone.
    /// </summary>
    private ShipModel ship;

    //Public Info
    [HideInInspector]
    public RoomModel room;
    /// <summary>
    /// The room data shown on the tile, set by SetRoomData. It can be set without a room model, in
    /// which case room stays null and costText falls back to the definition's costEnergy text.
    /// </summary>
    [HideInInspector]
    public RoomData data;

    //Labels
    public UILabel labelName;
    public UILabel labelNameBottom;

    //Images
    public UITexture icon;
    /// <summary>
    /// Filled lazily by IconTransform on first access.
    /// </summary>
    private Transform iconTransform;
    /// <summary>
    /// An instance of the prefab named by the definition's iconName, parented next to icon. While
    /// it exists the icon widget is disabled and this object shows the picture, but icon's
    /// transform and color are still driven alongside it.
    /// </summary>
    private GameObject roomIcon;
    /// <summary>
    /// Widgets of roomIcon that SetIconColor tints together with icon. Null means not yet looked up
    /// or none found, and SetIconColor refills it on demand.
    /// </summary>
    private UIWidget[] roomIconWidgets;
    private Transform roomIconTransform;
    public UISprite back;
    public UISprite back1;//Para mostrar las sombras de stack
    public UISprite back2;//Para mostrar las sombras de stack
    public UISprite blur;
    public UISprite glow;
    /// <summary>
    /// A ButtonShopGlow on this same object, looked up at most once by
    /// EncourageUpgrade_EnableGlowEffects.
    /// </summary>
    private ButtonShopGlow backGlowEffect;
    public UISprite readySprite;
    public UISprite piercingSprite;
    public UISprite blockableSprite;

    //Health 
    public GameObject healthRoot;
    public UISprite healthBar;
    public UISprite healthBack;

    //Energy
    public GameObject energyRoot;
    public UISprite energyIcon;
    public UILabel costText;

    //Type
    public GameObject typeRoot;
    public UISprite typeIcon;
    public UILabel typeText;

    //Loading bar
    public UISprite loadingBar;

    //Animations
    private Vector3 startPosition;
    /// <summary>
    /// Phase of the sine used by DyingEffect. It grows by 5 per second of frame time and nothing
    /// resets it, so the pulse resumes where it left off.
    /// </summary>
    private float dyingDelta = 0;
    private float hitEffect = 0f;//This controls the trembling effect, as well as the color change
    /// <summary>
    /// Length of the hit shake in seconds. ShipDamageImpact loads hitEffect with it, and hitEffect
    /// / EFFECT_TIME then falls from 1 to 0 as the tint weight toward the dead colors.
    /// </summary>
    const float EFFECT_TIME = 0.2f;

    //Particles
    public GameObject raritiesParticleTransform = null;//Rarity particles
    public GameObject stunParticlePrefab = null;
    /// <summary>
    /// This and the other ParticleSystem fields start null; CheckEffect creates each one the first
    /// time its condition is true and then keeps reusing it.
    /// </summary>
    private ParticleSystem stunParticle;
    public GameObject chargeParticlePrefab = null;
    private ParticleSystem chargeParticle;
    public GameObject burningParticlePrefab = null;
    private ParticleSystem burningParticle;
    public GameObject repairParticlePrefab = null;
    public GameObject dpsParticlePrefab;
    private ParticleSystem dpsParticle;

    //ExclamationMark
    public GameObject exclamationMark;

    //Particle targets
    public Transform aimingAnchor;

    //Conditional visibility objects
    public GameObject powerContainer = null;
    public UILabel powerLabel;
    public UISprite powerIcon;

    /// <summary>
    /// Deselect clears this, and nothing else in this class sets it.
    /// </summary>
    [HideInInspector]
    public bool readyToBeActivated = false;

    public GameObject upgradeBar;//Used by shop RoomInfoUI
    public UISprite[] roomOrderSquares;//Used by shop RoomInfoUI
    public UISprite[] roomOrderBorders;//Used by shop RoomInfoUI

    public UILabel dragHere;

    //Room activation flash
    public UISprite theFlash;
    public Transform arrowAnchor;

    public Transform tutorialFocusAnchor = null;

    //Room In Edit Shortcuts
    [HideInInspector]
    public EditShipUI editShipUI;
    public GameObject shortcutUpAnchorGO;
    public VALLARAButton shortcutUpUpgradeVALLARAButton;
    public UISprite shortcutUpLinesSprite;
    public GameObject shortcutDownAnchorGO;
    public VALLARAButton shortcutDownUpgradeVALLARAButton;
    public UISprite shortcutDownLinesSprite;

    public UILabel roomTierLabel;
    public GameObject exclamationMarkUpgrade = null;
    public GameObject shortCutUpExclamationMarkUpgrade = null;
    public GameObject shortCutDownExclamationMarkUpgrade = null;

    //Room visibility structure
    public enum EButtonMode
    {
        BATTLE,
        EDIT,
        INVENTORY,
        PLUNDER_REWARD,
        BATTLE_ENEMY
    };

    public enum EButtonViewMode {
        NONE,
        //Edit mode
        EDIT_SELECTED,      //Grey bg, normal icon, always drawn above normal, not useful and to remove
        EDIT_TO_REMOVE,     //Grey bg, darker icon, always drawn under to edit but above not useful
        EDIT_NOT_USEFUL,    //Normal bg, darker icon, always drawn under not useful but above invisible
        EDIT_NORMAL,        //Normal bg, normal icon, but drawn next to background. Always drawn behind not useful
        EDIT_INVISIBLE,     //No bg, No icon, but drawn behind not useful but above the background
        EDIT_DISABLED,      //Disabled, used for showing information about the non-equiped rooms and disabled rooms
        EDIT_EMPTY,         //Appearance of empty square

        //Battle preparation mode
        READY,              //Normal bg, normal icon, ready
        NOT_READY,          //Normal bg, darker icon, not ready
        BATTLE_SELECTED,    //Red bg, normal icon, selected

        //Battle mode
        HEAVILY_DAMAGED,    //Normal bg, pink icon, room flashes red every N seconds
        DESTROYED,          //Grey bg, no icon, outline contains bg

        //Not necessarily Battle preparation mode
        BASIC
    };
    /// <summary>
    /// Only BATTLE adds per-frame work in Update; SetMode applies the one-off widget changes for
    /// each mode.
    /// </summary>
    public EButtonMode currentMode = EButtonMode.BATTLE;
    /// <summary>
    /// Starts as EDIT_DISABLED, so the first SetViewMode to another mode runs the EDIT_DISABLED
    /// leave branch, which re-enables the BoxCollider and hides labelName.
    /// </summary>
    public EButtonViewMode currentViewMode = EButtonViewMode.EDIT_DISABLED;

    /// <summary>
    /// The side SetFlip last showed: true for the front with power and tier, false for the back
    /// with energy and type. Edit view modes reapply it through SetFlip(flipped).
    /// </summary>
    [HideInInspector]
    public bool flipped = true;

    //Colors
    public Color frameColorWhenSelected = Color.white;
    public Color frameColorWhenReady = Color.black;
    public Color frameColorWhenNoEnergy = Color.black;
    public Color frameColorWhenDead = Color.black;
    public Color frameEditNotSelected = Color.black;

    public Color iconColorReadyOrSelected = Color.white;
    public Color iconColorNoEnergy = Color.grey;
    public Color iconColorDead = Color.red;

    /// <summary>
    /// Base scale for theFlash. FlipBackground sets x to -1 for DEFENSE rooms so the flash mirrors
    /// with the background, and UsedFlash grows it by FLASH_SCALE, for example from (-1,1,1) to
    /// (-1.5,1.5,1.5).
    /// </summary>
    private Vector3 flashScale = Vector3.one;
    const float FLASH_SCALE = 1.5f;
    //Rarity frame colors
    public Color normalColor = Color.grey;
    public Color rareColor = Color.grey;
    public Color epicColor = Color.grey;
    public Color specificColor = Color.gray;

    [HideInInspector]
    public Vector2 iconSize = Vector2.zero;

    // DEBUG POURPOSES
    public static Color COLOR_ROOM_LOADING_0 = new Color(252f / 255f, 177f / 255f, 0f / 255f);
    public static Color COLOR_ROOM_LOADING_100 = new Color(252f / 255f, 177f / 255f, 0f / 255f);
    /// <summary>
    /// Static, so it applies to every tile. The READY, NOT_READY and BATTLE_SELECTED branches of
    /// SetViewMode pass it to SetEnergyRootActive.
    /// </summary>
    public static bool showEnergyOnBattle = true;
    
    /// <summary>
    /// Hides the optional labels, blur, drag hint and upgrade bar before the tile is shown. Each is
    /// null-checked because a prefab may leave any of them unassigned.
    /// </summary>
    void Awake() {
        if (blur != null) {
            blur.gameObject.SetActive(false);
        }

        if (labelName != null) {
            labelName.gameObject.SetActive(false);
        }

        if (labelNameBottom != null) {
            labelNameBottom.gameObject.SetActive(false);
        }

        if (dragHere != null) {
            dragHere.gameObject.SetActive(false);
        }

        if (upgradeBar != null) {
            upgradeBar.SetActive(false);
        }        
    }

    /// <summary>
    /// Records the resting local position that Select, OneSelect and Deselect tween around, so the
    /// tile's placement must be final before Start runs.
    /// </summary>
    void Start() {

        startPosition = transform.localPosition;

        // Subscribes to exactly the four event names OnCustomEvent handles; OnDestroy removes the
        // same four.
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RepairRoom, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RepairSpecial, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this);

        if(theFlash != null)
            theFlash.gameObject.SetActive(false);

        //Must start hidden
        EncourageUpgrade_EnableGlowEffects(false);
        // The glow is switched off and the flag cleared together, so the first
        // EncourageUpgrade_PlayEffect call passes its IsEffectOn check and turns everything on.
        EncourageUpgrade_IsEffectOn = false;
    }

    void OnDestroy() {
        // When no EventManager instance exists at destroy time, unsubscribing is skipped instead
        // of dereferencing null.
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairRoom, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairSpecial, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
        }

        // Drops references to scene objects, models and data so the destroyed component no longer
        // holds them.
        anchor = null;
        ship = null;
        room = null;
        data = null;
        labelName = null;
        labelNameBottom = null;
        icon = null;
        roomIcon = null;
        roomIconWidgets = null;
        iconTransform = null;
        back = null;
        blur = null;
        readySprite = null;
        piercingSprite = null;
        blockableSprite = null;
        healthRoot = null;
        healthBar = null;
        healthBack = null;
        energyRoot = null;
        energyIcon = null;
        costText = null;
        typeRoot = null;
        typeIcon = null;
        typeText = null;
        loadingBar = null;
        raritiesParticleTransform = null;
        stunParticlePrefab = null;
        stunParticle = null;
        chargeParticlePrefab = null;
        chargeParticle = null;
        burningParticlePrefab = null;
        burningParticle = null;
        repairParticlePrefab = null;
        dpsParticlePrefab = null;
        dpsParticle = null;
        exclamationMark = null;
        aimingAnchor = null;
        powerContainer = null;
        powerLabel = null;
        powerIcon = null;
        dragHere = null;
        theFlash = null;
        maxed = null;
        refill = null;
        refillWidget = null;
        arrowAnchor = null;
        tutorialFocusAnchor = null;
        roomTierLabel = null;
    }

    /// <summary>
    /// Caches icon.transform on first use and returns null while icon is unassigned.
    /// </summary>
    Transform IconTransform {
        get {
            if (iconTransform == null && icon != null) {
                iconTransform = icon.transform;
            }
            return iconTransform;
        }
    }

    /// <summary>
    /// Same lazy cache for roomIcon. SetRoomData destroys and replaces roomIcon without clearing
    /// this field, so it holds whichever transform was cached first.
    /// </summary>
    Transform RoomIconTransform {
        get {
            if (roomIconTransform == null && roomIcon != null) {
                roomIconTransform = roomIcon.transform;
            }
            return roomIconTransform;
        }
    }

    /// <summary>
    /// Feedback pulsing below runs in every mode, while per-frame battle logic runs only in BATTLE.
    /// </summary>
    void Update() {
        // Nothing happens until SetInfo has bound a room model.
        if (room == null) {
            return;
        }

        switch (currentMode) {
            case EButtonMode.BATTLE:
                UpdateBattleMode();
                break;
            case EButtonMode.EDIT:
                break;
        }

        //Edit icon size for feedback
        #region Feedback Behaviour
        if (feedback == EFeedback.Refill || feedback == EFeedback.Stunned || feedback == EFeedback.Burned) {
            // Driving the pulse from server time modulo REFILL_PERIOD makes every tile using it
            // pulse in step. sin(t·π/1.5) rises from 0 to 1 at t = 0.75 and falls back to 0 at
            // 1.5. At t = 0.75: value 1, icon scale 1 − 0.1 = 0.9, icon alpha 0, refill scale 0.9
            // + 0.1 = 1.0, refill alpha 1.
            float server_time = (float)(InstanceManager.RequestNetwork.GetServerTime() % REFILL_PERIOD);
            float value = Mathf.Sin(server_time * Mathf.PI / REFILL_PERIOD);
            float scale = 1f - REFILL_SCALE_AMPLITUDE * value;

            if (icon != null || roomIcon != null) {
                IconTransform.localScale = new Vector3(scale, scale, 1f);
                if (roomIcon != null) {
                    RoomIconTransform.localScale = new Vector3(scale, scale, 1f);
                }
                
                // The alpha is stored here, not applied. SetIconColor uses it as the icon alpha
                // while feedback is Refill and the room is at or above half HP.
                iconFeedbackAlpha = 1f - value;
            }
            // The refill badge moves opposite to the icon: it is largest and fully opaque when the
            // icon is smallest and transparent.
            if (refill != null) {
                scale = REFILL_MIN_SCALE + REFILL_SCALE_AMPLITUDE * value;
                refill.localScale = new Vector3(scale, scale, 1f);
                if (refillWidget != null) {
                    refillWidget.alpha = value;
                }
            }
        }
        #endregion
    }

    #region EventListener implementation
    /// <summary>
    /// Every tile receives each event, so each case compares the event's room or owner with this
    /// tile's own before reacting. The casts use as and their results are read without a null
    /// check, so each event name must arrive with its matching event type.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
        switch (type) {
            case EventManager.EventName.RoomActivated: {//This event applies to our modules
                    RoomActivated r = ev as RoomActivated;
                    // Only the tile whose model was activated plays the flash.
                    if (r.room.model == room) {
                        UsedFlash();
                    }
                }
                break;
            case EventManager.EventName.ShipDamageImpact: {
                    ShipDamageImpact sdi = ev as ShipDamageImpact;
                    // Impacts with no target room are ignored. The struck tile loads hitEffect,
                    // and HitEffect counts it down from UpdateBattleMode.
                    if (sdi.to != null && sdi.to.roomView.model == room) {
                        hitEffect = EFFECT_TIME;
                    }
                }
                break;
            case EventManager.EventName.RepairSpecial: {
                    RepairSpecial rs = ev as RepairSpecial;
                    //Don't wanna play the repair effect for the EnemyShip PuppetRooms anchor or for the StarterShip when the player selects an empty square.
                    if (rs.owner == room.owner) {
                        RepairEffect();
                    }
                }
                break;
            case EventManager.EventName.RepairRoom: {
                    RepairRoom rr = ev as RepairRoom;
                    // Per-room repairs only play on the repaired tile, whereas RepairSpecial above
                    // plays on every tile of the owning side.
                    if (rr.rv.model == room) {
                        RepairEffect();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Shows theFlash at flashScale in white, then over 0.15 s scales it by FLASH_SCALE and fades
    /// alpha to 0. The one-shot finish delegate deactivates it, so the next activation starts from
    /// a hidden flash.
    /// </summary>
    void UsedFlash(){
        if (theFlash != null)
        {
            theFlash.gameObject.SetActive(true);
            // Scale and color are reset because the previous tweens left the flash enlarged and
            // fully transparent.
            theFlash.transform.localScale = flashScale;
            theFlash.color = Color.white;
            TweenScale.Begin(theFlash.gameObject, .15f, flashScale * FLASH_SCALE);
            TweenAlpha tw = TweenAlpha.Begin(theFlash.gameObject, .15f, 0f);
            EventDelegate.Add(tw.onFinished, () => {
                HideFlash();
            }, true);
        }
    }

    /// <summary>
    /// Callback for the flash fade; it assumes theFlash is still assigned when the tween finishes.
    /// </summary>
    void HideFlash(){
        theFlash.gameObject.SetActive(false);
    }


    #endregion

    #region BattleMode

    /// <summary>
    /// Per-frame battle logic: syncs status particles, picks one feedback (None, Maxed, Burned,
    /// Stunned or Refill) and a view mode from the room model, and updates the health and loading
    /// bars. It then applies the feedback and the hit shake. Later assignments to newFeedback win,
    /// so Burned or Stunned replace Maxed, and Refill replaces Maxed or Burned but never Stunned.
    /// </summary>
    public void UpdateBattleMode() {

        //Check particle on fire
        CheckEffect(room.IsBurning(), ref burningParticle, burningParticlePrefab);
        //Check stunning particle
        CheckEffect(room.IsStunned(), ref stunParticle, stunParticlePrefab);
        //Check charging particle
        CheckEffect(room.IsCharging(), ref chargeParticle, chargeParticlePrefab);
        //Check buff particle
        if (data.weapon != null) {
            // rooms[0] of the parent ship is read as the special room. When it is activated and
            // its specialDamageIncrement is positive, weapon rooms show the dps particle.
            RoomModel specialRoom = room.parentShip.rooms[0];
            if (specialRoom != null) {
                // specialRoom.roomData.special is read without a check, so the room at index 0
                // must carry special data whenever a weapon tile updates.
                bool pickCondition = specialRoom.IsActivated() && specialRoom.roomData.special.specialDamageIncrement > 0;
                CheckEffect(pickCondition, ref dpsParticle, dpsParticlePrefab);
            }
        }
        //Reset overlay feedback
        EFeedback newFeedback = EFeedback.None;

        //Check room status
        if (room.currentHP > 0) {//Show health
            //Current hp feedback
            if (room.roomData.type == RoomData.ERoomType.SUPPORT) {
                RoomData.SupportData data = room.roomData.support;
                //Those supports which can't be activated not refilled shall never be marked as maxed
                bool canBeRefilled = data.shield > 0 || data.flares > 0;
                if (canBeRefilled) {
                    if (!room.IsUseful()) {
                        newFeedback = EFeedback.Maxed;
                    }
                }
            } else if (room.roomData.type == RoomData.ERoomType.DRONE) {
                // Drones follow the same rule without the shield or flare condition.
                if (!room.IsUseful()) {
                    newFeedback = EFeedback.Maxed;
                }
            }

            // Burning is checked before stunned, so a room that is both shows Burned.
            if (room.IsBurning()) {
                newFeedback = EFeedback.Burned;
            } else if (room.IsStunned()) {
                newFeedback = EFeedback.Stunned;
            }

            // While selected, the tile stays in BATTLE_SELECTED and its colors are not rewritten;
            // Select and Deselect control it then. Otherwise it switches between READY and
            // NOT_READY each frame, and SetViewMode skips its state work while the mode is
            // unchanged.
            if (!selected) {
                //UpdateIconAlpha
                if (ship.IsRoomReady(room)) {
                    SetViewMode(EButtonViewMode.READY);
                } else {
                    SetViewMode(EButtonViewMode.NOT_READY);
                }

                //The active states feedback are checked after this method, so they won't get overridden by other types of feedback


                //Support recharging feedback (you can actually overload other feedback)
                if (room.roomData.type == RoomData.ERoomType.SUPPORT && newFeedback != EFeedback.Stunned) {
                    // Refill shows when the support supplies shields and the ship's shield is
                    // depleted, or supplies flares and the ship has none left. For example, shield
                    // 50 with ship currentShield 0 gives Refill.
                    RoomData.SupportData data = room.roomData.support;
                    //Shield feedback
                    if ((data.shield > 0 && room.parentShip.currentShield <= 0)
                        //Chaff feedback (probably) won't ever show because it has an automatic and single use while autopiloting
                        //But it may show when used in league mode. Surely all capital ship rooms will show repeatedly.
                        || (data.flares > 0 && room.parentShip.CurrentFlares <= 0)) {
                        newFeedback = EFeedback.Refill;
                    }
                }

                // Below half HP the icon and back pulse toward the dead colors. Otherwise the
                // normal colors are rewritten every frame, which also clears a leftover pulse once
                // the room is repaired above half.
                if (NeedsToPlayDyingEffect()) {
                    DyingEffect();
                } else {//Revert colors if necessary
                    SetIconColor(GetIconColor());
                    if (back != null) {
                        back.color = GetBackColor();
                    }
                    if (glow != null) {
                        glow.color = GetBackColor();
                    }
                }
            }

            // Runs for any living room, selected or not.
            UpdateHealthBar();

            #region CalculateLoadingBar
            if (loadingBar != null) {
                // The bar shows currentEnergy / cost, for example energy 3 against cost 6 fills it
                // to 0.5. Both colors passed to the lerp are static and editable.
                if (currentViewMode == EButtonViewMode.BATTLE_SELECTED) {
                    float barValue = room.parentShip.currentEnergy / room.cost;
                    loadingBar.fillAmount = barValue;
                    loadingBar.color = Color.Lerp(COLOR_ROOM_LOADING_0, COLOR_ROOM_LOADING_100, barValue);
                } else if (DebugConsole.debugEnergyFill) {
                    float barValue = room.parentShip.currentEnergy / room.cost;
                    loadingBar.gameObject.SetActive(true);
                    loadingBar.fillAmount = barValue;
                    if (barValue < 1.0f) {
                        loadingBar.alpha = 1.0f;
                    } else {
                        loadingBar.alpha = 1.0f;
                    }
                } else {
                    // Outside selection and the debug fill, the bar stays empty.
                    loadingBar.fillAmount = 0f;
                }
            }
            #endregion

        } else {
            // A room at 0 HP or below is destroyed; the health and loading bar updates of the
            // branch above are skipped for it.
            SetViewMode(EButtonViewMode.DESTROYED);
            //Deselect to allow others to be activated
            Deselect();
        }

        //New feedback
        SetFeedback(newFeedback);
        // Runs after the color revert above, so during the shake the hit tint overrides colors set
        // earlier this frame.
        HitEffect();
    }

    /// <summary>
    /// Spawns a new repair prefab under anchor on each call; this class neither keeps nor removes
    /// the instance.
    /// </summary>
    void RepairEffect() {
        if (repairParticlePrefab != null) {
            NGUITools.AddChild(anchor, repairParticlePrefab);
        }
    }

    /// <summary>
    /// Creates the particle lazily the first time isActive is true and writes it back through ref
    /// into the caller's field. From then on it only starts or stops it to match isActive, and
    /// Play(true) and Stop(true) include child systems. Without a prefab nothing is created and the
    /// call does nothing.
    /// </summary>
    void CheckEffect(bool isActive, ref ParticleSystem ps, GameObject prefab) {
        if (isActive && ps == null && prefab != null) {
            ps = NGUITools.AddChild(anchor, prefab).GetComponentInChildren<ParticleSystem>();
            Debug.Log(ps);
        }
        if (ps != null) {
            if(!ps.isPlaying && isActive){
                ps.Play(true);
            } else if (ps.isPlaying && !isActive) {
                ps.Stop(true);
            }
        }
    }

    /// <summary>
    /// True strictly below half HP: 40 of 100 gives 0.4 and pulses, while 50 of 100 gives 0.5 and
    /// does not.
    /// </summary>
    bool NeedsToPlayDyingEffect() {
        return (((float)room.currentHP)/((float)room.GetMaxHP())) < 0.5f;
    }

    /// <summary>
    /// A phase step of deltaTime·5 gives a sine period of 2π/5, about 1.26 s. value runs from 0 to
    /// 1: at 0 the icon is iconColorDead and the back frameColorWhenDead, and at 1 both are their
    /// normal colors. Each widget keeps its current alpha, so SetAlpha fades survive the pulse.
    /// </summary>
    void DyingEffect() {
        dyingDelta += Time.deltaTime * 5f;
        float alpha, value = (Mathf.Sin(dyingDelta) + 1) / 2;

        alpha = icon.color.a;
        Color c = Color.Lerp(iconColorDead, GetIconColor(), value);
        c.a = alpha;
        SetIconColor(c);

        if (back != null) {
            alpha = back.color.a;
            c = Color.Lerp(frameColorWhenDead, GetBackColor(), value);
            c.a = alpha;
            back.color = c;
        }
    }

    /// <summary>
    /// Applies one color to icon and every widget of roomIcon. While feedback is Refill and the
    /// room is not dying, the passed alpha is replaced by iconFeedbackAlpha, so color refreshes do
    /// not undo the Update pulse. When icon is unassigned nothing is tinted, even if roomIcon
    /// exists.
    /// </summary>
    void SetIconColor(Color color) {
        if (icon != null) {
            if (feedback == EFeedback.Refill && !NeedsToPlayDyingEffect()) {
                color.a = iconFeedbackAlpha;
            }

            icon.color = color;
            if (roomIcon != null) {
                // The lookup repeats after SetRoomData clears the list when it replaces roomIcon.
                if (roomIconWidgets == null) {
                    roomIconWidgets = roomIcon.GetComponentsInChildren<UIWidget>();
                }
                if (roomIconWidgets != null) {
                    for (int i = 0; i < roomIconWidgets.Length; ++i) {
                        roomIconWidgets[i].color = color;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maxed overrides the caller: while feedback is Maxed the energy root is hidden whatever value
    /// is passed.
    /// </summary>
    void SetEnergyRootActive(bool value) {
        if (energyRoot != null) {
            if (feedback == EFeedback.Maxed) {
                value = false;
            }
            energyRoot.SetActive(value);
        }
    }

    /// <summary>
    /// Counts hitEffect down by frame time. While it stays positive, anchor jumps to a random
    /// integer offset from -10 to 9 in x and y, since the integer Random.Range excludes its
    /// maximum. When it runs out, EndHitEffect recenters anchor, and a timeScale of 0 freezes the
    /// countdown.
    /// </summary>
    void HitEffect() {
        if (hitEffect > 0f && anchor != null && Time.timeScale > 0f) {
            hitEffect -= Time.deltaTime;
            //Let's shake the anchor
            if (hitEffect > 0f) {
                Vector3 localPos = Vector3.one;
                localPos.x = Random.Range(-10, 10);
                localPos.y = Random.Range(-10, 10);
                anchor.transform.localPosition = localPos;
                //If the room is dead, then no hitEffect changes the colors of the icons or the back
                if (currentViewMode != EButtonViewMode.DESTROYED) {
                    // For example, 0.1 s left of 0.2 gives weight 0.5, halfway between the normal
                    // and dead colors. Destroyed tiles shake without changing color.
                    SetHitColor(hitEffect / EFFECT_TIME);
                }
            } else {
                EndHitEffect();
            }
        }
    }

    /// <summary>
    /// Recenters anchor and reapplies colors with zero weight, which are the plain normal back and
    /// icon colors.
    /// </summary>
    void EndHitEffect() {
        hitEffect = 0;
        anchor.transform.localPosition = Vector3.zero;
        SetHitColor(0);
    }

    /// <summary>
    /// Lerps back toward frameColorWhenDead and the icon toward iconColorDead by the remaining hit
    /// time over EFFECT_TIME, keeping each widget's current alpha.
    /// </summary>
    void SetHitColor(float delta) {
        float alpha;
        Color c;

        if (back != null) {
            alpha = back.color.a;
            c = Color.Lerp(GetBackColor(), frameColorWhenDead, hitEffect / EFFECT_TIME);
            c.a = alpha;
            back.color = c;
        }
        alpha = icon.alpha;
        c = Color.Lerp(GetIconColor(), iconColorDead, hitEffect / EFFECT_TIME);
        c.a = alpha;
        SetIconColor(c);
    }

    /// <summary>
    /// Uses room, so SetInfo must have run.
    /// </summary>
    public void UpdateHealthBar() {
        if (healthBar == null) {
            return;
        }

        //HealthBar Bar
        float healthRatio = ((float)(room.currentHP)) / ((float)(room.GetMaxHP()));
        // Eases a tenth of the remaining gap per call. Falling from 1.0 toward 0.5, the fill goes
        // 0.95, then 0.905, and so on, so the motion depends on frame rate.
        healthBar.fillAmount = healthBar.fillAmount + (healthRatio - healthBar.fillAmount) / 10f;
        healthBar.color = Color.Lerp(ShipBarsUpdater.c2, ShipBarsUpdater.c1, healthBar.fillAmount);
        // The color runs from ShipBarsUpdater.c2 when empty to c1 when full, but stays red while
        // the bar still sits more than 0.005 above the real ratio, marking damage that is
        // draining. Healing never turns it red.
        if(healthBar.fillAmount - healthRatio > 0.005f){
            healthBar.color = Color.red;
        }
    }

    #endregion

    #region Initialization
    const float ICON_NORMAL_SCALE = 1f;

    /// <summary>
    /// Binds the tile to a live ship and room model. Update, UpdateBattleMode and UpdateHealthBar
    /// all read room, and UpdateBattleMode also reads ship.
    /// </summary>
    public void SetInfo(ShipModel s, RoomModel r) {
        ship = s;
        room = r;
        SetRoomData(room.roomData);
    }

    /// <summary>
    /// Rebuilds the tile from room data. It replaces the icon with a fresh instance of the
    /// definition's iconName prefab fitted to the icon widget, and shows or hides content for empty
    /// data. It also fills cost, type power, names, tier, power rating and weapon markers. It can
    /// be called again on the same tile, because the previous roomIcon is destroyed first.
    /// </summary>
    public void SetRoomData(RoomData roomData) {
        this.data = roomData;

        //Avoiding duplicating icons by checking if it already has one
        if (roomIcon != null) {
            // Unity defers Destroy to the end of the frame; the old object is no longer referenced
            // here.
            Destroy(roomIcon);
            roomIconWidgets = null;
        }

        //Setting the icon for real
        string iconPrefabName = roomData.definition.Get("iconName");
        // If the loader returns nothing usable as a GameObject, no roomIcon is created and icon
        // keeps its current state.
        GameObject prefab = InstanceManager.AssetLoader.Load(iconPrefabName) as GameObject;
        if (prefab != null) {
            GameObject iconGO = (GameObject)GameObject.Instantiate(prefab);

            //We need to keep track of the widgets of the parent icon now.
            roomIconWidgets = iconGO.GetComponentsInChildren<UIWidget>();
            if (roomIconWidgets.Length == 0) {
                roomIconWidgets = null;
            }

            // The prefab is fitted along the dimension that overshoots the icon more. For example,
            // a 200×100 container in a 100×100 icon gives dw 100 > dh 0, so scale = 100/200 = 0.5.
            Rect containerRect = MyUtils.GetContainerRect(iconGO, false);
            float dw = containerRect.width - icon.width;
            float dh = containerRect.height - icon.height;
            float scale = 1;
            float containerWidth = containerRect.width;
            float containerHeight = containerRect.height;
            // Zero container sizes are replaced by 1 so the scale division cannot divide by zero.
            if (containerWidth == 0) {
                containerWidth = 1;
            }
            if (containerHeight == 0) {
                containerHeight = 1;
            }
            if (dw > dh) {
                scale = icon.width / containerWidth;
            } else {
                scale = icon.height / containerHeight;
            }
            iconGO.transform.localScale = Vector3.one * scale;

            MyUtils.AddDepth(iconGO, icon.depth, true);
            prefab = null;

            //Add the icon keeping the orignal placement
            roomIcon = iconGO;
            // The position is read before reparenting and written after, so the instance sits
            // exactly where icon sits under the same parent.
            Vector3 localPosition = icon.transform.localPosition;
            NGUITools.SetParentToChild(icon.transform.parent.gameObject, iconGO, true);
            iconGO.transform.localPosition = localPosition;

            // The original widget is hidden, but its transform and color keep being driven through
            // IconTransform and SetIconColor.
            icon.enabled = false;
        }

        // Resets any pulse scale left from feedback; it assumes icon is assigned.
        IconTransform.localScale = Vector3.one * ICON_NORMAL_SCALE;
        if (roomIcon != null) {
            RoomIconTransform.localScale = Vector3.one * ICON_NORMAL_SCALE;
        }

        if (healthBar != null) {
            healthBar.color = ShipBarsUpdater.c1;
        }

        // For empty data, health, icons, power and tier are hidden. The non-empty branch shows
        // them again, except powerContainer, which SetFlip controls.
        if (data.IsEmpty()) {
            //Empty does not means that the room is empty
            if (healthRoot != null) {
                healthRoot.SetActive(false);
            }
            if (icon != null) {
                icon.gameObject.SetActive(false);
            }
            if (roomIcon != null) {
                roomIcon.SetActive(false);
            }
            if (powerContainer != null) {
                powerContainer.SetActive(false);
            }
            if (roomTierLabel != null) {
                roomTierLabel.gameObject.SetActive(false);
            }
        } else {
            if (healthRoot != null) {
                healthRoot.SetActive(true);
            }
            if (icon != null) {
                icon.gameObject.SetActive(true);
            }
            if (roomIcon != null) {
                roomIcon.SetActive(true);
            }
            if (roomTierLabel != null) {
                roomTierLabel.gameObject.SetActive(true);
            }
        }

        // With a room model, the cost is the model's cost cast to int, so 4.7 shows 4. Without
        // one, the definition's costEnergy text is shown as is.
        if (costText != null) {
            if (room != null) {
                costText.text = "" + (int)room.cost;
            } else {
                costText.text = roomData.definition.Get("costEnergy");
            }
        }


        if (typeRoot != null) {
            if (data.IsEmpty()) {
                typeRoot.gameObject.SetActive(false);
            } else {
                // Only positive power shows the type row, with the sprite drawn at half its
                // pixel-perfect size.
                float power = roomData.GetRoomPower();
                if (power > 0) {
                    typeRoot.gameObject.SetActive(true);
                    typeIcon.gameObject.SetActive(true);
                    typeText.gameObject.SetActive(true);
                    typeIcon.spriteName = data.GetTypeIcon();
                    typeIcon.MakePixelPerfect();
                    typeIcon.width /= 2;
                    typeIcon.height /= 2;
                    if (typeText != null) {
                        typeText.text = "" + power;
                    }
                } else {
                    typeRoot.gameObject.SetActive(false);
                    typeIcon.gameObject.SetActive(false);
                    typeText.gameObject.SetActive(false);
                }
            }
        }

        if (labelName != null) {
            labelName.Tid = roomData.modelName;
        }

        if (labelNameBottom != null) {
            labelNameBottom.Tid = roomData.modelName;
        }

        if (roomTierLabel != null) {
            roomTierLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
            roomTierLabel.SetUParamText(0, roomData.tierReq.ToString(), true);
        }

        if (powerLabel != null) {
            string rating;
            // Ratings of 10000 or more are shortened with k, so 25000 shows 25k while 9999 shows
            // in full.
            if (roomData.rating >= 10000) {
                rating = Mathf.RoundToInt(roomData.rating / 1000) + "k";
            } else {
                rating = roomData.rating.ToString();
            }
            powerLabel.text = rating;
        }
        // Centering runs after the texts are set because it reads the labels' widths.
        CenterPower();
        CenterTypeIcon();
        CenterEnergy();
        // The energy row shows for non-empty data unless feedback is Maxed.
        SetEnergyRootActive(!data.IsEmpty());

        // Weapon markers start hidden and are shown only when the weapon is piercing or blockable.
        if (piercingSprite != null) {
            piercingSprite.gameObject.SetActive(false);
            if (data != null && data.weapon != null && data.weapon.piercing) {
                piercingSprite.gameObject.SetActive(true);
            }
        }
        if (blockableSprite != null) {
            blockableSprite.gameObject.SetActive(false);
            if (data != null && data.weapon != null && data.weapon.blockable) {
                blockableSprite.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Centers icon and label as one row around x = 0. With an icon 20 wide and a label 40 wide,
    /// the total is 60: the icon's center goes to -20 and the label's position to -10. That centers
    /// the pair when the icon is center-pivoted and the label left-pivoted.
    /// </summary>
    void CenterPower() {
        if (powerIcon != null) {
            int x = powerIcon.width + powerLabel.width;
            Vector3 pos = powerIcon.transform.localPosition;
            pos.x = -x / 2f + powerIcon.width / 2f;
            powerIcon.transform.localPosition = pos;
            pos.x += powerIcon.width / 2f;
            powerLabel.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// The same layout as CenterPower for the type row, but with no null check, so typeIcon and
    /// typeText must be assigned.
    /// </summary>
    void CenterTypeIcon() {
        int x = typeIcon.width + typeText.width;
        Vector3 pos = typeIcon.transform.localPosition;
        pos.x = -x / 2f + typeIcon.width / 2f;
        typeIcon.transform.localPosition = pos;
        pos.x += typeIcon.width / 2f;
        typeText.transform.localPosition = pos;
    }

    /// <summary>
    /// The same layout for the energy icon and cost text; energyIcon and costText must be assigned.
    /// </summary>
    void CenterEnergy() {
        int x = energyIcon.width + costText.width;
        Vector3 pos = energyIcon.transform.localPosition;
        pos.x = -x / 2f + energyIcon.width / 2f;
        energyIcon.transform.localPosition = pos;
        pos.x += energyIcon.width / 2f;
        costText.transform.localPosition = pos;
    }

    #endregion


    #region Appearance

    /// <summary>
    /// Mirrors back, blur, glow, loading bar and flash horizontally for DEFENSE rooms and unmirrors
    /// them otherwise. Using Abs keeps repeated calls from toggling the sign. It needs data, back
    /// and blur, and glow must also be assigned.
    /// </summary>
    void FlipBackground() {
        if (data != null && back != null & blur != null) {
            Vector3 backScale = back.transform.localScale;
            Vector3 blurScale = blur.transform.localScale;
            Vector3 glowScale = glow.transform.localScale;
            Vector3 loadingScale = Vector3.one;
            if (loadingBar != null) {
                loadingScale = loadingBar.transform.localScale;
            }
            // flashScale resets to one on each call, so only DEFENSE leaves x at -1.
            flashScale = Vector3.one;
            if (data.category == RoomData.ERoomCategory.DEFENSE)
            {
                backScale.x = -Mathf.Abs(backScale.x);
                blurScale.x = -Mathf.Abs(blurScale.x);
                glowScale.x = -Mathf.Abs(glowScale.x);
                loadingScale.x = -Mathf.Abs(loadingScale.x);
                flashScale.x = -1;
            } else {
                backScale.x = Mathf.Abs(backScale.x);
                glowScale.x = Mathf.Abs(glowScale.x);
                blurScale.x = Mathf.Abs(blurScale.x);
                loadingScale.x = Mathf.Abs(loadingScale.x);
            }
            back.transform.localScale = backScale;
            blur.transform.localScale = blurScale;
            if (loadingBar != null) {
                loadingBar.transform.localScale = loadingScale;
            }
            glow.transform.localScale = glowScale;
        }
    }

    #region Flipping
    /// <summary>
    /// FlipRoom squashes back to (FLIPPING_SCALE, ICON_FLIP_SCALE, 0) over FLIPPING_TIME, and
    /// OpenRoom restores it over the same time after a 0.2 s delay.
    /// </summary>
    const float FLIPPING_TIME = 0.1f;
    const float FLIPPING_SCALE = 1f;
    const float ICON_FLIP_SCALE = 0.05f;

    /// <summary>
    /// The back scale captured by FlipRoom before squashing, which OpenRoom tweens back to.
    /// </summary>
    private Vector3 originalScale;

    /// <summary>
    /// A three-step flip: hide anchor and squash back, then OpenRoom restores the scale, then
    /// FinishFlip shows anchor and applies SetFlip(front). Empty tiles skip the animation and keep
    /// their side.
    /// </summary>
    public void FlipRoom(bool front) {
        if (currentViewMode != EButtonViewMode.EDIT_EMPTY) {
            anchor.SetActive(false);
            originalScale = back.transform.localScale;
            TweenScale tw = TweenScale.Begin(back.gameObject, FLIPPING_TIME, new Vector3(FLIPPING_SCALE, ICON_FLIP_SCALE, 0));
            EventDelegate.Add(tw.onFinished, () => {
                OpenRoom(front);
            }, true);
            tw.delay = 0f;
        }
    }

    /// <summary>
    /// Second step, chained from FlipRoom's one-shot finish delegate.
    /// </summary>
    public void OpenRoom(bool front) {
        TweenScale tw = TweenScale.Begin(back.gameObject, FLIPPING_TIME, originalScale);
        EventDelegate.Add(tw.onFinished, () => {
            FinishFlip(front);
        }, true);
        tw.delay = 0.2f;
    }

    /// <summary>
    /// Last step; anchor stays hidden until it runs.
    /// </summary>
    public void FinishFlip(bool front) {
        anchor.SetActive(true);
        SetFlip(front);
    }

    /// <summary>
    /// The front shows power and tier and hides energy and type; the back shows energy and type and
    /// hides power and tier. When data is missing or empty, flipped is left unchanged and only the
    /// two marker widgets are touched.
    /// </summary>
    public void SetFlip(bool front) {
        if (data != null && !data.IsEmpty()) {
            if (!front) {
                SetEnergyRootActive(true);

                if (powerContainer != null) {
                    powerContainer.SetActive(false);
                }
                if (typeRoot != null) {
                    typeRoot.gameObject.SetActive(true);
                }
                if (data.weapon != null) {
                    if (piercingSprite != null && data.weapon.piercing) {
                        piercingSprite.gameObject.SetActive(true);
                    }
                    if (blockableSprite != null && data.weapon.blockable) {
                        blockableSprite.gameObject.SetActive(true);
                    }
                }
                if (roomTierLabel != null) {
                    roomTierLabel.gameObject.SetActive(false);
                }
                // Edit view modes read this back through SetFlip(flipped).
                flipped = false;
            } else {
                SetEnergyRootActive(false);

                if (powerContainer != null) {
                    powerContainer.SetActive(true);
                }
                if (roomTierLabel != null) {
                    roomTierLabel.gameObject.SetActive(true);
                }
                if (typeRoot != null) {
                    typeRoot.gameObject.SetActive(false);
                }
                if (piercingSprite != null) {
                    piercingSprite.gameObject.SetActive(false);
                }
                if (blockableSprite != null) {
                    blockableSprite.gameObject.SetActive(false);
                }
                flipped = true;
            }
        }
        if (piercingSprite != null) {
            piercingSprite.gameObject.SetActive(false);
        }
        if (blockableSprite != null) {
            blockableSprite.gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Stores the mode and applies one-off widget changes. BATTLE forces the front side and shows
    /// the loading bar, EDIT reapplies the saved side, and the other modes hide the loading bar.
    /// FlipBackground runs for every mode.
    /// </summary>
    public void SetMode(EButtonMode newMode) {
        currentMode = newMode;
        switch (newMode) {
            case EButtonMode.EDIT:
                SetFlip(flipped);
                if (loadingBar != null) {
                    loadingBar.gameObject.SetActive(false);
                }
                break;
            case EButtonMode.INVENTORY:
                if (labelName != null) {
                    labelName.gameObject.SetActive(true);
                }
                if (labelNameBottom != null) {
                    labelNameBottom.gameObject.SetActive(true);
                }
                if (back != null) {
                    // Inventory tiles turn green until a later SetViewMode recolors the back.
                    back.color = Color.green;
                }
                if (loadingBar != null) {
                    loadingBar.gameObject.SetActive(false);
                }
                break;
            case EButtonMode.BATTLE:
                //We need to flip back the rooms if
                SetFlip(true);
                if (loadingBar != null) {
                    loadingBar.gameObject.SetActive(true);
                }
                break;
            case EButtonMode.PLUNDER_REWARD:
                if (loadingBar != null) {
                    loadingBar.gameObject.SetActive(false);
                }
                break;
            case EButtonMode.BATTLE_ENEMY:
                if (loadingBar != null) {
                    loadingBar.gameObject.SetActive(false);
                }
                break;
        }
        FlipBackground();
    }

    ///Stacks of same items (shown on store)
    public void SetNameQuantity(int q) {
        // Stack shadows: a quantity of 2 shows back1, 3 or more shows both, and 0 or 1 shows
        // neither. Copying back's scale makes the shadows follow DEFENSE mirroring.
        back1.gameObject.SetActive(q > 1);
        back2.gameObject.SetActive(q > 2);
        back1.transform.localScale = back.transform.localScale;
        back2.transform.localScale = back.transform.localScale;
    }

    /// <summary>
    /// Works in two passes around the state change: the first switch undoes what the old mode
    /// turned off (collider, labels, back), and the second configures the new mode. With the mode
    /// unchanged and forced false both passes are skipped, but FlipBackground and CenterPower still
    /// run.
    /// </summary>
    public void SetViewMode(EButtonViewMode newMode, bool forced = false) {
        if (currentViewMode != newMode || forced) {
            SetUndarken();//This ensures visibility from any other sources of darkening the room
            switch (currentViewMode) {
                case EButtonViewMode.EDIT_DISABLED:
                    if(labelName != null){
                        labelName.gameObject.SetActive(false);
                    }
                    BoxCollider boxCol = GetComponent<BoxCollider>();
                    if(boxCol != null){
                        boxCol.enabled = true;
                    }
                    break;
                case EButtonViewMode.EDIT_EMPTY:
                    BoxCollider boxCol2 = GetComponent<BoxCollider>();
                    if (boxCol2 != null) {
                        boxCol2.enabled = true;
                    }
                    // Going from EDIT_EMPTY to EDIT_DISABLED only re-enables the collider; the
                    // widgets hidden by EDIT_EMPTY are not shown again here.
                    if (newMode == EButtonViewMode.EDIT_DISABLED) {
                        break;
                    }
                    blur.gameObject.SetActive(true);
                    if (labelName != null) {
                        labelName.gameObject.SetActive(true);
                    }
                    if (labelNameBottom != null) {
                        labelNameBottom.gameObject.SetActive(true);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(true);
                    }
                    if (typeRoot != null) {
                        typeRoot.gameObject.SetActive(true);
                    }
                    if (energyRoot != null) {
                        energyRoot.gameObject.SetActive(true);
                    }
                    break;
                case EButtonViewMode.BATTLE_SELECTED:
                    if (back != null) {
                        back.gameObject.SetActive(true);
                    }
                    break;
            }
            // Colors are read after this assignment because GetBackColor and GetIconColor switch
            // on currentViewMode.
            currentViewMode = newMode;

            //#################################ANIMATIONS#################################
            //Refresh background color
            if (back != null) {
                back.color = GetBackColor();
                // The stack shadows follow the back color, so back1 and back2 must be assigned
                // whenever back is.
                back1.color = back.color;
                back2.color = back.color;

                if (glow != null) {
                    glow.color = GetBackColor();
                }
            }

            //Refresh icon color
            SetIconColor(GetIconColor());

            // SetAlpha in the branches below leaves loadingBar and ExclamationMark children at
            // their own alpha.
            switch (currentViewMode) {
                case EButtonViewMode.EDIT_NORMAL:
                    SetFlip(flipped);
                    if (readySprite != null) {
                        readySprite.gameObject.SetActive(false);
                    }
                    blur.gameObject.SetActive(false);
                    // Full alpha with rarity colors marks a normal edit tile; not useful, to
                    // remove, empty, not ready and destroyed tiles use 0.5.
                    SetAlpha(1f);

                    if (back != null) {
                        back.color = GetBackColor();
                    }
                    if (glow != null) {
                        glow.color = GetBackColor();
                    }

                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    break;
                case EButtonViewMode.EDIT_SELECTED:
                    SetFlip(flipped);
                    if (readySprite != null) {
                        readySprite.gameObject.SetActive(false);
                    }
                    blur.gameObject.SetActive(true);
                    SetAlpha(1f);
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    CenterPower();
                    break;
                case EButtonViewMode.EDIT_NOT_USEFUL:
                    SetFlip(flipped);
                    blur.gameObject.SetActive(false);
                    SetAlpha(0.5f);
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    break;
                case EButtonViewMode.EDIT_TO_REMOVE:
                    SetFlip(flipped);
                    blur.gameObject.SetActive(true);
                    SetAlpha(0.5f);
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    break;
                case EButtonViewMode.EDIT_INVISIBLE:
                    SetAlpha(0f);
                    exclamationMark.SetActive(false);
                    break;
                case EButtonViewMode.EDIT_EMPTY:
                    // Disabling the collider stops the empty slot from receiving collider hits
                    // until another view mode re-enables it.
                    BoxCollider boxCol = GetComponent<BoxCollider>();
                    if(boxCol != null){
                        boxCol.enabled = false;
                    }
                    blur.gameObject.SetActive(false);
                    SetAlpha(0.5f);
                    if (labelName != null) {
                        labelName.gameObject.SetActive(false);
                    }
                    if (labelNameBottom != null) {
                        labelNameBottom.gameObject.SetActive(false);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    if (typeRoot != null) {
                        typeRoot.gameObject.SetActive(false);
                    }
                    if (energyRoot != null) {
                        energyRoot.gameObject.SetActive(false);
                    }
                    if (icon != null) {
                        icon.gameObject.SetActive(false);
                    }
                    if (roomIcon != null) {
                        roomIcon.SetActive(false);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    if (powerContainer != null) {
                        powerContainer.SetActive(false);
                    }
                    if (roomTierLabel != null) {
                        roomTierLabel.gameObject.SetActive(false);
                    }
                    if (back1 != null) {
                        back1.gameObject.SetActive(false);
                    }
                    if (back2 != null) {
                        back2.gameObject.SetActive(false);
                    }
                    break;
                case EButtonViewMode.NOT_READY:
                    SetFlip(false);
                    SetAlpha(0.5f);
                    // The debug energy fill shows not-ready rooms at full alpha, matching
                    // GetBackColor's debug branch.
                    if (DebugConsole.debugEnergyFill) { 
                        SetAlpha(1.0f);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(true);
                    }
                    if (readySprite != null) {
                        readySprite.gameObject.SetActive(false);
                    }
                    if (blur != null) {
                        blur.gameObject.SetActive(false);
                    }
                    SetEnergyRootActive(showEnergyOnBattle);
                    if (piercingSprite != null) {
                        piercingSprite.gameObject.SetActive(false);
                    }
                    if (blockableSprite != null) {
                        blockableSprite.gameObject.SetActive(false);
                    }
                    break;
                case EButtonViewMode.READY:
                    SetFlip(false);
                    SetAlpha(1f);
                    if (healthRoot != null) {
                        healthRoot.SetActive(true);
                    }
                    if (readySprite != null) {
                        readySprite.gameObject.SetActive(true);
                    }
                    if (blur != null) {
                        blur.gameObject.SetActive(false);
                    }
                    SetEnergyRootActive(showEnergyOnBattle);
                    if (piercingSprite != null) {
                        piercingSprite.gameObject.SetActive(false);
                    }
                    if (blockableSprite != null) {
                        blockableSprite.gameObject.SetActive(false);
                    }
                    break;
                case EButtonViewMode.BATTLE_SELECTED:
                    // Selection hides back and shows blur tinted frameColorWhenSelected; the leave
                    // branch for BATTLE_SELECTED shows back again.
                    SetFlip(false);
                    if (blur != null) {
                        blur.gameObject.SetActive(true);
                        blur.color = frameColorWhenSelected;
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(true);
                    }
                    SetEnergyRootActive(showEnergyOnBattle);
                    if (piercingSprite != null) {
                        piercingSprite.gameObject.SetActive(false);
                    }
                    if (blockableSprite != null) {
                        blockableSprite.gameObject.SetActive(false);
                    }

                    if (back != null) {
                        back.gameObject.SetActive(false);
                    }
                    break;
                // Destroyed tiles drop health, ready marker, energy and blur, fade to 0.5 and
                // empty the loading bar.
                case EButtonViewMode.DESTROYED:
                    SetFlip(false);
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    if (readySprite != null) {
                        readySprite.gameObject.SetActive(false);
                    }
                    SetEnergyRootActive(false);
                    if (blur != null) {
                        blur.gameObject.SetActive(false);
                    }
                    SetAlpha(0.5f);
                    if (loadingBar != null) {
                        loadingBar.fillAmount = 0;
                    }
                    if (piercingSprite != null) {
                        piercingSprite.gameObject.SetActive(false);
                    }
                    if (blockableSprite != null) {
                        blockableSprite.gameObject.SetActive(false);
                    }
                    break;
                // Non-empty data is shown at full alpha and then darkened; SetUndarken at the
                // start of the next SetViewMode reverses it.
                case EButtonViewMode.EDIT_DISABLED:
                    SetFlip(flipped);
                    if (data != null && !data.IsEmpty()) {
                        if (blur != null) {
                            blur.gameObject.SetActive(false);
                        }

                        if (back != null) {
                            back.color = GetBackColor();
                        }
                        if (glow != null) {
                            glow.color = GetBackColor();
                        }
                        if (healthRoot != null) {
                            healthRoot.SetActive(false);
                        }
                        if (labelName != null) {
                            labelName.gameObject.SetActive(true);
                        }
                        if (labelNameBottom != null) {
                            labelNameBottom.gameObject.SetActive(true);
                        }
                        SetAlpha(1f);
                        SetDarken();
                    } else {
                        SetAlpha(0.5f);
                    }
                    break;
                // BASIC shows only back and icon with full alpha, and it disables the collider
                // like EDIT_EMPTY.
                case EButtonViewMode.BASIC:
                    BoxCollider boxCol3 = GetComponent<BoxCollider>();
                    if (boxCol3 != null) {
                        boxCol3.enabled = false;
                    }
                    blur.gameObject.SetActive(false);
                    SetAlpha(1f);
                    if (labelName != null) {
                        labelName.gameObject.SetActive(false);
                    }
                    if (labelNameBottom != null) {
                        labelNameBottom.gameObject.SetActive(false);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    if (typeRoot != null) {
                        typeRoot.gameObject.SetActive(false);
                    }
                    if (energyRoot != null) {
                        energyRoot.gameObject.SetActive(false);
                    }
                    if (healthRoot != null) {
                        healthRoot.SetActive(false);
                    }
                    if (powerContainer != null) {
                        powerContainer.SetActive(false);
                    }
                    if (roomTierLabel != null) {
                        roomTierLabel.gameObject.SetActive(false);
                    }
                    break;
            }
        }
        FlipBackground();
        CenterPower();
    }

    /// <summary>
    /// Checks against the local user's current ship, not the ship given to SetInfo, and returns
    /// false when there is no data.
    /// </summary>
    bool MeetsShipRequirement() {
        if (data == null) {
            return false;
        }
        return data.MeetsRequierements(InstanceManager.MyUserData.currentShip);
    }

    /// <summary>
    /// Rarity maps to colors: RARE to rareColor, EPIC to epicColor, and COMMON to normalColor, or
    /// specificColor when the room has a ship type requirement; any other rarity falls to
    /// frameEditNotSelected. EDIT_DISABLED first paints rooms the current ship can't use with
    /// frameColorWhenDead. View modes not listed, such as NONE, and EDIT_INVISIBLE through its
    /// break, return frameColorWhenReady.
    /// </summary>
    public Color GetBackColor() {
        switch (currentViewMode) {
            case EButtonViewMode.EDIT_DISABLED:
                if (!MeetsShipRequirement()) {
                    return frameColorWhenDead;
                } else {
                    if (data.IsEmpty()) {
                        return Color.black;
                    }
                    if (data != null) {
                        RoomData.ERarity r = RoomData.GetRarityFromString(data.definition.Get ("rarity"));
                        switch (r) {
                            case RoomData.ERarity.RARE:
                                return rareColor;
                            case RoomData.ERarity.EPIC:
                                return epicColor;
                            case RoomData.ERarity.COMMON:
                                if(string.IsNullOrEmpty(data.shipTypeRequirement)){
                                    return normalColor;
                                } else{
                                    return specificColor;
                                }
                        }
                    }
                    return frameEditNotSelected;
                }
            case EButtonViewMode.EDIT_NORMAL:
            case EButtonViewMode.BASIC:
                if (data != null) {
                    RoomData.ERarity r = RoomData.GetRarityFromString(data.definition.Get("rarity"));
                    switch (r) {
                        case RoomData.ERarity.RARE:
                            return rareColor;
                        case RoomData.ERarity.EPIC:
                            return epicColor;
                        case RoomData.ERarity.COMMON:
                            if (string.IsNullOrEmpty(data.shipTypeRequirement)) {
                                return normalColor;
                            } else {
                                return specificColor;
                            }
                    }
                }
                return frameEditNotSelected;
            case EButtonViewMode.EDIT_EMPTY:
                return Color.black;
            case EButtonViewMode.EDIT_SELECTED:
                return frameColorWhenSelected;
            case EButtonViewMode.EDIT_NOT_USEFUL:
                return frameEditNotSelected;
            case EButtonViewMode.EDIT_TO_REMOVE:
                return frameEditNotSelected;
            case EButtonViewMode.EDIT_INVISIBLE:
                break;
            case EButtonViewMode.NOT_READY:
                if (DebugConsole.debugEnergyFill) {
                    return frameColorWhenReady;
                } else {
                    return frameColorWhenNoEnergy;
                }                
            case EButtonViewMode.READY:
                return frameColorWhenReady;
            case EButtonViewMode.BATTLE_SELECTED:
                return frameColorWhenSelected;
            case EButtonViewMode.DESTROYED:
                return frameColorWhenDead;
        }
        return frameColorWhenReady;
    }

    /// <summary>
    /// Edit modes and the fallback give white. Only NOT_READY, READY, BATTLE_SELECTED, DESTROYED
    /// and EDIT_DISABLED rooms the current ship can't use get a tint.
    /// </summary>
    Color GetIconColor() {
        switch (currentViewMode) {
            case EButtonViewMode.EDIT_NORMAL:
            case EButtonViewMode.EDIT_SELECTED:
            case EButtonViewMode.EDIT_NOT_USEFUL:
            case EButtonViewMode.EDIT_TO_REMOVE:
            case EButtonViewMode.EDIT_INVISIBLE:
                break;
            case EButtonViewMode.NOT_READY:
                return iconColorNoEnergy;
            case EButtonViewMode.READY:
            case EButtonViewMode.BATTLE_SELECTED:
                return iconColorReadyOrSelected;
            case EButtonViewMode.EDIT_DISABLED:
                if (!MeetsShipRequirement()) {
                    return iconColorDead;
                }
                break;
            case EButtonViewMode.DESTROYED:
                return iconColorDead;
        }
        return Color.white;
    }
    #endregion

    #region Selection
    /// <summary>
    /// The view mode saved on selection, which Deselect restores.
    /// </summary>
    private EButtonViewMode oldMode;

    public bool Selected {
        get {
            return selected;
        }
    }

    /// <summary>
    /// Duration in seconds of the select and deselect tweens.
    /// </summary>
    const float SPEED = .1f;

    /// <summary>
    /// Ignored when already selected. It snaps to scale 1 at the start position and tweens to 1.1
    /// in place, saving the current view mode before switching to BATTLE_SELECTED.
    /// </summary>
    public void Select() {
        if (!selected) {
            selected = true;
			Vector3 initialPos = startPosition;
			transform.localScale = Vector3.one;
			transform.localPosition = initialPos;
			transform.localScale = Vector3.one;
			Go.to(transform, SPEED, new TweenConfig ().scale(1.1f).localPosition(initialPos));
            oldMode = currentViewMode;
            SetViewMode(EButtonViewMode.BATTLE_SELECTED);
            CenterPower();
        }
    }

    /// <summary>
    /// Plays one bounce: scale 1.1 and 20 units up, then back through a two-iteration ping-pong,
    /// after which the completion handler clears selected. It does not check selected first. In
    /// battle mode the next UpdateBattleMode replaces BATTLE_SELECTED with READY or NOT_READY once
    /// the flag is cleared.
    /// </summary>
    public void OneSelect() {
        selected = true;
		Vector3 initialPos = startPosition;
		transform.localScale = Vector3.one;
		transform.localPosition = initialPos;
		initialPos.y += 20f;
        Tween t = Go.to (transform, SPEED, new TweenConfig().scale(1.1f).setIterations(2, LoopType.PingPong).localPosition(initialPos));
        t.setOnCompleteHandler ((c)=>{
            onCompletedOneSelect();
        });
		oldMode = currentViewMode;
        SetViewMode(EButtonViewMode.BATTLE_SELECTED);
    }

    /// <summary>
    /// Only the flag is cleared; the view mode and oldMode are left as they are.
    /// </summary>
    public void onCompletedOneSelect() {
        selected = false;
    }

    /// <summary>
    /// Kills running tweens on the transform before tweening back, so an unfinished select or
    /// bounce does not fight the return. It then restores the saved view mode and clears
    /// readyToBeActivated.
    /// </summary>
    public void Deselect() {
        if (selected) {
            readyToBeActivated = false;
            selected = false;
            Go.killAllTweensWithTarget(transform);
            Go.to(transform, SPEED, new TweenConfig().scale(1f).localPosition(startPosition));
            SetViewMode(oldMode);
        }
    }

    #endregion

    #region Panel Depth
    /// <summary>
    /// Shifts every child widget, inactive ones included, by the same amount, so the lowest depth
    /// becomes d and the relative order is kept. For example, depths 5, 7, 9 with d 20 become 20,
    /// 22, 24. With no widgets the loop never runs.
    /// </summary>
    public void SetMinViewDepth(int d) {
        UIWidget[] ws = gameObject.GetComponentsInChildren<UIWidget>(true);
        int minDepth = int.MaxValue;
        int cnt = ws.Length;
        for (int i = 0; i < cnt; ++i) {
            if (ws[i].depth < minDepth) {
                minDepth = ws[i].depth;
            }
        }
        int dy = d - minDepth;
        for (int i = 0; i < cnt; ++i) {
            ws[i].depth += dy;
        }
    }
    #endregion

    #region Alpha
    /// <summary>
    /// Sets the alpha of all child widgets, inactive ones included, except the loading bar, widgets
    /// whose parent is named ExclamationMark and widgets on a root transform. It then redraws the
    /// upgrade dots scaled by the same alpha.
    /// </summary>
    public void SetAlpha(float alpha) {
        UIWidget[] ws = gameObject.GetComponentsInChildren<UIWidget>(true);
        int cnt = ws.Length;
        for (int i = 0; i < cnt; ++i) {
            Transform parent = ws[i].transform.parent;
            if (ws[i] != loadingBar && parent != null && parent.name != "ExclamationMark") {
                ws[i].alpha = alpha;
            }
        }

        UpdateUpgradeDots(alpha);
    }

    /// <summary>
    /// The darkened flag keeps repeated calls from compounding. SetUndarken applies
    /// MyUtils.UnDarken with the same factor 0.6 and clears the flag.
    /// </summary>
    public void SetDarken() {
        if (!darkened) {
            float p = 0.6f;
            if (back != null) {
                back.color = MyUtils.Darken(back.color, p);
            }
            if (icon != null) {
                SetIconColor(MyUtils.Darken(icon.color, p));
            }
            darkened = true;
        }
    }

    /// <summary>
    /// Runs at the start of each real SetViewMode, so darkening lasts only until the next view mode
    /// change.
    /// </summary>
    public void SetUndarken() {
        if (darkened) {
            float p = 0.6f;
            if (back != null) {
                back.color = MyUtils.UnDarken(back.color, p);
            }
            if (icon != null) {
                SetIconColor(MyUtils.UnDarken(icon.color, p));
            }
            darkened = false;
        }
    }
    #endregion

    #region Feedback


    //Constants
    const float REFILL_PERIOD = 1.5f;
    const float REFILL_MAX_SCALE = 1f;
    const float REFILL_MIN_SCALE = 0.9f;
    /// <summary>
    /// An amplitude of 0.1: the icon pulses between 1 and 0.9, and the refill badge between 0.9 and
    /// 1.
    /// </summary>
    const float REFILL_SCALE_AMPLITUDE = REFILL_MAX_SCALE - REFILL_MIN_SCALE;

    /// <summary>
    /// Only one feedback is active at a time. Refill, Stunned and Burned share the badge and icon
    /// pulse and differ only in the label text.
    /// </summary>
    enum EFeedback {
        None,
        Maxed,
        Refill,
        Stunned,
        Burned
    }

    private bool darkened = false;
    /// <summary>
    /// Also read by Update, SetIconColor and SetEnergyRootActive, which change behavior for Refill
    /// and Maxed.
    /// </summary>
    private EFeedback feedback = EFeedback.None;
    /// <summary>
    /// Object shown while feedback is Maxed, in place of the energy row.
    /// </summary>
    public GameObject maxed;
    public Transform refill;
    public UILabel refillLabel;

    /// <summary>
    /// Found lazily on refill the first time a pulsing feedback starts; Update fades its alpha.
    /// </summary>
    private UIWidget refillWidget;
    private float iconFeedbackAlpha = 1f;

    /// <summary>
    /// Does nothing when the value is unchanged, so calling it every frame only costs something on
    /// transitions. It first tears down the old state, either hiding maxed and restoring energy or
    /// hiding the badge and resetting icon scale, then sets up the new one.
    /// </summary>
    void SetFeedback(EFeedback value) {
        //Check needs to change feedback
        if (feedback != value) {
            EFeedback oldFeedback = feedback;
            feedback = value;
            //Disable last feedback
            switch (oldFeedback) {
                case EFeedback.Maxed:
                    if (maxed != null) {
                        NGUITools.SetActiveSelf(maxed, false);
                    }
                    // feedback already holds the new value here, so SetEnergyRootActive no longer
                    // forces the root hidden.
                    SetEnergyRootActive(true);
                    break;
                case EFeedback.Refill:
                case EFeedback.Stunned:
                case EFeedback.Burned:
                    if (refill != null) {
                        NGUITools.SetActiveSelf(refill.gameObject, false);
                    }
                    if (icon != null || roomIcon != null) {
                        IconTransform.localScale = Vector3.one;
                        if (roomIcon != null) {
                            RoomIconTransform.localScale = Vector3.one;
                        }
                    }
                    break;
            }
            //Add new feedback
            switch (feedback) {
                case EFeedback.None:
                    if (maxed != null) {
                        NGUITools.SetActiveSelf(maxed, false);
                    }
                    if (refill != null) {
                        NGUITools.SetActiveSelf(refill.gameObject, false);
                    }
                    // Reapplying the icon color drops the pulsed alpha left over from Refill.
                    SetIconColor(GetIconColor());
                    break;
                case EFeedback.Maxed:
                    SetEnergyRootActive(false);
                    if (maxed != null) {
                        NGUITools.SetActiveSelf(maxed, true);
                    }
                    break;
                case EFeedback.Refill:
                case EFeedback.Stunned:
                case EFeedback.Burned:
                    if (icon != null || roomIcon != null) {
                        // The pulse restarts from full icon alpha until the next Update recomputes
                        // it.
                        iconFeedbackAlpha = 1f;
                    }
                    if (refill != null) {
                        NGUITools.SetActiveSelf(refill.gameObject, true);
                        if (refillWidget == null) {
                            refillWidget = refill.gameObject.GetComponent<UIWidget>();
                        }
                        if (refillLabel != null) {
                            if (feedback == EFeedback.Refill) {
                                refillLabel.Tid = "TID_BATTLE_UI_ROOM_REFILL";
                            }
                            if (feedback == EFeedback.Stunned) {
                                refillLabel.Tid = "TID_BATTLE_UI_ROOM_ROOM_STUN";
                            }
                            if (feedback == EFeedback.Burned) {
                                refillLabel.Tid = "TID_BATTLE_UI_ROOM_ROOM_BURN";
                            }
                        }
                    }
                    break;
            }
        }
    }
    #endregion

    #region RoomShortCutInEditPanel
    /// <summary>
    /// These shortcuts forward the tile to editShipUI, which must be set before any of them fires.
    /// </summary>
    public void OnRoomShotCut_ShowInfo() {
        editShipUI.OnRoomShortCutInfo(this);
    }

    public void OnRoomShotCut_Recycle() {
        editShipUI.OnRoomShortCutRecycle(this);
    }

    public void OnRoomShotCut_Upgrade() {
        editShipUI.OnRoomShortCutUpgrade(this);
    }
    #endregion

    #region Upgrade
    /// <summary>
    /// Off by default; SetAlpha's call to UpdateUpgradeDots returns at once until ShowUpgradeDots
    /// turns it on.
    /// </summary>
    bool upgradeDotsEnabled = false;
    public void HideUpgradeDots() {
        upgradeDotsEnabled = false;
        upgradeBar.SetActive(false);
    }

    public void ShowUpgradeDots() {
        upgradeDotsEnabled = true;
        upgradeBar.SetActive(true);
        UpdateUpgradeDots();
    }

    /// <summary>
    /// Counts further upgrades by following Rooms_GetNextUpgradeSku from the room's sku, capped at
    /// the number of squares, then adds roomOrder and caps again. Squares below roomOrder are
    /// solid, the rest up to qty are faint at 0.1, and the borders of used slots are full, all
    /// scaled by alpha. For example, 5 squares, roomOrder 2 and 2 further upgrades give qty 4 and
    /// square alphas 1, 1, 0.1, 0.1, 0.
    /// </summary>
    public void UpdateUpgradeDots(float alpha = 1f) {
        if (!upgradeDotsEnabled) {
            return;
        }

        // The name label is cleared whenever the dots are drawn.
        labelName.text = string.Empty;

        int maxs = roomOrderSquares.Length;
        int qty = 0;
        string lastSku = data.sku;
        for (int i = 0; i < maxs; ++i) {
            lastSku = RulesManager.Instance.Rooms_GetNextUpgradeSku(lastSku);
            if (string.IsNullOrEmpty(lastSku)) {
                break;
            }
            ++qty;
        }

        int roomOrder = data.definition.GetAsInt("roomOrder", 0);
        qty = Mathf.Min(roomOrder + qty, maxs);

        for (int i = 0; i < maxs; ++i) {
            if (i < qty) {
                roomOrderBorders[i].alpha = 1f * alpha;
                roomOrderSquares[i].alpha = (i < roomOrder ? 1f : 0.1f) * alpha;
            } else {
                roomOrderBorders[i].alpha = 0f;
                roomOrderSquares[i].alpha = 0f;
            }
        }
    }
    #endregion

    #region Catcher Encourage Upgrade
    /// <summary>
    /// Looks only on this object, not on its children.
    /// </summary>
    void EncourageUpgrade_GetGlowEffects() {
        backGlowEffect = GetComponent<ButtonShopGlow>();
    }

    /// <summary>
    /// Start sets this false; PlayEffect and StopEffect use it so repeated calls change nothing.
    /// </summary>
    public bool EncourageUpgrade_IsEffectOn {
        get;
        set;
    }

    /// <summary>
    /// Turns on the glow and all three upgrade exclamation marks, each of which must be assigned.
    /// </summary>
    public void EncourageUpgrade_PlayEffect() {
        if (!EncourageUpgrade_IsEffectOn) {
            EncourageUpgrade_IsEffectOn = true;
            EncourageUpgrade_EnableGlowEffects(true);

            //We will force its selection
            shortCutDownExclamationMarkUpgrade.SetActive(true);
            shortCutUpExclamationMarkUpgrade.SetActive(true);
            exclamationMarkUpgrade.SetActive(true);
        }
    }

    /// <summary>
    /// The mirror of PlayEffect; it does nothing unless the effect is on.
    /// </summary>
    public void EncourageUpgrade_StopEffect() {
        if (EncourageUpgrade_IsEffectOn) {
            EncourageUpgrade_IsEffectOn = false;
            EncourageUpgrade_EnableGlowEffects(false);

            shortCutDownExclamationMarkUpgrade.SetActive(false);
            shortCutUpExclamationMarkUpgrade.SetActive(false);
            exclamationMarkUpgrade.SetActive(false);
        }
    }

    /// <summary>
    /// ButtonShopGlow is looked up at most once. If none exists, the flag prevents further lookups
    /// and the call does nothing.
    /// </summary>
    void EncourageUpgrade_EnableGlowEffects(bool value) {
        if (backGlowEffect == null && !EncourageUpgrade_EffectsInitialized) {
            EncourageUpgrade_GetGlowEffects();
            EncourageUpgrade_EffectsInitialized = true;
        }
        if (backGlowEffect != null) {
            backGlowEffect.Enable = value;
        }
    }

    /// <summary>
    /// Set by the first glow call, so a missing ButtonShopGlow is not searched for again.
    /// </summary>
    private bool EncourageUpgrade_EffectsInitialized = false;
    #endregion
}
