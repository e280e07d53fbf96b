/*
 * Tracks a player's progress through a fixed, ordered list of tutorial steps and reports each
 * completed step to the metrics manager. The constructor builds the step list and a map from
 * chapter to the index of that chapter's first step. After Init restores the saved index from user
 * flags, each Notify call compares the incoming event with the step at that index. On a match it
 * sends a metric with extra ship data, advances the index and saves it again. A step's sub-step
 * lets a later event jump ahead, and each step it passes over is reported with no data.
 */
using UnityEngine;
using System.Collections.Generic;
using Metrics.Parameters;

public class TutorialFunnel
{
	/// <summary>
	/// Flag category shared by the saved step index and the delayed-metric switch.
	/// </summary>
	private const string FLAG_CATEGORY = "default";

    /// <summary>
    /// One funnel entry: key is the metric name, step is the event that completes it, subStep is an
    /// optional event that may skip forward to a later step, and chapter marks the first step of a
    /// chapter.
    /// </summary>
    public class Step
    {
        public string key;
        public ESteps step;
        public ESteps subStep;
        public EChapter chapter;

        /// <summary>
        /// subStep is left at its default, ESteps.None (0), so Notify never tries to skip from a
        /// step built this way.
        /// </summary>
        public Step(string key, ESteps step, EChapter chapter = EChapter.None)
        {
            this.key = key;
            this.step = step;
            this.chapter = chapter;
        }

        public Step(string key, ESteps step, ESteps subStep, EChapter chapter = EChapter.None)
        {
            this.key = key;
            this.step = step;
            this.subStep = subStep;
            this.chapter = chapter;
        }
    }

	/// <summary>
	/// The constructor assigns only Ch02 to Ch11 to steps, so Notify calls passing Ch01, Ch12 or
	/// Ch13 are never checked for delay.
	/// </summary>
	public enum EChapter
	{
		None = 0,
		Ch01 = 1,
		Ch02 = 2,
		Ch03 = 3,
		Ch04 = 4,
		Ch05 = 5,
		Ch06 = 6,
		Ch07 = 7,
		Ch08 = 8,
		Ch09 = 9,
		Ch10 = 10,
		Ch11 = 11,
		Ch12 = 12,
		Ch13 = 13,		
	}

	//IF YOU MODIFY THIS FILE, PLEASE DON'T USE _$Enum% or _$TutorialSteps% because those are tutorial steps id (they can't be modified anymore)
	public enum ESteps
	{
		/// <summary>
		/// None (0) is also the default subStep and means no skip target.
		/// </summary>
		None            		= 0,

		TutorialStarted 		= 1,		

		WaitedForEnergy 		= 2,

		Loading					= 3,
		LoadingDone				= 4,
		LoadingDestination		= 5,

		ClickSpeechOption		= 6,	
		ClickSpeechReward		= 7,

		SelectRoom				= 8,	
		SelectTarget			= 9,

		KillTarget				= 10,
		WinBattle				= 11,

		ClickPlunder			= 12,
		EnterHangar				= 13,

		ClickEdit				= 14,	
		DragRoom				= 15,
		InstallRoom				= 16,
		EnterCity				= 17,					

		EnterMap				= 18,
		ClickNodeToDest			= 19,
		ClickGoToDest			= 20,
		SpecialRoomAppears		= 21,		

		ShieldTuto				= 22,
		ClickUpgrade			= 23,
		StartUpgrade			= 24,
		CompleteUpgrade			= 25,
		OpenShop				= 26,
		ClickInfoBuyRoom		= 27,
		BuyRoom					= 28,
		Navigation				= 29,		
		ExtraPlunderAppears		= 30,
		AcceptMainMission		= 31,
		CompleteMainMission		= 32,
		PresentJumpEvent		= 33,
		PopupPlunderAppears		= 34,
		PopupPlunderClosed		= 35,
		PayShipUpgradeSC		= 36,		
		UpgradeShipDone			= 37,		
		SliceRoomPack			= 38,
		RoomPackOpened			= 39,
		RoomPackPopupClosed		= 40,
		SpeechAppears			= 41,
		SpeechInfoClicked		= 42,
		SpeechGetRewardClicked	= 43,
		PopupRoomPresentationClosed = 44,
    }	

	/// <summary>
	/// When enabled is false, Init and Notify do nothing; debug only gates log output;
	/// delayedMetricEnabled is cleared after the first delayed metric, so an instance sends it at
	/// most once.
	/// </summary>
	private bool enabled = true;
	private bool debug = false;	
	private bool delayedMetricEnabled = true;

	/// <summary>
	/// Fixed order in which installed rooms are listed in the ship-config metric; rooms whose name
	/// is not here are not listed.
	/// </summary>
	private string[] roomsOrder = new string[] {
		"machinegun", "laser","shield", "rockets", "flare", "blaster", "repair"
	};

	/// <summary>
	/// Index into list of the step being awaited; a value of list.Count or more means every step is
	/// done. It is persisted as a flag.
	/// </summary>
	private int waittingForStep = 0;
	/// <summary>
	/// Set by Mark_ShipJustRepaired, reported as Ship_Repaired and reset on every matched step.
	/// </summary>
	private bool shipJustRepaired = false;
	/// <summary>
	/// Stays false until Init runs; Notify ignores all events before then.
	/// </summary>
	private bool init = false;

    private List<Step> list = null;
	/// <summary>
	/// Maps a chapter to the index of the step that carries it, used to detect a funnel lagging
	/// behind the game flow.
	/// </summary>
	private Dictionary<EChapter, int> chapterToStepIndex;

	public TutorialFunnel()
	{		
        // The order of these adds defines the indices saved in flags, so inserting, removing or
        // reordering steps makes saved progress point at a different step.
        list = new List<Step>();		

		//CHAPTER 1
        list.Add(new Step("01.01_tutorial_started", ESteps.TutorialStarted));
        list.Add(new Step("01.02_speech_battle1", ESteps.SpeechAppears));
        list.Add(new Step("01.03_click_speech_battle1", ESteps.PresentJumpEvent));
        list.Add(new Step("01.04_select_room", ESteps.SelectRoom));
        list.Add(new Step("01.05_select_target_1", ESteps.SelectTarget));
        list.Add(new Step("01.06_select_target_2", ESteps.SelectTarget));
        list.Add(new Step("01.07_plunder_popup", ESteps.PopupPlunderAppears));
        list.Add(new Step("01.08_click_plunder", ESteps.ClickPlunder));
        // Example of a skip: while waiting here, a Loading event finds the later 02.01 Loading
        // step, so 01.09 is reported as skipped and 02.01 is matched in the same call.
        list.Add(new Step("01.09_click_to_continue", ESteps.PopupPlunderClosed, ESteps.Loading));

		//CHAPTER 2		
        list.Add(new Step("02.01_loading", ESteps.Loading, EChapter.Ch02));
        list.Add(new Step("02.02_click_speech", ESteps.ClickSpeechOption));
        list.Add(new Step("02.03_click_equip", ESteps.ClickEdit));
        list.Add(new Step("02.04_drag_minigun", ESteps.DragRoom));
        list.Add(new Step("02.05_install_done", ESteps.InstallRoom));
        list.Add(new Step("02.06_click_city", ESteps.EnterCity));        
        list.Add(new Step("02.07_click_speech", ESteps.ClickSpeechOption));
        list.Add(new Step("02.08_click_map", ESteps.EnterMap));
        list.Add(new Step("02.09_click_node", ESteps.ClickNodeToDest));
        list.Add(new Step("02.10_click_go", ESteps.ClickGoToDest));

		//CHAPTER 3
        list.Add(new Step("03.01_loading", ESteps.Loading, EChapter.Ch03));
        list.Add(new Step("03.02_speech_battle_2", ESteps.Navigation));
        list.Add(new Step("03.03_click_speech_battle_2", ESteps.PresentJumpEvent));
        list.Add(new Step("03.04_select_laser", ESteps.SelectRoom));
        list.Add(new Step("03.05_select_target", ESteps.SelectTarget));
        list.Add(new Step("03.06_click_speech_2_battle_2", ESteps.ClickSpeechOption));
        list.Add(new Step("03.07_select_minigun", ESteps.SelectRoom));
        list.Add(new Step("03.08_select_target_2", ESteps.SelectTarget));
        list.Add(new Step("03.09_select_laser_2", ESteps.SelectRoom));
        list.Add(new Step("03.10_select_target_3", ESteps.SelectTarget));
        list.Add(new Step("03.11_select_target_4", ESteps.SelectTarget));
        list.Add(new Step("03.12_plunder_popup", ESteps.PopupPlunderAppears));
        list.Add(new Step("03.13_click_plunder", ESteps.ClickPlunder));
        list.Add(new Step("03.14_click_to_continue", ESteps.PopupPlunderClosed, ESteps.LoadingDone));

		//CHAPTER 4
        list.Add(new Step("04.01_loading", ESteps.LoadingDone, EChapter.Ch04));        
        // The nearest later ClickNodeToDest is 04.09, so a skip from here passes over every step
        // from 04.02 to 04.08.
        list.Add(new Step("04.02_mm1_reward", ESteps.CompleteMainMission, ESteps.ClickNodeToDest));
        list.Add(new Step("04.03_click_equip", ESteps.ClickEdit));
        list.Add(new Step("04.04_drag_shield", ESteps.DragRoom));
        list.Add(new Step("04.05_install_done", ESteps.InstallRoom));
        list.Add(new Step("04.06_click_city", ESteps.EnterCity));        
        list.Add(new Step("04.07_mm2_accept", ESteps.AcceptMainMission));
        list.Add(new Step("04.08_click_map", ESteps.EnterMap));
        list.Add(new Step("04.09_click_node", ESteps.ClickNodeToDest));
        list.Add(new Step("04.10_click_go", ESteps.ClickGoToDest));

		//CHAPTER 5
        list.Add(new Step("05.01_loading", ESteps.Loading, EChapter.Ch05));
        list.Add(new Step("05.02_speech_battle_3", ESteps.Navigation));
        list.Add(new Step("05.03_click_speech_battle_3", ESteps.PresentJumpEvent));
        list.Add(new Step("05.04_select_room", ESteps.SelectRoom));
        list.Add(new Step("05.05_select_special", ESteps.SpecialRoomAppears));
        list.Add(new Step("05.06_select_target", ESteps.SelectTarget));
        list.Add(new Step("05.07_plunder_popup", ESteps.PopupPlunderAppears));
        list.Add(new Step("05.08_click_plunder", ESteps.ClickPlunder));
        list.Add(new Step("05.09_click_to_continue", ESteps.PopupPlunderClosed, ESteps.LoadingDone));

		//CHAPTER 6
        list.Add(new Step("06.01_loading", ESteps.LoadingDone, EChapter.Ch06));
        list.Add(new Step("06.02_mm2_reward", ESteps.CompleteMainMission));
        list.Add(new Step("06.03_click_city", ESteps.EnterCity));        
        list.Add(new Step("06.04_click_speech", ESteps.ClickSpeechOption));
        list.Add(new Step("06.05_mm3_accept", ESteps.AcceptMainMission));
        list.Add(new Step("06.06_click_map", ESteps.EnterMap));
        list.Add(new Step("06.07_select_node", ESteps.ClickNodeToDest));
        list.Add(new Step("06.08_click_go", ESteps.ClickGoToDest));

		//CHAPTER 7
        list.Add(new Step("07.01_loading", ESteps.Loading, EChapter.Ch07));
        list.Add(new Step("07.02_speech_battle_4", ESteps.Navigation));
        list.Add(new Step("07.03_click_speech_battle_4", ESteps.PresentJumpEvent));
        list.Add(new Step("07.04_plunder_popup", ESteps.PopupPlunderAppears));
        list.Add(new Step("07.05_click_plunder", ESteps.ClickPlunder));
        list.Add(new Step("07.06_click_to_continue", ESteps.PopupPlunderClosed, ESteps.LoadingDone));

		//CHAPTER 8
        list.Add(new Step("08.01_loading", ESteps.LoadingDone, EChapter.Ch08));
        list.Add(new Step("08.02_mm3_reward", ESteps.CompleteMainMission));
        list.Add(new Step("08.03_mm4_accept", ESteps.AcceptMainMission));        
		list.Add(new Step("08.04_upgrade_speech", ESteps.ClickSpeechOption));
		list.Add(new Step("08.05_click_upgrade", ESteps.ClickUpgrade));
		list.Add(new Step("08.05_pay_upgrade_sc", ESteps.PayShipUpgradeSC));
		list.Add(new Step("08.05_click_speech", ESteps.ClickSpeechOption, ESteps.CompleteUpgrade));
		list.Add(new Step("08.06_pay_speed_up", ESteps.CompleteUpgrade));
		list.Add(new Step("08.07_click_speech", ESteps.ClickSpeechOption, ESteps.ClickEdit));
		list.Add(new Step("08.08_click_equip", ESteps.ClickEdit));
        list.Add(new Step("08.09_drag_shield", ESteps.DragRoom));
        list.Add(new Step("08.10_install_done", ESteps.InstallRoom));
        list.Add(new Step("08.11_click_city", ESteps.EnterCity));
        list.Add(new Step("08.12_click_map", ESteps.EnterMap));
        list.Add(new Step("08.13_select_node", ESteps.ClickNodeToDest));
        list.Add(new Step("08.14_click_go", ESteps.ClickGoToDest));

		//CHAPTER 9
		list.Add(new Step("09.01_loading", ESteps.Loading, EChapter.Ch09));
        list.Add(new Step("09.02_speech_battle_5", ESteps.Navigation));
        list.Add(new Step("09.03_click_speech_battle_4", ESteps.PresentJumpEvent));        
        list.Add(new Step("09.04_plunder_popup", ESteps.PopupPlunderAppears));
        list.Add(new Step("09.05_click_plunder", ESteps.ClickPlunder));
        list.Add(new Step("09.06_click_to_continue", ESteps.PopupPlunderClosed, ESteps.LoadingDone));        

		//CHAPTER 10
        list.Add(new Step("10.01_loading", ESteps.LoadingDone, EChapter.Ch10));
        list.Add(new Step("10.02_mm4_reward", ESteps.CompleteMainMission));
        list.Add(new Step("10.03_click_speech_shop", ESteps.ClickSpeechOption));
        list.Add(new Step("10.04_open_shop", ESteps.OpenShop));
        list.Add(new Step("10.05_select_free_pack", ESteps.ClickInfoBuyRoom));
        // These four steps share ClickEdit as sub-step, so an early ClickEdit from any of them
        // jumps straight to 10.10.
        list.Add(new Step("10.06_slide_pack", ESteps.SliceRoomPack, ESteps.ClickEdit));
        list.Add(new Step("10.07_rooms_accepted", ESteps.RoomPackOpened, ESteps.ClickEdit));
        list.Add(new Step("10.08_close_popup", ESteps.RoomPackPopupClosed, ESteps.ClickEdit));
        list.Add(new Step("10.09_click_speech", ESteps.ClickSpeechOption, ESteps.ClickEdit));
        list.Add(new Step("10.10_click_equip", ESteps.ClickEdit));
        list.Add(new Step("10.11_drag_rockets", ESteps.DragRoom));
        list.Add(new Step("10.12_click_info_popup", ESteps.PopupRoomPresentationClosed, ESteps.InstallRoom));
        list.Add(new Step("10.13_install_done", ESteps.InstallRoom));
        list.Add(new Step("10.14_click_city", ESteps.EnterCity));
        list.Add(new Step("10.15_mm01ch02_accepted", ESteps.AcceptMainMission));
        list.Add(new Step("10.16_click_map", ESteps.EnterMap));
        list.Add(new Step("10.17_select_sector_2", ESteps.ClickNodeToDest));
        list.Add(new Step("10.18_click_go", ESteps.ClickGoToDest));        

		//CHAPTER 11
        list.Add(new Step("11.01_loading", ESteps.Navigation, EChapter.Ch11));
        list.Add(new Step("11.02_speech_1", ESteps.SpeechAppears));
        list.Add(new Step("11.03_click_speech_1", ESteps.SpeechInfoClicked));
        list.Add(new Step("11.04_speech_2", ESteps.SpeechAppears));
        list.Add(new Step("11.05_click_speech_2", ESteps.SpeechInfoClicked));
        list.Add(new Step("11.06_click_speech_3", ESteps.SpeechGetRewardClicked));

		//CHAPTER 12
        list.Add(new Step("12.01_loading", ESteps.Loading));

        //Building the hash map from EChapter to step index
        int listCount = list.Count;
        // Only steps with a chapter are indexed; a repeated chapter is logged as an error and its
        // first index is kept.
        chapterToStepIndex = new Dictionary<EChapter, int>();
        for (int i = 0; i < listCount; i++)
		{
			EChapter chapter = list[i].chapter;
			if (chapter != EChapter.None)
			{
				if (chapterToStepIndex.ContainsKey(chapter))
				{
					Debug.LogError("Chapter " + chapter + " can't be repeteated in the list of steps.");
				}
				else
				{
					chapterToStepIndex.Add(chapter, i);
				}
			}
		}
	}

	/// <summary>
	/// The setter only changes the in-memory index; saveCurrentStepProgress must be called to
	/// persist it.
	/// </summary>
	public int WaittingForStep
	{
		get
		{
			return waittingForStep;
		}
		set
		{
			waittingForStep = value;
		}
	}

	/// <summary>
	/// True once the index has moved past the last step.
	/// </summary>
	public bool HasBeenCompleted()
	{
        return waittingForStep >= list.Count;
	}

	/// <summary>
	/// Order matters: the saved index is loaded and init set before notifying TutorialStarted,
	/// otherwise Notify would ignore it. TutorialStarted only matches when the index is 0, so a
	/// resumed tutorial is not re-counted.
	/// </summary>
	public void Init()
	{
		if (enabled)
		{	
			loadCurrentStepProgress();			
			init = true;

			if (debug)
				Debug.Log("[TutorialFunnel] *** Init done. " + (list.Count > waittingForStep ? "Waitting for step... (" + list[waittingForStep].step + ") : " + list[waittingForStep].key : "All steps DONE!"));

			Notify(ESteps.TutorialStarted);
		}
	}

	/// <summary>
	/// Returns the awaited step's key, or an empty string when the index is negative or the funnel
	/// is finished.
	/// </summary>
	public string GetWaittingForStep()
	{
		if (waittingForStep >= 0 && waittingForStep < list.Count)
			return list[waittingForStep].key;

		return string.Empty;
	}

	/// <summary>
	/// An event matches only the awaited step, or a later step through the awaited step's sub-step.
	/// The optional chapter is checked for delay whether or not the step matches, and a match
	/// reports the metric, advances and saves.
	/// </summary>
	public void Notify(ESteps step, Dictionary<Param, string> map = null, EChapter chapter = EChapter.None)
	{		
		if (enabled && init)
		{			
            if (list.Count > waittingForStep)
			{
				bool match = (list[waittingForStep].step == step);

				// Skip path: the event differs from the awaited step but equals its sub-step.
				if (!match && list[waittingForStep].subStep != ESteps.None)
				{
					if (list[waittingForStep].subStep == step)
					{
						bool nextStepExists = false;
						// Skipping is allowed only if some later step has the sub-step as its
						// event; otherwise the event is ignored and the index stays.
						for (int i = waittingForStep + 1; i < list.Count; i++)
						{
							if (list[i].step == list[waittingForStep].subStep)
							{
								nextStepExists = true;
								break;
							}
						}

						if (nextStepExists)
						{
							// Each passed step is reported as completed with a null map. The loop
							// stops at the first later step whose event equals this one, which is
							// the step the search found, leaving match true for the code below.
							do
							{
								Debug.Log("[TutorialFunnel] SKIP: " + (waittingForStep + 1) + " (" + list[waittingForStep].step + ") [" + list[waittingForStep].key + "]");

								//metric skip
								InstanceManager.MetricsManager.TutorialStepCompleted(list[waittingForStep], null);

								waittingForStep++;
				                match = (list[waittingForStep].step == step);
							}
							while (!match && waittingForStep < list.Count);
						}
					}
				}

				string extraMsg = string.Empty;
                // Delay check: the game says a chapter has started while the funnel index is still
                // before that chapter's first step.
                if (chapter != EChapter.None && chapterToStepIndex != null && chapterToStepIndex.ContainsKey(chapter))
				{
					int chapterIndex = chapterToStepIndex[chapter];
					if (waittingForStep < chapterIndex)
					{
						// Example: Ch03's first step is at index 19 (chapter 1 holds indices 0 to
						// 8, chapter 2 holds 9 to 18), so a Ch03 notification while waiting at
						// index 15 is reported as delayed.
						extraMsg = " STEP DELAYED. Funnel step = " + waittingForStep + " flow step = " + chapterIndex + " chapter = " + chapter;

						if (delayedMetricEnabled)
						{
							extraMsg += " METRIC DELAYED sent";
							
							//metric delayed
                            InstanceManager.MetricsManager.DebugTutorialFunnelDelayed(list[waittingForStep], chapter.ToString());
							
							//disable delayed metrics for this funnel since the user ends the tutorial
							delayedMetricEnabled = false;			
							// The cleared switch is also stored in the user flags with the same
							// category as the step index.
							InstanceManager.MyUserData.FlagsData.SetFlagAsBool(FLAG_CATEGORY, "tutorialFunnelDelayedMetricEnabled", delayedMetricEnabled, true);
						}
					}
				}

			    if (debug)
			    {
                    // On a match the log names the step after the current one, or reports
                    // completion if none is left.
                    Step waittingStep = list[waittingForStep];
					string waittingText = "All steps done, tutorial funnel finished!";
					if (match)
					{
						waittingStep = null;

                        if (waittingForStep + 1 < list.Count)
						{
							waittingStep = list[waittingForStep + 1];
						}
					}

					if (waittingStep != null)
					{
						waittingText = "waitting for: (" + waittingStep.step + ") [" + waittingStep.key + "]";
					}

				    Debug.Log("[TutorialFunnel] " + (match ? "MATCH " + (waittingForStep + 1) + " " : "not match: ") + " (" + step + ") => " + waittingText + " " + extraMsg);
				}

			    if (match)
			    {
                    // A caller's map is used as is, so the added entries land in the caller's
                    // dictionary; Dictionary.Add throws if the caller already supplied one of
                    // these keys.
                    Dictionary<Param, string> checkedMap = map != null ? map : new Dictionary<Param, string>();

					// Attaches ship data depending on the completed event; events without a case
					// send only the caller's entries.
					switch (step) 
					{
						case ESteps.WinBattle: 
							checkedMap.Add(Param.Hp_Percentage, Calculate_HPPercent()); break;
						case ESteps.ClickGoToDest: 
							checkedMap.Add(Param.Hp_Percentage, Calculate_HPPercent()); 
							checkedMap.Add(Param.Ship_Config, Calculate_ShipConfig());
							break;
						case ESteps.ClickEdit: 
							checkedMap.Add(Param.Ship_Repaired, Calculate_ShipRepaired()); break;
						case ESteps.EnterCity: 
							checkedMap.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
							checkedMap.Add(Param.Ship_Config, Calculate_ShipConfig());
							break;
						case ESteps.EnterMap: 
							checkedMap.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
							checkedMap.Add(Param.Ship_Config, Calculate_ShipConfig());
							break;
						case ESteps.ClickUpgrade: 
							checkedMap.Add(Param.Ship_Config, Calculate_ShipConfig()); 
							break;
						case ESteps.OpenShop: 
							checkedMap.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
							checkedMap.Add(Param.Ship_Config, Calculate_ShipConfig());
							break;
						// ClickPlunder and EnterHangar add no extra data.
						case ESteps.ClickPlunder:
							break;
						case ESteps.EnterHangar:
							break;
					}

				    //Notify to MetricsManager
				    InstanceManager.MetricsManager.TutorialStepCompleted(list[waittingForStep], checkedMap);

				    // The metric is sent for the current step before the index advances, and the
				    // repair flag is reset so it only describes the span since the previous match.
				    waittingForStep++;

					shipJustRepaired = false;

					// Saved after every match, so progress survives a restart at step granularity.
					saveCurrentStepProgress();
				}				
			}
			else
			{
				// Events after completion are only logged; the index never moves past list.Count
				// here.
				if (debug)
					Debug.Log("[TutorialFunnel] ALL events Completed, but a new step notified: " + step);
			}
		}
	}	

	/// <summary>
	/// Special_Used is sent as its decimal string; the event still only counts if WinBattle is the
	/// awaited step.
	/// </summary>
	public void Notify_WinBattle(int Special_Used)
	{
		Dictionary<Param, string> map = new Dictionary<Param, string>();
		map.Add(Param.Special_Used, string.Empty + Special_Used);

		Notify(ESteps.WinBattle, map);
	}

	/// <summary>
	/// Speed_up is sent as the bool's string form, "True" or "False".
	/// </summary>
	public void Notify_CompleteUpgrade(bool Speed_up)
	{
		Dictionary<Param, string> map = new Dictionary<Param, string>();
		map.Add(Param.Speed_up, string.Empty + Speed_up);
		
		Notify(ESteps.CompleteUpgrade, map);
	}	

	/// <summary>
	/// Read when the next matched step reports Ship_Repaired.
	/// </summary>
	public void Mark_ShipJustRepaired()
	{
		shipJustRepaired = true;
	}	

    #region string builder
	private string Calculate_HPPercent(){
        // Reports current HP divided by max HP as a string, with no scaling to 100.
        return string.Empty + InstanceManager.MyUserData.currentShip.currentHP / InstanceManager.MyUserData.currentShip.GetMaxHP();
	}

    private string Calculate_ShipRepaired() {
		return string.Empty + shipJustRepaired;
	}

    /// <summary>
    /// Lists installed rooms in roomsOrder order, not ship order, scanning ship rooms from index 1
    /// so the room at index 0 is never listed. It then pads with "empty" up to maxAttackRooms plus
    /// maxDefenseRooms. Example: rooms [x, laser, machinegun] with limits 2 and 2 give
    /// "machinegun,laser,empty,empty"; if the count already meets the limit, no padding is added.
    /// </summary>
    private string Calculate_ShipConfig() { //This function is specific for the FTUE. 
		int count = 0;
		string conf = string.Empty;

		for (int i = 0; i < roomsOrder.Length; i++) {
			for (int j = 1; j < InstanceManager.MyUserData.currentShip.rooms.Count; j++) {
				RoomData roomData = InstanceManager.MyUserData.currentShip.rooms[j];
				if (roomsOrder[i].Equals(roomData.definition.Get("Name"))) {
					if (conf.Length > 0) conf += ",";
					conf += roomsOrder[i];
					count++;
				}
			}
		}

		for (; count < InstanceManager.MyUserData.currentShip.maxAttackRooms + InstanceManager.MyUserData.currentShip.maxDefenseRooms; count++) {
			if (conf.Length > 0) conf += ",";
			conf += "empty";
		}

		return conf;
	}
	#endregion

	public void saveCurrentStepProgress()
	{		
		// The index is stored as its decimal string under the shared category.
		InstanceManager.MyUserData.FlagsData.SetFlag(FLAG_CATEGORY, "tutorialFunnelCurrentStep", string.Empty + waittingForStep, true);
	}

	private void loadCurrentStepProgress()
	{
		//Current step
		FlagsData flagData = InstanceManager.MyUserData.FlagsData;		
		// A negative stored value is clamped to 0, restarting the funnel from the first step.
		waittingForStep = Mathf.Max(0, flagData.GetFlagAsInt(FLAG_CATEGORY, "tutorialFunnelCurrentStep"));				
	}
}
