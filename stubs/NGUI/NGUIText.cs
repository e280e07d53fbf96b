// Stand-in for NGUI's NGUIText: text alignment and the plain text metrics used by UILabel.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment
    {
        Automatic, Left, Center, Right, Justified
    }

    static readonly Regex Tags = new Regex(@"\[([0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|/?url(=[^\]]*)?)\]");

    public static string StripSymbols(string text)
    {
        return text == null ? null : Tags.Replace(text, string.Empty);
    }

    public static float CharWidth(int fontSize)
    {
        return fontSize * 0.5f;
    }

    /// <summary>
    /// Width here is half the font size per visible character, not glyph metrics from a font as in
    /// NGUI.
    /// </summary>
    public static List<string> Wrap(string text, float maxWidth, int fontSize)
    {
        List<string> lines = new List<string>();
        float cw = CharWidth(fontSize);
        foreach (string para in (text ?? string.Empty).Replace("\r", "").Split('\n'))
        {
            if (maxWidth <= 0f)
            {
                lines.Add(para);
                continue;
            }
            StringBuilder line = new StringBuilder();
            foreach (string word in para.Split(' '))
            {
                string w = word;
                while (StripSymbols(w).Length * cw > maxWidth && w.Length > 1)
                {
                    if (line.Length > 0)
                    {
                        lines.Add(line.ToString());
                        line.Length = 0;
                    }
                    int n = Math.Max(1, (int)(maxWidth / cw));
                    if (n >= w.Length) break;
                    lines.Add(w.Substring(0, n));
                    w = w.Substring(n);
                }
                string tryLine = line.Length == 0 ? w : line + " " + w;
                if (line.Length > 0 && StripSymbols(tryLine).Length * cw > maxWidth)
                {
                    lines.Add(line.ToString());
                    line.Length = 0;
                    line.Append(w);
                }
                else
                {
                    line.Length = 0;
                    line.Append(tryLine);
                }
            }
            lines.Add(line.ToString());
        }
        return lines;
    }
}
