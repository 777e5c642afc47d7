// Stands in for NGUI's BMGlyph: one character of a bitmap font, with its kerning pairs.
using System;
using System.Collections.Generic;

[Serializable]
public class BMGlyph
{
    public int index;
    public int width;
    public int height;
    public int offsetX;
    public int offsetY;
    public int advance;
    public int channel;

    readonly Dictionary<int, int> mKerning = new Dictionary<int, int>();

    /// <summary>Sets the spacing adjustment when this glyph follows the character `previousChar`.</summary>
    public void SetKerning(int previousChar, int amount)
    {
        mKerning[previousChar] = amount;
    }
}
