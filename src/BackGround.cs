/*
 * Shows a texture loaded from Resources on a UITexture, either a named one or one picked at random
 * from a list, and can fade it in. Start sets up the UITexture and its material, so the
 * SetBackground overloads rely on it having run first. The named and random setters only update
 * textureName, isRandom and randomNames, then the shared parameterless SetBackground does the
 * load.
 */
using UnityEngine;

public class BackGround : MonoBehaviour
{
	#region Component reference
	private UITexture background;
	#endregion

	#region Public member data
	[SerializeField]
	public string packageName = "Background";
	public string textureName;
	public float fadeTime = 1f;
	public Vector2 size = new Vector2(960f, 540);
	public bool isInit = false;
	public bool needAplha = false;
	public bool isFade = false;
	public bool isRandom = false;
	public string[] randomNames;
	#endregion

	void Start()
	{
		background = GetComponent<UITexture>();
		if (background == null) background = gameObject.AddComponent<UITexture>();
		// The material is built only here, so changing needAplha after Start does not switch the
		// shader.
		background.material = new Material(Shader.Find(needAplha ? "Unlit/Transparent Colored" : "Unlit/Texture"));
		if(isInit)
			SetBackground();
	}

	public void SetBackground(string name)
	{
		// Asking for the current name again skips the reload, unless a random one is shown.
		if(textureName == name && !isRandom)
			return;
		textureName = name;
		isRandom = false;
		SetBackground();
	}

	public void SetRandomBackground (string[] names)
	{
		randomNames = names;
		isRandom = true;
		SetBackground ();
	}
	
	public void SetBackground()
	{
		// The path is packageName/name. After SetRandomBackground every call picks from
		// randomNames, until SetBackground(name) asks for a named one.
		Texture2D t = Resources.Load("" + packageName + "/" + (isRandom ? randomNames[UnityEngine.Random.Range(0, randomNames.Length)] : textureName), typeof(Texture2D)) as Texture2D;
		if (t != null) {
			if(!gameObject.active)
				gameObject.active = true;
			background.material.mainTexture = t;
			// The scale is the displayed size, 960 by 540 by default.
			transform.localScale = size;

			if(isFade)
			{
				// Each successful load replays the fade from 0 to 1 on the same TweenAlpha.
				TweenAlpha ta = GetComponent<TweenAlpha>();
				if (ta == null) ta = gameObject.AddComponent<TweenAlpha>();
				ta.duration = fadeTime;
				ta.from = 0;
				ta.to = 1;
				ta.Play (true);
			}

		}else{
			Debug.LogWarning("Can not find the texture!");
		}
	}
}
