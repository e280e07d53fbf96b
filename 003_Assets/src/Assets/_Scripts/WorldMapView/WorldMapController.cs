/*
 * Drives a `WorldMapView` for one sector. `SetView` must come before `Setup`, because `InitMap`
 * reads the view's node lists. `Setup` then checks the sector graph from `WorldMapManager` against
 * the prefab and pushes links, types, names, visibility and edges to the view. `SetModeShipStill`
 * records the ship's node and recomputes which nodes and edges are accessible. The scroll helpers
 * disable the UI while scrolling and restore it in `OnScrollDone`. The `missions` list tracks the
 * missions whose destinations are marked with bookmarks on the view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldMapController : MonoBehaviour {

	#region constants
	#endregion

	#region enums
	private enum EMode {
		None = 0,
		ShipStill
	}
	#endregion

	#region fields
	private WorldMapView view;
	private string sectorSku;
	private Graph graph;
	private EMode mode = EMode.None;

	private string playerShipCurrentNodeSku = null;

	private bool canSail = false;

	private List<string> selectedPath = null;

	/// <summary>
	/// Touch-controller state read in `Open`, consulted in `Close`.
	/// </summary>
	private bool sceneTouchControllerWasEnabled = false;

	private bool uiIsEnabled = false;

	/// <summary>
	/// Whether the UI was on when the current scroll began, so `OnScrollDone` re-enables it only in
	/// that case.
	/// </summary>
	private bool uiWasEnabledBeforeScroll = false;

	private EventDelegate.Callback onScrollDone;

	private MissionData missionData;

	private List<Mission> missions;

	#endregion

	#region editor fields
	/// <summary>
	/// The value last pushed to the view. `Update` compares it with the public toggle, so a change
	/// to `isEditorEnabled` is applied once.
	/// </summary>
	private bool latestIsEditorEnabled = false;
	public bool isEditorEnabled = false;
	#endregion

	#region fields
	public WorldMapEditor editor;

	private void OnDestroy() {
		view = null;
		editor = null;
	}

	private void Update() {
		if(editor != null && latestIsEditorEnabled != isEditorEnabled) {
			SetIsEditorEnabled(isEditorEnabled);
		}
	}

	#endregion

	#region logic
	public void SetView(WorldMapView _value) {
		view = _value;
	}

	public WorldMapView GetView() {
		return view;
	}

	public void SetEditor(WorldMapEditor _value) {
		editor = _value;
		if(editor != null) {
			view.SetEditor(editor, isEditorEnabled);
		}
	}

	#endregion

	public void Setup(string _sectorSku, MissionData _missionData, bool _canSail) {
		sectorSku = _sectorSku;
		canSail = _canSail;
		InitMap();
		EnableUi();
	}

	#region actions
	public void Open() {
		view.Open();
		gameObject.SetActive(true);
		// The previous touch-controller state is saved before it is forced on.
		sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);

		InstanceManager.AudioManager.PlayClip("sfx/UI_go_to_map", 1f);
	}

	public bool IsOpen() {
		return gameObject.activeSelf;
	}

	public void Closing() {
	}

	public void Close() {
		view.Close();
		gameObject.SetActive(false);
		// The controller is switched off again only if it was off when the map opened. Example:
		// off at open, then forced on, then at close the field reads false, the current state
		// (true) is stored, and the controller is disabled.
		if(sceneTouchControllerWasEnabled == false) {
			sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
			UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
		}
	}
	#endregion

	#region mode
	private void SetMode(EMode _value) {
		mode = _value;
	}

	public string GetSectorSku() {
		return sectorSku;
	}

	#endregion


	#region graph
	private WorldMapManager WorldMapManager {
		get {
			return InstanceManager.WorldMapManager;
		}
	}

	private void InitMap() {
		WorldMapManager worldMapManager = WorldMapManager;

		// An unknown sector returns with `graph` still null.
		if(!worldMapManager.ContainsSector(sectorSku)) {
			Debug.LogError("Sector sku " + sectorSku + " is not defined in content.");
			return;
		}

		graph = worldMapManager.GetGraphBySector(sectorSku);

		Graph.Node node;
		string nodeSku;
		List<Graph.Node> linkNodes = graph.GetNodes(Graph.Node.EType.Link);
		List<string> linkNodeSkusInScene = view.GetNodeLinkSkus();
		int linkNodeCount = 0;
		if(linkNodes != null) {
			linkNodeCount = linkNodes.Count;
		}
		int linkNodeCountInScene = 0;
		if(linkNodeSkusInScene != null) {
			linkNodeCountInScene = linkNodeSkusInScene.Count;
		}
		// Link-node counts must match between rules and prefab. On a mismatch the rest of the
		// setup is skipped.
		if(linkNodeCountInScene != linkNodeCount) {
			Debug.LogError("Sector link nodes defined for this sector " + sectorSku + " in rules don't match with the ones defined in the prefab.");
			return;
		}

		if(linkNodes != null) {
			for(int i = 0; i < linkNodeCount; i++) {
				node = linkNodes[i];
				nodeSku = node.Sku;
				string sectorSku2 = node.SectorSku;
				// The scene's link list is keyed by target sector sku, so the check uses
				// `node.SectorSku`. `SetNodeLink` then maps that sector to the graph node.
				if(!linkNodeSkusInScene.Contains(sectorSku2)) {
					Debug.LogError("No sector link node called <" + sectorSku2 + "> in the scene.");
					return;
				}
				view.SetNodeLink(sectorSku2, nodeSku);
				string tidSectorName = worldMapManager.GetSectorTidName(sectorSku2);
				view.SetNodeTidNameWithParam(nodeSku, "TID_UI_SECTOR_CHANGE", tidSectorName);
			}
		}

		List<Graph.Node> nodes = graph.GetNodes(Graph.Node.EType.All);
		if(nodes != null) {
			int nodeCount = nodes.Count;
			// Normal nodes are all nodes minus link nodes. For example, 12 nodes with 2 links
			// means the view must list exactly 10 node skus. The variable is reused to hold those
			// skus.
			int normalNodeCountInGraph = nodeCount - linkNodeCount;
			linkNodeSkusInScene = view.GetNodeSkus();
			if(linkNodeSkusInScene == null || linkNodeSkusInScene.Count != normalNodeCountInGraph) {
				Debug.LogError("Nodes defined for this sector " + sectorSku + " in rules don't match with the ones defined in the prefab.");
				return;
			}

			for(int i = 0; i < nodeCount; i++) {
				node = nodes[i];
				nodeSku = node.Sku;
				if(node.Type == Graph.Node.EType.Normal && !linkNodeSkusInScene.Contains(nodeSku)) {
					Debug.LogError("No node called <" + nodeSku + "> in the scene.");
					return;
				}
				// Every non-link node gets its type. The name is set only when it is not
				// "TID_LOCATION_NO_TID", leaving the view's default otherwise.
				if(node.Type != Graph.Node.EType.Link) {
					view.SetNodeType(nodeSku, worldMapManager.GetNodeType(nodeSku));
					string nodeTidName = worldMapManager.GetNodeTidName(nodeSku);
					if(nodeTidName != "TID_LOCATION_NO_TID") {
						view.SetNodeTidName(nodeSku, nodeTidName);
					}
				}
			}

			for(int i = 0; i < nodeCount; i++) {
				node = nodes[i];
				nodeSku = node.Sku;
				List<string> linkedNodeSkus = graph.GetNodeSkusDirectlyLinked(nodeSku, false);
				// A node is visible when the `false` query returns at least one link. The `true`
				// query supplies the neighbours used to add edges and their lock state.
				view.SetNodeIsVisible(nodeSku, linkedNodeSkus != null && linkedNodeSkus.Count > 0);
				List<string> neighbourSkus = graph.GetNodeSkusDirectlyLinked(nodeSku, true);
				if(neighbourSkus != null) {
					int n;
					int count = neighbourSkus.Count;
					string neighbourSku;
					for(n = 0; n < count; n++) {
						neighbourSku = neighbourSkus[n];
						view.AddEdge(nodeSku, neighbourSku, worldMapManager.GetEdgeHazardSku(nodeSku, neighbourSku));
						view.SetEdgeIsUnlocked(nodeSku, neighbourSku, graph.IsEdgeUnlocked(nodeSku, neighbourSku));
					}
				}
			}
		}
	}
	#endregion

	#region actions
	public void SetArrowOnNode(string _nodeSku, bool _value) {
		view.SetArrowOnNode(_nodeSku, _value);
	}

	/// <summary>
	/// Spreads access outward through Spot nodes. It expands only from nodes with at most two
	/// links, and skips skus already in `nodes`, which stops cycles. Non-Spot nodes receive access
	/// but are not expanded. Example: in ship→A(Spot, 2 links)→B(port), both A and B become
	/// accessible. If A had 3 links, A would change but B would not.
	/// </summary>
	private void SetNodeAccessToNodesDirectlyLinkedRecursive(string _nodeSku, WorldMapManager.ENodeAccess _access, List<string> nodes) {
		if(nodes == null) {
			return;
		}
		WorldMapManager manager = InstanceManager.WorldMapManager;
		List<string> nodeSkusLinked = graph.GetNodeSkusDirectlyLinked(_nodeSku, false);
		int count = nodeSkusLinked != null ? nodeSkusLinked.Count : 0;
		if(nodeSkusLinked != null && count <= 2) {
			string node;
			for(int i = 0; i < count; i++) {
				node = nodeSkusLinked[i];
				if(nodes.Contains(node)) {
					continue;
				}
				view.SetNodeAccess(node, _access, false, false);
				view.SetEdgeAccess(_nodeSku, node, _access);
				if(manager.GetNodeType(node) == WorldMapManager.ENodeType.Spot) {
					nodes.Add(node);
					SetNodeAccessToNodesDirectlyLinkedRecursive(node, _access, nodes);
				}
			}
		}
	}

	/// <summary>
	/// Seeds the visited list with the origin. Every direct neighbour is set, whatever its link
	/// count, and the two-link limit applies only from there on.
	/// </summary>
	private void SetNodeAccessToNodesDirectlyLinked(string _nodeSku, WorldMapManager.ENodeAccess _access) {
		List<string> nodeSkusLinked = graph.GetNodeSkusDirectlyLinked(_nodeSku, false);
		if(nodeSkusLinked != null) {
			WorldMapManager manager = InstanceManager.WorldMapManager;
			int count = nodeSkusLinked.Count;
			string node;
			int i;
			List<string> nodes = new List<string>();
			nodes.Add(_nodeSku);
			for(i = 0; i < count; i++) {
				node = nodeSkusLinked[i];
				view.SetNodeAccess(node, _access, false, false);
				view.SetEdgeAccess(_nodeSku, node, _access);
				if(manager.GetNodeType(node) == WorldMapManager.ENodeType.Spot) {
					nodes.Add(node);
					SetNodeAccessToNodesDirectlyLinkedRecursive(node, _access, nodes);
				}
			}
		}
	}

	/// <summary>
	/// True only for a direct link. Multi-step routes return false.
	/// </summary>
	public bool CanSailBetweenNodes(string _nodeFromSku, string _nodeToSku) {
		bool res = false;
		List<string> nodeSkusLinked = graph.GetNodeSkusDirectlyLinked(_nodeFromSku, false);
		if(nodeSkusLinked != null) {
			res = nodeSkusLinked.Contains(_nodeToSku);
		}
		return res;
	}

	public void SetModeShipStill(string _nodeSku, bool _setShipAtNode, bool _centerScrollInNode) {
		playerShipCurrentNodeSku = _nodeSku;
		SetMode(EMode.ShipStill);
		DoSetModeShipStill(_setShipAtNode, _centerScrollInNode);
	}

	private bool CanShowEnterButton() {
		return canSail;
	}

	/// <summary>
	/// With the UI off, only the ship's position can change. `EnableUi` reruns this method to apply
	/// access.
	/// </summary>
	private void DoSetModeShipStill(bool _setShipAtNode, bool _centerScrollInShip) {
		string shipNodeSku = playerShipCurrentNodeSku;
		if(uiIsEnabled) {
			List<Graph.Node> nodes = graph.GetNodes(Graph.Node.EType.All);
			if(nodes != null) {
				string nodeSku;
				int count = nodes.Count;
				for(int i = 0; i < count; i++) {
					nodeSku = nodes[i].Sku;
					// Everything is reset to inaccessible first, so no earlier access survives.
					view.SetNodeAccess(nodeSku, WorldMapManager.ENodeAccess.Inaccessible, false, false);
				}
				view.SetAllEdgesAccess(WorldMapManager.ENodeAccess.Inaccessible);
				if(canSail) {
					SetNodeAccessToNodesDirectlyLinked(shipNodeSku, WorldMapManager.ENodeAccess.Accessible);
					// Navigable nodes are marked accessible again with both trailing flags set.
					List<string> navigableNodesSkus = WorldMapManager.GetNavigableNodeSkusLinked(shipNodeSku, false, null);
					if(navigableNodesSkus != null) {
						count = navigableNodesSkus.Count;
						for(int i = 0; i < count; i++) {
							view.SetNodeAccess(navigableNodesSkus[i], WorldMapManager.ENodeAccess.Accessible, true, true);
						}
					}
				}
			}
			// The stored path is dropped without reverting it, since all access was just reset.
			selectedPath = null;
			if(canSail) {
				view.SetNodeAccess(playerShipCurrentNodeSku, WorldMapManager.ENodeAccess.Selected, true, true);
			}
		}
		if(_setShipAtNode) {
			view.SetPlayerShipAtNode(shipNodeSku, _centerScrollInShip);
		}
	}

	private void SetPathAccess(List<string> _path, WorldMapManager.ENodeAccess _access) {
		if(_path != null) {
			int i;
			int count = _path.Count;
			string nodeSku;
			for(i = 0; i < count; i++) {
				nodeSku = _path[i];
				// The first node is always `Selected`. For example, with path [S,A,B] and
				// `Accessible`, S is `Selected` with both flags true, A is `Accessible` with both
				// flags false, B is `Accessible` with both flags true, and edges S–A and A–B are
				// `Accessible`.
				WorldMapManager.ENodeAccess nodeAccess = i == 0 ? WorldMapManager.ENodeAccess.Selected : _access;
				bool isPathEnd = i == 0 || i == count - 1;
				view.SetNodeAccess(nodeSku, nodeAccess, isPathEnd, isPathEnd && (nodeAccess == WorldMapManager.ENodeAccess.Accessible || nodeAccess == WorldMapManager.ENodeAccess.Selected));
				if(i > 0) {
					view.SetEdgeAccess(_path[i - 1], _path[i], _access);
				}
			}
		}
	}

	/// <summary>
	/// The previous path goes back to `Accessible` first. A new path needs at least two entries,
	/// because the ship points at index 1. A null path only reverts the old one.
	/// </summary>
	public void SelectPath(List<string> _path) {
		if(selectedPath != null) {
			SetPathAccess(selectedPath, WorldMapManager.ENodeAccess.Accessible);
		}
		if(_path != null) {
			selectedPath = _path;
			view.PointShipToNode(selectedPath[1], false);
			SetPathAccess(selectedPath, WorldMapManager.ENodeAccess.Selected);
		}
	}

	public Graph GetGraph() {
		return graph;
	}

	/// <summary>
	/// Guarded by `uiIsEnabled`, so repeated calls do nothing.
	/// </summary>
	public void DisableUi() {
		if(uiIsEnabled) {
			uiIsEnabled = false;
			view.SetAllEdgesAccess(WorldMapManager.ENodeAccess.Inaccessible);
			view.SetAllNodesAccess(WorldMapManager.ENodeAccess.Inaccessible);
			view.DisableUi();
		}
	}

	public void EnableUi() {
		if(!uiIsEnabled) {
			uiIsEnabled = true;
			view.EnableUi();
			// Re-enabling in ship-still mode rebuilds access without moving the ship.
			if(mode == EMode.ShipStill) {
				DoSetModeShipStill(false, false);
			}
		}
	}

	/// <summary>
	/// With no view or an empty sku, `_onDone` runs at once and the UI is left untouched.
	/// </summary>
	public void CenterScrollAtNode(string _nodeSku, bool _immediate, EventDelegate.Callback _onDone = null) {
		if(view != null && !string.IsNullOrEmpty(_nodeSku)) {
			uiWasEnabledBeforeScroll = uiIsEnabled;
			DisableUi();
			onScrollDone = _onDone;
			view.CenterScrollAtNode(_nodeSku, _immediate, OnScrollDone);
		} else if(_onDone != null) {
			_onDone();
		}
	}

	public void PrepareForHighlightingPathForMission(string _nodeFromSku, Mission _mission) {
		if(view != null && !string.IsNullOrEmpty(_nodeFromSku) && _mission != null && _mission.NeedsToBeCompletedInNode()) {
			string nodeDestinationSku = GetMissionDestinationSkuInCurrentSector(_mission);
			view.PrepareForHighlightingPath(_nodeFromSku, nodeDestinationSku);
		}
	}

	public void CenterScrollAtPathForMission(string _nodeFromSku, Mission _mission, bool _immediate, EventDelegate.Callback _onDone = null) {
		if(view != null && !string.IsNullOrEmpty(_nodeFromSku) && _mission != null) {
			string nodeDestinationSku = GetMissionDestinationSkuInCurrentSector(_mission);
			uiWasEnabledBeforeScroll = uiIsEnabled;
			DisableUi();
			onScrollDone = _onDone;
			// Centres between the origin and the mission's destination in this sector.
			view.CenterScrollAtMidPoint(_nodeFromSku, nodeDestinationSku, _immediate, OnScrollDone);
		} else if(_onDone != null) {
			_onDone();
		}
	}

	/// <summary>
	/// Runs `OnScrollDone` directly, so a pending callback still fires and the UI is restored even
	/// when the scroll is cut short.
	/// </summary>
	private void StopScroll() {
		if(view != null) {
			view.StopCenterScroll();
		}
		OnScrollDone();
	}

	private void OnScrollDone() {
		// Cleared after running, so each scroll callback fires at most once.
		if(onScrollDone != null) {
			onScrollDone();
			onScrollDone = null;
		}
		if(uiWasEnabledBeforeScroll) {
			EnableUi();
		}
	}

	public void ResetMissions() {
		if(missions != null) {
			// Removes the head entry until the list is empty. `RemoveMission` removes each entry
			// it is given.
			while(missions.Count > 0) {
				RemoveMission(missions[0]);
			}
		}
	}

	/// <summary>
	/// Matches by reference and returns the first match, or -1 if the mission is absent.
	/// </summary>
	private int GetMissionIndex(Mission _mission) {
		int i;
		int count = missions.Count;
		int index = -1;
		for(i = 0; i < count && index == -1; i++) {
			if(missions[i] == _mission) {
				index = i;
			}
		}
		return index;
	}

	public bool CanMissionBePresented(Mission _mission) {
		return _mission != null && _mission.NeedsToBeCompletedInNode() && !string.IsNullOrEmpty(GetMissionDestinationSkuInCurrentSector(_mission));
	}

	public void AddMission(Mission _mission, int _missionNumber) {
		if(missions == null) {
			missions = new List<Mission>();
		}
		missions.Add(_mission);
		// The destination is resolved from the manager's current ship node. A destination outside
		// this graph is still marked, but never as a boss node.
		string nodeDestinationSkuInCurrentSector = GetMissionDestinationSkuInCurrentSector(_mission);
		if(!string.IsNullOrEmpty(nodeDestinationSkuInCurrentSector)) {
			if(graph.ContainsNode(nodeDestinationSkuInCurrentSector)) {
				bool isBossMission = WorldMapManager.IsThisNodeDestinationForABossMission(nodeDestinationSkuInCurrentSector);
				view.MarkNodeAsMissionDestination(nodeDestinationSkuInCurrentSector, _mission, _missionNumber, isBossMission);
			} else {
				view.MarkNodeAsMissionDestination(nodeDestinationSkuInCurrentSector, _mission, _missionNumber, false);
			}
		}
	}

	public void SetMissionBookmarkMode(Mission _mission, EBookmarkMode _bookmarkMode, OnBookmarkModeDone _onDone = null) {
		string nodeDestinationSkuInCurrentSector = GetMissionDestinationSkuInCurrentSector(_mission);
		if(!string.IsNullOrEmpty(nodeDestinationSkuInCurrentSector)) {
			view.SetNodeBookmarkMode(nodeDestinationSkuInCurrentSector, _mission, _bookmarkMode, _onDone);
		}
	}

	private string GetMissionDestinationSkuInCurrentSector(Mission _mission) {
		string res = null;
		if(_mission != null) {
			// Uses `WorldMapManager`'s ship node, not `playerShipCurrentNodeSku`.
			res = WorldMapManager.GetNodeSkuInSectorTowardsNodeSku(WorldMapManager.GetShipCurrentNodeSku(), _mission.NodeDestinationSku, true);
		}
		return res;
	}

	public void RemoveMission(Mission _mission) {
		if(missions != null && _mission != null) {
			int index = GetMissionIndex(_mission);
			if(index > -1) {
				missions.Remove(_mission);
				view.UnmarkNodeAsMissionDestination(GetMissionDestinationSkuInCurrentSector(_mission), _mission.Id);
			}
		}
	}

	public void SetMissionNumber(Mission _mission, int _number) {
		if(_mission != null) {
			int index = GetMissionIndex(_mission);
			if(index > -1) {
				view.SetMissionNumberAtNode(GetMissionDestinationSkuInCurrentSector(_mission), _number);
			}
		}
	}

	/// <summary>
	/// Presenting disables the UI and ending re-enables it. Calls that match the current state do
	/// nothing.
	/// </summary>
	public void SetIsPresentingMissions(bool _value) {
		if(uiIsEnabled && _value) {
			DisableUi();
		} else if(!uiIsEnabled && !_value) {
			EnableUi();
		}
	}

	public void SetFocusMission(Mission _mission, bool _on, bool _immediate = false, EventDelegate.Callback _onDone = null) {
		if(view != null && _mission != null && _mission.NeedsToBeCompletedInNode()) {
			string nodeDestinationSkuInCurrentSector = GetMissionDestinationSkuInCurrentSector(_mission);
			if(!string.IsNullOrEmpty(nodeDestinationSkuInCurrentSector)) {
				// Turning focus on scrolls with `_onDone` and highlights. Turning it off stops any
				// scroll, firing the pending callback, and removes the highlight. `_onDone` is
				// used only when turning on.
				if(_on) {
					CenterScrollAtNode(nodeDestinationSkuInCurrentSector, _immediate, _onDone);
					view.SwitchHighlightMissionAtNode(_mission.Id, nodeDestinationSkuInCurrentSector, _on);
				} else {
					StopScroll();
					view.SwitchHighlightMissionAtNode(_mission.Id, nodeDestinationSkuInCurrentSector, _on);
				}
			}
		}
	}
	#endregion

	#region editor
	private void SetIsEditorEnabled(bool _value) {
		isEditorEnabled = _value;
		latestIsEditorEnabled = isEditorEnabled;
		if(view != null) {
			view.SetIsEditorEnabled(isEditorEnabled);
		}
	}
	#endregion
}
