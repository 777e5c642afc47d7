// Stands in for NGUI's UIAtlas: a texture atlas with its list of named sprites.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public class Sprite
    {
        public string name = "";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
    }

    public List<Sprite> spriteList = new List<Sprite>();

    Material mMat;

    /// <summary>The atlas's material; blank art for an atlas that is scene data.</summary>
    internal Material material
    {
        get
        {
            if (mMat == null && gameObject.blank)
            {
                mMat = new Material(Shader.Find("Unlit/Transparent Colored"));
                mMat.mainTexture = (Texture)Resources.Blank(typeof(Texture2D), name);
            }
            return mMat;
        }
    }
}
