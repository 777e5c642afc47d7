// Stands in for NGUI's BMFont: the glyphs of a bitmap font, by character code.
using System;
using System.Collections.Generic;

[Serializable]
public class BMFont
{
    readonly Dictionary<int, BMGlyph> mGlyphs = new Dictionary<int, BMGlyph>();

    /// <summary>The glyph for that code; a new one is added when it is missing and createIfMissing is set.</summary>
    public BMGlyph GetGlyph(int index, bool createIfMissing)
    {
        BMGlyph g;
        if (!mGlyphs.TryGetValue(index, out g) && createIfMissing)
        {
            g = new BMGlyph();
            g.index = index;
            mGlyphs[index] = g;
        }
        return g;
    }
}
