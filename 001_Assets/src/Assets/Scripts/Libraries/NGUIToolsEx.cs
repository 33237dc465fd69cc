/*
 * Reads one bracketed NGUI-style tag whose body starts at index + 1 and returns its length, or 0
 * if it is not a valid tag. [-] resets the format to Regular and pops the color stack. [b] and [i]
 * set the format. A six-hex-digit color tag pushes a new color onto the stack.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class NGUIToolsEx
{
    #region ParseRichText

    public enum RichTextFormat
    {
        Regular,
        Bold,
        Italic,
    }
    
    public static int ParseRichText(string text, int index, List<Color> colors, bool premultiply, ref RichTextFormat format)
    {
        int lenth = text.Length;

        if (index + 2 < lenth)
        {
            if (text[index + 1] == '-')
            {
                if (text[index + 2] == ']')
                {
                    format = RichTextFormat.Regular;
                    // Count > 1 keeps the base color, so later color tags can still read
                    // colors[colors.Count - 1].
                    if (colors != null && colors.Count > 1) colors.RemoveAt(colors.Count - 1);
                    return 3;
                }
            }
            else if (text[index + 1] == 'b')
            {
                if (text[index + 2] == ']')
                {
                    format = RichTextFormat.Bold;
                    return 3;
                }
            }
            else if (text[index + 1] == 'i')
            {
                if (text[index + 2] == ']')
                {
                    format = RichTextFormat.Italic;
                    return 3;
                }
            }
            else if (index + 7 < lenth)
            {
                if (text[index + 7] == ']')
                {
                    if (colors != null)
                    {
                        Color c = NGUITools.ParseColor(text, index + 1);
                        // The color is accepted only if re-encoding it gives back the same six
                        // characters, ignoring case; otherwise 0 is returned.
                        if (NGUITools.EncodeColor(c) != text.Substring(index + 1, 6).ToUpper())
                        {
                            return 0;
                        }

                        c.a = colors[colors.Count - 1].a;
                        // This scales RGB and alpha by alpha: with alpha 0.5, (1,1,1,0.5) becomes
                        // (0.5,0.5,0.5,0.25).
                        if (premultiply && c.a != 1f) c = Color.Lerp(new Color(0f, 0f, 0f, 0f), c, c.a);
                        colors.Add(c);
                    }
                    return 8;
                }
            }
        }

        return 0;
    }

    #endregion
}
