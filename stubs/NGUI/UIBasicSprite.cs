// Stand-in for NGUI's UIBasicSprite: fill, flip and type shared by sprites and textures.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple, Sliced, Tiled, Filled, Advanced
    }

    public enum FillDirection
    {
        Horizontal, Vertical, Radial90, Radial180, Radial360
    }

    public enum Flip
    {
        Nothing, Horizontally, Vertically, Both
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    public Type type
    {
        get { return mType; }
        set { mType = value; MarkAsChanged(); }
    }

    public Flip flip
    {
        get { return mFlip; }
        set { mFlip = value; MarkAsChanged(); }
    }

    public FillDirection fillDirection
    {
        get { return mFillDirection; }
        set { mFillDirection = value; MarkAsChanged(); }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); }
    }

    public bool invert
    {
        get { return mInvert; }
        set { mInvert = value; MarkAsChanged(); }
    }
}
