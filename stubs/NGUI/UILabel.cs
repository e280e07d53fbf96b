// Stand-in for NGUI's UILabel, with the game's additions (Tid, ssString, U-parameters) over SSString and Localization.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect
    {
        None, Shadow, Outline, Outline8
    }

    public enum Overflow
    {
        ShrinkContent, ClampContent, ResizeFreely, ResizeHeight
    }

    [SerializeField] string mText = string.Empty;
    [SerializeField] int mFontSize = 16;
    [SerializeField] FontStyle mFontStyle = FontStyle.Normal;
    [SerializeField] Font mTrueTypeFont;
    [SerializeField] Effect mEffectStyle = Effect.None;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] int mMaxLineCount;
    [NonSerialized] SSString mSS;
    [NonSerialized] bool mOwnSS;
    [NonSerialized] bool mShouldProcess = true;
    [NonSerialized] string mProcessedText = string.Empty;
    [NonSerialized] Vector2 mPrintedSize = Vector2.zero;

    public string text
    {
        get { return mText; }
        set
        {
            mSS = null;
            SetRawText(value);
        }
    }

    void SetRawText(string value)
    {
        value = value ?? string.Empty;
        if (mText == value) return;
        mText = value;
        MarkAsChanged();
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = Mathf.Clamp(value, 0, 256); MarkAsChanged(); }
    }

    public FontStyle fontStyle
    {
        get { return mFontStyle; }
        set { mFontStyle = value; MarkAsChanged(); }
    }

    public Font trueTypeFont
    {
        // A label with no font gets a new empty Font here; NGUI's getter returns null when no font
        // is set.
        get { return mTrueTypeFont ?? (mTrueTypeFont = new Font()); }
        set { mTrueTypeFont = value; MarkAsChanged(); }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set { mEffectStyle = value; MarkAsChanged(); }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { mEffectColor = value; MarkAsChanged(); }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { mOverflow = value; MarkAsChanged(); }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set { mAlignment = value; MarkAsChanged(); }
    }

    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set { mMaxLineCount = Math.Max(value, 0); MarkAsChanged(); }
    }

    public string processedText
    {
        get
        {
            if (mShouldProcess) ProcessText();
            return mProcessedText;
        }
    }

    public Vector2 printedSize
    {
        get
        {
            if (mShouldProcess) ProcessText();
            return mPrintedSize;
        }
    }

    public override int width
    {
        get
        {
            if (mShouldProcess) ProcessText();
            return mWidth;
        }
        set { base.width = value; }
    }

    public override int height
    {
        get
        {
            if (mShouldProcess) ProcessText();
            return mHeight;
        }
        set { base.height = value; }
    }

    public override void MarkAsChanged()
    {
        mShouldProcess = true;
        base.MarkAsChanged();
    }

    public void UpdateNGUIText()
    {
        ProcessText();
    }

    public void ProcessText()
    {
        mShouldProcess = false;
        bool wrap = mOverflow != Overflow.ResizeFreely;
        int size = Math.Max(mFontSize, 1);
        // Line breaks, shrinking and printed size all come from NGUIText.Wrap's fixed character
        // width; no font metrics are read, unlike NGUI's UILabel.
        List<string> lines = NGUIText.Wrap(mText, wrap ? mWidth : 0f, size);
        if (mOverflow == Overflow.ShrinkContent)
        {
            while (size > 1 && (lines.Count * size > mHeight || (mMaxLineCount > 0 && lines.Count > mMaxLineCount)))
            {
                size--;
                lines = NGUIText.Wrap(mText, mWidth, size);
            }
        }
        int maxLines = mMaxLineCount;
        if (mOverflow == Overflow.ClampContent) maxLines = Math.Min(maxLines > 0 ? maxLines : int.MaxValue, Math.Max(1, mHeight / size));
        if (maxLines > 0 && lines.Count > maxLines) lines.RemoveRange(maxLines, lines.Count - maxLines);
        float w = 0f;
        foreach (string l in lines) w = Math.Max(w, NGUIText.StripSymbols(l).Length * NGUIText.CharWidth(size));
        mProcessedText = string.Join("\n", lines);
        mPrintedSize = new Vector2(w, lines.Count * size);
        if (mOverflow == Overflow.ResizeFreely)
        {
            mWidth = Math.Max(2, Mathf.CeilToInt(mPrintedSize.x));
            mHeight = Math.Max(2, Mathf.CeilToInt(mPrintedSize.y));
        }
        else if (mOverflow == Overflow.ResizeHeight)
        {
            mHeight = Math.Max(2, Mathf.CeilToInt(mPrintedSize.y));
        }
    }

    public SSString ssString
    {
        get { return mSS; }
        set
        {
            mSS = value;
            mOwnSS = false;
            UpdateSSString();
        }
    }

    public string Tid
    {
        get { return mSS != null ? mSS.Tid : null; }
        set
        {
            SSString ss = OwnSSString();
            ss.Clear();
            ss.Tid = value;
            UpdateSSString();
        }
    }

    SSString OwnSSString()
    {
        if (mSS == null || !mOwnSS)
        {
            mSS = new SSString();
            mOwnSS = true;
        }
        return mSS;
    }

    public void SetUParamText(int index, string value, bool refresh = false)
    {
        (mSS ?? OwnSSString()).SetUParamText(index, value);
        UpdateSSString();
    }

    public void SetUParamText(int index, int value, bool refresh = false)
    {
        SetUParamText(index, value.ToString(), refresh);
    }

    public void SetUParamTid(int index, string tid, bool refresh = false)
    {
        (mSS ?? OwnSSString()).SetUParamTid(index, tid);
        UpdateSSString();
    }

    public void UpdateSSString()
    {
        if (mSS != null) SetRawText(mSS.Text);
    }

    protected virtual void OnLocalize()
    {
        UpdateSSString();
    }
}
