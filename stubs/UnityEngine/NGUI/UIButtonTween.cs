// Stands in for NGUI's UIButtonTween, as a folding row uses it: a click plays the tweens on the target toward the other
// state. A hidden or folded target (y scale 0) is shown first and unfolds; an open one folds and is hidden once folded.
using UnityEngine;

public class UIButtonTween : MonoBehaviour
{
    public GameObject tweenTarget;
    bool mFolding;

    void OnClick()
    {
        if (tweenTarget == null) return;
        bool unfold = !tweenTarget.active || tweenTarget.transform.localScale.y == 0;
        if (unfold) tweenTarget.SetActiveRecursively(true);
        mFolding = !unfold;
        foreach (UITweener tween in tweenTarget.GetComponents<UITweener>())
            tween.Play(unfold);
    }

    void Update()
    {
        if (!mFolding || tweenTarget == null) return;
        foreach (UITweener tween in tweenTarget.GetComponents<UITweener>())
            if (tween.enabled) return;
        mFolding = false;
        tweenTarget.SetActiveRecursively(false);
    }
}
