/*
 * Manages a mission log panel that lists missions as rows under a UIGrid and slides in and out
 * from the left. Each added mission gets a new row instantiated under tableLog and is appended to
 * both missions and missionInfoViews. Id lookups search missions, and the resulting index is then
 * used on the views and on the grid's children, so all three must stay in the same order.
 * DoToggleMissionLog starts a TweenPosition and sets a Going state, and Update settles Visible or
 * Hidden once the tween component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionsLog : UIMonoBehaviour
{
	#region Public constants
	/// <summary>
	/// This is the distance in local units that Root moves left when the panel hides; with an
	/// initial x of 0 the hidden x is -320.
	/// </summary>
	public const float panelWidth = 320f;
	#endregion

	#region Static constants
	const float panelHideSecs = 0.2f;
	#endregion

	#region Enums
	enum MissionsLogPanelState
	{
		Visible = 0,
		Hidden,
		GoingOut,
		GoingIn
	}
	#endregion
	
	#region Private variables
	/// <summary>
	/// This is set at the end of Start; before that, Show and Hide only record the wanted state in
	/// panelStateOnStart.
	/// </summary>
	private bool started = false;
	
	private List<Mission> missions;
	private MissionsLogPanelState panelState = MissionsLogPanelState.Visible;
	MissionsLogPanelState panelStateOnStart = MissionsLogPanelState.Visible;
	/// <summary>
	/// Zero means not captured yet; Start reads Root's local position once, and both tween targets
	/// derive from it.
	/// </summary>
	Vector3 rootPanelInitialPosition = Vector3.zero;
	#endregion

	#region Public variables
	public GameObject Root;
	public GameObject toggleButton;
	public ChapterInfoView chapterInfoView;
	public BoxCollider boxCollider;
	Vector3 boxColliderOrigPosition;
	public BoxCollider toggleButtonBoxCollider;
	#endregion

	private EventDelegate.Callback onToggleDelegate;

	public GameObject mainMissionInfoPrefab;
	public GameObject sideMissionInfoPrefab;
	public UIGrid tableLog;
	/// <summary>
	/// This is an index into missions and missionInfoViews, or -1 when nothing is selected.
	/// </summary>
	private int selectedMissionIndex = -1;

	private List<MissionInfoInLogView> missionInfoViews;
	
	#region Unity interface
	private void Awake ()
	{
		// Ui starts enabled
		UiIsEnabled = true;
		// Save the original pos of the box collider
		if (boxCollider != null)
		{
			boxColliderOrigPosition = boxCollider.center;
		}

		Clear ();
		panelState = MissionsLogPanelState.Visible;
		started = false;
	}
	
	private void Start ()
	{
		if (rootPanelInitialPosition == Vector3.zero)
			rootPanelInitialPosition = Root.transform.localPosition;
		
		// If Hide ran before Start, the wanted state is Hidden while panelState is still Visible,
		// so the panel is sent out with a zero-length tween; Update later turns GoingOut into
		// Hidden.
		if (panelStateOnStart != panelState)
			DoToggleMissionLog(false);
		
		started = true;
	}
	
	/// <summary>
	//Destructor
	/// </summary>
	protected override void ExtendedOnDestroy()
	{
		Root = null;
		toggleButton = null;
		mainMissionInfoPrefab = null;
		sideMissionInfoPrefab = null;
		tableLog = null;
		missionInfoViews = null;
		boxCollider = null;
		toggleButtonBoxCollider = null;
	}
	#endregion

	#region Private properties
	// Whether the Ui is enabled or not
	bool UiIsEnabled
	{
		get;
		set;
	}
	#endregion

	#region Unity interface

	void OnDisable()
	{
		// Update does not run while the object is disabled, so a slide in progress is settled to
		// the state it was heading for.
		switch (panelState)
		{
		case MissionsLogPanelState.GoingIn:
			SetPanelState (MissionsLogPanelState.Visible);
			break;
		case MissionsLogPanelState.GoingOut:
			SetPanelState (MissionsLogPanelState.Hidden);
			break;
		}
	}
	#endregion

	#region Public interface
	public void EnableUi ()
	{
		UiIsEnabled = true;

		// Restore position of the box collider (used to block any kind of click outside the panel)
		if (boxCollider != null)
		{
			boxCollider.center = boxColliderOrigPosition;
		}
		// Enable the button
		if (toggleButtonBoxCollider != null)
		{
			toggleButtonBoxCollider.enabled = true;
		}
	}
	public void DisableUi ()
	{
		UiIsEnabled = false;

		// Move down the collider
		if (boxCollider != null)
		{
			Vector3 downPos = boxColliderOrigPosition;
			downPos.z = -15;
			boxCollider.center = downPos;
		}
		// Disable the button
		if (toggleButtonBoxCollider != null)
		{
			toggleButtonBoxCollider.enabled = false;
		}
	}

	public void Setup(EventDelegate.Callback _onToggleDelegate)
	{
		// ToggleMissionLog invokes this callback before each toggle attempt.
		onToggleDelegate = _onToggleDelegate;
	}

	/// <summary>
	/// Only the resting states touch the tween and the toggle button; Going states just store the
	/// value. Callers reach this only from a Going state, which only DoToggleMissionLog sets after
	/// making sure Root has a TweenPosition.
	/// </summary>
	private void SetPanelState(MissionsLogPanelState value)
	{
		panelState = value;
		
		TweenPosition twp = Root.GetComponent<TweenPosition>();
		switch (panelState)
		{
		case MissionsLogPanelState.Hidden:
			twp.tweenFactor = 1f;
			
			// The toggle button's "open" child shows while hidden and its "close" child while
			// visible; missing children are skipped.
			if (toggleButton != null)
			{
				Transform button = toggleButton.transform.FindChild("open");
				if (button != null) 
					button.gameObject.SetActive(true);
				
				button = toggleButton.transform.FindChild("close");
				if (button != null) 
					button.gameObject.SetActive(false);
			}
			break;
			
		case MissionsLogPanelState.Visible:
			twp.tweenFactor = 1f;
			
			if (toggleButton != null)
			{
				Transform button = toggleButton.transform.FindChild("open");
				if (button != null) 
					button.gameObject.SetActive(false);
				
				button = toggleButton.transform.FindChild("close");
				if (button != null) 
					button.gameObject.SetActive(true);
			}
			break;
		}
	}
	
	void Update()
	{
		switch (panelState)
		{
		case MissionsLogPanelState.GoingOut:
		{
			TweenPosition twp = Root.GetComponent<TweenPosition>();
			// A disabled TweenPosition component is taken here as the end of the slide.
			if (twp != null && !twp.enabled)
				SetPanelState (MissionsLogPanelState.Hidden);
			break;
		}
		
		case MissionsLogPanelState.GoingIn:
		{
			TweenPosition twp = Root.GetComponent<TweenPosition>();
			if (twp != null && !twp.enabled)
				SetPanelState (MissionsLogPanelState.Visible);
			break;
		}
		}
		
		// With keyboard input, T only snaps a running slide to its end state; it does not start a
		// toggle and does nothing when the panel is at rest.
		if (InstanceManager.Config.UseKeyboard() && Input.GetKeyDown(KeyCode.T))
		{
			switch (panelState)
			{
			case MissionsLogPanelState.GoingIn:
				SetPanelState (MissionsLogPanelState.Visible);
				break;
			case MissionsLogPanelState.GoingOut:
				SetPanelState (MissionsLogPanelState.Hidden);
				break;
			}
		}
	}
	
	private void Clear ()
	{	
		ResetMissions();
		panelState = MissionsLogPanelState.Visible;
	}

	protected void RepositionMissionsInTable()
	{
		if(tableLog != null)
		{
			tableLog.repositionNow = true;
		}
	}
	#endregion

	#region Mission logic
	public void ResetMissions()
	{
		selectedMissionIndex = -1;
		
		// Remove mission info views
		if(tableLog != null)
		{
			Transform tableTransform = tableLog.transform;
			while(tableTransform.childCount > 0)
			{
				// Index 0 is always removed with _updateTable false, so the grid is repositioned
				// once after the loop. The loop ends because the child is detached from tableLog
				// at once; Destroy alone would leave it counted until the end of the frame.
				RemoveMissionInfoViewByIndex(0, false);
			}
		}
		
		RepositionMissionsInTable();
		
		if(missions != null)
		{
			missions.Clear();
		}
	}
	
	public void AddMission(Mission _mission, int _missionNumber)
	{
		if(missions == null)
		{
			missions = new List<Mission> ();
		}
		
		missions.Add (_mission);
		
		// Create the mission info
		MissionInfoInLogView missionInfo = GetMissionInfoView(_mission.Type);
		
		// Give it to the mission info view
		missionInfo.SetMissionId(_mission.Id);
		missionInfo.SetMissionNumber(_missionNumber);
		missionInfo.SetMissionDifficultyColor(_mission.DifficultyColor);
		missionInfo.SetMissionTitle(_mission.GetTitle());
		missionInfo.SetMissionDetails(_mission.GetDescription());
		if(_mission.Type == Mission.EType.Main)
			missionInfo.SetMissionIcon(_mission.GetIconTexturePath());
		
		// missions and missionInfoViews grow together here; the id-based methods below use an
		// index from one list on the other.
		AddMissionInfoView(missionInfo);
		
		if(_mission.IsAccumulative)
		{
			missionInfo.ShowProgressionInfo(true);
			missionInfo.SetProgression(_mission.AccumCurrentAmount, _mission.AccumTargetAmount);
		}
		else
		{
			missionInfo.ShowProgressionInfo(false);
		}
		
		missionInfo.SetReward(_mission.GetRewardAccordingToResultTransaction());
		
		// Reposition missions in table
		RepositionMissionsInTable();
	}
	
	public void AddMoreMissionsWarning ()
	{
		// Create the mission info
		MissionInfoInLogView missionInfo = GetMissionInfoView(Mission.EType.Side);
		// The warning row uses the side prefab and is added to missionInfoViews and tableLog but
		// not to missions.
		missionInfo.ShowMoreMissionsWarning();
		AddMissionInfoView (missionInfo);
		
		// Reposition missions in table
		RepositionMissionsInTable();
	}
	
	public void SetMissionNumber (Mission _mission, int _number)
	{
		if(missionInfoViews != null)
		{
			// points holds the mission's index in missions and is used directly on
			// missionInfoViews; -1 for an unknown id fails the range check.
			int points = MissionIdToMissionIndex(_mission.Id);
			if(points > -1 && points < missionInfoViews.Count)
			{
				MissionInfoInLogView missionInfo = (MissionInfoInLogView)missionInfoViews[points];
				missionInfo.SetMissionNumber(_number);
			}
		}
	}
	
	public void SelectMissionById(long _missionId, bool _canBeCancelled)
	{
		int index = MissionIdToMissionIndex(_missionId);
		SelectMissionByIndex(index, _canBeCancelled);
	}

	private void SelectMissionByIndex(int _index, bool _canBeCancelled)
	{
		// Only the previous row is told to unselect; the new index is just stored, and its row is
		// not changed here.
		if(selectedMissionIndex != _index)
		{
			// Unselect previous selection
			if(selectedMissionIndex > -1)
			{
				MissionInfoInLogView previousMissionInfo = GetMissionInfoViewByIndex(selectedMissionIndex);
				if(previousMissionInfo != null)
				{
					previousMissionInfo.Unselect();
				}
			}
			
			selectedMissionIndex = _index;
		}
	}
	
	public void RemoveMissionById(long _missionId)
	{
		int index = MissionIdToMissionIndex(_missionId);
		RemoveMissionByIndex(index);
	}

	private void RemoveMissionByIndex(int _index)
	{
		if(missions != null)
		{
			// The selection is cleared first so the row being removed gets Unselect before it is
			// destroyed.
			if(_index == selectedMissionIndex)
			{
				SelectMissionByIndex(-1, false);
			}
			
			RemoveMissionInfoViewByIndex(_index, true);
		}
	}
	
	private int MissionIdToMissionIndex(long _missionId)
	{
		int index = -1;
		if(missions != null)
		{
			int max = missions.Count;
			// A linear search stops at the first match; with ids [5, 9, 9] and id 9 it returns 1.
			// It returns -1 when missions is null or no id matches.
			for(int i=0; i<max && index == -1; i++)
			{
				Mission tmp = (Mission)missions[i];
				if(tmp.Id == _missionId)
				{
					index = i;
				}
			}
		}
		
		return index;
	}

	public void CancelMissionById(long _misionId, Mission.EDifficulty _diff, EventDelegate.Callback _onDone)
	{
		int index = MissionIdToMissionIndex(_misionId);
		MissionInfoInLogView missionInfo = GetMissionInfoViewByIndex(index);
		if (missionInfo != null)
		{
			missionInfo.CancelMissionAutomatically(_diff, _onDone);
		}
	}
	#endregion

	#region Mission info view logic
	private int GetMissionInfoViewsAmount()
	{
		return (missionInfoViews == null) ? 0 : missionInfoViews.Count;
	}

	private void AddMissionInfoView(MissionInfoInLogView _value)
	{
		if(missionInfoViews == null)
		{
			missionInfoViews = new List<MissionInfoInLogView>();
		}
		
		missionInfoViews.Add(_value);
	}
	
	/// <summary>
	/// The row is detached first, then the same index is removed from missions (only when in range)
	/// and from missionInfoViews, and the row is destroyed last.
	/// </summary>
	public void RemoveMissionInfoViewByIndex(int _index, bool _updateTable)
	{
		Transform child = null;
		if(tableLog != null)
		{
			child = tableLog.transform.GetChild(_index);
			if(child != null)
			{
				child.parent = null;
			}
		}
		
		if(missions != null && missions.Count > _index)
		{
			missions.RemoveAt(_index);
		}
		
		if(missionInfoViews != null)
		{
			int count = missionInfoViews.Count;
			if(_index >= 0 && _index < count)
			{
				missionInfoViews.RemoveAt(_index);
				count--;
			}
		}

		if(child != null)
		{
			Destroy(child.gameObject);
		}
		
		if(_updateTable)
		{
			RepositionMissionsInTable();
		}
	}

	/// <summary>
	/// Every type other than Main uses the side prefab.
	/// </summary>
	private GameObject GetMissionInfoPrefab(Mission.EType type)
	{
		if(type == Mission.EType.Main)
		{
			return mainMissionInfoPrefab;
		}
		else if(type == Mission.EType.Side)
		{
			return sideMissionInfoPrefab;
		}
		else
		{
			return sideMissionInfoPrefab;
		}
	}
	
	/// <summary>
	/// A new row is instantiated under tableLog on each call, and the caller must pass it to
	/// AddMissionInfoView to keep the list and the grid in step. This returns null if the prefab
	/// has no MissionInfoInLogView.
	/// </summary>
	public MissionInfoInLogView GetMissionInfoView(Mission.EType type)
	{
		GameObject prefab = GetMissionInfoPrefab(type);
		GameObject gameObject = NGUITools.AddChild(tableLog.gameObject, prefab);
		MissionInfoInLogView missionInfoView = gameObject.GetComponent<MissionInfoInLogView>();
		
		return missionInfoView;
	}
	
	public MissionInfoInLogView GetMissionInfoViewByIndex(int _index)
	{
		MissionInfoInLogView missionInfoView = null;
		if(missionInfoViews != null && _index>-1 && _index < missionInfoViews.Count)
		{
			missionInfoView = (MissionInfoInLogView)missionInfoViews[_index];
		}
		
		return missionInfoView;
	}
	#endregion
	
	#region Public methods
	void DoToggleMissionLog(bool playAnim = true)
	{
		TweenPosition twp = null;
		float time = playAnim ? panelHideSecs : 0;
		
		// Going states are not handled, so a toggle during a slide does nothing.
		switch (panelState)
		{
		case MissionsLogPanelState.Visible:
			twp = Root.GetComponent<TweenPosition>();
			Vector3 hidePos = rootPanelInitialPosition;
			// From Visible the target is the initial position moved left by panelWidth; in both
			// cases the tween starts from Root's current position.
			hidePos.x -= panelWidth;
			
			// Begin adds a TweenPosition to Root when none exists, which SetPanelState later
			// relies on.
			if (twp == null)
				twp = TweenPosition.Begin(Root, time, hidePos);
			else
			{
				twp.to = hidePos;
				twp.from = Root.transform.localPosition;
				twp.ResetToBeginning();
				twp.duration = time;
				twp.PlayForward();
			}
			
			panelState = MissionsLogPanelState.GoingOut;
			break;
			
		case MissionsLogPanelState.Hidden:
			twp = Root.GetComponent<TweenPosition>();
			if (twp == null)
				twp = TweenPosition.Begin(Root, time, rootPanelInitialPosition);
			else
			{
				twp.to = rootPanelInitialPosition;
				twp.from = Root.transform.localPosition;
				twp.ResetToBeginning();
				twp.duration = time;
				twp.PlayForward();
			}
			
			panelState = MissionsLogPanelState.GoingIn;
			break;
		}
	}
	
	/// <summary>
	/// The callback and the click sound fire even when the toggle is ignored because a slide is
	/// running.
	/// </summary>
	public void ToggleMissionLog()
	{
		if(onToggleDelegate != null)
			onToggleDelegate.Invoke();

		DoToggleMissionLog();
		
		InstanceManager.AudioManager.PlayClip("sfx/Click_C", 1f);
	}
	
	public void Show()
	{
		if (started && panelState == MissionsLogPanelState.Hidden)
			DoToggleMissionLog(false);
		panelStateOnStart = MissionsLogPanelState.Visible;
	}
	
	public void Hide()
	{
		if (started && panelState == MissionsLogPanelState.Visible)
			DoToggleMissionLog(false);
		panelStateOnStart = MissionsLogPanelState.Hidden;
	}
	
	public bool IsOpen()
	{
		return panelState == MissionsLogPanelState.Visible;
	}
	
	public bool IsPlayingAnim()
	{
		return panelState == MissionsLogPanelState.GoingIn || panelState == MissionsLogPanelState.GoingOut;
	}
	
	public void SetChapterTitleSSString(SSString _value)
	{
		// Each chapter setter forwards to chapterInfoView and does nothing when none is assigned.
		if(chapterInfoView != null)
		{
			chapterInfoView.SetTitleSSString(_value);
		}
	}

	public void SetChapterTitleTid(string tid)
	{
		if(chapterInfoView != null)
		{
			chapterInfoView.SetTitleTid(tid);
		}
	}
	
	public void SetChapterSubtitleTid(string tid)
	{
		if(chapterInfoView != null)
		{
			chapterInfoView.SetSubtitleTid(tid);
		}
	}
	
	public void SetChapterProgression(int progression)
	{
		if(chapterInfoView != null)
		{
			chapterInfoView.SetProgression(progression);
		}
	}
	#endregion
}
