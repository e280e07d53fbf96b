/*
 * Records NGUI press state on this object: the current and previous press flags, plus a flag set
 * on release that OnDestroy clears.
 */
using UnityEngine;

public class UITouchDetection : MonoBehaviour
{
	//Press detection
	public bool justPressedUp = false;
	public bool isSelectingScene = true;
	public bool wasSelectingScene = true;

	void OnPress (bool isDown)
	{
		wasSelectingScene = isSelectingScene;

		isSelectingScene = isDown;

		if( !isDown )
		{
			justPressedUp = true;
		}
	}

	void OnDestroy()
	{
		wasSelectingScene = isSelectingScene = true;
		justPressedUp = false;
	}
}
