/*
 * Maps a node's access state to one of three colours held in static fields and tints the attached
 * sprite with it. SetColors fills those fields once for every instance, so it must run before any
 * tinting.
 */
using UnityEngine;

#region NGUI things
[RequireComponent(typeof(UISprite))]
#endregion
public class WorldMap2DSetAccessView : MonoBehaviour, WorldMapSetAccessView
{
    /// <summary>
    /// Static, so these colours are shared by all instances and keep their default values until
    /// SetColors is called.
    /// </summary>
    private static Color inaccessibleColor;
    private static Color accessibleColor;
    private static Color selectedColor;

    public static void SetColors(Color _inaccessibleColor, Color _accessibleColor, Color _selectedColor)
    {
        inaccessibleColor = _inaccessibleColor;
        accessibleColor = _accessibleColor;
        selectedColor = _selectedColor;
    }

    public static Color GetColorForAccess(WorldMapManager.ENodeAccess _access)
    {
        // Any value other than Accessible or Selected, including Inaccessible, falls through to
        // the inaccessible colour.
        Color color = inaccessibleColor;
        switch (_access)
        {
            case WorldMapManager.ENodeAccess.Accessible:
                color = accessibleColor;
                break;
            
            case WorldMapManager.ENodeAccess.Selected:
                color = selectedColor;
                break;
        }

        return color;
    }

    #region Access methods
    public void SetAccessType(WorldMapManager.ENodeAccess _access)
    {
        // The sprite is looked up on every call; without one, nothing changes.
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            // Here the fallback is the accessible colour, so values other than Inaccessible or
            // Selected tint the sprite as accessible, unlike GetColorForAccess.
            Color color = accessibleColor;
            switch (_access)
            {
                case WorldMapManager.ENodeAccess.Inaccessible:
                    color = inaccessibleColor;
                    break;

                case WorldMapManager.ENodeAccess.Selected:
                    color = selectedColor;
                    break;
            }

            sprite.color = color;
        }
    }
    #endregion
}
