// Stands in for NGUI's UICheckbox: a click toggles it; checking one of a radio group unchecks the others; each change sends OnActivate(bool),
// and functionName(bool) to the receiver a scene sets.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    /// <summary>The checkbox whose OnActivate message is being sent.</summary>
    public static UICheckbox current;

    public UISprite checkSprite;
    public bool startsChecked = true;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";
    /// <summary>When set, the checkboxes under it with the same root form a radio group.
    /// Not serialized, so the player leaves it null instead of giving it a blank placeholder (which would make every checkbox a radio button).</summary>
    [System.NonSerialized]
    public Transform radioButtonRoot;

    bool mChecked = true;
    bool mStarted;

    /// <summary>A radio checkbox can't be unchecked directly, only by checking another of its group.</summary>
    public bool isChecked
    {
        get { return mChecked; }
        set { if (radioButtonRoot == null || value) Set(value); }
    }

    void Start()
    {
        if (mStarted) return;
        mChecked = !startsChecked;
        mStarted = true;
        Set(startsChecked);
    }

    void OnClick()
    {
        if (enabled) isChecked = !isChecked;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            // Before Start the value is only remembered; Start applies it.
            mChecked = state;
            startsChecked = state;
            if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
            return;
        }
        if (mChecked == state) return;

        if (radioButtonRoot != null && state)
        {
            foreach (UICheckbox cb in radioButtonRoot.GetComponentsInChildren<UICheckbox>())
                if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
        }
        mChecked = state;
        if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
        current = this;
        gameObject.SendMessage("OnActivate", mChecked, SendMessageOptions.DontRequireReceiver);
        if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
    }
}
