// Stands in for NGUI's UIRoot, with this project's screen statics (virtual screen 960 x 640 at zoom 1, no side fill).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static float zoomRatio = 1f;
    public static int width = 960;
    public static int height = 640;
    /// <summary>0: no fill; below 0: fill left and right; above 0: fill top and bottom.</summary>
    public static int useFilled = 0;
}
