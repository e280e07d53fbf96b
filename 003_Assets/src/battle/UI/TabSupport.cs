/*
 * Holds the shared colours for selected and unselected tabs and applies them to a tab's sprite and
 * label.
 */
using UnityEngine;

public class TabSupport
{
    public static Color sprSelectedColor = new Color( 0,   0,    0,   1.0f); 
    /// <summary>
    /// Channels are given in 0–255 and divided by 255 into Unity's 0–1 range.
    /// </summary>
    public static Color sprNotSelectedColor = new Color( 11.0f/255.0f, 32.0f/255, 29.0f/255, 1.0f);
    public static Color labelSelectedColor = new Color( 251.0f/255, 173.0f/255,37.0f/255,1);
    public static Color labelNotSelectedColor = new Color( 99.0f/255, 139.0f/255,137.0f/255,1);

    public static void SetTabView(GameObject go, bool check)
    {
        // Only the first UISprite and the first UILabel found in the object or its children are
        // recoloured.
        UISprite sprite = go.GetComponentInChildren<UISprite>();
        if (sprite != null)
        {
            sprite.color = check ? sprSelectedColor: sprNotSelectedColor;
        }
        
        UILabel label = go.GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.color = check ? labelSelectedColor: labelNotSelectedColor;
        }

    }
}
