/*
 * Static filters that each return a new Texture2D built from a source texture's pixels: sepia,
 * grayscale, pixelate and negative. Each reads the pixels, transforms them and writes them into
 * the new texture; SetPixelate instead samples one pixel per block with GetPixel. The source
 * texture is not written to. SetGrayscale reads through GetDXTColors, which re-aligns rows of DXT
 * textures whose sizes are not multiples of 4.
 */
using UnityEngine;

public static class ImageProcess
{
	public static Texture2D SetSepia(Texture2D t)
	{
		Texture2D dest = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] ps = t.GetPixels();
		for (int i = 0; i < ps.Length; i++)
		{
			float alpha = ps[i].a;
			// Weighted luma, then tinted. Example: white gives intensity 1 and ends as (1, 0.95,
			// 0.82) with its alpha kept.
			float intensity = ps[i].r * 0.299f + ps[i].g * 0.587f + ps[i].b * 0.114f;
			Color c = new Color(intensity, intensity, intensity);
			ps[i] = new Color(c.r * 1.0f, c.g * 0.95f, c.b * 0.82f, alpha);
		}
		dest.SetPixels(ps);
		dest.Apply();
		
		return dest;
	}
	
	public static Texture2D SetGrayscale(Texture2D t, bool apply = false)
	{
		// DXT1 sources become RGB24 and all others RGBA32, without mipmaps. Apply runs only if
		// apply is true, so otherwise the caller must call Apply.
		Texture2D dest = new Texture2D(t.width, t.height, t.format == TextureFormat.DXT1 ? TextureFormat.RGB24 : TextureFormat.RGBA32, false);
		dest.wrapMode = t.wrapMode;
		dest.filterMode = t.filterMode;
		dest.anisoLevel = t.anisoLevel;
		
		Color[] ps = GetDXTColors(t);
		for (int i = 0; i < ps.Length; i++)
		{
			Color c = ps[i];
			// A plain average of the three channels, unlike SetSepia's weights.
			float intensity = (c.r + c.g + c.b) / 3;
			c.r = intensity;
			c.g = intensity;
			c.b = intensity;
			
			ps[i] = c;
		}
		dest.SetPixels(ps);
		
		if (apply) dest.Apply();
		
		return dest;
	}
	
	public static Color[] GetDXTColors(Texture2D t)
	{
		Color[] colors = t.GetPixels();
		if (t.format == TextureFormat.DXT1 || t.format == TextureFormat.DXT5)
		{
			if (t.width % 4 != 0 || t.height % 4 != 0)
			{
				for (int y = 0; y < t.height; y++)
				{
					int start = (y) * t.width;
					// Each row is rotated left by 4*(y/4) modulo the width. Example: width 10, y =
					// 5 gives a shift of 4, so the row starts at its fifth pixel and its first
					// four move to the end.
					int shiftedTo = 4 * (y / 4) % t.width;
					int notShifted = t.width - shiftedTo;
					
					Color[] res = new Color[t.width];
					System.Array.Copy(colors, start + shiftedTo, res, 0, notShifted);
					System.Array.Copy(colors, start, res, notShifted, shiftedTo);
					System.Array.Copy(res, 0, colors, start, t.width);
				}
			}
		}
		return colors;
	}
	
	public static Texture2D SetPixelate(Texture2D t, int size)
	{
		Texture2D dest = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		
		Rect texelRect = new Rect(0, 0, t.width, t.height);
		for (int i = (int)texelRect.x; i < texelRect.x + texelRect.width && i < t.width; i += size)
		{
			for (int j = (int)texelRect.y; j < texelRect.y + texelRect.height && j < t.height; j += size)
			{
				// Each size×size block takes the colour of its centre pixel, pulled back inside
				// the texture at the edges. Example: size 8, i = 96, width 100 gives offsetX 4,
				// then 3, sampling column 99. size must be positive, or the outer loops never
				// advance.
				int offsetX = size / 2;
				int offsetY = size / 2;
				
				while (i + offsetX >= t.width) offsetX--;
				while (j + offsetY >= t.height) offsetY--;
				
				Color pix = t.GetPixel(i + offsetX, j + offsetY);
				for (int k = i; k < i + size && k < t.width; k++)
				{
					for (int y = j; y < j + size && y < t.height; y++)
					{
						dest.SetPixel(k, y, pix);
					}
				}
			}
		}
		
		dest.Apply();
		
		return dest;
	}
	public static Texture2D SetNegative(Texture2D t)
	{
		Texture2D dest = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] ps = t.GetPixels();
		for (int i = 0; i < ps.Length; i++)
		{
			Color c = ps[i];
			// The three-argument Color sets alpha to 1, so transparency is lost.
			ps[i] = new Color(1-c.r ,1-c.g, 1-c.b);
			
		}
		dest.SetPixels(ps);
		dest.Apply();
		return dest;
	}
}
