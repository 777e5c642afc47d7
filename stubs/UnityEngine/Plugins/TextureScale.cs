// Stands in for the TextureScale helper: resizes a texture in place with bilinear sampling.
using System;
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        int w = tex.width, h = tex.height;
        Color[] src = tex.GetPixels();
        Color[] dst = new Color[newWidth * newHeight];
        if (w > 0 && h > 0)
        {
            float rx = newWidth > 1 ? (float)(w - 1) / (newWidth - 1) : 0f;
            float ry = newHeight > 1 ? (float)(h - 1) / (newHeight - 1) : 0f;
            for (int y = 0; y < newHeight; y++)
            {
                float fy = y * ry;
                int y0 = (int)fy, y1 = Math.Min(y0 + 1, h - 1);
                float ty = fy - y0;
                for (int x = 0; x < newWidth; x++)
                {
                    float fx = x * rx;
                    int x0 = (int)fx, x1 = Math.Min(x0 + 1, w - 1);
                    float tx = fx - x0;
                    Color top = Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
                    Color bottom = Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
                    dst[y * newWidth + x] = Lerp(bottom, top, ty);
                }
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }

    static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}

// Texture2D.Resize for TextureScale while the core Texture2D has none (an instance Resize, once added, takes precedence).
static class TextureScaleResize
{
    /// <summary>
    /// Sets only the size and, if the stub Texture2D has a private pixels field, empties it;
    /// Unity's Texture2D.Resize reallocates the texture and leaves its pixels undefined until set.
    /// </summary>
    internal static void Resize(this Texture2D tex, int width, int height)
    {
        tex.w = width;
        tex.h = height;
        System.Reflection.FieldInfo f = typeof(Texture2D).GetField("pixels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (f != null) f.SetValue(tex, null);
    }
}
