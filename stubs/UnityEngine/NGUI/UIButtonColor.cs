// Stands in for NGUI's UIButtonColor: the colors a button's target takes (plain values here).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover = new Color(0.6f, 1f, 0.2f, 1f);
    public float duration = 0.2f;

    Color mDefault = Color.white;

    public Color defaultColor { get { return mDefault; } set { mDefault = value; } }
}
