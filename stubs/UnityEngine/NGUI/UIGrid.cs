// Stands in for NGUI's UIGrid (with this project's RepositionNow): lays its active children out in a row, one cell apart.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    /// <summary>Set to lay the children out on the next Update.</summary>
    public bool repositionNow;

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    /// <summary>Child i (counting active children only) goes to x = i * cellWidth, y = 0, keeping its z.</summary>
    public void Reposition()
    {
        Transform t = transform;
        int x = 0;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.active) continue;
            c.localPosition = new Vector3(cellWidth * x, 0f, c.localPosition.z);
            x++;
        }
    }

    public void RepositionNow()
    {
        repositionNow = false;
        Reposition();
    }
}
