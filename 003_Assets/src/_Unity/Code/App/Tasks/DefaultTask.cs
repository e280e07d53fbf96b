/*
 * Holds one command with its arguments, runs it when performed, and reports completion either at
 * once or after waiting. Each Setup method resets the task, then stores a command key and boxed
 * arguments in a dictionary. ExtendedPerform reads the arguments back by key, then either acts and
 * finishes, or sets up a wait. A wait ends in one of three ways: an event arriving in
 * OnCustomEvent, a condition polled from Update, or a two-state popup sequence driven by Update
 * and SetState. A Setup call must precede performing, since with the command cleared to None
 * ExtendedPerform does nothing and finishes immediately.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefaultTask : Task, EventListener {
	/// <summary>
	/// States used only by the OpenPopup command. Entering OPENING shows the tutorial curtain and
	/// locks the UI; entering OPENED releases both and enqueues the popup.
	/// </summary>
	private const int STATE_OPEN_POPUP_OPENING = 0;
	private const int STATE_OPEN_POPUP_OPENED = 1;

	private enum ECmdKey {
		None,
		Battle,
		DispatchEvent,
		DispatchCustomEvent,
		AcceptMainMission,
		CompleteMission,
		MoveShipInHangar,
		WaitForEvent,
		PerformTransaction,
		PlayTutorial,
		WaitForBlurCurtainToBeOff,
		PerformMissionReward,
		OpenPopup,
		NotifyStepToTutorialFunnel,
		NoRoomsShopTutorial,
		ExecuteMethod
	}

	private enum EParamKey {
		None,
		ShipSku,
		AiSku,
		EventCmd,
		MissionId,
		Mission,
		Ship,
		Transaction,
		TutorialType,
		WaitForClose,
		Popup,
		TutorialFunnelStep,
		Method
	}

	private ECmdKey						cmd					= ECmdKey.None;
	/// <summary>
	/// Arguments of the current command, keyed by EParamKey; null until the first AddParam after
	/// Clear. Values are boxed, so each GetParamAs helper must cast back to the exact type the
	/// matching Setup method stored.
	/// </summary>
	private Dictionary<EParamKey, object> parameters;

	/// <summary>
	/// -1 means no OpenPopup state yet, so the first SetState(OPENING) has no previous state to
	/// leave; Clear does not reset it.
	/// </summary>
	private int state = -1;

	static SpeechExitSequence exitSequenceEvent;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public DefaultTask() : base() {}

	/// <summary>
	/// Every Setup method calls this first, so a task carries exactly one command and no arguments
	/// from a previous command survive.
	/// </summary>
	public override void Clear() {
		base.Clear();

		cmd = ECmdKey.None;
		parameters = null;
	}

	private void SetCmd(ECmdKey _value) {
		cmd = _value;
	}

	// -----------------------------------------------
	public delegate void MethodToExecute();

	// -----------------------------------------------
	// Public SETUP methods
	// -----------------------------------------------
	public void SetupBattle(string _shipSku, string _aiSku) {
		Clear();

		SetCmd(ECmdKey.Battle);
		AddParam(EParamKey.ShipSku, _shipSku);
		AddParam(EParamKey.AiSku, _aiSku);
	}

	public void SetupDispatchEvent(EventManager.EventName _eventCmd) {
		Clear();

		SetCmd(ECmdKey.DispatchEvent);
		AddParam(EParamKey.EventCmd, _eventCmd);
	}

	public void SetupDispatchCustomEvent(CustomEvent _event) {
		Clear();

		SetCmd(ECmdKey.DispatchCustomEvent);
		AddParam(EParamKey.EventCmd, _event);
	}

	public void SetupAcceptMainMission(long _missionId) {
		Clear();

		SetCmd(ECmdKey.AcceptMainMission);
		AddParam(EParamKey.MissionId, _missionId);
	}

	public void SetupCompleteMission(long _missionId) {
		Clear();

		SetCmd(ECmdKey.CompleteMission);
		AddParam(EParamKey.MissionId, _missionId);
	}

	public void SetupPerformMissionReward(Mission _mission) {
		Clear();

		SetCmd(ECmdKey.PerformMissionReward);
		AddParam(EParamKey.Mission, _mission);
	}

	public void SetupMoveShipInHangar(ShipData _ship) {
		Clear();

		SetCmd(ECmdKey.MoveShipInHangar);
		AddParam(EParamKey.Ship, _ship);
	}

	public void SetupWaitForEvent(EventManager.EventName _eventCmd) {
		Clear();

		SetCmd(ECmdKey.WaitForEvent);
		AddParam(EParamKey.EventCmd, _eventCmd);
	}

	public void SetupPerformTransaction(Transaction _value) {
		Clear();

		SetCmd(ECmdKey.PerformTransaction);
		AddParam(EParamKey.Transaction, _value);		
	}

	public void SetupPlayTutorial(FlowManager.ETutorialType _value) {
		Clear();

		SetCmd(ECmdKey.PlayTutorial);
		AddParam(EParamKey.TutorialType, _value);		
	}

	public void SetupWaitForBlurCurtainToBeOff() {
		Clear();

		SetCmd(ECmdKey.WaitForBlurCurtainToBeOff);
	}

	public void SetupOpenPopup(Popup popup, bool waitForClose) {
		Clear();

		SetCmd(ECmdKey.OpenPopup);
		AddParam(EParamKey.Popup, popup);
		AddParam(EParamKey.WaitForClose, waitForClose);
	}

	public void SetupNotifyStepToTutorialFunnel(TutorialFunnel.ESteps _step) {
		Clear();

		SetCmd(ECmdKey.NotifyStepToTutorialFunnel);
		AddParam(EParamKey.TutorialFunnelStep, _step);
	}

	public void SetupNoRoomsTutorialTask() {
		Clear();

		SetCmd(ECmdKey.NoRoomsShopTutorial);
	}

	/// <summary>
	/// The delegate runs synchronously inside ExtendedPerform and the task finishes right after it
	/// returns; a null delegate is skipped and the task still finishes.
	/// </summary>
	public void SetupMethodWithoutParamsTask(MethodToExecute method) {
		Clear();

		SetCmd(ECmdKey.ExecuteMethod);
		AddParam(EParamKey.Method, method);
	}

	// -----------------------------------------------
	// Helpers
	// -----------------------------------------------
	private void AddParam(EParamKey _key, object _value) {
		// Created lazily, so commands without arguments (WaitForBlurCurtainToBeOff,
		// NoRoomsShopTutorial) leave parameters null.
		if (parameters == null) {
			parameters = new Dictionary<EParamKey, object>();
		}
		
		// Overwrites an existing key instead of letting Dictionary.Add throw on a duplicate.
		if (parameters.ContainsKey(_key)) {
			parameters[_key] = _value;
		} else {
			parameters.Add(_key, _value);
		}		
	}

	/// <summary>
	/// Returns null both for a missing key and for a stored null value, so callers treat the two
	/// the same way, as missing.
	/// </summary>
	private object GetParam(EParamKey _key) {
		object ret = null;

		if (parameters != null && parameters.ContainsKey(_key)) {
			ret = parameters[_key];
		}

		return ret;
	}

	/// <summary>
	/// Unboxing needs the object to be exactly a boxed long, which the long-typed Setup methods
	/// guarantee; a boxed int here would throw InvalidCastException. Null maps to -1.
	/// </summary>
	private long GetParamAsLong(object _param) {
		return (_param != null) ? (long)_param : -1;
	}

	private int GetParamAsInt(object _param) {
		return (_param != null) ? (int)_param : -1;
	}

	private EventManager.EventName GetParamAsEventName(object _param) {
		return (_param != null) ? (EventManager.EventName)_param : EventManager.EventName.None;
	}

	private string GetParamAsString(object _param) {
		return (_param != null) ? (string)_param : null;
	}

	private CustomEvent GetParamAsCustomEvent(object _param) {
		return (_param != null) ? (CustomEvent)_param : null;
	}

	private ShipData GetParamAsShip(object _param) {
		return (_param != null) ? (ShipData)_param : null;
	}

	private Transaction GetParamAsTransaction(object _param) {
		return (_param != null) ? (Transaction)_param : null;
	}

	private bool GetParamAsBool(object _param) {
		return (_param != null) ? (bool)_param : false;
	}

	private FlowManager.ETutorialType GetParamAsETutorialType(object _param) {
		return (_param != null) ? (FlowManager.ETutorialType)_param : FlowManager.ETutorialType.None;
	}

	private Mission GetParamAsMission(object _param) {
		return (_param != null) ? (Mission)_param : null;
	}

	private Popup GetParamAsPopup(object _param) {
		return (_param != null) ? (Popup)_param : null;
	}

	private TutorialFunnel.ESteps GetParamAsTutorialFunnelStep(object _param) {
		return (_param != null) ? (TutorialFunnel.ESteps)_param : TutorialFunnel.ESteps.None;
	}

	private MethodToExecute GetParamAsMethod(object _param) {
		return (_param != null) ? (MethodToExecute)_param : null;
	}

	//------------------------------------------------------------------//
	// TASK METHODS														//
	//------------------------------------------------------------------//
	protected override void ExtendedPerform() {
		// True means the command finishes within this call; commands that wait set it false and
		// finish later from OnCustomEvent or Update.
		bool done = true;

		switch(cmd) {
			case ECmdKey.DispatchEvent: {
				EParamKey paramKey	= EParamKey.EventCmd;
				object param		= GetParam(paramKey);
				if (param != null) {
					EventManager.EventName eventName = GetParamAsEventName(param);
					EventManager.Instance.DispatchEvent(eventName);
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			// Shares the EventCmd key with DispatchEvent and WaitForEvent but holds a CustomEvent
			// instead of an EventName, so the cast is valid only because cmd tells which Setup
			// stored it.
			case ECmdKey.DispatchCustomEvent: {
				EParamKey paramKey	= EParamKey.EventCmd;
				object param		= GetParam(paramKey);
				if (param != null) {
					CustomEvent ev = GetParamAsCustomEvent(param);
					EventManager.Instance.DispatchEvent(ev);
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			case ECmdKey.Battle: {
				// Get parameters to launch the event
				EParamKey shipSkuKey	= EParamKey.ShipSku;
				EParamKey aiSkuKey	= EParamKey.AiSku;

				object paramShip = GetParam(shipSkuKey);
				if (paramShip != null) {
					string shipSku = GetParamAsString(paramShip);

					object paramAi = GetParam(aiSkuKey);
					if (paramAi != null) {
						string aiSku = GetParamAsString(paramAi);

						// Dispatch the event!
						WorldMapGoToBattle ev = new WorldMapGoToBattle();
						ev.shipSku	= shipSku;
						ev.aiSku	= aiSku;
						EventManager.Instance.DispatchEvent(ev);
					} else {
						LogErrorParamKeyNotFound(aiSkuKey);
					}
				} else {
					LogErrorParamKeyNotFound(shipSkuKey);
				}
			} break;

			case ECmdKey.AcceptMainMission: {
				EParamKey paramKey	= EParamKey.MissionId;
				object param		= GetParam(paramKey);
				// Unlike most branches, a missing mission id is not logged; the task just
				// finishes.
				if (param != null) {
					long missionId = GetParamAsLong(param);
					InstanceManager.MyUserData.missionData.AcceptMainMission(missionId);
				}
			} break;

			case ECmdKey.CompleteMission: {
				EParamKey paramKey	= EParamKey.MissionId;
				object param		= GetParam(paramKey);
				if (param != null) {
					long missionId = GetParamAsLong(param);
					InstanceManager.MyUserData.missionData.CompleteMission(missionId);
				}
			} break;

			case ECmdKey.PerformMissionReward: {
				EParamKey paramKey	= EParamKey.Mission;
				object param		= GetParam(paramKey);
				if (param != null) {
					var mission = GetParamAsMission(param);

					// Avoid double rewarding the user!
					if (!mission.HasRewardTransactionBeenPerformed()) {
						var resTransaction = mission.GetRewardAccordingToResultTransaction();

						if (resTransaction != null) {
							// Only Main and Side missions tag the transaction for metrics; other
							// mission types still get the reward below, without these
							// notifications.
							switch (mission.Type)
							{
							case Mission.EType.Main:
								resTransaction.Metrics_NotifyReward(MetricsManager.ERewardType.main_mission);
								resTransaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.mm_reward);
								break;
							case Mission.EType.Side:
								resTransaction.Metrics_NotifyReward(MetricsManager.ERewardType.side_mission);
								resTransaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.sm_reward);
								break;
							}
						}
						// Runs even when the result transaction is null; the check above keeps it
						// to a single performance per mission.
						mission.PerformRewardTransaction();
					}
				}
			} break;

			case ECmdKey.MoveShipInHangar: {
				// The listener is added before ShipSlotSelected is dispatched, so the task is
				// already listening if the move ends while that dispatch is still running.
				// HangarShipMoveEnd falls into OnCustomEvent's default case and completes the task
				// on arrival.
				EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipMoveEnd, this, true);
				done = false;

				EParamKey paramKey	= EParamKey.Ship;
				// A missing ship is not logged; the event goes out with a null ship.
				object param		= GetParam(paramKey);
				ShipData ship		= GetParamAsShip(param);

				ShipSlotSelected ev	= new ShipSlotSelected();
				ev.ship = ship;
				ev.setShipToUserData = false;
				EventManager.Instance.DispatchEvent(ev);
			} break;

			case ECmdKey.WaitForEvent: {
				EParamKey paramKey	= EParamKey.EventCmd;
				object param		= GetParam(paramKey);
				if (param != null) {
					EventManager.EventName evType = GetParamAsEventName(param);

					// OnCustomEvent's default case completes the task on arrival, unless evType is
					// TutorialEvent or PopupClosed, which go through those cases' own checks
					// instead.
					EventManager.Instance.AddEventListener(evType, this, true);
					done = false;
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			case ECmdKey.PerformTransaction: {
				EParamKey paramKey		= EParamKey.Transaction;
				object param			= GetParam(paramKey);
				if (param != null) {
					Transaction transaction = GetParamAsTransaction(param);
					transaction.Perform(true);
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			case ECmdKey.PlayTutorial: {
				EParamKey paramKey		= EParamKey.TutorialType;
				object param			= GetParam(paramKey);
				if (param != null) {
					FlowManager.ETutorialType tutorialType = GetParamAsETutorialType(param);

					// Starts the tutorial by event, then waits for TutorialEvent; OnCustomEvent
					// ignores every TutorialEvent except a Finish for this same tutorial type.
					TutorialEvent ev	= UISceneController.GetTutorialEvent();
					ev.Setup(TutorialEvent.EAction.Start, tutorialType);
					EventManager.Instance.DispatchEvent(ev);
					done = false;

					EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this, true);
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			// Completes from Update once BlurFrom3DCurtainIsOn reads false.
			case ECmdKey.WaitForBlurCurtainToBeOff: {
				done = false;
			} break;

			// Update then moves the state to OPENED, which opens the popup.
			case ECmdKey.OpenPopup: {
				done = false;
				SetState(STATE_OPEN_POPUP_OPENING);
			} break;

			case ECmdKey.NotifyStepToTutorialFunnel: {
				EParamKey paramKey		= EParamKey.TutorialFunnelStep;
				object param			= GetParam(paramKey);
				if (param != null) {
					TutorialFunnel.ESteps step = GetParamAsTutorialFunnelStep(param);
					InstanceManager.MetricsManager.tutorialFunnel.Notify(step);
				} else {
					LogErrorParamKeyNotFound(paramKey);
				}
			} break;

			case ECmdKey.NoRoomsShopTutorial: {
				// Reports four funnel steps in order, then starts and finishes TeachShop back to
				// back without waiting for any tutorial event, so the task completes in this call.
				var tutorialFunnel = InstanceManager.MetricsManager.tutorialFunnel;
				tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickSpeechOption);
				tutorialFunnel.Notify(TutorialFunnel.ESteps.OpenShop);
				tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickInfoBuyRoom);
				tutorialFunnel.Notify(TutorialFunnel.ESteps.BuyRoom);

				FlowManager.ETutorialType tutType = FlowManager.ETutorialType.TeachShop;
				InstanceManager.FlowManager.StartTutorial(tutType);
				InstanceManager.FlowManager.FinishTutorial(tutType);

				EventManager.Instance.DispatchEvent(EventManager.EventName.UIUpdateTop);
			} break;

			case ECmdKey.ExecuteMethod: {
				EParamKey methodKey = EParamKey.Method;
				object paramMethod = GetParam(methodKey);
				MethodToExecute method = GetParamAsMethod(paramMethod);
				if (method != null) {
					method();
				}
			} break;
		}

		if (done) {
			NotifyTaskIsDone();
		}
	}

	/// <summary>
	/// Only logs; the calling branch leaves done true, so the task still completes.
	/// </summary>
	private void LogErrorParamKeyNotFound(EParamKey _key) {
		Debug.LogError(_key + " not found among the parameters");		
	}
	
	//------------------------------------------------------------------//
	// EventListener													//
	//------------------------------------------------------------------//
	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
		// Starts true, so any event not handled below, such as HangarShipMoveEnd or a WaitForEvent
		// type, completes the task on arrival.
		bool done = true;

		switch(_type) {
			case EventManager.EventName.TutorialEvent: {
				done = false;

				TutorialEvent ev = _ev as TutorialEvent;
				// Example: while waiting on TeachShop, a Start event or a Finish for another
				// tutorial leaves done false and re-registers; only a Finish carrying TeachShop
				// completes the task.
				if (ev.action == TutorialEvent.EAction.Finish) {
					EParamKey paramKey		= EParamKey.TutorialType;
					object param			= GetParam(paramKey);
					if (param != null) {
						FlowManager.ETutorialType tutorialType = GetParamAsETutorialType(param);
						if (ev.tutorialType == tutorialType) {
							done = true;
						}
					}
				}

				if (!done) {
					EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this, true);						
				}
			} break;

			case EventManager.EventName.PopupClosed: {
				done = false;

				EParamKey paramKey		= EParamKey.Popup;
				object param			= GetParam(paramKey);
				// The closed popup must be the instance passed to SetupOpenPopup, compared with
				// ==; closing any other popup re-registers and keeps waiting. The cast assumes
				// every PopupClosed event is a PopupEvent.
				if (param != null && GetParamAsPopup(param) == ((PopupEvent)_ev).popup) {
					done = true;
				}

				if (!done) {
					EventManager.Instance.AddEventListener(EventManager.EventName.PopupClosed, this, true);
				}
			} break;

			default:
			{}
			break;
		} 

		if (done) {
			NotifyTaskIsDone();
		}
	}
	
	//------------------------------------------------------------------//
	// UPDATE METHODS													//
	//------------------------------------------------------------------//
	public override void Update() {
		base.Update();

		// Only these two commands need per-frame work; every other command finishes in
		// ExtendedPerform or through events.
		switch (cmd)
		{
		case ECmdKey.WaitForBlurCurtainToBeOff:
			if (!UISceneController.Instance.BlurFrom3DCurtainIsOn) {
				NotifyTaskIsDone();
			}
			break;

		case ECmdKey.OpenPopup:
			OpenPopupUpdate();
			break;
		}
	}

	//------------------------------------------------------------------//
	// STATE MACHINE													//
	//------------------------------------------------------------------//

	private void SetState(int _value) {
		// The old state is kept so the per-command handler can run the leave actions for it before
		// the enter actions for the new one.
		int prevState = state;
		state = _value;

		switch (cmd) {
		case ECmdKey.OpenPopup:
			OpenPopupSetState(prevState, state);
			break;
		}
	}

	//-------------------------------------------
	//	OPEN POPUP
	//-------------------------------------------
	private void OpenPopupSetState(int _prevState, int _state) {
		// Leaving OPENING undoes what entering it did: unlock the UI, then hide the curtain.
		switch (_prevState) {
		case STATE_OPEN_POPUP_OPENING:
			UISceneController.Instance.UnlockUI();
			UISceneController.Instance.HideTutorialCurtain();
			break;
		}

		switch (_state) {
		case STATE_OPEN_POPUP_OPENING:
			UISceneController.Instance.ShowTutorialCurtain();
			UISceneController.Instance.LockUI();
			break;

		case STATE_OPEN_POPUP_OPENED:
			{
				// Open the popup!
				var done = true;
				var paramKey = EParamKey.Popup;
				object param = GetParam (paramKey);
				if (param != null) {
					InstanceManager.PopupManager.EnqueuePopup (GetParamAsPopup (param));

					var popupCloseKey = EParamKey.WaitForClose;
					object popupCloseParam = GetParam (popupCloseKey);
					if (popupCloseParam != null && GetParamAsBool (popupCloseParam)) {
						done = false;
						EventManager.Instance.AddEventListener (EventManager.EventName.PopupClosed, this, true);
					}

					// With WaitForClose false the task finishes as soon as the popup is queued;
					// with true it finishes from OnCustomEvent when that popup closes.
					if (done) {
						NotifyTaskIsDone ();
					}
				} else {
					LogErrorParamKeyNotFound (paramKey);
				}
			}
			break;
		}
	}

	private void OpenPopupUpdate() {
		// Example: OPENING is entered in ExtendedPerform. The first Update where TimeSinceStarted
		// reads 1f or more moves to OPENED, which unlocks the UI and enqueues the popup. No other
		// state does anything here.
		switch (state) {
		case STATE_OPEN_POPUP_OPENING:
			if (UISceneController.Instance.TimeSinceStarted >= 1f) {
				SetState (STATE_OPEN_POPUP_OPENED);
			}
			break;
		}
	}
}
