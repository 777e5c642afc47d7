/*
 * A stackable tip popup linked to neighbouring tips through Prev and Next. Come shows the text,
 * sizes the background and slides it up from y = -128, and a timer or click fades it out after 3
 * seconds. The fade's finish destroys the tip, and OnDestroy relinks its neighbours. Each
 * LateUpdate keeps the tip at least a set gap above Next so stacked tips never overlap.
 */
using UnityEngine;

public class ItemTip : MonoBehaviour
{
	public ItemTip Prev;
	public ItemTip Next;
	public UISprite bg;
	public UILabel content;
	public TweenAlpha ta;
	
	private Transform mTrans;
	
	void Start()
	{
		bg.GetComponent<MouseEventForward>().SetClick(OnClick);
		ta.onFinished = OnTweenFinish;
	}
	
	public void Come(string content)
	{
		gameObject.SetActiveRecursively(true);
		this.content.text = content;
		// Background width is 400 plus the text width; height is 32 per text line plus 6.
		bg.cachedTransform.localScale = new Vector3(400 + this.content.RealWidth, this.content.relativeSize.y * 32 + 6);
		CacheTranform.localPosition = new Vector3(0,-128,0);
		iTween.ColorFrom(gameObject, iTween.Hash("a", 0, "time", 0.2f));
		iTween.MoveTo(gameObject, iTween.Hash("y", 0, "time", 0.7f, "islocal", true, "easetype", iTween.EaseType.easeOutElastic));
		
		Invoke("OnClick", 3);
	}
	
	void LateUpdate()
	{
		if (Next != null)
		{
			// The minimum centre gap is half of both heights plus 3.
			float difference = (Next.bg.cachedTransform.localScale.y + bg.cachedTransform.localScale.y) * .5f + 3;
			if (CacheTranform.localPosition.y - Next.CacheTranform.localPosition.y < difference)
			{
				// The running slide-in tween is removed so it cannot pull the tip back into Next.
				iTween itween = GetComponent<iTween>();
				if (itween != null)
				{
					itween.isPaused = true;
					itween.enabled = false;
					Destroy(itween);
				}
				
				CacheTranform.localPosition = Next.CacheTranform.localPosition + new Vector3(0, difference, 0);
			}
		}
	}
	
	public Transform CacheTranform
	{
		get { if (mTrans == null) mTrans = transform; return mTrans; }
	}
	
	void OnClick()
	{
		// Stops the 3-second timer, so a click does not start a second fade later.
		CancelInvoke("OnClick");
		ta.Play(true);
	}	
	
	void OnTweenFinish(UITweener ut)
	{
		Destroy(gameObject);
	}
	
	void OnDestroy()
	{
		// Joins the two neighbours so the list stays linked after this tip is gone.
		if (Prev != null)
		{
			Prev.Next = Next;
		}
		if (Next != null)
		{
			Next.Prev = Prev;
		}
	}
}
