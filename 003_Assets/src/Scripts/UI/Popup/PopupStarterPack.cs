/*
 * Offer popup for two starter packs shown side by side. The caller fills the title, discount,
 * worth, price and up to four description lines for each pack through the setters. Update shows
 * the time left from StarterPackManager every frame and closes the popup when it runs out. Each
 * buy button passes a fixed pack id to StarterPackManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupStarterPack : Popup
{
    public GameObject starterPackGO;
    public GameObject bodyGO;   

    public UILabel TimeLeftCounterLabel;

    public UILabel popupTitleLabel;
    
    public UITexture PackA_imageTexture;

    public UILabel PackA_discountLabel;

    public UILabel PackA_line1Label;
    public UILabel PackA_line2Label;
    public UILabel PackA_line3Label;
    public UILabel PackA_line4Label;
   
    public UILabel PackA_worthLabel;  
    public UILabel PackA_priceLabel;
    
    public UITexture PackB_imageTexture;

    public UILabel PackB_discountLabel;

    public UILabel PackB_line1Label;
    public UILabel PackB_line2Label;
    public UILabel PackB_line3Label;
    public UILabel PackB_line4Label;   

    public UILabel PackB_worthLabel;  
    public UILabel PackB_priceLabel;

    /// <summary>
    /// Selects which set of line labels SetPackLines fills.
    /// </summary>
    public enum EPack
    {
    	A = 0,
    	B,
    }

    /// <summary>
    /// Icon shown beside a description line; none hides it.
    /// </summary>
    public enum EIcon
    {
    	none = 0,
    	sc,
    	pc,
    	r1,
    	r2,
    	r3,
    }

    public struct LineInfo
    {
    	public EIcon icon;
    	public string description;
    }

    protected override void Update()
    {
        base.Update();

        // The time left is read fresh each frame, so it overrides whatever SetDuration wrote.
        double deltaTime = InstanceManager.StarterPackManager.GetTimeLeft();

        TimeLeftCounterLabel.SetText(MyUtils.formatTime((float)deltaTime, 3), true);

        // Closes once the offer time is zero or below.
        if (deltaTime <= 0.0)
        {
            Close();
        }
    }
    
    public void SetTitle (string titleStr)
    {
        popupTitleLabel.text = titleStr;
    }

    /// <summary>
    /// Writes an initial value only; the next Update replaces it.
    /// </summary>
    public void SetDuration(float duration)
    {
        TimeLeftCounterLabel.SetText(MyUtils.formatTime(duration, 3), true);        
    }
    
    public void SetPackA_DiscountPercent(string discount)
    {       
		PackA_discountLabel.text = discount;
    }

    /// <summary>
    /// A null worth hides the label. Other values set the text and re-center the widgets under the
    /// nearest CenterWidgets parent, if there is one.
    /// </summary>
    public void SetPackA_Worth(string worth) 
    {	
    	if (worth != null)
    	{
    		PackA_worthLabel.text = worth;

        	CenterWidgets centerWidgetsParent = PackA_worthLabel.GetComponentInParent<CenterWidgets> ();

			if (centerWidgetsParent != null) 
			{
				centerWidgetsParent.DoCenterWidgets ();
			}
    	}
    	else
    	{
    		PackA_worthLabel.gameObject.SetActive(false);
    	}
    }

    /// <summary>
    /// Sets the price, then re-centers the nearest CenterWidgets parent, if there is one.
    /// </summary>
    public void SetPackA_Price(string price)
    {       
		PackA_priceLabel.text = price;

        CenterWidgets centerWidgetsParent = PackA_priceLabel.GetComponentInParent<CenterWidgets> ();

		if (centerWidgetsParent != null) 
		{
			centerWidgetsParent.DoCenterWidgets ();
		}
    }
    
    public void SetPackB_DiscountPercent(string discount)
    {       
		PackB_discountLabel.text = discount;
    }

    public void SetPackB_Worth(string worth) 
    {	
    	if (worth != null)
    	{
    		PackB_worthLabel.text = worth;

        	CenterWidgets centerWidgetsParent = PackB_worthLabel.GetComponentInParent<CenterWidgets> ();

			if (centerWidgetsParent != null) 
			{
				centerWidgetsParent.DoCenterWidgets ();
			}
    	}
    	else
    	{
    		PackB_worthLabel.gameObject.SetActive(false);
    	}
    }

    public void SetPackB_Price(string price)
    {       
		PackB_priceLabel.text = price;

        CenterWidgets centerWidgetsParent = PackB_priceLabel.GetComponentInParent<CenterWidgets> ();

		if (centerWidgetsParent != null) 
		{
			centerWidgetsParent.DoCenterWidgets ();
		}
    }

    /// <summary>
    /// Fills the four line labels of the chosen pack in order. Missing entries get a blank line
    /// with no icon, and entries past the fourth are ignored. For example, two lines fill labels 1
    /// and 2 and set labels 3 and 4 to " ".
    /// </summary>
    public void SetPackLines(EPack packX, List<LineInfo> linesInfo)
    {
    	LineInfo Default;
    	Default.icon = EIcon.none;
    	Default.description = " ";

    	UILabel[] labelsA = new UILabel[]{PackA_line1Label, PackA_line2Label, PackA_line3Label, PackA_line4Label};
    	UILabel[] labelsB = new UILabel[]{PackB_line1Label, PackB_line2Label, PackB_line3Label, PackB_line4Label};

    	UILabel[] labelsSelected = packX == EPack.A ? labelsA : labelsB;

		SetPack_LineX(labelsSelected[0], linesInfo.Count >= 1 ? linesInfo[0]: Default);		
		SetPack_LineX(labelsSelected[1], linesInfo.Count >= 2 ? linesInfo[1]: Default);		
		SetPack_LineX(labelsSelected[2], linesInfo.Count >= 3 ? linesInfo[2]: Default);		
		SetPack_LineX(labelsSelected[3], linesInfo.Count >= 4 ? linesInfo[3]: Default);		
    }    
	
	/// <summary>
	/// Sets one line's text and its "IconCurrency" child. Any icon switches the label to
	/// ResizeFreely, and a later none does not undo this. pc, r1, r2 and r3 set their own sprite
	/// names, sc only shows the child and keeps its current sprite, and none hides it. A label
	/// without that child only gets its text.
	/// </summary>
	private void SetPack_LineX(UILabel uiLabel, LineInfo lineInfo)
	{
		EIcon typeIcon = lineInfo.icon;
		string description = lineInfo.description;

		uiLabel.text = description;

    	if (typeIcon != EIcon.none)
    	{
			uiLabel.overflowMethod = UILabel.Overflow.ResizeFreely;    		
    	}

		Transform iconCurrencyChild = uiLabel.transform.FindChild("IconCurrency");

		if (iconCurrencyChild != null)
		{
			if (typeIcon == EIcon.pc)
			{
				iconCurrencyChild.gameObject.SetActive(true);
				UISprite uiSprite = iconCurrencyChild.GetComponent<UISprite>();

				if (uiSprite != null)
				{
					uiSprite.spriteName = "icon_currency";	
				}					
			}
			else if (typeIcon == EIcon.sc)
			{
				iconCurrencyChild.gameObject.SetActive(true);
			}
			else if (typeIcon == EIcon.r1)
			{
				iconCurrencyChild.gameObject.SetActive(true);
				UISprite uiSprite = iconCurrencyChild.GetComponent<UISprite>();

				if (uiSprite != null)
				{
					uiSprite.spriteName = "resources_1";	
				}	
			}
			else if (typeIcon == EIcon.r2)
			{
				iconCurrencyChild.gameObject.SetActive(true);
				UISprite uiSprite = iconCurrencyChild.GetComponent<UISprite>();

				if (uiSprite != null)
				{
					uiSprite.spriteName = "resources_2";	
				}	
			}
			else if (typeIcon == EIcon.r3)
			{
				iconCurrencyChild.gameObject.SetActive(true);
				UISprite uiSprite = iconCurrencyChild.GetComponent<UISprite>();

				if (uiSprite != null)
				{
					uiSprite.spriteName = "resources_3";	
				}	
			}
			else 
			{
				iconCurrencyChild.gameObject.SetActive(false);	
			}		
		}		
	}


	public void OnClose()
    {
        Close();
    }
   
    /// <summary>
    /// Each buy button sends its own fixed pack id.
    /// </summary>
    public void OnPackAClick()
    {	
	 	InstanceManager.StarterPackManager.OnButtonBuy("starter_pack_01"); 
    }

    public void OnPackBClick()
    {	
    	InstanceManager.StarterPackManager.OnButtonBuy("starter_pack_02");      
    }
}
