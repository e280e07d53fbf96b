/*
 * Drives a tab's look from its UIToggle. Start caches the toggle, and Update polls it each frame
 * and reapplies two TabSettings when the value flips: one for the background widget and one for
 * the text. Each TabSettings sets colour, depth and scale on its target for the on, off or
 * disabled state, reading the disabled state from the nearest UITabBehavior on or above its
 * target.
 */
using System;
using UnityEngine;

public class UITabBehavior : MonoBehaviour 
{
	/// <summary>
	/// Constructor defaults; values serialized in the inspector replace them. The default depths
	/// draw the selected tab above the others.
	/// </summary>
	public TabSettings backSettings = new TabSettings(new Color(1, 0.57254905f, 0, 1), new Color(0.22352941f, 0.4392157f, 0.41568628f, 1), Color.grey, new Vector3(1,1.2f,1), Vector3.one, 12, 0);
	public TabSettings textSettings = new TabSettings(new Color(0.84705883f, 0.6392157f, 0.16862746f, 1), new Color(0.45490196f, 0.7137255f, 0.70980394f, 1), Color.grey, new Vector3(1.2f,1.2f,1.2f), Vector3.one, 13, 1);
	
	protected bool	currentTabValue;
	private UIToggle toggle;
	private bool isEnabled = true;
	const int ON = 0;
	const int OFF = 1;
	
	private void Start()
	{
		toggle = GetComponent<UIToggle>();
		currentTabValue = toggle.value;
		ApplyBehavior();
	}
	
	void Update()
	{
		if (currentTabValue != toggle.value)
		{
			currentTabValue = toggle.value;
			ApplyBehavior();
		}
	}
	
	public void ApplyBehavior()
	{
		backSettings.ApplySettings(currentTabValue);
		textSettings.ApplySettings(currentTabValue);
	}
	
	public bool IsEnabled
	{
		get { return isEnabled; }
		// Reapplies only on an actual change; TabSettings reads this value to pick the disabled
		// look.
		set
		{
			if (isEnabled != value)
			{
				isEnabled = value;
				ApplyBehavior();
			}
		}
	}
}

[Serializable]
public class TabSettings
{
	public GameObject target;
	public Color colorOn;
	public Color colorOff;
	public Color colorDisabled = Color.grey;
	public Vector3 scaleOn = Vector3.one;
	public Vector3 scaleOff = Vector3.one;
	public int depthOn;
	public int depthOff;
	
	public TabSettings(Color color1, Color color2, Color cDisabled, Vector3 scale1, Vector3 scale2, int depth1, int depth2)
	{
		colorOn = color1;
		colorOff = color2;
		colorDisabled = cDisabled;
		scaleOn = scale1;
		scaleOff = scale2;
		depthOn = depth1;
		depthOff = depth2;
	}
	
	/// <summary>
	/// target must be assigned. A disabled tab uses colorDisabled with the off depth and scale,
	/// whatever value is.
	/// </summary>
	public void ApplySettings(bool value)
	{
		UIWidget widget = target.GetComponent<UIWidget>();
		if (widget != null)
		{
			UITabBehavior parentTabBehavior = target.GetComponentInParent<UITabBehavior>();
			if (parentTabBehavior != null && !parentTabBehavior.IsEnabled)
			{
				widget.color = colorDisabled;
				widget.depth = depthOff;
				target.transform.localScale = scaleOff;
			}
			else
			{
				if (value)
				{
					widget.color = colorOn;
					widget.depth = depthOn;
					target.transform.localScale = scaleOn;
				}
				else
				{
					widget.color = colorOff;
					widget.depth = depthOff;
					target.transform.localScale = scaleOff;
				}
			}
		}
	}
}
