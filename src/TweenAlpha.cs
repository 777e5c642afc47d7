/*
 * Tweens UI alpha from one value to another, on the first child UIWidget or, when withChild is
 * set, on every child widget.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Tween/Alpha")]
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	
	Transform mTrans;
	UIWidget mWidget;

    public bool withChild = false;
    UIWidget[] mWidgets = null;
    /// <summary>
    /// Queries the child widgets again on every read, so widgets added after Awake are included.
    /// </summary>
    UIWidget[] widgets
    {
        get
        {
            mWidgets = GetComponentsInChildren<UIWidget>();
            return mWidgets;
        }
    }

	public float alpha { get { if (mWidget != null) return mWidget.alpha; if (widgets != null) return widgets[0].alpha; return 0f; } set { if (withChild && widgets != null) { foreach (UIWidget w in widgets) w.alpha = value; } else if (mWidget != null) mWidget.alpha = value; } }

    void Awake() 
	{ 
        if (withChild)
        {
            mWidgets = GetComponentsInChildren<UIWidget>();
        }
        else
        {
			mWidget = GetComponentInChildren<UIWidget>(); 
		}
	}
	
	protected override void OnUpdate (float factor, bool isFinished) 
	{ 
		// Linear interpolation: for example, factor 0.25 going from 1 to 0 gives 0.75.
		alpha = from * (1f - factor) + to * factor; 
	}
	
	static public TweenAlpha Begin (GameObject go, float duration, float from, float to)
	{
        TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = from;
		comp.to = to;
        // Begin always sets withChild, so the alpha setter goes through widgets rather than
        // mWidget.
        comp.withChild = true;
        return comp;
	}
}
