// Stands in for NGUI's SpringPosition: eases localPosition towards a target, then reports it arrived.
using System;
using UnityEngine;

/// <summary>
/// Each frame covers 1 - e^(-strength·deltaTime) of the gap, then snaps to the target and calls
/// onFinished within half a unit.
/// </summary>
public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished(SpringPosition spring);

    public OnFinished onFinished;

    Vector3 mTarget;
    float mStrength = 10f;

    void Update()
    {
        if (!enabled) return;
        Vector3 pos = transform.localPosition;
        Vector3 d = mTarget - pos;
        float dist = (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        float k = 1f - (float)Math.Exp(-mStrength * Time.deltaTime);
        if (dist < 0.5f || dist * (1f - k) < 0.5f)
        {
            transform.localPosition = mTarget;
            enabled = false;
            if (onFinished != null) onFinished(this);
            return;
        }
        transform.localPosition = pos + d * k;
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.mTarget = pos;
        sp.mStrength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
