// Stand-in for UnityEngine.Input and its types: no touches, keys pressed through Host.PressKey.
namespace UnityEngine
{
    public enum KeyCode { Escape = 27, Menu = 319 }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }
        /// <summary>
        /// Always 0, as mousePosition is always zero; Unity reports the device's actual touches and
        /// pointer.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { return new Touch(); }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }
}
