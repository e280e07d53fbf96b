/*
 * Drives the ship-parts tab of the customization screen. A tab toggle picks a part slot. That
 * slot's definitions for the current ship are filtered into the shared scroll panel, and the
 * camera is placed from a per-ship table. OnTabButtonClicked records the new tab index. LoadItems
 * then reads that index to filter and preselect, and MoveCamera reads it to pick a camera row. The
 * tab index is shared state, so every table lookup depends on it staying within the five rows each
 * camera array holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationPiecesPage : MonoBehaviour {
	public CustomizationScroll scrollPanel;
	public CustomizationUI customizationUI;
	[Separator("Tabs Array")]
	public UIToggle[] tabButtons;
	
	private UIToggle currentTabButton;
	/// <summary>
	/// Index into tabButtons of the active tab, starting at 0. LoadItems maps it to partType
	/// index+1, and GetCameraPosition uses it as a row of the camera tables.
	/// </summary>
	private int currentTabIndex;
	public int TabIndex { get { return currentTabIndex; } }

	//Raven
	private CustomizationUI.CameraPosition[] ravenCameraPositions = new CustomizationUI.CameraPosition[] {
		new CustomizationUI.CameraPosition(-185, 13.0f, 13.8f, new Vector3(-6.62f, -1.40f, 0)),
		new CustomizationUI.CameraPosition(-117.41f, 13, 2.38f, new Vector3(9.7f, 3.47f , 0)),
		new CustomizationUI.CameraPosition(-147f, 13, 10.55f, new Vector3(0.25f, 0.56f, 0)),
		new CustomizationUI.CameraPosition(-183, 17.16f, 12, new Vector3(-4.5f, 0.36f, 0)),
		new CustomizationUI.CameraPosition(-118.63f, 30f, 2.89f, new Vector3(12.5f, 6.84f, 0))
	};
	//Gecko
	private CustomizationUI.CameraPosition[] geckoCameraPositions = new CustomizationUI.CameraPosition[] { 
		new CustomizationUI.CameraPosition(-191f, 13, 13.8f, new Vector3(-4.5f, -0.5f, 0)),
		new CustomizationUI.CameraPosition(-106.23f, 13, 3.71f, new Vector3(12f, 2.68f, 0)), 
		new CustomizationUI.CameraPosition(-147f, 13, 11.45f, new Vector3(0.25f, 0.5f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17, 12f, new Vector3(-4.5f, 0.22f, 0)),
		new CustomizationUI.CameraPosition(-113.2f, 30f, 1.96f, new Vector3(13.37f, 6.48f, 0))
	};
	//DroneShip
	private CustomizationUI.CameraPosition[] alytesCameraPositions = new CustomizationUI.CameraPosition[] {
		new CustomizationUI.CameraPosition(-185f, 13, 13.8f, new Vector3(-4.5f, -0.3f, 0f)),
		new CustomizationUI.CameraPosition(-110f, 13, 1, new Vector3(13.7f, 3.47f, 0)), 
		new CustomizationUI.CameraPosition(-147f, 13, 11.45f, new Vector3(0.25f, 0.5f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17, 12f, new Vector3(-4.5f, 0.04f, 0)),
		new CustomizationUI.CameraPosition(-109f, 30f, -1.17f, new Vector3(14.4f, 7.4f, 0))
	};
	//Sturgeon
	private CustomizationUI.CameraPosition[] sturgeonCameraPositions = new CustomizationUI.CameraPosition[] { 
		new CustomizationUI.CameraPosition(-187f, 13, 20.36f, new Vector3(-6, 0.36f, 0f)),
		new CustomizationUI.CameraPosition(-110f, 13, 3, new Vector3(16.3f, 2.72f, 0)), 
		new CustomizationUI.CameraPosition(-147f, 13, 16.04f, new Vector3(0.25f, 0.5f, 0)),
		new CustomizationUI.CameraPosition(-183f, 17, 14.66f, new Vector3(-9.39f, 0.22f, 0f)),
		new CustomizationUI.CameraPosition(-113f, 30f, -3.3f, new Vector3(19.7f, 9.75f, 0))
	};


	public void LoadItems() {
		// The guard only filters negative indexes. The field starts at 0, so the first tab can
		// load without any click.
		if(currentTabIndex >=0) {
			//Items Sorting ------
			List<DefinitionNode> allDefinitions = DefinitionsManager.Instance.GetDefinitionsListByVariable("ship_parts", "shipName", this.customizationUI.GetShipName());
			List<DefinitionNode> definitions = new List<DefinitionNode>();
			foreach (DefinitionNode node in allDefinitions) {
				// Part types count from 1 while tabs count from 0, so tab 2 keeps nodes whose
				// partType is 3.
				if(node.GetAsInt("partType") == (currentTabIndex+1)) {
					definitions.Add(node);
				}
			}
			this.scrollPanel.SetItemsDefinitionsList(definitions);
			// This runs after the list is set because SetBoxSelected searches the new definitions.
			// Preselecting the current part for this tab also applies it again through the
			// scroll's selection.
			this.scrollPanel.SetBoxSelected(this.customizationUI.GetPart(currentTabIndex));
		}
	}

	public void MoveCamera(){
        customizationUI.SetCameraPosition(GetCameraPosition(currentTabIndex));
    }

	public void OnTabButtonClicked() {
		// Toggles fire both when turning on and when turning off. Only the toggle becoming active
		// is handled, so the previous tab switching off does nothing.
		if (!UIToggle.current.value) {
			return;
		}
		
		int length = this.tabButtons.Length;
		for(int i=0;i<length;i++) {
			// Clicking the tab that is already current is skipped, so the same list is not
			// reloaded.
			if(this.tabButtons[i] == UIToggle.current && this.currentTabButton != UIToggle.current) { //If New Button
				this.currentTabButton = UIToggle.current;
			 	InstanceManager.AudioManager.PlayClip("sfx/Click_B", 1.0f);
				// This runs before currentTabIndex is overwritten, so it receives the tab being
				// left, not the new one.
				this.customizationUI.CheckPiecesCanBeAssigned(this.currentTabIndex);
				this.currentTabIndex = i;
				// LoadItems reads currentTabIndex, so the index must be set first.
				LoadItems();
				InstanceManager.TuningManager.RemoveItemFromPart(i);
				break;
			}
		}
	}

    /// <summary>
    /// Each ship table has five rows, one per tab, so index must be 0 to 4. Ship names not listed
    /// fall back to the Raven table.
    /// </summary>
    private CustomizationUI.CameraPosition GetCameraPosition(int index)
    {
        switch (customizationUI.GetShipName())
        {
            case "Raven": { return ravenCameraPositions[index]; }
            case "Gecko": { return geckoCameraPositions[index]; }
            case "DroneShip": { return alytesCameraPositions[index]; }
            case "Sturgeon": { return sturgeonCameraPositions[index]; }
            default: { return ravenCameraPositions[index]; }
        }
    }
}
