/*
 * Toggles a tick object on each click of this object, tracking the checked flag that IsChecked
 * reports; DestroyCheckBox removes the click handler that Awake added.
 */
using UnityEngine;

public class CheckBox : MonoBehaviour 
{
	public GameObject tick;
	public UILabel text;
	private bool boxChecked;
	
	private void Awake()
	{
		boxChecked = true;
		
		UIEventListener.Get(gameObject).onClick += OnClickCheckBox;
	}
	
	public void DestroyCheckBox()
	{
		UIEventListener.Get(gameObject).onClick -= OnClickCheckBox;
	}
	
	private void OnClickCheckBox(GameObject go)
	{
		SetChecked(!boxChecked);
	}
	
	public bool IsChecked{ get{ return boxChecked; }}
	
	public void SetChecked(bool  value)
	{
		boxChecked = value;
		tick.SetActive(boxChecked);
	}
}
