// Stands in for NGUI's UICamera: Notify sends an input message (OnClick, ...) to an object, as NGUI does for a touch.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>Sends funcName (with obj, if not null) to go when go is there and active; no receiver is needed.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.active)
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
