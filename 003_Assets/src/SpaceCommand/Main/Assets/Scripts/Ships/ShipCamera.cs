/*
 * Drives a camera from game events and a per-frame state machine. Awake subscribes to events and
 * Start caches components and the initial pose. OnCustomEvent then switches the camera mode, picks
 * a battle framing through LookAtMyShip, LookAtEnemyShip or DontLook, and starts shakes.
 * LateUpdate first waits for any animator state named by currentAnim to finish. It then eases
 * position, rotation and field of view toward targets built from ship1Transform, ship2Transform
 * and the displacement fields, adds shake, and times out temporary views. startPosition and
 * startRotation hold the smoothed running pose that the animation end, Clear and the per-frame
 * lerps all share.
 */
using UnityEngine;

public class ShipCamera : MonoBehaviour, EventListener
{
    public enum ECameraMode {
        INTRO,
        PLAYING,
        BATTLE,
        BATTLE_BOSS,
        OUTRO
    }

    public enum ECameraBattleMode {
        IDLE,
        AIMING,
        SELF_VIEW
    }

    /// <summary>
    /// Used as a per-second lerp factor, transformSpeed * Time.deltaTime. At 60 fps that is 2 *
    /// 0.0167 ≈ 0.033, so each frame closes about 3.3% of the remaining gap.
    /// </summary>
    private float transformSpeed = 2f;

    /// <summary>
    /// Despite the name, LateUpdate overwrites these every frame with the smoothed pose. They are
    /// also reset to the transform's pose when an animator state finishes.
    /// </summary>
    private Vector3 startPosition;
    private Quaternion startRotation;

    /// <summary>
    /// The offset is applied in ship1's local rotation and used in PLAYING mode. Start overwrites
    /// it, and so does SetCameraConfig when the local ship publishes its setup.
    /// </summary>
    public Vector3 navigationDisplacement = Vector3.zero;
    public Vector3 navigationLookAtDisp = Vector3.zero;
    public float navigationFoV = 60f;


    /// <summary>
    /// Battle framing targets that LateUpdate eases toward. LookAtMyShip, LookAtEnemyShip and
    /// DontLook replace them, but only once a cameraSetup exists.
    /// </summary>
    public Vector3 battleDisplacement = Vector3.zero;
    public Vector3 battleLookAtDisp = Vector3.zero;
    public float battleFoV = 60f;

    /// <summary>
    /// Name of the animator state LateUpdate waits on. Awake sets it to "Intro", onEndGame to "Win"
    /// or "Lose", and Clear empties it.
    /// </summary>
    private string currentAnim = string.Empty;

    /// <summary>
    /// shakeTime counts down in LateUpdate. shakeForce bounds the random per-axis multiplier of
    /// each shake offset.
    /// </summary>
    private float shakeTime;
    private float shakeForce;
    public Transform ship1Transform;
    public Transform ship2Transform;
    /// <summary>
    /// Stays null until a ShipStart event for the local player's ship arrives. Until then the Look
    /// methods change only battleMode.
    /// </summary>
    private ShipView.CameraSetup cameraSetup;

    public long owner;
    /// <summary>
    /// Countdown in seconds. When it crosses zero, LateUpdate calls DontLook to return to idle
    /// framing; a value of zero or less means no reset is pending.
    /// </summary>
    public float nextViewPosition;

    public bool loopingMovement = true;
    public ECameraMode mode;

    public ECameraBattleMode battleMode;

    private Animator anim;
    /// <summary>
    /// While true, LateUpdate returns at once and the camera freezes. The UI blur curtain events
    /// set and clear it.
    /// </summary>
    public bool paused;

    private TiltShiftHdr tiltShift;
    private DepthOfField34 doF;
    private Camera currentCamera;

    [HideInInspector]
    public bool isBoss;

    void Awake() {
        EventManager.Instance.AddEventListener( EventManager.EventName.PrepareEncounter, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.ShipStart, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.StartFight, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.ShipDamageImpact, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.ShipBehaviourStart, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.EndFight, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.MissileCommand, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.ShipCrash, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.ShipsCollision, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.RoomButtonSelected, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.UIShowBlurFrom3DCurtain, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.UIHideBlurFrom3DCurtain, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.HazardEvent, this );
        
        // cameraSetup is still null here, so this only sets battleMode to IDLE.
        DontLook();

        transformSpeed = 2f;

        // With "Intro" set, early LateUpdate frames return while the animator plays a state of
        // that name.
        currentAnim = "Intro";
    }

    void Start() {
        anim = gameObject.GetComponent<Animator>();

        // Captured after Awake, so Clear can later restore this pose.
        startPosition = transform.localPosition;
        startRotation = transform.rotation;
        
        InstanceManager.CustomSettings.ApplyCoolGraphics( GetComponent<Camera>() ); 

        tiltShift = GetComponent<TiltShiftHdr>();
        if( tiltShift != null ) {
            tiltShift.blurArea = 0f;
        }
        
        doF = GetComponent<DepthOfField34>();
        if( doF != null ) {
            doF.simpleTweakMode = true;
            // Depth of field focuses on the second ship, the one LookAtEnemyShip frames.
            doF.objectFocus = ship2Transform;
        }

        if( GetComponent<Camera>().aspect <= 1.34f ) {
            navigationDisplacement = new Vector3( 10.82f, 4.78f, 10.2f );    
            navigationLookAtDisp = new Vector3( 26.35f, -3.6f, -48.2f );
            navigationFoV = 51.5f;
        }
        else {
            navigationDisplacement = new Vector3( 10.82f, 4.78f, 10.2f );    
            navigationLookAtDisp = new Vector3( 26.35f, -3.6f, -48.2f );
            navigationFoV = 51.5f;
        }

        currentCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Going back to INTRO makes the next LateUpdate run the intro branch again. Emptying
    /// currentAnim stops the Win/Lose checks from blocking updates.
    /// </summary>
    public void Clear() {
        mode = ECameraMode.INTRO;
        currentAnim = string.Empty;
        transform.localPosition = startPosition;
        transform.rotation = startRotation;
        isBoss = false;
    }

    void OnDestroy() {
        // The manager may already be gone during teardown, so listeners are removed only if it
        // still exists.
        if( EventManager.Instance != null ) {
            EventManager.Instance.RemoveEventListeners(this);
        }
    }

    /// <summary>
    /// The Win or Lose clip plays only for reason 0, and the result depends on whether winner
    /// equals the local uid. The mode is set to OUTRO either way.
    /// </summary>
    public void onEndGame( int reason, long winner ) {
        if( anim != null && reason == 0 ) {
            anim.enabled = true;
            if( winner == InstanceManager.RequestNetwork.i_uid ) {
                currentAnim = "Win";
            } 
            else {
                currentAnim = "Lose";
                // A loss adds a half-second shake on top of the clip.
                shake( 0.5f, 0.15f );
            }

            anim.Play( currentAnim, 0, 0f );
        }

        mode = ECameraMode.OUTRO;
    }

    /// <summary>
    /// Overwrites the current values rather than adding to them, so a later weak shake replaces a
    /// stronger one still running.
    /// </summary>
    public void shake( float time, float force = 0.15f ) {
        shakeTime = time;
        shakeForce = force;
    }

	/// <summary>
	/// LateUpdate runs after every Update, so the ship transforms read here already hold this
	/// frame's positions.
	/// </summary>
	void LateUpdate() {
        if( paused ) {
            return ;
        }
        
        if( anim != null ) {
            // Mientras corre la animacion no ejecutes nada
            if( anim.GetCurrentAnimatorStateInfo(0).IsName( currentAnim ) ) {
                // A normalizedTime of 1 or more means the state has played once through. The
                // animator is disabled and its final pose becomes the smoothing start, so the
                // lerps continue without a jump.
                if( anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f ) {
                    anim.enabled = false;
                    startPosition = transform.localPosition;
                    startRotation = transform.rotation;
                }
                else {
                    return ;
                }
            }           

            // Si es un lose no actualizes por posicion
            if( !anim.enabled && currentAnim == "Lose" ) {
                return ;
            }
        }

        switch( mode ) {
            case ECameraMode.INTRO :
                // INTRO lasts one frame: it hands control to PLAYING and turns off the animator.
                mode = ECameraMode.PLAYING;
                
                if( anim != null ) {
                    anim.enabled = false;
                }
				if( tiltShift != null ) {
					tiltShift.blurArea = 0f;
				}
				MoveDoFOut();
            break;
            case ECameraMode.PLAYING :
                // The target is ship1's position plus the displacement rotated by ship1's local
                // rotation, so the offset follows the ship's heading.
                Vector3 navPos = ship1Transform.localPosition;
                navPos += ship1Transform.localRotation * navigationDisplacement;

                // Lerping toward the target each frame gives exponential easing. Storing the
                // result in startPosition keeps the smoothed pose between frames.
                startPosition = Vector3.Lerp( startPosition, navPos, transformSpeed * Time.deltaTime );
                transform.localPosition = startPosition;

                Vector3 nlookAt = ship1Transform.localPosition + navigationLookAtDisp;
                // The look-at point is built in the parent's local space and converted to world
                // space, because transform.position is in world space. ship1Transform must have a
                // parent.
                nlookAt = ship1Transform.parent.TransformPoint( nlookAt );
                Quaternion nRotation = Quaternion.LookRotation( (nlookAt - transform.position).normalized );

                startRotation = Quaternion.Lerp( startRotation, nRotation, transformSpeed * Time.deltaTime );

                transform.rotation = startRotation;

                currentCamera.fieldOfView = Mathf.Lerp( currentCamera.fieldOfView, navigationFoV, transformSpeed * Time.deltaTime );
            break;
            case ECameraMode.BATTLE :
                Vector3 defPos = ship1Transform.localPosition;

                // This vector points from ship2 to ship1. The displacement is rotated by ship1's
                // local rotation and then by the rotation facing along this vector, so the camera
                // keeps its side of the line between the two ships.
                var aiming2shipVector = ship1Transform.localPosition - ship2Transform.localPosition;
                defPos += Quaternion.LookRotation(aiming2shipVector) * (ship1Transform.localRotation * battleDisplacement);

                Vector3 lookAt = ship1Transform.localPosition + battleLookAtDisp;
                lookAt = ship1Transform.parent.TransformPoint( lookAt );

                // The Look methods already set battleFoV for each battle mode, so fov takes it as
                // it stands.
                float fov = battleFoV;
                switch( battleMode ) {
                    case ECameraBattleMode.IDLE :
                    break;
                    case ECameraBattleMode.SELF_VIEW :
                    break;
                    case ECameraBattleMode.AIMING :
                    break;
                }
            
                startPosition = Vector3.Lerp( startPosition, defPos, transformSpeed * Time.deltaTime );
                transform.localPosition = startPosition;
                
                Quaternion lookRot = Quaternion.LookRotation( (lookAt - transform.position).normalized );
                startRotation = Quaternion.Lerp( startRotation, lookRot, transformSpeed * Time.deltaTime );

                transform.rotation = startRotation;

                currentCamera.fieldOfView = Mathf.Lerp( currentCamera.fieldOfView, fov, transformSpeed * Time.deltaTime );

                // When a TiltShiftHdr component is present, aiming fades depth of field in and the
                // other battle modes fade it out.
                if( tiltShift != null ) {
                    if( battleMode == ECameraBattleMode.AIMING ) {
                        MoveDoFIn();
                    }
                    else {
                        MoveDoFOut();
                    }
                }
            break;
            // Reached for BATTLE_BOSS and OUTRO. The pose is left as it is; only the blur is reset
            // and depth of field fades out.
            default :
				if( tiltShift != null ) {
					tiltShift.blurArea = 0f;
				}
				MoveDoFOut();
            break;
        }

        // Shaking!!
        if( shakeTime > 0f && Time.timeScale > 0f ) {
            shakeTime -= Time.deltaTime;
            // Each axis of up+right is scaled by its own random value in [-force, force]. For
            // example, with force 0.15 no axis moves by more than 0.15 times that axis's
            // component.
            Vector3 shakeDir = transform.up + transform.right;
            shakeDir.x *= Random.Range( -shakeForce, shakeForce );
            shakeDir.y *= Random.Range( -shakeForce, shakeForce );
            shakeDir.z *= Random.Range( -shakeForce, shakeForce );
            transform.localPosition += shakeDir;
        }

        if( nextViewPosition > 0f ) {
            nextViewPosition -= Time.deltaTime;
            // Fires once, on the frame the countdown crosses zero, and returns the battle framing
            // to idle.
            if( nextViewPosition <= 0f ) {
                DontLook();
            }
        }
    }
    
    public void ChangeFromBattleBossToBattle() {
        mode = ECameraMode.BATTLE;
    }
    /// <summary>
    /// Eases toward a focal size of 5000 with a factor of deltaTime. Starting from 0, the remaining
    /// gap shrinks by about e^-t, so it passes 3000 (40% left) after about ln 2.5 ≈ 0.92 s and the
    /// effect is then disabled.
    /// </summary>
    private void MoveDoFOut() {
		if( doF != null ) {
			doF.smoothness = Mathf.Lerp( doF.smoothness, 100f, Time.deltaTime );
			doF.focalSize = Mathf.Lerp( doF.focalSize, 5000f, Time.deltaTime );

			if( doF.focalSize > 3000f ) {
				doF.enabled = false;
			}
		}
    }
    
    private void MoveDoFIn() {
		if( doF != null ) {
			// Re-enabled on every call, undoing the disable that MoveDoFOut applies.
			doF.enabled = true;
			doF.smoothness = Mathf.Lerp( doF.smoothness, 6f, Time.deltaTime );
			doF.focalSize = Mathf.Lerp( doF.focalSize, 0f, Time.deltaTime );
		}
    }

    /// <summary>
    /// x = 5·cos(0.5t) has a period of 4π s, and y = 2.5·sin(t) has a period of 2π s. At t = 0 this
    /// returns (5, 0, 0).
    /// </summary>
    private Vector3 InfiniteMovement() {
        Vector3 disp = Vector3.zero;
        
        disp.x += Mathf.Cos( Time.time * 0.5f ) * 5f;
        disp.y += Mathf.Sin( Time.time*2f * 0.5f ) / 2f * 5f;

        return disp;
    }

	public bool IsScreenPositionInCamera( Vector2 screenPos ) {
        // pixelRect is in screen pixels, so screenPos must be given in pixel coordinates.
        return GetComponent<Camera>().pixelRect.Contains( screenPos );
    }
    
    /// <summary>
    /// Each branch casts ev with `as` and uses it without a null check, so ev must be the subclass
    /// that matches type.
    /// </summary>
    public void OnCustomEvent( EventManager.EventName type, CustomEvent ev ) {
        switch( type ) {
            case EventManager.EventName.PrepareEncounter :
                mode = ECameraMode.BATTLE;
            break;
            case EventManager.EventName.ShipStart :
                var ssev = ev as ShipStart;
                // Only the local player's ship supplies the camera setup, chosen for the current
                // screen aspect.
                if( ssev.ship.model.owner == InstanceManager.RequestNetwork.i_uid ) {
                    SetCameraConfig( ssev.ship.GetCameraConfig( CameraUtils.GetScreenAspect() ) );
                }
            break;
            case EventManager.EventName.StartFight :
                mode = ECameraMode.BATTLE;
            break;
            case EventManager.EventName.ShipDamageImpact :
                ShipDamageImpact sdi = ev as ShipDamageImpact;
                SlotView impactTarget = sdi.to;
                // The camera shakes only when the slot that was hit belongs to a room the local
                // player owns.
                if( InstanceManager.RequestNetwork.i_uid == impactTarget.roomView.model.owner ) {
                    ImpactEffect( sdi.isFromShip, sdi.hitShield, sdi.isCritical );
                }
            break;
            case EventManager.EventName.RoomButtonSelected :
                // Clears any pending timed reset, so an earlier selection can't snap the view back
                // to idle.
                nextViewPosition = 0f;
                RoomButtonSelected rbs = ev as RoomButtonSelected;
                if( rbs.room != null ) {
                    switch( rbs.room.model.roomData.targeting ) {
                        case RoomData.ETargetingType.OPPONENT_ROOM :
                        case RoomData.ETargetingType.OPPONENT_SHIP :
                        case RoomData.ETargetingType.OPPONENT_ALL :
                        case RoomData.ETargetingType.OPPONENT_GROUP :
                        case RoomData.ETargetingType.OPPONENT_HULL :
                            LookAtEnemyShip();
                        break;
                        case RoomData.ETargetingType.PLAYER_SHIP :
                        case RoomData.ETargetingType.PLAYER_ROOM :
                            LookAtMyShip();
                        break;
                        case RoomData.ETargetingType.NONE :
                            LookAtMyShip();
                            // Rooms with no target show the player's own ship for 2 seconds, then
                            // return to idle.
                            nextViewPosition = 2;
                        break;
                        default :
                            // Other targeting types fall back to the room category. Any category
                            // other than DEFENSE or ATTACK keeps the current framing, and both
                            // cases still reset after 2 seconds.
                            if( rbs.room.model.roomData.category == RoomData.ERoomCategory.DEFENSE ) {
                                LookAtMyShip();
                            }
                            else if( rbs.room.model.roomData.category == RoomData.ERoomCategory.ATTACK ) {
                                LookAtEnemyShip();
                            }
                            nextViewPosition = 2;
                        break;
                    }
                }
                else {
                    // Deselecting a room returns the view to idle after 1 second.
                    nextViewPosition = 1;
                }
            break;
            case EventManager.EventName.EndFight :
                EndFight ef = ev as EndFight;
                onEndGame( ef.reason, ef.winner );
                // This replaces the OUTRO that onEndGame just set, so after a fight the camera
                // goes back to following ship1.
                mode = ECameraMode.PLAYING;
            break;
            case EventManager.EventName.MissileCommand :
                MissileCommand mev = ev as MissileCommand;
                if( mev.missile.owner == InstanceManager.RequestNetwork.i_uid && mev.missile.isFromShip ) {
                }
            break;
            case EventManager.EventName.UIShowBlurFrom3DCurtain :
                paused = true;
            break;
            case EventManager.EventName.UIHideBlurFrom3DCurtain :
                paused = false;
            break;
            case EventManager.EventName.ShipCrash :
            break;
            case EventManager.EventName.ShipsCollision :
                shake( 0.5f, 0.2f );
            break;
            case EventManager.EventName.HazardEvent :
                HazardEvent hev = ev as HazardEvent;
                switch( hev.command ) {
                    case SceneManager.HazardCommand.START :
                        StartHazard( hev.hazard );
                    break;
                    case SceneManager.HazardCommand.END :
                        StopHazard( hev.hazard );
                    break;
                    case SceneManager.HazardCommand.ACTIVITY :
                        HazardActivty( hev.hazard );
                    break;
                }
            break;
        }
    }
    private void StartHazard( DefinitionNode hazard ) {
    }
    private void StopHazard( DefinitionNode hazard ) {
    }
    private void HazardActivty( DefinitionNode hazard ) {
    }
        
    // --------------------------------------------------------------------
    // Sets the camera configuration based on an specific setting published
    // by the ship.
    // --------------------------------------------------------------------
    private void SetCameraConfig( ShipView.CameraSetup _config ) {
        // The setup is kept for the Look methods. RefreshBattleView then reapplies the current
        // battleMode's values from the new setup.
        cameraSetup = _config;

        navigationDisplacement = _config.navigationDisplacement;
        navigationLookAtDisp = _config.navigationLookAt;
        navigationFoV = _config.navigationFov;
        RefreshBattleView();
    }
    // --------------------------------------------------------------------
    // Deppending on the selected mode, refreshes the camera viewport.
    // --------------------------------------------------------------------
    private void RefreshBattleView() {
        switch( battleMode ) {
            case ECameraBattleMode.AIMING :
                LookAtEnemyShip();
            break;
            case ECameraBattleMode.IDLE :
                DontLook();
            break;
            case ECameraBattleMode.SELF_VIEW :
                LookAtMyShip();
            break;
        }
    }
    
    /// <summary>
    /// Shield hits take priority over critical ones. From a ship: shield 0.1 s/0.05, critical 0.15
    /// s/0.75, otherwise 0.1 s/0.25. From other sources, only unshielded hits shake: critical 0.1
    /// s/0.25, otherwise 0.1 s/0.05.
    /// </summary>
    public void ImpactEffect( bool isFromShip = true, bool hitShield = false, bool critical = false ) {
        if( isFromShip ) {
            if( hitShield ) {
                shake( 0.1f, 0.05f );
            }
            else if( critical ) {
                shake( 0.15f, 0.75f );
            }
            else {
                shake( 0.1f, 0.25f );
            }
        }
        else {
            if( !hitShield ) {
                if( critical ) {
					shake( 0.1f, 0.25f );
                }
                else {
                    shake( 0.1f, 0.05f );
                }
            }
        }
    }

    public void ConfigCamera( ShipView ship ) {
    }
    
    /// <summary>
    /// Each Look method sets battleMode and, once a setup exists, copies that mode's displacement,
    /// look-at and FoV. LateUpdate eases toward those values while in BATTLE.
    /// </summary>
    public void LookAtMyShip() {
        battleMode = ECameraBattleMode.SELF_VIEW;
        if( cameraSetup != null ) {
            battleDisplacement = cameraSetup.battleMyShipDisplacement;
            battleLookAtDisp = cameraSetup.battleMyShipIdleLookAt;
            battleFoV = cameraSetup.battleMyShipFov;
        }
    }

    public void LookAtEnemyShip() {
        battleMode = ECameraBattleMode.AIMING;
        if( cameraSetup != null ) {
            battleDisplacement = cameraSetup.battleTargetingDisplacement;
            battleLookAtDisp = cameraSetup.battleTargetingLookAt;
            battleFoV = cameraSetup.battleTargetingFov;
        }
    }

    public void DontLook() {
        battleMode = ECameraBattleMode.IDLE;
        if( cameraSetup != null ) {
            battleDisplacement = cameraSetup.battleIdleDisplacement;
            battleLookAtDisp = cameraSetup.battleIdleLookAt;
            battleFoV = cameraSetup.battleIdleFov;
        }
    }
}
