// Keeps the 2D sorting order of the renderer it sits on (PopupOpenPack raises it above the popup).
using UnityEngine;

public class SortingLayer2D : MonoBehaviour
{
	public int orderInLayer;

	void Update()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null)
		{
			r.sortingOrder = orderInLayer;
		}
	}
}
