using System;
using System.Collections.Generic;

[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201", Justification = "Reviewed.")]

public class DemoFlowManager : FlowManager {
    private const string SM_NODE_FROM_SKU = "node_S02_18";
    private const string SM_NODE_TO_SKU = "node_S02_08";
    private const string SM_SKU = "sm_ch01_civ_carry_003b";
    private const string FIRST_JUMP_ENM_SKU = "enm_dps_01_regular_01";
    private const string SECOND_JUMP_ENM_SKU = "enm_dps_02_boss_02";

    private const string PVP_FAKE_ENM_SKU = "enm_heal_02_regular_06";
    private const FlowManager.EBattleBackground PVP_BACKGROUND = FlowManager.EBattleBackground.Suburbs;
    private const string PVP_FAKE_ENM_NAME = "PLACEHOLDER";
    private const string PVP_FAKE_ENM_PICTURE_URL =
        "http://images.example/uploads/2015/11/17.jpg";

    private string smNodeToSku;
    private bool isADemoJumpEvent = false;

    // Status
    private EStep currentStep = EStep.WaitForRoomPackToBeBought;

    //------------------------------------------------------------------------//
    // EVENTS																  //
    //------------------------------------------------------------------------//
    private enum EStep {
        None = 0,
        WaitForRoomPackToBeBought,
        WaitForAcceptingSideMission,
        FirstJumpEvent,
        SecondJumpEvent,
        WaitForCollectingSideMission,
        TeachingArena,
        Done
    }

    // This list MUST have the same length as EStep and must be in the right order
    private static List<string> stepSkus = new List<string> { "None", "WaitForRoomPackToBeBought",
        "WaitForAcceptingSideMission", "FirstJumpEvent", "SecondJumpEvent",
        "WaitForCollectingSideMission", "TeachingArena", "Done" };

    //------------------------------------------------------------------------//
    // METHODS																  //
    //------------------------------------------------------------------------//

    /// <summary>
    /// Parses the the step from a sku. If the sku is not valid the None will
    /// be returned.
    /// </summary>
    /// <param name="_value">Sku with the step.</param>
    /// <returns>Step which sku corresponds to. None if the sku is not valid.</returns>
    private static EStep SkuToEStep(string _value) {
        // An unknown sku gives index -1 and maps to None (0). An empty flag never reaches here,
        // because LandUser maps it to WaitForRoomPackToBeBought first.
        int index = stepSkus.IndexOf(_value);
        return (EStep)((index == -1) ? 0 : index);
    }

    /// <summary>
    /// Gets the sku from a step. If the step has no sku or if is not correctly
    /// defined as an element of the enum None sku will be returned.
    /// </summary>
    /// <param name="_value">Step to sku to get its sku.</param>
    /// <returns>sku for the step, None sku if something went wrong.</returns>
    private static string EStepToSku(EStep _value) {
        int index = (int) _value;
        // Out-of-range values fall back to the None sku. None is index 0 and always in range, so
        // the recursion stops after one extra call.
        return (index < 0 || index >= stepSkus.Count)
            ? EStepToSku(EStep.None)
            : stepSkus[index];
    }

    /// <summary>
    /// Sets the current step.
    /// </summary>
    /// <param name="_step">Step to be the current step.</param>
    /// <param name="_storeInServer">If the value of the flag demo has to be
    /// stored in the server.</param>
    private void SetStep(EStep _step, bool _storeInServer = true) {
        currentStep = _step;
        if (_storeInServer) {
            // The step is saved as its sku string. When it is read back, SkuToEStep maps it by its
            // position in stepSkus, so the list must stay aligned with EStep.
            InstanceManager.MyUserData.FlagsData.SetFlag("demo", "step",
                EStepToSku(_step), true);
        }
    }

    /// <summary>
    /// Gets the next step.
    /// If the step passed is already the last step it is returned unchanged.
    /// </summary>
    /// <param name="_step">Preveous step.</param>
    /// <returns>Step which order is the following to the step
    /// passed.</returns>
    private EStep GetNextStep(EStep _step) {
        EStep result = (_step);
        int step = (int)_step;
        // Done is the last entry (index 7 = Count - 1), so it maps to itself. For example,
        // SecondJumpEvent (4) becomes WaitForCollectingSideMission (5).
        if (step < stepSkus.Count - 1) {
            ++step;
            result = (EStep)step;
        }

        return result;
    }

    /// <summary>
    /// Gets the first step.
    /// </summary>
    /// <returns>Step which raw number is one. None == 0, first step == 1.</returns>
    private EStep GetFirstStep() {
        // None (0) + 1 gives WaitForRoomPackToBeBought.
        return GetNextStep(EStep.None);
    }

    /// <summary>
    /// Gets a serialized version of an array.
    /// </summary>
    /// <returns>The serilized version.</returns>
    /// <param name="_array">Array to be serialized.</param>
    private string ArrayToSequence(string[] _array) {
        // A null or empty array gives an empty string. {"a", "b"} gives "a,b".
        string result = string.Empty;

        if (_array != null) {
            int l = _array.Length;
            for (int i = 0; i < l; ++i) {
                if (i > 0) {
                    result += ",";
                }
                result += _array[i];
            }
        }

        return result;
    }

    /// <summary>
    /// Sets the distribution in the ship data.
    /// </summary>
    /// <param name="_distribution">Distribution, every 
    /// string is the identifier of the room and how to locate it in the
    /// ship (all the tiles it occupies).</param>
    /// <param name="_shipData">Ship data to write the distribution in.</param>
    private void SetDistributionInShipData(string[] _distribution, ShipData _shipData) {
        _shipData.LoadDistribution(ArrayToSequence(_distribution));
    }

    /// <summary>
    /// Sets the rooms in inventory.
    /// </summary>
    /// <param name="_rooms">Identifyers of the rooms to be in the inventory.</param>
    private void SetRoomsInInventory(string[] _rooms) {
        InventoryData inventoryData = InstanceManager.MyUserData.inventoryData;
        if (inventoryData != null) {
            ItemManager itemManager =
                inventoryData.GetManagerFromType(InventoryData.EItemType.ROOM);
            if (itemManager != null) {
                SimpleJSON.JSONNode rooms = new SimpleJSON.JSONClass();
                int l = _rooms.Length;
                for (int i = 0; i < l; ++i) {
                    // Each entry must be "id:amount" with a ':', because index [1] is read
                    // unconditionally.
                    string[] roomIdAndAmountSequence = _rooms[i].Split(':');
                    rooms.Add(roomIdAndAmountSequence[0], roomIdAndAmountSequence[1]);
                }
                // The room inventory is cleared first, so the loaded set replaces the old contents
                // instead of being added to them.
                itemManager.Clear();
                itemManager.LoadData(rooms, false);
            }
        }
    }

    //------------------------------------------------------------------------//
    // OTHER METHODS														  //
    //------------------------------------------------------------------------//
    public override void LandUser() {
        UserData userData = InstanceManager.MyUserData;

        //Set the nodes
        smNodeToSku = SM_NODE_TO_SKU;
        string flagVal = userData.FlagsData.GetFlagAsString("demo", "step");
        EStep step;
        if (string.IsNullOrEmpty(flagVal)) {
            step = EStep.WaitForRoomPackToBeBought;
        } else {
            step = SkuToEStep(flagVal);
        }

        // The step was just read from the stored flag, so it is not written back. It is set before
        // base.LandUser so overrides called from there see the restored step.
        SetStep(step, false);

        base.LandUser();
    }

    /// <summary>
    /// Determines whether if the demo can be skipped.
    /// </summary>
    /// <returns>shrue if the demo can be skipped.</returns>
    public bool CanDemoBeSkipped() {
        // Skipping is allowed in every step except Done, including None.
        return currentStep != EStep.Done;
    }

    /// <summary>
    /// Determines whether if the demo can be reset.
    /// </summary>
    /// <returns>shrue if the demo can be reset.</returns>
    public bool CanDemoBeReseted() {
        return true;
    }

    /// <summary>
    /// Rises the demo setps to Done and return to the login scene. The 
    /// "flags.demo.step" have to be setted to "Done"
    /// </summary>
    public void SkipDemo() {
        if (CanDemoBeSkipped()) {
            // This is persisted, so the next landing restores Done and all demo overrides fall
            // back to base behaviour.
            SetStep(EStep.Done);
            GoToLogin();
        }
    }

    /// <summary>
    /// Resets the demo setps to the first step, the roomPack bought,
    /// "flags.demo.step" have to be setted to the first step.
    /// All the user data consumed by the demo as to be resetted then the client
    /// have to comunicate with the server to reset the data there.
    /// </summary>
    public void ResetDemo() {
        if (CanDemoBeReseted()) {
            // The step is stored before the server reset request. OnDemoReseted returns to login
            // once the data has been wiped.
            SetStep(GetFirstStep());
            InstanceManager.RequestNetwork.ResetDemo();
        }
    }

    /// <summary>
    /// Actions to take after reseting the data.
    /// At the moment returns to login when the data have been wiped.
    /// </summary>
    public void OnDemoReseted() {
        GoToLogin();
    }

    //------------------------------------------------------------------------//
    // SIDE MISSIONS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Creates all the missions that can be accepted in any moment,
    /// the full creation must be following the structure required to enable the
    /// mission to be accepted by the user.\n
    /// Sets the missions in the missionList, all the choosen missions must be
    /// present in the Mission Data, it checks itself when mission is accept.
    /// </summary>
    public override List<Mission> GetCandidateMissionsInTavern() {
        List<Mission> missionList = null;
        // This relies on EStep order, so None and WaitForRoomPackToBeBought also get the missions.
        // In later steps the result is null, not an empty list.
        if (currentStep <= EStep.WaitForAcceptingSideMission) {
            missionList = new List<Mission>();

            Mission mission = GetSideMission(Mission.EDifficulty.Easy);
            missionList.Add(mission);

            mission = GetSideMission(Mission.EDifficulty.Mid);
            missionList.Add(mission);

            mission = GetSideMission(Mission.EDifficulty.Hard);
            missionList.Add(mission);
        }

        return missionList;
    }

    /// <summary>
    /// All three candidates use the same sku and target node. Only the difficulty passed to the
    /// candidate lookup differs.
    /// </summary>
    private Mission GetSideMission(Mission.EDifficulty _difficulty) {
        // Node
        string nodeSku = smNodeToSku;
        Mission imission = InstanceManager.MyUserData.missionData.GetCandidateSideMissionBySku(SM_SKU,
                _difficulty, nodeSku);

        // Difficulty
        DefinitionNode missionNode =
            DefinitionsManager.Instance.GetDefinitionFromCategory("sideMissions", SM_SKU);
        // The parameter is overwritten here, so the reward below uses the difficulty from the
        // "sideMissions" definition, not the one requested.
        _difficulty = RulesManager.Instance.GetMissionDifficulty(missionNode);

        // send the commander reward table
        DefinitionNode rewardTable = InstanceManager.MyUserData.CurrentReward;
        // With no current reward table, the mission keeps whatever reward the candidate lookup
        // gave it.
        if (rewardTable != null) {
            // sets the reward transaction with the given reward table
            RulesManager rulesManager = RulesManager.Instance;
            string rewardTableSku = rulesManager.GetSku(rewardTable);
            int rewardSCAmount = rulesManager.GetRewardsTableBalanceSCmax(rewardTable, _difficulty);
            Transaction rewardTaransaction = Transaction.GetSoftCurrencyTransaction(rewardSCAmount);
            imission.SetSuccessRewardTransaction(rewardTaransaction);
            imission.RewardTableSku = rewardTableSku;
        }

        return imission;
    }

    /// <summary>
    /// Notifies the mission picked in tavern.
    /// </summary>
    /// <param name="_mission">Mission.</param>
    public override void NotifyMissionPickedInTavern(Mission _mission) {
        if (currentStep <= EStep.WaitForAcceptingSideMission) {
            UserData userData = InstanceManager.MyUserData;

            Mission acceptedMission = userData.missionData.AcceptSideMission(_mission);
            userData.missionData.MarkMissionAsPresented(acceptedMission);

            // The step is stored before the jump is set up, so the next jump is built as the first
            // demo battle.
            SetStep(EStep.FirstJumpEvent);

            string nodeFromSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
            string nodeToSku = smNodeToSku;

            // The jump goes from the ship's current node to smNodeToSku, which is only assigned in
            // LandUser.
            Session.Instance.SetupJump(nodeFromSku, nodeToSku);
            InstanceManager.RequestNetwork.SaveWorldMapJumpStarted(nodeFromSku, nodeToSku);

            UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.WorldMapAndNavigation, true);
        }
    }

    //------------------------------------------------------------------------//
    // JUMPING															   //
    //------------------------------------------------------------------------//

    /// <summary>
    /// Calculates the jump event.
    /// </summary>
    public override void CalculateJumpEvent(WorldMapEvent _wmEvent, string _nodeFromSku, string _nodeToSku) {
        MissionData missionData = InstanceManager.MyUserData.missionData;

        WorldMapEventType type = null;
        bool isCritical = true;

        switch (currentStep) {
        // The first demo battle is non-critical. The second one keeps isCritical = true.
        case EStep.FirstJumpEvent:
            type = WorldMapEventType.GetBattleEventType(RulesManager.EPower.Low, 100, FIRST_JUMP_ENM_SKU, null, "general", true);
            isCritical = false;
            break;
        case EStep.SecondJumpEvent:
            type = WorldMapEventType.GetBattleEventType(RulesManager.EPower.Low, 100, SECOND_JUMP_ENM_SKU, null, "general", true);
            break;
        }

        // This is remembered so NotifyEndJump can tell whether the jump that ended was one built
        // here.
        isADemoJumpEvent = type != null;

        if (isADemoJumpEvent) {
            _wmEvent.Setup(_nodeFromSku, _nodeToSku, type, missionData, null, isCritical, false, true);
        } else {
            base.CalculateJumpEvent(_wmEvent, _nodeFromSku, _nodeToSku);
        }
    }

    /// <summary>
    /// To be called after the player has accepted,
    /// perfomed and completed the jump event.
    /// </summary>
    /// <param name="_accepted">Did the player accept the mission.</param>
    /// <param name="_success">Did the player show up.</param>
    /// <param name="_completed">Did the player complete all objectives
    /// (implies show up).</param>
    public override void NotifyEndJump(bool _accepted, bool _success,
        bool _completed, bool _hasRetreated) {
        if (isADemoJumpEvent) {
            // The flag is cleared before the step check, so the next end-of-jump goes to base
            // unless a new demo event is calculated.
            isADemoJumpEvent = false;
            switch (currentStep) {
            case EStep.FirstJumpEvent:
                // If the battle is not completed, the step stays the same, so the same demo battle
                // is built on the next jump.
                if (_completed) {
                    SetStep(EStep.SecondJumpEvent);
                }
                break;
            case EStep.SecondJumpEvent:
                if (_completed) {
                    SetStep(EStep.WaitForCollectingSideMission);
                }
                break;
            }
        } else {
            base.NotifyEndJump(_accepted, _success, _completed, _hasRetreated);
        }
    }

    //------------------------------------------------------------------------//
    // PVP																	  //
    //------------------------------------------------------------------------//
    public override bool UsesPvPTutorialFakeEnemy() {
        // In every step before Done, including None, PvP uses the fake enemy and that enemy has to
        // lose.
        return (currentStep < EStep.Done) ||
                base.UsesPvPTutorialFakeEnemy();
    }

    public override string GetPvPFakeEnemySku() {
        return (currentStep < EStep.Done) ? PVP_FAKE_ENM_SKU : base.GetPvPFakeEnemySku();
    }

    public override bool GetPvPFakeEnemyHasToLose() {
        return (currentStep < EStep.Done) || base.GetPvPFakeEnemyHasToLose();
    }

    public override string GetPvPFakeEnemyName() {
        return (currentStep < EStep.Done) ? PVP_FAKE_ENM_NAME : base.GetPvPFakeEnemyName();
    }

    public override string GetPvPFakeEnemyPictureUrl() {
        return (currentStep < EStep.Done)
            ? PVP_FAKE_ENM_PICTURE_URL : base.GetPvPFakeEnemyPictureUrl();
    }

    protected override string GetBattleSceneName() {
        if (currentStep < EStep.Done) {
            // This is the same background as PVP_BACKGROUND.
            return EBattleBackgroundToSku(FlowManager.EBattleBackground.Suburbs);
        } else {
            return base.GetBattleSceneName();
        }
    }

    protected override bool IsEFlowTaskPending(EFlowTask _task,
        FlowManager.EScene _scene) {
        bool ret = base.IsEFlowTaskPending(_task, _scene);

        switch (_task) {
        case FlowManager.EFlowTask.TeachArena:
            // This only applies in City outside the hangar. In other scenes, the base result is
            // kept.
            if (_scene == FlowManager.EScene.City && !IsInHangar) {
                ret = (currentStep == EStep.TeachingArena);
            }
            break;
        }

        return ret;
    }
    //------------------------------------------------------------------------//
    // TASK METHODS															  //
    //------------------------------------------------------------------------//

    protected override Task EFlowTaskToTask(EFlowTask _flowTask, EScene _scene) {
        Task task = base.EFlowTaskToTask(_flowTask, _scene);

        TaskManager taskManager = InstanceManager.TaskManager;

        switch (_flowTask) {
        case EFlowTask.CompleteMission:
            // The mission task and the DemoStepDone dispatch are batched in that order, so the
            // step advances (to TeachingArena) only after collection.
            if (currentStep == EStep.WaitForCollectingSideMission) {
                EventManager.Instance.AddEventListener(
                    EventManager.EventName.DemoStepDone, this, true);
                TasksBatch batch = taskManager.GetTasksBatch();
                batch.EnqueueTask(task);
                Task taskDispatchDemoStepDone = taskManager.GetDispatchEventTask(
                    EventManager.EventName.DemoStepDone);
                batch.EnqueueTask(taskDispatchDemoStepDone);
                task = batch;
            }
            break;
        }

        return task;
    }

    //------------------------------------------------------------------------//
    // EVENT AND ACTION METHODS												  //
    //------------------------------------------------------------------------//

    protected override void ExtendedOnCustomEvent(
        EventManager.EventName _type, CustomEvent _ev) {
        switch (_type) {
        case EventManager.EventName.DemoStepDone:
            {
                bool storeInServer = true;
                // GetNextStep already caps at Done. This check also skips the store call once Done
                // is reached.
                if (currentStep < EStep.Done) {
                    EStep step = GetNextStep(currentStep);
                    SetStep(step, storeInServer);
                }
            }
            break;
        }
    }

    //------------------------------------------------------------------------//
    // TUTORIAL																  //
    //------------------------------------------------------------------------//    

    /// <summary>
    /// Determines whether if the tutorial has been played or not, if have not
    /// played a local flag is set and the tutorial will be offered to be played
    /// </summary>
    /// <returns><c>true</c>, if tutorial type has been played, <c>false</c>
    /// otherwise.</returns>
    /// <param name="_tutorialType">Tutorial type.</param>
    public override bool HasTutorialTypeBeenPlayed(ETutorialType _tutorialType) {
        bool ret = true;

        switch (_tutorialType) {
        case ETutorialType.TeachArena:
            // The arena tutorial counts as played until its step is reached, so it is not offered
            // early. Every other tutorial type always reports played, and base is not consulted.
            ret = (currentStep >= EStep.TeachingArena);
            break;
        }

        return ret;
    }

    protected override void ExtendedFinishCurrentTutorial() {
        switch (CurrentTutorialType) {
        case ETutorialType.TeachArena:
            // Finishing the arena tutorial in TeachingArena moves the demo to Done.
            if (currentStep == EStep.TeachingArena) {
                SetStep(GetNextStep(currentStep));
            }
            break;
        }
    }

    /// <summary>
    /// Determines whether this instance is room presentation enabled.
    /// </summary>
    /// <returns><c>true</c> if this instance is room presentation enabled;
    /// otherwise, <c>false</c>.</returns>
    public override bool IsRoomPresentationEnabled() {
        // Room presentation stays off for the whole demo, whatever base would return.
        return (currentStep < EStep.Done) ? false :
            base.IsRoomPresentationEnabled();
    }

    /// <summary>
    /// Opens the given pack.
    /// </summary>
    /// <param name="_itemSku">Item sku.</param>
    /// <param name="_isPlayingTutorial">If set to <c>true</c> is playing
    /// tutorial.</param>
    public override void OpenPack(string _itemSku, bool _isPlayingTutorial) {
        // Only the pack opened while waiting for it advances the demo. The server is told whether
        // this opening was that step.
        bool isTheCurrentStep = currentStep == EStep.WaitForRoomPackToBeBought;

        if (isTheCurrentStep) {
            SetStep(EStep.WaitForAcceptingSideMission);
        }
        InstanceManager.RequestNetwork.OpenPack(_itemSku, _isPlayingTutorial,
            isTheCurrentStep);
    }
}
