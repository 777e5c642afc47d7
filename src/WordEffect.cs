// Shows a text on the UILabel of its object, at once or fading in.
using UnityEngine;

public class WordEffect : MonoBehaviour
{
    public enum EffectStyle
    {
        None,
        Fade
    }

    /// <summary>
    /// Seconds a Fade takes from transparent to opaque.
    /// </summary>
    private const float FadeSeconds = 0.5f;

    private EffectStyle effect = EffectStyle.None;
    private string text = string.Empty;
    private UILabel label;
    private float fadeElapsed = -1f;

    /// <summary>
    /// How the next Text appears.
    /// </summary>
    public EffectStyle Effect
    {
        get { return effect; }
        set { effect = value; }
    }

    public string Text
    {
        get { return text; }
        set
        {
            text = value ?? string.Empty;
            Label.text = text;
            if (effect == EffectStyle.Fade)
            {
                fadeElapsed = 0f;
                Label.alpha = 0f;
            }
            else
            {
                fadeElapsed = -1f;
                Label.alpha = 1f;
            }
        }
    }

    /// <summary>
    /// Empties the label and stops a running fade.
    /// </summary>
    public void Clear()
    {
        text = string.Empty;
        fadeElapsed = -1f;
        Label.text = string.Empty;
        Label.alpha = 1f;
    }

    private UILabel Label
    {
        get
        {
            if (label == null)
            {
                label = GetComponent<UILabel>();
                if (label == null)
                    label = gameObject.AddComponent<UILabel>();
            }
            return label;
        }
    }

    void Update()
    {
        if (fadeElapsed < 0f)
            return;
        fadeElapsed += Time.deltaTime;
        Label.alpha = Mathf.Clamp(fadeElapsed / FadeSeconds, 0f, 1f);
        if (fadeElapsed >= FadeSeconds)
            fadeElapsed = -1f;
    }
}
