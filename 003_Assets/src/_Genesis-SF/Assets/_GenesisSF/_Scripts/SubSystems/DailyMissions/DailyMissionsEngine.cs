/*
 * Holds one server snapshot of daily missions: the status, the starting time, the derived expiry
 * and the mission list. It is built either from server JSON with a completion callback, or as a
 * bare status placeholder that has no missions. CheckForEvent turns each running mission's goal
 * into an event, moves matching missions forward up to their total, marks finished ones completed
 * and calls the callback only for a matching event. The controller calls it for gameplay events,
 * and the JSON constructor calls it once to settle missions that arrive already finished. ToJSON
 * writes the snapshot back for syncing.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class DailyMissionsEngine 
{
    public enum EEvent
    {
        none,
        pvp_finnish,
        pvp_win,
        pve_sm_done,
        pve_collect_fleet_reward,
        destroy_system,
        collect_plunder,
    }

    /// <summary>
    /// The order must match statusSkus, because the string conversions use the enum value as a list
    /// index.
    /// </summary>
    public enum EStatus
    {
        none,
        disabled,
        empty,
        running,
        expired,
    }

    private const string ATT_MISSIONS = "missions";
    private const string ATT_STATUS = "status";
    private const string ATT_STARTING_TIME = "startingTime";

    private static List<string> statusSkus = new List<string>()
    {
        "NONE",
        "DISABLED",
        "EMPTY",
        "RUNNING",
        "EXPIRED"
    };

    /// <summary>
    /// Starts as an empty list, so placeholder engines have zero missions rather than null.
    /// </summary>
    public List<DailyMission> dailyMissions = new List<DailyMission>();
    public long timeOver;
    public EStatus status;
    public string startingTime;
    /// <summary>
    /// Only the JSON constructor sets this. Status-only engines have no missions, so CheckForEvent
    /// never calls it on them.
    /// </summary>
    private OnDailyMissionCompleted onDailyMissionCompleted;

    public static EStatus SkuToEStatus(string sku)
    {
        int idx = DailyMissionsEngine.statusSkus.IndexOf(sku);
        if (idx == -1) {
            // An unknown or missing status string becomes none.
            idx = (int)EStatus.none;
        }
        EStatus _value = (EStatus)idx;
        return _value;
    }

    public static string EStatusToSku(EStatus _value)
    {
        int id = (int)_value;
        string value = (id < 0 || id >= DailyMissionsEngine.statusSkus.Count) ? string.Empty : DailyMissionsEngine.statusSkus[id];
        return value;
    }

    public DailyMissionsEngine(EStatus status)
    {
        this.status = status;
    }

    public DailyMissionsEngine(JSONNode json, OnDailyMissionCompleted onDailyMissionCompleted)
    {
        this.onDailyMissionCompleted = onDailyMissionCompleted;

        this.startingTime = (string)json[ATT_STARTING_TIME];
        // The expiry is the start time plus one day in milliseconds. For example, a startingTime
        // of 1000 gives 86401000, and a missing value reads as 0 and gives 86400000.
        this.timeOver = json[ATT_STARTING_TIME].AsLong + 86400000L; // in msec
        this.status = SkuToEStatus((string)json[ATT_STATUS]);
        // Let's see what we have in the daily missions
        if (this.IsReady()) {
            JSONNode dailyMissionsNode = json[ATT_MISSIONS];
            if (dailyMissionsNode != null) {
                for (int i = 0, count = dailyMissionsNode.Count; i < count; i++) {
                    JSONNode dm_json = dailyMissionsNode[i];
                    DailyMission dm = new DailyMission();
                    dm.LoadData(dm_json);
                    this.dailyMissions.Add(dm);
                }
            }
        }

        // Passing none marks every mission that already has progress at or above its total as
        // completed. The callback fires only for goals that fall through to none in
        // GetEventToProgressGoal, because only those match this event.
        CheckForEvent(DailyMissionsEngine.EEvent.none, null, 0);
    }

    public bool IsReady()
    {
        // Ready includes expired, so an expired snapshot can still be read and rewarded.
        return (this.status == EStatus.running
            || this.status == EStatus.expired);
    }

    public bool IsRunning()
    {
        return (this.status == EStatus.running);
    }

    public JSONNode ToJSON() 
    {
        JSONNode json = new JSONClass();
        {
            JSONArray missionsArray = new JSONArray();
            for (int i = 0; i < this.dailyMissions.Count; i++) {
				missionsArray.Add(this.dailyMissions[i].ToJSON());
            }
            json.Add(ATT_MISSIONS, missionsArray);
            json.Add(ATT_STATUS, EStatusToSku(this.status));
            // startingTime is written back as the string that was read, not rebuilt from timeOver.
            json.Add(ATT_STARTING_TIME, this.startingTime);
        }
		return json;
    }

    public void SetDailyMissionRewarded(string sku)
    {
        // Does nothing when the sku is not present.
        DailyMission dMission = FindDailyMission(sku);
        if (dMission != null) {
            dMission.state = DailyMission.EState.rewarded;
        }
    }

    public DailyMission FindDailyMission(string sku)
    {
        // Returns the first mission with an equal sku, or null when there is none.
        for (int i = 0; i < this.dailyMissions.Count; i++) {
            if (this.dailyMissions[i].sku == sku) {
                return this.dailyMissions[i];
            }
        }
        return null;
    }

    public bool CheckForEvent(EEvent eventType, string conditions, int amount)
    {
        bool progressed = false;
        for (int i = 0; i < this.dailyMissions.Count; i++) {
            DailyMission dm = this.dailyMissions[i];
            // Only running missions are looked at. Completed and rewarded ones are skipped but
            // still logged.
            if (dm.state == DailyMission.EState.running) {
                bool eventAndCondMatch = false;

                // hardcoded mapping here!
                EEvent dmEvent = GetEventToProgressGoal(dm.goal);
                eventAndCondMatch = (eventType == dmEvent);

                // any condition added to the event!
                // for those events that compare conditions something sent by us, like the ship we have destroyed, and the ship we have to destroy
                if (eventAndCondMatch && !string.IsNullOrEmpty(dm.conditions)) {
                    // When a mission has conditions, it matches only if they equal the given
                    // conditions exactly.
                    eventAndCondMatch = (dm.conditions == conditions);
                }

                // For example, with a total of 5, a step of 4 and an amount of 3, the step becomes
                // 7, is cut back to 5 and the mission completes.
                if (eventAndCondMatch && (dm.progressStep < dm.progressTotalSteps)) {
                    dm.progressStep += amount;
                    if (dm.progressStep > dm.progressTotalSteps) {
                        // truncate it!
                        dm.progressStep = dm.progressTotalSteps;
                    }
                    progressed = true;
                }

                // a vegades es completa perque havia esta ja preparat, pero no te l'event corresponent
                // per exemple, te la tascar de guanyar una partida pvp amb una jam, pero si tens una jam amb una missió teva, el has complert des del principi
                if (dm.progressStep >= dm.progressTotalSteps) {
                    dm.state = DailyMission.EState.completed;
                    // The state switches to completed even without a matching event, but the
                    // callback is called only when the event matched.
                    if (eventAndCondMatch) {
                        this.onDailyMissionCompleted(dm.sku);
                    }
                }
            }

            Debug.Log("----------------------------------");
            Debug.Log("########## " + dm.sku + " / " + DailyMissionDef.EGoalToSku(dm.goal) + " / " + dm.state + " / " + dm.progressStep + " / " + dm.progressTotalSteps);
        }
        Debug.Log("----------------------------------");

        return progressed;
    }

    private EEvent GetEventToProgressGoal(DailyMissionDef.EGoal goal)
    {
        // Several PvP goals share one event, and any goal not listed here maps to none.
        switch (goal) {
            case DailyMissionDef.EGoal.PvpFinish:
            case DailyMissionDef.EGoal.PvPFinishShip:
                return DailyMissionsEngine.EEvent.pvp_finnish;
            case DailyMissionDef.EGoal.PvpWin:
            case DailyMissionDef.EGoal.PvPWinShip:
            case DailyMissionDef.EGoal.PvPWinSequance:
                return DailyMissionsEngine.EEvent.pvp_win;
            case DailyMissionDef.EGoal.PvECollectFleetReward:
                return DailyMissionsEngine.EEvent.pve_collect_fleet_reward;
            case DailyMissionDef.EGoal.CollectPlunder:
                return DailyMissionsEngine.EEvent.collect_plunder;
            case DailyMissionDef.EGoal.PvESmDone:
                return DailyMissionsEngine.EEvent.pve_sm_done;
            case DailyMissionDef.EGoal.DestroySystem:
                return DailyMissionsEngine.EEvent.destroy_system;
            default:
                return DailyMissionsEngine.EEvent.none;
        }
    }

    public delegate void OnDailyMissionCompleted(string sku);
}
