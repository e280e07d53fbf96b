/*
 * Creates buttons from one of three prefabs as children of this object, keeps their ButtonSupport
 * components in creation order, and lays them out in one horizontal row centred on this object's
 * origin. AddButton only appends to the list; Reshape must be called afterwards to resize and
 * position everything.
 */
using UnityEngine;
using System.Collections.Generic;


public class ButtonsBox : MonoBehaviour {
    
	#region enumerations
	public enum EButtonTypes {
		NORMAL = 0,
		WITH_ICON,
		WITH_ICON_SC,
		WITH_SPEED_UP,
	}	
	#endregion
	
	#region members
	public GameObject buttonPrefab;
	public GameObject buttonWithIconPrefab;
	public GameObject buttonSpeedUp;
    public int spacing = 10;
    List<ButtonSupport> buttons = new List<ButtonSupport>();
	#endregion
	
	#region public methods
	/// <summary>
	/// Creates a button of the specified type.
	/// </summary>
	/// <param name='type'>
	/// Type.
	/// </param>
	public ButtonSupport AddButton(EButtonTypes type) {
		
		GameObject new_button = null;
		ButtonSupport button_support = null;
		switch(type) {
		case EButtonTypes.NORMAL: new_button = NGUITools.AddChild(this.gameObject, buttonPrefab);
			break;
		case EButtonTypes.WITH_ICON: new_button = NGUITools.AddChild(this.gameObject, buttonWithIconPrefab);
			break;
		// Both icon variants use the same prefab; the coin icon is set straight after
		// instantiation, which relies on ButtonSupport.Awake having already found the Icon child.
		case EButtonTypes.WITH_ICON_SC: new_button = NGUITools.AddChild(this.gameObject, buttonWithIconPrefab);
			button_support = new_button.GetComponent<ButtonSupport>();
			button_support.SetIcon("icon_coins");
			break;
    case EButtonTypes.WITH_SPEED_UP:
			new_button = NGUITools.AddChild(this.gameObject, buttonSpeedUp);
			button_support = new_button.GetComponent<ButtonSupport>();
			button_support.SetIcon("icon_coins");
			button_support.SetTitleTid("TID_HANGAR_REPAIR_NOW");
			break;
		}
		
		
		// A type with no case leaves new_button null, and the method returns null; a prefab
		// without ButtonSupport is not tracked.
		if(new_button != null) {
			button_support = new_button.GetComponent<ButtonSupport>();
			if(button_support != null) {
				buttons.Add(button_support);
			}
		}
		
		return button_support;
		
	}

	/// <summary>
	/// Redistributes the buttons. Forcing reajusting the buttons' shape would appear on them
	/// being resized.
	/// </summary>
	/// <param name='reshapeButtons'>
	/// If set to <c>true</c> reshape buttons.
	/// </param>
	public void Reshape(bool reshapeButtons = true) {
		int total_size = 0;
		int buttons_count = buttons.Count;
		for (int i =0 ; i < buttons_count; ++i) {
			if(reshapeButtons) {
				buttons[i].Reshape();
			}
			total_size += buttons[i].GetSize();
		}
		
		// Example: widths 100 and 60 with spacing 10 give 170, so the row starts at x = -85; the
		// first centre lands at -35 and the second at 55.
		total_size += (buttons_count - 1)*spacing;
		
		Vector3 position = Vector3.left * (total_size/2);
		for(int i=0; i < buttons_count; ++i) {
			ButtonSupport bs = buttons[i];
			bs.transform.localPosition = position + Vector3.right * ((float)bs.GetSize())/2.0f;
			position.x += (bs.GetSize()+spacing);
		}
	}
    #endregion
	
	
}
