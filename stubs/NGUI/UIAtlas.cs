// Stand-in for NGUI's UIAtlas and UISpriteData: named sprite rectangles; a blank (placeholder) atlas has every name.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
    public string name = "Sprite";
    public int x;
    public int y;
    public int width;
    public int height;
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] UIAtlas mReplacement;

    public UIAtlas replacement
    {
        get { return mReplacement; }
        set { mReplacement = value != this ? value : null; }
    }

    public UISpriteData GetSprite(string name)
    {
        if (mReplacement != null) return mReplacement.GetSprite(name);
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sd in mSprites)
        {
            if (sd.name == name) return sd;
        }
        // An atlas with no sprites makes a sprite for any name, where NGUI returns null.
        return mSprites.Count == 0 ? new UISpriteData { name = name } : null;
    }
}
