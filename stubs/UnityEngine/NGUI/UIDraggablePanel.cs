// Stands in for NGUI's UIDraggablePanel (with this project's IsFillPanel, IsPressed, CalculatedBounds, Constraint*): a scrolled panel; the constraints leave it where it is.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    /// <summary>True when the content (as of the last CalculatedBounds) is taller than the panel's clip area.</summary>
    public bool IsFillPanel { get; private set; }

    /// <summary>True while the panel is being pressed (never, as nothing drags here).</summary>
    public bool IsPressed { get; private set; }

    /// <summary>The content's bounds, relative to the panel.</summary>
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public Bounds CalculatedBounds()
    {
        Bounds b = bounds;
        UIPanel p = GetComponent<UIPanel>();
        IsFillPanel = p != null && b.size.y > p.clipRange.w;
        return b;
    }

    public void RestrictWithinBounds(bool instant) { }

    /// <summary>Moves the content, shifting the clip area back so the same part of the screen stays visible.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null)
        {
            Vector4 cr = p.clipRange;
            cr.x -= relative.x;
            cr.y -= relative.y;
            p.clipRange = cr;
        }
    }

    public void ConstraintTop(bool instant = true) { }
    public void ConstraintBottom(bool instant) { }
    public void ConstraintLeft(bool instant) { }
    public void ConstraintChild(int index, bool instant) { }
    public void ConstraintChild(string childName, bool instant) { }
}
