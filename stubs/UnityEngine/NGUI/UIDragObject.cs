// Stands in for NGUI's UIDragObject (with this project's onDragStatus and OnDragPress): moves its target with the touch, and tells who listens.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public enum DragEffect { None }

    /// <summary>status: 0 = drag started, 1 = moved, 2 = released after a drag.</summary>
    public delegate void DragStatusDelegate(UIDragObject drag, int status);
    public delegate void DragPressDelegate(UIDragObject drag, bool pressed);

    public Transform target;
    public DragEffect dragEffect = DragEffect.None;
    public DragStatusDelegate onDragStatus;
    public DragPressDelegate OnDragPress;

    bool dragging;

    /// <summary>The press and the release NGUI sends to the touched object.</summary>
    void OnPress(bool pressed)
    {
        if (OnDragPress != null) OnDragPress(this, pressed);
        if (pressed || !dragging) return;
        dragging = false;
        if (onDragStatus != null) onDragStatus(this, 2);
    }

    /// <summary>A move of the touch; delta is in the target's local units.</summary>
    void OnDrag(Vector2 delta)
    {
        if (target == null) return;
        if (!dragging)
        {
            dragging = true;
            if (onDragStatus != null) onDragStatus(this, 0);
        }
        target.localPosition = target.localPosition + new Vector3(delta.x, delta.y, 0f);
        if (onDragStatus != null) onDragStatus(this, 1);
    }
}
