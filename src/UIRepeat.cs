// A row of TotalCount sprites (star strips), the first Count of them lit.
using System.Collections.Generic;
using UnityEngine;

public class UIRepeat : MonoBehaviour
{
    private UIAtlas atlas;
    private string frontSpriteName = string.Empty;
    private string backSpriteName = string.Empty;
    private string extendSpriteName = string.Empty;
    private int count;
    private int totalCount;
    private int mDepth;
    private UIWidget.Pivot mPivot = UIWidget.Pivot.Center;
    private List<UISprite> sprites = new List<UISprite>();

    public UIAtlas Atlas { get { return atlas; } set { atlas = value; Refresh(); } }

    /// <summary>The sprite of the first Count places.</summary>
    public string FrontSpriteName { get { return frontSpriteName; } set { frontSpriteName = value; Refresh(); } }

    /// <summary>The sprite of the places from Count up to TotalCount.</summary>
    public string BackSpriteName { get { return backSpriteName; } set { backSpriteName = value; Refresh(); } }

    /// <summary>The sprite of the places a Count above TotalCount adds to the row.</summary>
    public string ExtendSpriteName { get { return extendSpriteName; } set { extendSpriteName = value; Refresh(); } }

    public int Count { get { return count; } set { count = Mathf.Max(0, value); Refresh(); } }

    public int TotalCount { get { return totalCount; } set { totalCount = Mathf.Max(0, value); Refresh(); } }

    public int depth { get { return mDepth; } set { mDepth = value; Refresh(); } }

    /// <summary>Which end of the row sits at the object's position (Left, Right, else the middle).</summary>
    public UIWidget.Pivot pivot { get { return mPivot; } set { mPivot = value; Layout(); } }

    /// <summary>
    /// Sizes every sprite to its atlas size and lays the row out again.
    /// </summary>
    public void MakePixelPerfect()
    {
        foreach (UISprite s in sprites)
            s.MakePixelPerfect();
        Layout();
    }

    private void Refresh()
    {
        int places = Mathf.Max(count, totalCount);
        while (sprites.Count > places)
        {
            UISprite last = sprites[sprites.Count - 1];
            sprites.RemoveAt(sprites.Count - 1);
            Destroy(last.gameObject);
        }
        while (sprites.Count < places)
        {
            UISprite s = NGUITools.AddSprite(gameObject, atlas, frontSpriteName);
            s.name = "repeat_" + sprites.Count;
            sprites.Add(s);
        }
        for (int i = 0; i < places; i++)
        {
            UISprite s = sprites[i];
            s.atlas = atlas;
            s.spriteName = i >= totalCount ? extendSpriteName : (i < count ? frontSpriteName : backSpriteName);
            s.depth = mDepth;
        }
        Layout();
    }

    /// <summary>
    /// Places the sprites side by side, each as wide as its scale (NGUI 2 widgets are sized by scale).
    /// </summary>
    private void Layout()
    {
        float width = 0f;
        foreach (UISprite s in sprites)
            width += s.transform.localScale.x;
        string p = mPivot.ToString();
        float x = p.EndsWith("Left") ? 0f : (p.EndsWith("Right") ? -width : -width / 2f);
        foreach (UISprite s in sprites)
        {
            float w = s.transform.localScale.x;
            s.transform.localPosition = new Vector3(x + w / 2f, 0f, 0f);
            x += w;
        }
    }
}
