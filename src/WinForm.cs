/*
 * Base class for UI windows kept one per style in a static dictionary. LoadWinForm reuses the live
 * form for a style, or instantiates the prefab named after the style from Resources, then parents
 * it under the manager, sets its z and returns it hidden. Enter shows it and restarts OnEnter.
 * Exit hides it, calls Dispose, and destroys it after WinLifeTime unless Enter comes first.
 * OnDestroy removes its entry and sends WinFormRemoved to the manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class WinForm : MonoBehaviour
{
	/// <summary>
	/// Seconds a hidden form waits before destroying itself.
	/// </summary>
	public const float WinLifeTime = 10f;

	public abstract void Initialization(int value);
	public abstract void Dispose();

	protected int initValue;
	protected MonoBehaviour manager;

	#region Fields

       /// <summary>
       /// One form per style. An entry can hold a destroyed object, which Unity compares equal to
       /// null, and LoadWinForm replaces such entries.
       /// </summary>
       private static Dictionary<WinFormStyle, WinForm> forms = new Dictionary<WinFormStyle, WinForm>();

	private WinFormStyle style;

	#endregion

	#region Member Methods

	/// <summary>
	/// 显示窗体
	/// </summary>
	public virtual void Enter()
	{
		Active = true;
		// Cancels a pending destroy from Exit, so re-entering within WinLifeTime keeps the same
		// instance. OnEnter is started by name, which lets the running copy be stopped first.
		CancelInvoke("DestroySelf");
		StopCoroutine("OnEnter");
		StartCoroutine("OnEnter");
	}

	protected virtual IEnumerator OnEnter()
	{
		yield break;
	}

	/// <summary>
	/// 隐藏窗体
	/// </summary>
	public virtual void Exit()
	{
		// Hides the form and lets the subclass release its data before the delayed destroy is
		// scheduled.
		Active = false;
		Dispose();
		Resources.UnloadUnusedAssets();
		Invoke("DestroySelf", WinLifeTime);
	}

	void Start()
	{
		if (style == WinFormStyle.Null)
			Destroy(gameObject);
	}

	protected void DestroySelf()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		// Removing the entry by style lets the next LoadWinForm for that style instantiate a fresh
		// instance; an entry already taken by a newer instance stays.
		if (GetWinForm(style) == this)
			forms.Remove(style);
		Resources.UnloadUnusedAssets();
		if (manager != null)
			manager.SendMessage("WinFormRemoved", SendMessageOptions.DontRequireReceiver);
	}

	#endregion

	#region Properties

	/// <summary>
	/// 窗体是否位于激活状态
	/// </summary>
	public bool Active
	{
		get { return gameObject.active; }
		set { if (gameObject.active != value) gameObject.SetActiveRecursively(value); }
	}

	private Transform mTrans;
	public Transform CacheTransform
	{
		// Caches the transform on first use.
		get { if (mTrans == null) mTrans = transform; return mTrans; }
	}

	public int Depth
	{
		get { return Mathf.RoundToInt(CacheTransform.localPosition.z); }
		set { CacheTransform.localPosition = new Vector3(CacheTransform.localPosition.x, CacheTransform.localPosition.y, value); }
	}

	public WinFormStyle FormStyle
	{
		get { return style; }
	}

	public int InitValue
	{
		get { return initValue; }
	}

	#endregion

	#region Static Methods

	/// <summary>
	/// 打开一个指定窗体
	/// </summary>
	public static WinForm LoadWinForm(MonoBehaviour manager, WinFormStyle style)
	{
		if (style == WinFormStyle.Null || manager == null) 
			return null;

		WinForm form = null;
		// A missing or destroyed entry loads the prefab. A prefab without a WinForm is destroyed,
		// and null is returned.
		forms.TryGetValue(style, out form);
		if (form == null)
		{
			Object res = Resources.Load("Prefab/" + style.ToString());
			if (res == null)
				return null;

			GameObject go = Instantiate(res) as GameObject;
			form = go.GetComponent<WinForm>();

			if (form == null)
			{
				Destroy(go);
				return null;
			}

			go.name = style.ToString();
			go.layer = manager.gameObject.layer;
		}

		// The entry is written before getLayerDepth runs, so the count there includes this form.
		if (forms.ContainsKey(style))
			forms[style] = form;
		else
			forms.Add(style, form);

		form.CacheTransform.parent = manager.transform;
		// Forms with a UIPanel move back 2 in z for each panel form on their layer: the first gets
		// -2, the second -4. Forms without a UIPanel sit at z 0.
		form.CacheTransform.localPosition = new Vector3(0, 0, form.GetComponent<UIPanel>() == null ? 0 : getLayerDepth(form.gameObject.layer));
		form.CacheTransform.localRotation = Quaternion.identity;
		form.CacheTransform.localScale = Vector3.one;
		form.style = style;
		form.manager = manager;
		// Returned hidden; the caller shows it with Enter.
		form.Active = false;

		return form;
	}

	public static WinForm LoadWinForm(MonoBehaviour manager, WinFormStyle style, int initParam)
	{
		WinForm form = LoadWinForm(manager, style);
		// Initialization runs on every call, whether the form is new or reused.
		if (form != null)
			form.Initialization(initParam);

		return form;
	}

	private static int getLayerDepth(int layer)
	{
		int depth = 0;
		foreach (WinForm f in forms.Values)
		{
			if (f != null && f.gameObject.layer == layer && f.GetComponent<UIPanel>() != null)
				depth -= 2;
		}
		return depth;
	}

       private static void ClearNull()
       {
              List<WinFormStyle> nulls = new List<WinFormStyle>();
              foreach (KeyValuePair<WinFormStyle, WinForm> kvp in forms)
              {
                     if (kvp.Value == null)
                            nulls.Add(kvp.Key);
              }
              foreach (WinFormStyle wfs in nulls)
              {
                     forms.Remove(wfs);
              }
       }

	public static WinForm GetWinForm(WinFormStyle style)
	{
		WinForm wf=null;
		forms.TryGetValue(style, out wf);
              return wf;
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the dictionary is not changed during this
	/// loop; OnDestroy removes the entries later.
	/// </summary>
	public static void ClearForms(WinFormStyle style)
	{
		foreach (WinForm wf in forms.Values)
		{
			if (wf != null && wf.FormStyle == style)
			{
				Destroy(wf.gameObject);
			}
		}
	}

       public static void ClearFormsExcept(WinFormStyle style)
       {
              foreach (WinForm wf in forms.Values)
              {
                     if (wf != null && wf.FormStyle != style)
                     {
                            Destroy(wf.gameObject);
                     }
              }
       }

	public static void ClearAllForms()
	{
		foreach (WinForm wf in forms.Values)
		{
			if (wf != null)
			{
				Destroy(wf.gameObject);
			}
		}
		// Cleared at once, so the later OnDestroy calls find no entry of their own to remove.
		forms.Clear();
	}
	#endregion
}
