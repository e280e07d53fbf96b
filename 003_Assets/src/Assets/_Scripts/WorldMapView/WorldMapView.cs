/*
 * Drives a 2D world map of node views, path views and a scroll area, all addressed by string skus.
 * Setup must run first: it sorts child node views into plain nodes and sector links, gathers path
 * views, and fits the scroll to the plain nodes' bounding box. Links become reachable as nodes
 * only after SetNodeLink, and edges exist only after AddEdge binds a path view whose ends match.
 * Most setters look the sku up and do nothing when it is unknown, while methods taking a
 * completion callback invoke it at once in that case. The flag toggled by EnableUi and DisableUi
 * also suppresses node effects and clicks.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapView : MonoBehaviour
{
	public WorldMap2DScroll scroll;
	public Transform nodesRoot;
	public Transform playerShip;
	public GameObject arrow;

	/// <summary>
	/// Per-edge state: unlocked starts true so an edge is usable until locked, and view stays null
	/// when no path view's ends match.
	/// </summary>
	private class Edge
	{
		public bool unlocked = true;
		public WorldMapManager.ENodeAccess access;
		public PathFollowView view;
	}

	/// <summary>
	/// Plain nodes keyed by sku; SetNodeLink also registers link views here under the node sku it
	/// assigns.
	/// </summary>
	private Dictionary<string, WorldMap2DNodeView> nodes = new Dictionary<string, WorldMap2DNodeView>();
	/// <summary>
	/// Link views keyed by their object name, which is a known sector sku.
	/// </summary>
	private Dictionary<string, WorldMap2DNodeView> links = new Dictionary<string, WorldMap2DNodeView>();
	/// <summary>
	/// Keyed by EdgeKey, so each unordered node pair has at most one entry.
	/// </summary>
	private Dictionary<string, Edge> edges = new Dictionary<string, Edge>();
	private List<PathFollowView> edgeViews = new List<PathFollowView>();
	private WorldMapEditor editor;
	/// <summary>
	/// While false, node access changes can neither show effects nor make nodes clickable.
	/// </summary>
	private bool uiIsEnabled = true;

	public void Setup()
	{
		nodes.Clear();
		links.Clear();
		// Inactive children are included; a view named after a known sector becomes a link and
		// gets no node sku, any other uses its object name as its sku.
		foreach (WorldMap2DNodeView v in GetComponentsInChildren<WorldMap2DNodeView>(true))
		{
			if (InstanceManager.WorldMapManager.ContainsSector(v.name))
			{
				links[v.name] = v;
			}
			else
			{
				v.SetNodeSku(v.name);
				nodes[v.name] = v;
			}
		}
		edgeViews.AddRange(GetComponentsInChildren<PathFollowView>(true));
		if (scroll != null && nodesRoot != null)
		{
			float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f;
			// The first node seeds the bounds, so the box is not stretched toward the origin; with
			// no nodes all four stay 0, and link views are not counted.
			bool first = true;
			foreach (WorldMap2DNodeView v in nodes.Values)
			{
				Vector3 p = v.GetPosition();
				minX = first ? p.x : Mathf.Min(minX, p.x);
				maxX = first ? p.x : Mathf.Max(maxX, p.x);
				minY = first ? p.y : Mathf.Min(minY, p.y);
				maxY = first ? p.y : Mathf.Max(maxY, p.y);
				first = false;
			}
			// Example: nodes at (10, 5) and (-20, 40) give minX -20, maxX 10, minY 5, maxY 40,
			// passed truncated to int as -20, 10, 40, 5.
			scroll.SetMapRoot(nodesRoot, (int)minX, (int)maxX, (int)maxY, (int)minY);
		}
	}

	private WorldMap2DNodeView Node(string _nodeSku)
	{
		WorldMap2DNodeView v;
		// A null sku or one never registered yields null, which every caller treats as a silent
		// no-op.
		return _nodeSku != null && nodes.TryGetValue(_nodeSku, out v) ? v : null;
	}

	private static string EdgeKey(string _a, string _b)
	{
		// Orders the pair ordinally so both directions share a key: ("n2", "n1") and ("n1", "n2")
		// both give "n1@n2".
		return string.CompareOrdinal(_a, _b) < 0 ? _a + "@" + _b : _b + "@" + _a;
	}

	public void SetWindowSize(float _screenWidth, float _screenHeight, float _x, float _y, float _width, float _height, float _ratio, float _missionsLogWidth)
	{
		// The scroll sizes its window through its panel's scroll view.
		if (scroll != null && scroll.ScrollView != null)
		{
			scroll.SetWindow(_x - _screenWidth / 2f, _screenHeight / 2f - _y, (int)_width, (int)_height, _missionsLogWidth);
		}
	}

	public void SetWindowCenterOffX(float _value, bool _playAnim)
	{
		if (scroll != null)
		{
			scroll.SetWindowCenterOffX(_value, _playAnim);
		}
	}

	public void Open()
	{
		gameObject.SetActive(true);
	}

	public void Close()
	{
		// Stops any running centering before the object goes inactive.
		StopCenterScroll();
		gameObject.SetActive(false);
	}

	public void SetEditor(WorldMapEditor _editor, bool _enabled)
	{
		editor = _editor;
		SetIsEditorEnabled(_enabled);
	}

	public void SetIsEditorEnabled(bool _value)
	{
		if (editor != null)
		{
			editor.enabled = _value;
		}
	}

	public List<string> GetNodeLinkSkus()
	{
		return new List<string>(links.Keys);
	}

	public List<string> GetNodeSkus()
	{
		List<string> skus = new List<string>();
		foreach (KeyValuePair<string, WorldMap2DNodeView> kv in nodes)
		{
			// Link views entered into nodes by SetNodeLink are left out, so only plain nodes are
			// listed.
			if (!links.ContainsValue(kv.Value))
			{
				skus.Add(kv.Key);
			}
		}
		return skus;
	}

	public void SetNodeLink(string _sectorSku, string _nodeSku)
	{
		WorldMap2DNodeView v;
		if (links.TryGetValue(_sectorSku, out v))
		{
			// The link view now answers to _nodeSku, shows as a Link node and is reachable by
			// every node-keyed setter; an unknown sector sku does nothing.
			v.SetNodeSku(_nodeSku);
			v.SetNodeType(WorldMapManager.ENodeType.Link);
			nodes[_nodeSku] = v;
		}
	}

	public void SetNodeType(string _nodeSku, WorldMapManager.ENodeType _type)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetNodeType(_type);
		}
	}

	public void SetNodeTidName(string _nodeSku, string _tid)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetTidName(_tid);
		}
	}

	public void SetNodeTidNameWithParam(string _nodeSku, string _tid, string _tidParam)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetTidNameWithParam(_tid, _tidParam);
		}
	}

	public void SetNodeIsVisible(string _nodeSku, bool _value)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetIsVisible(_value);
		}
	}

	public void SetNodeAccess(string _nodeSku, WorldMapManager.ENodeAccess _access, bool _showEffect, bool _isClickable)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			// With the UI disabled, effect and clickability are forced off whatever the caller
			// asked.
			v.SetNodeAccess(_access, _showEffect && uiIsEnabled, _isClickable && uiIsEnabled);
		}
	}

	public void SetAllNodesAccess(WorldMapManager.ENodeAccess _access)
	{
		foreach (string sku in nodes.Keys)
		{
			// Covers links registered as nodes too, always without effects and not clickable.
			SetNodeAccess(sku, _access, false, false);
		}
	}

	public void AddEdge(string _nodeFromSku, string _nodeToSku, string _hazardSku)
	{
		string key = EdgeKey(_nodeFromSku, _nodeToSku);
		// A repeated pair, in either direction, keeps the first edge.
		if (edges.ContainsKey(key))
		{
			return;
		}
		Edge e = new Edge();
		// Matching uses the skus the end views report at this moment; if several match, the last
		// found is bound, and the binding is never redone.
		foreach (PathFollowView p in edgeViews)
		{
			if (p.nodeFrom != null && p.nodeTo != null && EdgeKey(p.nodeFrom.GetNodeSku(), p.nodeTo.GetNodeSku()) == key)
			{
				e.view = p;
			}
		}
		edges[key] = e;
	}

	public void SetEdgeIsUnlocked(string _nodeFromSku, string _nodeToSku, bool _value)
	{
		Edge e;
		if (edges.TryGetValue(EdgeKey(_nodeFromSku, _nodeToSku), out e))
		{
			// Only the flag and the view's visibility change; the stored access is re-evaluated on
			// the next SetEdgeAccess.
			e.unlocked = _value;
			if (e.view != null)
			{
				e.view.gameObject.SetActive(_value);
			}
		}
	}

	public void SetEdgeAccess(string _nodeFromSku, string _nodeToSku, WorldMapManager.ENodeAccess _access)
	{
		Edge e;
		if (edges.TryGetValue(EdgeKey(_nodeFromSku, _nodeToSku), out e))
		{
			// A locked edge always stores Inaccessible, whatever access was requested.
			e.access = e.unlocked ? _access : WorldMapManager.ENodeAccess.Inaccessible;
			if (e.view != null)
			{
				e.view.SetAccess(e.access);
			}
		}
	}

	public void SetAllEdgesAccess(WorldMapManager.ENodeAccess _access)
	{
		// Each key is split back into the two skus around the separator EdgeKey inserted.
		foreach (string key in new List<string>(edges.Keys))
		{
			string[] n = key.Split('@');
			SetEdgeAccess(n[0], n[1], _access);
		}
	}

	public void SetArrowOnNode(string _nodeSku, bool _value)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (arrow != null)
		{
			// Hidden when the sku is unknown, even if _value asks to show it.
			arrow.SetActive(_value && v != null);
			if (v != null)
			{
				arrow.transform.localPosition = v.GetPosition();
			}
		}
	}

	public void SetPlayerShipAtNode(string _nodeSku, bool _centerScroll)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null && playerShip != null)
		{
			playerShip.localPosition = v.GetPosition();
		}
		// Centering is attempted even when the node is unknown, in which case CenterScrollAtNode
		// does nothing.
		if (_centerScroll)
		{
			CenterScrollAtNode(_nodeSku, true, null);
		}
	}

	public void PointShipToNode(string _nodeSku, bool _animated)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null && playerShip != null)
		{
			Vector3 d = v.GetPosition() - playerShip.localPosition;
			// Turns the ship about z toward the node: a difference of (0, 5) gives atan2 of 90
			// degrees, so the ship faces up.
			playerShip.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
		}
	}

	public void EnableUi()
	{
		uiIsEnabled = true;
		if (scroll != null)
		{
			scroll.SetIsDraggable(true);
		}
	}

	public void DisableUi()
	{
		uiIsEnabled = false;
		if (scroll != null)
		{
			scroll.SetIsDraggable(false);
		}
	}

	private void CenterScrollAt(Vector3 _pos, bool _immediate, EventDelegate.Callback _onDone)
	{
		if (scroll != null)
		{
			scroll.SetScrollCenteredAtPosition(_pos, _immediate, _onDone);
		}
		else if (_onDone != null)
		{
			_onDone();
		}
	}

	public void CenterScrollAtNode(string _nodeSku, bool _immediate, EventDelegate.Callback _onDone)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			CenterScrollAt(v.GetPosition(), _immediate, _onDone);
		}
		else if (_onDone != null)
		{
			_onDone();
		}
	}

	public void CenterScrollAtMidPoint(string _nodeASku, string _nodeBSku, bool _immediate, EventDelegate.Callback _onDone)
	{
		WorldMap2DNodeView a = Node(_nodeASku);
		// An unknown B falls back to A, centering on A alone; an unknown A ends in the callback
		// even if B exists.
		WorldMap2DNodeView b = Node(_nodeBSku) ?? a;
		if (a != null)
		{
			// Example: A at (0, 0) and B at (10, 4) center on (5, 2).
			CenterScrollAt((a.GetPosition() + b.GetPosition()) * 0.5f, _immediate, _onDone);
		}
		else if (_onDone != null)
		{
			_onDone();
		}
	}

	public void StopCenterScroll()
	{
		if (scroll != null)
		{
			scroll.StopScrollCentered();
		}
	}

	// Lights the path from a node to a mission's destination before the scroll shows it.
	public void PrepareForHighlightingPath(string _nodeFromSku, string _nodeToSku)
	{
		WorldMapManager map = InstanceManager.WorldMapManager;
		Graph g = map.GetGraphBySector(map.GetSectorSkuOfNode(_nodeFromSku));
		// No graph for the start node's sector, or an empty destination, leaves path null and
		// nothing changes.
		List<string> path = g != null && !string.IsNullOrEmpty(_nodeToSku) ? g.SearchPath(_nodeFromSku, _nodeToSku, false) : null;
		// For a path [a, b, c], nodes a, b, c become accessible and edges a@b and b@c are set
		// accessible, though locked edges stay Inaccessible through SetEdgeAccess.
		for (int i = 0; path != null && i < path.Count; i++)
		{
			SetNodeAccess(path[i], WorldMapManager.ENodeAccess.Accessible, false, false);
			if (i > 0)
			{
				SetEdgeAccess(path[i - 1], path[i], WorldMapManager.ENodeAccess.Accessible);
			}
		}
	}

	public void MarkNodeAsMissionDestination(string _nodeSku, Mission _mission, int _number, bool _isBoss)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.ShowMission(_mission, _number, _isBoss);
		}
	}

	public void UnmarkNodeAsMissionDestination(string _nodeSku, long _missionId)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.HideMission(_missionId);
		}
	}

	public void SetNodeBookmarkMode(string _nodeSku, Mission _mission, EBookmarkMode _mode, OnBookmarkModeDone _onDone)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetBookmarkMode(_mission, _mode, _onDone);
		}
		else if (_onDone != null)
		{
			_onDone(_mission);
		}
	}

	public void SetMissionNumberAtNode(string _nodeSku, int _number)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SetMissionNumber(_number);
		}
	}

	public void SwitchHighlightMissionAtNode(long _missionId, string _nodeSku, bool _on)
	{
		WorldMap2DNodeView v = Node(_nodeSku);
		if (v != null)
		{
			v.SwitchHighlightMission(_missionId, _on);
		}
	}
}
