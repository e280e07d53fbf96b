/*
 * At startup, points this object's UIAtlas at the HD atlas in Resources/Atlas when the screen is
 * at least 2048 pixels wide, and at the SD atlas otherwise.
 */
using UnityEngine;

public class AtlasSwitch : MonoBehaviour {

	public string SDAtlasName;
	
	public string HDAtlasName;
	
	private static int HDResolution = 2048;
	
	void Awake() {
		UIAtlas atlas= GetComponent< UIAtlas >();
		int screenSize = Screen.width;
		if( screenSize >= HDResolution ) {
			atlas.replacement = Resources.Load("Atlas/" + HDAtlasName, typeof(UIAtlas)) as UIAtlas;
		} else {
			atlas.replacement = Resources.Load("Atlas/" + SDAtlasName, typeof(UIAtlas)) as UIAtlas;
		}
	}
}
