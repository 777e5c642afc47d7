// Stands in for NGUI's UIFont (with this project's GetStrWidth and ClearExpandChar): string widths are plain estimates.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    [SerializeField] UIAtlas mAtlas;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

    /// <summary>Width of the string in character units: an ASCII character is half a unit, any other one unit.</summary>
    internal static float Units(string s)
    {
        if (string.IsNullOrEmpty(s)) return 0f;
        float w = 0f;
        foreach (char c in s) w += c < 128 ? 0.5f : 1f;
        return w;
    }

    /// <summary>Width in pixels of the string at the given character size, with `spacing` pixels after each character.</summary>
    public float GetStrWidth(string s, int size, int spacing)
    {
        if (string.IsNullOrEmpty(s)) return 0f;
        return Units(s) * size + spacing * s.Length;
    }

    /// <summary>Forgets characters added to the font at run time (none are kept here).</summary>
    public void ClearExpandChar() { }

    public void ClearExpandChar(bool all) { }
}
