/*
 * Turns hangar ship events and chapter progress events into achievement progress reports. Init
 * subscribes to four event names, AdquireDefinitions loads the "achievements" definition table,
 * and OnCustomEvent scans every definition of the matching kind and reports a completion fraction
 * to the score manager. Unload unsubscribes and drops the table. AdquireDefinitions must run
 * before any subscribed event arrives, because OnCustomEvent enumerates definitions without a null
 * check.
 */
using System.Collections.Generic;

using System;
using UnityEngine;

//**************************************************************************
public class AchievementsManager : EventListener {
    //vars
    private Dictionary<string,DefinitionNode> definitions;
    /// <summary>
    /// Keys read from each definition: type picks the handler, target names a ship type or chapter
    /// sku, and amount is the level needed for completion.
    /// </summary>
    private static readonly string ACHIEVEMENT_TYPE_KEY        = "type";
    private static readonly string ACHIEVEMENT_TARGET_KEY      = "target";
    private static readonly string ACHIEVEMENT_AMOUNT_KEY      = "amount";

    //*****************************************************************
    public void Init() {
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShips, this, false);        
        EventManager.Instance.AddEventListener(EventManager.EventName.CheckShipAchievements, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.ChapterProgress, this, false);
    }

    //******************************************************************
    public void AdquireDefinitions() {
        definitions = DefinitionsManager.Instance.GetDefinitions("achievements");
    }

    //******************************************************************
    public void Unload() {
        // With no EventManager instance, unsubscribing is skipped but definitions are still
        // cleared.
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShips, this);        
            EventManager.Instance.RemoveEventListener(EventManager.EventName.CheckShipAchievements, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ChapterProgress, this);
        }
        definitions = null;
    }

    //******************************************************************
    public void OnCustomEvent(EventManager.EventName name, CustomEvent ev) {
        DefinitionNode defNode = null;
        IEnumerator<DefinitionNode> nodes = null;
        switch(name) {
            case EventManager.EventName.CheckShipAchievements:
            case EventManager.EventName.HangarRefreshShips:
            case EventManager.EventName.HangarUpgradeShip:                
                nodes = definitions.Values.GetEnumerator();
                // An empty type means every shipLevel achievement is checked; only a
                // HangarUpgradeShip event narrows the scan to the upgraded ship's type.
                string type = string.Empty;
                if(ev is HangarUpgradeShip) {
                    type = ((HangarUpgradeShip)ev).upgrade.type;
                }
                while(nodes.MoveNext()) {
                    defNode = nodes.Current;
                    if(defNode.Get(ACHIEVEMENT_TYPE_KEY).Equals("shipLevel")) {
                        string shipType = defNode.Get(ACHIEVEMENT_TARGET_KEY);
                        if(shipType.Equals(type) || string.Empty.Equals(type)) {
                            // The fraction is level divided by amount: level 3 with amount 10
                            // reports 0.3, and a level above amount reports more than 1.
                            int amount = Convert.ToInt32(defNode.Get(ACHIEVEMENT_AMOUNT_KEY));
                            int level = 0;
                            if(ev is HangarUpgradeShip) {
                                level = ((HangarUpgradeShip)ev).upgrade.level;
                            }
                            else {
                                // For refresh and check events the level comes from the user's
                                // ship of that type; a missing ship gives level 0.
                                ShipData data = InstanceManager.MyUserData.GetAvailableShipByType(shipType);
                                
                                level = data != null ? data.level : 0;
                            }
                            // Level 0 is never reported, so ships the user lacks leave their
                            // achievements untouched.
                            if(level > 0) {
                                InstanceManager.ScoreManager.ReportAchievementProgress(defNode.Get("sku"), ((double)level)/amount);
                            }
                        }
                    }
                }
            break;

            case EventManager.EventName.ChapterProgress:
                nodes = definitions.Values.GetEnumerator();
                // A direct cast, so an event of another class under this name throws
                // InvalidCastException.
                ChapterProgress cevent = (ChapterProgress)ev;
                while(nodes.MoveNext()) {
                    defNode = nodes.Current;
                    if(defNode.Get(ACHIEVEMENT_TYPE_KEY).Equals("completeChapter")) {
                        string chapterSku = defNode.Get(ACHIEVEMENT_TARGET_KEY);                        
                        if(chapterSku.Equals(cevent.chapterSku) &&
                            cevent.progress > 0) {							
                            // Progress is treated as a percentage: 50 reports 0.5, and only
                            // positive values for the matching chapter sku are sent.
                            InstanceManager.ScoreManager.ReportAchievementProgress(defNode.Get("sku"), ((double)cevent.progress)/100);
                        }
                    }
                }
            break;
        }
    }
}
