/*
 * Springs a UISlider toward a target value with an exponential ease-out and can notify a callback
 * when done. Begin attaches or reuses a single SliderSpring on the slider's object, stores the
 * target, time and callback, and starts an iTween value tween. That tween writes each step through
 * OnTween and finishes with OnTweenOver.
 */
using UnityEngine;

public class SliderSpring : MonoBehaviour
{
    public UISlider slider;

    private Callback<SliderSpring> SpringOver;

    private float targetValue;
    private float time = 0.5F;

    private void Awake()
    {
        if (slider == null)
            slider = GetComponent<UISlider>();
    }

    private void Play()
    {
        // Starts from the bar's current value, so a new Begin continues from wherever the last
        // tween left it.
        iTween.ValueTo(gameObject, iTween.Hash("from", slider.sliderValue, "to", targetValue, "time", time, "easetype", iTween.EaseType.easeOutExpo,
                        "onupdate", "OnTween", "onupdatetarget", gameObject, "oncomplete", "OnTweenOver", "oncompletetarget", gameObject));
    }

    private void OnTween(float val)
    {
        // A value above 1 keeps only its fractional part, so it wraps around: 1.3 shows 0.3, while
        // 1 stays a full bar. A negative value gives 1 - val + its integer part, so -0.25 shows 1.25.
        slider.sliderValue = val < 0 ? (1F - val) + (int)val : val > 1 ? val - (int)val : val;
    }

    private void OnTweenOver()
    {
        if (SpringOver != null)
            SpringOver(this);
    }

    private void OnSliderChange(float value)
    {
        // An unchanged value returns at once without starting a tween.
        if (slider.sliderValue == value)
            return;
        Begin(slider, value, 0.5F);
    }

    public static void Begin(UISlider slider, float target, float time, Callback<SliderSpring> springOver = null, bool overLoad = false)
    {
        SliderSpring sp = slider.gameObject.GetComponent<SliderSpring>();
        // One component per slider; each Begin replaces the callback, so passing no springOver
        // clears an earlier one.
        if (sp == null) sp = slider.gameObject.AddComponent<SliderSpring>();
        // Without overLoad the target is capped at 1. With it, a target such as 2.5 runs past 1,
        // and OnTween wraps the bar.
        sp.targetValue = overLoad ? target : Mathf.Min(target, 1);
        sp.time = time;
        sp.SpringOver = springOver;
        sp.Play();
    }
}
