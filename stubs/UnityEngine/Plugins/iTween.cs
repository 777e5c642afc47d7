// Stands in for the iTween plug-in: each call adds an iTween component that moves, scales, fades or counts over `time` after `delay`, then sends `oncomplete` (easing is linear).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear, easeInOutQuad, easeInExpo, easeOutExpo, easeInOutExpo, easeInOutSine,
        easeOutBounce, easeOutBack, easeInElastic, easeOutElastic,
    }

    enum Kind { Move, Scale, Color, Value, Shake }

    /// <summary>Length of the tween in seconds; may be changed while it runs.</summary>
    public float time = 1f;
    /// <summary>True from the end of the delay until the tween completes.</summary>
    public bool isRunning;
    public bool isPaused;

    Kind mKind;
    bool mFrom;
    Hashtable mArgs;
    float mWait;
    float mElapsed;
    bool mDone;

    bool mLocal;
    Vector3 mStartV, mEndV;
    UIWidget[] mWidgets;
    Color[] mStartC, mEndC;
    float mStartF, mEndF;

    public bool IsValueTo { get { return mKind == Kind.Value; } }
    public float ValueToVal { get { return mEndF; } set { mEndF = value; } }
    public float ValueFromVal { get { return mStartF; } set { mStartF = value; } }

    /// <summary>Key/value pairs into a Hashtable: Hash("x", 1, "time", 0.5f).</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable(args.Length / 2);
        // An odd count drops the last key silently; iTween reports it as an error.
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, false); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, false); }
    public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, true); }
    public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Color, false); }
    public static void ColorFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Color, true); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value, false); }

    /// <summary>Leaves the object in place for `time` seconds (no shaking), then puts it back where it was.</summary>
    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Hash("time", time), Kind.Shake, false);
    }

    static void Launch(GameObject target, Hashtable args, Kind kind, bool from)
    {
        Hashtable clean = new Hashtable();
        foreach (DictionaryEntry e in args) clean[e.Key.ToString().ToLowerInvariant()] = e.Value;
        iTween it = target.AddComponent<iTween>();
        it.mKind = kind;
        it.mFrom = from;
        it.mArgs = clean;
        // Only 'time' sets the length; iTween also accepts 'speed' instead.
        it.time = clean.ContainsKey("time") ? Convert.ToSingle(clean["time"]) : 1f;
        it.mWait = clean.ContainsKey("delay") ? Convert.ToSingle(clean["delay"]) : 0f;
        if (kind == Kind.Value)
        {
            // A missing 'from' or 'to' converts from null to 0 without complaint; iTween logs an
            // error when ValueTo lacks 'from', 'to' or 'onupdate'.
            it.mStartF = Convert.ToSingle(clean["from"]);
            it.mEndF = Convert.ToSingle(clean["to"]);
        }
    }

    void Update()
    {
        if (mDone || isPaused || !enabled) return;
        float dt = Time.deltaTime;
        if (!isRunning)
        {
            mWait -= dt;
            if (mWait > 0f) return;
            dt = -mWait;
            Begin();
        }
        mElapsed += dt;
        float p = time > 0f ? Math.Min(1f, mElapsed / time) : 1f;
        Apply(p);
        if (p >= 1f) Complete();
    }

    bool Has(string key) { return mArgs.ContainsKey(key); }
    float Float(string key) { return Convert.ToSingle(mArgs[key]); }

    Vector3 Override(Vector3 v)
    {
        if (Has("x")) v.x = Float("x");
        if (Has("y")) v.y = Float("y");
        if (Has("z")) v.z = Float("z");
        return v;
    }

    // Takes the start values now (after the delay), as iTween does, and stops any running tween of the same kind on the object.
    void Begin()
    {
        isRunning = true;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other != this && other.isRunning && !other.mDone && other.mKind == mKind)
            {
                other.mDone = true;
                other.isRunning = false;
                Destroy(other);
            }
        }

        Transform t = transform;
        switch (mKind)
        {
            case Kind.Move:
                mLocal = Has("islocal") && Convert.ToBoolean(mArgs["islocal"]);
                mStartV = mLocal ? t.localPosition : WorldPosition(t);
                // Only a Vector3 'position' works here; iTween also accepts a Transform and moves
                // to its position.
                mEndV = Override(Has("position") ? (Vector3)mArgs["position"] : mStartV);
                break;
            case Kind.Scale:
                mStartV = t.localScale;
                mEndV = Override(Has("scale") ? (Vector3)mArgs["scale"] : mStartV);
                // The swap happens once the delay has run out, so the object keeps its scale until
                // then; iTween's ScaleFrom sets the from-scale at once when called.
                if (mFrom) { Vector3 v = mStartV; mStartV = mEndV; mEndV = v; }
                break;
            case Kind.Color:
                bool children = !Has("includechildren") || Convert.ToBoolean(mArgs["includechildren"]);
                // Tints NGUI widgets' colors; iTween's own ColorTo changes renderer materials and
                // similar built-in colors instead.
                mWidgets = children ? GetComponentsInChildren<UIWidget>() : GetComponents<UIWidget>();
                mStartC = new Color[mWidgets.Length];
                mEndC = new Color[mWidgets.Length];
                for (int i = 0; i < mWidgets.Length; i++)
                {
                    Color c = mWidgets[i].color;
                    Color d = Has("color") ? (Color)mArgs["color"] : c;
                    if (Has("a")) d.a = Float("a");
                    if (Has("alpha")) d.a = Float("alpha");
                    mStartC[i] = mFrom ? d : c;
                    mEndC[i] = mFrom ? c : d;
                }
                break;
            case Kind.Shake:
                mStartV = t.localPosition;
                break;
        }
    }

    void Apply(float p)
    {
        Transform t = transform;
        switch (mKind)
        {
            case Kind.Move:
                Vector3 pos = mStartV + (mEndV - mStartV) * p;
                if (mLocal) t.localPosition = pos; else SetWorldPosition(t, pos);
                break;
            case Kind.Scale:
                t.localScale = mStartV + (mEndV - mStartV) * p;
                break;
            case Kind.Color:
                for (int i = 0; i < mWidgets.Length; i++)
                {
                    if (mWidgets[i] == null) continue;
                    Color a = mStartC[i], b = mEndC[i];
                    mWidgets[i].color = new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
                }
                break;
            case Kind.Value:
                if (Has("onupdate"))
                {
                    GameObject target = Has("onupdatetarget") ? mArgs["onupdatetarget"] as GameObject : null;
                    if (target == null) target = gameObject;
                    target.SendMessage((string)mArgs["onupdate"], mStartF + (mEndF - mStartF) * p, SendMessageOptions.DontRequireReceiver);
                }
                break;
            case Kind.Shake:
                if (p >= 1f) t.localPosition = mStartV;
                break;
        }
    }

    // World position through the parents' positions and scales (rotation is ignored).
    static Vector3 WorldPosition(Transform t)
    {
        Vector3 p = t.localPosition;
        for (Transform a = t.parent; a != null; a = a.parent)
        {
            Vector3 s = a.localScale, o = a.localPosition;
            p = new Vector3(p.x * s.x + o.x, p.y * s.y + o.y, p.z * s.z + o.z);
        }
        return p;
    }

    static void SetWorldPosition(Transform t, Vector3 world)
    {
        if (t.parent == null) { t.localPosition = world; return; }
        Vector3 o = WorldPosition(t.parent);
        Vector3 s = Vector3.one;
        for (Transform a = t.parent; a != null; a = a.parent)
            s = new Vector3(s.x * a.localScale.x, s.y * a.localScale.y, s.z * a.localScale.z);
        t.localPosition = new Vector3(s.x != 0f ? (world.x - o.x) / s.x : 0f, s.y != 0f ? (world.y - o.y) / s.y : 0f, s.z != 0f ? (world.z - o.z) / s.z : 0f);
    }

    void Complete()
    {
        isRunning = false;
        mDone = true;
        if (Has("oncomplete"))
        {
            GameObject target = Has("oncompletetarget") ? mArgs["oncompletetarget"] as GameObject : null;
            if (target == null) target = gameObject;
            target.SendMessage((string)mArgs["oncomplete"], Has("oncompleteparams") ? mArgs["oncompleteparams"] : null, SendMessageOptions.DontRequireReceiver);
        }
        Destroy(this);
    }
}
