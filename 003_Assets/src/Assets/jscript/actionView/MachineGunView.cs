/*
 * Scrolls the weapon renderer's first material horizontally by 10 units per second while layer 0
 * is in the Shooting state.
 */
using UnityEngine;

public class MachineGunView : WeaponRoomView {
	public Renderer weaponRenderer;
	public Material bulletMat;

	Vector2 offsetMat = Vector2.zero;
	
	public override void Start()
	{
		base.Start();
		// Replaces any material assigned in the inspector with the renderer's own instance.
		bulletMat = weaponRenderer.materials[0];
	}
	public override void Update() {
		base.Update();
		if (bulletMat != null)
		{
			if (weaponAnimator.GetCurrentAnimatorStateInfo(0).IsName("Shooting"))
			{
				offsetMat.x = offsetMat.x + Time.deltaTime*10;
				bulletMat.mainTextureOffset =  offsetMat;
			}
		}		
	}

}
