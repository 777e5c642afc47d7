// Stands in for NGUI's UIPanel: holds its widgets and the clipping rectangle.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    Vector4 mClipRange;
    Transform mTrans;
    readonly List<UIWidget> mWidgets = new List<UIWidget>();

    /// <summary>x, y = centre, z, w = width, height.</summary>
    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }

    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    public void AddWidget(UIWidget w)
    {
        if (w == null) return;
        if (!mWidgets.Contains(w)) mWidgets.Add(w);
        w.SetPanel(this);
    }

    public void RemoveWidget(UIWidget w)
    {
        if (w == null) return;
        mWidgets.Remove(w);
        if (w.panel == this) w.SetPanel(null);
    }
}
