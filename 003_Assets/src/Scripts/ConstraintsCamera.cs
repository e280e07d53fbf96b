/*
 * Drives a camera in three modes, switched through events and scripted sequences. In sequence mode
 * it eases toward moving targets, turns to look at others, blends field of view and adds shake. In
 * navigation and battle modes it frames the two players' ships. Awake turns the camera's child
 * objects into named lists of CameraCommand components. PlaySequence runs one list as a coroutine:
 * each command sets constraint fields and timers, and LateUpdate reads those fields every frame to
 * place the camera. Events from EventManager start sequences, pause the camera, add impact shake
 * and, through the LookAt presets, choose the battle framing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConstraintsCamera : MonoBehaviour, EventListener
{
    public Transform player1;
    public Transform player2;
    public NavigationController navigation;
    public Transform cityEntrance;
    /// <summary>
    /// moveTimer blends the camera from startPosition to destinationPosition. moveInfluence sets
    /// how much of the move target's later motion is added on top.
    /// </summary>
    FakeTimer moveTimer = new FakeTimer();
    Transform moveConstraint;
    Vector3 startConstaintPosition;
    Vector3 destinationPosition;
    Vector3 startPosition;
    float moveInfluence;
    FakeTimer lookAtTimer = new FakeTimer();
    Transform lookAtConstraint;
    Vector3 lookAtContraintOffset;
    bool lookAtOffsetIsLocal;
    Vector3 startLookAtConstraintPos;
    /// <summary>
    /// Used as the Lerp factor between the look target's position when it was set (0) and its
    /// current offset position (1).
    /// </summary>
    float lookAtInfluence;
    FakeTimer FoVTimer= new FakeTimer();
    float startFoV;
    float endFoV;
    FakeTimer shakeTimer = new FakeTimer();
    Vector3 shakeVector;
    bool shakeLocalAxis;
    Vector3 camShakingVector = Vector3.zero;
    bool camShakingIsLocal;
    float camShakingInterval;
    /// <summary>
    /// Can be fractional. NextCameraShakingInterval uses the fraction to shorten the last interval.
    /// </summary>
    float camShakingNumIntervals;
    FakeTimer camShakingIntervalTimer = new FakeTimer();
    Vector3 camShakingStart = Vector3.zero;
    Vector3 camShakingEnd = Vector3.zero;
    public string lastPlayedSequence;
    bool paused = false;
    public string testSequence;
    /// <summary>
    /// Keyed by section (child object) name, with commands kept in child order.
    /// </summary>
    Dictionary<string, List<CameraCommand>> sequences = new Dictionary<string, List<CameraCommand>>();
    enum ECameraMode
    {
        NONE,
        SEQUENCE,
        NAVIGATION,
        BATTLE
    };

    public string navigatingIntro = string.Empty;
	public string prepareWreckSequenceName = string.Empty;
    public string dismissWreckSequenceName = string.Empty;
    public string prepareEncounterFrontSeqName = string.Empty;
    public string prepareEncounterBackSeqName = string.Empty;
    public string navigatingOutro = string.Empty;

    ECameraMode currentMode;

    public enum ECameraPlayingMode
    {
        IDLE,
        AIMING,
        SELF_VIEW
    }
    ECameraPlayingMode playingMode;
    /// <summary>
    /// These defaults are replaced by DontLook in Start. LookAtMyShip, LookAtEnemyShip and DontLook
    /// rewrite them as presets that PlayingBattle reads each frame.
    /// </summary>
    float distanceToMyShip = 5.0f;
    float cameraHeight = 7.0f;
    float lookAtHeight = 2.0f;

    float fov;
    Quaternion startRotation;

    /// <summary>
    /// Euler angles in degrees, applied after the look rotation as a slight tilt and turn.
    /// </summary>
    Vector3 headRotation = new Vector3(-0.2f, -1, 0);

    /// <summary>
    /// Per-second smoothing rate for battle and navigation easing. After a mode command it blends
    /// from startTransformSpeed back to 0.9 over transformSpeedTimer.
    /// </summary>
    float transformSpeed = 0.9f;
    float startTransformSpeed = 0.9f;
    FakeTimer transformSpeedTimer = new FakeTimer();

    // Start of camera movement to enemy ship
    Transform aimingOrigin;
    /// <summary>
    /// Countdown in seconds. When it crosses zero, PlayingBattle calls DontLook to return to the
    /// idle framing. Zero or less means no countdown is running.
    /// </summary>
    float nextViewPosition = 0f;

    void Awake()
    {
        currentMode = ECameraMode.NONE;

        // Pack all camera commands for a sequence
        for (int sect = 0; sect < this.transform.childCount; sect++)
        {
            // Each direct child of the camera is a section. The section's own children that carry
            // a CameraCommand become its steps.
            Transform section = this.transform.GetChild(sect);
            List<CameraCommand> ccList = new List<CameraCommand>();
            int numChildren = section.childCount;
            // Add all camera commands from the section
            for (int child = 0; child < numChildren; child++)
            {
                CameraCommand cmd = section.GetChild(child).GetComponent<CameraCommand>();
                if (cmd != null)
                {
                    ccList.Add(cmd);
                }
            }
            // Save the commands forming a section
            if (ccList.Count > 0)
            {
                // Dictionary.Add throws on a repeated section name. Sections with no commands are
                // not stored, so PlaySequence ignores their names.
                sequences.Add(section.name, ccList);
            }
        }

        // Registered in Awake so that events raised during other objects' Start calls already
        // reach this camera.
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);

        // Area of listening for events
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.PrepareEncounter, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.PrepareWreck, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.DismissWreck, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.FirstNavigate, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.StartFight, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomButtonSelected, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
    }
    void Start()
    {
        lastPlayedSequence = string.Empty;
        // Only TravelerMovesBack is registered here. OnDestroy removes all of this object's
        // listeners together.
        EventManager.Instance.AddEventListener(EventManager.EventName.TravelerMovesBack, this);
        // Sets the rest pose used as the starting point for battle-mode easing.
        startPosition = this.transform.localPosition;
        startRotation = this.transform.rotation;
        DontLook();
    }

    void OnDestroy()
    {
        if (EventManager.Instance != null) {
            // The guard avoids using an EventManager that may already have been torn down on scene
            // unload.
            EventManager.Instance.RemoveEventListeners(this);
        }
    }

    public void PlaySequence(string sequenceName)
    {
        // An unknown or empty-command name does nothing, so lastPlayedSequence keeps the previous
        // name.
        if (sequences.ContainsKey(sequenceName))
        {
            lastPlayedSequence = sequenceName;
            // Stopping by name only works because the coroutine is also started by name.
            // Constraints and timers set by the stopped sequence stay active.
            StopCoroutine("ExecuteSequence");
            StartCoroutine("ExecuteSequence", sequences[sequenceName]);
        }
    }

    IEnumerator ExecuteSequence(List<CameraCommand> seq)
    {
        // Switching mode at once hands LateUpdate to PlayingSequence, even before the first
        // command runs.
        currentMode = ECameraMode.SEQUENCE;

        // The first command runs one frame later.
        yield return null;
        int numCommands = seq.Count;
        for (int c = 0; c < numCommands; c++)
        {
            CameraCommand cmd = seq[c];
            switch (cmd.commandType)
            {
                case CameraCommand.CommandType.WAIT:
                    // WAIT is the only command that spends time. All commands between two WAITs
                    // take effect in the same frame.
                    yield return new WaitForSeconds(cmd.time);
                    break;
                case CameraCommand.CommandType.MOVE_CONSTRAINT:
                    Transform tMove = GetTransform(cmd.commandTarget);
                    // A NONE target, or a missing wreck, gives null. This clears the move
                    // constraint and stops sequence movement.
                    SetPositionConstraint(tMove, cmd.time, cmd.offsetModifier, cmd.influence);
                    break;
                case CameraCommand.CommandType.MOVE_MODIFICATION:
                    Vector3 disp = cmd.vector;
                    // boolean marks the vector as local to the target, so it is rotated into world
                    // space by the target's rotation.
                    if (cmd.boolean)
                    {
                        Transform tLocal = GetTransform(cmd.commandTarget);
                        if (tLocal != null)
                        {
                            disp = tLocal.rotation * disp;
                        }
                    }
                    SetModifyDestinationPosition(disp, cmd.time);
                    break;
                case CameraCommand.CommandType.LOOK_AT_CONSTAINT:
                    Transform tLook = GetTransform(cmd.commandTarget);
                    SetLookAtConstaint(tLook, cmd.time, cmd.influence);
                    break;
                case CameraCommand.CommandType.LOOK_AT_MOD:
                    SetModifyLookAt(cmd.vector, cmd.boolean, cmd.time);
                    break;
                case CameraCommand.CommandType.FOV_CHANGE:
                    SetFovTo(cmd.futureFov, cmd.time);
                    break;
                case CameraCommand.CommandType.SHAKING:
                    SetShake(cmd.vector, cmd.time, cmd.boolean);
                    break;
                case CameraCommand.CommandType.CAMERA_SHAKE:
                    SetCameraShaking(cmd.vector, cmd.time, cmd.boolean, cmd.influence);
                    break;
                case CameraCommand.CommandType.NAVIGATE_MODE:
                    // influence is reused as the starting smoothing speed and time as the blend
                    // duration back to 0.9. For example, influence 5 and time 2 give a fast
                    // catch-up that slows to 0.9 over 2 s.
                    startTransformSpeed = cmd.influence;
                    transformSpeedTimer.Start(cmd.time);
                    SetNavigationMode();
                    break;
                case CameraCommand.CommandType.BATTLE_MODE:
                    startTransformSpeed = cmd.influence;
                    transformSpeedTimer.Start(cmd.time);
                    SetBattleMode();
                    break;

            }
        }

        yield return null;
    }

    void SetNavigationMode()
    {
        // Battle easing continues from wherever the sequence left the camera. nextViewPosition is
        // cleared so no earlier countdown fires.
        startPosition = this.transform.localPosition;
        startRotation = this.transform.rotation;
        DontLook();
        nextViewPosition = 0.0f;
        currentMode = ECameraMode.NAVIGATION;
    }

    void SetBattleMode()
    {
        startPosition = this.transform.localPosition;
        startRotation = this.transform.rotation;
        DontLook();
        nextViewPosition = 0.0f;
        currentMode = ECameraMode.BATTLE;
    }


    Transform GetTransform(CameraCommand.CommandTarget target)
    {
        switch (target)
        {
            case CameraCommand.CommandTarget.MY_SHIP:
                // Assumes the player root has a ShipView below it. The first one found is used.
                ShipView myshipView = player1.GetComponentInChildren<ShipView>();
                return myshipView.transform;
            case CameraCommand.CommandTarget.ENEMY_SHIP:
                ShipView enemyShipView = player2.GetComponentInChildren<ShipView>();
                return enemyShipView.transform;
            case CameraCommand.CommandTarget.WRECK:
                // Falls through to return null when there is no navigation controller or no
                // current wreck.
                if (navigation != null)
                {
                    GameObject wreckView = navigation.GetWreck();
                    if (wreckView != null)
                    {
                        ShipView v = wreckView.GetComponentInChildren<ShipView>();
                        return v.transform;
                    }
                }
                break;
            case CameraCommand.CommandTarget.CITY_ENTRANCE:
                return cityEntrance;
            case CameraCommand.CommandTarget.NONE:
                return null;
        }
        return null;
    }

    public void SetPositionConstraint(Transform t, float transitionTime, float offset, float influence)
    {
        moveConstraint = t;
        if (t != null)
        {
            // The target's position now is kept so PlayingSequence can add only its later
            // movement, scaled by moveInfluence.
            startConstaintPosition = t.transform.position;
            moveInfluence = influence;
            moveTimer.Start(transitionTime);
            startPosition = this.transform.position;
            // Stops offset units short of the target on the line from the camera. For a camera at
            // (0,0,0), a target at (10,0,0) and offset 4, the destination is (6,0,0). A negative
            // offset goes past the target.
            destinationPosition = t.transform.position - (t.transform.position - startPosition).normalized * offset;
        }
    }

    public void SetModifyDestinationPosition(Vector3 modification, float transitionTime)
    {
        startPosition = this.transform.position;
        if (moveConstraint != null)
        {
            // Removes the follow offset that PlayingSequence will add back. The new blend then
            // starts from the camera's real position without a jump.
            startPosition -= (moveConstraint.transform.position - startConstaintPosition) * moveInfluence;
        }
        // Relative to the current destination, so several modifications add up.
        destinationPosition += modification;
        moveTimer.Start(transitionTime);
    }

    public void SetLookAtConstaint(Transform t, float transitionTime, float influence)
    {
        lookAtConstraint = t;
        if (t != null)
        {
            // The offset is reset here, so a LOOK_AT_MOD must come after the LOOK_AT_CONSTAINT it
            // adjusts.
            startLookAtConstraintPos = lookAtConstraint.position;
            lookAtInfluence = influence;
            lookAtTimer.Start(transitionTime);
            lookAtContraintOffset = Vector3.zero;
            lookAtOffsetIsLocal = false;
        }
    }

    public void SetModifyLookAt(Vector3 modification, bool isLocal, float transitionTime)
    {
        // Replaces the previous offset rather than adding to it, and restarts the turn blend.
        lookAtContraintOffset = modification;
        lookAtOffsetIsLocal = isLocal;
        lookAtTimer.Start(transitionTime);
    }

    public void SetFovTo(float fov, float transitionTime)
    {
        // Zero or negative time sets the field of view at once, and FoVTimer is left as it was.
        if (transitionTime <= 0)
        {
            GetComponent<Camera>().fieldOfView = fov;
        }
        else
        {
            startFoV = GetComponent<Camera>().fieldOfView;
            endFoV = fov;
            FoVTimer.Start(transitionTime);
        }
    }

    public void SetShake(Vector3 shake, float time, bool localAxis)
    {
        shakeVector = shake;
        shakeTimer.Start(time);
        shakeLocalAxis = localAxis;
    }

    public void SetCameraShaking(Vector3 shake, float time, bool localAxis, float interval)
    {
        camShakingVector = shake;
        camShakingIsLocal = localAxis;
        camShakingInterval = interval;
        // For example, time 1 and interval 0.3 give 3.33 intervals. The calls then pick three
        // random targets, leaving 2.33, 1.33 and 0.33. A last 0.1 s interval returns to zero. A
        // further call starts no timer, which ends the shaking.
        camShakingNumIntervals = time / interval;
        camShakingStart = Vector3.zero;
        camShakingEnd = Vector3.zero;
        NextCameraShakingInterval();
    }

    public void NextCameraShakingInterval()
    {
        camShakingStart = camShakingEnd;
        // More than one interval left: pick a random target inside ±camShakingVector on each axis
        // for a full interval.
        if (camShakingNumIntervals > 1)
        {
            camShakingEnd = new Vector3(Random.Range(-camShakingVector.x, camShakingVector.x), Random.Range(-camShakingVector.y, camShakingVector.y), Random.Range(-camShakingVector.z, camShakingVector.z));
            camShakingIntervalTimer.Start(camShakingInterval);
        }
        else if (camShakingNumIntervals >= 0)
        {
            camShakingEnd = Vector3.zero;
            // The fraction left scales the final interval, which blends back to no offset.
            camShakingIntervalTimer.Start(camShakingNumIntervals*camShakingInterval);
        }
        camShakingNumIntervals -= 1;
    }

    void LateUpdate()
    {
        if (paused)
        {
            return;
        }
        // LateUpdate runs after all Update calls, so moving targets are already in place for this
        // frame. In mode NONE nothing moves the camera.
        switch (currentMode)
        {
            case ECameraMode.SEQUENCE:
                PlayingSequence();
                break;
            case ECameraMode.NAVIGATION:
                PlayingNavigation();
                break;
            case ECameraMode.BATTLE:
                PlayingBattle();
                break;
        }
    }

    public void PlayingSequence()
    {
        // MOVEMENT
        if (moveConstraint != null)
        {
            Vector3 posMov = transform.position;
            // A positive totalTime blends along the path. A totalTime of zero jumps straight to
            // the destination.
            if (moveTimer.totalTime > 0)
            {
                moveTimer.Update(Time.deltaTime);
                posMov = Vector3.Lerp(startPosition, destinationPosition, moveTimer.GetDelta());
                if (moveTimer.HasFinished())
                {
                    moveTimer.Reset();
                }
            }
            else if(moveTimer.totalTime == 0)
            {
                posMov = destinationPosition;
            }
            // For example, influence 0.5 and a target that moved 2 units since the constraint was
            // set shift the camera by 1 unit.
            Vector3 posInf = (moveConstraint.transform.position - startConstaintPosition) * moveInfluence;
            transform.position = posMov + posInf;
        }

        // LOOKAT
        if (lookAtConstraint != null)
        {
            Vector3 posOff = lookAtContraintOffset;
            if (lookAtOffsetIsLocal)
            {
                posOff = lookAtConstraint.rotation * posOff;
            }
            // Influence 1 tracks the target plus offset fully. Influence 0 keeps looking at where
            // the target was when the constraint was set.
            Vector3 pos = Vector3.Lerp(startLookAtConstraintPos, lookAtConstraint.transform.position + posOff, lookAtInfluence);
            if (!lookAtTimer.HasFinished())
            {
                // During the blend the camera turns only part of the way from its current rotation
                // toward the full look rotation each frame. After the timer ends it snaps to the
                // look rotation every frame.
                Quaternion rotBefore = transform.rotation;
                transform.LookAt(pos);
                Quaternion rotAfter = transform.rotation;
                lookAtTimer.Update(Time.deltaTime);
                transform.rotation = Quaternion.Lerp(rotBefore, rotAfter, lookAtTimer.GetDelta());
            }
            else
            {
                transform.LookAt(pos);
            }
        }

        // FoV
        if (!FoVTimer.HasFinished())
        {
            // Only advances while unfinished, so an instant SetFovTo leaves this block idle.
            FoVTimer.Update(Time.deltaTime);
            GetComponent<Camera>().fieldOfView = Mathf.Lerp(startFoV, endFoV, FoVTimer.GetDelta());
        }

        // Camera shaking
        if (!camShakingIntervalTimer.HasFinished())
        {
            camShakingIntervalTimer.Update(Time.deltaTime);
            // The offset is blended between random targets and added after movement and look-at,
            // so it does not change the look direction this frame.
            Vector3 shakePosition = Vector3.Lerp(camShakingStart, camShakingEnd, camShakingIntervalTimer.GetDelta());
            if (camShakingIsLocal)
            {
                shakePosition = transform.rotation * shakePosition;
            }
            transform.position += shakePosition;
            if (camShakingIntervalTimer.HasFinished())
            {
                NextCameraShakingInterval();
            }
        }

        DoShaking();
    }

    public void PlayingNavigation()
    {
        PlayingBattle();
    }

    public void PlayingBattle()
    {
        // Runs every frame, so the speed settles at 0.9 once the timer's blend completes.
        transformSpeedTimer.Update(Time.deltaTime);
        transformSpeed = Mathf.Lerp(startTransformSpeed, 0.9f, transformSpeedTimer.GetDelta());

        // SET STARTING POINT
        Vector3 start = player1.localPosition + (player1.localPosition-player2.localPosition).normalized * distanceToMyShip;
        // Puts the camera beyond player1 on the side away from player2, then raises it. For
        // player1 at (0,0,0), player2 at (10,0,0), distance 18 and height 9, the start is
        // (-18,9,0).
        start.y += cameraHeight;
        
        switch (playingMode) {
	        case ECameraPlayingMode.IDLE:
	            // Idle framing sways along a slow horizontal loop.
	            start += InfiniteMovement();
	            break;
	        case ECameraPlayingMode.SELF_VIEW:
	            break;
	        case ECameraPlayingMode.AIMING:
                // Converts the aiming origin's world position into the parent's space so it can be
                // compared with the players' localPositions.
                Vector3 aimingOriginOnParent = this.transform.parent.InverseTransformPoint(aimingOrigin.position);
	            start = aimingOriginOnParent + (aimingOriginOnParent - player2.localPosition).normalized * distanceToMyShip;
	            start.y = player1.localPosition.y;
	            start.y += cameraHeight;
	            break;
        }

        // Eases by transformSpeed·deltaTime each frame. At 0.9 and 60 fps the camera covers 1.5%
        // of the gap per frame.
        startPosition = Vector3.Lerp(startPosition, start, transformSpeed * Time.deltaTime);

        // SET LOOKING AT POINT
        Vector3 lookAt = player1.localPosition + (player2.localPosition - player1.localPosition) * 0.5f;
        // Aims at the midpoint between the ships, at the preset height.
        lookAt.y = lookAtHeight;
        Quaternion rot = Quaternion.LookRotation(lookAt - start);
        // The look direction comes from the target start point, not the eased position.
        rot *= Quaternion.Euler(headRotation);

        startRotation = Quaternion.Lerp(startRotation, rot, transformSpeed * Time.deltaTime);

        // The field of view eases toward the preset fov at the same rate.
        GetComponent<Camera>().fieldOfView = Mathf.Lerp(GetComponent<Camera>().fieldOfView, fov, transformSpeed * Time.deltaTime);

        this.transform.rotation = startRotation;
        this.transform.localPosition = startPosition;
        DoShaking();

        // IF TIME TO VIEW FROM STARTING POINT ELAPSED, THEN
        if (nextViewPosition > 0)
        {
            // Started by RoomButtonSelected. Other cases leave it at zero, so the chosen view
            // stays until another event.
            nextViewPosition -= Time.deltaTime;
            if (nextViewPosition <= 0)
            {
                DontLook();
            }
        }
    }

    public void DoShaking()
    {
        //SHAKING
        if (!shakeTimer.HasFinished())
        {
            shakeTimer.Update(Time.deltaTime);
            if (!shakeTimer.HasFinished())
            {
                // Each frame a new random offset is chosen within ±shakeVector on each axis. In
                // local mode the vector is rotated first, then the rotated components are
                // randomized.
                Vector3 shake = shakeVector;
                if (shakeLocalAxis)
                {
                    shake = transform.rotation * shake;
                }
                shake.x = Random.Range(-shake.x, shake.x);
                shake.y = Random.Range(-shake.y, shake.y);
                shake.z = Random.Range(-shake.z, shake.z);
                transform.position += shake;
            }
        }
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.TravelerMovesBack:
                TravelerMovesBack tmb = ev as TravelerMovesBack;
                // Moves the camera and every stored reference point by the same amount, so blends
                // in progress carry on without a jump.
                Vector3 modification = Vector3.left * tmb.distance;
                transform.position += modification;
                startConstaintPosition += modification;
                startPosition += modification;
                destinationPosition += modification;
                break;
            case EventManager.EventName.UIShowBlurFrom3DCurtain:
                // While the blur curtain shows, LateUpdate stops moving the camera. A running
                // sequence coroutine still advances and issues its commands.
                paused = true;
                break;
            case EventManager.EventName.UIHideBlurFrom3DCurtain:
                paused = false;
                break;
            case EventManager.EventName.ShipDamageImpact:
                ShipDamageImpact sdi = ev as ShipDamageImpact;
                SlotView sv = sdi.to;
                // Shakes only when the hit room belongs to the local network player.
                if (InstanceManager.RequestNetwork.i_uid == sv.roomView.model.owner)
                {
                    ImpactEffects(sdi.isFromShip);
                }
                break;
            case EventManager.EventName.PrepareEncounter:
                PrepareEncounterEvent prepareEncounterEvent = ev as PrepareEncounterEvent;
                if (prepareEncounterEvent.front)
                {
                    PlaySequence(prepareEncounterFrontSeqName);
                }
                else
                {
                    PlaySequence(prepareEncounterBackSeqName);
                }
                break;
            case EventManager.EventName.PrepareWreck:
                Debug.Log("Prepare Wreck!!!!");
                PlaySequence(prepareWreckSequenceName);
		        break;
            case EventManager.EventName.DismissWreck:
                Debug.Log("Dismiss Wreck!!!!");
                PlaySequence(dismissWreckSequenceName);
		        break;
            case EventManager.EventName.FirstNavigate:
                PlaySequence(navigatingIntro);
                break;
            case EventManager.EventName.RoomButtonSelected:
                nextViewPosition = 0f; // THE CAMERA STOPS ON THAT DESTINATION
                RoomButtonSelected rbs = ev as RoomButtonSelected;
		        if (rbs.room != null) {
		            switch (rbs.room.model.roomData.targeting) {
		                case RoomData.ETargetingType.OPPONENT_ROOM:
		                case RoomData.ETargetingType.OPPONENT_SHIP:
		                case RoomData.ETargetingType.OPPONENT_ALL:
		                case RoomData.ETargetingType.OPPONENT_GROUP:
		                case RoomData.ETargetingType.OPPONENT_HULL:
		                    // Offensive targeting frames the enemy ship, starting from the
		                    // selected room.
		                    LookAtEnemyShip(rbs.room.transform);
		                    break;
		                case RoomData.ETargetingType.PLAYER_SHIP:
		                case RoomData.ETargetingType.PLAYER_ROOM:
		                    LookAtMyShip();
		                    break;
		                //SELF ROOM
		                case RoomData.ETargetingType.NONE:
		                    LookAtMyShip();
		                    // Self-targeting rooms show the player's ship for 2 s, then return to
		                    // the idle view.
		                    nextViewPosition = 2.0f; 
		                    break;
		                default:
		                    if (rbs.room.model.roomData.category == RoomData.ERoomCategory.DEFENSE) {
		                        LookAtMyShip();
		                    }
		                    else if (rbs.room.model.roomData.category == RoomData.ERoomCategory.ATTACK) {
		                        LookAtEnemyShip(rbs.room.transform);
		                    }
                            // Any other targeting type uses the room category and returns to idle
                            // after 2 s. A category other than defense or attack only starts that
                            // countdown.
                            nextViewPosition = 2.0f;
		                    break;
		            }
		        } else {
		            // Deselecting a room returns to the idle view after 1 s.
		            nextViewPosition = 1.0f;
		        }
                break;
            case EventManager.EventName.StartFight:
		        break;
            case EventManager.EventName.EndFight:
                break;
        }
    }

    void ImpactEffects(bool isFromShip)
    {
        if (isFromShip)
        {
            // Hits from a ship shake three times harder and 50% longer than other hits.
            SetShake(Vector3.one * 0.75f, 0.15f, false);
        }
        else
        {
            SetShake(Vector3.one * 0.25f, 0.10f, false);
        }
    }
    
    Vector3 InfiniteMovement()
    {
        Vector3 dispPos = Vector3.zero;
        // x follows cos(0.5·t)·5, so ±5 units with a period of about 12.6 s. y follows 2.5·sin(t),
        // so ±2.5 units with a period of about 6.3 s.
        dispPos.x += Mathf.Cos(Time.time * 0.5f) * 5.0f;
        dispPos.y += Mathf.Sin(Time.time * 2 * 0.5f) / 2.0f * 5.0f;
        return dispPos;
    }





    public void LookAtMyShip()
    {
        // Each preset only sets values. PlayingBattle eases the camera toward them.
        playingMode = ECameraPlayingMode.SELF_VIEW;
        distanceToMyShip = 22;
        cameraHeight = 8.49f;
        lookAtHeight = -1.33f;
        fov = 36.18f;
    }

    public void LookAtEnemyShip(Transform origin)
    {
        aimingOrigin = origin;
        playingMode = ECameraPlayingMode.AIMING;
        distanceToMyShip = 8.19f;
        cameraHeight = 7.11f;
        lookAtHeight = 3.23f;
        fov = 25.8f;
    }

    public void DontLook()
    {
        playingMode = ECameraPlayingMode.IDLE;
        distanceToMyShip = 18;
        cameraHeight = 9;
        lookAtHeight = 1.2f;
        fov = 35;
    }
}
