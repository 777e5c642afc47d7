// Stands in for NGUI's UITable (with this project's RepositionNow): stacks its active children downwards by the height of their widgets.
using UnityEngine;

public class UITable : MonoBehaviour
{
    /// <summary>Each active child goes below the previous one; its top-left stays at x = 0.</summary>
    public void Reposition()
    {
        Transform t = transform;
        float y = 0f;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.active) continue;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(c);
            Vector3 min = b.max - b.size;
            c.localPosition = new Vector3(-min.x, y - b.max.y, c.localPosition.z);
            y -= b.size.y;
        }
    }

    public void RepositionNow()
    {
        Reposition();
    }
}
