/*
 * Keeps an in-memory queue of local notifications, each with a type, an optional id, a text and a
 * fire time in Unix seconds, and hands that queue to a native Android class when asked. Each Set
 * method builds its text from the localization id stored for its type and goes through
 * SetDelayedNotification, which first removes any queued entry with the same type and id, so
 * setting again replaces instead of adding. Per-type switches live in PlayerPrefs and default to
 * on; switching a type off clears its queued entries. Off Android the native class is null, so
 * sending and cancelling only update the lists and the push check returns false.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationsManager
{
	/// <summary>
	/// Per-type entry returned by GetNotificationsList: the localization id of the text and whether
	/// the player may switch the type off.
	/// </summary>
	public class NotificationData
	{
		public string Tid;
		public bool IsConfigurable;

		public NotificationData(string _tid, bool _configurable)
		{
			Tid = _tid;
			IsConfigurable = _configurable;
		}
	}

	private class Scheduled
	{
		public string type;
		public string id;
		public string text;
		/// <summary>
		/// Absolute time in Unix seconds, compared against Now when sending to the device.
		/// </summary>
		public double fireAt;
	}

	private const string INACTIVITY = "NOTIFICATION_TYPE_INACTIVITY";
	private const string KEY_ENABLED = "notificationEnabled_";
	/// <summary>
	/// Days after which the inactivity reminders fire; SetInactivityNotifications turns each into
	/// seconds and uses the day count as the id.
	/// </summary>
	private static readonly int[] INACTIVITY_DAYS = { 1, 3, 7 };

	private static NotificationsManager instance;

	/// <summary>
	/// Created on first access and shared from then on.
	/// </summary>
	public static NotificationsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new NotificationsManager();
			}
			return instance;
		}
	}

	private Dictionary<string, NotificationData> types = new Dictionary<string, NotificationData>();
	private List<Scheduled> scheduled = new List<Scheduled>();
	/// <summary>
	/// Entries handed to the device, kept for the debug listing; only
	/// Schedule_ClearAllNotificationsFromDevice empties it.
	/// </summary>
	private List<Scheduled> onDevice = new List<Scheduled>();
	/// <summary>
	/// Null on every platform other than Android; each native call checks for null first.
	/// </summary>
	private AndroidJavaClass device = Application.platform == RuntimePlatform.Android ? new AndroidJavaClass("com.sandstorm.notifications.LocalNotifications") : null;

	public NotificationsManager()
	{
		types["NOTIFICATION_TYPE_SHIP_REPAIR"] = new NotificationData("TID_NOTIFICATION_SHIP_REPAIRED", true);
		types["NOTIFICATION_TYPE_SHIP_UPGRADE"] = new NotificationData("TID_NOTIFICATION_SHIP_UPGRADED", true);
		types["NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE"] = new NotificationData("TID_NOTIFICATION_SIDE_MISSIONS_AVAILABLE", true);
		types["NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE"] = new NotificationData("TID_NOTIFICATION_DAILY_MISSIONS_AVAILABLE", true);
		types["NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED"] = new NotificationData("TID_NOTIFICATION_DAILY_MISSIONS_ALMOST_EXPIRED", true);
		types["NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED"] = new NotificationData("TID_NOTIFICATION_PVP_LEAGUE_ALMOST_EXPIRED", true);
		types["NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED"] = new NotificationData("TID_NOTIFICATION_PVP_LEAGUE_ALMOST_PROMOTED", true);
		types["NOTIFICATION_TYPE_LEAGUE_ON_TOP"] = new NotificationData("TID_NOTIFICATION_PVP_LEAGUE_TOP_OVER", true);
		types["NOTIFICATION_TYPE_LEAGUE_ON_REGULAR"] = new NotificationData("TID_NOTIFICATION_PVP_LEAGUE_REGULAR_OVER", true);
		// The inactivity type is the only one here marked as not configurable.
		types[INACTIVITY] = new NotificationData("TID_NOTIFICATION_INACTIVITY", false);
	}

	private static double Now
	{
		// Dividing milliseconds by 1000.0 keeps sub-second precision in the double.
		get { return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0; }
	}

	// Settings

	public Dictionary<string, NotificationData> GetNotificationsList()
	{
		// Returns the live dictionary, so changes made by a caller change the manager's table.
		return types;
	}

	public bool IsNotificationEnabled(string _type)
	{
		// A missing key reads as 1, so a type counts as enabled until it is set off.
		return PlayerPrefs.GetInt(KEY_ENABLED + _type, 1) != 0;
	}

	public void SetNotificationEnabled(string _type, bool _enabled)
	{
		PlayerPrefs.SetInt(KEY_ENABLED + _type, _enabled ? 1 : 0);
		if (!_enabled)
		{
			ClearNotifications(_type);
		}
	}

	// Scheduling

	public void SetDelayedNotification(string _type, string _text, double _delaySeconds, string _id = null)
	{
		// Clearing comes first, so a zero, negative or disabled request still cancels the earlier
		// entry of the same type and id.
		ClearNotification(_type, _id);
		if (_delaySeconds > 0 && IsNotificationEnabled(_type))
		{
			Scheduled s = new Scheduled();
			s.type = _type;
			s.id = _id;
			s.text = _text;
			// Example: a delay of 600 when Now is 1000 gives fireAt 1600.
			s.fireAt = Now + _delaySeconds;
			scheduled.Add(s);
		}
	}

	private string Text(string _type)
	{
		NotificationData data;
		// A type with no entry falls back to the type string itself as the text.
		return types.TryGetValue(_type, out data) ? Localization.Get(data.Tid) : _type;
	}

	public void SetShipRepairNotification(string _shipSku, double _seconds)
	{
		SetDelayedNotification("NOTIFICATION_TYPE_SHIP_REPAIR", Text("NOTIFICATION_TYPE_SHIP_REPAIR"), _seconds, _shipSku);
	}

	public void SetShipUpgradeNotification(string _shipSku, double _seconds)
	{
		SetDelayedNotification("NOTIFICATION_TYPE_SHIP_UPGRADE", Text("NOTIFICATION_TYPE_SHIP_UPGRADE"), _seconds, _shipSku);
	}

	public void SetSideMissionsAvailableNotification(double _seconds)
	{
		SetDelayedNotification("NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE", Text("NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE"), _seconds);
	}

	public void SetDailyMissionsAvailableNotification(double _seconds)
	{
		SetDelayedNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE", Text("NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE"), _seconds);
	}

	public void SetDailyMissionsAlmostExpiredNotification(double _seconds, int _hours)
	{
		// Uses its own text id with the hour count as a parameter, not the id stored for the type.
		SetDelayedNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED", Localization.Get("TID_NOTIFICATION_DAILY_MISSIONS_ALMOST_EXPIRED_HOURS", _hours.ToString()), _seconds);
	}

	public void SetInactivityNotifications()
	{
		ClearInactivityNotifications();
		for (int i = 0; i < INACTIVITY_DAYS.Length; i++)
		{
			// Days 1, 3 and 7 become delays of 86400, 259200 and 604800 seconds with ids "1", "3"
			// and "7"; the distinct ids keep all three queued, since SetDelayedNotification clears
			// by type and id.
			SetDelayedNotification(INACTIVITY, Text(INACTIVITY), INACTIVITY_DAYS[i] * 86400.0, INACTIVITY_DAYS[i].ToString());
		}
	}

	public void ClearInactivityNotifications()
	{
		ClearNotifications(INACTIVITY);
	}

	// Clears the notifications of a type for one id (null: the one without id).
	public void ClearNotification(string _type, string _id)
	{
		// Ids are matched by equality, so a null id removes only entries scheduled without an id.
		scheduled.RemoveAll(s => s.type == _type && s.id == _id);
	}

	public void ClearNotifications(string _type)
	{
		scheduled.RemoveAll(s => s.type == _type);
	}

	// Device

	public void Schedule_SendNotificationsToDevice()
	{
		double now = Now;
		// Entries whose time has passed are dropped from the queue before sending.
		scheduled.RemoveAll(s => s.fireAt <= now);
		int id = 0;
		foreach (Scheduled s in scheduled)
		{
			// Native ids count up from 1 in queue order on each call. The delay goes in
			// milliseconds: fireAt 1600 at now 1000 gives 600000.
			if (device != null) device.CallStatic("SendNotification", ++id, (long)((s.fireAt - now) * 1000), "Sandstorm", s.text);
			onDevice.Add(s);
		}
	}

	public void Schedule_ClearAllNotificationsFromDevice()
	{
		if (device != null) device.CallStatic("CancelAll");
		onDevice.Clear();
	}

	public void Device_DebugShowAllPendingLocalNotifications()
	{
		foreach (Scheduled s in onDevice)
		{
			Debug.Log("[Notifications] pending " + s.type + " " + s.id + " in " + (int)(s.fireAt - Now) + "s: " + s.text);
		}
	}

	// Push registration: the device keeps it.
	public bool ArePushNotificationsRegistered()
	{
		return device != null && device.CallStatic<bool>("AreRemoteNotificationsRegistered");
	}

	public void ResendRegisterForRemoteNotifications(bool _askUser = true)
	{
		if (device != null) device.CallStatic("RegisterForRemoteNotifications", _askUser);
	}
}
