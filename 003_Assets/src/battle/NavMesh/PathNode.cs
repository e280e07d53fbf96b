/*
 * Holds one node of a weighted, directed graph placed in the scene. Each node lists its outgoing
 * connections with a cost, and Pathfinding.SearchPath walks those lists. GetCostTo returns the
 * cost of the direct edge to a given node. In the editor every node draws a blue sphere. A
 * selected node also draws colored arrows to its neighbours, with each cost printed at the edge
 * midpoint.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PathNode : MonoBehaviour, EventListener
{
	[System.Serializable]
	public class SConnection
	{
		public PathNode node;
		public float val;

		public SConnection()
		{
			node = null;
			val = 0;
		}

		public SConnection(PathNode n, float v)
		{
			node = n;
			val = v;
		}
	}

	/// <summary>
	/// Scales arrow colors: a cost of 0 gives hue 0.5, and a cost equal to this value gives hue 0.
	/// </summary>
	static public float maxNodeValue = 5;
	public int floor;
	public List<SConnection> connections = new List<SConnection>();
	
	public void Start()
	{
	}

	public void AddConnection(PathNode n, float val)
	{
		connections.Add(new SConnection(n, val));
	}
	
	/// <summary>
	/// Scans the connections in order and returns the cost of the first edge to n, so with
	/// duplicate edges only the first counts. Returns positive infinity when n is not a neighbour.
	/// </summary>
	public float GetCostTo(PathNode n)
	{
		int count = connections.Count;
		for (int i = 0; i < count; ++i)
		{
			if (connections[i].node == n)
			{
				return connections[i].val;
			}
		}

		return System.Single.PositiveInfinity;
	}

	void OnDestroy()
	{
		if (EventManager.Instance != null)
		{
		}
	}

	void OnDrawGizmos()
	{
		//draw node;
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(gameObject.transform.position, 0.1f);
	}

	void OnDrawGizmosSelected()
	{
		DrawGizmosArrows();
	}

	public void DrawGizmosArrows()
	{
		foreach(var c in connections)
		{
			Gizmos.color = Color.white;
			//draw arrows
			if(c.node)
			{
				//semaforo
				//hardcoded max and min values
				float val = c.val/maxNodeValue;
				// Example: cost 2.5 with max 5 gives 0.5, which inverts to 0.5 and becomes hue
				// 0.25.
				val = 1-val;
				float hue = val*0.5f;
				Gizmos.color = HUEtoRGB(hue); 
				
				DrawArrow.ForGizmo(gameObject.transform.position, 
				    c.node.gameObject.transform.position - 
				    gameObject.transform.position,
				    0.25f,
				    20);
				
				TextGizmo.Draw(this.transform.position + (c.node.transform.position - this.transform.position) * 0.5f, c.val.ToString());
			}
		}
	}
	
	public Color HUEtoRGB(float H)
	{
		// The channels are unclamped linear ramps. For example, H 0.25 gives (0.5, 1.5, -0.5), and
		// Normalize then scales that vector to unit length.
		float R = Mathf.Abs(H * 6 - 3) - 1;
		float G = 2 - Mathf.Abs(H * 6 - 2);
		float B = 2 - Mathf.Abs(H * 6 - 4);
		Vector3 v = new Vector3(R, G, B);
		v.Normalize();
		return new Color(v.x, v.y, v.z, 1);
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
	}
}
