/*
 * Each time OnChange fires, sends the switch's current value for notificationKey to
 * NotificationsManager.
 */
using UnityEngine;

public class NotificationItem : MonoBehaviour
{
	public string notificationKey;
	public UISwitch notificationSwitch;

	public void OnChange()
	{
		NotificationsManager.Instance.SetNotificationEnabled(notificationKey, notificationSwitch.value);
	}
}
