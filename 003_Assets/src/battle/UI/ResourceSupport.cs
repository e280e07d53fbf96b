/*
 * Lays out one resource line, a label with an icon and optional left and right end caps, centred
 * on its own origin. GetSize reports the width that ResourcesBox uses to place several lines side
 * by side.
 */
using UnityEngine;

public class ResourceSupport : MonoBehaviour
{
    public UILabel label;
    public UISprite icon;
    public UISprite left;
    public UISprite right;
    /// <summary>
    /// Not read anywhere in this class.
    /// </summary>
    public int minSize = 40;

    public void Awake()
    {
    }

    public void SetText(string text)
    {
        if (label != null)
            label.text = text;
    }

    public void SetIcon(string sprite_name, UIAtlas atlas = null)
    {

        if (icon != null)
        {
            if (atlas != null)
                icon.atlas = atlas;
            icon.spriteName = sprite_name;
            // Resizes the sprite to the native size of the new sprite, which changes the width
            // that GetSize and Reshape read.
            icon.MakePixelPerfect();
        }
    }

    public int GetSize()
    {
        float s = 0;

        if (label != null)
        {
            s += label.printedSize.x;
        }

        if (icon != null)
        {
            s += icon.width;
        }

        // The right cap is not counted; only the left cap adds to the size.
        if(left != null)
        {
            s += left.width;
        }

        return (int)s;
    }

    public void Reshape()
    {
        Vector2 labelPrintedSize = Vector2.zero;
        if( label != null)
        {
            labelPrintedSize = label.printedSize;
        }
        int iconWidth = 0;
        if( icon != null)
        {
            iconWidth = icon.width;
            // Integer maths: the cast happens before the halving. With a label 60 wide and an icon
            // 40 wide, anchorX is 50, the icon goes to x=-30 and the label to x=+20, so together
            // they span -50..50.
            int anchorX = (int)(labelPrintedSize.x + iconWidth)/2;
            icon.transform.localPosition = Vector3.left * (anchorX - iconWidth/2) ;
            label.transform.localPosition = Vector3.right * (anchorX - labelPrintedSize.x/2) ;
        }

        // The caps sit at plus and minus half of the combined label and icon width.
        float sizeIcons = labelPrintedSize.x + iconWidth;
        if(left != null)
        {
            left.transform.localPosition = Vector3.left * sizeIcons * 0.5f;
        }

        if(right != null)
        {
            right.transform.localPosition = Vector3.right  * sizeIcons* 0.5f;
        }
    }

    
}
