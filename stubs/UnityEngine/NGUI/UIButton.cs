// Stands in for NGUI's UIButton: isEnabled is the state of the object's BoxCollider.
using UnityEngine;

public class UIButton : UIButtonColor
{
    public bool isEnabled
    {
        get { BoxCollider c = GetComponent<BoxCollider>(); return c != null && c.enabled; }
        set { BoxCollider c = GetComponent<BoxCollider>(); if (c != null) c.enabled = value; }
    }
}
