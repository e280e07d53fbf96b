/*
 * A lazily created singleton that calls static methods of a native Android class through
 * AndroidJavaClass. On other platforms that handle is null, so permissions count as granted,
 * alerts count as closed and the other native calls do nothing. AskPermission starts a request and
 * stores its callbacks, then LogicUpdate, which has to be called every frame, checks the answer on
 * a later frame and runs one of them. The same update shows queued toasts one after another. It
 * also reads the country code and the free space on the data drive, each with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class PlatformUtils
{
	public delegate void PermissionAllowed();

	// Permission ids as the game passes them (0 storage, 1 contacts / offline read).
	public static class PermissionType
	{
		public const int READ_OFFLINE = 1;
	}

	public static string[] english = new string[]
	{
		"The game needs access to the device storage to save its data.",
		"The game needs access to your contacts to find your friends."
	};

	private static PlatformUtils instance;

	public static PlatformUtils Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new PlatformUtils();
			}
			return instance;
		}
	}

	/// <summary>
	/// Null when not on Android, and every native wrapper checks this before calling.
	/// </summary>
	private AndroidJavaClass device = Application.platform == RuntimePlatform.Android ? new AndroidJavaClass("com.sandstorm.platform.PlatformUtils") : null;
	private Queue<string> toasts = new Queue<string>();
	private string toastShown;
	private float toastTime;
	/// <summary>
	/// -1 means no request is waiting.
	/// </summary>
	private int askedPermission = -1;
	private int askedFrame;
	private PermissionAllowed onAskedAllowed, onAskedDenied;

	public string GetCountryCode()
	{
		string region = "US";
		try
		{
			string name = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			// Keeps two-letter codes that start with a letter. "IV", the invariant region, falls
			// back to "US", while "DE" is kept.
			if (name.Length == 2 && char.IsLetter(name[0]) && name != "IV")
			{
				region = name;
			}
		}
		catch (ArgumentException)
		{
		}
		return region;
	}

	public static string GetLocalizedMessage(int _permission)
	{
		string tid = "TID_PERMISSION_INFO_" + _permission;
		string text = Localization.Get(tid);
		// A result equal to its key counts as having no text.
		return text == tid ? null : text;
	}

	public bool isPermissionGranted(int _permission)
	{
		return device == null || device.CallStatic<bool>("isPermissionGranted", _permission);
	}

	public bool isPermissionDeniedForever(int _permission)
	{
		return device != null && device.CallStatic<bool>("isPermissionDeniedForever", _permission);
	}

	public void askPermission(int _permission)
	{
		if (device != null) device.CallStatic("askPermission", _permission);
	}

	public void AskPermission(int _permission, PermissionAllowed _onAllowed, PermissionAllowed _onDenied = null, string _rationale = null)
	{
		askPermission(_permission);
		askedPermission = _permission;
		// LogicUpdate reads the result only once the frame count has moved past this one.
		askedFrame = Time.frameCount;
		onAskedAllowed = _onAllowed;
		// A second call before that check replaces the pending permission and both callbacks.
		onAskedDenied = _onDenied;
	}

	public void ShowInfoAboutRequiredPermissions(string _title, string _message, string _button)
	{
		if (device != null) device.CallStatic("showAlert", _title, _message, _button);
	}

	public bool IsInfoAboutRequiredPermissionsClosed()
	{
		return device == null || device.CallStatic<bool>("isAlertClosed");
	}

	public void openSettingsPage()
	{
		if (device != null) device.CallStatic("openSettingsPage");
	}

	public void MakeToast(string _text)
	{
		toasts.Enqueue(_text);
	}

	// Answers a permission asked on an earlier frame, as the device has then answered it; shows queued toasts one at a time, two seconds each.
	public void LogicUpdate()
	{
		if (askedPermission >= 0 && Time.frameCount > askedFrame)
		{
			int permission = askedPermission;
			// Cleared before the callbacks run, so a callback can start a new request.
			askedPermission = -1;
			if (isPermissionGranted(permission))
			{
				if (onAskedAllowed != null)
				{
					onAskedAllowed();
				}
			}
			else if (onAskedDenied != null)
			{
				onAskedDenied();
			}
		}
		if (toastShown != null)
		{
			// The countdown runs on frame time. Once it reaches zero or less, the next toast
			// starts in the same update.
			toastTime -= Time.deltaTime;
			if (toastTime > 0f)
			{
				return;
			}
			toastShown = null;
		}
		if (toasts.Count > 0)
		{
			toastShown = toasts.Dequeue();
			toastTime = 2f;
			Debug.Log("[Toast] " + toastShown);
		}
	}

	public long getFreeDataSpaceAvailable()
	{
		try
		{
			string path = Path.GetFullPath(Application.persistentDataPath);
			return new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace;
		}
		catch (Exception)
		{
			// Any failure reports as much space as a long can hold.
			return long.MaxValue;
		}
	}

	public void ShareImage(string _fileName, string _text)
	{
		if (device != null) device.CallStatic("shareImage", _fileName, _text);
	}
}
