/*
 * Spreads the active children of this object evenly along x or y across a span of size units
 * centered on the local origin, leaving equal gaps before, between and after them. A size of 0 is
 * replaced on first use by a screen-derived span and kept from then on.
 */
using UnityEngine;

public class DistributeArea : MonoBehaviour
{

	public DistributionOptions distribution;
	public enum DistributionOptions
	{
		Horizontal,
		Vertical,
	};

	public int size;

	public bool useLocalPosition = true;

	private void Start()
	{
		Distribute();
	}

	public void Distribute()
	{
		if (distribution == DistributionOptions.Horizontal)
		{
			DistributeHorizontal();
		}
		else
		{
			DistributeVertical();
		}
	}

	private void DistributeHorizontal()
	{
		if (size == 0)
		{
			UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
			// Example: an activeHeight of 640 on a 1136x640 screen gives a span of 1136.
			size =(int)(root.activeHeight *((float)Screen.width / (float)Screen.height));
		}
		
		int childCount = transform.childCount;
		int objectsWidth = 0;

		Rect rect;
		GameObject go;
		for (int i = 0; i < childCount; i++)
		{
			go = transform.GetChild(i).gameObject;
			if (!go.activeSelf)
			{
				continue;
			}
			rect = MyUtils.GetContainerRect(transform.GetChild(i).gameObject, useLocalPosition);
			objectsWidth += Mathf.CeilToInt(rect.width);
		}

		int totalWidth = size - objectsWidth;
		// childCount includes inactive children, and integer division drops the remainder of the
		// gap.
		int separation = totalWidth / (childCount + 1);
		
		Transform child;
		
		
		float left = -size / 2f + separation;
		
		objectsWidth = 0;
		Vector3 localPos;

		int j = 0;
		for (int i = 0; i < childCount ; i++) 
		{
			child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			rect = MyUtils.GetContainerRect(child.gameObject, useLocalPosition);
			
			localPos = child.localPosition;
			// Example: size 400 with two 100-wide children gives a gap of 66, left of -134 and
			// centers at -84 and 82.
			localPos.x = left + rect.width / 2f + separation * j + objectsWidth;

			objectsWidth += Mathf.CeilToInt(rect.width);
			
			child.localPosition = localPos;
			j ++;
		}
	}

	private void DistributeVertical()
	{
		if (size == 0)
		{
			// Screen.height is in pixels, unlike the UIRoot-based width used horizontally.
			size = Screen.height;
		}
		
		int childCount = transform.childCount;
		int objectsHeight = 0;
		
		Rect rect;
		GameObject go;
		for (int i = 0; i < childCount; i++)
		{
			go = transform.GetChild(i).gameObject;
			if (!go.activeSelf)
			{
				continue;
			}
			// Vertical layout always measures without the local-position option, and the first
			// active child gets the lowest y.
			rect = MyUtils.GetContainerRect(transform.GetChild(i).gameObject, false);
			objectsHeight += Mathf.CeilToInt(rect.height);
		}
		
		int totalHeight = size - objectsHeight;
		int separation = totalHeight / (childCount + 1);
		
		Transform child;
		
		
		float left = -size / 2f + separation;
		
		objectsHeight = 0;
		Vector3 localPos;
		
		int j = 0;
		for (int i = 0; i < childCount ; i++) 
		{	
			child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			rect = MyUtils.GetContainerRect(child.gameObject, false);
			
			localPos = child.localPosition;
			localPos.y = left + rect.height / 2f + separation * j + objectsHeight;
			
			objectsHeight += Mathf.CeilToInt(rect.height);
			
			child.localPosition = localPos;
			j ++;
		}
	}


}
