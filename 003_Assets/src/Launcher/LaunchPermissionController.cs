/*
 * Runs a frame-driven state machine that gets the required runtime permissions granted before
 * loading the next scene. Each permission not yet granted is first explained in a dialog and then
 * requested. A plain denial loops back to the explanation, and a permanent denial opens the
 * settings page and quits. Once every counted permission is granted, scene 1 is loaded
 * asynchronously. All platform calls go through PlatformUtils.Instance.
 */
using UnityEngine;




/// <summary>

/// Launch Permission controller.

/// </summary>

public class LaunchPermissionController : MonoBehaviour {



	enum EState{

		CHECK_IF_PERMISSIONS_ARE_GRANDED,

		SHOW_INFO_ABOUT_REQUIRED_PERMISSIONS,

		WAIT_UNTIL_INFO_ABOUT_REQUIRED_PERMISSION_IS_CLOSED,

		ASK_FOR_REQUIRED_PERMISSIONS,

		WAIT_TO_REQUIRED_PERMISSIONS_RESPONSE,

		PROCESS_REQUIRED_PERMISSIONS_USER_RESPONSE,

		ALL_DONE

	};

	/// <summary>
	/// Frame counter: no state is handled until it passes 10, and it is reset to 0 after a request
	/// and after a grant, so the next step waits another 10 frames.
	/// </summary>
	private int ticks = 0;



	/// <summary>
	/// Set once the flow ends (settings opened or scene load started) so that Update stops
	/// advancing the machine.
	/// </summary>
	private bool done=false;



	EState state = EState.CHECK_IF_PERMISSIONS_ARE_GRANDED; 

	

	static int  PERMISSION_STORAGE 	= 0;

	static int  PERMISSION_CONTACTS 	= 1;

	static int PERMISSIONS_COUNT = 1;

	/// <summary>
	/// Index of the permission being handled; it only grows, so a permission confirmed as granted
	/// is not revisited.
	/// </summary>
	private int currentPermission = 0;



	void Update()

	{

		if (++ticks > 10){

			if (!done)

			switch (state) {



			case EState.CHECK_IF_PERMISSIONS_ARE_GRANDED:



				state = EState.SHOW_INFO_ABOUT_REQUIRED_PERMISSIONS;



				break;



			case EState.SHOW_INFO_ABOUT_REQUIRED_PERMISSIONS:



				// Skips past permissions that are already granted; if all of them are, the else
				// branch goes straight to finishing.
				while(currentPermission < PERMISSIONS_COUNT){

					if (PlatformUtils.Instance.isPermissionGranted(currentPermission))

						currentPermission ++;

					else break;

				}

				if (currentPermission < PERMISSIONS_COUNT) {

					string info = PlatformUtils.GetLocalizedMessage(currentPermission);

					// A null or empty localized text falls back to the english entry at the same
					// index.
					if (info == null || info.Length == 0)

						info = PlatformUtils.english [currentPermission];

					

					PlatformUtils.Instance.ShowInfoAboutRequiredPermissions (null, info, "Ok");

					

					state = EState.WAIT_UNTIL_INFO_ABOUT_REQUIRED_PERMISSION_IS_CLOSED;



				}

				else {

					state = EState.PROCESS_REQUIRED_PERMISSIONS_USER_RESPONSE;

				}



				break;



			case EState.WAIT_UNTIL_INFO_ABOUT_REQUIRED_PERMISSION_IS_CLOSED:



				if (PlatformUtils.Instance.IsInfoAboutRequiredPermissionsClosed()) {

					state = EState.ASK_FOR_REQUIRED_PERMISSIONS;

				}



				break;



			case EState.ASK_FOR_REQUIRED_PERMISSIONS:



				PlatformUtils.Instance.askPermission(currentPermission);

				ticks = 0;

				state = EState.WAIT_TO_REQUIRED_PERMISSIONS_RESPONSE;



				break;



			case EState.WAIT_TO_REQUIRED_PERMISSIONS_RESPONSE:



				if (!PlatformUtils.Instance.isPermissionGranted(currentPermission)) {

					if (PlatformUtils.Instance.isPermissionDeniedForever(currentPermission)){

						done = true;

						state = EState.ALL_DONE;

						PlatformUtils.Instance.openSettingsPage();

						Application.Quit();

					}

					else state = EState.SHOW_INFO_ABOUT_REQUIRED_PERMISSIONS; // Ask again

				}

				else {

					ticks = 0;

					currentPermission++;

					state = EState.SHOW_INFO_ABOUT_REQUIRED_PERMISSIONS;

				}



				break;



			case EState.PROCESS_REQUIRED_PERMISSIONS_USER_RESPONSE:



				{

					done = true;

					state = EState.ALL_DONE;



					Application.LoadLevelAsync(1);

				}



				break;

			}

		}



	}



	void OnDestroy()

	{

		Debug.Log("Destroying this");

	}



}
