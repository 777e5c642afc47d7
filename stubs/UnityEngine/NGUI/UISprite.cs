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
            // Missing art: an atlas that is scene data (blank) has every sprite it is asked for.
            if (!mAtlas.gameObject.blank) return null;
            UIAtlas.Sprite lent = new UIAtlas.Sprite { name = mSpriteName };
            mAtlas.spriteList.Add(lent);
            return lent;
        }
    }

    /// <summary>A sprite is drawn with its atlas's material.</summary>
    public override Material material
    {
        get { return base.material ?? (mAtlas != null ? mAtlas.material : null); }
        set { base.material = value; }
    }
}
