/*
 * Shows a floating text label that fades out and, in Bomb style, first pops larger and back. Begin
 * creates or reuses a label object, places and sizes it, and schedules Play after the delay. Play
 * starts the optional scale tween and an alpha tween. When the fade ends, OnFinished hides the
 * object if it is registered under an id, or destroys it otherwise. The static dictionary maps
 * nonzero ids to reusable figures, and the ClearFigures methods destroy registered figures and
 * drop their entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class FiguresShow : MonoBehaviour
{
    /// <summary>
    /// Shared by all figures; id 0 is never stored, so such figures are destroyed after fading.
    /// </summary>
    private static Dictionary<int, FiguresShow> figures = new Dictionary<int, FiguresShow>();

    public enum ShowStyle
    {
        Fade,
        Bomb,
    };

    public UILabel label;

    private float time;

    private ShowStyle style;

    public void Play()
    {
        gameObject.active = true;
        switch (style)
        {
            case ShowStyle.Bomb:
                // Bomb grows x and y to 1.5 times in 0.2 s, then OnScaled plays the tween back.
                TweenScale ts = GetComponent<TweenScale>() ?? gameObject.AddComponent<TweenScale>();
                ts.from = transform.localScale;
                ts.to = new Vector3(ts.from.x * 1.5F, ts.from.y * 1.5F, ts.from.z); 
                ts.delay = 0F;
                ts.duration = 0.2F;
                ts.method = UITweener.Method.EaseOut;
                ts.style = UITweener.Style.Once;
                ts.onFinished = OnScaled;
                ts.Reset();
                ts.Play(true);
                break;
        }

        TweenAlpha ta = GetComponent<TweenAlpha>();
        if (ta == null)
            ta = gameObject.AddComponent<TweenAlpha>();
        ta.Reset();
        ta.from = 1F;
        ta.to = 0F;
        // The fade uses the second half of the time: with time 2 it waits 1 s, then fades over 1
        // s.
        ta.duration = time * 0.5F;
        ta.delay = time * 0.5F;
        ta.method = UITweener.Method.Linear;
        ta.style = UITweener.Style.Once;
        ta.onFinished = OnFinished;
        ta.Play(true);
    }

    private void OnFinished(UITweener ta)
    {
        // Registered figures are only hidden so a later Begin with the same id can reuse them.
        if (figures.ContainsValue(this))
        {
            gameObject.active = false;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnScaled(UITweener ts)
    {
        // Only the forward run turns back, after 0.1 s with EaseIn; the reverse run ends without
        // playing again.
        if (ts.direction == AnimationOrTween.Direction.Forward)
        {
            ts.delay = 0.1F;
            ts.method = UITweener.Method.EaseIn;
            ts.Play(false);
        }
    }

    public static FiguresShow Begin(Transform parent, UIFont font, Color color, Vector3 pos, int size, 
                                    string content, float time, float delay = 0, ShowStyle style = ShowStyle.Fade, int id = 0)
    {
        FiguresShow figure;
        // A new object is made for id 0, for an unknown id, or when the stored figure has been
        // destroyed. A stale key is removed first so Add does not throw on a duplicate.
        if (id == 0 || !figures.TryGetValue(id, out figure) || figure == null)
        {
            GameObject obj = new GameObject("figure");
            figure = obj.AddComponent<FiguresShow>();
            figure.label = obj.AddComponent<UILabel>();
            figure.label.font = font;
            figure.label.depth = 100;
            if (id != 0)
            {
                if (figures.ContainsKey(id))
                {
                    figures.Remove(id);
                }
                figures.Add(id, figure);
            }
        }
        // Stays hidden until the delayed Play shows it.
        figure.gameObject.active = false;

        Transform trans = figure.transform;
        trans.parent = parent;
        trans.localPosition = pos;
        // Size becomes the scale, so 24 gives (24, 24, 1); Bomb scales from this value.
        trans.localScale = new Vector3(size, size, 1F);
        figure.time = time;
        figure.label.text = content;
        figure.label.color = color;
        figure.style = style;
        // Cancels a Play still pending from an earlier Begin on a reused figure, so only the
        // latest delay applies.
        figure.CancelInvoke();
        figure.Invoke("Play", delay);
        return figure;
    }

    public static void ClearFigures()
    {
        if (figures != null && figures.Count > 0)
        {
            foreach (FiguresShow figure in figures.Values)
            {
                if (figure != null)
                    Destroy(figure.gameObject);
            }
            figures.Clear();
        }
    }

    public static void ClearFigures(int id)
    {
        FiguresShow figure;
        if (figures != null && figures.Count > 0 && figures.TryGetValue(id, out figure))
        {
            if (figure != null)
                Destroy(figure.gameObject);
            // Only this id's entry is removed; other figures stay registered.
            figures.Remove(id);
        }
    }
}
