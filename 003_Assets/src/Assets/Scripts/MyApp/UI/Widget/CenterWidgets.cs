/*
 * Lays out the direct child widgets of this object in one horizontal row centered on x = 0,
 * skipping inactive ones and leaving separation units between neighbours. The children and their
 * starting widths are captured once, on the first layout; Update then repeats the layout whenever
 * an active child's width differs from the width last applied.
 */
using UnityEngine;
using System.Collections.Generic;

public class CenterWidgets : MonoBehaviour
{

	public int separation;
	private List<UIWidget> widgets;
	private List<int> widtgetsWidth;
	private List<int> oldWidth;
	private int widgetsCount = 0;

	private void Start () 
	{
		DoCenterWidgets();
	}

	private void GetWidgets()
	{
		UIWidget[] allWidgets = GetComponentsInChildren<UIWidget>();
		widgets = new List<UIWidget>();
		widtgetsWidth = new List<int>();
		oldWidth = new List<int>();
		for (int i = 0; i < allWidgets.Length; i++) 
		{	
			// Only direct children count; GetComponentsInChildren also returns this object's own
			// widget and deeper descendants.
			if (allWidgets[i].transform.parent == transform && allWidgets[i].transform != transform)
			{
				widgets.Add(allWidgets[i]);
				widtgetsWidth.Add(allWidgets[i].width);
				oldWidth.Add(allWidgets[i].width);
			}
		}
		widgetsCount = widgets.Count;
	}

	public void DoCenterWidgets()
	{
		if (widgets == null)
		{
			GetWidgets();
		}
		int width = 0;
		int activeCount = 0;
		UIWidget widget;
		for (int i = 0; i < widgetsCount; i++) 
		{
			widget = widgets[i];
			if (widget.gameObject.activeSelf)
			{
				widget.width = widtgetsWidth[i];
				UILabel label = widget as UILabel;
				if (label != null)
				{
					// Labels are shrunk or grown to their printed text plus 2, after first
					// restoring the captured width.
					widget.width = Mathf.RoundToInt(label.printedSize.x) + 2;
				}
				width +=(int)(widget.width * widget.transform.localScale.x);
				oldWidth[i] = widget.width;
				activeCount++;
			}
		}

		width += separation * Mathf.Max(0, activeCount - 1);
		// Example: center-pivot widths 100 and 60, scale 1, separation 10 give a total of 170, x
		// starts at -85, and the centers land at -35 and 55.
		float xPosition = -width * 0.5f;
		Vector3 localPos;
		float halfWidth = 0;
		for (int i = 0; i < widgetsCount; i++) 
		{
			widget = widgets[i];
			if (widget.gameObject.activeSelf)
			{
				localPos = widget.transform.localPosition;
				
				switch(widget.pivot)
				{
					case UIWidget.Pivot.Top:
					case UIWidget.Pivot.Center:
					case UIWidget.Pivot.Bottom:
						xPosition += widget.width * 0.5f * widget.transform.localScale.x;
						halfWidth =  widget.width * 0.5f * widget.transform.localScale.x;
						break;
					
					case UIWidget.Pivot.TopLeft:
					case UIWidget.Pivot.Left:
					case UIWidget.Pivot.BottomLeft:
						// Left-pivot widgets sit at the current x and push the next one by their
						// full scaled width.
						halfWidth = widget.width * widget.transform.localScale.x;
						break;
						
					case UIWidget.Pivot.TopRight:
					case UIWidget.Pivot.Right:
					case UIWidget.Pivot.BottomRight:
						xPosition += widget.width * widget.transform.localScale.x;
						halfWidth = 0;
						break;
				}
				
				localPos.x = xPosition;
				xPosition += halfWidth + separation;
				widget.transform.localPosition = localPos;
			}
		}
	}

	private void Update()
	{
		UIWidget widget;
		for (int i = 0; i < widgetsCount; i++) 
		{
			widget = widgets[i];
			if (widget.gameObject.activeSelf && oldWidth[i] != widget.width)
			{
				DoCenterWidgets();
				break;
			}
		}
	}


}
