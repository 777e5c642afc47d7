// Stands in for NGUI's NGUIMath: the bounds of widgets relative to a transform (rotation is ignored).
using System;
using UnityEngine;

/// <summary>
/// Each widget's four corners, placed by its pivot, are carried up the parent chain to root through
/// local scale and position only, then boxed; real NGUI transforms the corners with the full world
/// matrices instead.
/// </summary>
public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    /// <summary>The box around every widget under child, in root's local space; zero size when there is none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
        bool any = false;

        foreach (UIWidget w in child.GetComponentsInChildren<UIWidget>())
        {
            Vector2 size = w.localSize;
            float x0, y0;
            switch (w.pivot)
            {
                case UIWidget.Pivot.TopLeft: x0 = 0f; y0 = -1f; break;
                case UIWidget.Pivot.Top: x0 = -0.5f; y0 = -1f; break;
                case UIWidget.Pivot.TopRight: x0 = -1f; y0 = -1f; break;
                case UIWidget.Pivot.Left: x0 = 0f; y0 = -0.5f; break;
                case UIWidget.Pivot.Right: x0 = -1f; y0 = -0.5f; break;
                default: x0 = -0.5f; y0 = -0.5f; break;
            }
            for (int c = 0; c < 4; c++)
            {
                Vector3 p = new Vector3((x0 + (c & 1)) * size.x, (y0 + (c >> 1)) * size.y, 0f);
                for (Transform t = w.cachedTransform; t != null && t != root; t = t.parent)
                {
                    Vector3 s = t.localScale;
                    Vector3 o = t.localPosition;
                    p = new Vector3(p.x * s.x + o.x, p.y * s.y + o.y, p.z * s.z + o.z);
                }
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
                minZ = Math.Min(minZ, p.z); maxZ = Math.Max(maxZ, p.z);
                any = true;
            }
        }
        if (!any) return new Bounds(Vector3.zero, Vector3.zero);
        Vector3 min = new Vector3(minX, minY, minZ);
        Vector3 max = new Vector3(maxX, maxY, maxZ);
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
