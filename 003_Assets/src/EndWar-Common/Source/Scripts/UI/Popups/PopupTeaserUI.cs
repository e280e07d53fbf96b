/*
 * Teaser list popup: each Populate_* call clones the teaserLineWidgetGO template into teaserGrid,
 * fills it with a line type, title TID, text and icon, and remembers it. After populating,
 * ReorganizePivots lays out the grid and hides the template. A line's accept button calls back
 * into OnButtonAccept with its type, which closes the hosting popup and asks TeaserPopupManager to
 * open the matching screen.
 */
using UnityEngine;
using System.Collections.Generic;

	
public class PopupTeaserUI : Popup
{
	public enum ELineType{
		NONE = 0,
		SYSTEM_PACK,
		PIRATE_ARENA,
		TAVERN,
		FLEET
	}
	
	public UIScrollView teaserScrollView;
	public UIGrid teaserGrid;


	public GameObject teaserLineWidgetGO;
	public PopupInbox popupInbox;

	List<TeaserLineWidget> linesWidgetsList = new List<TeaserLineWidget>();

	protected override void Awake ()
	{
		// When embedded in a PopupInbox, the base Popup.Awake is skipped, and accept closes the
		// inbox instead of this popup.
		if(popupInbox == null)	
		{
			base.Awake();		
		}
	}


	public void Init()
	{
	}

	public void Populate_SystemPack(string text, bool buttonEnabled = false)
	{
		GameObject lineWidget = NGUITools.AddChild(teaserGrid.gameObject, teaserLineWidgetGO);
		TeaserLineWidget teaserLineWidget = lineWidget.GetComponent<TeaserLineWidget>();
		teaserLineWidget.Populate(this, ELineType.SYSTEM_PACK, "TID_JOURNAL_SYSTEM_PACKS_TITLE", text, "icon_packs", null, buttonEnabled);
		linesWidgetsList.Add(teaserLineWidget);
		
	}

	public void Populate_PirateArena(string text, bool buttonEnabled = false)
	{
		GameObject lineWidget = NGUITools.AddChild(teaserGrid.gameObject, teaserLineWidgetGO);
		TeaserLineWidget teaserLineWidget = lineWidget.GetComponent<TeaserLineWidget>();
        // Unlike the other lines, this one passes null as the fifth argument and its icon name as
        // the sixth.
        teaserLineWidget.Populate(this, ELineType.PIRATE_ARENA, "TID_DAILY_MISSION_TAB_NAME", text, null, "icon_arena", buttonEnabled);
		linesWidgetsList.Add(teaserLineWidget);
	}

	public void Populate_Tavern(string text, bool buttonEnabled = false)
	{
		GameObject lineWidget = NGUITools.AddChild(teaserGrid.gameObject, teaserLineWidgetGO);
		TeaserLineWidget teaserLineWidget = lineWidget.GetComponent<TeaserLineWidget>();
		teaserLineWidget.Populate(this, ELineType.TAVERN, "TID_GENERAL_TAVERN", text, "icon_missions_tavern", null, buttonEnabled);
		linesWidgetsList.Add(teaserLineWidget);
	}

	public void Populate_Fleet(string text, bool buttonEnabled = false)
	{
		GameObject lineWidget = NGUITools.AddChild(teaserGrid.gameObject, teaserLineWidgetGO);
		TeaserLineWidget teaserLineWidget = lineWidget.GetComponent<TeaserLineWidget>();
		teaserLineWidget.Populate(this, ELineType.FLEET, "TID_JOURNAL_FLEET_NAME", text, "icon_explore", null, buttonEnabled);
		linesWidgetsList.Add(teaserLineWidget);
	}


	public void ReorganizePivots()
	{
		teaserGrid.Reposition();
		teaserScrollView.ResetPosition();
		// The template is hidden only here, so it must stay active while lines are added; clones
		// made after this would be inactive copies.
		teaserLineWidgetGO.SetActive(false);
	}

	// disables all buttons in list (to avoid clicking on one, and making that the last opened inbox to block next popups)
	public void DisableAllButtons()
	{
		for(int i = 0; i < linesWidgetsList.Count; ++i)
		{
			linesWidgetsList[i].vallaraButton.isEnabled = false;
		}
	}

	public void OnButton_Close()
	{
		Close(false);
		InstanceManager.TeaserPopupManager.Close();
	}

	public void OnButtonAccept(ELineType lineType)
	{
		if(popupInbox != null)
		{			
			popupInbox.Close(false);	
		}
		else
		{
			Close(false);
		}
		// Routing happens after the close; a NONE line type closes without opening anything.
		switch(lineType)
		{
			case ELineType.SYSTEM_PACK:
			InstanceManager.TeaserPopupManager.OpenSystemPacks();
			break;
		case ELineType.PIRATE_ARENA:
			InstanceManager.TeaserPopupManager.OpenPirateArena();
			break;
		case ELineType.TAVERN:
			InstanceManager.TeaserPopupManager.OpenTavern();
			break;
		case ELineType.FLEET:
			InstanceManager.TeaserPopupManager.OpenFleet();
			break;
		}
	}

	
	
}
