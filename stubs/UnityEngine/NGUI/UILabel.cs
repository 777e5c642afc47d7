// Stands in for NGUI's UILabel: a text widget; sizes are plain estimates (an ASCII character is half a unit wide, any other one unit).
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow }

    [SerializeField] string mText = "";
    [SerializeField] UIFont mFont;
    int mLineWidth;
    int mMaxLineCount;
    Effect mEffectStyle = Effect.None;
    Color mEffectColor = Color.black;
    Vector2 mEffectDistance = new Vector2(1f, 1f);
    bool mPassword;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public UIFont font { get { return mFont; } set { mFont = value; } }
    public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
    public Vector2 effectDistance { get { return mEffectDistance; } set { mEffectDistance = value; } }
    public bool password { get { return mPassword; } set { mPassword = value; } }

    float charSize { get { return cachedTransform.localScale.x; } }

    /// <summary>Width in pixels of the string at this label's character size.</summary>
    public float GetStrWidth(string s)
    {
        return UIFont.Units(s) * charSize;
    }

    /// <summary>Width in pixels of the widest printed line (no wider than lineWidth when that is set).</summary>
    public float RealWidth
    {
        get
        {
            float w = 0f;
            foreach (string line in mText.Split('\n'))
                if (GetStrWidth(line) > w) w = GetStrWidth(line);
            if (mLineWidth > 0 && w > mLineWidth) w = mLineWidth;
            return w;
        }
    }

    /// <summary>The printed size in character units: x = width, y = number of lines (wrapped at lineWidth).</summary>
    public Vector2 relativeSize
    {
        get
        {
            if (mText.Length == 0) return new Vector2(0f, 0f);
            int lines = 0;
            foreach (string line in mText.Split('\n'))
            {
                float w = GetStrWidth(line);
                int n = mLineWidth > 0 && w > mLineWidth ? (int)System.Math.Ceiling(w / mLineWidth) : 1;
                lines += n;
            }
            if (mMaxLineCount > 0 && lines > mMaxLineCount) lines = mMaxLineCount;
            float size = charSize;
            return new Vector2(size != 0f ? RealWidth / size : 0f, lines);
        }
    }

    internal override Vector2 localSize { get { return relativeSize; } }
}
