// Stands in for NGUI's UISprite: a widget showing one sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] UIAtlas mAtlas;
    string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    /// <summary>The atlas's sprite of that name, or null.</summary>
    public UIAtlas.Sprite sprite
    {
        get
        {
            if (mAtlas == null || mAtlas.spriteList == null) return null;
            foreach (UIAtlas.Sprite s in mAtlas.spriteList)
                if (s != null && s.name == mSpriteName) return s;
            return null;
        }
    }
}
