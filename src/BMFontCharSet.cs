/*
 * Stores a bitmap font's glyph metrics, kerning pairs and run-length-encoded glyph pixels as
 * serialized byte arrays, and decodes them on demand. Every public lookup first calls Init, which
 * parses the raw arrays into dictionaries keyed by character id and then drops the raw data.
 * GetCharPixels expands a glyph's runs into Color pixels. GetChar copies metrics and kerning into
 * a BMGlyph taken from the given BMFont.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using kernings = System.Collections.Generic.Dictionary<int, byte[]>;

[ExecuteInEditMode]
public class BMFontCharSet : MonoBehaviour {

	private bool isInit;
	[HideInInspector]
	[SerializeField]
	public byte compress;
	[SerializeField][HideInInspector]
	private byte charSize;
	[SerializeField][HideInInspector]
	private byte baseOffset;
	[SerializeField][HideInInspector]
	private byte[] charData;
	[SerializeField][HideInInspector]
	private byte[] kerningData;
	[HideInInspector]
	[SerializeField]
	private byte[] charTex;

	/// <summary>
	/// Filled by Init from charData; a duplicate id makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<int, Char> chars;
	/// <summary>
	/// Keyed by the id in bytes 5 to 8 of each 9-byte kerning record; the value joins the first 5
	/// bytes of every such record in order.
	/// </summary>
	private kernings kernings;

	private struct Char {
		public int id;
		public byte width;
		public byte height;
		public sbyte xoffset;
		public sbyte yoffset;
		public byte xadvance;
		public byte[] color;
	}

	/// <summary>
	/// Only clears the flag; Init parses again only if charData holds new data or chars is still
	/// null.
	/// </summary>
	public void ReInit() {
		isInit = false;
	}

	public void Init() {
		// After a ReInit with no new raw data (it is dropped once parsed) the parsed set stays.
		if ((isInit || charData == null) && chars != null) return;
		chars = new Dictionary<int, Char>();
		if(kernings != null) kernings.Clear();
		else kernings = new kernings();

		// Each 15-byte record holds a big-endian 4-byte id, a 4-byte offset into charTex, a 2-byte
		// run length, then width, height, signed x and y offsets and advance.
		for (int i = 0, l = charData.Length; i < l; i += 15) {
			Char ch = new Char();
			ch.id = (charData[i] << 24) | (charData[i + 1] << 16) | (charData[i + 2] << 8) | charData[i + 3];
			int pos = (charData[i + 4] << 24) | (charData[i + 5] << 16) | (charData[i + 6] << 8) | charData[i + 7];
			int len = (charData[i + 8] << 8) | charData[i + 9];
			ch.color = new byte[len];
			Array.Copy(charTex, pos, ch.color, 0, len);
			ch.width = charData[i + 10];
			ch.height = charData[i + 11];
			ch.xoffset = (sbyte)charData[i + 12];
			ch.yoffset = (sbyte)charData[i + 13];
			ch.xadvance = charData[i + 14];
			chars.Add(ch.id, ch);
		}
		if (kerningData == null) return;
		for (int i = 0, l = kerningData.Length; i < l; i += 9) {
			byte[] kerning;
			int prevId = (kerningData[i + 5] << 24) | (kerningData[i + 6] << 16) | (kerningData[i + 7] << 8) | kerningData[i + 8];
			if (kernings.ContainsKey(prevId)) {
				int leng = kernings[prevId].Length;
				kerning = new byte[leng + 5];
				kernings[prevId].CopyTo(kerning, 0);
				Array.Copy(kerningData, i, kerning, leng, 5);
				kernings[prevId] = kerning;
			}
			else {
				kerning = new byte[5];
				Array.Copy(kerningData, i, kerning, 0, 5);
				kernings.Add(prevId, kerning);
			}
		}
		charData = null;
		kerningData = null;
		charTex = null;
		isInit = true;
	}

	public Color[] GetCharPixels(int id) {
		Init();
		Char ch;
		if (chars.TryGetValue(id, out ch)) {
			List<Color> color = new List<Color>();
			int j = 0;
			int l = ch.color.Length;
			// Codes 0 and 255 take their run count from the next byte. Other codes from 1 to
			// compress give that many transparent pixels, and codes from toHighBit to 254 give 255
			// minus the code white pixels. With compress 10, code 3 gives 3 transparent pixels,
			// code 250 gives 5 white pixels, and code 128 gives one white pixel with alpha 128.
			byte toHighBit = (byte)(0xff - compress);

			while (j < l) {
				if (ch.color[j] == 0) {
					for (int i = 0; i < ch.color[j + 1]; ++i) {
						color.Add(new Color(1, 1, 1, 0f/*0x00*/));
					}
					j += 2;
				}
				else if (ch.color[j] == 0xff) {
					for (int i = 0; i < ch.color[j + 1]; ++i) {
						color.Add(Color.white);
					}
					j += 2;
				}
				else if (ch.color[j] <= compress) {
					for (int i = 0; i < ch.color[j]; ++i) {
						color.Add(new Color(1, 1, 1, 0f/*0x00*/));
					}
					j += 1;
				}
				else if (ch.color[j] >= toHighBit) {
					for (int i = 0; i < 0xff - ch.color[j]; ++i) {
						color.Add(Color.white);
					}
					j += 1;
				}
				else {
					color.Add(new Color32(0xff, 0xff, 0xff, ch.color[j]));
					j += 1;
				}
			}
			Color[] colors = color.ToArray();
			// A stream that decodes to the wrong count is cut, or padded with default clear
			// colors, to width times height.
			if (colors.Length != ch.width * ch.height) {
				Array.Resize(ref colors, ch.width * ch.height);
				Debug.LogWarning("compress font error!");
			}
			return colors;
		}
		return null;
	}

	public BMGlyph GetChar(BMFont font, int id) {
		Init();
		Char ch;
		if (chars.TryGetValue(id, out ch)) {
			BMGlyph glyph = font.GetGlyph(id, true);
			if (glyph != null) {
				glyph.width = ch.width;
				glyph.height = ch.height;
				glyph.offsetX = ch.xoffset;
				glyph.offsetY = ch.yoffset + 1;
				glyph.advance = ch.xadvance;
				glyph.channel = 15;
				if (kernings.ContainsKey(id)) {
					byte[] kerning = kernings[id];
					for (int i = 0; i < kerning.Length; i += 5) {
						// Each 5-byte chunk is the other character's big-endian id followed by a
						// signed kerning amount.
						glyph.SetKerning((kerning[i] << 24) | (kerning[i + 1] << 16) | (kerning[i + 2] << 8) | kerning[i + 3], (sbyte)kerning[i + 4]);
					}
				}
			}
			return glyph;
		}
		return null;
	}

	public float GetCharWidth(int id) {
		Init();
		Char ch;
		if (chars.TryGetValue(id, out ch)) {
			return ch.width;
		}
		// An unknown id gives width 0 instead of failing.
		return 0;
	}

	public int CharSize {
		get { return charSize; }
	}

	public int BaseOffset {
		get { return baseOffset; }
	}
}
