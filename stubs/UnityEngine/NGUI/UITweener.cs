// Stands in for NGUI's UITweener: the base of the tweens, which move a factor from 0 to 1 (or back) over their duration.
using System;
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut }
    public enum Style { Once, PingPong }
    public delegate void OnFinished(UITweener tween);

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public OnFinished onFinished;

    bool mStarted;
    float mWait;
    float mFactor;
    bool mForward = true;

    public Direction direction { get { return mForward ? Direction.Forward : Direction.Reverse; } }

    void Update()
    {
        if (!enabled) return;
        float delta = Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mWait = delay;
        }
        if (mWait > 0f)
        {
            mWait -= delta;
            return;
        }

        float step = duration > 0f ? delta / duration : 1f;
        mFactor += mForward ? step : -step;

        if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = Math.Max(0f, 2f - mFactor); mForward = false; }
            else if (mFactor < 0f) { mFactor = Math.Min(1f, -mFactor); mForward = true; }
            Sample(mFactor, false);
        }
        else if (mFactor >= 1f || mFactor <= 0f)
        {
            Finish(mFactor >= 1f ? 1f : 0f);
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    void Finish(float factor)
    {
        mFactor = factor;
        Sample(mFactor, true);
        // Disabled before the callback, so a callback that plays the tween again keeps it running.
        enabled = false;
        if (onFinished != null) onFinished(this);
    }

    void Sample(float factor, bool isFinished)
    {
        float val = factor;
        if (method == Method.EaseIn) val = 1f - (float)Math.Sin(0.5 * Math.PI * (1f - factor));
        else if (method == Method.EaseOut) val = (float)Math.Sin(0.5 * Math.PI * factor);
        OnUpdate(val, isFinished);
    }

    /// <summary>Plays from the current factor towards the end (forward) or the start (reverse).</summary>
    public void Play(bool forward)
    {
        mForward = forward;
        enabled = true;
    }

    /// <summary>Puts the tween back at the start of its current direction; the delay applies again.</summary>
    public void Reset()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    /// <summary>Jumps straight to the end of the given direction and finishes.</summary>
    public void InstantPlay(bool forward)
    {
        mForward = forward;
        mStarted = true;
        mWait = 0f;
        Finish(forward ? 1f : 0f);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mForward = true;
        comp.duration = duration;
        comp.style = Style.Once;
        comp.enabled = true;
        return comp;
    }
}
