/*
 * Stores a graph of nodes identified by sku, each tagged with a sector sku and a type, with
 * adjacency lists, per-edge skus, optional unlock conditions tied to completed main missions, and
 * optional edge weights. SearchPath finds a fewest-hop path, and GetDepthStepsToDest turns it into
 * a step count. SectorsGraph_CalculateWeights builds a second, directed Graph of sector-border
 * nodes whose edges are weighted by step counts in this graph. Once that exists, GetStepsToDest
 * routes paths between different sectors through it. Edges are keyed as "from%to" for conditions
 * and weights, and as "from@to" for edge skus.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Graph
{
	public class Node
	{
		public enum EType
		{
			/// <summary>
			/// All matches every type when passed to GetNodes; the other values are single types.
			/// </summary>
			None = 0,
			Normal = 1,
			Link = 2,
			All = 3
		}

		private string sku;
		private string sectorSku;
		private EType type;

		public Node()
		{
		}

		public void Setup(string _sku, string _sectorSku, EType _type)
		{
			this.sku = _sku;
			this.sectorSku = _sectorSku;
			this.type = _type;
		}

		public string Sku
		{
			get { return this.sku; }
		}

		public string SectorSku
		{
			get { return this.sectorSku; }
		}

		public EType Type
		{
			get { return this.type; }
		}
	}

	/// <summary>
	/// Nodes in insertion order; null until the first AddNode.
	/// </summary>
	private List<Node> nodes;
	/// <summary>
	/// Adjacency lists: every added node has a key, and its list stays null until the node gets its
	/// first outgoing edge.
	/// </summary>
	private Dictionary<string, List<string>> edgesByNodeSku;
	private Dictionary<string, string> edgesSkus; // Linear dictionary from origin : dest (String) to edge sku
	private Dictionary<string, string> edgesUnlockConditions; // Linear dictionary from edgeId (origin + "%" + dest) to mainMissionSku
	/// <summary>
	/// Weights keyed by "from%to"; an id with no entry weighs 1, and while the dictionary is null
	/// or empty depths are plain hop counts.
	/// </summary>
	private Dictionary<string, int> edgesWeights;
	private bool isDirected = false;
	/// <summary>
	/// Cache of nodes grouped by sector sku, built lazily by GetNodesPerSectorSku.
	/// </summary>
	private Dictionary<string, List<Node>> nodesPerSectorSku;
	/// <summary>
	/// Graph of sector-border nodes, null until SectorsGraph_CalculateWeights builds it; once it is
	/// set, GetStepsToDest switches to sector routing.
	/// </summary>
	private Graph sectorsGraph;

	public Graph(bool _isDirected)
	{
		// Clear resets isDirected to false, so the requested direction has to be applied after it.
		this.Clear();
		this.SetIsDirected(_isDirected);
	}

	public void Clear()
	{
		if (this.nodes != null)
		{
			this.nodes.Clear();
		}

		if (this.edgesByNodeSku != null)
		{
			this.edgesByNodeSku.Clear();
		}

		if (this.edgesSkus != null)
		{
			this.edgesSkus.Clear();
		}

		if (this.edgesUnlockConditions != null)
		{
			this.edgesUnlockConditions.Clear();
		}

		if (this.edgesWeights != null)
		{
			this.edgesWeights.Clear();
		}

		if (this.nodesPerSectorSku != null)
		{
			this.nodesPerSectorSku.Clear();
		}

		this.SetIsDirected(false);
	}

	public void SetIsDirected(bool _value)
	{
		this.isDirected = _value;
	}

	public void AddNode(string _nodeSku, string _sectorSku, Node.EType _type)
	{
		if (this.nodes == null)
		{
			this.nodes = new List<Node>();
		}

		if (this.edgesByNodeSku == null)
		{
			this.edgesByNodeSku = new Dictionary<string, List<string>>();
		}

		// A sku that is already present is ignored, so the first sector and type given for it are
		// kept.
		if (!this.edgesByNodeSku.ContainsKey(_nodeSku))
		{
			this.edgesByNodeSku.Add(_nodeSku, null);

			Node node = new Node();
			node.Setup(_nodeSku, _sectorSku, _type);

			this.nodes.Add(node);
		}
	}

	public List<Node> GetNodes(Node.EType _type = Node.EType.All)
	{
		List<Node> nodes = null;

		// For All, the internal list itself is returned (null if no node was added); filtered
		// results are new lists.
		if (_type == Node.EType.All)
		{
			nodes = this.nodes;
		}
		else if (this.nodes != null)
		{
			nodes = new List<Node>();
			int nodesCount = this.nodes.Count;
			for (int i = 0; i < nodesCount; i++)
			{
				if (this.nodes[i].Type == _type)
				{
					nodes.Add(this.nodes[i]);
				}
			}
		}

		return nodes;
	}

	public Node GetNodeBySku(string _nodeSku)
	{
		Node result = null;

		if (_nodeSku != null && this.nodes != null)
		{
			int nodesCount = this.nodes.Count;
			for (int i = 0; i < nodesCount && result == null; i++)
			{
				if (this.nodes[i] != null && this.nodes[i].Sku == _nodeSku)
				{
					result = this.nodes[i];
				}
			}
		}

		return result;
	}

	private void BuildNodesPerSectorSku()
	{
		if (this.nodesPerSectorSku == null && this.nodes != null)
		{
			this.nodesPerSectorSku = new Dictionary<string, List<Node>>();
			int nodesCount = this.nodes.Count;
			for (int i = 0; i < nodesCount; ++i)
			{
				string sectorSku = this.nodes[i].SectorSku;
				if (!this.nodesPerSectorSku.ContainsKey(sectorSku))
				{
					this.nodesPerSectorSku.Add(sectorSku, new List<Node>());
				}
				List<Node> nodes = this.nodesPerSectorSku[sectorSku];
				nodes.Add(this.nodes[i]);
			}
		}
	}

	public List<Node> GetNodesPerSectorSku(string _sectorSku)
	{
		// The grouping is built only on the first call; nodes added afterwards do not appear in
		// the cached lists.
		if (this.nodesPerSectorSku == null)
		{
			this.BuildNodesPerSectorSku();
		}

		return (this.nodesPerSectorSku != null && this.nodesPerSectorSku.ContainsKey(_sectorSku)) ? this.nodesPerSectorSku[_sectorSku] : null;
	}

	public bool ContainsNode(string _nodeSku)
	{
		return this.GetNodeBySku(_nodeSku) != null;
	}

	/// <summary>
	/// Undirected graphs also store the reverse adjacency and edge sku, but the unlock condition is
	/// stored only under from%to, which is why IsEdgeUnlocked checks both directions. When an
	/// endpoint is unknown, AddSingleEdge adds nothing, yet the condition is still recorded.
	/// </summary>
	public void AddEdge(string _fromNodeSku, string _toNodeSku, string _edgeSku, string _unlockCondition = "")
	{
		this.AddSingleEdge(_fromNodeSku, _toNodeSku, _edgeSku);

		if (!this.isDirected)
		{
			this.AddSingleEdge(_toNodeSku, _fromNodeSku, _edgeSku);
		}

		if (!string.IsNullOrEmpty(_unlockCondition))
		{
			if (this.edgesUnlockConditions == null)
			{
				this.edgesUnlockConditions = new Dictionary<string, string>();
			}

			string edgeId = this.GetEdgeId(_fromNodeSku, _toNodeSku);

			if (this.edgesUnlockConditions.ContainsKey(edgeId))
			{
				Debug.LogWarning("Edge " + edgeId + " already have an unlock condition.");
			}
			else
			{
				this.edgesUnlockConditions.Add(edgeId, _unlockCondition);
			}
		}
	}

	private string GetEdgeId(string _nodeFromSku, string _nodeToSku)
	{
		return _nodeFromSku + "%" + _nodeToSku;
	}

	public bool ContainsEdge(string _fromNodeSku, string _toNodeSku)
	{
		bool exists = false;

		if (this.ContainsNode(_fromNodeSku) && this.ContainsNode(_toNodeSku))
		{
			List<string> edges = this.edgesByNodeSku[_fromNodeSku];
			if (edges != null)
			{
				exists = edges.Contains(_toNodeSku);
			}
		}

		return exists;
	}

	private void AddSingleEdge(string _fromNodeSku, string _toNodeSku, string _edgeSku)
	{
		// Both endpoints must already be nodes, otherwise nothing is added; AddNode creates the
		// adjacency key for every node, so the lookup below finds it.
		if (this.ContainsNode(_fromNodeSku) && this.ContainsNode(_toNodeSku))
		{
			List<string> edges = this.edgesByNodeSku[_fromNodeSku];
			if (this.edgesByNodeSku.ContainsKey(_fromNodeSku))
			{
				edges = this.edgesByNodeSku[_fromNodeSku];
			}

			if (edges == null)
			{
				edges = new List<string>();
				this.edgesByNodeSku[_fromNodeSku] = edges;
			}

			if (!edges.Contains(_toNodeSku))
			{
				edges.Add(_toNodeSku);
			}

			if (this.edgesSkus == null)
			{
				this.edgesSkus = new Dictionary<string, string>();
			}

			// A repeated from@to key keeps the first edge sku and logs an error, even though the
			// adjacency list was already de-duplicated above.
			string edgeKey = this.NodeSkusToEdgeKey(_fromNodeSku, _toNodeSku);
			if (!this.edgesSkus.ContainsKey(edgeKey))
			{
				this.edgesSkus.Add(edgeKey, _edgeSku);
			}
			else
			{
				Debug.LogError("Edge " + edgeKey + " already added.");
			}
		}
	}

	private string GetEdgeUnlockCondition(string _edgeId)
	{
		// Null when no condition was recorded for this exact direction.
		string unlockCondition = null;

		if (this.edgesUnlockConditions != null && this.edgesUnlockConditions.ContainsKey(_edgeId))
		{
			unlockCondition = this.edgesUnlockConditions[_edgeId];
		}

		return unlockCondition;
	}

	private int GetEdgeWeight(string _edgeId)
	{
		int weight = 1;

		if (this.edgesWeights != null && this.edgesWeights.ContainsKey(_edgeId))
		{
			weight = this.edgesWeights[_edgeId];
		}

		return weight;
	}

	private void SetEdgeWeight(string _edgeId, int _weight)
	{
		if (this.edgesWeights == null)
		{
			this.edgesWeights = new Dictionary<string, int>();
		}

		if (this.edgesWeights.ContainsKey(_edgeId))
		{
			this.edgesWeights[_edgeId] = _weight;
		}
		else
		{
			this.edgesWeights.Add(_edgeId, _weight);
		}
	}

	/// <summary>
	/// An edge is locked only when a condition exists in either direction and its main mission has
	/// not been completed; edges without a condition always count as unlocked.
	/// </summary>
	public bool IsEdgeUnlocked(string _nodeFromSku, string _nodeToSku)
	{
		bool result = true;

		string edgeIdSense = this.GetEdgeId(_nodeFromSku, _nodeToSku);
		string unlockCondition = this.GetEdgeUnlockCondition(edgeIdSense);
		if (unlockCondition == null)
		{
			string edgeIdContrary = this.GetEdgeId(_nodeToSku, _nodeFromSku);
			unlockCondition = this.GetEdgeUnlockCondition(edgeIdContrary);
		}
		if (unlockCondition != null)
		{
			result = InstanceManager.MyUserData.missionData.HasMainMissionBeenCompleted(unlockCondition);
		}

		return result;
	}

	public List<string> GetNodeSkusDirectlyLinked(string _nodeSku, bool _useLockedEdges = true)
	{
		// When locked edges are allowed, the stored list itself is returned, otherwise a filtered
		// copy; null when the node is unknown or has no outgoing edges.
		List<string> links = null;

		if (this.edgesByNodeSku != null && this.edgesByNodeSku.ContainsKey(_nodeSku))
		{
			links = this.edgesByNodeSku[_nodeSku];
		}

		if (links != null && !_useLockedEdges)
		{
			List<string> tmp = new List<string>();
			int count = links.Count;
			for (int i = 0; i < count; i++)
			{
				string nodeSku = links[i];
				if (this.IsEdgeUnlocked(_nodeSku, nodeSku))
				{
					tmp.Add(nodeSku);
				}
			}
			links = tmp;
		}

		return links;
	}

	private string NodeSkusToEdgeKey(string _fromNodeSku, string _toNodeSku)
	{
		return _fromNodeSku + "@" + _toNodeSku;
	}

	public string GetEdgeSku(string _fromNodeSku, string _toNodeSku)
	{
		string edgeSku = null;

		if (this.edgesSkus != null)
		{
			string edgeKey = this.NodeSkusToEdgeKey(_fromNodeSku, _toNodeSku);
			if (this.edgesSkus.ContainsKey(edgeKey))
			{
				edgeSku = this.edgesSkus[edgeKey];
			}
		}

		return edgeSku;
	}

	public int GetStepsToDest(string _fromNodeSku, string _toNodeSku, bool _useLockedEdges = true)
	{
		int steps = 0;

		// With no sectors graph, or when both nodes share a sector, the count comes from a direct
		// search. The result is 0 when either node is unknown, when no route is found, and when
		// from equals to.
		if (this.sectorsGraph == null)
		{
			steps = this.GetDepthStepsToDest(_fromNodeSku, _toNodeSku, _useLockedEdges);
		}
		else
		{
			Node nodeFrom = this.GetNodeBySku(_fromNodeSku);
			Node nodeTo = this.GetNodeBySku(_toNodeSku);
			if (nodeFrom != null && nodeTo != null)
			{
				if (nodeFrom.SectorSku == nodeTo.SectorSku)
				{
					steps = this.GetDepthStepsToDest(_fromNodeSku, _toNodeSku, _useLockedEdges);
				}
				else
				{
					// Across sectors, the count is depthA from the start to a border node of its
					// sector, plus depthB across the sectors graph to a border node of the
					// destination sector, plus depthC from the destination to that border node;
					// the smallest sum wins. Example: 2 steps to border B, a B-to-C sectors edge
					// of weight 3, then 1 step between C and the destination gives 6.
					List<Node> nodesFrom = this.sectorsGraph.GetNodesPerSectorSku(nodeFrom.SectorSku);
					if (nodesFrom != null)
					{
						List<Node> nodesTo = this.sectorsGraph.GetNodesPerSectorSku(nodeTo.SectorSku);
						if (nodesTo != null)
						{
							int nodesFromCount = nodesFrom.Count;
							int nodesToCount = nodesTo.Count;
							int depth;
							Node nodeInSectorsGraphFrom;
							Node nodeInSectorsGraphTo;
							int resultDepth = int.MaxValue;

							for (int i = 0; i < nodesFromCount; i++)
							{
								nodeInSectorsGraphFrom = nodesFrom[i];
								int depthA;
								if (_fromNodeSku == nodeInSectorsGraphFrom.Sku)
								{
									depthA = 0;
								}
								else
								{
									depthA = this.GetDepthStepsToDest(_fromNodeSku, nodeInSectorsGraphFrom.Sku, _useLockedEdges);
								}
								// A depth of 0 means no path, so a border node is used only when
								// it is reachable or is the start node itself.
								if (depthA > 0 || _fromNodeSku == nodeInSectorsGraphFrom.Sku)
								{
									for (int j = 0; j < nodesToCount; j++)
									{
										nodeInSectorsGraphTo = nodesTo[j];
										int depthC;
										int depthB = this.sectorsGraph.GetDepthStepsToDest(nodeInSectorsGraphFrom.Sku, nodeInSectorsGraphTo.Sku, _useLockedEdges);
										if (depthB > 0)
										{
											if (_toNodeSku == nodeInSectorsGraphTo.Sku)
											{
												depthC = 0;
											}
											else
											{
												depthC = this.GetDepthStepsToDest(_toNodeSku, nodeInSectorsGraphTo.Sku, _useLockedEdges);
											}
											// Same rule on the destination side: the border node
											// must be reachable from the destination or be the
											// destination itself.
											if (depthC > 0 || _toNodeSku == nodeInSectorsGraphTo.Sku)
											{
												depth = depthA + depthB + depthC;

												if (depth < resultDepth)
												{
													resultDepth = depth;
												}

											}
										}
									}
								}
							}

							// A result still at int.MaxValue means no combination connected, and
							// steps stays 0.
							if (resultDepth < int.MaxValue)
							{
								steps = resultDepth;
							}
						}
					}
				}
			}
		}

		return steps;
	}

	public int GetDepthStepsToDest(string _fromNodeSku, string _toNodeSku, bool _useLockedEdges = true)
	{
		int depth = 0;
		List<string> path = this.SearchPath(_fromNodeSku, _toNodeSku, _useLockedEdges);

		if (path != null && path.Count > 1)
		{
			// Example: the path A,B,C gives 2 without weights; with weights it is the sum of the
			// A%B and B%C weights, each defaulting to 1.
			if (this.edgesWeights == null || this.edgesWeights.Count == 0)
			{
				// All edges have weight equal 1

				depth = path.Count - 1;
			}
			else
			{
				for (int i = 1; i < path.Count; i++)
				{
					string edgeId = this.GetEdgeId(path[i - 1], path[i]);
					depth += this.GetEdgeWeight(edgeId);
				}
			}
		}

		return depth;
	}

	/// <summary>
	/// Best-first search in which every hop costs 1, so the returned path has the fewest edges, and
	/// edge weights play no part here. A node is marked visited only when it is expanded, so it can
	/// be queued more than once. Returns the skus from start to end, or an empty list when end
	/// cannot be reached.
	/// </summary>
	public List<string> SearchPath(string start, string end, bool useLockedEdges = true)
	{
		PriorityQueue<List<string>> queue = new PriorityQueue<List<string>>();

		List<string> visited = new List<string>();

		List<string> startPath = new List<string>();
		startPath.Add(start);
		queue.Enqueue(0.0f, startPath);

		while (queue.size() > 0)
		{
			float pathWeight = 0.0f;
			List<string> path = queue.Dequeue(out pathWeight);
			string v = path[path.Count - 1];

			if (v == end)
			{
				return path;
			}

			List<string> edges = this.GetNodeSkusDirectlyLinked(v, useLockedEdges);
			for (int cnt = edges != null ? edges.Count : 0, j = 0; j < cnt; j++)
			{
				string w = edges[j];

				int visitedCount = visited.Count;
				bool vertexFound = false;
				for (int k = 0; k < visitedCount; k++)
				{
					if (visited[k] == w)
					{
						vertexFound = true;
						break;
					}
				}
				if (!vertexFound)
				{
					List<string> newPath = new List<string>(path);
					newPath.Add(w);
					queue.Enqueue(pathWeight + 1, newPath);
				}
			}

			visited.Add(v);
		}

		// Path not found

		return new List<string>();
	}

	/// <summary>
	/// Checks every node with GetStepsToDest, locked edges included; with _steps 0 it matches the
	/// start node and also every node that GetStepsToDest cannot reach.
	/// </summary>
	public List<string> GetNodesAtSteps(string _fromNodeSku, int _steps)
	{
		List<string> nodes = new List<string>();

		List<Node> allNodes = this.GetNodes();
		string id;
		foreach (Node node in allNodes)
		{
			id = node.Sku;
			if (this.GetStepsToDest(_fromNodeSku, id) == _steps)
			{
				if (!nodes.Contains(id))
				{
					nodes.Add(id);
				}
			}
		}

		return nodes;
	}

	#region GRAPH BY SECTORS

	/// <summary>
	/// First pass: every unlocked edge that crosses sectors adds both endpoints and a directed
	/// from-to edge to the sectors graph; the reverse edge appears when the neighbour's adjacency
	/// holds the link back. Second pass: each pair of border nodes in the same sector with an
	/// unlocked path in this graph gets an edge, so routes can cross a sector between its borders.
	/// </summary>
	private void SectorsGraph_Build()
	{
		if (this.sectorsGraph == null)
		{
			List<Node> nodes = this.GetNodes();
			if (nodes != null)
			{
				this.sectorsGraph = new Graph(true);

				int nodeCount = nodes.Count;
				Node nodeOriginal;
				Node nodeNeighbour;
				List<string> nodeNeighboursSkus;
				for (int i = 0; i < nodeCount; i++)
				{
					nodeOriginal = nodes[i];

					nodeNeighboursSkus = this.GetNodeSkusDirectlyLinked(nodeOriginal.Sku);
					if (nodeNeighboursSkus != null)
					{
						int nodeNeigboursCount = nodeNeighboursSkus.Count;
						for (int j = 0; j < nodeNeigboursCount; j++)
						{
							nodeNeighbour = this.GetNodeBySku(nodeNeighboursSkus[j]);
							if (nodeOriginal.SectorSku != nodeNeighbour.SectorSku && this.IsEdgeUnlocked(nodeOriginal.Sku, nodeNeighbour.Sku))
							{
								this.SectorsGraph_AddNode(nodeOriginal.Sku, nodeOriginal.SectorSku, nodeOriginal.Type);
								this.SectorsGraph_AddNode(nodeNeighbour.Sku, nodeNeighbour.SectorSku, nodeNeighbour.Type);
								this.SectorsGraph_AddEdge(nodeOriginal.Sku, nodeNeighbour.Sku);
							}
						}
					}
				}

				// Add edge when there are points in the same sector that are not directly linked

				if (this.sectorsGraph != null && this.sectorsGraph.GetNodes() != null)
				{
					nodes = this.sectorsGraph.GetNodes();
					nodeCount = nodes.Count;
					for (int i = 0; i < nodeCount; i++)
					{
						nodeOriginal = nodes[i];
						for (int j = 0; j < nodeCount; j++)
						{
							if (j != i)
							{
								nodeNeighbour = nodes[j];
								if (nodeOriginal.SectorSku == nodeNeighbour.SectorSku)
								{
									// false excludes locked edges, and a depth of 0 means there is
									// no unlocked path.
									int depth = this.GetDepthStepsToDest(nodeOriginal.Sku, nodeNeighbour.Sku, false);
									if (depth > 0)
									{
										this.SectorsGraph_AddEdge(nodeOriginal.Sku, nodeNeighbour.Sku);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Marks every existing sectors-graph weight as -1 so that CalculateWeights recomputes all of
	/// them.
	/// </summary>
	private void SectorsGraph_ResetWeights()
	{
		if (this.sectorsGraph != null && this.sectorsGraph.edgesWeights != null)
		{
			foreach (string key in this.sectorsGraph.edgesWeights.Keys.ToList())
			{
				this.sectorsGraph.edgesWeights[key] = -1;
			}
		}
	}

	/// <summary>
	/// The structure is built only once; each call resets the weights, then sets each sectors edge
	/// to the step count between its endpoints in this graph over unlocked edges only. Each weight
	/// is written for both directions, so the reverse edge is skipped once its value is no longer
	/// -1. A result of 0 (no unlocked path) is stored as it is.
	/// </summary>
	public void SectorsGraph_CalculateWeights()
	{
		if (this.sectorsGraph == null)
		{
			this.SectorsGraph_Build();
		}

		if (this.sectorsGraph != null)
		{
			this.SectorsGraph_ResetWeights();

			List<Node> nodes = this.sectorsGraph.GetNodes();
			if (nodes != null)
			{
				int nodesCount = nodes.Count;
				for (int i = 0; i < nodesCount; i++)
				{
					Node nodeOriginal = nodes[i];

					List<string> nodeNeighboursSkus = this.sectorsGraph.GetNodeSkusDirectlyLinked(nodeOriginal.Sku);
					if (nodeNeighboursSkus != null)
					{
						int nodeNeigboursCount = nodeNeighboursSkus.Count;
						for (int j = 0; j < nodeNeigboursCount; j++)
						{
							Node nodeNeighbour = this.sectorsGraph.GetNodeBySku(nodeNeighboursSkus[j]);
							int nodeNeighbourWeight;
							string edgeId = this.GetEdgeId(nodeOriginal.Sku, nodeNeighbour.Sku);
							nodeNeighbourWeight = this.sectorsGraph.GetEdgeWeight(edgeId);
							if (nodeNeighbourWeight == -1)
							{
								nodeNeighbourWeight = this.GetDepthStepsToDest(nodeOriginal.Sku, nodeNeighbour.Sku, false);
								this.sectorsGraph.SetEdgeWeight(edgeId, nodeNeighbourWeight);
								this.sectorsGraph.SetEdgeWeight(this.GetEdgeId(nodeNeighbour.Sku, nodeOriginal.Sku), nodeNeighbourWeight);
							}
						}
					}
				}
			}
		}
	}

	private void SectorsGraph_PrintWeights()
	{
		// Logs each weight entry of the instance it is called on; nothing is logged while that
		// weight dictionary is null.
		if (this.edgesWeights != null)
		{
			Debug.Log("---------------------------- SECTORS GRAPH --------------------------------");
			foreach (KeyValuePair<string, int> entry in this.edgesWeights)
			{
				Debug.Log(entry.Key + " = " + entry.Value);
			}
		}
	}

	private void SectorsGraph_AddNode(string _nodeSku, string _sectorSku, Node.EType _type)
	{
		// Creates an undirected sectors graph only if none exists; SectorsGraph_Build creates a
		// directed one before calling this.
		if (this.sectorsGraph == null)
		{
			this.sectorsGraph = new Graph(false);
		}

		if (!this.sectorsGraph.ContainsNode(_nodeSku))
		{
			this.sectorsGraph.AddNode(_nodeSku, _sectorSku, _type);
		}
	}

	private void SectorsGraph_AddEdge(string _fromNodeSku, string _toNodeSku)
	{
		if (this.sectorsGraph == null)
		{
			this.sectorsGraph = new Graph(false);
		}

		// The edge sku is looked up in this graph, so same-sector links that are not direct edges
		// get a null sku. The -1 weight marks the edge as not yet computed by
		// SectorsGraph_CalculateWeights.
		this.sectorsGraph.AddEdge(_fromNodeSku, _toNodeSku, this.GetEdgeSku(_fromNodeSku, _toNodeSku));
		string edgeId = this.GetEdgeId(_fromNodeSku, _toNodeSku);
		this.sectorsGraph.SetEdgeWeight(edgeId, -1);
	}

	#endregion
}
