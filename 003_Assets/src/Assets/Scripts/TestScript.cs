/*
 * Subscribes to a SceneTouchController's pinch, touch-move and tap events in Start; pinch and move
 * handlers do nothing, and each tap spawns a new copy of lightTest.
 */
using UnityEngine;

public class TestScript : MonoBehaviour {
	public SceneTouchController controller;
	public UILabel label;
	public GameObject lightTest;

	void Start () {
		controller.onPinch += new SceneTouchController.OnPinch(onPinch);
		controller.onTouchMove += new SceneTouchController.OnTouchMove(onTouchMove);
		controller.onTap += new SceneTouchController.OnTap(onTap);
	}
	
	public void onPinch (MyTouchClasses.MyPinch p) {
	}


	public void onTouchMove(int id, Vector2 pos, Vector2 deltaPos)
	{
	}
	public void onTap(int id,Vector2 pos)
	{
		GameObject.Instantiate (lightTest);
	}
}
