// Stands in for NGUI's UITexture: a widget showing a texture (through its material) within a UV rectangle.
using UnityEngine;

public class UITexture : UIWidget
{
    Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public Rect uvRect { get { return mRect; } set { mRect = value; } }
}
