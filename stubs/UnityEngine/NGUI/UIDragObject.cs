// Stands in for NGUI's UIDragObject (with this project's onDragStatus and OnDragPress): what a drag would move, and who hears about it.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public enum DragEffect { None }

    /// <summary>status: 0 = drag started, then further stages as the callers number them.</summary>
    public delegate void DragStatusDelegate(UIDragObject drag, int status);
    public delegate void DragPressDelegate(UIDragObject drag, bool pressed);

    public Transform target;
    public DragEffect dragEffect = DragEffect.None;
    public DragStatusDelegate onDragStatus;
    public DragPressDelegate OnDragPress;
}
