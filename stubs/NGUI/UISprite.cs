// Stand-in for NGUI's UISprite: a widget showing a named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = ""; // a serialized string is empty, never null

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; MarkAsChanged(); }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; MarkAsChanged(); }
    }

    public UISpriteData GetAtlasSprite()
    {
        // No fallback here; NGUI's UISprite takes the atlas's first sprite when the name matches
        // none.
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sd = GetAtlasSprite();
        if (sd != null && sd.width > 0 && sd.height > 0 && mType != Type.Sliced && mType != Type.Tiled) SetDimensions(sd.width, sd.height);
    }

    public void ConserveAspect()
    {
        UISpriteData sd = GetAtlasSprite();
        if (sd != null && sd.width > 0 && sd.height > 0) width = Mathf.RoundToInt(mHeight * (float)sd.width / sd.height);
    }
}
