// Stand-in for the Android player's Java class com.unity3d.player.UnityPlayer: the activity and UnitySendMessage.
using UnityEngine;

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static AndroidJavaObject currentActivity = new AndroidJavaObject();

        /// <summary>Delivers a message to a game object on the next frame, as the Java side does.</summary>
        public static void UnitySendMessage(string objectName, string method, string text)
        {
            Host.Post(() =>
            {
                GameObject go = GameObject.Find(objectName);
                if (go != null)
                    go.SendMessage(method, text, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
