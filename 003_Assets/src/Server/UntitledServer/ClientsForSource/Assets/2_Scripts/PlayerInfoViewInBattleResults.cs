/*
 * Drives the player panel on the PvP and PvE battle-result popups: it stores score, rank and stamp
 * state, then reveals them with timed coroutines. SetScoreInfo, ShowStamp* and LoadRoomsAligned
 * are expected to run before StartShowing and ShowingScoreRoutine, because both coroutines and
 * SetPlayerComponentsVisible read the cached scoreAmount, scoreDiffAmount, showScore,
 * stampIsAvailable and emptyRoomsAmount. Each non-empty room button gets a click trigger that
 * opens a room info popup. The parent results popup is hidden while that popup is open and shown
 * again when it closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerInfoViewInBattleResults : PlayerInfoView
{
	#region PUBLIC

	// Score
	public UISprite scoreIcon;
	public UILabel score;
	public UILabel scoreDiff;
	bool showScore = false;

	public UILabel mostUsedRoomsLabel;

	// Rank bg
	public GameObject rankSeparator;
	public GameObject rankBg;

	// Stamp
	public GameObject stampRoot;
	public UILabel stampLabel;

	#endregion

	#region PRIVATE
	
	int emptyRoomsAmount;

	long scoreAmount;
	int scoreDiffAmount;
	bool stampIsAvailable;

	List<RoomButton> roomButtons;

	Popup parentPopup = null;

	#endregion

	#region ENGINE_CALLS
	
	/// <summary>
	/// Finds the enclosing results popup, trying the PvP popup first and then the PvE one, so room
	/// clicks can hide and restore it.
	/// </summary>
	void Start()
	{
		parentPopup = gameObject.GetComponentInParent<PopupPvPBattleResults>();
		if( parentPopup == null )
		{
			parentPopup = gameObject.GetComponentInParent<PopupPvEBattleResults>();
		}
	}

	/// <summary>
	/// Detaches the click trigger from every room button this view has tracked, then drops its
	/// widget references.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		scoreIcon = null;
		score = null;
		scoreDiff = null;
		mostUsedRoomsLabel = null;
		rankSeparator = null;
		rankBg = null;
		stampRoot = null;
		stampLabel = null;

		if (roomButtons != null)
		{
			foreach(RoomButton room in roomButtons)
			{
				RemoveTriggerFromRoomButton(room);
			}
			roomButtons.Clear();
			roomButtons = null;
		}
	}

	#endregion

	#region PUBLIC_METHODS

	public void ShowStampDisconnected()
	{
		ShowStamp("TID_BATTLE_SUMMARY_SIGN_DISCONNECTED");
	}

	public void ShowStampRetreated()
	{
		ShowStamp("TID_BATTLE_SUMMARY_SIGN_SURRENDERED");
	}

	void ShowStamp(string _tid)
	{
		// With no stamp label the stamp stays unavailable, so neither the intro nor
		// SetPlayerComponentsVisible ever activates stampRoot.
		if (stampLabel != null)
		{
			stampLabel.Tid = _tid;
			stampIsAvailable = true;
		}
	}

	/// <summary>
	/// Caches the values for the later visibility and animation passes. The diff label is hidden
	/// when the diff is zero or _show is false.
	/// </summary>
	public void SetScoreInfo(long _score, int _scoreDiff, bool _show)
	{
		scoreAmount = _score;

		if (score != null)
		{
			score.SetText(_score + string.Empty, true);
		}

		scoreDiffAmount = _scoreDiff;
		showScore = _show;

		if (scoreDiff != null)
		{
			scoreDiff.enabled = showScore && _scoreDiff != 0; 

			// A negative value carries its own minus sign, so 5 gives "(+5)" and -3 gives "(-3)".
			string signPrefix = _scoreDiff > 0 ? "(+" : "(";
			scoreDiff.SetText(signPrefix + _scoreDiff + ")", true);

			// Negative diffs get one color, while zero and positive diffs get the other.
			string colorStr = _scoreDiff < 0 ? "d9542e" : "0ec9c6";
			scoreDiff.color = colorStr.HexToColor();
		}
	}

	#endregion

	#region INHERIT

	public override void SetPlayerComponentsVisible(bool _value)
	{
		base.SetPlayerComponentsVisible(_value);

		// Score
		bool available = _value && scoreAmount != 0;

		if (scoreIcon != null)
		{
			scoreIcon.enabled = available && showScore;
		}

		if (score != null)
		{
			score.enabled = available && showScore;
		}

		if (scoreDiff != null)
		{
			scoreDiff.enabled = _value && scoreDiffAmount != 0 && showScore;
		}

		if (mostUsedRoomsLabel != null)
		{
			mostUsedRoomsLabel.enabled = _value;
		}

		// Rankbg
		available = _value && rankIsAvailable;

		if (rankSeparator != null)
		{
			NGUITools.SetActiveSelf(rankSeparator, available);
		}

		if (rankBg != null)
		{
			NGUITools.SetActiveSelf(rankBg, available);
		}

		// Stamp
		available = _value && stampIsAvailable;

		if (stampRoot != null)
		{
			NGUITools.SetActiveSelf(stampRoot, available);
		}
	}

	/// <summary>
	/// The intro runs as a coroutine on this MonoBehaviour, so it stops if the object is disabled
	/// or destroyed.
	/// </summary>
	public override void StartShowing(bool completeIntro)
	{
		StartCoroutine(ShowingShipDataRoutine(completeIntro));
	}

	public override IEnumerator ShowingShipDataRoutine(bool completeIntro)
	{
		float animDelay = 0.1f;

		// With completeIntro, the parts appear one after another about 0.1 s apart. Otherwise the
		// base class shows them all at once.
		if (completeIntro)
		{
			// Profile
			if (profileRoot != null)
			{
				profileRoot.SetActive(true);
			}

			yield return new WaitForSeconds(animDelay);

			// Most used room tag
			if (mostUsedRoomsLabel != null)
			{
				mostUsedRoomsLabel.enabled = true;

				yield return new WaitForSeconds(animDelay);
			}

			// Rooms
			if (roomButtonsGridAttack != null)
			{
				roomButtonsGridAttack.gameObject.SetActive(true);

				if (roomsBack != null)
				{
					roomsBack.enabled = true;

					TweenAlpha ta = TweenAlpha.Begin(roomsBack.gameObject, 0.1f, 1.0f);
					ta.from = 0.0f;
				}

				// Hide first
				foreach(GameObject go in rooms)
				{
					go.SetActive(false);
				}

				yield return new WaitForSeconds(0.1f); 

				int roomsCount = rooms.Count;
				// The first rooms.Count minus emptyRoomsAmount entries appear one per step. For
				// example, 3 entries with 1 empty slot animate 2 of them, and the last one appears
				// at once with a single Reposition.
				int count = roomsCount - emptyRoomsAmount;
				int i = 0;

				for(; i < count; ++i)
				{
					rooms[i].SetActive(true);
					roomButtonsGridAttack.Reposition();

					yield return new WaitForSeconds(0.1f); 
				}

				if (emptyRoomsAmount > 0)
				{
					for(; i < roomsCount; ++i)
					{
						rooms[i].SetActive(true);
					}

					roomButtonsGridAttack.Reposition();
				}
			}

			// Name
			if (nameLabel != null)
			{
				nameLabel.enabled = true;
			}

			yield return new WaitForSeconds(animDelay);

			// Icon
			shipIcon.enabled = true;

			yield return new WaitForSeconds(animDelay);

			// Ship
			ship.enabled = true;

			// Power
			if (shipPower != null)
			{
				shipPower.gameObject.SetActive(true);
			}

			if (iconShipPower != null)
			{
				iconShipPower.enabled = true;
			}

			// Level
			level.enabled = true;

			yield return new WaitForSeconds(animDelay);

			// Stamp
			if (stampRoot != null && stampIsAvailable) 
			{
				NGUITools.SetActiveSelf(stampRoot, true);

				yield return new WaitForSeconds(animDelay);
			}
		}
		else
		{
			SetShipDataComponentsVisible(true);
			yield return new WaitForSeconds(animDelay);
		}
	}

	/// <summary>
	/// Tells the caller whether ShowingScoreRoutine has anything to reveal, either a shown score or
	/// an available rank.
	/// </summary>
	public bool HasScoreToAnim()
	{
		return (showScore || rankIsAvailable);
	}

	public IEnumerator ShowingScoreRoutine()
	{
		float animDelay = 0.1f;

		// Score
		if (scoreAmount != 0 && showScore)
		{
			scoreIcon.enabled = true;
			score.enabled = true;

			yield return new WaitForSeconds(animDelay);
		}

		// Score Diff
		if (scoreDiff != null)
		{
			scoreDiff.enabled = false;
		}

		// Only a positive diff counts up. The score label runs from the pre-battle value to the
		// final one over about 1 s of frame time. For example, score 120 and diff 20 start at 100
		// and show 110 halfway through.
		if (scoreDiffAmount > 0 && showScore)
		{
			long scoreAmountBefore = scoreAmount - scoreDiffAmount;

			float currentTime = 0.0f;
			float targetTime = 1.0f;
			
			while(currentTime < targetTime)
			{
				currentTime += Time.deltaTime;
				// Clamping makes the last loop iteration show exactly the full diff even when a
				// frame overshoots.
				if (currentTime > targetTime)
				{
					currentTime = targetTime;
				}
				
				int currentScoreDiff = (int)(scoreDiffAmount * currentTime / targetTime);
				
				score.SetText(string.Empty + (scoreAmountBefore + currentScoreDiff), true);
				
				yield return null;
			}
			
			score.SetText(string.Empty + scoreAmount, true);
			scoreDiff.SetText("(+" + scoreDiffAmount + ")", true);
			scoreDiff.SetText("(+" + scoreDiffAmount + ")", true);
			scoreDiff.enabled = true;
		}

		yield return new WaitForSeconds(animDelay);

		// Rank
		if (rankValue != null && rankIsAvailable)
		{
			if (rankSeparator != null)
			{
				NGUITools.SetActiveSelf(rankSeparator, true);
			}

			yield return new WaitForSeconds(animDelay);

			if (rankBg != null)
			{
				NGUITools.SetActiveSelf(rankBg, true);
			}

			yield return new WaitForSeconds(animDelay);

			// A changed rank shows only the change widget. An unchanged rank shows the title,
			// re-centered by any parent CenterWidgets, and the enlarged rank value.
			if (rankHasChanged)
			{
				if (rankChange != null)
				{
					rankChange.enabled = true;
				}

				yield return new WaitForSeconds(animDelay);
			}
			else
			{
				if (rankTitle != null)
				{
					rankTitle.enabled = true;

					CenterWidgets cw = rankTitle.GetComponentInParent<CenterWidgets>();

					if (cw != null)
					{
						cw.DoCenterWidgets();
					}
				}

				rankValue.enabled = true;
				rankValue.transform.localScale = Vector3.one * 1.6f;

				yield return new WaitForSeconds(animDelay);
			}
		}
	}

	/// <summary>
	/// Removes special rooms from the caller's own list, then pads up to GetMaxRoomsAmount with
	/// empty slots. The padding goes after the rooms when left-aligned and before them otherwise.
	/// For example, 2 normal rooms give 1 empty slot.
	/// </summary>
	public void LoadRoomsAligned(List<RoomData> _rooms, bool _leftAligned=true)
	{
		if (roomButtonsGridAttack != null)
		{
			rooms.Clear();
			emptyRoomsAmount = 0;

			if (_rooms != null)
			{
				// Remove special rooms
				int roomsCount = _rooms.Count;
				// The index and the count both step back after each RemoveAt, so the element that
				// shifts into slot i is still checked.
				for(int i = 0; i < roomsCount; ++i)
				{
					if (_rooms[i].isSpecial)
					{
						_rooms.RemoveAt(i);
						--i;
						--roomsCount;
					}
				}

				int max = GetMaxRoomsAmount();
				// If more than the maximum remain, this goes negative and no padding is added.
				emptyRoomsAmount = max - _rooms.Count;

				if (emptyRoomsAmount > 0 && !_leftAligned)
				{
					AddEmptyRooms(emptyRoomsAmount);
				}

				if (roomsCount > 0)
				{
					if (roomButtons == null)
					{
						roomButtons = new List<RoomButton>();
					}

					for(int i=0; i< roomsCount; ++i)
					{
						roomButtons.Add( AddRoom(_rooms[i], RoomButton.EButtonViewMode.BASIC, roomButtonsGridAttack.gameObject) );
					}
				}

				if (emptyRoomsAmount > 0 && _leftAligned)
				{
					AddEmptyRooms(emptyRoomsAmount);
				}
			}
		}
	}

	int GetMaxRoomsAmount()
	{
		return 3;
	}

	void AddEmptyRooms(int _amount)
	{
		for (int i = 0; i < _amount; ++i)
		{
			AddRoom(null, RoomButton.EButtonViewMode.EDIT_EMPTY, roomButtonsGridAttack.gameObject);
		}
	}

	/// <summary>
	/// Every room added through this view also gets the grid's layer and a click trigger, and that
	/// trigger is skipped for empty slots.
	/// </summary>
	protected override RoomButton AddRoom(RoomData _room, RoomButton.EButtonViewMode _mode, GameObject _grid)
	{
		RoomButton room = base.AddRoom(_room, _mode, _grid);
		SetTriggerToRoomButton(room);

		NGUITools.SetLayer(room.gameObject, _grid.gameObject.layer, true);

		return room;
	}

	/// <summary>
	/// Hides the results popup while the room info popup is open. OnClosedInfoPopup restores it and
	/// unsubscribes itself.
	/// </summary>
	public void OnRoomPressed(RoomButton room)
	{
		// Show info popup
		PopInfoRoom infoRoom = InstanceManager.PopupManager.OpenPopupInfoRoom(room.data, PopInfoRoom.EOrigin.BattleResult, room.gameObject, null, false);

		// Focus this popup
		if (parentPopup != null)
		{
			parentPopup.gameObject.SetActive(false);
		}

		// Listen to the close callback
		infoRoom.onClosed += OnClosedInfoPopup;
	}

	void OnOpenedInfoPopup(Popup p)
	{
		if (parentPopup != null)
		{
			parentPopup.gameObject.SetActive(false);
		}

		p.onOpenedPopup -= OnOpenedInfoPopup;
	}

	void OnClosedInfoPopup(Popup p)
	{
		if (parentPopup != null)
		{
			parentPopup.gameObject.SetActive(true);
		}

		p.onClosed -= OnClosedInfoPopup;
	}

	// Trigger
	void SetTriggerToRoomButton(RoomButton room)
	{
		if (room != null && room.data != null && room.data.category != RoomData.ERoomCategory.EMPTY)
		{
			UIEventTrigger uiEventTrigger = room.gameObject.GetComponent<UIEventTrigger>();
			if(uiEventTrigger == null)
			{
				uiEventTrigger = room.gameObject.AddComponent<UIEventTrigger>();
			}

			// Construct
			EventDelegate ed = new EventDelegate(this, "OnRoomPressed");
			var param = ed.parameters[0];
			param.obj = room;
			ed.parameters[0] = param;

			// Callback
			uiEventTrigger.onClick.Add(ed);

			// Collider
			BoxCollider collider = room.GetComponent<BoxCollider>();
			if (collider != null)
			{
				collider.enabled = true;
			}
		}
	}

	/// <summary>
	/// Removes the first onClick entry, which assumes this view's delegate was the first one added.
	/// </summary>
	void RemoveTriggerFromRoomButton(RoomButton room)
	{
		UIEventTrigger uiEventTrigger = room.gameObject.GetComponent<UIEventTrigger>();
		if(uiEventTrigger != null)
		{
			uiEventTrigger.onClick.RemoveAt(0);
		}
	}

	#endregion
}
