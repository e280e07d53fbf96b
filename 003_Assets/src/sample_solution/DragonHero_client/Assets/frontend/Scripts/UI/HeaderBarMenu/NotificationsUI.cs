/*
 * A popup that fills a grid with one row for each configurable notification in
 * NotificationsManager. Each row gets its label tid, has its switch set from the stored enabled
 * state, and passes its key to the row's NotificationItem so later toggles are saved. Opening
 * shows the root and the input blocker, and both are hidden after the close animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationsUI : Popup
{
	public Collider inputBloquer;
	public GameObject notificationItemPrefab;
	public GameObject notificationsGrid;
	
	protected override void ExtendedOpen()
	{
		inputBloquer.gameObject.SetActive(true);
		root.SetActive(true);
	}
	
	protected override void OnCloseAnimationDone()
	{
		inputBloquer.gameObject.SetActive(false);
		root.SetActive(false);
		
		base.OnCloseAnimationDone();
	}

	public void OnClosePopup()
	{
		Close(false);
	}

	protected override void Start()
	{
		base.Start();

		NotificationsManager tNotificationManager = NotificationsManager.Instance;
		Dictionary<string, NotificationsManager.NotificationData> notifications = NotificationsManager.Instance.GetNotificationsList();
		
		foreach(KeyValuePair<string, NotificationsManager.NotificationData> pair in notifications)
		{
			if(pair.Value.IsConfigurable)
			{
				GameObject notificationItem = NGUITools.AddChild(notificationsGrid, notificationItemPrefab);
				Transform tTransform = notificationItem.GetComponent<Transform>();
				tTransform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
				
				UILabel tLabel = tTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
				tLabel.Tid = pair.Value.Tid;
				
				UISwitch tSwitch = tTransform.FindChild("Switch").gameObject.GetComponent<UISwitch>();
				
				// The stored state reaches an active switch through startsActive and an inactive
				// switch through Set.
				if(tSwitch.IsActive())
				{
					tSwitch.startsActive = tNotificationManager.IsNotificationEnabled(pair.Key);
				}
				else
				{
					tSwitch.Set(tNotificationManager.IsNotificationEnabled(pair.Key));
				}
				
				NotificationItem tNotificationItem = notificationItem.GetComponent<NotificationItem>();
                tNotificationItem.notificationKey = pair.Key;
			}
		}

		// The grid is repositioned once, after every configurable row has been added.
		notificationsGrid.GetComponent<UIGrid>().Reposition();
		
		// Root must contain children named TitleLabel and Description, and both get localized
		// text.
		UILabel tTitleLabel = root.transform.FindChild("TitleLabel").gameObject.GetComponent<UILabel>();
		tTitleLabel.SetText(Localization.Get("TID_UI_NOTIFICATIONS"), true);
		
		tTitleLabel = root.transform.FindChild("Description").gameObject.GetComponent<UILabel>();
		tTitleLabel.SetText(Localization.Get("TID_UI_NOTIFICATIONS_DESC"), true);
	}
}
