/*
 * Runs one timed hazard loaded from a definition. After Start it waits startAfter seconds, then
 * alternates bursts of burstDuration seconds with pauses of burstInterval seconds. AdvanceTime
 * drives these states and returns pooled HazardAction entries: START when a burst begins, END when
 * it ends, and ACTIVITY for each whole second of a room_damage burst, with a DeltaState of the
 * damage. The caller hands the list back through ReturnActionsBack, which returns actions and
 * their deltas to the pools.
 */
using GameMessage;
using System.Collections.Generic;
using UnityEngine;

public class HazardModel
{
    public string sku = string.Empty;
    /// <summary>
    /// effects[i] is applied with effectValues[i]; both come from comma-separated definition
    /// fields.
    /// </summary>
    List<EEffects> effects = new List<EEffects>();
    List<int> effectValues = new List<int>();
    private EState currentState = EState.NONE;
    private float waitFirstTime = 0.0f;
    private float duration = 0.0f;
    private float currentDuration = 0.0f;
    private float nextTime = 0.0f;
    private float currentNextTime = 0.0f;
    /// <summary>
    /// Set only by a successful LoadHazard; while it is false, AdvanceTime returns an empty list.
    /// </summary>
    private bool isValid = false;

    public void LoadHazard(string hazard_sku)
    {
        // Clears the previous hazard and returns the state to NONE, so Start is needed again after
        // loading.
        Reset();
        sku = hazard_sku;
        // An empty sku or a missing definition leaves the hazard invalid but keeps the sku.
        if (string.IsNullOrEmpty(hazard_sku) == false)
        {
            DefinitionNode dn = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", hazard_sku);
            if (dn != null)
            {
                // Each missing timing key defaults to 1 second.
                waitFirstTime = dn.GetAsFloat("startAfter", 1.0f);
                duration = dn.GetAsFloat("burstDuration", 1.0f);
                nextTime = dn.GetAsFloat("burstInterval", 1.0f);
                string[] theEffects = dn.Get("effects").Split(',');
                for (int i = 0; i < theEffects.Length; i++)
                {
                    // Names are mapped exactly as written, so a space after a comma gives UNKNOWN.
                    effects.Add(StringToEffect(theEffects[i]));
                }
                string[] theEffectValues = dn.Get("effectsValues").Split(',');
                for (int i = 0; i < theEffectValues.Length; i++)
                {
                    int val = 0;
                    // Unparseable values become 0 so each value stays at its effect's index.
                    if (int.TryParse(theEffectValues[i], out val))
                        effectValues.Add(val);
                    else
                        effectValues.Add(0);
                }

                isValid = true;
            }
        }
    }

    public EEffects StringToEffect(string str)
    {
        EEffects eff = EEffects.UNKNOWN;
        // Only room_damage maps to an effect; any other string gives UNKNOWN, which ApplyEffects
        // ignores.
        switch(str)
        {
            case "room_damage":
                eff = EEffects.ROOM_DAMAGE;
                break;
        }
        return eff;
    }

    public void Reset()
    {
        currentState = EState.NONE;
        effects.Clear();
        effectValues.Clear();
        waitFirstTime = 0.0f;
        duration = 0.0f;
        currentDuration = 0.0f;
        nextTime = 0.0f;
        currentNextTime = 0.0f;
        isValid = false;
        sku = string.Empty;
    }

    public bool IsValid()
    {
        return isValid;
    }

    public bool IsActive()
    {
        return currentState == EState.ACTIVE;
    }

    public bool NoShield()
    {
        return IsActive() && effects.Contains(EEffects.NO_SHIELD);
    }

    public void Start()
    {
        // Without this call a loaded hazard stays in NONE and AdvanceTime does nothing.
        currentState = EState.WAIT_MIN_TIME;
    }

    /// <summary>
    /// Carries one command and, for ACTIVITY, the delta holding the damage; Reset clears both
    /// before pooling.
    /// </summary>
    public class HazardAction
    {
        public SceneManager.HazardCommand command = SceneManager.HazardCommand.UNKNOWN;
        public DeltaState delta = null;
        public HazardAction() { Reset(); }
        public void Reset()
        {
            command = SceneManager.HazardCommand.UNKNOWN;
            delta = null;
        }
    }

    public static Pool<HazardAction> pool = new Pool<HazardAction>();
    public List<HazardAction> AdvanceTime(float deltaTime, Dictionary<long, ShipModel> ships)
    {
        List<HazardAction> deltas = new List<HazardAction>();
        if (isValid)
        {
            switch (currentState)
            {
                case EState.WAIT_MIN_TIME:
                    waitFirstTime -= deltaTime;
                    if(waitFirstTime <= 0)
                    {
                        Activate(deltas);
                    }
                    break;
                case EState.ACTIVE:
                    // One effect tick per whole second crossed. Example: burstDuration 3 with
                    // steps of 1.2 goes 3 to 1.8 for 2 ticks, 1.8 to 0.6 for 1, and 0.6 to -0.6
                    // for none, ending the burst after 3 ticks.
                    int oldTime = (int)currentDuration;
                    currentDuration -= deltaTime;
                    int currentTime = (int)currentDuration;
                    if (currentTime < 0)
                        currentTime = 0;

                    if(oldTime - currentTime > 0)
                    {
                        for(int i = 0; i < oldTime - currentTime; i++)
                        ApplyEffects(ships, deltas);
                    }

                    // Time past zero is not carried into the pause.
                    if (currentDuration <= 0)
                    {
                        Deactivate(deltas);
                    }
                    break;
                case EState.WAIT_NEXT_ACTIVE_TIME:
                    currentNextTime -= deltaTime;
                    if (currentNextTime <= 0)
                    {
                        Activate(deltas);
                    }
                    break;
            }
        }
        return deltas;
    }

    public void ReturnActionsBack(List<HazardAction> actions)
    {
        int count = actions.Count;
        for (int i = 0; i < count; ++i)
        {
            HazardAction actual = actions[i];
            if (actual.delta != null)
            {
                DeltaState ds = actual.delta;
                // Each delta is reset before going back to DeltaState.pool.
                ds.Reset();
                DeltaState.pool.ReturnToPool(ds);
            }
            actual.Reset();
            pool.ReturnToPool(actual);
        }
        // Clearing the list keeps the same objects from being returned twice.
        actions.Clear();
    }

    public enum EEffects
    {
        ROOM_DAMAGE,
        NO_SHIELD,
        UNKNOWN
    }

    void ApplyEffects(Dictionary<long, ShipModel> ships, List<HazardAction> deltas = null)
    {
        for (int i = 0; i < effects.Count; i++)
        {
            switch (effects[i])
            {
                case EEffects.ROOM_DAMAGE:
                    {
                        // Each tick makes one ACTIVITY action whose single delta collects damage
                        // to every ship.
                        HazardAction action = pool.GetFromPool();
                        action.command = SceneManager.HazardCommand.ACTIVITY;
                        DeltaState ds = DeltaState.pool.GetFromPool();
                        action.delta = ds;
                        int damage = effectValues[i];
                        foreach (KeyValuePair<long, ShipModel> entry in ships)
                        {
                            ShipModel ship = entry.Value;
                            // Hits rooms from index 1 on, skipping rooms whose room data is empty.
                            for (int j = 1; j < ship.rooms.Count; j++)
                            {
                                if (!ship.rooms[j].roomData.IsEmpty())
                                    ship.rooms[j].Damage(damage, ds);
                            }
                        }
                        deltas.Add(action);
                    }
                    break;
            }
        }
    }

    void Activate(List<HazardAction> deltas = null)
    {
        currentState = EState.ACTIVE;
        // Each burst restarts from the full duration.
        currentDuration = duration;

        if(deltas != null)
        {
            HazardAction action = pool.GetFromPool();
            action.command = SceneManager.HazardCommand.START;
            deltas.Add(action);
        }
    }

    void Deactivate(List<HazardAction> deltas = null)
    {
        currentState = EState.WAIT_NEXT_ACTIVE_TIME;
        currentNextTime = nextTime;

        if (deltas != null)
        {
            HazardAction action = pool.GetFromPool();
            action.command = SceneManager.HazardCommand.END;
            deltas.Add(action);
        }
    }

    private enum EState
    {
        NONE,
        WAIT_MIN_TIME,
        ACTIVE,
        WAIT_NEXT_ACTIVE_TIME
    }
}
