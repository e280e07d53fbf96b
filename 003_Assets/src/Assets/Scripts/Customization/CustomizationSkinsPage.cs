/*
 * Fills the shared scroll with the current ship's skin definitions, preselects the skin
 * CustomizationUI reports, and uses one fixed camera position for every skin.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationSkinsPage : MonoBehaviour {	
	public CustomizationUI customizationUI;
	private ShipData shipData;

	private CustomizationUI.CameraPosition cameraPosition = new CustomizationUI.CameraPosition(-152f, -5f, 16.5f, new Vector3(0,1f,0));

	void Start() {
		Transform child = transform.GetChild(0);
		child.localPosition = Vector3.up * 98.0f;
	}

	public void LoadItems() {
		List<DefinitionNode> definitions = DefinitionsManager.Instance.GetDefinitionsListByVariable("ship_skins", "shipName", customizationUI.GetShipName());
		customizationUI.scrollView.SetItemsDefinitionsList(definitions);
		// This runs after the list is set, because SetBoxSelected searches the new list.
		customizationUI.scrollView.SetBoxSelected(customizationUI.GetSkin());
	}

	public void MoveCamera(){
        customizationUI.SetCameraPosition(cameraPosition);
    }

}
