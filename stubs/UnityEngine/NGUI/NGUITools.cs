// Stands in for NGUI's NGUITools (with this project's named AddChild/AddWidget overloads): making child objects and widgets.
using UnityEngine;

public static class NGUITools
{
    static float mSoundVolume = 1f;

    public static float soundVolume { get { return mSoundVolume; } set { mSoundVolume = value; } }

    /// <summary>A copy of the prefab under parent, at local position zero and scale one, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        Attach(parent, go);
        return go;
    }

    /// <summary>As AddChild(parent, prefab), then named `name` unless that is empty.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab, string name)
    {
        GameObject go = AddChild(parent, prefab);
        if (go != null && !string.IsNullOrEmpty(name)) go.name = name;
        return go;
    }

    /// <summary>A new empty object named `name` under parent.</summary>
    public static GameObject AddChild(GameObject parent, string name)
    {
        GameObject go = new GameObject(string.IsNullOrEmpty(name) ? "GameObject" : name);
        Attach(parent, go);
        return go;
    }

    /// <summary>A new child object (named `name`, else after T) carrying a new T.</summary>
    public static T AddChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = AddChild(parent, string.IsNullOrEmpty(name) ? typeof(T).Name : name);
        return go.AddComponent<T>();
    }

    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        return AddWidget<T>(go, null);
    }

    /// <summary>A new child widget drawn above every widget already under go.</summary>
    public static T AddWidget<T>(GameObject go, string name) where T : UIWidget
    {
        int depth = -1;
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
            if (w.depth > depth) depth = w.depth;
        T widget = AddChild<T>(go, name);
        widget.depth = depth + 1;
        return widget;
    }

    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        UISprite sprite = AddWidget<UISprite>(go);
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }

    /// <summary>The object's BoxCollider (added if missing), sized to the widgets under it.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null) box = go.AddComponent<BoxCollider>();
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
        box.center = b.max - b.size * 0.5f;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
        return box;
    }

    /// <summary>Takes a GameObject out of its parent at once, then destroys it.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (go == null || parent == null) return;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }
}
