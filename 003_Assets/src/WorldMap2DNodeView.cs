/*
 * Drives one 2D world-map node: its type sprite, localized name label, access-state coloring, a
 * horizontal stack of mission bookmarks, and an alert ship that orbits the node. Awake wires tap
 * handlers and measures the alert orbit. ShowMission appends bookmark instances to the bookmarks
 * list, while HideMission, SetBookmarkMode, SetMissionNumber and SwitchHighlightMission look them
 * up by mission id. The mission field holds the last mission shown and sets the bookmark scale.
 * Taps are sent out as events that carry nodeSku, and only while SetNodeAccess has marked the node
 * clickable. Update moves the alert ship each frame while its parent is active.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMap2DNodeView : MonoBehaviour, WorldMapNodeView
{
	public void SetNodeTypeIsVisible(bool _value)
	{
		if (nodeTypeSprite != null)
		{
			nodeTypeSprite.enabled = _value;
		}
	}

	public void SetNodeSku(string _value)
	{
		nodeSku = _value;
	}

	public string GetNodeSku()
	{
		return nodeSku;
	}

	public void SetTidName(string _tidName)
	{
		if (nameLabel != null)
		{
			NGUITools.SetActiveSelf(nameLabel.gameObject, true);
			nameLabel.Tid = _tidName;
		}
	}

	public void SetTidNameWithParam(string _tidName, string _tidParam)
	{
		if (nameLabel != null)
		{
			NGUITools.SetActiveSelf(nameLabel.gameObject, true);
			nameLabel.Tid = _tidName;
			nameLabel.SetUParamTid(0, _tidParam, true);
		}
	}
		
	/// <summary>
	/// Node types without a case leave the current sprite untouched. MakePixelPerfect resizes the
	/// widget to the new sprite, which changes GetNodeRadius.
	/// </summary>
	public void SetNodeType(WorldMapManager.ENodeType _nodeType)
	{
		string spriteName = null;
		if (nodeTypeSprite != null)
		{
			switch (_nodeType)
			{
			case WorldMapManager.ENodeType.City:
				spriteName = "map_city_hangar";
				break;
			case WorldMapManager.ENodeType.Town:
				spriteName = "map_city";
				break;
			case WorldMapManager.ENodeType.Spot:
				spriteName = "pagination_fill";
				break;
			case WorldMapManager.ENodeType.Link:
				spriteName = "map_next";
				break;
			}
			if (spriteName != null)
			{
				nodeTypeSprite.spriteName = spriteName;
				nodeTypeSprite.MakePixelPerfect();
			}
		}
	}

	public float GetNodeRadius()
	{
		// A sprite 64 pixels wide gives a radius of 32.
		return nodeTypeSprite.width / 2f;
	}

	public void SetNodeAccess(WorldMapManager.ENodeAccess _nodeAccess, bool _showEffect, bool _isClickable)
	{
		if (nodeTypeSprite != null)
		{
			WorldMapSetAccessView accessView = nodeTypeSprite.GetComponent(typeof(WorldMapSetAccessView)) as WorldMapSetAccessView;
			if (accessView != null)
			{
				// The access view runs first so that the colors copied below are the ones it has
				// just applied. The name label takes the full color, while bookmarks take only the
				// alpha and keep their own RGB.
				accessView.SetAccessType(_nodeAccess);
				nameLabel.color = nodeTypeSprite.color;

				foreach (GameObject missionBookmark in bookmarks)
				{
					UISprite missionBookmarkSprite = missionBookmark.GetComponent<UISprite>();
					if (missionBookmarkSprite != null)
					{
						Color bookmarkColor = missionBookmarkSprite.color;
						bookmarkColor.a = nodeTypeSprite.color.a;
						missionBookmarkSprite.color = bookmarkColor;
					}
				}
			}

			if (pointerToLabel != null)
			{
				pointerToLabel.SetAccessType(_nodeAccess);
			}
		}

		// These run even without a node sprite, so clickability always follows the last call.
		ShowEffect(_showEffect);
		SetIsClickable(_isClickable);
	}

	public void SetIsVisible(bool _value)
	{
		gameObject.SetActive(_value);
	}

	public Vector3 GetMyShipPosition()
	{
		return transform.position;
	}
	
	public void ShowMission(Mission _mission, int _number, bool _showAlert)
	{
		mission = _mission;
		// Main missions use their own prefab. Every other type uses the default prefab.
		GameObject missionBookmarkPrefab = (mission.Type == Mission.EType.Main) ? bookmarkMainPrefab : bookmarkDefaultPrefab;
		if (missionBookmarkPrefab != null)
		{
			GameObject missionBookmark = NGUITools.AddChild(bookmarksRoot, missionBookmarkPrefab);
			MapNodeBookmark missionBookmarkScript = missionBookmark.GetComponent<MapNodeBookmark>();

			UISprite missionBookmarkSprite = missionBookmarkScript._background;
			// The first bookmark keeps its prefab position. Each later one shifts right by a
			// quarter of its background width per bookmark already present, so a 40-wide
			// background in third place (count 2) moves 20. The depth passed is the background
			// depth minus (count*2+1): a background depth of 10 with count 1 gives 7.
			if (missionBookmarkSprite != null && (bookmarks.Count > 0))
			{
				Vector3 missionBookmarkPosition = missionBookmark.transform.localPosition;
				missionBookmarkPosition.x += (bookmarks.Count * (missionBookmarkSprite.localSize.x / 4));
				missionBookmark.transform.localPosition = missionBookmarkPosition;
				NGUITools.NormalizeWidgetDepths(missionBookmark, missionBookmarkSprite.depth - (bookmarks.Count * 2 + 1), true);
			}

			if (mission != null && mission.Type == Mission.EType.Main)
			{
				UISprite[] missionBookmarkChildren = missionBookmark.GetComponentsInChildren<UISprite>(true);
				foreach (UISprite sprite in missionBookmarkChildren)
				{
					if (sprite != null)
					{
						// Raising every sprite of a main-mission bookmark by 10 draws it above the
						// side bookmarks stacked beside it.
						sprite.depth += 10;
					}
				}
			}

			Vector3 missionScale = GetMissionScale();
			missionBookmark.transform.localScale = missionScale;
			bookmarks.Add(missionBookmark);
			if (missionBookmarkScript != null)
			{
				missionBookmarkScript.mission = _mission;
				missionBookmarkScript.missionNumber = _number;
			}

			if (alertParent != null)
			{
				NGUITools.SetActiveSelf(alertParent, _showAlert);
				// The alert colors come from comparing the player's current ship level with the
				// level of the boss's ship, looked up as enemy definition, then ship sku, then
				// ship definition. Both the outline sprite (the alert ship's parent) and the ship
				// sprite get that color.
				string enemySku = _mission.GetBossEnemyShipSku();
				if(enemySku != null)
				{
					RulesManager rm = RulesManager.Instance;
					DefinitionsManager dm = DefinitionsManager.Instance;
					DefinitionNode enemyDef = dm.GetDefinitionFromCategory("enemyShips", enemySku);
					string shipSku = rm.GetEnemyShipShipSku(enemyDef);
					DefinitionNode shipDef = dm.GetDefinitionFromCategory("ships", shipSku);
					int enemyLevel = rm.GetShipLevelId(shipDef);
					int playerLevel = InstanceManager.MyUserData.currentShip.level;

					Color enemyColor = MyUtils.GetDifficultyColor(playerLevel, enemyLevel);

					if(alertShip != null)
					{
						UISprite outlineSprite = alertShip.parent.GetComponent<UISprite>();
						if(outlineSprite != null)
						{
							outlineSprite.color = enemyColor;
						}
						UISprite shipSprite = alertShip.GetComponent<UISprite>();
						if(shipSprite != null)
						{
							shipSprite.color = enemyColor;
						}
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Hidden just deactivates the bookmark. Normal snaps it to the tween's end position.
	/// PlayPresentation replays the slide-in and leaves _onDone to the bookmark's own completion
	/// hook, so it is not called here. In every other case, including a bookmark without a tween,
	/// _onDone runs before returning.
	/// </summary>
	public void SetBookmarkMode(Mission _mission, EBookmarkMode _bookmarkMode, OnBookmarkModeDone _onDone = null)
	{
		if (_mission != null)
		{
			MapNodeBookmark bookmark = MissionIdToBookmarkScript(_mission.Id);
			if (bookmark != null)
			{
				GameObject bookmarkGO = bookmark.gameObject;
				bool playedAnim = true;
				switch (_bookmarkMode)
				{
				case EBookmarkMode.Hidden:
					NGUITools.SetActiveSelf(bookmarkGO, false);
					break;
				case EBookmarkMode.Normal:
				case EBookmarkMode.PlayPresentation:
					NGUITools.SetActiveSelf(bookmarkGO, true);
					TweenPosition t = bookmark.animTween;
					if (t != null)
					{
						int idx = bookmarks.IndexOf(bookmarkGO);
						if (idx > 0)
						{
							UISprite sprite = bookmark._background;
							// Both tween endpoints move right by the bookmark's index times a
							// quarter of its background width (10 without a background). Index 2
							// with a 40-wide background therefore shifts 20, matching the offset
							// used in ShowMission.
							float distance = (sprite == null) ? 10.0f : sprite.localSize.x / 4;
							float mult = idx * distance;
							Vector3 pos = t.to;
							pos.x += mult;
							t.to = pos;
							pos = t.from;
							pos.x += mult;
							t.from = pos;
						}
						bookmark.SetOnBookmarkModeDone(_onDone);
						switch (_bookmarkMode)
						{
						case EBookmarkMode.Hidden:
						case EBookmarkMode.Normal:
							t.enabled = false;
							bookmark.transform.localPosition = t.to;
							break;
						case EBookmarkMode.PlayPresentation:
							t.enabled = true;
							t.ResetToBeginning();
							t.PlayForward();
							playedAnim = false;
							break;
						}
					}
					break;
				}
				if (playedAnim && _onDone != null)
				{
					_onDone(_mission);
				}
			}
		}
	}

	private static Vector3 sideMissionScale = new Vector3(0.7f, 0.7f, 1f);
	/// <summary>
	/// Side missions get 0.7 scale on x and y. Any other type, or no current mission, gets 1. The
	/// result follows the mission field, meaning the last mission shown, not the bookmark being
	/// scaled.
	/// </summary>
	private Vector3 GetMissionScale()
	{
		Vector3 ret = Vector3.one;
		if (mission != null)
		{
			switch (mission.Type)
			{
			case Mission.EType.Side:
				ret = sideMissionScale;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Linear search that returns the first bookmark whose script has the given mission id, or null
	/// when none matches.
	/// </summary>
	GameObject MissionIdToBookmark(long _missionId)
	{
		GameObject ret = null;
		if (bookmarks != null)
		{
			int count = bookmarks.Count;
			for (int i = 0; i < count && (ret == null); ++i)
			{
				GameObject bookmark = bookmarks[i];
				if (bookmark != null)
				{
					MapNodeBookmark script = bookmark.GetComponent<MapNodeBookmark>();
					if (script != null)
					{
						if (script.missionId == _missionId)
						{
							ret = bookmark;
						}
					}
				}
			}
		}
		return ret;
	}

	MapNodeBookmark MissionIdToBookmarkScript(long _missionId)
	{
		MapNodeBookmark ret = null;
		if (bookmarks != null)
		{
			int count = bookmarks.Count;
			for (int i = 0; i < count && (ret == null); ++i)
			{
				GameObject bookmark = bookmarks[i];
				if (bookmark != null)
				{
					MapNodeBookmark script = bookmark.GetComponent<MapNodeBookmark>();
					if (script != null)
					{
						if (script.missionId == _missionId)
						{
							ret = script;
						}
					}
				}
			}
		}
		return ret;
	}
	
	public void HideMission(long _missionId)
	{
		// The bookmark is destroyed and removed from the list together, so later index-based
		// offsets count only the remaining bookmarks.
		GameObject bookmark = MissionIdToBookmark(_missionId);
		if (bookmark != null)
		{
			NGUITools.Destroy(bookmark);
			bookmarks.Remove(bookmark);
		}
		// The current mission is cleared even when no bookmark matched.
		mission = null;
	}
	
	public void SetMissionNumber(int _number)
	{
		foreach (GameObject bookmark in bookmarks)
		{
			MapNodeBookmark bookmarkScript = bookmark.GetComponent<MapNodeBookmark>();
			if (bookmarkScript != null)
			{
				// Only the first non-main bookmark gets the number. The loop stops there.
				if (bookmarkScript.missionType != Mission.EType.Main)
				{
					bookmarkScript.missionNumber = _number;
					break;
				}
			}
		}
	}

	public void SwitchHighlightMission(long _missionId, bool _on)
	{
		foreach (GameObject bookmark in bookmarks)
		{
			MapNodeBookmark bookmarkScript = bookmark.GetComponent<MapNodeBookmark>();
			if (bookmarkScript != null)
			{
				if (bookmarkScript.missionId == _missionId)
				{
					TweenScale t = bookmark.GetComponent<TweenScale>();
					if (t != null)
					{
						// Highlighting tweens from the current scale to 1.5 times the base scale,
						// so a side mission goes to 1.05. Resetting tweenFactor to 0 with from set
						// to the current scale avoids a jump when toggled mid-tween.
						Vector3 missionScale = GetMissionScale();
						Vector3 curScale = bookmark.transform.localScale;
						if (_on)
						{
							t.from = curScale;
							t.to = missionScale * 1.5f;
						}
						else
						{
							t.from = curScale;
							t.to = missionScale;
						}
						t.tweenFactor = 0.0f;
						t.PlayForward();
					}
					break;
				}
			}
		}
	}
	
	public Vector3 GetPosition()
	{
		return transform.parent.localPosition;
	}

	void OnTap(GameObject go)
	{
		if (isClickable)
		{
			// The event objects are static and reused, so every node sends the same instance with
			// nodeSku overwritten just before dispatch.
			InstanceManager.AudioManager.PlayClip("sfx/Select Spot", 1.0f);
			if (clickOnNodeEvent == null)
			{
				clickOnNodeEvent = new WorldMapClickOnNode();
			}
			clickOnNodeEvent.nodeSku = nodeSku;
			EventManager.Instance.DispatchEvent(clickOnNodeEvent);
		}
	}

	void OnDoubleTap(GameObject go)
	{
		if (isClickable)
		{
			if (doubleClickOnNodeEvent == null)
			{
				doubleClickOnNodeEvent = new WorldMapDoubleClickOnNode();
			}
			doubleClickOnNodeEvent.nodeSku = nodeSku;
			EventManager.Instance.DispatchEvent(doubleClickOnNodeEvent);
		}
	}

	void ShowEffect(bool _value)
	{
		if (clickableRoot != null)
		{
			NGUITools.SetActiveSelf(clickableRoot, _value);
			if (nodeTypeSprite != null && _value)
			{
				// The clickable sprites are gathered once, from active children only, on the first
				// show. Each then copies the node sprite's name and color so the effect matches
				// the node.
				if (clickableSprites == null)
				{
					clickableSprites = clickableRoot.GetComponentsInChildren<UISprite>();
				}
				if (clickableSprites != null)
				{
					int nbSprites = clickableSprites.Length;
					for (int i = 0; i < nbSprites; ++i)
					{
						UISprite sprite = clickableSprites[i];
						sprite.spriteName = nodeTypeSprite.spriteName;
						sprite.color = nodeTypeSprite.color;
						sprite.MakePixelPerfect();
					}
				}
			}
		}
	}

	void SetIsClickable(bool _value)
	{
		isClickable = _value;
	}

	void Awake()
	{
		Transform tr = transform;
		Transform veryTopTr = tr;
		if (nodeTypeSprite != null)
		{
			UIEventListener.Get(nodeTypeSprite.gameObject).onClick += OnTap;
			UIEventListener.Get(nodeTypeSprite.gameObject).onDoubleClick += OnDoubleTap;
		}

		// The name label stays hidden until SetTidName or SetTidNameWithParam sets its text.
		Transform nodeNameChild = MyUtils.FindChildTransformByName(veryTopTr, "nodeNameLabel");
		if (nodeNameChild != null)
		{
			nameLabel = nodeNameChild.GetComponent<UILabel>();
			if (nameLabel != null)
			{
				NGUITools.SetActiveSelf(nameLabel.gameObject, false);
			}
		}

		if (alertParent != null)
		{
			NGUITools.SetActiveSelf(alertParent, false);
			if (alertShip != null)
			{
				// The orbit radius is the ship's starting distance from this node. The ship then
				// moves to the center and gets a random integer start angle from 0 to 359. The
				// heading offset is its initial z rotation, stored in a static field, so the last
				// node to wake sets it for all nodes.
				Vector3 dist = alertShip.localPosition - tr.localPosition;
				alertTrajectoryRadius = dist.magnitude;
				alertShip.localPosition = Vector3.zero;
				alertShipAngle = Random.Range(0, 360);
				alertShipAngleToHead = alertShip.eulerAngles.z;
			}
		}
	}

	/// <summary>
	/// The label text is rebuilt when the node is re-enabled or the language changes, so it follows
	/// the current localization.
	/// </summary>
	void OnEnable()
	{
		if(nameLabel != null)
		{
			nameLabel.UpdateSSString();
		}
	}

	void OnLocalize()
	{
		if(nameLabel != null)
		{
			nameLabel.UpdateSSString();
		}
	}
	
	void OnDestroy()
	{
		bookmarks = null;
	}

	string nodeSku;
	public UISprite nodeTypeSprite;
	UILabel nameLabel;
	List<GameObject> bookmarks = new List<GameObject>();
	public GameObject bookmarksRoot;
	public GameObject bookmarkMainPrefab;
	public GameObject bookmarkDefaultPrefab;
	public GameObject alertParent;
	public Transform alertShip;
	float alertTrajectoryRadius;
	/// <summary>
	/// Orbit speed in degrees per second: at 30 one full turn takes 12 seconds.
	/// </summary>
	public float alertShipSpeed = 30;
	float alertShipAngle;
	static float alertShipAngleToHead;
	Mission mission;
	static WorldMapClickOnNode clickOnNodeEvent;
	static WorldMapDoubleClickOnNode doubleClickOnNodeEvent;
	public WorldMap2DSetAccessView pointerToLabel;
	bool isClickable = false;
	public GameObject clickableRoot;
	public UISprite[] clickableSprites;

	void Update()
	{
		if (alertParent != null
		    && alertShip != null
		    && alertParent.activeSelf)
		{
			// The angle advances by speed times frame time and wraps past 360. The ship sits at
			// radius·(cos, sin) of that angle, and its z rotation is the angle plus the stored
			// heading offset, so it stays pointed along its path.
			alertShipAngle += alertShipSpeed * Time.deltaTime;
			if (alertShipAngle > 360)
			{
				alertShipAngle -= 360;
			}
			float rad = alertShipAngle * Mathf.Deg2Rad;

			Vector3 dir = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad));
			Vector3 arrowPos = alertTrajectoryRadius * dir;
			alertShip.localPosition = arrowPos;

			alertShip.rotation = Quaternion.AngleAxis(alertShipAngle + alertShipAngleToHead, Vector3.forward);
		}
	}
}
