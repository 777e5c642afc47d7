// Camera.DoClear(): drops what the previous scene left under the camera.
using UnityEngine;

public static class CameraExtension
{
    /// <summary>
    /// Destroys every object left under the camera, so nothing of the previous scene carries over. A missing camera is ignored.
    /// </summary>
    public static void DoClear(this Camera camera)
    {
        if (camera == null)
            return;
        Transform t = camera.transform;
        for (int i = t.childCount - 1; i >= 0; i--)
            Object.Destroy(t.GetChild(i).gameObject);
    }
}
