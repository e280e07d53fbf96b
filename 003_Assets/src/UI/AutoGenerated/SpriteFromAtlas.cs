/*
 * Shows a named sprite on whichever of the given UISprites have it in their atlas and hides the
 * rest, optionally making the shown ones pixel-perfect. Every entry needs an atlas.
 */
using UnityEngine;
using SimpleJSON;

public class SpriteFromAtlas : MonoBehaviour {

	public UISprite[] sprites;
	
	private void Awake () {}
	
	public void Setup(string _spriteName, bool _makePixePerfect = false)
	{
		if (sprites != null)
		{
			int spritesCount = sprites.Length;
			for(int i = 0; i < spritesCount; i++)
			{
				if (sprites[i].atlas.GetSprite(_spriteName) != null)
				{
					sprites[i].gameObject.SetActive(true);
					sprites[i].spriteName = _spriteName;
					if (_makePixePerfect)
					{
						sprites[i].MakePixelPerfect();
					}
				}
				else
				{
					 sprites[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
