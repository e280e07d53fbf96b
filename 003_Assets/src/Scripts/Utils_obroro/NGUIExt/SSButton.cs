using UnityEngine;

public class SSAbstractButton : MonoBehaviour
{
	// To indicate from where the arrow starts
	public Transform	arrowAnchor;
}

public class SSButton : SSAbstractButton
{
	public UILabel		label;
	public UISprite		background;
	
	// Private variables
	private int			origFontSize = 0;
	private int			origLabelWidth;
	private int			origBackgroundWidth;
	private int			minWidthLabel;
	
	private UIWidget	widget;
	
	/// <summary>
	/// Captures the original sizes only on the first call; if the label is missing or its font size
	/// is 0, this repeats on later calls. E.g. background 200, label 160 and minWidth 150 give
	/// minWidthLabel 110.
	/// </summary>
	private void Init()
	{
		// Set the original size
		if (origFontSize == 0)
		{
			if (label != null)
			{
				origFontSize = label.fontSize;
			
				origLabelWidth = label.width;
			}
			
			if (background != null)
			{
				origBackgroundWidth = background.width;
			}
			
			minWidthLabel = minWidth - (origBackgroundWidth - origLabelWidth);
			
			widget = GetComponent<UIWidget>();
		}
	}
	
	public int minWidth = 150;
	
	public void SetTid(string tid)
	{
		if (label != null)
		{
			Init();

			// We restore the original width so the next time button's item resized to the proper size
			label.width = origLabelWidth;
			
			label.Tid = tid;
			UpdateText();
		}
	}
	
	public void SetText(string _text)
	{
		if (label != null)
		{
			Init();

			// We restore the original width so the next time button's item resized to the proper size
			label.width = origLabelWidth;

			label.text = _text;
			UpdateText();
		}
	}
	
	public UIWidget Widget
	{
		get
		{
			Init();

			return widget;
		}
	}
	
	private void UpdateText()
	{
		if (background != null) background.width = origBackgroundWidth;

		// Only applies if width is smaller than original width
		if (label.fontSize == origFontSize)
		{
			// The label narrows to its printed width, but never below minWidthLabel nor above the
			// original. E.g. a printed width of 80 gives a label of 110 and a background of 150.
			int textWidth = (int) (label.printedSize.x);
			
			if (textWidth < minWidthLabel) textWidth = minWidthLabel;
			
			if (textWidth < origLabelWidth)
			{
				label.width = textWidth;
			
				if (background != null)
				{
					background.width = textWidth + (origBackgroundWidth - origLabelWidth);
				}
			}
		}
	}
}
