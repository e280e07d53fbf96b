/*
 * Loads the world map's sectors, nodes and edges from the definitions and builds graphs over them:
 * one for the whole map and one per sector. In a sector graph, nodes of other sectors reached by
 * an edge appear as Link nodes. LoadRules must run before the queries, since they read the node
 * and edge tables and the graphs. The ship's node, its latest hangar and the state for resuming a
 * battle's end are stored as user flags, or in a local dictionary while there is no user flag
 * data. Jump events are passed to a WorldMapEventManager that receives this manager when it is
 * built.
 */
using System;
using System.Collections.Generic;

public class WorldMapManager
{
	public enum ENodeType { Spot, Town, City, Link }
	public enum ENodeAccess { None, Accessible, Inaccessible, Selected }

	private const string FLAGS = "worldMap";
	private const string FLAGS_END_BATTLE = "worldMapEndBattle";

	/// <summary>
	/// LoadRules replaces these tables. Until it runs they are empty and wholeMap is null.
	/// </summary>
	private Dictionary<string, DefinitionNode> sectors = new Dictionary<string, DefinitionNode>();
	private Dictionary<string, DefinitionNode> nodes = new Dictionary<string, DefinitionNode>();
	private List<DefinitionNode> edges = new List<DefinitionNode>();
	private Dictionary<string, Graph> graphsBySector = new Dictionary<string, Graph>();
	private Graph wholeMap;
	private bool built;
	private WorldMapEventManager eventManager;
	/// <summary>
	/// Keys have the form "category.flag". This dictionary is used only while the user has no
	/// FlagsData, and its values are not copied over once FlagsData appears.
	/// </summary>
	private Dictionary<string, string> localFlags = new Dictionary<string, string>();

	public WorldMapManager()
	{
		eventManager = new WorldMapEventManager(this);
	}

	// Rules
	public bool NeedsToLoadRules()
	{
		return !built;
	}

	public bool IsBuilt()
	{
		return built;
	}

	public void LoadRules()
	{
		DefinitionsManager dm = DefinitionsManager.Instance;
		sectors = new Dictionary<string, DefinitionNode>(dm.GetDefinitions("sectors"));
		nodes = new Dictionary<string, DefinitionNode>(dm.GetDefinitions("worldMapNodes"));
		edges = new List<DefinitionNode>(dm.GetDefinitions("worldMapEdges").Values);
		foreach (DefinitionNode n in nodes.Values)
		{
			// A node's "links" value is a list of node skus separated by ';'. Each link with no
			// edge in either direction gets a generated edge "from-to": node A with links "B;C"
			// adds "A-B" and "A-C" unless "B-A" already exists. Empty pieces are skipped.
			foreach (string link in n.Get("links").Split(';'))
			{
				if (link.Length > 0 && Edge(n.sku, link) == null)
				{
					DefinitionNode e = new DefinitionNode();
					e.SetValue("sku", n.sku + "-" + link);
					e.SetValue("from", n.sku);
					e.SetValue("to", link);
					edges.Add(e);
				}
			}
		}
		graphsBySector.Clear();
		wholeMap = new Graph(false);
		foreach (DefinitionNode n in nodes.Values)
		{
			wholeMap.AddNode(n.sku, n.Get("sector"), Graph.Node.EType.Normal);
		}
		foreach (DefinitionNode e in edges)
		{
			wholeMap.AddEdge(e.Get("from"), e.Get("to"), e.sku, e.Get("unlock"));
		}
		foreach (string sector in sectors.Keys)
		{
			Graph g = new Graph(false);
			foreach (DefinitionNode n in nodes.Values)
			{
				if (n.Get("sector") == sector)
				{
					g.AddNode(n.sku, sector, Graph.Node.EType.Normal);
				}
			}
			foreach (DefinitionNode e in edges)
			{
				string from = e.Get("from");
				string to = e.Get("to");
				bool fromIn = GetSectorSkuOfNode(from) == sector;
				bool toIn = GetSectorSkuOfNode(to) == sector;
				// An edge that crosses the sector border adds its far end as a Link node, so the
				// sector graph keeps its exits. Edges with neither end in the sector are left out.
				if (fromIn != toIn)
				{
					string other = fromIn ? to : from;
					g.AddNode(other, GetSectorSkuOfNode(other), Graph.Node.EType.Link);
				}
				if (fromIn || toIn)
				{
					g.AddEdge(from, to, e.sku, e.Get("unlock"));
				}
			}
			graphsBySector[sector] = g;
		}
		built = true;
	}

	public bool ContainsSector(string _sectorSku)
	{
		return _sectorSku != null && sectors.ContainsKey(_sectorSku);
	}

	public Graph GetGraphBySector(string _sectorSku)
	{
		Graph g;
		return _sectorSku != null && graphsBySector.TryGetValue(_sectorSku, out g) ? g : null;
	}

	public Graph GetGraphWholeMap()
	{
		return wholeMap;
	}

	private DefinitionNode Node(string _nodeSku)
	{
		DefinitionNode n;
		return _nodeSku != null && nodes.TryGetValue(_nodeSku, out n) ? n : null;
	}

	private DefinitionNode Edge(string _a, string _b)
	{
		foreach (DefinitionNode e in edges)
		{
			string from = e.Get("from");
			string to = e.Get("to");
			// The lookup ignores direction, and the first edge that matches either way wins.
			if ((from == _a && to == _b) || (from == _b && to == _a))
			{
				return e;
			}
		}
		return null;
	}

	// Sectors and nodes
	public string GetSectorTidName(string _sectorSku)
	{
		return ContainsSector(_sectorSku) ? sectors[_sectorSku].Get("tidName") : null;
	}

	public string GetSectorAssetName(string _sectorSku)
	{
		return ContainsSector(_sectorSku) ? sectors[_sectorSku].Get("asset") : null;
	}

	public string GetSectorSkuOfNode(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		return n != null ? n.Get("sector") : null;
	}

	public ENodeType GetNodeType(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		ENodeType t;
		// The "hangar" type counts as City. Any other type is parsed ignoring case, and a missing
		// or unknown type gives Spot.
		if (n != null && n.Get("type") == "hangar")
		{
			return ENodeType.City;
		}
		return n != null && Enum.TryParse(n.Get("type"), true, out t) ? t : ENodeType.Spot;
	}

	public string GetNodeTidName(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		return n != null && n.Has("tidName") ? n.Get("tidName") : "TID_LOCATION_NO_TID";
	}

	public string GetNodeSceneName(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		return n != null ? n.Get("sceneName") : null;
	}

	public bool HasTavern(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		// An explicit tavern value wins. Without one, towns and cities have a tavern.
		return n != null && (n.Has("tavern") ? n.GetAsBool("tavern") : n.Get("type") == "town" || n.Get("type") == "city");
	}

	public bool HasHangar(string _nodeSku)
	{
		DefinitionNode n = Node(_nodeSku);
		// An explicit hangar value wins. Without one, cities and nodes of type "hangar" have one.
		return n != null && (n.Has("hangar") ? n.GetAsBool("hangar") : n.Get("type") == "city" || n.Get("type") == "hangar");
	}

	public bool IsATown(string _nodeSku)
	{
		return Node(_nodeSku) != null && GetNodeType(_nodeSku) == ENodeType.Town;
	}

	public string GetEdgeHazardSku(string _nodeFromSku, string _nodeToSku)
	{
		DefinitionNode e = Edge(_nodeFromSku, _nodeToSku);
		return e != null && !string.IsNullOrEmpty(e.Get("hazard")) ? e.Get("hazard") : null;
	}

	public bool IsThisNodeDestinationForABossMission(string _nodeSku)
	{
		MissionData md = GetMissionData();
		return md != null && md.IsThisNodeDestinationForABossMission(_nodeSku);
	}

	// Nodes reachable from a node through unlocked edges, passing through spots only.
	public List<string> GetNavigableNodeSkusLinked(string _nodeSku, bool _useLockedEdges, List<string> _exclude = null)
	{
		// Breadth-first search over the start's sector graph. It returns null when the node has no
		// sector graph.
		Graph g = GetGraphBySector(GetSectorSkuOfNode(_nodeSku));
		if (g == null)
		{
			return null;
		}
		List<string> result = new List<string>();
		// The start is marked visited from the beginning, so it is never part of the result.
		List<string> visited = new List<string> { _nodeSku };
		Queue<string> open = new Queue<string>();
		open.Enqueue(_nodeSku);
		while (open.Count > 0)
		{
			List<string> linked = g.GetNodeSkusDirectlyLinked(open.Dequeue(), _useLockedEdges);
			if (linked == null)
			{
				continue;
			}
			foreach (string n in linked)
			{
				if (visited.Contains(n))
				{
					continue;
				}
				visited.Add(n);
				// Excluded nodes are still marked visited and can still be expanded; they are only
				// kept out of the result.
				if (_exclude == null || !_exclude.Contains(n))
				{
					result.Add(n);
				}
				// Only spots of the start's sector are expanded further. Towns, cities and other
				// sectors' nodes end the walk but are still returned. With A–S(spot)–T(town)–U,
				// starting at A returns S and T but not U.
				if (GetSectorSkuOfNode(n) == GetSectorSkuOfNode(_nodeSku) && GetNodeType(n) == ENodeType.Spot)
				{
					open.Enqueue(n);
				}
			}
		}
		return result;
	}

	// The node of the from-node's sector on the way to a node, which may be in another sector.
	public string GetNodeSkuInSectorTowardsNodeSku(string _nodeFromSku, string _nodeToSku, bool _useLockedEdges = true)
	{
		Graph g = GetGraphBySector(GetSectorSkuOfNode(_nodeFromSku));
		if (g == null || string.IsNullOrEmpty(_nodeToSku))
		{
			return null;
		}
		// When the target is in the same sector, the target itself is the answer.
		if (GetSectorSkuOfNode(_nodeToSku) == GetSectorSkuOfNode(_nodeFromSku))
		{
			return _nodeToSku;
		}
		List<string> path = wholeMap.SearchPath(_nodeFromSku, _nodeToSku, _useLockedEdges);
		string res = null;
		if (path != null)
		{
			// Walks the whole-map path from its start and keeps the last node found in the
			// from-node's sector graph, stopping at the first node outside it. The result is null
			// when there is no path.
			foreach (string n in path)
			{
				if (!g.ContainsNode(n))
				{
					break;
				}
				res = n;
			}
		}
		return res;
	}

	// The ship's position, kept in the user's flags
	private string GetFlag(string _category, string _flag)
	{
		FlagsData f = InstanceManager.MyUserData != null ? InstanceManager.MyUserData.FlagsData : null;
		string v;
		// The user's flags take precedence once they exist. The local dictionary serves only
		// before that.
		if (f != null)
		{
			return f.GetFlagAsString(_category, _flag);
		}
		return localFlags.TryGetValue(_category + "." + _flag, out v) ? v : null;
	}

	private void SetFlag(string _category, string _flag, string _value)
	{
		FlagsData f = InstanceManager.MyUserData != null ? InstanceManager.MyUserData.FlagsData : null;
		if (f != null)
		{
			f.SetFlag(_category, _flag, _value, false);
		}
		else
		{
			localFlags[_category + "." + _flag] = _value;
		}
	}

	private string GetFirstHangarNodeSku()
	{
		// The first hangar follows the dictionary's enumeration order.
		foreach (DefinitionNode n in nodes.Values)
		{
			if (HasHangar(n.sku))
			{
				return n.sku;
			}
		}
		return null;
	}

	public string GetShipCurrentNodeSku()
	{
		string n = GetFlag(FLAGS, "node");
		// Fallback chain: the stored node, then the start node of the first main mission, then the
		// latest hangar, which itself falls back to the first hangar. The result can still be null
		// if no node has a hangar.
		if (Node(n) == null)
		{
			DefinitionNode first = DefinitionsManager.Instance.GetDefinition(RulesManager.Instance.GetFirstMainMissionSku());
			n = first != null ? RulesManager.Instance.GetMissionNodeStartSku(first) : null;
		}
		return Node(n) != null ? n : GetLatestHangarNodeSku();
	}

	public void SetShipCurrentNodeSku(string _nodeSku)
	{
		// Unknown skus are ignored, so the stored node is always one known to the loaded map.
		// Hangar nodes also become the latest hangar.
		if (Node(_nodeSku) == null)
		{
			return;
		}
		SetFlag(FLAGS, "node", _nodeSku);
		if (HasHangar(_nodeSku))
		{
			SetFlag(FLAGS, "latestHangar", _nodeSku);
		}
	}

	public string GetShipCurrentSectorSku()
	{
		return GetSectorSkuOfNode(GetShipCurrentNodeSku());
	}

	public string GetLatestHangarNodeSku()
	{
		string n = GetFlag(FLAGS, "latestHangar");
		return Node(n) != null ? n : GetFirstHangarNodeSku();
	}

	// Jump events
	public MissionData GetMissionData()
	{
		return InstanceManager.MyUserData != null ? InstanceManager.MyUserData.missionData : null;
	}

	public WorldMapEvent CalculateJumpEvent(string _nodeFromSku, string _nodeToSku, bool _showResults, bool _nullIsAllowed)
	{
		return eventManager.CalculateJumpEvent(_nodeFromSku, _nodeToSku, _showResults, _nullIsAllowed);
	}

	// The edge's battle events ("type:weight" pairs), the missions' events and the hazard.
	public void SetupWorldMapEdgeInfo(WorldMapEdgeInfo _edgeInfo, string _nodeFromSku, string _nodeToSku)
	{
		DefinitionNode e = Edge(_nodeFromSku, _nodeToSku);
		List<WorldMapEventType> mapEvents = null;
		if (e != null && !string.IsNullOrEmpty(e.Get("events")))
		{
			mapEvents = new List<WorldMapEventType>();
			RulesManager.EPower power;
			// A missing or unknown power leaves power at the enum's default value.
			Enum.TryParse(e.Get("power"), true, out power);
			foreach (string entry in e.Get("events").Split(','))
			{
				// Entries look like "battle:30,none:70". Battle entries become battle events and
				// every other type becomes a None event, with the number as the weight; an entry
				// without ':' gets weight 0.
				string[] kv = entry.Split(':');
				int weight = kv.Length > 1 ? int.Parse(kv[1]) : 0;
				WorldMapEventType t = WorldMapEventType.SkuToEType(kv[0].Trim()) == WorldMapEventType.EType.Battle
					? WorldMapEventType.GetBattleEventType(power, weight, null, null, e.Get("speechContext"), false)
					: WorldMapEventType.GetNoneEventType(weight);
				mapEvents.Add(t);
			}
		}
		MissionData md = GetMissionData();
		_edgeInfo.Setup(_nodeFromSku, _nodeToSku, mapEvents,
			md != null ? md.GetMainMissionWorldMapEdgeEvent(_nodeFromSku, _nodeToSku) : null,
			md != null ? md.GetSideMissionsWorldMapEdgeEvents(_nodeFromSku, _nodeToSku) : null,
			GetEdgeHazardSku(_nodeFromSku, _nodeToSku));
	}

	public Transaction GetRewardBattlePvEAfterLoosing()
	{
		return eventManager.GetRewardBattlePvEAfterLoosing();
	}

	// End of battle resume state
	public void EndBattle_Setup(string _stepSku, string _enemySku, string _eventTypeSku, string _reward, string _speechContext, int _hp)
	{
		// The step is written first, and its flag is what EndBattle_NeedsToBeResumed checks. A
		// null reward or speech context is stored as an empty string.
		EndBattleStepSku = _stepSku;
		SetFlag(FLAGS_END_BATTLE, "enemy", _enemySku);
		SetFlag(FLAGS_END_BATTLE, "eventType", _eventTypeSku);
		SetFlag(FLAGS_END_BATTLE, "reward", _reward ?? string.Empty);
		SetFlag(FLAGS_END_BATTLE, "speechContext", _speechContext ?? string.Empty);
		SetFlag(FLAGS_END_BATTLE, "hp", _hp.ToString());
	}

	public void EndBattle_Reset()
	{
		FlagsData f = InstanceManager.MyUserData != null ? InstanceManager.MyUserData.FlagsData : null;
		if (f != null)
		{
			// Both stores are cleared: the user's category and any local keys with the prefix. The
			// keys are copied first because removing entries while enumerating the dictionary
			// would throw.
			f.RemoveFlagsCategory(FLAGS_END_BATTLE);
		}
		foreach (string k in new List<string>(localFlags.Keys))
		{
			if (k.StartsWith(FLAGS_END_BATTLE + "."))
			{
				localFlags.Remove(k);
			}
		}
	}

	public bool EndBattle_NeedsToBeResumed()
	{
		return !string.IsNullOrEmpty(EndBattleStepSku);
	}

	public string EndBattleStepSku
	{
		get { return GetFlag(FLAGS_END_BATTLE, "step"); }
		set { SetFlag(FLAGS_END_BATTLE, "step", value); }
	}

	public int EndBattleHp
	{
		// A missing or non-numeric value reads as 0 hp.
		get { int hp; return int.TryParse(GetFlag(FLAGS_END_BATTLE, "hp"), out hp) ? hp : 0; }
	}

	public string EndBattleEnemySku
	{
		get { return GetFlag(FLAGS_END_BATTLE, "enemy"); }
	}

	public string EndBattleEventTypeSku
	{
		get { return GetFlag(FLAGS_END_BATTLE, "eventType"); }
	}

	public string EndBattleReward
	{
		get { return GetFlag(FLAGS_END_BATTLE, "reward"); }
	}

	public string EndBattleSpeechContext
	{
		get { return GetFlag(FLAGS_END_BATTLE, "speechContext"); }
	}
}
