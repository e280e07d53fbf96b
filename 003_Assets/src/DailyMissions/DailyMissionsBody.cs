/*
 * Drives the daily missions tab. It waits for the missions controller to have data, chooses a
 * display mode from the missions' states and the time left, and rebuilds a grid of mission rows
 * plus a footer with a description, a countdown and a renew button. Every mode change goes through
 * SetMode, which refreshes the whole view. While waitingForInfo is set, Update polls the
 * controller and shows a loading indicator; otherwise it watches the countdown and pending updates
 * to decide when to recompute the mode. Row widgets are pooled, so removed rows are deactivated
 * and queued for reuse, and a reset event from the EventManager puts the tab back into waiting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyMissionsBody : RankingsPopupTabBody, EventListener
{
	/// <summary>
	/// None and Reseting show no rows and no footer. The other modes differ in their footer texts,
	/// and only Expired shows the renew button.
	/// </summary>
	private enum EMode
	{
		None,
		Running,
		ExpiredPendingToCollect,
		Expired,
		Reseting,
		WaitingToCollect,
		WaitingNextDay
	}

	private bool waitingForInfo;

	private GameObject missionsGridParent;

	public UIGrid missionsGrid;

	public GameObject missionWidgetPrefab;

	private Queue<DailyMissionWidget> missionWidgetsCache;

	private List<DailyMissionWidget> missionWidgetsInGrid;

	private List<DailyMission> dailyMissionsSorted;

	public GameObject footer;

	public UILabel descriptionLabel;

	public UILabel timeDescriptionLabel;

	public UILabel timeLeftLabel;

	public GameObject renewButton;

	private EMode mode;

	public override void OnDestroy()
	{
		base.OnDestroy();
		missionsGrid = null;
		missionsGridParent = null;
		missionWidgetsCache = null;
		missionWidgetPrefab = null;
		footer = null;
		descriptionLabel = null;
		timeDescriptionLabel = null;
		timeLeftLabel = null;
		renewButton = null;
		missionWidgetsInGrid = null;
		dailyMissionsSorted = null;
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DailyMissionsReseted, this);
		}
	}

	private void Update()
	{
		// While waiting, the loading indicator stays on until the controller reports that its data
		// is ready.
		if (waitingForInfo)
		{
			if (InstanceManager.DailyMissionsController.IsInformationReady())
			{
				// After a reset, an empty controller status means the new missions have not
				// arrived yet. The popup-opened request is sent again and waiting continues.
				if (mode == EMode.Reseting && InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.empty)
				{
					SetMode(EMode.None);
					InstanceManager.DailyMissionsController.OnPopupOpened();
				}
				else
				{
					waitingForInfo = false;
					RefreshController();
					if (IsLoadingOn())
					{
						HideLoading();
					}
				}
			}
			else if (!IsLoadingOn())
			{
				ShowLoading();
			}
		}
		else
		{
			UpdateController();
		}
	}

	public override void Show(UIPanel _panelParent)
	{
		base.Show(_panelParent);
		// Listens for the reset event only while the tab is shown; Hide and OnDestroy remove the
		// listener.
		EventManager.Instance.AddEventListener(EventManager.EventName.DailyMissionsReseted, this);
		SetMode(EMode.None);
		waitingForInfo = true;
		InstanceManager.DailyMissionsController.OnPopupOpened();
	}

	public override void Hide()
	{
		base.Hide();
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DailyMissionsReseted, this);
		}
	}

	private void RefreshView()
	{
		RefreshMissionWidgets();
		RefreshFooter();
	}

	private void ClearView()
	{
		ClearFooter();
		ClearMissionWidgets();
	}

	private GameObject MissionGridParent
	{
		get
		{
			if (missionsGridParent == null && missionsGrid != null)
			{
				missionsGridParent = missionsGrid.gameObject;
			}
			return missionsGridParent;
		}
	}

	private void ClearMissionWidgets()
	{
		if (missionWidgetsInGrid != null)
		{
			// Always removes the first row until none remain, because each removal shifts the
			// remaining rows down.
			while (missionWidgetsInGrid.Count > 0)
			{
				ClearMissionWidgetByIndex(0);
			}
		}
	}

	private void ClearMissionWidgetByIndex(int _index)
	{
		if (missionWidgetsInGrid != null && _index < missionWidgetsInGrid.Count)
		{
			DailyMissionWidget dailyMissionWidget = missionWidgetsInGrid[_index];
			missionWidgetsInGrid.RemoveAt(_index);
			// The row is detached from the grid before pooling so the grid no longer lays it out.
			dailyMissionWidget.transform.parent = null;
			AddMissionWidgetToCache(dailyMissionWidget);
		}
	}

	private List<DailyMission> GetDailyMissionsSorted()
	{
		if (dailyMissionsSorted == null)
		{
			dailyMissionsSorted = new List<DailyMission>();
		}
		else
		{
			// The same list is reused on every refresh and refilled from the controller.
			dailyMissionsSorted.Clear();
		}
		List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
		if (dailyMissions != null)
		{
			for (int i = 0; i < dailyMissions.Count; i++)
			{
				dailyMissionsSorted.Add(dailyMissions[i]);
			}
			// Orders rows by ascending difficulty. List.Sort is not stable, so missions of equal
			// difficulty may swap places between refreshes.
			dailyMissionsSorted.Sort((DailyMission d1, DailyMission d2) => (d1.DifficultyAsInt <= d2.DifficultyAsInt) ? ((d1.DifficultyAsInt < d2.DifficultyAsInt) ? (-1) : 0) : 1);
		}
		return dailyMissionsSorted;
	}

	private void RefreshMissionWidgets()
	{
		if (mode == EMode.None || mode == EMode.Reseting)
		{
			ClearMissionWidgets();
			return;
		}
		List<DailyMission> dailyMissionsSorted = GetDailyMissionsSorted();
		if (dailyMissionsSorted == null)
		{
			return;
		}
		int count = dailyMissionsSorted.Count;
		bool hasExpired = HasExpired();
		// Existing rows are reused by index, and extra rows are cut from the end. For example, 5
		// rows and 3 missions remove the row at index 3 twice.
		int num = (missionWidgetsInGrid != null) ? missionWidgetsInGrid.Count : 0;
		if (num > count)
		{
			for (int num2 = count; num2 < num; num2++)
			{
				ClearMissionWidgetByIndex(count);
			}
		}
		for (int num3 = 0; num3 < count; num3++)
		{
			// A null mission gets no Setup call at its index.
			if (dailyMissionsSorted[num3] == null)
			{
				continue;
			}
			DailyMissionWidget dailyMissionWidget;
			if (num3 < num)
			{
				dailyMissionWidget = missionWidgetsInGrid[num3];
			}
			else
			{
				dailyMissionWidget = GetMissionWidget();
				GameObject gameObject = dailyMissionWidget.gameObject;
				// New rows are named after their index and parented to the grid.
				gameObject.name = "DailyMissionWidget_" + num3;
				NGUITools.SetParentToChild(MissionGridParent, gameObject);
				if (missionWidgetsInGrid == null)
				{
					missionWidgetsInGrid = new List<DailyMissionWidget>();
				}
				missionWidgetsInGrid.Add(dailyMissionWidget);
			}
			dailyMissionWidget.Setup(panelParent, dailyMissionsSorted[num3], hasExpired, OnDailyMissionClicked);
		}
		if (missionsGrid != null)
		{
			// Asks the grid to lay out its children again on its next update.
			missionsGrid.repositionNow = true;
		}
	}

	private void OnDailyMissionClicked(string _sku)
	{
		// Marks the mission as rewarded in the controller and recomputes the mode, which redraws
		// both the rows and the footer.
		InstanceManager.DailyMissionsController.OnDailyMissionRewarded(_sku);
		RefreshController();
	}

	private DailyMissionWidget GetMissionWidget()
	{
		DailyMissionWidget dailyMissionWidget = null;
		if (missionWidgetsCache != null && missionWidgetsCache.Count > 0)
		{
			// A pooled widget is reactivated; when the pool is empty, a new row is instantiated
			// from the prefab.
			dailyMissionWidget = missionWidgetsCache.Dequeue();
			if (dailyMissionWidget != null)
			{
				NGUITools.SetActiveSelf(dailyMissionWidget.gameObject, state: true);
			}
		}
		else
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(missionWidgetPrefab) as GameObject;
			if (gameObject != null)
			{
				dailyMissionWidget = gameObject.GetComponent<DailyMissionWidget>();
			}
		}
		return dailyMissionWidget;
	}

	private void AddMissionWidgetToCache(DailyMissionWidget _value)
	{
		if (_value != null)
		{
			NGUITools.SetActiveSelf(_value.gameObject, state: false);
		}
		if (missionWidgetsCache == null)
		{
			missionWidgetsCache = new Queue<DailyMissionWidget>();
		}
		// The Contains check keeps a widget from being queued twice.
		if (!missionWidgetsCache.Contains(_value))
		{
			missionWidgetsCache.Enqueue(_value);
		}
	}

	private void ClearFooter()
	{
		if (footer != null)
		{
			NGUITools.SetActiveSelf(footer, state: false);
		}
	}

	private void RefreshFooter()
	{
		if (mode == EMode.None || mode == EMode.Reseting)
		{
			ClearFooter();
			return;
		}
		if (footer != null)
		{
			NGUITools.SetActiveSelf(footer, state: true);
		}
		RefreshDescriptionInFooter();
		RefreshTimeDescriptionInFooter();
		RefreshTimeLeftInFooter();
		RefreshRenewButton();
	}

	private void RefreshDescriptionInFooter()
	{
		switch (mode)
		{
		case EMode.Running:
			descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC";
			break;
		case EMode.ExpiredPendingToCollect:
			descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC2";
			break;
		case EMode.Expired:
			descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC3";
			break;
		case EMode.WaitingNextDay:
			descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC3";
			break;
		case EMode.WaitingToCollect:
			descriptionLabel.Tid = "TID_DAILY_MISSION_TAB_DESC2";
			break;
		}
	}

	private void RefreshTimeDescriptionInFooter()
	{
		switch (mode)
		{
		case EMode.Expired:
		case EMode.ExpiredPendingToCollect:
			timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER_OUT";
			break;
		case EMode.Running:
		case EMode.WaitingToCollect:
			timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER";
			break;
		case EMode.WaitingNextDay:
			timeDescriptionLabel.Tid = "TID_DAILY_MISSION_TAB_TIMER2";
			break;
		}
	}

	private void RefreshTimeLeftInFooter()
	{
		timeLeftLabel.SetText(MyUtils.formatTime((float)GetTimeLeft(), 3));
	}

	private void RefreshRenewButton()
	{
		if (renewButton != null)
		{
			// Renew is offered only when time is up and nothing is left to collect.
			NGUITools.SetActiveSelf(renewButton, mode == EMode.Expired);
		}
	}

	public void OnRenewButton()
	{
		// Clears the view and waits for new data, then sends a network action and asks the
		// controller to renew the missions.
		SetMode(EMode.None);
		waitingForInfo = true;
		InstanceManager.RequestNetwork.DebugAction("debug/daily/create-onRenewButton", null);
		InstanceManager.DailyMissionsController.OnRenovateDailyMissions();
	}

	private double GetTimeLeft()
	{
		double timeLeft = InstanceManager.DailyMissionsController.GetTimeLeft();
		// Negative time left is clamped to zero, so HasExpired is true from the moment the
		// countdown reaches zero.
		if (timeLeft < 0.0)
		{
			timeLeft = 0.0;
		}
		return timeLeft;
	}

	private bool HasExpired()
	{
		return GetTimeLeft() <= 0.0;
	}

	private bool IsThereAnyDailyMissionPendingToBeCollected()
	{
		bool result = false;
		List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
		if (dailyMissions != null)
		{
			// Stops at the first completed mission.
			for (int i = 0; i < dailyMissions.Count && !result; i++)
			{
				result = (dailyMissions[i].state == DailyMission.EState.completed);
			}
		}
		return result;
	}

	private bool IsThereAMissionRunning()
	{
		bool result = false;
		List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
		if (dailyMissions != null)
		{
			for (int i = 0; i < dailyMissions.Count && !result; i++)
			{
				result = (dailyMissions[i].state == DailyMission.EState.running);
			}
		}
		return result;
	}

	private bool AreAllMissionsCollected()
	{
		// Starts true, so a null or empty list counts as all collected.
		bool result = true;
		List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
		if (dailyMissions != null)
		{
			for (int i = 0; i < dailyMissions.Count && result; i++)
			{
				if (dailyMissions[i].state != DailyMission.EState.rewarded)
				{
					result = false;
				}
			}
		}
		return result;
	}

	private void RefreshController()
	{
		EMode _value = EMode.None;
		List<DailyMission> dailyMissions = InstanceManager.DailyMissionsController.GetDailyMissions();
		// No missions gives None. With time left, any running mission gives Running, all missions
		// rewarded gives WaitingNextDay, and anything else gives WaitingToCollect. With time out,
		// any completed mission gives ExpiredPendingToCollect; otherwise the mode is Expired.
		if (dailyMissions != null && dailyMissions.Count > 0)
		{
			if (GetTimeLeft() > 0.0)
			{
				if (IsThereAMissionRunning())
				{
					_value = EMode.Running;
				}
				else if (AreAllMissionsCollected())
				{
					_value = EMode.WaitingNextDay;
				}
				else
				{
					_value = EMode.WaitingToCollect;
				}
			}
			else if (IsThereAnyDailyMissionPendingToBeCollected())
			{
				_value = EMode.ExpiredPendingToCollect;
			}
			else
			{
				_value = EMode.Expired;
			}
		}
		SetMode(_value);
		// Tells the controller that the view now reflects its data.
		InstanceManager.DailyMissionsController.NotifyUserIsUpToDate();
	}

	private void UpdateController()
	{
		// Only modes with a live countdown are polled. The expired modes change only through a
		// collect click, the renew button or a reset event.
		if (mode == EMode.Running || mode == EMode.WaitingNextDay || mode == EMode.WaitingToCollect)
		{
			double timeLeft = GetTimeLeft();
			// Recomputes the mode when the countdown reaches zero or the controller has an update
			// pending; otherwise only the timer text changes.
			if (timeLeft <= 0.0)
			{
				RefreshController();
			}
			else if (InstanceManager.DailyMissionsController.IsThereAnyUpdatePending)
			{
				RefreshController();
			}
			else
			{
				RefreshTimeLeftInFooter();
			}
		}
	}

	private void SetMode(EMode _value)
	{
		// The view is rebuilt even when the mode is unchanged.
		mode = _value;
		RefreshView();
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.DailyMissionsReseted:
			// A reset clears the rows and footer and sends Update back to polling.
			SetMode(EMode.Reseting);
			waitingForInfo = true;
			break;
		}
	}
}
