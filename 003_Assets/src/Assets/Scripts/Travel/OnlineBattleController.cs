/*
 * Runs a PvP battle in the travel scene. Awake enables it only during the PVP flow while
 * PvPFlowManager is in its BATTLE state, and a disabled component gets neither Start nor Update.
 * Start asks NavigationController to prepare either a fake battle (when playing offline) or a live
 * one. Update then waits until the fight manager reaches WAIT_START and starts the matching fight
 * exactly once.
 */
using UnityEngine;

public class OnlineBattleController : MonoBehaviour, EventListener
{
    private NavigationController navigationController;
    private bool fightStarted;

    //=========================================================================================
    // Monobehaviour methods
    //=========================================================================================
    private void Awake()
    {
        // Each check guards the next one, so a missing MyUserData or PvPFlowManager leaves the
        // component disabled instead of throwing.
        enabled = InstanceManager.MyUserData != null
            && InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP
            && InstanceManager.PvPFlowManager != null
            && InstanceManager.PvPFlowManager.State == PvPFlowManager.PvPFlowState.BATTLE;
    }

    private void Start()
    {
        // Takes the first NavigationController found in the scene; the methods below assume one
        // exists.
        navigationController = FindObjectOfType(typeof(NavigationController)) as NavigationController;
        if (InstanceManager.MyUserData.playOffline)
        {
            // The offline path takes the enemy ship, AI and loser flag from Session.
            navigationController.PrepareFakeOnlineBattle(Session.Instance.ShipSku, Session.Instance.AiSku, Session.Instance.IsLoser);
        }
        else
        {
            navigationController.PrepareOnlineBattle();
        }
    }

    private void OnDestroy()
    {
    }

    //=========================================================================================
    // Other methods
    //=========================================================================================
    #region EventListener implementation

    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
    }

    #endregion

    private void Update()
    {
        // Polled every frame. fightStarted keeps the start call from repeating while the state
        // stays WAIT_START.
        if (!fightStarted && navigationController.fightManager.state == PvPFightManager.EFightState.WAIT_START)
        {
            if (InstanceManager.MyUserData.playOffline)
            {
                navigationController.StartFakeOnlineFight();
            }
            else
            {
                navigationController.StartOnlineFight();
            }
            fightStarted = true;
        }
    }
}
