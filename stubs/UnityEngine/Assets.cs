// Stand-in for UnityEngine's assets: Shader, Material, Texture, Texture2D, TextAsset, AudioClip (blank art, real text).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        internal Shader() { }

        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader in this stub, created and cached on first request, unlike
            // Unity, which returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        /// <summary>
        /// Binds nothing and always reports success in this stub.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Keeps its size and a pixel array (allocated on first use, transparent black).
    public class Texture2D : Texture
    {
        Color[] pixels;

        internal Texture2D() : this(128, 128, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = width;
            h = height;
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        Color[] Pixels
        {
            get
            {
                if (pixels == null) pixels = new Color[w * h];
                return pixels;
            }
        }

        internal override void AfterCopy()
        {
            if (pixels != null) pixels = (Color[])pixels.Clone();
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which uploads the pixels to the GPU; here they
        /// live only in the managed array.
        /// </summary>
        public void Apply() { }

        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return new Color();
            x = Math.Max(0, Math.Min(w - 1, x));
            y = Math.Max(0, Math.Min(h - 1, y));
            // Out-of-range coordinates are always clamped to the edge in this stub, whatever
            // wrapMode is, unlike Unity, which repeats them when wrapMode is Repeat.
            return pixels == null ? new Color() : pixels[y * w + x];
        }

        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < w && y >= 0 && y < h) Pixels[y * w + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            // A short or long array is copied as far as it fits in this stub, unlike Unity, which
            // rejects an array smaller than width*height.
            Array.Copy(colors, Pixels, Math.Min(colors.Length, w * h));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        // Takes the size from a PNG or JPEG header when it has one; the pixels stay blank.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            int iw, ih;
            if (ImageSize(data, out iw, out ih) && iw > 0 && ih > 0)
            {
                w = iw;
                h = ih;
                pixels = null;
            }
            // Any non-empty data counts as loaded in this stub, unlike Unity, which returns false
            // when it cannot decode the image.
            return true;
        }

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = d[i + 5] << 8 | d[i + 6];
                    width = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return false;
        }

        // One rectangle (in 0..1 texture space) per input, laid out on an even grid; a null input gets an empty one.
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            int n = textures.Length;
            int cols = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(n)));
            int rows = Math.Max(1, (n + cols - 1) / cols);
            Rect[] rects = new Rect[n];
            for (int i = 0; i < n; i++)
            {
                if (textures[i] == null) continue;
                rects[i] = new Rect((i % cols) / (float)cols, (i / cols) / (float)rows, 1f / cols, 1f / rows);
            }
            return rects;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset() { }
        internal string content = "";
        internal byte[] data = new byte[0];
        public string text { get { return content; } }
        public byte[] bytes { get { return data; } }
    }

    public class AudioClip : Object
    {
        internal AudioClip() { }
    }
}
