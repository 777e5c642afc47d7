// Stand-in for UnityEngine.Application, AsyncOperation, Screen, QualitySettings, GL and Time.
namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static string temporaryCachePath { get; internal set; }
        public static string loadedLevelName { get; internal set; }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Android for any host this runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs in this stub, unlike Unity, which opens the URL.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static void Quit() { Host.QuitRequested = true; }

        // The load happens at the end of the current frame.
        public static void LoadLevel(string name) { Host.RequestLevel(name, null); }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            AsyncOperation op = new AsyncOperation();
            Host.RequestLevel(levelName, op);
            return op;
        }
    }

    public class AsyncOperation
    {
        internal AsyncOperation() { }
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 960x640 size in this stub, unlike Unity, which reports the real screen.
        /// </summary>
        public static int width { get { return 960; } }
        public static int height { get { return 640; } }
        public static int sleepTimeout { get; set; }
    }

    public static class QualitySettings
    {
        static int level;
        public static void SetQualityLevel(int index) { level = index; }
    }

    // Draws nothing.
    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(UnityEngine.Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    // Game time, advanced by Host.Step.
    public static class Time
    {
        public static float deltaTime { get { return Host.deltaTime; } }
        public static float time { get { return (float)Host.now; } }
    }
}
