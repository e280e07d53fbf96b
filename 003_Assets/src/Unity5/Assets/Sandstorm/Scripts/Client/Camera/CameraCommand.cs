/*
 * A data-only component describing one camera command: which action to perform, which target it
 * applies to, and generic parameters (vector, time, offset modifier, influence, future FOV, a
 * flag). Its public fields can be set in the Inspector and are read by other code.
 */
using UnityEngine;

/// <summary>
/// Comando de la camara
/// </summary>
public class CameraCommand : MonoBehaviour
{
	public enum CommandType
	{
		MOVE_CONSTRAINT,
		LOOK_AT_CONSTAINT,
		FOV_CHANGE,
		BARRIDO,
		WAIT,
		MOVE_MODIFICATION,
		SHAKING,
		NAVIGATE_MODE,
		BATTLE_MODE,
		LOOK_AT_MOD,
		CAMERA_SHAKE
	}

	public enum CommandTarget
	{
		MY_SHIP,
		ENEMY_SHIP,
		WRECK,
		CITY_ENTRANCE,
		NONE
	}

	public CommandType commandType;
	public CommandTarget commandTarget;

	public Vector3 vector = Vector3.zero;
	public float time; 
	public float offsetModifier;
	
	public float influence = 0;
	public float futureFov = 0;
	public bool boolean;
}
