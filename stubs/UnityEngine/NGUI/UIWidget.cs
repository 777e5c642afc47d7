// Stands in for NGUI's UIWidget: the base of everything drawn (color, depth, pivot, material); its size is the transform's scale.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right }

    Color mColor = Color.white;
    int mDepth;
    Pivot mPivot = Pivot.Center;
    [SerializeField] Material mMat;   // serialized as in NGUI: Instantiate copies it
    Transform mTrans;
    UIPanel mPanel;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

    /// <summary>The panel the widget was added to, else the nearest UIPanel in its parents, else null.</summary>
    public UIPanel panel
    {
        get
        {
            if (mPanel != null) return mPanel;
            for (Transform t = cachedTransform; t != null; t = t.parent)
            {
                UIPanel p = t.GetComponent<UIPanel>();
                if (p != null) return p;
            }
            return null;
        }
    }

    internal void SetPanel(UIPanel p) { mPanel = p; }

    public virtual Material material { get { return mMat; } set { mMat = value; } }

    /// <summary>The material's texture; setting it on a widget without a material gives it one.</summary>
    public virtual Texture mainTexture
    {
        get { Material m = material; return m != null ? m.mainTexture : null; }
        set
        {
            if (material == null) material = new Material(Shader.Find("Unlit/Transparent Colored"));
            material.mainTexture = value;
        }
    }

    public virtual void MakePixelPerfect() { }

    /// <summary>The widget's area in its own units (before the transform's scale), placed by the pivot.</summary>
    internal virtual Vector2 localSize { get { return new Vector2(1f, 1f); } }
}
