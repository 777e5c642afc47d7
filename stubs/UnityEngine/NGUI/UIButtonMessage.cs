// Stands in for NGUI's UIButtonMessage: a click sends functionName to the target, as a scene wires a button to a method by name.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (target != null && !string.IsNullOrEmpty(functionName))
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
