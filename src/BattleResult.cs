/*
 * Drives the end-of-battle result panel, from the opening animation to the button the player
 * picks. Init clears the last showing and opens two scrolls while widening a clip panel. It then
 * either runs the OnShowPrize coroutine, which reveals each reward in turn, or AddLost, which
 * places three shortcut buttons. CheckButton sets up the three action buttons for the battle mode,
 * and ShowStar counts up win stars. Exit plays the opening in reverse, and OnExit calls Dispose
 * and, when battleEnd was set, hands control back to the battle manager. The prizes list, the
 * reward labels and the option, isShow and battleEnd flags are shared between these steps.
 */
using UnityEngine;

public class BattleResult : MonoBehaviour
{
	public GameObject frameParticlePrefab;

	public GameObject star_effect;

	public GameObject btn_lost;

	public GameObject prizeAnimPrefab;

	public Texture2D[] resultBgs;

	public BattleManager bmg;

	public UIPanel clip;

	public UIFont resultFont;

	public UIFont numFont;

	public UITexture background;

	public GameObject scrollsLeft;

	public GameObject scrollsRight;

	public UISprite result;

	public UIRepeat stars;

	public GameObject[] buttons;

	public UIGrid btnGrid;

	public UIGrid prizeGrid;

	private UILabel copper;

	private UILabel gold;

	private UILabel score;

	private UILabel exp;

	private UILabel other;

	private GameObject[] lost;

	private System.Collections.Generic.List<GameObject> prizes;

	private UISprite five_show;

	/// <summary>
	/// True while OnShowPrize waits for a PrizeAnim to call back. OnPrizeAnimReturn clears it, and
	/// the coroutine checks it every 0.1 s.
	/// </summary>
	private bool option = true;

	private bool disableClick;

	/// <summary>
	/// Set by the handlers that leave the battle. OnExit calls bmg.Exit only when it is set, then
	/// clears it.
	/// </summary>
	private bool battleEnd;

	/// <summary>
	/// True while OnShowPrize is revealing prizes. OnExitLevelUp reads it so that it does not start
	/// a second reveal.
	/// </summary>
	private bool isShow;

	/// <summary>
	/// Setting it turns the BoxCollider of every button off or on, so each entry in buttons needs a
	/// BoxCollider.
	/// </summary>
	private bool DisableClick
	{
		get
		{
			return disableClick;
		}
		set
		{
			disableClick = value;
			foreach (GameObject button in buttons)
			{
				button.GetComponent<BoxCollider>().enabled = !disableClick;
			}
		}
	}

	/// <summary>
	/// Binds buttons 0, 1 and 2 to the three handlers by index, so the array needs at least three
	/// entries in that order.
	/// </summary>
	private void Start()
	{
		resultFont.ClearExpandChar();
		buttons[0].GetComponent<MouseEventForward>().SetClick(delegate
		{
			ClickButtonOne();
		});
		buttons[1].GetComponent<MouseEventForward>().SetClick(delegate
		{
			ClickButtonTwo();
		});
		buttons[2].GetComponent<MouseEventForward>().SetClick(delegate
		{
			ClickButtonThree();
		});
	}

	/// <summary>
	/// Call this each time the panel is shown. Dispose runs first so that prizes, lost buttons and
	/// effects from the last showing are gone before new ones are made.
	/// </summary>
	public void Init()
	{
		Dispose();
		isShow = false;
		battleEnd = false;
		// Clicks stay blocked until the opening clip tween ends in OnScrollTweenOver.
		DisableClick = true;
		stars.TotalCount = 0;
		// The clip starts 125 wide and 350 high. The tween below widens it to 585 while the
		// scrolls slide out to x = -245 and x = 245.
		clip.clipRange = new Vector4(0f, 0f, 125f, 350f);
		scrollsLeft.transform.localPosition = Vector3.zero;
		scrollsRight.transform.localPosition = Vector3.zero;
		// A non-boss loss or draw gets resultBgs[1], and everything else gets resultBgs[0]. For
		// example, a boss battle lost with result -1 still uses resultBgs[0].
		background.mainTexture = ((Access.battle.result <= 0 && !bmg.IsBoss) ? resultBgs[1] : resultBgs[0]);
		// When result is 0 neither branch runs, so the sprite keeps whatever name it had before.
		if (Access.battle.result > 0)
		{
			result.spriteName = "win";
		}
		else if (Access.battle.result < 0)
		{
			result.spriteName = "lost";
		}
		// Turns on the whole panel, then hides the buttons until CheckButton decides which of them
		// to show.
		base.gameObject.SetActiveRecursively(true);
		foreach (GameObject button in buttons)
		{
			button.SetActiveRecursively(false);
		}
		// Removes iTween components left on children by an earlier show or exit, so they cannot
		// keep moving the scrolls against the new tweens.
		iTween[] tweens = GetComponentsInChildren<iTween>();
		if (tweens != null)
		{
			foreach (iTween tween in tweens)
			{
				Object.Destroy(tween);
			}
		}
		iTween.MoveTo(scrollsLeft, iTween.Hash("x", -245, "delay", 0.2f, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
		iTween.MoveTo(scrollsRight, iTween.Hash("x", 245, "delay", 0.2f, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
		// OnClipTween applies each width value. OnScrollTweenOver runs when the tween finishes,
		// after 0.2 s of delay plus 0.5 s of tweening.
		iTween.ValueTo(clip.gameObject, iTween.Hash("from", clip.clipRange.z, "to", 585f, "delay", 0.2f, "time", 0.5f, "onupdate", "OnClipTween", "onupdatetarget", base.gameObject, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "OnScrollTweenOver", "oncompletetarget", base.gameObject));
		if (Access.effect && Access.battle.result > 0)
		{
			ParticleSystem particles = scrollsLeft.GetComponentInChildren<ParticleSystem>();
			particles.Emit(50);
			particles.Play();
			particles = scrollsRight.GetComponentInChildren<ParticleSystem>();
			particles.Emit(50);
			particles.Play();
		}
		// Boss battles reveal prizes even when lost. Any other loss shows the lost shortcuts
		// instead.
		if (Access.battle.result > 0 || bmg.IsBoss)
		{
			StartCoroutine(OnShowPrize(0.5f));
		}
		else
		{
			AddLost();
		}
	}

	/// <summary>
	/// Turns every button on, then relabels or hides some of them by result and mode. Button 2 is
	/// never hidden here. Reposition runs last so the grid closes the gaps left by hidden buttons.
	/// </summary>
	private void CheckButton()
	{
		foreach (GameObject button in buttons)
		{
			button.SetActiveRecursively(true);
		}
		if (Access.battle.result > 0)
		{
			buttons[0].GetComponentInChildren<UILabel>().text = "再  战";
			if (bmg.IsMap)
			{
				buttons[1].GetComponentInChildren<UILabel>().text = "下一关";
			}
			else if (bmg.IsBabel)
			{
				buttons[0].gameObject.SetActiveRecursively(false);
				// With BabelSN at 70 the next floor would be 71, which is above 70, so the
				// next-floor button is hidden. With 69 it stays and gets relabeled.
				if (bmg.BabelSN + 1 > 70)
				{
					buttons[1].gameObject.SetActiveRecursively(false);
				}
				else
				{
					buttons[1].GetComponentInChildren<UILabel>().text = "下一层";
				}
			}
			else if (bmg.IsMaze)
			{
				buttons[0].gameObject.SetActiveRecursively(false);
				buttons[1].gameObject.SetActiveRecursively(false);
			}
			else
			{
				buttons[1].gameObject.SetActiveRecursively(false);
			}
			// Stars are counted up only on a win.
			StartCoroutine(ShowStar());
		}
		else
		{
			buttons[0].GetComponentInChildren<UILabel>().text = "回  放";
			buttons[1].gameObject.SetActiveRecursively(false);
		}
		btnGrid.Reposition();
	}

	private void OnPrizeAnimReturn()
	{
		option = false;
	}

	/// <summary>
	/// Reveals copper, gold, exp and score, then a treasure fragment and a card, skipping any that
	/// are empty. Each currency tile pops in over 0.3 s and then counts up over 1 s. The loop waits
	/// 1.5 s after a tile when effects are on and 1 s when they are off, before the next tile
	/// starts.
	/// </summary>
	private System.Collections.IEnumerator OnShowPrize(float delay = 0f)
	{
		isShow = true;
		// Buttons are set up before the delay, so they appear while prizes are still arriving.
		CheckButton();
		yield return new WaitForSeconds(delay);
		// This check looks only at BabelSN and not at IsBabel.
		if (bmg.BabelSN + 1 > 70)
		{
			Messenger.Broadcast(MessageType.SystemBoxEnter, "恭喜您已经通关通天塔！下次挑战又从第一层开始了！");
		}
		if (prizes == null)
		{
			prizes = new System.Collections.Generic.List<GameObject>();
		}
		Transform prizeTrans;
		if (Access.battle.copper > 0)
		{
			GameObject prizeCopper = new GameObject("0_prize_copper");
			prizes.Add(prizeCopper);
			prizeTrans = prizeCopper.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UISprite sp = NGUITools.AddSprite(prizeCopper, numFont.atlas, "reward_0");
			sp.transform.localScale = new Vector3(70f, 70f, 1f);
			copper = NGUITools.AddWidget<UILabel>(prizeCopper, string.Empty);
			copper.font = numFont;
			copper.transform.localPosition = new Vector3(28f, -41f, 0f);
			copper.pivot = UIWidget.Pivot.TopRight;
			copper.MakePixelPerfect();
			prizeGrid.Reposition();
			iTween.ScaleFrom(prizeCopper, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			// The count runs to copper plus copperEx. OnCopperTween shows the part above copper as
			// a red bonus on a second line.
			iTween.ValueTo(copper.gameObject, iTween.Hash("from", 0, "to", (float)(Access.battle.copper + Access.battle.copperEx), "delay", 0.5f, "time", 1f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnCopperTween", "onupdatetarget", base.gameObject));
			if (Access.effect)
			{
				NGUITools.AddChild(prizeCopper, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(prizeTrans, sp.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
				yield return new WaitForSeconds(1.5f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
		if (Access.battle.gold > 0)
		{
			GameObject prizeGold = new GameObject("1_prize_gold");
			prizes.Add(prizeGold);
			prizeTrans = prizeGold.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UISprite sp = NGUITools.AddSprite(prizeGold, numFont.atlas, "reward_3");
			sp.transform.localScale = new Vector3(70f, 70f, 1f);
			gold = NGUITools.AddWidget<UILabel>(prizeGold, string.Empty);
			gold.font = numFont;
			gold.transform.localPosition = new Vector3(28f, -41f, 0f);
			gold.pivot = UIWidget.Pivot.TopRight;
			gold.MakePixelPerfect();
			// The new tile is hidden while the grid repositions only when an earlier copper label
			// exists. It is then shown again before the pop-in.
			if (copper != null)
			{
				prizeGold.SetActiveRecursively(false);
			}
			prizeGrid.Reposition();
			prizeGold.SetActiveRecursively(true);
			iTween.ScaleFrom(prizeGold, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			iTween.ValueTo(gold.gameObject, iTween.Hash("from", 0, "to", (float)Access.battle.gold, "delay", 0.5f, "time", 1f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnGoldTween", "onupdatetarget", base.gameObject));
			if (Access.effect)
			{
				NGUITools.AddChild(prizeGold, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(prizeTrans, sp.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
				yield return new WaitForSeconds(1.5f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
		if (Access.battle.exp > 0)
		{
			GameObject prizeExp = new GameObject("1_prize_exp");
			prizes.Add(prizeExp);
			prizeTrans = prizeExp.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UISprite sp = NGUITools.AddSprite(prizeExp, numFont.atlas, "reward_1");
			sp.transform.localScale = new Vector3(70f, 70f, 1f);
			exp = NGUITools.AddWidget<UILabel>(prizeExp, string.Empty);
			exp.font = numFont;
			exp.transform.localPosition = new Vector3(28f, -41f, 0f);
			exp.pivot = UIWidget.Pivot.TopRight;
			exp.MakePixelPerfect();
			// This follows the same pattern as gold, but checks both earlier labels.
			if (copper != null || gold != null)
			{
				prizeExp.SetActiveRecursively(false);
			}
			prizeGrid.Reposition();
			prizeExp.SetActiveRecursively(true);
			iTween.ScaleFrom(prizeExp, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			iTween.ValueTo(exp.gameObject, iTween.Hash("from", 0, "to", (float)(Access.battle.exp + Access.battle.expEx), "delay", 0.5f, "time", 1f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnExpTween", "onupdatetarget", base.gameObject));
			if (Access.effect)
			{
				NGUITools.AddChild(prizeExp, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(prizeTrans, sp.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
				yield return new WaitForSeconds(1.5f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
		if (Access.battle.score > 0)
		{
			GameObject prizeScore = new GameObject("2_prize_score");
			prizes.Add(prizeScore);
			prizeTrans = prizeScore.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UISprite sp = NGUITools.AddSprite(prizeScore, numFont.atlas, "reward_2");
			sp.transform.localScale = new Vector3(70f, 70f, 1f);
			score = NGUITools.AddWidget<UILabel>(prizeScore, string.Empty);
			score.font = numFont;
			score.transform.localPosition = new Vector3(28f, -41f, 0f);
			score.pivot = UIWidget.Pivot.TopRight;
			score.MakePixelPerfect();
			if (copper != null || gold != null || exp != null)
			{
				prizeScore.SetActiveRecursively(false);
			}
			prizeGrid.Reposition();
			prizeScore.SetActiveRecursively(true);
			iTween.ScaleFrom(prizeScore, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			iTween.ValueTo(score.gameObject, iTween.Hash("from", 0, "to", (float)(Access.battle.score + Access.battle.scoreEx), "delay", 0.5f, "time", 1f, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnSocreTween", "onupdatetarget", base.gameObject));
			if (Access.effect)
			{
				NGUITools.AddChild(prizeScore, frameParticlePrefab, string.Empty).GetComponent<FrameParticle>().Play(Vector3.zero, NGUIMath.CalculateRelativeWidgetBounds(prizeTrans, sp.cachedTransform).size, new Color(1f, 1f, 0.375f), 0.5f, true);
				yield return new WaitForSeconds(1.5f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
		// Both the treasure id and the fragment number must be nonzero. The Material made here
		// belongs to this prize and is destroyed by Dispose.
		if (Access.battle.prizeTreasure != 0 && Access.battle.prizeSpall != 0)
		{
			GameObject prizeSpall = new GameObject("3_prize_spall");
			prizes.Add(prizeSpall);
			prizeTrans = prizeSpall.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UITexture utx = NGUITools.AddWidget<UITexture>(prizeSpall, string.Empty);
			utx.material = new Material(Shader.Find("Unlit/Transparent Colored"));
			utx.mainTexture = GameData.LoadTreasureSpallWithFrame(Access.battle.prizeTreasure, Access.battle.prizeSpall, true);
			utx.transform.localScale = new Vector3(70f, 70f, 1f);
			prizeSpall.SetActiveRecursively(false);
			prizeGrid.Reposition();
			// PrizeAnim is placed at z = -5 in front of the grid. It gets the tile's scale and
			// grid position through InitSpall.
			PrizeAnim prizeAnim = NGUITools.AddChild(base.gameObject, prizeAnimPrefab, string.Empty).GetComponent<PrizeAnim>();
			option = true;
			prizeAnim.InitSpall(Access.battle.prizeTreasure, utx.transform.localScale, prizeTrans.localPosition, delegate
			{
				OnPrizeAnimReturn();
			});
			prizeAnim.transform.localPosition = new Vector3(0f, 0f, -5f);
			prizeSpall.SetActiveRecursively(true);
			iTween.ScaleFrom(prizeSpall, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			GameData.Treasure tre = GameData.GetTreasure(Access.battle.prizeTreasure);
			// The intro is built as title, '|', body. ClickPrize splits it on '|', so a name
			// containing '|' would split it in the wrong place.
			string intro = GameData.GetRareColorString(tre.attribute[0]) + tre.name + "碎片|碎片:" + Access.battle.prizeSpall + "\n" + GameData.GetTreasueType(tre.attribute[2]) + tre.name + "的第" + Access.battle.prizeSpall + "块碎片，集齐" + tre.attribute[1] + "块您就可以合成它。";
			NGUITools.AddWidgetCollider(prizeSpall).center = new Vector3(0f, 0f, -10f);
			prizeSpall.AddComponent<MouseEventForward>().SetClick(delegate(MouseEventForward m)
			{
				ClickPrize(m);
			}, intro);
			yield return new WaitForSeconds(0.6f);
			// Starts the prize animation by itself after 0.6 s. The loop below then holds the
			// coroutine until the animation calls OnPrizeAnimReturn.
			prizeAnim.OnClick();
			while (option)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		// Element 1 is the card id, and elements 2 and 3 go into the attack and damage lines of
		// the intro. Element 0 is not read here.
		if (Access.battle.prizeCard != null && Access.battle.prizeCard[1] != 0)
		{
			GameObject prizeCard = new GameObject("4_prize_card");
			prizes.Add(prizeCard);
			prizeTrans = prizeCard.transform;
			prizeTrans.parent = prizeGrid.transform;
			prizeTrans.localPosition = Vector3.zero;
			prizeTrans.localScale = Vector3.one;
			UITexture utx = NGUITools.AddWidget<UITexture>(prizeCard, string.Empty);
			utx.material = new Material(Shader.Find("Unlit/Transparent Colored"));
			utx.mainTexture = GameData.LoadRoleLite((ushort)Access.battle.prizeCard[1], true, true);
			utx.transform.localScale = new Vector3(70f, 70f, 1f);
			prizeCard.SetActiveRecursively(false);
			prizeGrid.Reposition();
			PrizeAnim prizeAnim = NGUITools.AddChild(base.gameObject, prizeAnimPrefab, string.Empty).GetComponent<PrizeAnim>();
			option = true;
			prizeAnim.InitCard((ushort)Access.battle.prizeCard[1], Access.battle.prizeCard[2], Access.battle.prizeCard[3], utx.transform.localScale, prizeTrans.localPosition, delegate
			{
				OnPrizeAnimReturn();
			});
			prizeAnim.transform.localPosition = new Vector3(0f, 0f, -5f);
			prizeCard.SetActiveRecursively(true);
			iTween.ScaleFrom(prizeCard, iTween.Hash("scale", Vector3.zero, "time", 0.3f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.3f);
			GameData.Card card = GameData.GetCard((ushort)Access.battle.prizeCard[1]);
			string intro = GameData.GetRareColorString(card.rare) + card.name + "|等级:0\n阵营:" + GameData.GetClan(card.clan).name + "\n攻击:" + Access.battle.prizeCard[2] + "\n伤害:" + Access.battle.prizeCard[3] + "\n技能:战灵5级激活";
			NGUITools.AddWidgetCollider(prizeCard).center = new Vector3(0f, 0f, -5f);
			prizeCard.AddComponent<MouseEventForward>().SetClick(delegate(MouseEventForward m)
			{
				ClickPrize(m);
			}, intro);
			yield return new WaitForSeconds(0.6f);
			prizeAnim.OnClick();
			while (option)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		// The text label is shown only in grab mode when no prize tile was made at all.
		if (prizes.Count == 0 && bmg.IsGrab)
		{
			other = NGUITools.AddWidget<UILabel>(clip.gameObject, string.Empty);
			other.font = resultFont;
			other.text = "对方落荒而逃，什么也没留下......";
			other.transform.localPosition = Vector3.zero;
			other.transform.localScale = new Vector3(30f, 30f, 1f);
			other.color = Color.black;
		}
		// Cleared before the tutorial starts, so OnExitLevelUp could start a new reveal from here
		// on.
		isShow = false;
		// These tutorial cases must match JudgeTutorial. That method blocks the button handlers in
		// exactly these steps so that the tutorial can point at the leave button.
		switch (GameData.User.tutorial)
		{
		case 3:
			StartCoroutine(Tutorial.PlayTutorial(base.gameObject, buttons[2].transform));
			break;
		case 11:
			StartCoroutine(Tutorial.PlayTutorial(base.gameObject, GameData.GetTutorialNpc("npc"), buttons[2].transform));
			break;
		case 23:
			if (Access.user.level >= 5)
			{
				print(buttons[2].transform);
				StartCoroutine(Tutorial.PlayTutorial(base.gameObject, GameData.GetTutorialNpc("npc"), buttons[2].transform));
			}
			break;
		case 35:
			if (Access.user.level >= 10)
			{
				StartCoroutine(Tutorial.PlayTutorial(base.gameObject, GameData.GetTutorialNpc("npc"), buttons[2].transform));
			}
			break;
		case 43:
			if (Access.user.level >= 10)
			{
				StartCoroutine(Tutorial.PlayTutorial(base.gameObject, buttons[2].transform));
			}
			break;
		}
	}

	/// <summary>
	/// Runs once the opening clip tween completes. It is the only place in this class that turns
	/// clicks back on after Init.
	/// </summary>
	private void OnScrollTweenOver()
	{
		DisableClick = false;
		scrollsLeft.GetComponentInChildren<ParticleSystem>().Stop();
		scrollsRight.GetComponentInChildren<ParticleSystem>().Stop();
	}

	/// <summary>
	/// Destroys any earlier lost buttons, then makes three of them under the clip at x = -128, 2
	/// and 129.5. Each button's index is passed as its click parameter, which ClickLost maps to a
	/// window.
	/// </summary>
	private void AddLost()
	{
		if (lost != null)
		{
			foreach (GameObject button in lost)
			{
				if (button != null)
				{
					Object.Destroy(button);
				}
			}
		}
		lost = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			lost[i] = NGUITools.AddChild(clip.gameObject, btn_lost, string.Empty);
			lost[i].GetComponent<MouseEventForward>().SetClick(delegate(MouseEventForward m)
			{
				ClickLost(m);
			}, i);
			string spriteName = string.Empty;
			if (i == 0)
			{
				spriteName = "btn_card";
				lost[i].transform.localPosition = new Vector3(-128f, -0.9f);
			}
			else if (i == 1)
			{
				spriteName = "btn_strengthen";
				lost[i].transform.localPosition = new Vector3(2f, -0.9f);
			}
			else
			{
				spriteName = "btn_treasure";
				lost[i].transform.localPosition = new Vector3(129.5f, -0.9f);
			}
			lost[i].name = spriteName;
			lost[i].GetComponentInChildren<UISprite>().spriteName = spriteName;
		}
		CheckButton();
	}

	/// <summary>
	/// For each star, spawns an effect at x = count × 32, plays its alpha and scale tweens after
	/// 0.3 s, and destroys it 0.2 s later before raising TotalCount. For example, result 3 gives
	/// effects at x 0, 32 and 64 and takes about 0.5 + 3 × 0.5 = 2 s.
	/// </summary>
	private System.Collections.IEnumerator ShowStar()
	{
		stars.TotalCount = 0;
		yield return new WaitForSeconds(0.5f);
		while (stars.TotalCount < Access.battle.result)
		{
			GameObject go = NGUITools.AddChild(base.gameObject, star_effect, string.Empty);
			go.name = "star_effect";
			go.transform.localPosition = new Vector3(stars.TotalCount * 32, 65f, -1f);
			yield return new WaitForSeconds(0.3f);
			go.GetComponent<TweenAlpha>().Play(true);
			go.GetComponent<TweenScale>().Play(true);
			yield return new WaitForSeconds(0.2f);
			Object.Destroy(go);
			stars.TotalCount++;
		}
		// With exactly five stars, a large sprite flies in, shrinks from 738 to 123 and fades in.
		// The fade-in ends by calling CompleteAnim, which shakes the camera.
		if (Access.battle.result == 5)
		{
			five_show = NGUITools.AddChild<UISprite>(clip.gameObject, "five_show");
			five_show.atlas = result.atlas;
			five_show.spriteName = "five_show";
			five_show.MakePixelPerfect();
			five_show.transform.localPosition = new Vector3(-150f, 87.5f, 0f);
			five_show.transform.localScale = new Vector3(738f, 738f, 1f);
			iTween.MoveTo(five_show.gameObject, iTween.Hash("x", -200f, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeOutExpo));
			iTween.ScaleTo(five_show.gameObject, iTween.Hash("scale", new Vector3(123f, 123f, 1f), "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
			iTween.ColorTo(five_show.gameObject, iTween.Hash("a", 1f, "time", 0.25f, "oncomplete", "CompleteAnim", "oncompletetarget", base.gameObject));
		}
	}

	private void CompleteAnim()
	{
		iTween.ShakePosition(bmg.cam, new Vector3(0.1f, 0.1f), 0.2f);
	}

	/// <summary>
	/// Only the width changes. The height stays at 350 throughout.
	/// </summary>
	private void OnClipTween(float val)
	{
		clip.clipRange = new Vector4(0f, 0f, val, 350f);
	}

	/// <summary>
	/// With copper 100 and copperEx 20, a value of 60 shows "60", and 110 shows "100" with a red
	/// "+10" line below it. The final value, 120, shows "+20".
	/// </summary>
	private void OnCopperTween(float val)
	{
		if (val <= Access.battle.copper)
		{
			copper.text = ((!(val < 0f)) ? string.Empty : string.Empty) + (int)val;
			return;
		}
		copper.text = Access.battle.copper + "\n[ff0000]+" + (int)(val - Access.battle.copper) + "[-]";
	}

	private void OnGoldTween(float val)
	{
		if (val <= Access.battle.gold)
		{
			gold.text = ((!(val < 0f)) ? string.Empty : string.Empty) + (int)val;
			return;
		}
		gold.text = Access.battle.gold + "\n[ff0000]+" + (int)(val - Access.battle.gold) + "[-]";
	}

	private void OnExpTween(float val)
	{
		if (val <= Access.battle.exp)
		{
			exp.text = ((!(val < 0f)) ? string.Empty : string.Empty) + (int)val;
			return;
		}
		exp.text = Access.battle.exp + "\n[ff0000]+" + (int)(val - Access.battle.exp) + "[-]";
	}

	private void OnSocreTween(float val)
	{
		if (val <= Access.battle.score)
		{
			score.text = ((!(val < 0f)) ? string.Empty : string.Empty) + (int)val;
			return;
		}
		score.text = Access.battle.score + "\n[ff0000]+" + (int)(val - Access.battle.score) + "[-]";
	}

	/// <summary>
	/// Blocks clicks and runs the 0.5 s opening tweens in reverse. OnExit is timed to fire when
	/// they end.
	/// </summary>
	public void Exit()
	{
		DisableClick = true;
		iTween.MoveTo(scrollsLeft, iTween.Hash("x", 0, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
		iTween.MoveTo(scrollsRight, iTween.Hash("x", 0, "time", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
		iTween.ValueTo(clip.gameObject, iTween.Hash("from", clip.clipRange.z, "to", 125f, "time", 0.5f, "onupdate", "OnClipTween", "onupdatetarget", base.gameObject, "easetype", iTween.EaseType.easeInOutSine));
		Invoke("OnExit", 0.5f);
	}

	/// <summary>
	/// Runs after the closing tweens. Cleanup happens before deactivation, and battleEnd decides
	/// whether the battle manager exits or only unused assets are unloaded.
	/// </summary>
	private void OnExit()
	{
		iTween[] tweens = GetComponentsInChildren<iTween>();
		if (tweens != null)
		{
			foreach (iTween tween in tweens)
			{
				Object.Destroy(tween);
			}
		}
		Dispose();
		base.gameObject.SetActiveRecursively(false);
		if (battleEnd)
		{
			bmg.Exit();
		}
		else
		{
			Resources.UnloadUnusedAssets();
		}
		battleEnd = false;
	}

	/// <summary>
	/// Returns true for the tutorial steps in which OnShowPrize starts a tutorial. All three button
	/// handlers do nothing while it is true. For example, step 23 at level 4 returns false.
	/// </summary>
	private bool JudgeTutorial()
	{
		switch (GameData.User.tutorial)
		{
		case 3:
		case 11:
			return true;
		case 23:
			if (Access.user.level >= 5)
			{
				return true;
			}
			return false;
		case 35:
			if (Access.user.level >= 10)
			{
				return true;
			}
			return false;
		case 43:
			if (Access.user.level >= 10)
			{
				return true;
			}
			return false;
		default:
			return false;
		}
	}

	/// <summary>
	/// A win asks the client to fight again. Any other result restarts the battle with Begin(true)
	/// and closes the panel, leaving battleEnd false so that OnExit only unloads assets.
	/// </summary>
	private void ClickButtonOne()
	{
		if (!JudgeTutorial() && !DisableClick)
		{
			if (Access.battle.result > 0)
			{
				Client.ReBattle();
			}
			else
			{
				bmg.Begin(true);
				Exit();
			}
		}
	}

	private void ClickButtonTwo()
	{
		if (!JudgeTutorial() && !DisableClick)
		{
			if (bmg.IsMap)
			{
				// The record length is used as the number of sublevels in the current main level.
				// For example, with 10 records and SubLevel 10, the next target is sublevel 1 of
				// the next main level, and its record is requested first.
				int subLevelCount = Access.levelRecord.record.Length;
				int mainLevel = bmg.MainLevel;
				int subLevel = bmg.SubLevel + 1;
				if (subLevel > subLevelCount)
				{
					mainLevel++;
					subLevel = 1;
					if (mainLevel > GameData.MainLevelCount)
					{
						Messenger.Broadcast(MessageType.SystemBoxEnter, "恭喜您已经攻破所有关卡！期待新的征程吧！");
						return;
					}
					Client.GetGameLevelRecord(mainLevel);
				}
				Client.ToBattle(0u, "1|" + mainLevel + "|" + subLevel);
			}
			else if (bmg.IsBabel)
			{
				// BabelSN 70 gives floor 71, which shows the message instead of starting a battle.
				uint nextFloor = (uint)(bmg.BabelSN + 1);
				if (nextFloor > 70)
				{
					Messenger.Broadcast(MessageType.SystemBoxEnter, "恭喜您已经通关通天塔！");
				}
				else
				{
					Client.ToBattle(nextFloor, "5");
				}
			}
			else if (bmg.IsBoss)
			{
				Client.ToBattle(0u, "6");
			}
			else
			{
				battleEnd = true;
				Exit();
			}
		}
	}

	/// <summary>
	/// This handler does not check DisableClick, so leaving works during the opening and closing
	/// animations. Only the tutorial check can block it.
	/// </summary>
	private void ClickButtonThree()
	{
		if (!JudgeTutorial())
		{
			battleEnd = true;
			Exit();
		}
	}

	/// <summary>
	/// Param is the index set in AddLost. Index 1 and index 2 pick their own windows, and 0 or any
	/// other value falls to the default.
	/// </summary>
	private void ClickLost(MouseEventForward mef)
	{
		switch ((int)mef.Param)
		{
		default:
			Access.battleLost = WinFormStyle.WinBuyCard;
			break;
		case 1:
			Access.battleLost = WinFormStyle.WinStrengthen;
			break;
		case 2:
			Access.battleLost = WinFormStyle.WinTreasure;
			break;
		}
		battleEnd = true;
		Exit();
	}

	/// <summary>
	/// Destroys every prize tile, the lost buttons, any PrizeAnim children, the grab label, one
	/// leftover star effect and the five-star sprite. It is safe to call repeatedly because each
	/// part is checked for null first.
	/// </summary>
	private void Dispose()
	{
		if (prizes != null)
		{
			foreach (GameObject prize in prizes)
			{
				if (prize != null)
				{
					UITexture icon = prize.GetComponentInChildren<UITexture>();
					if (icon != null && icon.material != null && icon.material.mainTexture != null)
					{
						// A texture with a positive instance id is released through
						// Resources.UnloadAsset. Any other texture is destroyed, and the per-prize
						// material is destroyed in both cases.
						if (icon.material.mainTexture.GetInstanceID() > 0)
						{
							Resources.UnloadAsset(icon.material.mainTexture);
						}
						else
						{
							Object.Destroy(icon.material.mainTexture);
						}
						Object.Destroy(icon.material);
					}
					Object.Destroy(prize);
				}
			}
			prizes.Clear();
			prizes = null;
		}
		if (lost != null)
		{
			foreach (GameObject button in lost)
			{
				if (button != null)
				{
					Object.Destroy(button);
				}
			}
			lost = null;
		}
		PrizeAnim[] prizeAnims = GetComponentsInChildren<PrizeAnim>();
		if (prizeAnims != null)
		{
			foreach (PrizeAnim prizeAnim in prizeAnims)
			{
				if (prizeAnim != null)
				{
					Object.Destroy(prizeAnim.gameObject);
				}
			}
		}
		if (other != null)
		{
			Object.Destroy(other.gameObject);
		}
		// Only the first child with this name is found.
		Transform starEffect = transform.FindChild("star_effect");
		if (starEffect != null)
		{
			Object.Destroy(starEffect.gameObject);
		}
		if (five_show != null)
		{
			Object.Destroy(five_show);
			five_show = null;
		}
	}

	/// <summary>
	/// Param is the intro string set when the prize was made. param[1] requires it to contain a
	/// '|'.
	/// </summary>
	private void ClickPrize(MouseEventForward mef)
	{
		string[] param = mef.Param.ToString().Split('|');
		Messenger.Broadcast(MessageType.TipTool, param[0], param[1]);
	}

	/// <summary>
	/// Starts the prize reveal again with no delay, but only when one is not already running.
	/// </summary>
	private void OnExitLevelUp()
	{
		if (!isShow)
		{
			StartCoroutine(OnShowPrize(0f));
		}
	}
}
