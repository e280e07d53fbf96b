/*
 * Routes events by EventName to registered listeners through one shared, lazily created instance.
 * Listeners register per name, either persistent or one-shot, and a listener appears at most once
 * per name. A dispatch sends either a bare name, in which case listeners receive a null event, or
 * a CustomEvent, which is routed by its type field. Each dispatch works on a snapshot, so
 * listeners added during callbacks wait for the next dispatch, and persistent listeners removed by
 * an earlier callback are skipped.
 */
using System.Collections.Generic;

public class EventManager
{
	public enum EventName
	{
		None, BattleSavedCommand, ChapterProgress, CheckMinimumQuality, CheckShipAchievements, CityUIGoToArena, 
		CityUIGoToHangar, CountdownFinished, DailyMissionsReseted, DemoStepDone, DismissWreck, DroneCommand, 
		DroneDamageImpact, EndFight, FirstNavigate, FlaresEvent, FleetExplorationCancelled, 
		FleetExplorationCompleted, FleetExplorationStart, GameObjectDestroyed, HangarBackFromEdit, 
		HangarBackFromTuning, HangarBackFromUpgrade, HangarEnd, HangarLeadUserToCity, HangarLockUI, 
		HangarRefreshRoomsInventory, HangarRefreshShipOptions, HangarRefreshShips, HangarShipBought, 
		HangarShipMoveEnd, HangarShipTouched, HangarShowUpgrade, HangarStart, HangarUnlockUI, HangarUpgradeShip, 
		HazardEvent, MissileCommand, MissionCancel, MissionInLogClicked, NetError, ObjectRequested, PauseAI, 
		PauseFight, PlunderFinished, PopupClosed, PopupOpen, PopupPlunderClosed, PrepareEncounter, PrepareWreck, 
		PvPBattleDisabled, PvPCannotConnect, ReadyForAFight, RealTimeNetFailure, RepairRoom, RepairSpecial, ResumeAI, 
		ResumeFight, RetreatFight, RoomActivated, RoomButtonSelected, RoomDestroyed, RoomPreActivated, 
		RoomsInventoryCategory, ShieldEvent, ShipBehaviourStart, ShipCrash, ShipDamageImpact, ShipRepaired, 
		ShipSlotLoaded, ShipSlotSelected, ShipStart, ShipStartCrashing, ShipsCollision, ShowTarget, SlotSelected, 
		SlotStart, SocialStatusUpdated, SpecialReplaced, SpeechAdvanceStep, SpeechClickOnOption, SpeechExitSequence, 
		SpeechExitSequenceDone, SpeechMissionStarted, StartFight, TravelerMovesBack, TuningItemLoaded, TutorialEvent, 
		UIButtonSceneEvent, UIDisableAllInput, UIDisableTop, UIEnableAllInput, UIEnableTop, UIFadeEvent, 
		UIHideBlurFadeCurtain, UIHideBlurFrom3DCurtain, UIHideProfileButton, UIHideShopButton, UIHideTop, 
		UIMinimumModeOff, UIMinimumModeOn, UINoButton, UIRegisterCamera, UIShowBlurFadeCurtain, UIShowBlurFrom3DCurtain, 
		UIShowProfileButton, UIShowShopButton, UIShowTop, UIUnregisterCamera, UIUpdateTop, UpdateCurrencies, 
		UpdateDangerLevel, UpdateHangarDefaultShipWhenFleetClosed, UserNameChanged, WorldMapClickOnEnterCity, 
		WorldMapClickOnNode, WorldMapDoubleClickOnNode, WorldMapGoToBattle, WorldMapGoToNode
	}

	/// <summary>
	/// One registration; once entries are dropped from the list at the start of the dispatch that
	/// delivers them.
	/// </summary>
	private class Entry
	{
		public EventListener listener;
		public bool once;
	}

	/// <summary>
	/// Created on first Instance access; IsValid checks for it without creating one.
	/// </summary>
	private static EventManager instance;
	private Dictionary<EventName, List<Entry>> listeners = new Dictionary<EventName, List<Entry>>();

	public static EventManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new EventManager();
			}
			return instance;
		}
	}

	public static bool IsValid()
	{
		return instance != null;
	}

	/// <summary>
	/// Registering the same listener again for a name does not duplicate it; only its once flag is
	/// replaced, so a persistent listener re-added with once true becomes one-shot.
	/// </summary>
	public void AddEventListener(EventName name, EventListener listener, bool once = false)
	{
		List<Entry> list;
		if (!listeners.TryGetValue(name, out list))
		{
			list = new List<Entry>();
			listeners[name] = list;
		}
		foreach (Entry e in list)
		{
			if (e.listener == listener)
			{
				e.once = once;
				return;
			}
		}
		list.Add(new Entry { listener = listener, once = once });
	}

	/// <summary>
	/// Removing a listener that is not registered, or using an unknown name, does nothing.
	/// </summary>
	public void RemoveEventListener(EventName name, EventListener listener)
	{
		List<Entry> list;
		if (listeners.TryGetValue(name, out list))
		{
			list.RemoveAll(e => e.listener == listener);
		}
	}

	/// <summary>
	/// Unregisters the listener from every event name; emptied lists stay in the dictionary.
	/// </summary>
	public void RemoveEventListeners(EventListener listener)
	{
		foreach (List<Entry> list in listeners.Values)
		{
			list.RemoveAll(e => e.listener == listener);
		}
	}

	/// <summary>
	/// Listeners receive null as the event, so they must tolerate a missing payload.
	/// </summary>
	public void DispatchEvent(EventName name)
	{
		Dispatch(name, null);
	}

	public void DispatchEvent(CustomEvent ev)
	{
		Dispatch(ev.type, ev);
	}

	private void Dispatch(EventName name, CustomEvent ev)
	{
		List<Entry> list;
		if (!listeners.TryGetValue(name, out list) || list.Count == 0)
		{
			return;
		}
		// Snapshot first, so callbacks may add or remove listeners without disturbing this loop.
		Entry[] copy = list.ToArray();
		// One-shot entries leave before any callback runs, so a re-entrant dispatch of the same
		// name cannot deliver them twice.
		list.RemoveAll(e => e.once);
		foreach (Entry e in copy)
		{
			// One-shot entries always fire from the snapshot; persistent ones fire only if still
			// registered, so if A's callback removes B, B is skipped this time.
			if (e.once || list.Contains(e))
			{
				e.listener.OnCustomEvent(name, ev);
			}
		}
	}
}
