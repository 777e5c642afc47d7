/*
 * Shows one card as a set of NGUI widgets and keeps the numbers that battle code reads back from
 * it. Init and InitNpc look up the card, skill and clan records, store the base stats and skill
 * values, reset the bonus fields and then redraw every label and sprite. The attack and damage
 * bonuses (addAtk, addDmg) are shared by FinalAttack/FinalDamage, the bonus tweens and the
 * AddAttack/AddDamage setters. While an iTween ValueTo is running on a label, it is retargeted
 * instead of a second one being started. Overlays such as the star row, fight badge, mask,
 * win/lost badge and glow are child objects that are created on demand and destroyed again.
 */
using UnityEngine;

public class Card : MonoBehaviour
{
	/// <summary>
	/// Invoked by OnClick with this card; when no handler is set, clicks do nothing.
	/// </summary>
	public Callback<Card> Click;
	public UISprite rare;
	public UISprite clanIcon;
	public UILabel cardName;
	public UILabel atkLabel;
	public UILabel dmgLabel;
	public UILabel skillLabel;
	public UITexture role;
	public Vector3 battlePos = Vector3.zero;
	
	Transform mTrans;
	UIRepeat star;
	GameObject fightFlag;
	GameObject glow;
	GameObject mask;
	GameObject bunko;
	
	uint sn;
	/// <summary>
	/// Starts as an empty record, so DBSN, Clan, Rare and the other data-backed properties read its
	/// default fields until an Init call replaces it.
	/// </summary>
	GameData.Card data = new GameData.Card();
	int cardLv;
	int starLv; //星级
	int attack; //基础力道（总力道计算时要加上增幅的力道）
	int damage; //基础洞察（总洞察计算时要加上增幅的洞察）
	int skillValue; //技能效果值
	int clanStatus; //0-激活 1-未激活 2-被封印
	string skillCode;
	string clanSkillCode;
	int clanSkillValue;
	int addAtk; //自动计算的经验增幅力道
	int addDmg; //自动计算的经验增幅洞察
	bool isNpc;
	
	/// <summary>
	/// Every parameter is optional, so Init(0) resets the widget to the record for dbsn 0. The
	/// bonuses and clan status go back to zero, so any earlier AddAttack or ClanSkillStatus is
	/// lost. SN 0 marks a card whose skill text never shows the level lock.
	/// </summary>
	public void Init(ushort dbsn = 0, int attack = 0, int damage = 0, int level = 0, int starLv = 0, int skillValue = 0, uint sn = 0)
	{
		data = GameData.GetCard(dbsn);
		this.sn = sn;
		// The getter is read only for its side effect: it adds or removes the fight badge to match
		// this card's SN. The returned bool is discarded.
		FightFlag.ToString();
		
		this.attack = attack;
		this.damage = damage;
		cardLv = level;
		this.starLv = starLv;
		addAtk = 0;
		addDmg = 0;
		clanStatus = 0;
		isNpc = false;
		
		GameData.Skill skill = GameData.GetSkill(data.skillSN);
		GameData.Clan clan = GameData.GetClan(data.clan);
		skillCode = skill.code;
		// Zero means "use the skill table's value".
		this.skillValue = skillValue == 0 ? skill.value : skillValue;
		// Gives the value the sign of skill.optionValue. For example, a value of 5 with an
		// optionValue of -1 gives a product of -5, which is below zero, so the value becomes -5.
		if(this.skillValue * skill.optionValue < 0)
		{
			this.skillValue *= -1;
		}
		clanSkillCode = clan.skillCode;
		clanSkillValue = clan.skillValue;
		
		// The clan record is passed as the click parameter and read back in ClickClan. Each Init
		// re-registers the handler with the current clan.
		clanIcon.GetComponent<MouseEventForward>().SetClick(ClickClan, clan);
				
		rare.spriteName = "card_rare_" + data.rare;
		clanIcon.spriteName = "clan_" + data.clan;
		// Because addAtk and addDmg were just reset, these labels show the base stats.
		atkLabel.text = FinalAttack.ToString();
		dmgLabel.text = FinalDamage.ToString();
		
		cardName.color = GameData.GetRareColor(data.rare);
		// A level above zero is appended to the name. For example, level 3 gives "name+3".
		// PopCardOption splits on '+' to remove this suffix again.
		if(cardLv > 0)
		{
			cardName.text = data.name + "+" + cardLv;
		}
		else
		{
			cardName.text = data.name;
		}
		
		// Must come after data is replaced, because SetStar reads maxStar from the new record.
		SetStar();
		
		skillLabel.color = GameData.GetSkillColor(data.skillSN, this.skillValue);
		// During tutorial steps 33 to 35, the level lock is checked only once
		// Access.mShowCardSkill is true. Before that, the full skill text is shown.
		if(GameData.User.tutorial == 33 || GameData.User.tutorial == 34 || GameData.User.tutorial == 35)
		{
			if(Access.mShowCardSkill == true)
			{
				// The lock text replaces the skill only for owned cards (SN not 0) below
				// GameData.SkillActiveLevel.
				if(level < GameData.SkillActiveLevel && sn != 0)
				{
					skillLabel.text = "战灵" + GameData.SkillActiveLevel + "级激活";
				}
				else
				{
					// "P1" in the skill name is replaced by the absolute value, so the sign set
					// above never shows as a minus.
					skillLabel.text = skill.name.Replace("P1", Mathf.Abs(this.skillValue).ToString());
				}
			}
			else
			{
				skillLabel.text = skill.name.Replace("P1", Mathf.Abs(this.skillValue).ToString());
			}
			
			if(GameData.User.tutorial == 35)
			{
				// Set after the label is filled, so it only affects Init calls that come later.
				Access.mShowCardSkill = true;
			}
		}
		else
		{
			if(level < GameData.SkillActiveLevel && sn != 0)
			{
				skillLabel.text = "战灵" + GameData.SkillActiveLevel + "级激活";
			}
			else
			{
				skillLabel.text = skill.name.Replace("P1", Mathf.Abs(this.skillValue).ToString());
			}
		}
	}
	
	public void Init(Card card)
	{
		Init(card.DBSN, card.Attack, card.Damage, card.Level, card.StarLevel, card.SkillValue, card.SN);
	}
	
	public void Init(CardData data)
	{
		Init(data.dbsn, data.attack, data.damage, data.level, data.starLv, data.skillValue, data.sn);
	}
	
	public void Init(ItemCard card)
	{
		Init(card.DBSN, card.Attack, card.Damage, card.Level, card.StarLevel, card.SkillValue, card.SN);
	}
	
	/// <summary>
	/// Builds a new record from only the NPC fields copied here, so fields such as maxStar, intro
	/// and the grow values are whatever a new GameData.Card holds. The skill value is used as
	/// given, with no fallback to the table value. The level lock below ignores SN, unlike in Init.
	/// </summary>
	public void InitNpc(GameData.NpcCard data)
	{
		isNpc = true;
		
		this.data = new GameData.Card();
		this.data.dbsn = data.dbsn;
		this.data.clan = data.clan;
		this.data.atk = data.atk;
		this.data.dmg = data.dmg;
		this.data.name = data.name;
		this.data.rare = data.rare;
		this.data.skillSN = data.skillSN;
		
		sn = 0;
		attack = data.atk;
		damage = data.dmg;
		cardLv = data.level;
		starLv = 0;
		addAtk = 0;
		addDmg = 0;
		clanStatus = 0;
		
		GameData.Skill skill = GameData.GetSkill(data.skillSN);
		GameData.Clan clan = GameData.GetClan(data.clan);
		skillCode = skill.code;
		skillValue = data.skillValue;
		if(skillValue * skill.optionValue < 0)
		{
			skillValue *= -1;
		}
		clanSkillCode = clan.skillCode;
		clanSkillValue = clan.skillValue;
		
		clanIcon.GetComponent<MouseEventForward>().SetClick(ClickClan, clan);
				
		rare.spriteName = "card_rare_" + data.rare;
		clanIcon.spriteName = "clan_" + data.clan;
		atkLabel.text = FinalAttack.ToString();
		dmgLabel.text = FinalDamage.ToString();
		
		cardName.color = GameData.GetRareColor(data.rare);
		cardName.text = data.name;
		
		SetStar();
		
		skillLabel.color = GameData.GetSkillColor(data.skillSN, skillValue);
		if(cardLv < GameData.SkillActiveLevel)
		{
			skillLabel.text = "战灵" + GameData.SkillActiveLevel + "级激活";
		}
		else
		{
			skillLabel.text = skill.name.Replace("P1", Mathf.Abs(skillValue).ToString());
		}
	}
	
	/// <summary>
	/// Creates the star row once, 42 units below the card centre, and reuses it on later calls. A
	/// record with a maxStar of zero or less destroys the row. The total comes from the record and
	/// the lit count from StarLevel.
	/// </summary>
	void SetStar()
	{
		if(data.maxStar > 0)
		{
			if(star == null)
			{
				GameObject go = new GameObject("star");
				Transform mT = go.transform;
				mT.parent = CacheTransform;
				mT.localPosition = new Vector3(0, -42, 0);
				
				star = go.AddComponent<UIRepeat>();
				// Borrows the atlas of the rare sprite.
				star.Atlas = rare.atlas;
				star.FrontSpriteName = "card_star";
				star.BackSpriteName = "card_star_gray";
				star.ExtendSpriteName = "card_star";
				star.depth = 2;
			}
			star.TotalCount = data.maxStar;
			star.Count = StarLevel;
			star.MakePixelPerfect();
		} 
		else if(star != null)
		{
			Destroy(star.gameObject);
			star = null;
		}
	}
	
	void OnClick()
	{
		if(Click != null)
			Click(this);
	}
	
	/// <summary>
	/// Status text is picked in this order: level lock for owned cards, then clanStatus 1, then
	/// clanStatus 2, otherwise active. The bracketed hex codes are NGUI colour markup, closed with
	/// [-]. The clan name becomes the tip title, and the status line comes before the clan intro.
	/// </summary>
	void ClickClan(MouseEventForward mef)
	{
		GameData.Clan clan = (GameData.Clan)mef.Param;
		string buff = string.Empty;
		if(cardLv < GameData.SkillActiveLevel && sn != 0)
		{
			buff = "阵营技能:[FF0000]战灵" + GameData.SkillActiveLevel + "级激活[-]";
		} 
		else if (clanStatus == 1)
		{
			buff = "阵营技能:[808080]" + clan.skill + "[-]" + "[FF0000][未激活][-]";
		}
		else if (clanStatus == 2)
		{
			buff = "阵营技能:[808080]" + clan.skill + "[-]" + "[FF0000][被封印][-]";
		}
		else
		{
			buff = "阵营技能:[00FF00]" + clan.skill + "[-]";
		}
		Messenger.Broadcast<string, string>(MessageType.TipTool, clan.name, buff + "\n" + "阵营介绍:" + clan.intro);
	}
	
	/// <summary>
	/// True reuses or creates the mask, puts it over the whole card, starts it at alpha 0 and fades
	/// it to 0.5 over 0.3 s. False destroys the mask if there is one.
	/// </summary>
	public void DarkMask(bool flag)
	{
		if(flag)
		{
			if(mask == null)
			{
				mask = new GameObject("mask");
			}
			
			Transform mT = mask.transform;
			mT.parent = CacheTransform;
			mT.localPosition = Vector3.zero;
			mT.localScale = new Vector3(159, 212, 1);
			
			UISlicedSprite sprite = mask.GetComponent<UISlicedSprite>();
			if (sprite == null) sprite = mask.AddComponent<UISlicedSprite>();
			sprite.atlas = rare.atlas;
			sprite.spriteName = "mask";
			sprite.depth = 10;
			sprite.color = new Color(0, 0, 0, 0);
			
			mask.active = true;
			iTween.ColorTo(mask, iTween.Hash("a", 0.5f, "time", 0.3f, "includechildren", false));
		}
		else if(mask != null)
		{
			Destroy(mask);
		}
	}
	
	/// <summary>
	/// destroy=true only removes the badge. Otherwise a badge is built at most once: while one
	/// exists, the call returns early, so a later call with a different flag does not swap win for
	/// lost. The new badge fades in to full alpha over 0.5 s.
	/// </summary>
	public void WinOrLost(bool flag, bool destroy = false)
	{
		if(destroy)
		{
			if(bunko != null)
				Destroy(bunko);
		}
		else
		{
			if(bunko != null)
				return;
			
			bunko = new GameObject("bunko");
			
			Transform mT = bunko.transform;
			mT.parent = CacheTransform;
			mT.localPosition = new Vector3(56, 52, 0);
			mT.localScale = Vector3.one;
			
			UISprite mSprite = bunko.GetComponent<UISprite>();
			if (mSprite == null) mSprite = bunko.AddComponent<UISprite>();
			mSprite.atlas = rare.atlas;
			mSprite.spriteName = flag ? "card_win" : "card_lost";
			mSprite.depth = 15;
			mSprite.color = new Color(255, 255, 255, 0);
			mSprite.MakePixelPerfect();
			
			bunko.active = true;
			iTween.ColorTo(bunko, iTween.Hash("a", 1f, "time", 0.5f, "includechildren", false));
		}
	}
	
	/// <summary>
	/// Shows a glow and moves the card to y 13 (own cards) or -13 (the rival's), out of their battle
	/// rows at -13.5 and 13.5. Turning it off fades the glow out over 0.5 s, destroys it and moves
	/// the card back to its row; turning it on meanwhile makes a new glow.
	/// </summary>
	public void Glow(bool flag, bool myself)
	{
		// The glow object is kept between calls. Every "on" call resets its TweenAlpha, so the
		// fade always restarts from 0.
		if(flag)
		{
			if(glow == null)
			{
				glow = new GameObject("glow");
				Transform mT = glow.transform;
				mT.parent = CacheTransform;
				mT.localPosition = Vector3.zero;
				mT.localScale = new Vector3(205, 257, 1);
				
				UISlicedSprite mSprite = glow.GetComponent<UISlicedSprite>();
				if (mSprite == null) mSprite = glow.AddComponent<UISlicedSprite>();
				mSprite.atlas = rare.atlas;
				mSprite.spriteName = "card_glow";
				mSprite.depth = 2;
			}
			glow.active = true;
			
			TweenAlpha tw = glow.GetComponent<TweenAlpha>();
			if (tw == null) tw = glow.AddComponent<TweenAlpha>();
			tw.Reset();
			tw.duration = 0.5f;
			tw.method = UITweener.Method.Linear;
			tw.style = UITweener.Style.Once;
			tw.from = 0;
			tw.to = 1;
			tw.Play(true);
			
			// Only y is tweened, in local space, so x and z keep their battle values.
			iTween.MoveTo(gameObject, iTween.Hash("y", myself ? 13f : -13f, "time", 0.5f, "islocal", true));
		}
		else if(glow != null)
		{
			// Without a TweenAlpha, the glow is destroyed at once. Otherwise the alpha tween plays
			// backwards, and the glow is destroyed after 0.5 s, which matches the fade duration
			// set above.
			TweenAlpha tw = glow.GetComponent<TweenAlpha>();
			if(tw == null)
			{
				Destroy(glow);
			}
			else
			{
				tw.style = UITweener.Style.Once;
				tw.Play(false);
				Destroy(glow, 0.5f);
			}
			glow = null;
			// Back to the battle row's height (BattleManager's battlePos), not to the glow's 13.
			iTween.MoveTo(gameObject, iTween.Hash("y", myself ? -13.5f : 13.5f, "time", 0.5f, "islocal", true));
		}
	}
	
	//清空所有文字颜色到默认
	public void ClearLabelColor()
	{
		atkLabel.color = Color.white;
		dmgLabel.color = Color.white;
		skillLabel.color = Color.white;
		clanIcon.color = Color.white;
	}
	
	public int ClanSkillStatus
	{
		get {return clanStatus;}
		set {
			// The value is clamped to 0 to 2, so 5 becomes 2. Any status other than 0 switches the
			// icon to its "_gray" sprite.
			clanStatus = Mathf.Clamp(value, 0, 2);
			clanIcon.spriteName = "clan_" + data.clan + (clanStatus == 0 ? string.Empty : "_gray");
		}
	}
	
	//插入属性变化动画(同时牌组只能有一个增幅动画)
	public void AddAttackTween(int value, float time, float delay = 0)
	{
		// The bonus is added to addAtk at once, so FinalAttack already holds the new total while
		// the label is still counting. For example, with addAtk 2 and a value of 3, the tween runs
		// from 2 to 5 and the label goes from Attack+2 to Attack+5. A running ValueTo on the label
		// gets the new end value and extra time instead of a second tween.
		int from = addAtk;
		int to = addAtk + value;
		addAtk = to;
		
		iTween itw = atkLabel.GetComponent<iTween>();
		if(itw != null && itw.IsValueTo && itw.isRunning)
		{
			itw.ValueToVal = to;
			itw.time += time;
		}
		else
		{
			iTween.ValueTo(atkLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "onupdate", "OnAddAttack", "onupdatetarget", gameObject));
		}
	}
	
	void OnAddAttack(float val)
	{
		// A positive animated bonus gets the highlight colour; zero or less shows as white.
		if(val > 0)
		{
			atkLabel.color = new Color(0,201,252);
		}
		else
		{
			atkLabel.color = Color.white;
		}
		atkLabel.text = (Attack + (int)val).ToString();
	}
	
	//局内实时属性变化
	public void ShowAttackTween(int from, int to, float time, float delay = 0)
	{
		// Animates absolute numbers and leaves addAtk unchanged. A running tween on the label gets
		// both new ends and the extra time.
		iTween itw = atkLabel.GetComponent<iTween>();
		if(itw != null && itw.IsValueTo && itw.isRunning)
		{
			itw.ValueFromVal = from;
			itw.ValueToVal = to;
			itw.time += time;
		}
		else
		{
			iTween.ValueTo(atkLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "onupdate", "ShowAttack", "onupdatetarget", gameObject));
		}
	}
	
	void ShowAttack(float val)
	{
		atkLabel.text = ((int)val).ToString();
	}
	
	//插入属性变化动画(同时牌组只能有一个增幅动画)
	public void AddDamageTween(int value, float time, float delay = 0)
	{
		// Works the same way as AddAttackTween, for addDmg and the damage label.
		int from = addDmg;
		int to = addDmg + value;
		addDmg = to;
		
		iTween itw = dmgLabel.GetComponent<iTween>();
		if(itw != null && itw.IsValueTo && itw.isRunning)
		{
			itw.ValueToVal = to;
			itw.time += time;
		}
		else
		{
			iTween.ValueTo(dmgLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "onupdate", "OnAddDamage", "onupdatetarget", gameObject));
		}
	}
	
	void OnAddDamage(float val)
	{
		// Same colour rule as OnAddAttack, applied to the damage label.
		if(val > 0)
		{
			dmgLabel.color = new Color(0,201,252);
		}
		else
		{
			dmgLabel.color = Color.white;
		}
		dmgLabel.text = (Damage + (int)val).ToString();
	}
	
	//局内实时属性变化
	public void ShowDamageTween(int from, int to, float time, float delay = 0)
	{
		// Works the same way as ShowAttackTween, for the damage label.
		iTween itw = dmgLabel.GetComponent<iTween>();
		if(itw != null && itw.IsValueTo && itw.isRunning)
		{
			itw.ValueFromVal = from;
			itw.ValueToVal = to;
			itw.time += time;
		}
		else
		{
			iTween.ValueTo(dmgLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "onupdate", "ShowDamage", "onupdatetarget", gameObject));
		}
	}
	
	void ShowDamage(float val)
	{
		dmgLabel.text = ((int)val).ToString();
	}
	
	public Transform CacheTransform
	{
		get
		{
			// Caches the Transform on first use.
			if(mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}
	
	public ushort DBSN
	{
		get {return data.dbsn;}
	}
	
	public uint SN
	{
		get {return sn;}
	}
	
	public byte Clan
	{
		get {return data.clan;}
	}
	
	public int Level
	{
		get {return cardLv;}
	}
	
	public int StarLevel
	{
		get {return starLv;}
	}
	
	public int Attack
	{
		get {return attack;}
	}
	
	public int Damage
	{
		get {return damage;}
	}
	
	//返回力道增幅后的总力道
	public int FinalAttack
	{
		// The base value plus the bonus. For example, an attack of 100 with addAtk 20 gives 120.
		get {return Attack + addAtk;}
	}
	
	//返回洞察增幅后的总洞察
	public int FinalDamage
	{
		get {return Damage + addDmg;}
	}
	
	//总力道增幅值
	public int AddAttack
	{
		get {return addAtk;}
		// Replaces the bonus rather than adding to it. While a ValueTo runs on the label, only its
		// end value changes, and the tween keeps control of text and colour. Otherwise the colour
		// is red above zero, blue below and white at zero, and the text becomes FinalAttack.
		set 
		{
			addAtk = value;
			
			iTween itw = atkLabel.GetComponent<iTween>();
			if(itw != null && itw.IsValueTo && itw.isRunning)
			{
				itw.ValueToVal = addAtk;
				return; //正在播放属性变化动画
			}
			else if(addAtk > 0)
			{
				atkLabel.color = Color.red;
			}
			else if(addAtk < 0)
			{
				atkLabel.color = Color.blue;
			}
			else
			{
				atkLabel.color = Color.white;
			}
			atkLabel.text = FinalAttack.ToString();
		}
	}
	
	//总洞察增幅值
	public int AddDamage
	{
		get {return addDmg;}
		// Same rules as the AddAttack setter, for addDmg and the damage label.
		set 
		{
			addDmg = value;
			
			iTween itw = dmgLabel.GetComponent<iTween>();
			if(itw != null && itw.IsValueTo && itw.isRunning)
			{
				itw.ValueToVal = addDmg;
				return; //正在播放属性变化动画
			}
			
			addDmg = value;
			if(addDmg > 0)
			{
				dmgLabel.color = Color.red;
			}
			else if(addDmg < 0)
			{
				dmgLabel.color = Color.blue;
			}
			else
			{
				dmgLabel.color = Color.white;
			}
			dmgLabel.text = FinalDamage.ToString();
		}
	}
	
	public string SkillCode
	{
		get {return skillCode;}
	}
	
	public int SkillValue
	{
		get {return skillValue;}
	}
	
	public string ClanSkillCode
	{
		get {return clanSkillCode;}
	}
	
	public int ClanSkillValue
	{
		get {return clanSkillValue;}
	}
	
	public int Rare
	{
		get {return data.rare;}
	}
	
	//每点力道增幅
	public int AtkGrow
	{
		get {return data.atkGrow;}
	}
	
	//每点洞察增幅
	public int DmgGrow
	{
		get {return data.dmgGrow;}
	}
	
	public GameData.Card Data
	{
		get {return data;}
	}
	
	public bool IsNpc
	{
		get {return isNpc;}
	}
	
	//出战标记
	public bool FightFlag
	{
		// Reading the property also syncs the badge. It asks Access whether this SN is in the
		// fight line-up, adds the "card_fight" sprite once at the top right, or destroys the
		// sprite when the card is no longer in the line-up.
		get
		{
			bool inFight = Access.CheckCardFightFLag(sn);
			if(inFight)
			{
				if(fightFlag == null)
				{
					UISprite fightSprite = NGUITools.AddSprite(gameObject, rare.atlas, "card_fight");
					fightFlag = fightSprite.gameObject;
					fightFlag.name = "card_fight";
					fightSprite.cachedTransform.localPosition = new Vector3(60, 63, 0);
					fightSprite.depth = 2;
				}
			} 
			else if(fightFlag != null)
			{
				Destroy(fightFlag);
				fightFlag = null;
			}
			return inFight;
		}
	}
}
