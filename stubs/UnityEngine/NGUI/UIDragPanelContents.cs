// Stands in for NGUI's UIDragPanelContents: marks an object as dragging the given draggable panel.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;
}
