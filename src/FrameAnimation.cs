/*
 * Plays a frame-by-frame animation on a UISprite by swapping its sprite name, and in multi mode
 * its atlas, at FPS frames per second. ApplySingleAtlas or ApplyMultiAtlas builds a list of frames
 * from the sprites whose names start with a prefix, and the list is sorted by number. Play, or
 * Start when playOnAwake is set, begins playback, and Update then steps mIndex according to Style.
 * When playback ends, OnAnimaFinished notifies a receiver and can fade out and destroy the object.
 * A later Play removes that fade and resets the color.
 */
using System.Collections.Generic;
using UnityEngine;

public class FrameAnimation : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
		PingPongOnce,
		Random,
	}

	public UISprite sprite;
	public Style style = Style.Once;
	public float FPS = 30f;
	public string prefix = string.Empty;
	public bool playOnAwake;
	public float delay;
	public float time;

	public GameObject eventReceiver;
	public string eventName = string.Empty;
	public bool destroy = true;
	public bool disappear = true;

	/// <summary>
	/// Used only in multi mode; each MultiAtlas.index points into this array.
	/// </summary>
	private UIAtlas[] atlas = null;
	private List<MultiAtlas> multiSprites = null;
	private List<string> sprites = null;
	private bool isMulti = false;
	private bool isPlay = false;

	/// <summary>
	/// Time carried toward the next frame; only the remainder past one frame time is kept, so one
	/// Update advances at most one frame.
	/// </summary>
	private float mDelta = 0f;
	/// <summary>
	/// Counts play time only when time is above zero, and is compared with time to end playback.
	/// </summary>
	private float mTime = 0f;
	/// <summary>
	/// Index of the next frame to show, moved by mDirection (+1 or -1); it can sit one past either
	/// end until the next tick handles it.
	/// </summary>
	private int mIndex = 0;
	private int mDirection = 1;

	public bool IsPlay
	{
		get { return isPlay; }
	}

	struct MultiAtlas
	{
		public int index;
		public string spriteName;
	}

	private void Start()
	{
		// Autoplay uses the atlas already on the sprite and the prefix set on the component.
		if (playOnAwake)
		{
			if (sprite == null) sprite = gameObject.GetComponent<UISprite>();
			if (sprite != null)
			{
				GetSingleSpriteNames(prefix);
				isMulti = false;
				isPlay = true;
			}
		}
	}

	private void Update()
	{
		if (isPlay)
		{
			// While the delay runs down, mDelta does not grow, so frame timing starts only after
			// it.
			if (delay > 0f)
			{
				delay -= Time.deltaTime;
				return;
			}

			int frameCount = isMulti ? multiSprites.Count : sprites.Count;
			// A single frame, FPS at or below zero, or a used-up time limit all go to the else
			// branch, which stops playback and runs the finish handling.
			if (frameCount > 1 && Application.isPlaying && FPS > 0f && (time <= 0f || mTime < time))
			{
				mDelta += Time.deltaTime;
				if (time > 0f) mTime += Time.deltaTime;

				float frameTime = 1f / FPS;
				// Example: FPS 30 gives frameTime of about 0.033; with mDelta at 0.05 a frame is
				// shown and mDelta drops to about 0.017.
				if (frameTime < mDelta)
				{
					mDelta = (frameTime > 0f) ? (mDelta - frameTime) : 0f;
					// mIndex reaches frameCount only after the last frame has been shown. With
					// three frames, Loop shows 0, 1, 2, 0, while PingPong sets the index back to 2
					// and shows it again before walking down. Random never gets here because its
					// index is always drawn in range.
					if (mIndex >= frameCount)
					{
						if (style == Style.Loop)
						{
							mIndex = 0;
						}
						else if (style == Style.PingPong || style == Style.PingPongOnce)
						{
							mDirection = -1;
							mIndex = frameCount - 1;
						}
						else if (style == Style.Once)
						{
							isPlay = false;
							OnAnimaFinished();
							return;
						}
					}
					else if (mIndex < 0)
					{
						mIndex = 0;
						mDirection = 1;

						if (style == Style.PingPongOnce)
						{
							isPlay = false;
							OnAnimaFinished();
							return;
						}
					}

					// The atlas is set on every frame because neighbouring frames can come from
					// different atlases.
					if (isMulti)
					{
						MultiAtlas multiAtlas = multiSprites[mIndex];
						sprite.atlas = atlas[multiAtlas.index];
						sprite.spriteName = multiAtlas.spriteName;
					}
					else
						sprite.spriteName = sprites[mIndex];
					sprite.MakePixelPerfect();

					if (style == Style.Random)
					{
						int randomIndex = Random.Range(0, frameCount);
						// Never shows the same frame twice in a row. frameCount is at least 2 here, so
						// stepping down from the last index stays in range.
						if (mIndex == randomIndex)
						{
							if (randomIndex < frameCount - 1)
							{
								randomIndex++;
							}
							else
							{
								randomIndex--;
							}
						}
						mIndex = randomIndex;
					}
					else
						mIndex += mDirection;
				}
			}
			else
			{
				isPlay = false;
				OnAnimaFinished();
			}
		}
	}


	public void ApplySingleAtlas(UIAtlas atlas, string prefix, float fps = 30, Style style = Style.Once)
	{
		sprite = gameObject.GetComponent<UISprite>();
		if (sprite == null) sprite = gameObject.AddComponent<UISprite>();
		// The name list is rebuilt when the mode, the prefix or the atlas changes.
		bool rebuild = isMulti || this.prefix != prefix || sprite.atlas != atlas;
		sprite.atlas = atlas;

		if (rebuild)
			GetSingleSpriteNames(prefix);
		FPS = fps;
		this.style = style;
		// Resets position and direction but does not start playback; Play does that.
		mDirection = 1;
		mIndex = 0;
		isMulti = false;
	}

	public void ApplyMultiAtlas(string prefix, float fps, Style style, params UIAtlas[] atlas)
	{
		if (atlas == null)
			return;

		sprite = gameObject.GetComponent<UISprite>();
		if (sprite == null) sprite = gameObject.AddComponent<UISprite>();
		// this.atlas != atlas compares array references, so a new array holding the same atlases
		// still rebuilds.
		bool rebuild = !isMulti || this.prefix != prefix || this.atlas != atlas;
		this.atlas = atlas;

		if (rebuild)
			GetMultiSpriteNames(prefix);
		FPS = fps;
		this.style = style;
		mDirection = 1;
		mIndex = 0;
		isMulti = true;
	}

	/// <summary>
	/// A time above zero caps the total play seconds; during the delay, frame 0 stays on screen.
	/// </summary>
	public void Play(float time = 0, float delay = 0)
	{
		mTime = 0f;
		this.delay = delay;
		this.time = time;
		mIndex = 0;
		// The first Play of a single atlas with no list yet builds it from prefix and the current
		// atlas.
		if (!isMulti && sprites == null)
		{
			if (sprite == null) sprite = gameObject.GetComponent<UISprite>();
			if (sprite != null)
			{
				GetSingleSpriteNames(prefix);
				isMulti = false;
				isPlay = true;
			}
			else
			{
				return;
			}
		}
		else
		{
			// Shows frame 0 right away from the list that ApplySingleAtlas or ApplyMultiAtlas
			// built for the current mode.
			if (isMulti)
			{
				MultiAtlas multiAtlas = multiSprites[mIndex];
				sprite.atlas = atlas[multiAtlas.index];
				sprite.spriteName = multiAtlas.spriteName;
			}
			else
				sprite.spriteName = sprites[mIndex];
		}
		// Removes any iTween left by the fade in OnAnimaFinished and resets the color, so a faded
		// sprite shows again.
		var tween = sprite.GetComponent<iTween>();
		if (tween != null)
			Destroy(tween);
		sprite.color = Color.white;
		sprite.MakePixelPerfect();
		ContinuePlay();
	}

	public void ContinuePlay()
	{
		// Resumes from the current mIndex without resetting it, so Pause followed by ContinuePlay
		// picks up where it stopped.
		if (!gameObject.active)
		{
			gameObject.active = true;
		}
		isPlay = true;
	}

	public void Pause()
	{
		isPlay = false;
	}

	public void Stop()
	{
		isPlay = false;
		mIndex = 0;
		mTime = 0f;
		// Frame 0 is restored only from the single-atlas list; with no such list the sprite is
		// left unchanged.
		if (sprite != null && sprites != null)
		{
			sprite.spriteName = sprites[mIndex];
			sprite.MakePixelPerfect();
		}
	}

	private void GetSingleSpriteNames(string prefix)
	{
		if (sprites == null)
		{
			sprites = new List<string>();
		}
		else
		{
			sprites.Clear();
		}

		this.prefix = prefix;

		foreach (UIAtlas.Sprite atlasSprite in sprite.atlas.spriteList)
		{
			if (atlasSprite.name.StartsWith(prefix))
				sprites.Add(atlasSprite.name);
		}

		// Frames are ordered by the integer after the last underscore, so walk_2 comes before
		// walk_10, which a string sort would reverse. int.Parse throws if that suffix is not a
		// whole number.
		sprites.Sort(delegate(string x, string y) 
		{
			int xLastIndex = int.Parse(x.Substring(x.LastIndexOf("_") + 1));
			int yLastIndex = int.Parse(y.Substring(y.LastIndexOf("_") + 1));
			if (xLastIndex > yLastIndex) return 1;
			if (xLastIndex < yLastIndex) return -1;
			return 0;
		});

		// If no sprite name matches the prefix, this index throws.
		sprite.spriteName = sprites[0];
		var tween = sprite.GetComponent<iTween>();
		if (tween != null)
			Destroy(tween);
		sprite.color = Color.white;
		sprite.MakePixelPerfect();
	}

	private void GetMultiSpriteNames(string prefix)
	{
		if (multiSprites == null)
		{
			multiSprites = new List<MultiAtlas>();
		}
		else
		{
			multiSprites.Clear();
		}

		this.prefix = prefix;

		// Each entry records its atlas, and the sort below orders entries across all atlases, so
		// frames may alternate between atlases.
		for (int i = 0; i < atlas.Length; i++)
		{
			UIAtlas uiAtlas = atlas[i];
			foreach (UIAtlas.Sprite atlasSprite in uiAtlas.spriteList)
			{
				if (atlasSprite.name.StartsWith(prefix))
				{
					MultiAtlas multiAtlas = new MultiAtlas();
					multiAtlas.index = i;
					multiAtlas.spriteName = atlasSprite.name;
					multiSprites.Add(multiAtlas);
				}
			}
		}

		multiSprites.Sort(delegate(MultiAtlas x, MultiAtlas y) 
		{
			int xLastIndex = int.Parse(x.spriteName.Substring(x.spriteName.LastIndexOf("_") + 1));
			int yLastIndex = int.Parse(y.spriteName.Substring(y.spriteName.LastIndexOf("_") + 1));
			if (xLastIndex > yLastIndex) return 1;
			if (xLastIndex < yLastIndex) return -1;
			return 0;
		});

		MultiAtlas first = multiSprites[0];
		sprite.atlas = atlas[first.index];
		sprite.spriteName = first.spriteName;
		var tween = sprite.GetComponent<iTween>();
		if (tween != null)
			Destroy(tween);
		sprite.color = Color.white;
		sprite.MakePixelPerfect();
	}

	private void OnAnimaFinished()
	{
		if (eventReceiver != null && !string.IsNullOrEmpty(eventName))
		{
			// Passes this component as the argument; DontRequireReceiver lets a receiver without
			// the method go without an error.
			eventReceiver.SendMessage(eventName, this, SendMessageOptions.DontRequireReceiver);
		}

		if (disappear)
		{
			iTween.ColorTo(sprite.gameObject, iTween.Hash("a", 0, "time", 0.3f));                                       
		}
		if (destroy)
		{
			// Uses the same 0.3 s as the fade above, so the object is removed as the fade ends.
			Destroy(gameObject, 0.3f);
		}
	}
}
