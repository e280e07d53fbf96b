/*
 * Drives a computer-controlled ship in a fight. It reads its tuning and scoring function from a
 * definition entry, then on a worker thread runs an alpha-beta search over cloned ship and battle
 * models to choose a sequence of room activations. Update starts a search every aiCheckInterval
 * seconds while nothing is queued and nothing is running. It collects the result from
 * suggestedActions under a lock, adapts the search depth to how long the search took, and carries
 * out one queued action per actionsMinInterval. Fight and AI events turn this on and off through
 * the allowed flag.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Threading;

public class PVPAI : MonoBehaviour, EventListener {
    //Step to calculate das actions.
    public float step;
    /// <summary>
    /// Seconds since the current or last search started, refreshed every frame by CheckMinMaxAI.
    /// </summary>
    public float timing = 0;

    /// <summary>
    /// Scores a simulated situation from the point of view of shipA, the AI ship. BestMove
    /// maximises this score on the AI's plies and minimises it on the opponent's.
    /// </summary>
    private delegate float Heuristic(CurrentSituation situation);

    public string heuristicType;
	public float shieldFactor = 1.0f;
	public float roomHealthFactor = 1.0f;
    public float maxThreadTime;
	public bool useEditorFactors;

    /// <summary>
    /// Static, so turning it off stops Update for every instance at once.
    /// </summary>
    public static bool isEnableByCheats = true;

	public enum AIType {
        MIN_MAX,
        EVALUATE
    }

    /// <summary>
    /// Upper bound that currentDepth can grow to after a fast search.
    /// </summary>
    public int desiredDepth = 10;
    /// <summary>
    /// Number of time-advancing plies the next search uses. Start sets it to half of desiredDepth
    /// (10 gives 5), and CheckMinMaxAI raises or lowers it after each search.
    /// </summary>
    public int currentDepth = 3;
    /// <summary>
    /// Seconds between checks that may start a new search or time out a running one.
    /// </summary>
    public float aiCheckInterval = 1f;
    public float currentTime = 0;

    #region Private Variables
    private const string DEBUG_TAG = "[AI] ";
    private int numCalls = 0;
    private float aiThreadStartTime = 0;
    /// <summary>
    /// Set by the main thread and read on every loop test of the search, so a running BestMove
    /// stops expanding and returns its best result so far.
    /// </summary>
    private volatile bool threadStop = false;
    private Heuristic currentHeuristic;
	private delegate List<FinalAction> AIEvaluate();
    private AIEvaluate currentEvaluation;
    private ShipController aiControlledShip;
    private ShipController enemyControlledShip;
    /// <summary>
    /// Never assigned in this class, so it keeps its default, the first member MIN_MAX.
    /// </summary>
    private AIType aiType;

    /// <summary>
    /// True from thread start until the main thread picks up a result or times the search out.
    /// While it is set, no new search is started.
    /// </summary>
    private bool aiWorking = false;
    private bool started = false;
    private bool allowed = false;
    private Thread aiThread;
    private System.Random random;
    /// <summary>
    /// Guards suggestedActions, which the worker thread fills and the main thread drains.
    /// </summary>
    private readonly System.Object locker = new System.Object();

    private long owner = -1;
    private bool log = false;

	/// <summary>
	/// Holder for one simulated state. shipA is always the AI ship's model and shipB the enemy's,
	/// whichever side is acting.
	/// </summary>
	private class CurrentSituation {
        public ShipModel shipA;
        public ShipModel shipB;
        public BattleState battleState;
    }
    /// <summary>
    /// Holders and actions are reused through these pools instead of being allocated on each search
    /// node.
    /// </summary>
    private Pool<CurrentSituation> situationPool = new Pool<CurrentSituation>();
	private Pool<FinalAction> finalActionsPool = new Pool<FinalAction>();
    /// <summary>
    /// Minimum seconds between two executed actions. LoadAI overwrites it from "waitingTime".
    /// </summary>
    private float actionsMinInterval = 0.5f;
    private float nextActionTime = 0;

    /// <summary>
    /// Written only by the worker thread inside the lock and moved to actionsToDo by CheckMinMaxAI.
    /// </summary>
    private List<FinalAction> suggestedActions = new List<FinalAction>();
    /// <summary>
    /// Main-thread queue that Update executes front first, one entry per actionsMinInterval.
    /// </summary>
    private List<FinalAction> actionsToDo = new List<FinalAction>();
	/// <summary>
	/// When set, BestMove rewards the AI ship being destroyed and penalises enemy rooms being
	/// destroyed.
	/// </summary>
	private bool isLoser;
	/// <summary>
	/// When set, weapon moves against rooms that have flares are not considered.
	/// </summary>
	private bool avoidShootingAtFlares;

	/// <summary>
	/// One planned activation. roomIndex is the AI room to use, and -1 means wait one interval.
	/// destinationTarget is a room id, or a drone id for opponent-targeting rooms.
	/// </summary>
	private class FinalAction {
        public int roomIndex = -1;
        public long destinationOwner = -1;
		public int destinationTarget = -1;

		public FinalAction() { roomIndex = -1; destinationOwner = -1; destinationTarget = -1; }
		public FinalAction(int rIndex, long dOwner = -1, int dTarget = -1) { roomIndex = rIndex; destinationOwner = dOwner; destinationTarget = dTarget; }
	}
	#endregion

    // Use this for initialization
    void Start() {
        // The guard keeps listeners from being registered twice when LoadAI has already called
        // Start. Clear resets it.
        if(!started) {
			EventManager.Instance.AddEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.PauseFight, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.ResumeFight, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.PauseAI, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.ResumeAI, this);
			// Integer division, so a desiredDepth of 10 starts at 5 and 1 starts at 0.
			currentDepth = desiredDepth / 2;
            random = new System.Random();

            if(currentHeuristic == null) {
                currentHeuristic = EasyHeuristic;
            }
            if( maxThreadTime == 0 ) {
                maxThreadTime = 10.0f; //10 segs?
            }
            started = true;
        }
    }

    /// <summary>
    /// Reads the AI definition for sku and picks the scoring function. It calls Start first if
    /// needed, so it may run before Unity's own Start. owner is used when StartFight resolves which
    /// ship is controlled and which is the enemy.
    /// </summary>
    public void LoadAI( string sku, long _owner, bool _isLoser = false) {
        if(!started) {
            Start();
        }
        owner = _owner;
		isLoser = _isLoser;

        DefinitionNode aiNode = DefinitionsManager.Instance.GetDefinitionFromCategory("ai", sku);
        if(aiNode != null) {
            maxThreadTime = aiNode.GetAsFloat("maxResponseTime", 1f);
            step = aiNode.GetAsFloat("step", 1f);
            // desiredDepth changes here, but currentDepth keeps the value Start set. Only the
            // clamping in CheckMinMaxAI brings it in line.
            desiredDepth = aiNode.GetAsInt("maxDepth", 0);
            heuristicType = aiNode.Get("type");
            actionsMinInterval = aiNode.GetAsFloat("waitingTime", 1f);
			avoidShootingAtFlares = aiNode.GetAsBool("avoidFlares", false);

            // Unknown or missing types fall back to EasyHeuristic, as does "focus".
            switch(heuristicType) {
             case "aggressive":
                    currentHeuristic = AgressiveHeuristic;
                    break;
				case "defensive":
					currentHeuristic = DefensiveHeuristic;
					break;
				case "kill_rooms":
					currentHeuristic = DestroyRoomsHeuristic;
					break;
                case "kill_attack":
                    currentHeuristic = DestroyWeaponsHeuristic;
                    break;
                case "kill_defense":
                    currentHeuristic = DestroyDefensesHeuristic;
                    break;
                case "focus":
                    currentHeuristic = EasyHeuristic;
                    break;
				case "heal_rooms":
					currentHeuristic = DefensiveRoomsHeuristic;
					break;
                case "all_drones":
                    currentHeuristic = DroneHeuristic;
                    break;
                case "smart":
                    currentHeuristic = SmartHeuristic;
                    break;
                case "regular":
					// With useEditorFactors set, the shieldFactor and roomHealthFactor values
					// already on the component are kept instead of the definition values.
					if(!useEditorFactors) {
						shieldFactor = aiNode.GetAsFloat("shieldFactor", 1f);
						roomHealthFactor = aiNode.GetAsFloat("roomHealthFactor", 1f);
					}
                    currentHeuristic = RegularHeuristic;
                    break;
                case "boss":
					if(!useEditorFactors) {
						shieldFactor = aiNode.GetAsFloat("shieldFactor", 1f);
						roomHealthFactor = aiNode.GetAsFloat("roomHealthFactor", 1f);
					}
                    currentHeuristic = BossHeuristic;
                    break;
			    default:
					currentHeuristic = EasyHeuristic;
			        break;
            }
        } else {
            Debug.LogError(DEBUG_TAG + "Cannot fins AI : " + sku);
        }
    }

    void OnDestroy() {
        Clear();
	}
    /// <summary>
    /// Unregisters events, stops and joins any running search thread, and resets flags and the
    /// action queue. Because started is cleared, a later Start or LoadAI registers the listeners
    /// again.
    /// </summary>
    public void Clear() {
        if(EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PauseFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ResumeFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PauseAI, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ResumeAI, this);
        }

        //Thread Close if running.
        if(aiThread != null && aiThread.IsAlive) {
            if(log) Debug.Log(DEBUG_TAG + "Clear Thread Join");
            // Join blocks the main thread until BestMove notices threadStop and unwinds.
            threadStop = true;
            aiThread.Join();

            threadStop = false;
            aiThread = null;
        }

        // Only the queue is cleared. Anything a stopped thread left in suggestedActions stays
        // there.
        actionsToDo.Clear();
        started = false;
        aiThreadStartTime = 0;
        aiWorking = false;
        threadStop = false;
        allowed = false;
    }

    // Update is called once per frame
    void Update () {
        if(!isEnableByCheats) {
            return;
        }
        // Nothing runs before StartFight resolves the ships, or while a pause or end event has
        // cleared allowed.
        if(aiControlledShip != null && allowed) {
            switch(aiType) {
                case AIType.MIN_MAX:
                    CheckMinMaxAI();
                    break;

                case AIType.EVALUATE:
                    CheckEvaluateAI();
                    break;
            }

            // The countdown only runs down while the AI is allowed, so pauses also pause the
            // spacing between actions.
            if(nextActionTime > 0) {
                nextActionTime -= Time.deltaTime;
            }

            if(actionsToDo.Count > 0 && nextActionTime <= 0) {
                //Do first Action
                if(log) Debug.Log(DEBUG_TAG + "Actions to DO " + actionsToDo.Count);
                // Actions are taken front first, so the first room the search chose is used first.
                FinalAction fa = actionsToDo[0];
                actionsToDo.RemoveAt(0);

                // A wait entry (roomIndex -1) or a room not yet ready is dropped without acting.
                // It still uses up one interval further down.
                if(fa.roomIndex >= 0 && aiControlledShip.model.IsRoomReady(aiControlledShip.model.rooms[fa.roomIndex])) {
                    RoomView roomView = aiControlledShip.view.GetSlotFromRoomId(fa.roomIndex).roomView;
                    // How the target is resolved depends on the room's targeting type. Each branch
                    // checks IsUsefulOn against the live model again, because the plan was made on
                    // clones that may be out of date.
                    switch(roomView.model.roomData.targeting) {
                        case RoomData.ETargetingType.PLAYER_ROOM:
                            // For own-ship targeting, destinationTarget is a room id on the AI's
                            // own ship.
                            RoomView targetRoomView = aiControlledShip.view.GetSlotFromRoomId(fa.destinationTarget).roomView;
                            if(roomView.model.IsUsefulOn(targetRoomView.model)) {
                                if(log) Debug.Log(DEBUG_TAG + roomView.model.roomData.sku + " ON " + targetRoomView.model.roomData.sku);
                                InstanceManager.CurrentSceneManager.AuthActivateRoomOn(roomView, targetRoomView);
                                roomView.PreactivationOn(targetRoomView.gameObject);
                            }
                            break;
                        case RoomData.ETargetingType.OPPONENT_ROOM:
                        case RoomData.ETargetingType.OPPONENT_ALL:
                        case RoomData.ETargetingType.OPPONENT_GROUP:
                            // The id is first tried as an enemy drone and only then as a room
                            // slot, so a room id that matches a drone id is taken as that drone.
                            DroneView drone = enemyControlledShip.GetDroneById(fa.destinationTarget);
                            if(drone == null) {
                                SlotView slotView = enemyControlledShip.view.GetSlotFromRoomId(fa.destinationTarget);
                                if(slotView != null) {
                                    RoomView targetOppRoomView = slotView.roomView;
                                    if(roomView.model.IsUsefulOn(targetOppRoomView.model)) {
                                        // Non-weapon rooms are used on any target, while weapons
                                        // fire only at rooms with HP above zero.
                                        if( roomView.model.roomData.type != RoomData.ERoomType.WEAPON ||
                                            roomView.model.roomData.type == RoomData.ERoomType.WEAPON && targetOppRoomView.model.currentHP > 0) {
                                            if(log) Debug.Log(DEBUG_TAG + roomView.model.roomData.sku + " ON " + targetOppRoomView.model.roomData.sku);
                                            InstanceManager.CurrentSceneManager.AuthActivateRoomOn(roomView, targetOppRoomView);
                                            roomView.PreactivationOn(targetOppRoomView.gameObject);
                                        }
                                    }
                                } else if(log) Debug.Log(DEBUG_TAG + "No Slot on: " + fa.destinationTarget);
                            } else {
                                if(roomView.model.IsUsefulOn(drone.model)) {
                                    if(log) Debug.Log(DEBUG_TAG + roomView.model.roomData.sku + " ON Drone");
                                    InstanceManager.CurrentSceneManager.AuthActivateRoomOn(roomView, drone);
                                    roomView.PreactivationOn(drone.gameObject);
                                }
                            }
                            break;
                        // Hull attacks ignore destinationTarget and aim at the enemy ship view.
                        case RoomData.ETargetingType.OPPONENT_HULL:
                            if(roomView.model.IsUsefulOn(enemyControlledShip.model)) {
                                if(log) Debug.Log(DEBUG_TAG + roomView.model.roomData.sku + " ON Ship");
                                InstanceManager.CurrentSceneManager.AuthActivateRoomOn(roomView, enemyControlledShip.view);
                                roomView.PreactivationOn(enemyControlledShip.view.gameObject);
                            }
                            break;
                        // Other targeting types, such as NONE, activate the room without a target.
                        default:
                            if(roomView.model.IsUseful()) {
                                if(log) Debug.Log(DEBUG_TAG + roomView.model.roomData.sku);
                                InstanceManager.CurrentSceneManager.AuthActivateRoom(roomView);
                                roomView.Preactivation();
                            }
                            break;
                    }
                } else {
                    if(log) Debug.Log(DEBUG_TAG + "DO NOTHING, WAIT");
                }

                // The action goes back to the pool the worker thread draws from, and the next one
                // waits actionsMinInterval whether or not anything was done.
                finalActionsPool.ReturnToPool(fa);
                nextActionTime = actionsMinInterval;
                if(log) Debug.Log(DEBUG_TAG + "END Actions to DO");
            }
        }
	}

    void CheckMinMaxAI() {
        timing = Time.time - aiThreadStartTime;
        currentTime += Time.deltaTime;
        // Starting and timing out a search only happen once per aiCheckInterval. Collecting
        // results below happens every frame.
        if(currentTime > aiCheckInterval) {
            // A new search starts only when no thread is working and every queued action has been
            // executed, so plans never overlap.
            if(!aiWorking && actionsToDo.Count <= 0) {
                if(log) Debug.Log(DEBUG_TAG + "START THINKING");
                aiWorking = true;
                aiThreadStartTime = Time.time;

                BattleState bs = InstanceManager.CurrentSceneManager.battleState;
                // The battle state is read on the main thread here. The ship fields are read by
                // the lambda when the thread runs.
                aiThread = new Thread(() => RunAI(aiControlledShip, enemyControlledShip, currentDepth, bs));
                aiThread.Start();
            } else if(aiWorking) {
                // A search running longer than maxThreadTime is stopped and joined. RunAI still
                // publishes whatever best line it had found, and the lock block below picks it up.
                if( (Time.time - aiThreadStartTime) > maxThreadTime) {
                    if(log) Debug.Log(DEBUG_TAG  + "Thread Abort!");
                    if(aiThread != null && aiThread.IsAlive) {
                        if(log) Debug.Log(DEBUG_TAG + "ABORT!");
                        threadStop = true;
                        aiThread.Join();
                        threadStop = false;
                    }
                    aiWorking = false;
                }
            }
            currentTime = 0;
        }

        // Runs every frame, so a finished search is collected at once, not at the next interval.
        lock(locker) {
            if(suggestedActions.Count > 0) {
                aiWorking = false;
                float execTime = Time.time - aiThreadStartTime;

                // Depth adaptation. For example, with step 1 and a search of 5.3 s, dec is 2 and
                // depth drops by 5/2 = 2. With step 0.4, (int)0.8 is 0, so dec becomes 1 and a 3.7
                // s search drops depth by 3. Depth never goes below 1.
                if( execTime > (step * 2) ) {
                    int dec = (int) (step * 2);
                    if( dec <= 0 ) {
                        dec = 1;
                    }

                    currentDepth -= ((int) execTime) / ( dec );
                    if(currentDepth < 1) {
                        currentDepth = 1;
                    }
                } else if( execTime < step ) {
                    currentDepth++;
                    if(currentDepth > desiredDepth) {
                        currentDepth = desiredDepth;
                    }
                }

                actionsToDo.AddRange(suggestedActions);
                suggestedActions.Clear();
            }
        }
    }

    /// <summary>
    /// Calls currentEvaluation on the main thread every aiCheckInterval and queues what it returns.
    /// It does nothing while currentEvaluation is null.
    /// </summary>
    public void CheckEvaluateAI() {
        currentTime += Time.deltaTime;
        if(currentTime > aiCheckInterval) {
            if(currentEvaluation != null) {
                List<FinalAction> auxActions = currentEvaluation();
                actionsToDo.AddRange(auxActions);
            }

            currentTime = 0;
        }
    }

    /// <summary>
    /// StartFight looks up both ships by owner, so LoadAI must have set owner beforehand.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
        switch(type) {
            case EventManager.EventName.StartFight:
                aiControlledShip = InstanceManager.CurrentSceneManager.GetShipById(owner);
                enemyControlledShip = InstanceManager.CurrentSceneManager.GetEnemyShip(owner);
                allowed = true;
                // Keeps step positive, because it is the simulated time per ply and a divisor base
                // in CheckMinMaxAI.
                if(step <= 0) {
                    step = 1.0f;
                }
                break;

            // These only stop Update from acting and starting searches. A search thread already
            // running keeps going.
            case EventManager.EventName.PauseFight:
            case EventManager.EventName.PauseAI:
            case EventManager.EventName.EndFight:
                allowed = false;
                break;

            case EventManager.EventName.ResumeFight:
            case EventManager.EventName.ResumeAI:
                allowed = true;
                break;
        }
    }

    #region Heuristics
    /// <summary>
    /// Maps the difference in hull HP fraction to 0–100, with 50 for equal fractions. For example,
    /// A at 80% and B at 40% gives (0.4 + 1) / 2 = 0.7, which is 70.
    /// </summary>
    float EasyHeuristic(CurrentSituation situation) {
        float percA;
		float percB;
		ShipModel shipModelA = situation.shipA;
		ShipModel shipModelB = situation.shipB;

		percA = ((float) shipModelA.currentHP / (float)shipModelA.maxHP);
		percB = ((float)shipModelB.currentHP / (float)shipModelB.maxHP);

        float res = ( (percA - percB) + 1f ) / 2f;

		return res * 100f;
	}

	/// <summary>
	/// Scores only the hull damage taken by the enemy ship.
	/// </summary>
	float AgressiveHeuristic(CurrentSituation situation) {
		ShipModel shipModelB = situation.shipB;
		return shipModelB.maxHP - shipModelB.currentHP;
	}

	/// <summary>
	/// Scores only the AI ship's current hull HP.
	/// </summary>
	float DefensiveHeuristic(CurrentSituation situation) {
		ShipModel shipModelA = situation.shipA;
		return shipModelA.currentHP;
	}

	/// <summary>
	/// Sums missing HP of enemy rooms from index 1 on, counting destroyed rooms double. A room with
	/// max 10 at 0 HP adds 20, and one at 4 HP adds 6.
	/// </summary>
	float DestroyRoomsHeuristic(CurrentSituation situation) {
		ShipModel shipModelB = situation.shipB;
		int dif = 0;
		int count = shipModelB.rooms.Count;

		for( int i = 1; i < count; i++) {       //NO le pego al bridge.
			RoomModel roomModel = shipModelB.rooms[i];
            int roomDif = roomModel.GetMaxHP() - roomModel.currentHP;
			if(roomModel.currentHP <= 0) {
				roomDif *= 2;
			}
			dif += roomDif;
		}
		return dif;
	}

    /// <summary>
    /// Like DestroyRoomsHeuristic, but missing HP on weapon rooms counts 8 times (10 times if
    /// destroyed) and on support rooms 4 times (6 times), so those are preferred targets.
    /// </summary>
    float DestroyWeaponsHeuristic(CurrentSituation situation) {
        ShipModel shipModelB = situation.shipB;
        int dif = 0;
        int count = shipModelB.rooms.Count;

        for(int i = 1; i < count; i++) {       //NO le pego al bridge.
            RoomModel roomModel = shipModelB.rooms[i];
            int roomDif = roomModel.GetMaxHP() - roomModel.currentHP;
            switch(roomModel.roomData.type) {
                case RoomData.ERoomType.WEAPON:
                    if(roomModel.currentHP <= 0) {
                        roomDif *= 10;
                    } else {
                        roomDif *= 8;
                    }
                    break;

                case RoomData.ERoomType.SUPPORT:
                    if(roomModel.currentHP <= 0) {
                        roomDif *= 6;
                    } else {
                        roomDif *= 4;
                    }
                    break;

                default:
                    if(roomModel.currentHP <= 0) {
                        roomDif *= 2;
                    }
                    break;
            }
            dif += roomDif;
        }
        return dif;
    }

    /// <summary>
    /// Enemy rooms of the DEFENSE category weigh 3 times their missing HP, or 4 times if destroyed.
    /// Other rooms count once, or twice if destroyed.
    /// </summary>
    float DestroyDefensesHeuristic(CurrentSituation situation) {
        ShipModel shipModelB = situation.shipB;
        int dif = 0;
        int count = shipModelB.rooms.Count;

        for(int i = 1; i < count; i++) {       //NO le pego al bridge.
            RoomModel roomModel = shipModelB.rooms[i];
            int roomDif = roomModel.GetMaxHP() - roomModel.currentHP;
            if(roomModel.roomData.category == RoomData.ERoomCategory.DEFENSE) {
                if(roomModel.currentHP <= 0) {
                    roomDif *= 4;
                } else {
                    roomDif *= 3;
                }
            }else {
                if(roomModel.currentHP <= 0) {
                    roomDif *= 2;
                }
            }
            dif += roomDif;
        }
        return dif;
    }

    /// <summary>
    /// Scores the AI's own rooms from index 1 on. A living room adds its current plus its maximum
    /// HP, and a destroyed one adds only its current HP. So with max 10, 1 HP scores 11 but 0 HP
    /// scores 0, which rewards keeping rooms alive.
    /// </summary>
    float DefensiveRoomsHeuristic(CurrentSituation situation) {
        ShipModel shipModelA = situation.shipA;
        int count = shipModelA.rooms.Count;
        int val = 0;

        for(int i = 1; i < count; i++) {       //NO le pego al bridge.
            RoomModel roomModel = shipModelA.rooms[i];
            int roomVal = roomModel.currentHP;
            if(roomModel.currentHP > 0) {
                roomVal += roomModel.GetMaxHP();
            }
            val += roomVal;
        }
        return val;
    }

    /// <summary>
    /// Counts the AI's own drones, 2 points for a drone with damage above zero and 1 for others.
    /// </summary>
    float DroneHeuristic(CurrentSituation situation) {
        ShipModel shipModelA = situation.shipA;
        int count = shipModelA.drones.Count;
        int val = 0;

        for(int i = 0; i < count; i++) {
            DroneModel drone = shipModelA.drones[i];
            if(drone.damage > 0 ) {
                val += 2;
            } else {
                val += 1;
            }
        }
        return val;
    }

    /// <summary>
    /// Hull HP difference between the AI ship and the enemy.
    /// </summary>
    float SmartHeuristic(CurrentSituation situation) {
        ShipModel shipModelA = situation.shipA;
        ShipModel shipModelB = situation.shipB;

        return shipModelA.currentHP - shipModelB.currentHP;
    }
	#endregion

	/// <summary>
	/// Sum of three parts: the AI's shield times shieldFactor, its room HP from index 1 on times
	/// roomHealthFactor, and the HP missing from enemy rooms from index 1 on.
	/// </summary>
	float RegularHeuristic(CurrentSituation situation) {
        ShipModel shipModelA = situation.shipA;
        ShipModel shipModelB = situation.shipB;

		float shield = shipModelA.currentShield * shieldFactor;
		float roomsHealth = 0;

		int count = shipModelA.rooms.Count;
		for(int i = 1; i < count; i++) {
			roomsHealth += shipModelA.rooms[i].currentHP;
		}
		roomsHealth *= roomHealthFactor;

		count = shipModelB.rooms.Count;
		float opRoomsHealth = 0;

		for(int i = 1; i < count; i++) {
			opRoomsHealth += shipModelB.rooms[i].GetMaxHP() - shipModelB.rooms[i].currentHP;
		}
		return shield + roomsHealth + opRoomsHealth;
	}

	float BossHeuristic(CurrentSituation situation) {
		// These locals hide the fields of the same name, so the factors read in LoadAI do not
		// affect this score.
		float shieldFactor = 1f;
		float roomsHealthFactor = 1f;
		int count = 0;

		ShipModel shipModelA = situation.shipA;
		ShipModel shipModelB = situation.shipB;

		count = shipModelB.rooms.Count;
		bool noWeapons = true;

		// The shield only counts when the enemy has at least one non-piercing weapon outside index
		// 0. The loop stops at the first one it finds.
		for(int i = 1; i < count && noWeapons; i++) {       //NO le pego al bridge.
			RoomModel roomModel = shipModelB.rooms[i];
			if(roomModel.roomData.type == RoomData.ERoomType.WEAPON && !roomModel.roomData.weapon.piercing ) {
				noWeapons = false;
			}
		}

		float shield = 0;
		if(!noWeapons) {
			shield = situation.shipA.currentShield * shieldFactor;
		}

		float roomsHealth = 0;
		count = shipModelA.rooms.Count;
		for(int i = 1; i < count; i++) {
			// Own support rooms that repair count triple HP.
			if( shipModelA.rooms[i].roomData.type == RoomData.ERoomType.SUPPORT && shipModelA.rooms[i].roomData.support.repair > 0) {
				roomsHealth += (shipModelA.rooms[i].currentHP * 3);
			} else {
				roomsHealth += shipModelA.rooms[i].currentHP;
			}
		}

		roomsHealth *= roomsHealthFactor;

		count = shipModelB.rooms.Count;
		float opRoomsHealth = 0;

		// Starts at index 0, so the enemy's first room counts here too. A destroyed room adds
		// twice its max HP, and a damaged one adds its missing HP.
		for(int i = 0; i < count; i++) {
			if(shipModelB.rooms[i].currentHP <= 0) {
				opRoomsHealth += shipModelB.rooms[i].GetMaxHP() * 2;
			} else {
				opRoomsHealth += shipModelB.rooms[i].GetMaxHP() - shipModelB.rooms[i].currentHP;
			}
		}

		return shield + roomsHealth + opRoomsHealth;
	}

	/// <summary>
	/// Worker-thread entry point. It runs the search on clones of the live models, returns the
	/// clones, and appends the chosen action line to suggestedActions under the lock. This happens
	/// even when threadStop cut the search short.
	/// </summary>
	void RunAI(ShipController aiControlledShip, ShipController enemyControlledShip, int depth, BattleState battleState) {
        if(log) Debug.Log(DEBUG_TAG + "Start Run AI");
        CurrentSituation cs = CreateNewSituation(aiControlledShip.model, enemyControlledShip.model, battleState);
        //MASTER MODE
        cs.shipA.SetWorkingMode(BaseModel.ModelMode.MASTER);
        cs.shipB.SetWorkingMode(BaseModel.ModelMode.MASTER);
        List<FinalAction> auxActions = new List<FinalAction>();

        numCalls = 0;
        // The AI moves first (itsMe true). auxActions collects the AI's chain of actions for the
        // first turn.
        float score = BestMove(cs, depth, currentHeuristic, true, auxActions);
        Destroy(cs);

        if(log) Debug.Log(DEBUG_TAG + "Best Move value " + score);
        if(log) Debug.Log(DEBUG_TAG + "Num Calls : " + numCalls);
        // The main thread reads suggestedActions inside the same lock in CheckMinMaxAI.
        lock(locker) {
            if(log) Debug.Log(DEBUG_TAG + "Add Range " + auxActions.Count);
            if(log) {
                for(int i = 0; i < auxActions.Count; i++) { 
                    Debug.Log(DEBUG_TAG + auxActions[i].roomIndex);
                }
            }
            suggestedActions.AddRange(auxActions);
        }
    }

    /// <summary>
    /// Alpha-beta search. On one side's turn, each usable room action is applied to a fresh clone
    /// and searched again at the same depth, so a side can chain several actions in one turn. The
    /// final option is to pass: advance time by step, lower depth and hand the turn over. The AI
    /// maximises alpha, the opponent minimises beta, and loops stop once beta &lt;= alpha.
    /// finalActions receives the best chain of the current side only.
    /// </summary>
    float BestMove(CurrentSituation currentSituation, int depth, Heuristic heuristic, bool itsMe, List<FinalAction> finalActions, float alpha = float.MinValue, float beta = float.MaxValue) {
        numCalls++;

		// For a losing AI, its own defeat scores very high and the enemy's defeat very low.
		// Halving the extremes avoids the infinite limits when penalties are added or compared.
		if(isLoser) {
			if(( currentSituation.shipA.currentHP <= 0 || !currentSituation.shipA.HasRoomsAlive() )) {
				return float.MaxValue / 2f;
			}

			if((currentSituation.shipB.currentHP <= 0 || !currentSituation.shipB.HasRoomsAlive()) ) {
				return float.MinValue / 2f;
			}
		}

		// Depth only drops on the pass branch, so leaves are reached after currentDepth time
		// steps.
		if (depth == 0) {
			float heVal = heuristic(currentSituation);
			// Each destroyed enemy room, index 0 included, costs a losing AI 1000 points.
			if(isLoser) {
				int roomCount = currentSituation.shipB.rooms.Count;
				for(int i = 0; i < roomCount; i++) {
					if(currentSituation.shipB.rooms[i].currentHP <= 0) {
						heVal -= 1000f;
					}
				}
			}
			return heVal;
		}

		// aimodel is the side to move and enemymodel its opponent. The clones still keep A as the
		// AI ship, which is why each apply step below picks cs.shipA or cs.shipB by itsMe.
		ShipModel aimodel = currentSituation.shipA;
		if(!itsMe) {
			aimodel = currentSituation.shipB;
		}

		ShipModel enemymodel = currentSituation.shipB;
		if(!itsMe) {
			enemymodel = currentSituation.shipA;
		}

        // Rooms that are empty or not ready produce no moves. Each move clones the situation,
        // applies the action to the clone's copy of the acting room (looked up by roomId), and
        // searches on.
        FinalAction fa = null;

        //Primero cojo lo que puedo llegar a hacer con las ship del ITSME si es la AI Iterando sobre Mis habitaciones.
        int count = aimodel.rooms.Count;
		for(int i = 0; i < count && beta > alpha && !threadStop; i++) {
			RoomModel roomModelA = aimodel.rooms[i];
			if(roomModelA.roomData.type != RoomData.ERoomType.EMPTY && aimodel.IsRoomReady(roomModelA) ) {
                switch( roomModelA.roomData.targeting) {
                    case RoomData.ETargetingType.NONE:
                        if( IsApplyActionUseful(aimodel, roomModelA) ) {
                            // A clone per move keeps sibling branches independent. Every clone is
                            // returned with Destroy once its value is known.
                            CurrentSituation cs = CreateNewSituation ( currentSituation.shipA, currentSituation.shipB, currentSituation.battleState );
                            if( itsMe ) {
                                cs.shipA.rooms[roomModelA.roomId].ApplyAction(currentSituation.battleState);
                            } else {
                                cs.shipB.rooms[roomModelA.roomId].ApplyAction(currentSituation.battleState);
                            }
                            List<FinalAction> auxActions = null;
                            if(finalActions != null) {
                                auxActions = new List<FinalAction>();
                            }
                            // Same depth and same side, so further actions in this turn are
                            // explored before time advances.
                            float val = BestMove(cs, depth, heuristic, itsMe, auxActions, alpha, beta);

                            // When the move improves the bound, the recorded chain is replaced by
                            // this action followed by the sub-chain found under it. The replaced
                            // entries go back to the pool.
                            bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

                            if( updateFinalActions && finalActions != null) {
                                fa = finalActionsPool.GetFromPool();
                                fa.roomIndex = roomModelA.roomId;
                                for( int p = 0; p < finalActions.Count; p++) {
                                    finalActionsPool.ReturnToPool(finalActions[p]);
                                }
                                finalActions.Clear();
                                finalActions.Add(fa);
                                finalActions.AddRange(auxActions);
                            }

                            Destroy(cs);
                        }
                        break;

					// Own-room targets start at index 1, so the first room is never targeted.
					case RoomData.ETargetingType.PLAYER_ROOM:
						//Cojo mis habitaciones.
						int countAI = aimodel.rooms.Count;
						for(int j = 1; j < countAI && beta > alpha && !threadStop; j++) {
							RoomModel roomModelAI = aimodel.rooms[j];
							//No le pega al bridge.
							if(IsApplyActionUseful(aimodel, roomModelA, aimodel, roomModelAI)) {
								CurrentSituation cs = CreateNewSituation(currentSituation.shipA, currentSituation.shipB, currentSituation.battleState);
								// Special rooms with strike damage act on the opposing ship
								// instead of the chosen room, but the recorded target is still
								// that own room.
								if(roomModelA.IsSpecial() && roomModelA.roomData.special.specialStrikeDamage > 0) {
									if(itsMe) {
										cs.shipA.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipB);
									} else {
										cs.shipB.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipA);
									}
								} else {
									if(itsMe) {
										cs.shipA.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipA.rooms[roomModelAI.roomId]);
									} else {
										cs.shipB.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipB.rooms[roomModelAI.roomId]);
									}
								}

								List<FinalAction> auxActions = null;
								if(finalActions != null) {
									auxActions = new List<FinalAction>();
								}

								float val = BestMove(cs, depth, heuristic, itsMe, auxActions, alpha, beta);
								bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

								if(updateFinalActions && finalActions != null) {
									fa = finalActionsPool.GetFromPool();
									fa.roomIndex = roomModelA.roomId;
									// destinationOwner records whose room is targeted. Update only
									// reads roomIndex and destinationTarget.
									fa.destinationOwner = aimodel.owner;
									fa.destinationTarget = roomModelAI.roomId;

									for(int p = 0; p < finalActions.Count; p++) {
										finalActionsPool.ReturnToPool(finalActions[p]);
									}
									finalActions.Clear();
									finalActions.Add(fa);
									finalActions.AddRange(auxActions);
								}

								Destroy(cs);
							}
						}
						break;

					// Tries every non-empty enemy room except index 0 as a target, then each enemy
					// drone.
					case RoomData.ETargetingType.OPPONENT_ROOM:
					case RoomData.ETargetingType.OPPONENT_ALL:
					case RoomData.ETargetingType.OPPONENT_GROUP:
						//Atacar a todos los rooms del enemigo. empezando por un random entre (1 - num rooms)
						int countER = enemymodel.rooms.Count;
						// A random start spreads the order in which equal-valued targets are
						// found. random.Next(1, countER) returns a value from 1 to countER - 1.
						int indexIt = random.Next( 1, countER );
						int fin = countER;

						// fin allows countER iterations, and one of them is used by the wrap step.
						// For example, with 5 rooms and a start of 3, the indexes are 3, 4, wrap,
						// 1, 2, so each room from 1 up is visited once.
						for( ; fin > 0 && beta > alpha && !threadStop; indexIt++, fin-- ) {
							if( indexIt >= countER ) {
								indexIt = 1 - 1;    //si llego al final, saco el -1 del for.
							} else if(enemymodel.rooms[indexIt].roomData.type != RoomData.ERoomType.EMPTY) {
								RoomModel roomModelOP = enemymodel.rooms[indexIt];
								//No le pega al bridge.
								if(IsApplyActionUseful(aimodel, roomModelA, enemymodel, roomModelOP)) {
									CurrentSituation cs = CreateNewSituation(currentSituation.shipA, currentSituation.shipB, currentSituation.battleState);
									if(itsMe) {
										cs.shipA.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipB.rooms[roomModelOP.roomId]);
									} else {
										cs.shipB.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipA.rooms[roomModelOP.roomId]);
									}

									List<FinalAction> auxActions = null;
									if(finalActions != null) {
										auxActions = new List<FinalAction>();
									}

									float val = BestMove(cs, depth, heuristic, itsMe, auxActions, alpha, beta);
									bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

									if(updateFinalActions && finalActions != null) {
										fa = finalActionsPool.GetFromPool();
										fa.roomIndex = roomModelA.roomId;
										fa.destinationOwner = enemymodel.owner;
										fa.destinationTarget = roomModelOP.roomId;

										for(int p = 0; p < finalActions.Count; p++) {
											finalActionsPool.ReturnToPool(finalActions[p]);
										}
										finalActions.Clear();
										finalActions.Add(fa);
										finalActions.AddRange(auxActions);
									}

									Destroy(cs);
								}
								//Special para el TESLA. Ataca a todo lo que sea absolutamente.
								if(roomModelA.roomData.type == RoomData.ERoomType.WEAPON && roomModelA.roomData.weapon.tesla) {
									// A tesla weapon is tried against only the first non-empty
									// room it reaches, whether or not that move was useful.
									break;
								}
							}
						}

                        //Y los drones, tambien de uno en uno
                        countER = enemymodel.drones.Count;
                        indexIt = 0;

                        // Drone targets skip IsApplyActionUseful, and each drone is addressed by
                        // its position in the clone's drones list.
                        for(; indexIt < countER && beta > alpha && !threadStop; indexIt++) {
                            DroneModel drone = enemymodel.drones[indexIt];

                            CurrentSituation cs = CreateNewSituation(currentSituation.shipA, currentSituation.shipB, currentSituation.battleState);
                            if(itsMe) {
                                cs.shipA.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipB.drones[indexIt]);
                            } else {
                                cs.shipB.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipA.drones[indexIt]);
                            }

                            List<FinalAction> auxActions = null;
                            if(finalActions != null) {
                                auxActions = new List<FinalAction>();
                            }

                            float val = BestMove(cs, depth, heuristic, itsMe, auxActions, alpha, beta);
                            bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

                            if(updateFinalActions && finalActions != null) {
                                fa = finalActionsPool.GetFromPool();
                                fa.roomIndex = roomModelA.roomId;
                                fa.destinationOwner = enemymodel.owner;
                                // The drone's id is stored, not its list index. Update resolves it
                                // with GetDroneById.
                                fa.destinationTarget = drone.droneId;

                                for(int p = 0; p < finalActions.Count; p++) {
                                    finalActionsPool.ReturnToPool(finalActions[p]);
                                }
                                finalActions.Clear();
                                finalActions.Add(fa);
                                finalActions.AddRange(auxActions);
                            }

                            Destroy(cs);

                            //Special para el TESLA. Ataca a todo lo que sea absolutamente.
                            if(roomModelA.roomData.type == RoomData.ERoomType.WEAPON && roomModelA.roomData.weapon.tesla) {
                                // As with rooms, a tesla weapon is tried against only one drone.
                                break;
                            }
                        }
                        break;

					case RoomData.ETargetingType.OPPONENT_HULL:
                        // Called without a target ship, so the weapon checks on target HP, flares
                        // and cloaking do not apply to hull attacks.
                        if(IsApplyActionUseful(aimodel, roomModelA)) {
                            CurrentSituation cs = CreateNewSituation(currentSituation.shipA, currentSituation.shipB, currentSituation.battleState);
                            if(itsMe) {
                                cs.shipA.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipB);
                            } else {
                                cs.shipB.rooms[roomModelA.roomId].ApplyAction(cs.battleState, cs.shipA);
                            }

                            List<FinalAction> auxActions = null;
                            if(finalActions != null) {
                                auxActions = new List<FinalAction>();
                            }
                            float val = BestMove(cs, depth, heuristic, itsMe, auxActions, alpha, beta);
                            bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

                            if(updateFinalActions && finalActions != null) {
                                fa = finalActionsPool.GetFromPool();
                                fa.roomIndex = roomModelA.roomId;
                                for(int p = 0; p < finalActions.Count; p++) {
                                    finalActionsPool.ReturnToPool(finalActions[p]);
                                }
                                finalActions.Clear();
                                finalActions.Add(fa);
                                finalActions.AddRange(auxActions);
                            }

                            Destroy(cs);
                        }
                        break;

                    default:
                        break;
                }
			}
		}

		//Luego si es la AI, que me habría hecho a mi en mi turno...
		if(beta > alpha && !threadStop) {
			// The pass move: both ships advance by step and the other side moves, with one less
			// depth. No action list is passed down, so the opponent's replies are never recorded.
			CurrentSituation cs = CreateNewSituation(currentSituation.shipA, currentSituation.shipB, currentSituation.battleState);
			AdvanceTime(cs, step);
			List<FinalAction> auxActions = null;
			float val = BestMove(cs, depth - 1, heuristic, !itsMe, auxActions, alpha, beta);

			bool updateFinalActions = EvaluateAlphaBetaValues(itsMe, val, ref alpha, ref beta);

			// If passing is best, the chain becomes a single wait entry, which Update turns into
			// one idle interval.
			if(updateFinalActions && finalActions != null) {
				fa = finalActionsPool.GetFromPool();
				fa.roomIndex = -1;

				for(int p = 0; p < finalActions.Count; p++) {
					finalActionsPool.ReturnToPool(finalActions[p]);
				}

				finalActions.Clear();
				finalActions.Add(fa);
			}

			Destroy(cs);
		}

        // The maximiser reports its alpha and the minimiser its beta. When no move was tried, that
        // is the bound passed in from the caller.
        if(itsMe) {
            return alpha;
		} else {
            return beta;
		}
	}

    /// <summary>
    /// Narrows the bound of the side to move and returns true only when newValue strictly improves
    /// it. Equal values keep the earlier move.
    /// </summary>
    bool EvaluateAlphaBetaValues(bool itsMe, float newValue, ref float alpha, ref float beta) {
        if(itsMe) {
            if(newValue > alpha) {
                alpha = newValue;
                return true;
            }
        } else {
            if(newValue < beta) {
                beta = newValue;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a holder from the pool and fills it with clones of both ships and the battle state,
    /// keeping the A/B order given. Each call must be matched by a Destroy.
    /// </summary>
    CurrentSituation CreateNewSituation(ShipModel shipA, ShipModel shipB, BattleState battleState) {
        CurrentSituation cs = situationPool.GetFromPool();
        cs.shipA = shipA.GetClone();
        cs.shipB = shipB.GetClone();
        cs.battleState = battleState.GetClone();
        return cs;
    }

    /// <summary>
    /// Disposes all three clones, clears the references, and only then returns the holder to the
    /// pool, so a reused holder never points at disposed models.
    /// </summary>
    void Destroy( CurrentSituation sit ) {
        sit.shipA.DisposeClone();
        sit.shipA = null;

        sit.shipB.DisposeClone();
        sit.shipB = null;

        sit.battleState.DisposeClone();
        sit.battleState = null;
        
        situationPool.ReturnToPool(sit);
    }

    /// <summary>
    /// Ship A advances first against B's state at that moment. Then B advances against A's already
    /// updated state.
    /// </summary>
    void AdvanceTime(CurrentSituation sit, float time) {
        sit.shipA.AdvanceTime(time, sit.shipB);
        sit.shipB.AdvanceTime(time, sit.shipA);
    }

	/// <summary>
	/// Filters moves before they are simulated. Support rooms count only if special, or if they can
	/// add shield, repair a damaged target, or add flares. Drone rooms count only while there is
	/// room for another drone. Weapons are rejected against a target room that is destroyed, has
	/// flares (when avoided) or whose ship is cloaked. Every other type is allowed.
	/// </summary>
	bool IsApplyActionUseful(ShipModel shipA, RoomModel roomA, ShipModel shipB = null, RoomModel roomB = null) {
        // Without a target ship, cloaking is treated as absent.
        bool shipBIsCloaked = shipB != null && shipB.Cloaked;
		switch(roomA.roomData.type) {

			case RoomData.ERoomType.SUPPORT:
				RoomData.SupportData support = roomA.roomData.support;

				if(roomA.IsSpecial() || ( support.shield > 0 && shipA.currentShield < shipA.GetMaxShield(true) ||
										  support.repair > 0 && roomB != null && roomB.currentHP < roomB.GetMaxHP() ||
										  support.flares > 0 && shipA.CurrentFlares < shipA.GetMaxFlares(true) ) ) {
					return true;
				}
				return false;

			case RoomData.ERoomType.DRONE:
				if(shipA.drones.Count < shipA.shipData.maxDrones) {
					return true;
				}
				return false;

			case RoomData.ERoomType.WEAPON:
				// Weapon checks only apply when a target room is given, so hull shots (roomB null)
				// are always allowed.
				if(roomB != null) {
					if( roomB.currentHP <= 0 ||
						( avoidShootingAtFlares && roomB.roomData.support != null && roomB.roomData.support.flares > 0 ) ||
                        shipBIsCloaked ) {
						return false;
					}
				}
				break;

		}

		return true;
	}

    /// <summary>
    /// Matches the AIEvaluate signature. It returns one pooled action that uses room 1 on target 0
    /// with owner 0.
    /// </summary>
    List<FinalAction> Evaluate() {
        List<FinalAction> array = new List<FinalAction>();
        FinalAction fa = finalActionsPool.GetFromPool();
        fa.roomIndex = 1;
        fa.destinationOwner = 0;
        fa.destinationTarget = 0;
        array.Add(fa);
        return array;
    }
}
