// A looping move or rotation that draws the eye to a button until removed.
using UnityEngine;

public class ActiveAnima : MonoBehaviour
{
    public enum Style
    {
        /// <summary>Moves out by the amount and back, once per period.</summary>
        Move,
        /// <summary>Turns by the amount (Euler degrees) once per period, without stopping.</summary>
        Rotate
    }

    private Vector3 amount;
    private Style style;
    private float period;
    private float elapsed;
    private Vector3 startPosition;
    private Vector3 startAngles;

    /// <summary>
    /// Starts (or restarts) the animation on go; period is the length of one loop in seconds.
    /// </summary>
    public static ActiveAnima Begin(GameObject go, Vector3 amount, Style style, int period)
    {
        ActiveAnima anima = go.GetComponent<ActiveAnima>();
        if (anima == null)
        {
            anima = go.AddComponent<ActiveAnima>();
        }
        else
        {
            anima.ResetTransform();
        }
        anima.amount = amount;
        anima.style = style;
        anima.period = Mathf.Max(1, period);
        anima.elapsed = 0f;
        anima.startPosition = go.transform.localPosition;
        anima.startAngles = go.transform.localEulerAngles;
        return anima;
    }

    public static bool IsPlaying(GameObject go)
    {
        return go.GetComponent<ActiveAnima>() != null;
    }

    /// <summary>
    /// Stops the animation on go and puts the object back where it started.
    /// </summary>
    public static void Remove(GameObject go)
    {
        ActiveAnima anima = go.GetComponent<ActiveAnima>();
        if (anima == null)
            return;
        anima.ResetTransform();
        DestroyImmediate(anima);
    }

    private void ResetTransform()
    {
        transform.localPosition = startPosition;
        transform.localEulerAngles = startAngles;
    }

    void Update()
    {
        elapsed = (elapsed + Time.deltaTime) % period;
        float t = elapsed / period;
        if (style == Style.Move)
        {
            // 0 -> 1 -> 0 over one period.
            float f = t < 0.5f ? t * 2f : (1f - t) * 2f;
            transform.localPosition = startPosition + amount * f;
        }
        else
        {
            transform.localEulerAngles = startAngles + amount * t;
        }
    }
}
