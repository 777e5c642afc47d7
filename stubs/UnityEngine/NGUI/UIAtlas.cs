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
}
