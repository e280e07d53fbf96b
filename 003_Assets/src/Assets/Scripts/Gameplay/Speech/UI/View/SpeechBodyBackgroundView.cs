using UnityEngine;

public class SpeechBodyBackgroundView : MonoBehaviour {
	//------------------------------------------------------------------------------------------//
	// MEMBERS AND PROPERTIES																	//
	//------------------------------------------------------------------------------------------//
	public UISprite[] sprites;

	//------------------------------------------------------------------------------------------//
	// GENERIC METHODS																			//
	//------------------------------------------------------------------------------------------//
	/// <summary>
	/// Changes the height of all sprites, each one being on top of the other
	/// </summary>
	/// <param name="_value">Height</param>
	public void SetHeight(int _value){
		if(sprites==null){
			return;
		}

		// Each sprite receives the height the previous sprite ended up with after NGUI applied its
		// own sizing rules, so the sprites stack consistently.
		foreach(UISprite sprite in sprites){
			if (sprite!=null){
                sprite.height = _value;
				_value = sprite.height;
			}
		}
	}
	
	/// <summary>
	/// Gets the UISprite that serves as the base for the others
	/// </summary>
	/// <returns>An UISprite</returns>
	public UISprite GetBaseSprite(){
		UISprite r_value = null;
		
		if(sprites!=null){
			// If the array is set, it must have at least one element, and element 0 is taken as
			// the base. A null array gives null.
			r_value = sprites[0];
		}

        return r_value;
	}
	
	public TweenPosition GetTween() {		
		return GetComponent<TweenPosition>();
	}
}
