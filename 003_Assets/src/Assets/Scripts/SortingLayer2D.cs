/*
 * Pushes the stored order to the object's Renderer on Awake and on every set; with no Renderer
 * nothing changes.
 */
using UnityEngine;

public class SortingLayer2D : MonoBehaviour
{
	[SerializeField]
	private int order;

	public int orderInLayer
	{
		get { return order; }
		set
		{
			order = value;
			Apply();
		}
	}

	private void Awake()
	{
		Apply();
	}

	private void Apply()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.sortingOrder = order;
		}
	}
}
