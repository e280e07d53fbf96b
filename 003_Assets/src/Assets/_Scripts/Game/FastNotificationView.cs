/*
 * Holds the widgets of one fast notification (icon texture or sprite, title, body, icon grid),
 * plus a FastNotificationsEngine state, a position tween and a y value that other code sets. Awake
 * records the icon sprite and texture sizes as they are in the scene before anything changes them.
 * RemoveIconPrefab destroys any attached icon instance and clears the reference, so calling it
 * again does nothing.
 */
using UnityEngine;

public class FastNotificationView : MonoBehaviour 
{
    //#################################################################################
    //### FIELDS AND PROPERTIES 
    //#################################################################################

    public UITexture iconTexture;
	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel bodyLabel;

    public UIGrid iconsGrid;
    [HideInInspector]
    public FastNotificationsEngine.EState state;
    [HideInInspector]
    public TweenPosition tweenPosition;
	[HideInInspector]
	public float y;
    public GameObject iconPrefab;
    
    public string originalTexture;
    [HideInInspector]
    public Vector2 originalSpriteSize;
	[HideInInspector]
	public Vector2 originalTextureSize;

    //#################################################################################
    //### UNITY  
    //#################################################################################

    void Awake()
    {
		originalSpriteSize = new Vector2(iconSprite.width, iconSprite.height);
		originalTextureSize = new Vector2(iconTexture.width, iconTexture.height);
	}


    //#################################################################################
    //### PUBLIC  
    //#################################################################################
    public void RemoveIconPrefab()
    {
        if (iconPrefab != null) 
        {
            // DestroyImmediate removes the object within the current frame instead of at the end
            // of it.
            GameObject.DestroyImmediate(iconPrefab);
            iconPrefab = null;
        }
    }
}
