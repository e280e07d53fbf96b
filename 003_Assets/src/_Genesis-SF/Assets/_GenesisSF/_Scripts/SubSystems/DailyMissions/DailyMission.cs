/*
 * Holds one daily mission: the sku, state and progress that come from the server, plus the goal,
 * conditions and total steps looked up from its definition. LoadData reads the server fields first
 * and then fills the rest from Rules. ToJSON writes back only sku, state and progress. States are
 * turned into server strings by their position in stateSkus, so the enum and that list have to
 * stay in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;

public class DailyMission 
{
    public enum EState
    {
        running,
        completed,
        rewarded,
    }

    private const string ATT_SKU = "sku";
    private const string ATT_STATE = "status";
    private const string ATT_PROGRESS = "progress";
    private const string ATT_AMOUNT = "amount";
    
    /// <summary>
    /// Each position matches an EState value: index 0 is running, 1 is completed, and "COLLECTED"
    /// at index 2 is rewarded.
    /// </summary>
    private static List<string> stateSkus = new List<string>()
    {
        "RUNNING",
        "COMPLETED",
        "COLLECTED",
    };

    #region Public properties

    public int DifficultyAsInt
    {
        get
        {
            DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(sku);
            // Returns -1 when the sku has no definition.
            return (dailyMissionDef == null) ? -1 : dailyMissionDef.DifficultyAsInt;
        }
    }

    #endregion

    #region Public members

    public string sku;

    public DailyMissionDef.EGoal goal;
    public string conditions;

    public EState state;
    public int progressStep;
    public int progressTotalSteps;

    #endregion

    #region Public methods and functions

    public DailyMission()
    {
    }

    public static EState SkuToEState(string sku)
    {
        // An unknown string maps to rewarded. For example, any value that is not in the list gives
        // index -1, which becomes (int)EState.rewarded = 2.
        int idx = DailyMission.stateSkus.IndexOf(sku);
        if (idx == -1) {
            idx = (int)EState.rewarded;
        }
        EState _value = (EState)idx;

        return _value;
    }

    public static string EStateToSku(EState _value)
    {
        int id = (int)_value;
        // Any enum value outside the list gives an empty string instead of throwing.
        string value = (id < 0 || id >= DailyMission.stateSkus.Count) ? string.Empty : DailyMission.stateSkus[id];

        return value;
    }

    public void LoadData(JSONNode json)
    {
        this.sku = (string)json[ATT_SKU];
        this.state = SkuToEState((string)json[ATT_STATE]);
        this.progressStep = json[ATT_PROGRESS].AsInt;

        // goal, conditions and progressTotalSteps are set only when a definition is found. If none
        // is found, those fields keep whatever values they already had.
        DailyMissionDef definition = Rules.GetDailyMissionDef(sku);
        if (definition == null) {
            Debug.LogError("Sku " + sku + " not defined in dailyMissionDefinitions.xml");
        } else {
            this.goal = definition.goal;
            this.conditions = definition.conditions;
            // first check if the Sku has amount because before it wasn't added in case someone has a cached old information
            this.progressTotalSteps = (string.IsNullOrEmpty((string)json[ATT_AMOUNT])) ? definition.goalAmount : json[ATT_AMOUNT].AsInt;
        }
    }

    /// <summary>
    /// Only sku, state and progress are written, and progress is written as a string. goal,
    /// conditions and the amount are rebuilt from the definition on the next LoadData.
    /// </summary>
    public JSONNode ToJSON()
    {
        JSONNode json = new JSONClass();
        {
            json.Add(ATT_SKU, this.sku);
            json.Add(ATT_STATE, EStateToSku(this.state));
            json.Add(ATT_PROGRESS, string.Empty + this.progressStep);
        }
        return json;
    }

    #endregion
}
