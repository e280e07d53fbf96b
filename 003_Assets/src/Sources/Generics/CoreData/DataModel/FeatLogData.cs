/*
 * Stores the player's feat progress as a tree of counters addressed by string paths, and converts
 * it to and from SimpleJSON. FeatLogData owns the root Node. The root is created only by LoadData,
 * so reads return 0 and writes are dropped until data has been loaded once. Node resolves a path
 * one element per recursion level. Reads sum a whole subtree and let the element "any" stand for
 * every branch at a level, while writes set one node's own counter and create missing nodes on the
 * way.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FeatLogData
{
    public const string ATT_ALL = "any";
    public const string ATT_NONE = null;
    private const string DEBUG_TAG = "[FEAT] ";

    /// <summary>
    /// Root of the tree; stays null until the first LoadData, and Clear only empties it rather than
    /// discarding it.
    /// </summary>
    Node graph;
    public FeatLogData()
    {
    }

    #region Data Management
    public void Clear()
    {
        if (graph != null)
        {
            graph.Clear();
        }
    }

    /// <summary>
    /// Reuses the existing root: Clear empties it, then Node.LoadData refills it. A null _data
    /// still leaves an empty root, which is enough to enable GetAmount and SetAmount.
    /// </summary>
    public void LoadData(JSONNode _data)
    {
        Clear();
        if (graph == null)
        {
            graph = new Node();
        }
        if (_data != null)
        {
            graph.LoadData(_data);
        }
    }

    public JSONNode ToJSON()
    {
        return graph != null ? graph.ToJSON() : null;
    }
    #endregion

    #region numeric info
    /// <summary>
    /// Returns the total of the whole subtree at the path, so ["battle","pve"] counts every pve
    /// battle whatever the deeper elements are.
    /// </summary>
    public long GetAmount(string[] _pathArray)
    {
        return graph != null ? graph.GetAmount(_pathArray, 0) : 0;
    }

    public void SetAmount(string[] _pathArray, long _value)
    {
        if (graph != null)
        {
            // A negative value is reported to the backend with the query, the new value and the
            // current total, and is then still written below.
            if (_value < 0)
            {
                Dictionary<string, string> debugMap = new Dictionary<string, string>();
                debugMap["query"] = FeatManager.PathArrayToPath(_pathArray);
                debugMap["amount"] = _value + string.Empty;
                debugMap["amountBefore"] = GetAmount(_pathArray) + string.Empty;
                InstanceManager.RequestNetwork.DebugAction("FeatLogData.SetAmount", debugMap);
            }
            graph.SetAmount(_pathArray, _value, 0);
        }
    }
    #endregion

    #region debug
    public static void Log(string _msg)
    {
        Debug.Log(DEBUG_TAG + _msg);
    }

    public static void LogError(string _msg)
    {
        Debug.LogError(DEBUG_TAG + _msg);
    }
    #endregion

    #region Internal Node class
    /// <summary>
    /// One tree level: its own counter plus children keyed by path element. A child's Sku equals
    /// its key in the parent, while the root's Sku stays null.
    /// </summary>
    class Node
    {
        /// <summary>
        /// Key under which an object-shaped node stores its own counter next to its children in
        /// JSON.
        /// </summary>
        const string ATT_LEGACY = "legacy";
        public const string ATT_ALL = "any";
        public const string ATT_NONE = null;

        long amount;
        Dictionary<string, Node> nodes;
        public Node() { }
        public string Sku { get; set; }

        #region Data Management
        /// <summary>
        /// The children dictionary is emptied but kept, so a cleared node that once had children
        /// still serializes as an object in ToJSON.
        /// </summary>
        public void Clear()
        {
            Sku = null;
            amount = 0;
            if (nodes != null)
            {
                nodes.Clear();
            }
        }

        /// <summary>
        /// True when _sku names this node itself or one of its direct children; deeper levels are
        /// not searched.
        /// </summary>
        public bool ContainsNode(string _sku)
        {
            bool result = Sku == _sku;
            if (!result && nodes != null)
            {
                foreach (KeyValuePair<string, Node> kvp in nodes)
                {
                    if (kvp.Key == (_sku))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public void AddNode(string _sku, Node _node)
        {
            // registers the child node
            if (_node != null && _sku != null)
            {
                if (nodes == null)
                {
                    nodes = new Dictionary<string, Node>();
                }
                // On a duplicate key the error is logged and the existing child is kept; the new
                // node is not attached and its Sku stays unset.
                if (nodes.ContainsKey(_sku))
                {
                    FeatLogData.LogError("This node already has a node called " + _sku);
                }
                else
                {
                    _node.Sku = _sku;
                    nodes.Add(_sku, _node);
                }
            }

        }

        #endregion

        #region numeric info
        /// <summary>
        /// Own counter plus every descendant's counter, summed depth-first.
        /// </summary>
        private long GetAll()
        {
            long amount = this.amount;
            if (nodes != null)
            {
                foreach (KeyValuePair<string, Node> kvp in nodes)
                {
                    amount += kvp.Value.GetAll();
                }
            }
            return amount;
        }

        /// <summary>
        /// Reads the total for _skus from _fromIndex on; this node sits one level below
        /// _skus[_fromIndex - 1]. Example: under a battle node holding pve/win=2, pve/lose=1 and
        /// pvp/win=4, the path ["battle","any","win"] reaches "any" at index 1, asks each child for
        /// index 2 and returns 2 + 4 = 6. A null array or an unmatched element gives 0.
        /// </summary>
        public long GetAmount(string[] _skus, int _fromIndex)
        {
            long amount = 0;
            string sku = null;
            if (_skus != null)
            {
                int size = _skus.Length;
                if (_fromIndex < size)
                {
                    sku = _skus[_fromIndex];
                    // Last element: a matching child returns that child's subtree total. Otherwise
                    // "any", or an element equal to this node's own Sku that does not repeat the
                    // previous element, returns this node's subtree total.
                    if (_fromIndex == size - 1)
                    {
                        if (nodes != null && nodes.ContainsKey(sku))
                        {
                            amount = nodes[sku].GetAll();
                        }
                        else if (sku == ATT_ALL || (Sku == sku && (_fromIndex == 0 || _skus[_fromIndex - 1] != sku)))
                        {
                            amount = GetAll();
                        }
                    }
                    else if (sku == ATT_ALL)
                    {
                        // look how many nexts are "any"
                        int next = _fromIndex + 1;
                        // Counts the run of "any" elements only to learn whether anything concrete
                        // follows. The recursion below still advances one level at a time, so each
                        // "any" consumes one level.
                        while (next < size && _skus[next] == ATT_ALL)
                        {
                            next++;
                        }

                        // Example: ["fleet","any","any"] reaches the end of the run at the fleet
                        // node and returns the fleet subtree total directly.
                        if (next == size)
                        {
                            // all left is "any"
                            amount = GetAll();
                        }
                        else if (nodes != null)
                        {
                            // query the children for the rest
                            foreach (KeyValuePair<string, Node> kvp in nodes)
                            {
                                amount += kvp.Value.GetAmount(_skus, _fromIndex + 1);
                            }

                        }
                    }
                    else if (nodes != null && nodes.ContainsKey(sku))
                    {
                        amount = nodes[sku].GetAmount(_skus, _fromIndex + 1);
                    }
                }
            }
            return amount;

        }

        /// <summary>
        /// Overwrites, rather than adds to, the counter of the node named by the last element,
        /// creating missing nodes along the path. Only that node's own counter changes, so if it
        /// has children, GetAmount on the same path still adds their totals.
        /// </summary>
        public void SetAmount(string[] _query, long _amount, int _fromIndex)
        {
            if (_query != null && _fromIndex < _query.Length)
            {
                string sku = _query[_fromIndex];
                if (_fromIndex == _query.Length - 1)
                {
                    // last object, we must save it here
                    if (nodes != null && nodes.ContainsKey(sku))
                    {
                        // Only the existing child's own counter is replaced; its children keep
                        // their counts.
                        nodes[sku].amount = _amount;
                    }
                    else if (Sku != sku || (_fromIndex > 0 && _query[_fromIndex - 1] == sku))
                    {
                        // it is not just the name

                        // create a node for it
                        Node node = new Node();
                        // AddNode gives the new child its Sku from the element.
                        AddNode(sku, node);
                        node.amount = _amount;
                    }
                    else
                    {
                        // this is the name, save data in this node
                        amount = _amount;
                    }
                }
                else if (nodes != null && nodes.ContainsKey(sku))
                {
                    // we already have this node
                    nodes[sku].SetAmount(_query, _amount, _fromIndex + 1);
                }
                else
                {
                    // create
                    Node node = new Node();
                    // if it is not the last one, continue recursion
                    if (_fromIndex < _query.Length - 1)
                    {
                        // The new node is filled by recursion before it is attached, so the rest
                        // of the path is built bottom-up.
                        node.SetAmount(_query, _amount, _fromIndex + 1);
                    }
                    else
                    {
                        node.amount = _amount;
                    }
                    AddNode(sku, node);
                }
            }

        }

        /// <summary>
        /// A plain value becomes this node's counter. An object becomes one child per key, except
        /// "legacy", which sets this node's own counter. For example, {"win":3,"legacy":1} gives
        /// counter 1 and a child "win" with counter 3.
        /// </summary>
        public void LoadData(JSONNode _data)
        {
            Clear();

            if (_data != null)
            {
                JSONClass dataAsObject = _data.AsObject;
                if (dataAsObject == null)
                {
                    amount = _data.AsLong;
                }
                else
                {
                    //load children nodes
                    Dictionary<string, JSONNode> dict = dataAsObject.m_Dict;
                    foreach (KeyValuePair<string, JSONNode> kvp in dict)
                    {
                        if (kvp.Key == ATT_LEGACY)
                        {
                            amount = kvp.Value.AsLong;
                        }
                        else
                        {
                            Node node = new Node();
                            node.LoadData(kvp.Value);
                            AddNode(kvp.Key, node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of LoadData. A node with a children dictionary becomes an object and adds its
        /// own counter as "legacy" only when it is positive. A node without one becomes a bare
        /// number.
        /// </summary>
        public JSONNode ToJSON()
        {
            JSONNode result = null;
            if (nodes != null)
            {
                result = new JSONClass();
                JSONNode json = new JSONClass();

                foreach (KeyValuePair<string, Node> kvp in nodes)
                {
                    json.Add(kvp.Key, kvp.Value.ToJSON());
                }
                if (amount > 0)
                {
                    json.Add(ATT_LEGACY, new JSONData(amount));
                }
                result = json;
            }
            else
            {
                result = new JSONData(amount);
            }
            return result;
        }
        #endregion
    }

    #endregion
}
