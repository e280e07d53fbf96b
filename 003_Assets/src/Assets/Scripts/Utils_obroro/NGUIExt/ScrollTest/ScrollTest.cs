/*
 * Sets up a WorldMap2DScroll over a container of sprite nodes. StartNodes records the active
 * sprite children and their bounding box as the map, StartWindow sizes the visible window from the
 * screen, and the scroll is then centered on a chosen node. Update detects a change to
 * centerScrollInNodeIndex and starts an animated recentering.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollTest : MonoBehaviour 
{
	public Transform			nodesContainer;
	public List<UISprite>		nodeViews;
	public WorldMap2DScroll		scroll;
	
	// Window where scroll is positioned
	public float	windowX;
	public float	windowY;
	public int		windowWidth;
	public int		windowHeight;
	
	// Where to position the window
	public int 		centerScrollInNodeIndex = -1;
	/// <summary>
	/// Holds the last index acted on, so Update recenters only when the requested index changes.
	/// </summary>
	private int 	centerScrollInNodeIndexLast = -1;
	
	private void Start()
	{
		StartNodes();

		StartWindow();
		
		if (centerScrollInNodeIndex > - 1)
		{
			SetScrollCenteredAtNodeIndex(centerScrollInNodeIndex, true);
			centerScrollInNodeIndexLast = centerScrollInNodeIndex;
		}
	}
	
	private void StartNodes()
	{
		if (nodesContainer != null && scroll != null)
		{
			Transform		trans = nodesContainer.transform;
			int				childCountTotal = trans.childCount;

			int boundsMinX = int.MaxValue;
			int boundsMaxX = int.MinValue;

			int boundsMaxY = int.MinValue;
			int boundsMinY = int.MaxValue;
			
			for (int i = 0; i < childCountTotal; i++)
			{
				Transform		trans2 = trans.GetChild(i);
				if (trans2 != null)
				{
					GameObject		child = trans2.gameObject;
					
					if (child.activeSelf)
					{
						UISprite		sprite = child.GetComponent<UISprite>();
						
						if (sprite != null)
						{
							// Sprites are appended, so indices match the order of active sprite
							// children only if the list starts empty.
							if (nodeViews != null)
							{
								nodeViews.Add(sprite);
							}

							// Positions are truncated to int and half sizes use integer division.
							// For example, width 101 at x 50.7 gives bounds 0 to 100.
							int	hWidth = sprite.width / 2;
							
							int localMinX = (int)trans2.localPosition.x - hWidth;
							
							int localMaxX = (int)trans2.localPosition.x + hWidth;
							
							if (localMinX < boundsMinX) boundsMinX = localMinX;
							if (localMaxX > boundsMaxX) boundsMaxX = localMaxX;
							
							// And the vertical
							
							int hHeight = sprite.height / 2;

							int localMaxY = (int)trans2.localPosition.y + hHeight;

							int localMinY = (int)trans2.localPosition.y - hHeight;

							if (localMaxY > boundsMaxY) boundsMaxY = localMaxY;
							if (localMinY < boundsMinY) boundsMinY = localMinY;
						}
					}
				}
			}
			
			// Bounds are in the container's local space. With no active sprite child they stay at
			// int.MaxValue and int.MinValue.
			scroll.SetMapRoot(nodesContainer, boundsMinX, boundsMaxX, boundsMaxY, boundsMinY);
		}
	}

	private UISprite GetNodeView(int _index)
	{
		UISprite result = null;

		if ((nodeViews != null) && (_index > -1) && (_index < nodeViews.Count))
		{
			result = nodeViews[_index];
		}

		return result;
	}
	
	private void SetScrollCenteredAtNodeIndex(int _index, bool _immmediately)
	{
		UISprite node = GetNodeView(_index);

		if (node != null)
		{
			if (scroll != null)
			{
				// Only an animated move locks dragging. OnScrollCenteredAtNodeIndex, passed as the
				// completion callback, unlocks it.
				if (!_immmediately) scroll.SetIsDraggable(false);

				scroll.SetScrollCenteredAtPosition(node.transform.localPosition, _immmediately, new EventDelegate.Callback(OnScrollCenteredAtNodeIndex));
			}
		}
	}

	private void OnScrollCenteredAtNodeIndex()
	{
		scroll.SetIsDraggable(true);
	}
	
	private void StartWindow()
	{
		if (scroll != null)
		{
			UIRoot ancestorUIRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			float scaleRatio = (float) ancestorUIRoot.activeHeight / (float) Screen.height;
			float width = Mathf.Ceil(Screen.width * scaleRatio);
			float height = Mathf.Ceil(Screen.height * scaleRatio);
			// The position is the center of a window of this size placed flush with the top-left
			// of the screen in UI units, then shifted right by windowX and down by windowY. For
			// example, 1280x720 at ratio 1 with a 400x300 window gives -440, 210.
			scroll.SetWindow((-width+windowWidth)/2f + windowX, (height-windowHeight)/2f - windowY, windowWidth, windowHeight, 0);
		}
	}
	
	private void Update()
	{
		if (centerScrollInNodeIndex > -1 && (centerScrollInNodeIndex != centerScrollInNodeIndexLast))
		{
			centerScrollInNodeIndexLast = centerScrollInNodeIndex;
			SetScrollCenteredAtNodeIndex(centerScrollInNodeIndex, false);
		}
	}
}
