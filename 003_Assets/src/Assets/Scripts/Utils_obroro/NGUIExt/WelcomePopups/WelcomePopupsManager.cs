/*
 * Queues welcome popups to be shown one at a time. Callers add PopupParams through the
 * AddWelcomePopup variants. GetShowPopupTask removes the oldest entry, fills a PopupWelcomeUI from
 * it and returns a task that opens it, or returns null when the queue is empty. The static
 * GetButtonAction helpers build the ButtonAction values a popup's buttons carry. alreadyProcessed
 * records that the queue has been checked or drained since the last Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class WelcomePopupsManager
{
	public enum EButtonAction
	{
		CLOSE,
		BUY_PRODUCT,
		OPEN_SHOP,
		OPEN_URL,
		REWARD
	}

	/// <summary>
	/// Holds a button's caption and action. url is set only for OPEN_URL, and the customizer fields
	/// only for REWARD.
	/// </summary>
	public struct ButtonAction
	{
		public EButtonAction	action;
		public string			text;

		public string			url;
		public long 			customizerCode;
		public string 			customizerPopupType;
	}

	public struct PopupParams
	{
		public string			title;
		public string			message;
		public string			iconURL;

		public ButtonAction		buttonAccept;
		public ButtonAction		buttonCancel;

		public bool				buttonClosePopupEnabled;

		public string 			itemSpritePath;
		public long 			itemAmount;
	};

	private List<PopupParams>	pendingPopups = new List<PopupParams>();
	private bool alreadyProcessed = false;
	
	public void Init()
	{
		alreadyProcessed = false;
	}
	
	public void AddWelcomePopup(string title, string message, string button, string iconURL = null)
	{
		// The accept button closes the popup with the given caption. The cancel button also closes
		// it but gets an empty caption.
		AddWelcomePopup(title, message, GetButtonAction_Close(button), GetButtonAction_Close(string.Empty), iconURL);
	}

	public void AddWelcomePopup(string title, string message, ButtonAction buttonAccept, ButtonAction buttonCancel, string iconURL = null, bool closePopupButtonEnabled = true)
	{
		// Declared without new, so C# requires every field to be assigned before the struct is
		// used. Any field added to PopupParams must be set here too, or this fails to compile.
		PopupParams aux;
		
		aux.title = title;
		aux.message = message;
		aux.buttonAccept = buttonAccept;
		aux.buttonCancel = buttonCancel;
		aux.iconURL = iconURL;
		aux.itemSpritePath = null;
		aux.itemAmount = 0;
		aux.buttonClosePopupEnabled = closePopupButtonEnabled;
		
		pendingPopups.Add(aux);
	}
	
	public void AddWelcomePopup_PC_Added(int pc)
	{
		// Non-positive amounts add nothing. new PopupParams() leaves buttonCancel and iconURL at
		// their defaults, so the cancel caption is null and no icon is set.
		if (pc > 0)
		{
			PopupParams aux = new PopupParams();
			
			aux.title = Localization.Get("TID_WELCOME_POPUP_PC_RECEIVED_NAME");
			aux.message = Localization.Get("TID_WELCOME_POPUP_PC_RECEIVED_DESC");
			aux.buttonAccept = GetButtonAction_Close(Localization.Get("TID_WELCOME_POPUP_PC_RECEIVED_BUTTON"));
			aux.itemSpritePath = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_currency";
			aux.itemAmount = pc;
			aux.buttonClosePopupEnabled = true;
			
			pendingPopups.Add(aux);
		}
	}
	
	public void AddWelcomePopup_SC_Added(int sc)
	{
		if (sc > 0)
		{
			PopupParams aux = new PopupParams();
			
			aux.title = Localization.Get("TID_WELCOME_POPUP_SC_RECEIVED_NAME");
			aux.message = Localization.Get("TID_WELCOME_POPUP_SC_RECEIVED_DESC");
			aux.buttonAccept = GetButtonAction_Close(Localization.Get("TID_WELCOME_POPUP_SC_RECEIVED_BUTTON"));
			aux.itemSpritePath = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_coins";
			aux.itemAmount = sc;
			aux.buttonClosePopupEnabled = true;
			
			pendingPopups.Add(aux);
		}
	}

	public static ButtonAction	GetButtonAction_Close(string text)
	{
		ButtonAction result = new ButtonAction();

		result.action = EButtonAction.CLOSE;
		result.text = text;

		return result;
	}

	public static ButtonAction	GetButtonAction_OpenShop(string text)
	{
		ButtonAction result = new ButtonAction();
		
		result.action = EButtonAction.OPEN_SHOP;
		result.text = text;
		
		return result;
	}
	
	public static ButtonAction	GetButtonAction_OpenURL(string text, string url)
	{
		ButtonAction result = new ButtonAction();
		
		result.action = EButtonAction.OPEN_URL;
		result.text = text;
		result.url = url;
		
		return result;
	}

	public static ButtonAction GetButtonAction_Reward(string text, string reward, long customizerCode, string customizerPopupType)
	{
		ButtonAction result = new ButtonAction();

		result.action = EButtonAction.REWARD;
		result.text = text;
		result.customizerCode = customizerCode;
		result.customizerPopupType = customizerPopupType;

		return result;
	}

	public bool IsWelcomePopupAlreadyProcessed()
	{
		return (alreadyProcessed);
	}
	
	public bool NeedsToShowPopup()
	{
		// Marks the queue as checked even when it is empty.
		alreadyProcessed = true;
		
		return ((pendingPopups != null) && (pendingPopups.Count > 0));
	}

	/// <summary>
	/// Returns the Popup task to be used whenever a popup is to be launched!
	/// </summary>
	/// <returns>The show popup task.</returns>
	public Task GetShowPopupTask()
	{
		alreadyProcessed = true;
		
		Task task = null;
		if (pendingPopups.Count > 0)
		{
			PopupParams		params1 = pendingPopups[0];
			// Removing index 0 makes the queue first-in, first-out.
			pendingPopups.RemoveAt(0);
			
			PopupWelcomeUI popup = InstanceManager.PopupFactory.GetWelcome();
			popup.popupParams = params1;
			popup.SetPopupTitle(params1.title);
			popup.SetPopupText(params1.message);
			popup.SetButtonAcceptText(params1.buttonAccept.text);
			popup.SetButtonCancelText(params1.buttonCancel.text);
			if (!string.IsNullOrEmpty(params1.iconURL))
			{
				popup.SetPopupIconURL(params1.iconURL);
			}
			
			// Only entries with a nonzero amount get an item sprite, which means those from the PC
			// and SC helpers.
			if (params1.itemAmount != 0L)
			{
				popup.SetItemSprite(params1.itemAmount, params1.itemSpritePath);
			}
			popup.SetClosePopupButton(params1.buttonClosePopupEnabled);
			popup.BuildPopupContents();
			task = InstanceManager.TaskManager.GetOpenPopupTask(popup, true);
		}
		
		return task;
	}

	public void CheatEvent(string eventName)
	{
		// Each known name queues a sample popup, and any other name is ignored.
		switch (eventName)
		{
			case "wp.base":
				AddWelcomePopup("title", "This is the message to be sent to user", "ok");
				break;
			
			case "wp.icon":
				AddWelcomePopup("title", "This is the message to be sent to user", "ok", "http://media.example/wp-content/uploads/2014/01/sample-icon.jpg");
				break;

			case "wp.pc":
				AddWelcomePopup_PC_Added(123);
				break;

			case "wp.sc":
				AddWelcomePopup_SC_Added(12345);
				break;
		}
	}
}
