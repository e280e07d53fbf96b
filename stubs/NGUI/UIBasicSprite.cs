// Stand-in for NGUI's UIBasicSprite: fill, flip and type shared by sprites and textures.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple, Sliced, Tiled, Filled, Advanced
    }

    public enum Flip
    {
        Nothing, Horizontally, Vertically, Both
    }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected float mFillAmount = 1f;
    [SerializeField] protected bool mInvert;
    [SerializeField] protected Flip mFlip = Flip.Nothing;

    /// <summary>
    /// These setters mark changed even for the same value; NGUI's mark only on a change.
    /// </summary>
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
