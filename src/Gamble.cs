/*
 * A 24-slot prize wheel panel. Enter and ApplyData build one slot object per
 * GameData.GetGambles(money) entry at ScrollPos and slide the panel in. BtnStart runs OnPlay,
 * which sends Client.PlayGamble and polls Access.optionFlag for the reply. On a win it sets
 * prizeSlot and random spin values, and Update moves the tranScroll cursor around the ring until
 * it stops on the prize. WriteTexture then enlarges the prize in the centre, OnShowReward shows
 * the treasure or card view, and a tap on touch_tip sends the slot back. IsStart disables every
 * button from the request until that tap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gamble : MonoBehaviour
{
	/// <summary>
	/// Depth shared by every ScrollPos entry.
	/// </summary>
	private const float z = -0.25f;
	public UIFont font;
	public UIAtlas atlas;
	public Transform tranScroll;
	public GameObject btn_start;
	public GameObject btn_close;
	public GameObject btn_type_1;
	public GameObject btn_type_2;
	public GameObject btn_type_3;
	public Transform select;
	public GameObject touch_tip;
	public UITexture treasure;
	public Card card;
	
	/// <summary>
	/// Static, so the chosen tier is shared by all instances and survives Destroy. Reopening the
	/// panel shows the last tier picked. onSelect only handles 28, 58 and 98.
	/// </summary>
	private static int money = 28;
	
	/// <summary>
	/// Cursor speed change in slots per second squared. It is positive while speeding up and
	/// negative while braking.
	/// </summary>
	private float acceleration;
	private float speed;
	/// <summary>
	/// Whole laps of slots added to the braking distance, set per spin in OnPlay.
	/// </summary>
	private float extraSlots;
	/// <summary>
	/// Fractional slot position of the cursor. It keeps growing across laps and is reduced with %
	/// 24 where a slot is needed.
	/// </summary>
	private float index;
	private bool mStart;
	/// <summary>
	/// True while Update is animating the cursor.
	/// </summary>
	private bool isPlay;
	/// <summary>
	/// Zero-based winning slot, taken from the server's one-based sn.
	/// </summary>
	private int prizeSlot;
	/// <summary>
	/// Set by OnCheckBox and read only in OnGlodPlay.
	/// </summary>
	private bool bCheckBox;
	private int type;//0:玩家的充值但没还领的奖励 1：高级转盘抽奖(超级转盘)
	/// <summary>
	/// Invoked at the end of WriteTexture, before the player dismisses the prize.
	/// </summary>
	public Callback OnPlayOver;
	
	/// <summary>
	/// The positions trace the ring clockwise from the top-left: the top row rightward, the right
	/// column down, the bottom row leftward, the left column up, then back along the top. Slot i
	/// and i+1 are neighbours, and slot 23 wraps to slot 0.
	/// </summary>
	Vector3[] ScrollPos = new Vector3[]
	{
		new Vector3(-1,136.5f,z),new Vector3(80,136.5f,z),new Vector3(161,136.5f,z),new Vector3(242,136.5f,z),new Vector3(323,136.5f,z),
		new Vector3(323,55.5f,z),new Vector3(323,-25.5f,z),new Vector3(323,-106.5f,z),new Vector3(323,-187.5f,z),
		new Vector3(242,-187.5f,z),new Vector3(161,-187.5f,z),new Vector3(80,-187.5f,z),new Vector3(-1,-187.5f,z),
		new Vector3(-82,-187.5f,z),new Vector3(-163,-187.5f,z),new Vector3(-244,-187.5f,z),new Vector3(-324.5f,-187.5f,z),
		new Vector3(-324.5f,-106.5f,z),new Vector3(-324.5f,-25.5f,z),new Vector3(-324.5f,55.5f,z),new Vector3(-324.5f,136.5f,z),
		new Vector3(-244,136.5f,z),new Vector3(-163,136.5f,z),new Vector3(-82,136.5f,z),
	};
	
	/// <summary>
	/// Fixed at 24 entries, so GetGambles must return no more than 24 prizes.
	/// </summary>
	GameObject[] gambleObject;
	GameData.Gamble[] gambleData;
	/// <summary>
	/// Top cursor speed in slots per second. It is also the speed from which braking begins.
	/// </summary>
	float vt = 40f;
	/// <summary>
	/// Seconds the cursor holds at top speed before braking. Update counts it down.
	/// </summary>
	float time = 3;
	/// <summary>
	/// Prize text built in WriteTexture and announced in OnShowReward.
	/// </summary>
	string mPrizeDesc;
	
	void Start()
	{
		// 抽奖按钮
		btn_start.GetComponent<MouseEventForward>().SetClick(BtnStart);
		// 关闭转盘
		btn_close.GetComponent<MouseEventForward>().SetClick(OnClick);
		// 光标按钮
		btn_type_1.GetComponent<MouseEventForward>().SetClick(BtnClickType, 28);
		// The tier values go in as click Params; BtnClickType casts them back to int and stores
		// them in money.
		btn_type_2.GetComponent<MouseEventForward>().SetClick(BtnClickType, 58);
		btn_type_3.GetComponent<MouseEventForward>().SetClick(BtnClickType, 98);
		touch_tip.GetComponent<MouseEventForward>().SetClick(OnTouchTip);
		// Exit only destroys the panel when the tween finishes in reverse, which is the closing
		// slide.
		GetComponent<TweenPosition>().onFinished = Exit;
		onSelect(.2f);
	}
	
	public void Enter(int type, Callback onPlayOver = null)
	{
		// Any requested type is forced to 0 or 1.
		this.type = Mathf.Clamp(type, 0, 1);
		OnPlayOver = onPlayOver;
		gameObject.SetActiveRecursively(true);
		
		treasure.gameObject.SetActiveRecursively(false);
		card.gameObject.SetActiveRecursively(false);
		touch_tip.SetActiveRecursively(false);
		
		// Allocated only once; ApplyData refills it and Reset destroys its contents.
		if (gambleObject == null) gambleObject = new GameObject[24];
		ApplyData();
	}
	
	void ApplyData()
	{
		// Destroys the previous tier's slot objects before the entries are overwritten.
		Reset();
		// 从GameData中获得相应类型的转盘数据
		gambleData = GameData.GetGambles(money);
		
		for (int i = 0; i < gambleData.Length; i++)
		{
			// 对象
			gambleObject[i] = new GameObject("gamble_" + i);
			Transform tran = gambleObject[i].GetComponent<Transform>();
			tran.parent = gameObject.transform;
			tran.localPosition = ScrollPos[i];
			tran.localRotation = Quaternion.identity;
			tran.localScale = Vector3.one;
			
			// Character slots show the role picture with a collider. Its stats read ??? because
			// they are only known once won.
			if (gambleData[i].name == "char")
			{
				// 角色图片
				UITexture tex = NGUITools.AddWidget<UITexture>(gambleObject[i]);
				tex.material = new Material(Shader.Find("Unlit/Transparent Colored"));
				tex.mainTexture = GameData.LoadRoleLite((ushort)gambleData[i].vl, true, true);
				tex.cachedTransform.localScale = new Vector3(70, 70, 1);
				tex.cachedTransform.localPosition = new Vector3(0, 0, -3);
				NGUITools.AddWidgetCollider(tex.gameObject);
				GameData.Card rr = GameData.GetCard((ushort)gambleData[i].vl);
				//设置
				string name = GameData.GetRareColorString(rr.rare) + rr.name;
				string desc = "阵营:" + GameData.GetClan(rr.clan).name + "\n攻击:???\n伤害:???\n技能:????";
				// The tip text is passed as "title|body", which ClickPrize splits at '|'.
				tex.gameObject.AddComponent<MouseEventForward>().SetClick(ClickPrize, name + "|" + desc);
			}
			else
			{
				// 转盘图片
				UISprite sp = NGUITools.AddWidget<UISprite>(gambleObject[i], "icon");
				sp.atlas = atlas;
				sp.spriteName = gambleData[i].name;
				sp.depth = 6;
				sp.MakePixelPerfect();
				
				// Only slots not starting with "rare" or "trrr" get a number label, which shows
				// vl.
				if (!gambleData[i].name.StartsWith("rare") && !gambleData[i].name.StartsWith("trrr"))
				{
					UILabel lb = NGUITools.AddWidget<UILabel>(gambleObject[i], "number");
					lb.font = font;
					lb.text = gambleData[i].vl.ToString();
					lb.pivot = UIWidget.Pivot.Right;
					lb.depth = 7;
					lb.MakePixelPerfect();
					lb.cachedTransform.localPosition = new Vector3(35.8f, -25.7f,-1);
					lb.cachedTransform.localScale = new Vector3(18, 18, 1);
				}
			}
		}
		
		// Re-enables the buttons, then slides the panel in.
		IsStart = false;
		GetComponent<TweenPosition>().Play(true);
	}
	
	void ClickPrize(MouseEventForward mef)
	{
		// The Param must contain '|', or parts[1] throws.
		string[] parts = ((string)mef.Param).Split('|');
		Messenger.Broadcast(MessageType.TipTool, parts[0], parts[1]);
	}
	
	// 关闭转盘界面
	void OnClick()
	{
		// Closing is blocked from the request until the prize is dismissed.
		if (IsStart) return;
		
		GetComponent<TweenPosition>().Play(false);
	}
	
	/// <summary>
	/// Undoes WriteTexture's animation: the prize goes back to its ring slot at scale 1, and the
	/// panel colour returns. The move's completion calls OnShowReward again, which now sees
	/// touch_tip active and ends the round.
	/// </summary>
	void OnTouchTip()
	{
		if (isPlay) return;
		if (!touch_tip.active) return;
		
		if (treasure.gameObject.active) treasure.gameObject.SetActiveRecursively(false);
		if (card.gameObject.active) card.gameObject.SetActiveRecursively(false);
		
		iTween.MoveTo(gambleObject[prizeSlot], iTween.Hash("position", ScrollPos[prizeSlot], "islocal", true,
			"time", .5f, "easetype", iTween.EaseType.linear, "oncomplete", "OnShowReward", "oncompletetarget", gameObject));
		iTween.ScaleTo(gambleObject[prizeSlot], iTween.Hash("scale", new Vector3(1, 1, 1), "time", .5f));
		iTween.ColorTo(gameObject, iTween.Hash("color", Color.white, "time", .5f));
		iTween.ColorTo(gambleObject[prizeSlot], iTween.Hash("a", 1, "time", .1f));
		
		onSelect(.5f);
	}
	
	/// <summary>
	/// This is only reached from the tween's onFinished.
	/// </summary>
	void Exit(UITweener ut)
	{
		if(ut.direction == AnimationOrTween.Direction.Reverse)
		{
			Reset();
			Destroy(gameObject);
		}
	}
	
	// 清除
	void Reset()
	{
		if (gambleObject != null)
		{
			foreach(GameObject go in gambleObject)
			{
				if(go != null)
				{
					Destroy(go);
				}
			}
		}
	}
	
	/// <summary>
	/// 选择转盘的类似 28元转盘或58元转盘
	/// </summary>
	void BtnClickType(MouseEventForward mef)
	{
		if (IsStart) return;
		// Clicking the current tier does nothing; any other tier rebuilds the wheel.
		if (money == (int)mef.Param) return;
		money = (int)mef.Param;
		ApplyData();
		
		onSelect(.2f);
	}
	
	// 把选择框移到当前转盘类型的按钮上
	void onSelect(float time)
	{
		// If money were not 28, 58 or 98, tran would stay null and the localScale read below would
		// throw.
		Transform tran = null;
		switch (money)
		{
			case 28:
				tran = btn_type_1.transform;
				break;
			case 58:
				tran = btn_type_2.transform;
				break;
			case 98:
				tran = btn_type_3.transform;
				break;
		}
		
		select.parent = tran;
		select.localPosition = new Vector3(5, 7.5f, 0);
		select.GetComponent<UIWidget>().MakePixelPerfect();
		// MakePixelPerfect resets the frame's scale, so it is multiplied by the button's scale to
		// match that button.
		select.localScale = new Vector3(select.localScale.x * tran.localScale.x, select.localScale.y * tran.localScale.y, 1);
		
		// Only the current tier's button stays white; the other two fade to gray over time
		// seconds.
		iTween.ColorTo(btn_type_1, iTween.Hash("color", money == 28 ? Color.white : Color.gray, "time", time, "easetype", iTween.EaseType.linear));
		iTween.ColorTo(btn_type_2, iTween.Hash("color", money == 58 ? Color.white : Color.gray, "time", time, "easetype", iTween.EaseType.linear));
		iTween.ColorTo(btn_type_3, iTween.Hash("color", money == 98 ? Color.white : Color.gray, "time", time, "easetype", iTween.EaseType.linear));
	}
	
	// 开始按钮
	void BtnStart()
	{
		if (IsStart) return;
		StartCoroutine(OnPlay());
	}
	
	// 发包，等待服务器回复请求(是否中奖), 如果中奖就转动转盘
	IEnumerator OnPlay()
	{
		// Cleared on timeout, on a non-winning reply, or in OnShowReward after the prize is
		// dismissed.
		IsStart = true;
		// 超时
		float timeout = 0;
		// Zeroed before sending so that any nonzero value can only come from the reply. Negative
		// or zero-result handling then depends on its sign.
		Access.optionFlag = 0;
		// 摇奖
		Client.PlayGamble(money);
		
		while (Access.optionFlag == 0)
		{
			// One step per 0.1 s wait, so the 30 limit is about 300 polls, or 30 seconds.
			timeout += 0.1f;
			if (timeout > 30)
			{
				IsStart = false;
				yield break;
			}
			
			// 在此前会立即执行update，保持这个循环
			yield return new WaitForSeconds(0.1f);
		}
		
		// 摇奖后收到服务器的回复，如果中奖就转动转盘
		if (Access.optionFlag > 0)
		{
			// 转动转盘
			prizeSlot = Access.gambleResult.sn - 1;
			// tan(0.61) ≈ 0.70 and tan(0.95) ≈ 1.40, so acceleration is about 5.6 to 11.2. The
			// cursor therefore reaches vt = 40 in roughly 7.2 to 3.6 seconds.
			acceleration = 8 * Mathf.Tan(Random.Range(0.61f, 0.95f));
			// The integer Random.Range excludes 7, so extraSlots is 96, 120 or 144: 4 to 6 extra laps of
			// braking distance.
			extraSlots = 24 * Random.Range(4,7);
			
			treasure.gameObject.SetActiveRecursively(false);
			card.gameObject.SetActiveRecursively(false);
			// Hands the animation to Update; speed is 0 after the previous stop.
			isPlay = true;
		}
		// 没有奖品
		else
		{
			IsStart = false;
		}
	}
	
	// 抽到角色或宝物，写入贴图
	void WriteTexture()
	{
		// Called 0.5 s after the cursor stops. The prize slot moves to the panel centre at double
		// scale while the panel dims. OnShowReward runs on arrival, and touch_tip is still
		// inactive at that point.
		iTween.MoveTo(gambleObject[prizeSlot], iTween.Hash("position", Vector3.zero, "islocal", true,
			"time", 2f, "easetype", iTween.EaseType.easeOutElastic, "oncomplete", "OnShowReward", "oncompletetarget", gameObject));
		iTween.ScaleTo(gambleObject[prizeSlot], iTween.Hash("scale", new Vector3(2, 2, 1), "time", 2));
		iTween.ColorTo(gameObject, iTween.Hash("color", Color.gray, "time", 1f));
		iTween.ColorTo(gambleObject[prizeSlot], iTween.Hash("color", Color.white, "time", 1f));
		iTween.ColorTo(touch_tip, iTween.Hash("color", Color.white, "time", 1f));
		
		// 抽到碎片
		if (gambleData[prizeSlot].name.StartsWith("trrr"))
		{
			// 服务器回复抽到的碎片是（illustration, totalNumber,nowNumber）
			if (Access.gambleResult.matter[3] != 0 && Access.gambleResult.matter[4] != 0)
			{
				// 显示碎片（的贴图）
				treasure.mainTexture = GameData.LoadTreasureSpallWithFrame(Access.gambleResult.matter[3],
					Access.gambleResult.matter[4], true);

				// message
				GameData.Treasure tr = GameData.GetTreasure(Access.gambleResult.matter[3]);
				// The text before '|' is the tip title and the rest is its body, matching
				// ClickPrize.
				string message = GameData.GetRareColorString(tr.attribute[0]) + tr.name + "碎片|碎片:" + Access.gambleResult.matter[4] + "\n"
					+ GameData.GetTreasueType(tr.attribute[2]) + tr.name + "的第" + Access.gambleResult.matter[4] + "块碎片，集齐" + tr.attribute[1] + "块您就可以合成它。";
				mPrizeDesc = GameData.GetTreasueType(tr.attribute[2]) + tr.name + "的第" + Access.gambleResult.matter[4] + "块碎片";
				
				treasure.gameObject.GetComponent<MouseEventForward>().SetClick(ClickPrize, message);
				// Starts transparent so OnShowReward can fade it in.
				iTween.ColorTo(treasure.gameObject, iTween.Hash("a", 0, "time", .1f));
			}
		}
		// 角色
		else if(gambleData[prizeSlot].name.StartsWith("rare") || gambleData[prizeSlot].name == "char")
		{
			// 服务器回复抽到的角色是（illustration, power, harm）
			if (Access.gambleResult.matter[0] != 0 && Access.gambleResult.matter[1] != 0 && Access.gambleResult.matter[2] != 0)
			{
				// 显示卡片信息
				card.Init((ushort)Access.gambleResult.matter[0], Access.gambleResult.matter[1],Access.gambleResult.matter[2],0,0,0,0);
				card.role.mainTexture = GameData.LoadRole((ushort)Access.gambleResult.matter[0]);
				GameData.Card r = GameData.GetCard((ushort)Access.gambleResult.matter[0]);
				string message = GameData.GetRareColorString(r.rare) + r.name + "|等级:0\n阵营:" + GameData.GetClan(r.clan).name + "\n攻击:"
					+ Access.gambleResult.matter[1] + "\n伤害:" + Access.gambleResult.matter[2] + "\n技能:战灵" + 5 + "级激活";
				mPrizeDesc = "战灵:" + r.name;
				card.gameObject.GetComponent<MouseEventForward>().SetClick(ClickPrize, message);
				
				iTween.ColorTo(card.gameObject, iTween.Hash("a", 0, "time", .1f));
			}
		}
		else
		{
			// Other prizes use the description text from the wheel data.
			mPrizeDesc = gambleData[prizeSlot].desc;
		}
		
		if (OnPlayOver != null) OnPlayOver();
	}
	
	// 显示奖励
	void OnShowReward()
	{
		// Both MoveTo calls finish here, and touch_tip tells them apart. If active, the prize has
		// just returned to the ring and the round ends. If not, it has just reached the centre.
		if(touch_tip.active)
		{
			touch_tip.SetActiveRecursively(false);
			IsStart = false;
		}
		else
		{
			Messenger.Broadcast(MessageType.TipTool, "[00FF00]恭喜你抽到了" + mPrizeDesc + "[-]");
			
			if (gambleData[prizeSlot].name.StartsWith("trrr"))
			{
				if (Access.gambleResult.matter[3] != 0 && Access.gambleResult.matter[4] != 0)
				{
					iTween.ColorTo(gambleObject[prizeSlot], iTween.Hash("a", 0, "time", .2f));
					iTween.ColorTo(treasure.gameObject, iTween.Hash("color", new Color(255,255,255,1f), "time", .2f));
					treasure.gameObject.SetActiveRecursively(true);
				}
			}
			else if(gambleData[prizeSlot].name.StartsWith("rare") || gambleData[prizeSlot].name == "char")
			{
				if (Access.gambleResult.matter[0] != 0 && Access.gambleResult.matter[1] != 0 && Access.gambleResult.matter[2] != 0)
				{
					iTween.ColorTo(gambleObject[prizeSlot], iTween.Hash("a", 0, "time", .2f));
					iTween.ColorTo(card.gameObject, iTween.Hash("color", new Color(255,255,255,1f), "time", .2f));
					card.gameObject.SetActiveRecursively(true);
				}
			}
			
			// Shown so the player can tap to send the prize back.
			touch_tip.SetActiveRecursively(true);
		}
	}
	
	void OnCheckBox(bool value)
	{
		bCheckBox = value;
	}
	
	/// <summary>
	/// Starts a spin like BtnStart. If the check box is set, it also stores soltMachine = 1 and a
	/// tip time 48 hours after GameData.NowHour.
	/// </summary>
	void OnGlodPlay()
	{
		if (IsStart) return;
		StartCoroutine(OnPlay());
		
		if (bCheckBox)
		{
			GameData.UserData user = GameData.User;
			user.soltMachine = 1;
			user.soltMachineTipTime = GameData.NowHour + 48;
			GameData.User = user;
		}
	}
	
	/// <summary>
	/// The cursor goes through three phases: it speeds up until clamped at vt, holds there for time
	/// seconds, then brakes. Braking uses a = -v²/(2d), where d is the slots left to prizeSlot plus
	/// extraSlots.
	/// </summary>
	void Update()
	{
		// 转盘滚动结束
		if (!isPlay) return;
		
		// 如果当前转盘的滚动速度大于 vt
		if (speed >= vt)
		{
			if (time > 0)
			{
				time -= Time.deltaTime;
			}
			// 滚动结束
			else
			{
				// From v² = 2ad: with vt=40 and about 120 slots left, a ≈ -1600/240 ≈ -6.7
				// slots/s², stopping in about 6 s. After the first braking frame speed drops below
				// vt, so the else branch keeps applying this last value.
				acceleration = -vt*vt/(prizeSlot - (index - (int)index + index % 24) + extraSlots) * .5f;
				speed += Time.deltaTime * acceleration;
			}
		}
		else
		{
			speed += Time.deltaTime * acceleration;
		}
		
		// Once braking drives speed below zero, index snaps to prizeSlot so the cursor always ends
		// on the prize.
		if (speed < 0)
		{
			isPlay = false;
			index = prizeSlot;
			speed = 0;
		}
		else
		{
			if (speed >= vt) speed = vt;
			index += UnityEngine.Time.deltaTime * speed;
		}
		
		// 3D滚动转盘
		tranScroll.localPosition = new Vector3(ScrollPos[Mathf.RoundToInt(index) % 24].x, ScrollPos[Mathf.RoundToInt(index) % 24].y, -7);
		
		// Update returns early once isPlay is false, so this fires once per spin.
		if (!isPlay && index == prizeSlot && speed == 0)
		{
			Invoke("WriteTexture", 0.5f);
		}
	}
	
	/// <summary>
	/// Each change also toggles the colliders on all five buttons, so clicks are ignored while
	/// mStart is true.
	/// </summary>
	private bool IsStart
	{
		get { return mStart; }
		set
		{
			mStart = value;
			btn_start.GetComponent<BoxCollider>().enabled = !mStart;
			btn_close.GetComponent<BoxCollider>().enabled = !mStart;
			btn_type_1.GetComponent<BoxCollider>().enabled = !mStart;
			btn_type_2.GetComponent<BoxCollider>().enabled = !mStart;
			btn_type_3.GetComponent<BoxCollider>().enabled = !mStart;
		}
	}
}
