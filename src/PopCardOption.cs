/*
 * A popup that shows one card enlarged, with its name, intro and action buttons. ShowNewCard and
 * ShowCard copy the card into the popup's own Card widget, load its role texture into a fresh
 * material and activate the popup. Each action stores the current window in Access.winRecord and
 * the card in Access.selectData, opens another window through MainHallManager and closes the
 * popup. Selling polls Access.optionFlag twice: once for the price and once for the sale. Close
 * resets everything and hides the popup, and a popup left disabled for 30 s destroys itself.
 */
using UnityEngine;
using System.Collections;

public class PopCardOption : MonoBehaviour
{
	public GameObject btnClose;
	public GameObject btnFight;
	public GameObject btnStren;
	public GameObject btnReskill;
	public GameObject btnSoul;
	public GameObject btnStar;
	public GameObject btnSell;
	public FrameParticle effect;
	public UILabel cardName;
	public WordEffect cardIntro;
	public Card card;
	/// <summary>
	/// Called with the sold card's SN after a successful sale. Clear sets it to null, so it has to
	/// be assigned again after each Close.
	/// </summary>
	public Callback<uint> markSellCard;
	
	MainHallManager manager;
	
	void Awake()
	{
		btnClose.GetComponent<MouseEventForward>().SetClick(Close);
		btnFight.GetComponent<MouseEventForward>().SetClick(ToFight);
		btnStren.GetComponent<MouseEventForward>().SetClick(ToStrength);
		btnReskill.GetComponent<MouseEventForward>().SetClick(ToReskill);
		btnStar.GetComponent<MouseEventForward>().SetClick(ToStar);		
		btnSoul.GetComponent<MouseEventForward>().SetClick(ToSoul);
		btnSell.GetComponent<MouseEventForward>().SetClick(GetCardPrice);
	}
	
	public void ShowNewCard(CardData data)
	{
		card.Init(data);
		// Removes the "+level" suffix, so "name+3" becomes "name".
		cardName.text = card.cardName.text.Split('+')[0];
		Color cardColor = GameData.GetRareColor(card.Rare);
		cardName.color = cardColor;
		cardIntro.Effect = WordEffect.EffectStyle.Fade;
		// Runs before the new material is made, so the previous material and its loaded texture
		// are destroyed rather than replaced.
		ClearMat();
		card.role.material = new Material(Shader.Find("Unlit/Transparent Colored"));
		card.role.material.mainTexture = GameData.LoadRole(data.dbsn);
		gameObject.SetActiveRecursively(true);
		
		cardIntro.Text = card.Data.intro;
		
		iTween.ColorFrom(cardName.gameObject, iTween.Hash("a", 0, "time", 0.5f));
		TweenAlpha.Begin(card.gameObject, 0.5f, 0, 1);
		// The particle frame is sized to the card widget's bounds and tinted with the rarity
		// colour.
		effect.Play(card.CacheTransform.localPosition, NGUIMath.CalculateRelativeWidgetBounds(card.CacheTransform).size, cardColor, 1f, false);
		btnFight.GetComponentInChildren<UILabel>().text = "出  战";
	}
	
	public void ShowCard(Card card)
	{
		this.card.Init(card);
		cardName.text = card.cardName.text.Split('+')[0];
		cardName.color = GameData.GetRareColor(card.Rare);
		cardIntro.Effect = WordEffect.EffectStyle.None;
		cardIntro.Text = card.Data.intro;
		ClearMat();
		this.card.role.material = new Material(Shader.Find("Unlit/Transparent Colored"));
		this.card.role.material.mainTexture = GameData.LoadRole(card.DBSN);
		gameObject.SetActiveRecursively(true);
		
		// A card with SN 0 gets every action button hidden.
		if(card.SN == 0)
		{
			DisableBtns();
		}
		else
		{
			// Inside WinGroup, the fight button replaces a card and stays enabled. Elsewhere, a
			// card already in the line-up has fight, sell and soul disabled. Sell is always
			// disabled inside WinGroup.
			btnFight.GetComponentInChildren<UILabel>().text = Manager.CurWinForm is WinGroup ? "替  换" : "出  战";
			btnFight.GetComponent<UIImageButton>().enabled = (Manager.CurWinForm is WinGroup || card.FightFlag == false);
			btnSell.GetComponent<UIImageButton>().enabled = (Manager.CurWinForm is WinGroup || card.FightFlag) == false;
			
			btnSoul.GetComponent<UIImageButton>().enabled = (card.FightFlag ? false : true);
		}
		effect.gameObject.SetActiveRecursively(false);
		
		// The tutorial steps point the guide at the matching button. Step 31 does so only at user
		// level 5.
		switch(GameData.User.tutorial)
		{
		case 16:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, btnFight.transform));
			break;
		case 20:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, btnStren.transform));
			break;
		case 31:
			if(Access.user.level == 5)
			{
				StartCoroutine(Tutorial.PlayTutorial(gameObject, btnReskill.transform));
			}
			break;
		}
	}
	
	public void Close()
	{
		Clear();
		gameObject.SetActiveRecursively(false);
	}
	
	void ClearMat()
	{
		if(card.role.material != null)
		{
			// The texture is destroyed only when its instance ID is negative. The material is
			// always destroyed.
			if(card.role.material.mainTexture != null && card.role.material.mainTexture.GetInstanceID() < 0)
			{
				Destroy(card.role.material.mainTexture);
			}
			Destroy(card.role.material);
		}
	}
	
	public void Clear()
	{
		// Resets the inner Card to the dbsn 0 record.
		card.Init(0);
		cardName.text = string.Empty;
		cardIntro.Clear();
		markSellCard = null;
		TweenAlpha twa = card.GetComponent<TweenAlpha>();
		if(twa != null)
		{
			Destroy(twa);
		}
		
		ClearMat();
	}
	
	public void DisableBtns()
	{
		btnFight.SetActiveRecursively(false);
		btnStren.SetActiveRecursively(false);
		btnReskill.SetActiveRecursively(false);
		btnStar.SetActiveRecursively(false);
		btnSoul.SetActiveRecursively(false);
		btnSell.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Inside WinGroup, the shown card replaces one in the group directly. Otherwise the current
	/// window and the card are saved, and WinGroup is opened.
	/// </summary>
	void ToFight()
	{
		if(Manager.CurWinForm is WinGroup)
		{
			(Manager.CurWinForm as WinGroup).ReplaceCard(card.SN);
		}
		else
		{
			Access.winRecord = Manager.CurWinForm.FormStyle;
			Access.winRecordValue = Manager.CurWinForm.InitValue;
			SaveCardData();
			Manager.ShowWinForm(WinFormStyle.WinGroup, 125);
		}
		Close();
	}
	
	void ToStrength()
	{
		Access.winRecord = Manager.CurWinForm.FormStyle;
		Access.winRecordValue = Manager.CurWinForm.InitValue;
		SaveCardData();
		// The init value's sign depends on whether the card has an SN (1 or -1 here, 2 or -2 for
		// reskill).
		Manager.ShowWinForm(WinFormStyle.WinStrengthen, card.SN == 0 ? 1 : -1);
		Close();
	}
	
	void ToReskill()
	{
		Access.winRecord = Manager.CurWinForm.FormStyle;
		Access.winRecordValue = Manager.CurWinForm.InitValue;
		SaveCardData();
		Manager.ShowWinForm(WinFormStyle.WinStrengthen, card.SN == 0 ? 2 : -2);
		Close();
	}
	
	void ToStar()
	{
		Access.winRecord = Manager.CurWinForm.FormStyle;
		Access.winRecordValue = Manager.CurWinForm.InitValue;
		SaveCardData();
		Manager.ShowWinForm(WinFormStyle.WinUpStar, 127);
		Close();
	}
	
	void ToSoul()
	{
		Access.winRecord = Manager.CurWinForm.FormStyle;
		Access.winRecordValue = Manager.CurWinForm.InitValue;
		SaveCardData();
		Manager.ShowWinForm(WinFormStyle.WinUpSoul, 127);
		Close();
	}
	
	void GetCardPrice()
	{
		// Ignores cards with SN 0. StopAllCoroutines ensures only one request loop runs.
		if(card.SN == 0)
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(OnGetPrice());
	}
	
	/// <summary>
	/// Resets Access.optionFlag before asking for the price, then waits for it to become non-zero.
	/// A positive flag opens a confirmation box with SellCard as the callback.
	/// </summary>
	IEnumerator OnGetPrice()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		float timeout = 0;
		Access.optionFlag = 0;
		Client.SellCard(card.SN, "get");
		while(Access.optionFlag == 0)
		{
			// Counts polls, not elapsed time: it gives up after about 300 waits of 0.1 s.
			timeout += 0.1f;
			if(timeout > 30)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if(Access.optionFlag > 0)
		{
			Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "当前战灵可回收铜币" + Access.sellCardResult.price + "，您确定出售吗？", SystemBoxStyle.Choose, SellCard);
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void SellCard(bool confirmed)
	{
		if(confirmed == false)
		{
			return;
		}
		StopAllCoroutines();
		StartCoroutine(OnSellCard());
	}
	
	/// <summary>
	/// Uses the same polling as OnGetPrice. On success, it adds the price to the local copper
	/// count, reports the SN through markSellCard and closes the popup.
	/// </summary>
	IEnumerator OnSellCard()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		float timeout = 0;
		Access.optionFlag = 0;
		print(card.SN);
		Client.SellCard(card.SN, "sell");
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		if(Access.optionFlag > 0)
		{
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "回收战灵成功，您获得了" + Access.sellCardResult.price + "铜币。");
			Access.user.copper += Access.sellCardResult.price;
			if(markSellCard != null)
			{
				markSellCard(card.SN);
			}
			Close();
		}
	}
	
	/// <summary>
	/// Writes a new CardData, so the next window can rebuild the card with Card.Init(CardData).
	/// </summary>
	void SaveCardData()
	{
		Access.selectData = new CardData();
		Access.selectData.sn = card.SN;
		Access.selectData.dbsn = card.DBSN;
		Access.selectData.attack = card.Attack;
		Access.selectData.damage = card.Damage;
		Access.selectData.level = card.Level;
		Access.selectData.starLv = card.StarLevel;
		Access.selectData.skillValue = card.SkillValue;
	}
	
	/// <summary>
	/// Schedules DestroySelf for 30 s later. OnEnable cancels it, so reopening the popup within
	/// that time reuses it.
	/// </summary>
	void OnDisable()
	{
		Invoke("DestroySelf", 30);
	}
	
	void OnEnable()
	{
		// When effects are turned off, the particle object is hidden on every enable.
		if(Access.effect == false)
		{
			effect.gameObject.SetActiveRecursively(false);
		}
		CancelInvoke("DestroySelf");
	}
	
	void DestroySelf()
	{
		Destroy(gameObject);
	}
	
	public MainHallManager Manager
	{
		get
		{
			// Looked up once with FindObjectOfType, and looked up again only while the field is
			// null.
			if(manager == null)
			{
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager;
		}
	}
}
