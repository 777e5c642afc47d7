/*
 * Shows a paged list of the player's cards next to either a strengthen panel or a skill-refresh
 * panel. Initialization clears state through Dispose and starts OnPage. OnPage asks the server for
 * a page of cards, polls Access.optionFlag until a reply sets it, appends the cards to cardData
 * and has ApplyCards lay out two rows of eight ItemCards with one packed portrait atlas per row.
 * The absolute value of initValue selects the panel (2 for the skill view, anything else for
 * strengthen), and its sign is carried through every view change. The upgrade, skill-refresh and
 * skill-replace coroutines use the same reset-and-poll pattern, edit curData and write it back
 * into cardData through SetData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinStrengthen : WinForm
{
	public GameObject prefabItemCard = null;
	public GameObject prefabStrength = null;
	public GameObject prefabSkill = null;
	public Texture2D[] backPic;
	public UITexture background;
	public MouseEventForward btnStren,btnSkill,btnHelp;
	public Transform cardTrans;
	
	private StrengthenPage strengthen = null;
	private RefreshSkillPage refreshSkill = null;
	/// <summary>
	/// The card being worked on; an sn of 0 means nothing is selected.
	/// </summary>
	private CardData curData = new CardData();
	private List<CardData> cardData = null;
	/// <summary>
	/// Two visible pages of eight cards each: row 0 holds page curPage and row 1 holds page curPage
	/// + 1.
	/// </summary>
	private ItemCard[,] cards = null;
	/// <summary>
	/// Portrait textures cached by DBSN, so a card that scrolls back into view does not reload its
	/// portrait.
	/// </summary>
	private Dictionary<ushort,Texture2D> roles = null;
	/// <summary>
	/// One material per card row, each holding that row's packed atlas; it moves with its row when
	/// pages shift.
	/// </summary>
	private Material[] mergeMat = null;
	/// <summary>
	/// The last server page fetched. A reply with fewer than 16 cards sets dataEnd, so a further
	/// page is only requested after a full reply.
	/// </summary>
	private int serverPage = 0; 
	private int curPage = 0;
	/// <summary>
	/// Set to -1, 0 or +1 before ApplyCards to shift the rows back, build in place, or shift them
	/// forward.
	/// </summary>
	private int pageDirection = 0;
	private bool dataEnd = false;
	private bool isLoading = false;
	private bool isInit = true;
	
	public MainHallManager Manager { get { if(manager == null || !(manager is MainHallManager)) manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager; return manager as MainHallManager; } }
	/// <summary>
	/// Finds the ItemCard whose SN matches curData by scanning both rows; it returns null when the
	/// card is not on screen.
	/// </summary>
	private ItemCard CurCard
	{
		get
		{
			if(cards != null && curData.sn > 0 && cards.Length > 0)
			{
				ItemCard card;
				foreach(ItemCard item in cards)
				{
					card = item;
					if(card != null && card.SN == curData.sn) return card;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Counts 8-card pages, rounded up; for example, 17 cards give ceil(2.125) = 3.
	/// </summary>
	public int TotalPage { get { return cardData == null ? 0 : Mathf.CeilToInt(cardData.Count / 8f); } }
	
	void Start()
	{
		btnStren.SetClick(ClickView,1); btnSkill.SetClick(ClickView,2); btnHelp.SetClick(Help);
	}
	
	public override void Initialization(int value)
	{
		// Dispose tears down any previous cards, panels and textures before the new load starts.
		CancelInvoke("DestroySelf");
		Dispose();
		isInit = true;
		initValue = value;
		roles = new Dictionary<ushort, Texture2D>();
		mergeMat = new Material[2];
		cardData = new List<CardData>();
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		// The load coroutine runs on the manager, not on this component.
		Manager.StartCoroutine(OnPage(1));
	}
	
	private void OnDragPage(float f)
	{
		// Drags are ignored while a server page is loading, so pages cannot shift under a pending
		// append.
		if(isLoading) return;
		pageDirection = 0;
		if(f > 0)
		{
			if(curPage > 0)
			{
				pageDirection = -1;
				ApplyCards();
			}
		}
		else if(f < 0)
		{
			// curPage + 2 is the first page that has no row yet. With curPage 0 and TotalPage 3,
			// page 2 exists, so the rows shift locally. With TotalPage 2, another server page is
			// fetched, and the pageDirection of 1 set here makes the ApplyCards call after that
			// load do the shift.
			int nextPage = curPage + 2;
			if(nextPage < TotalPage)
			{
				pageDirection = 1;
				ApplyCards();
			}
			else if(!dataEnd)
			{
				pageDirection = 1;
				Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "更多信息...");
				Manager.StartCoroutine(OnPage(cardData == null ? 1 : serverPage + 1));
			}
		}
	}
	
	private IEnumerator OnPage(int page)
	{
		isLoading = true;
		float timeout = 0;
		// The server reply sets optionFlag: 0 means still waiting and a positive value means
		// success.
		Access.optionFlag = 0;
		Client.GetCards(0, page, string.Empty);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			// After about 30 s of 0.1 s waits, the load gives up. If the window never opened, it
			// destroys itself and re-shows the manager's current form.
			if(timeout > 30)
			{
				if(!Active)
				{
					DestroySelf();
					Manager.ChangeCurWinForm(Manager.CurWinForm);
				}
				isLoading = false;
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		serverPage = page;
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		if(Access.optionFlag > 0 && Access.cardPage.count > 0)
		{
			for(int i = 0; i < Access.cardPage.count; i++)
			{
				// When the window was opened with a preselected card (negative initValue), that
				// card's entry is taken from curData instead of being rebuilt from the server
				// fields.
				if(initValue < 0 && curData.sn > 0 && curData.sn == Access.cardPage.cardSN[i]) cardData.Add(curData);
				else
				{
					CardData data = new CardData();
					data.sn 			= Access.cardPage.cardSN[i];
					data.dbsn         	= Access.cardPage.cardDB[i];
					data.attack			= Access.cardPage.attack[i];
					data.damage         = Access.cardPage.damage[i];	
					data.level 			= Access.cardPage.cardLv[i];
					data.starLv			= Access.cardPage.starLv[i];
					data.skillValue     = Access.cardPage.skillValue[i];
					cardData.Add(data);
				}
			}
			if(Access.cardPage.count < 16)
			{
				dataEnd = true;
			}
			// Called with pageDirection 0 on the first load and with 1 after a drag requested more
			// data.
			ApplyCards();
		}
		else dataEnd = true;
		isLoading = false;
		if(isInit)
		{
			// Only the first load picks the selection: the preselected card if there is one,
			// otherwise the first card in the list. It then builds the panel and enters the
			// window.
			if(initValue < 0 && Access.selectData.sn != 0) curData = Access.selectData;
			else if(cardData.Count > 0) curData = cardData[0];
			ItemCard curCard = CurCard;
			if(curCard != null) curCard.Selected = true;
			ChangeView(initValue);
			Enter();
			isInit = false;
		}
	}
	
	private void ApplyCards()
	{
		if(cardData == null || cardData.Count == 0) return;
		if(cards == null) cards = new ItemCard[2,8];
		curPage += pageDirection;
		//模型移动
		UIDraggablePanel panel = cardTrans.GetComponent<UIDraggablePanel>();
		int destoryNum = 0;
		if(pageDirection > 0)
		{
			// Forward shift: row 0 is destroyed and row 1 moves up with its material. destoryNum
			// counts the destroyed cards so the scroll offset can be corrected below.
			for(int i = 0; i < 8; i++)
			{
				if(cards[0,i] != null) { cards[0,i].transform.parent = null; Destroy(cards[0,i].gameObject); destoryNum++; }
				cards[0,i] = cards[1,i]; cards[1,i] = null;
				if(cards[0,i] != null) cards[0,i].gameObject.name = "card_0_" + i;
			}
			if(mergeMat[0] != null)
			{
				if(mergeMat[0].mainTexture != null) Destroy(mergeMat[0].mainTexture);
				Destroy(mergeMat[0]);
			}
			mergeMat[0] = mergeMat[1];
		}
		else if(pageDirection < 0)
		{
			// Backward shift: row 1 is destroyed and row 0 moves down. Here destoryNum counts the
			// cards that moved.
			for(int i = 0; i < 8; i++)
			{
				if(cards[1,i] != null) { cards[1,i].transform.parent = null; Destroy(cards[1,i].gameObject); }
				cards[1,i] = cards[0,i]; cards[0,i] = null;
				if(cards[1,i] != null) { cards[1,i].gameObject.name = "card_1_" + i; destoryNum++; }
			}
			if(mergeMat[1] != null)
			{
				if(mergeMat[1].mainTexture != null) Destroy(mergeMat[1].mainTexture);
				Destroy(mergeMat[1]);
			}
			mergeMat[1] = mergeMat[0];
		}
		//加载卡牌
		int cardCount = cardData.Count;
		for(int i = 0; i < 2; i++)
		{
			// Row i shows the data starting at (i + curPage) * 8; with curPage 1, row 0 holds
			// indices 8–15 and row 1 holds 16–23.
			int firstData = (i + curPage) * 8;
			if(firstData >= cardCount) break;
			Texture2D[] tex = new Texture2D[8];
			bool isNew = false;
			for(int j = 0; j < 8; j++)
			{
				int cardIndex = firstData + j;
				if(cardIndex >= cardCount) break;
				ItemCard card = cards[i,j];
				// Cards already in place, such as a row that just shifted, are kept; only empty
				// slots are built.
				if(card != null) continue;
				GameObject obj = Instantiate(prefabItemCard) as GameObject;
				obj.name = "card_" + i + "_" + j;
				obj.AddComponent<UIDragPanelContents>().draggablePanel = panel;
				Transform trans = obj.transform;
				trans.parent = cardTrans;
				trans.localScale = Vector3.one;
				trans.localPosition = Vector3.zero;
				card = obj.GetComponent<ItemCard>();
				card.Init(cardData[cardIndex]);
				card.onClick = ClickCard;
				if(card.SN == curData.sn) card.Selected = true;
				roles.TryGetValue(card.DBSN,out tex[j]);
				if(tex[j] == null)
				{
					tex[j] = GameData.LoadRoleLite(card.DBSN,true,false);
					roles.Remove(card.DBSN);
					roles.Add(card.DBSN,tex[j]);
				}
				isNew = true;
				cards[i,j] = card;
			}
			// PackTextures resizes the atlas to fit the row's portraits and returns one UV rect
			// per input, matched to the card slot by index j.
			if(isNew)
			{
				Texture2D nullTex = new Texture2D(256,256,TextureFormat.ARGB32,false);
				Rect[] rect = nullTex.PackTextures(tex,1);
				nullTex.wrapMode = TextureWrapMode.Clamp;
				nullTex.filterMode = FilterMode.Trilinear;
				nullTex.anisoLevel = 4;
				mergeMat[i] = new Material(Shader.Find("Unlit/Transparent Colored"));
				mergeMat[i].mainTexture = nullTex;
				for(int j = 0; j < 8; j++)
				{
					int cardIndex = firstData + j;
					if(cardIndex >= cardCount) break;
					ItemCard card = cards[i,j];
					// Only cards without a material are pointed at the new atlas, so shifted cards
					// keep their old row material.
					if(card == null || card.role.material != null) continue;
					card.role.material = mergeMat[i];
					card.role.uvRect = rect[j];
				}
			}
		}
		//重新排序,归位
		UIGrid grid = cardTrans.GetComponent<UIGrid>();
		grid.Reposition();
		if(destoryNum != 0)
		{
			SpringPanel spring = panel.GetComponent<SpringPanel>();
			if(spring != null) Destroy(spring);
			// Moves the panel back by the rows that left. For example, with pageDirection 1, 8
			// cards and a cellHeight of 100, it moves by -800, so the visible cards stay put. Any
			// running SpringPanel is removed first so it cannot undo the move.
			panel.MoveRelative(new Vector3(0, -(pageDirection * destoryNum * grid.cellHeight), 0));
		}
		if(pageDirection == 0) panel.ConstraintTop(true); //强制回顶
		if(!Active) cardTrans.gameObject.SetActiveRecursively(false);
	}
	
	private void ChangeView(int view)
	{
		// Any panel other than the requested one is hidden. The switch falls to the strengthen
		// panel for every value except 2 and -2.
		int changeView = Mathf.Abs(view);
		if(strengthen != null && changeView != 1) strengthen.gameObject.SetActiveRecursively(false);
		if(refreshSkill != null && changeView != 2) refreshSkill.gameObject.SetActiveRecursively(false);
		switch(view)
		{
		default:
			background.mainTexture = backPic[0];
			if(strengthen == null)
			{
				GameObject obj = NGUITools.AddChild(gameObject,prefabStrength,string.Empty);
				obj.name = "strengthen";
				strengthen = obj.GetComponent<StrengthenPage>();
				strengthen.btnStrengthen.GetComponent<MouseEventForward>().SetClick(ClickStrengthen);
				if(!Active) strengthen.gameObject.SetActiveRecursively(false);
			}
			else if(!strengthen.gameObject.active) strengthen.gameObject.SetActiveRecursively(true);
			strengthen.ApplyCard(curData);
			break;
		case -2: case 2:
			background.mainTexture = backPic[1];
			if(refreshSkill == null)
			{
				GameObject obj = NGUITools.AddChild(gameObject,prefabSkill,string.Empty);
				obj.name = "refreshSkill";
				obj.transform.localPosition = new Vector3(111, 34, 0);
				refreshSkill = obj.GetComponent<RefreshSkillPage>();
				refreshSkill.btnRfresh.GetComponent<MouseEventForward>().SetClick(ClickRefreshSkill);
				refreshSkill.btnRplace.GetComponent<MouseEventForward>().SetClick(ClickReplaceSkill);
				if(!Active) refreshSkill.gameObject.SetActiveRecursively(false);
			}
			else if(!refreshSkill.gameObject.active) refreshSkill.gameObject.SetActiveRecursively(true);
			refreshSkill.ApplyCard(curData);
			break;
		}
		// Stores the view with its sign, which later ClickView, Help, Return and ClickCard calls
		// read.
		initValue = view;
	}
	
	protected override IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);
		// Certain tutorial steps point at a button on the panel just shown once the window is
		// current.
		switch(GameData.User.tutorial)
		{
		case 21:
			StartCoroutine(Tutorial.PlayTutorial(gameObject,new Transform[]{strengthen.btnStrengthen.transform, GameData.GetTutorialNpc("npc")})); break;
		case 32:
			if(Access.user.level == 5)
			{
				Access.mShowCardSkill = false;
				StartCoroutine(Tutorial.PlayTutorial(gameObject,new Transform[]{refreshSkill.btnRfresh.transform}));
			}
			break;
		}
	}
	
	public override void Dispose()
	{
		curData = new CardData();
		isLoading = false;
		initValue = 0;
		serverPage = 0;
		curPage = 0;
		dataEnd = false;
		pageDirection = 0;
		if(strengthen != null) Destroy(strengthen.gameObject);
		if(refreshSkill != null) Destroy(refreshSkill.gameObject);
		if(cardData != null) { cardData.Clear(); cardData = null; }
		if(cards != null)
		{
			// The cards are detached from the grid before they are destroyed, so the grid no
			// longer lists them.
			cardTrans.DetachChildren();
			ItemCard card;
			foreach(ItemCard item in cards)
			{
				card = item;
				if(card != null) Destroy(card.gameObject);
			}
			cards = null;
		}
		if(roles != null) { roles.Clear(); roles = null; }
		if(mergeMat != null) 
		{
			foreach(Material mat in mergeMat) 
			{
				if(mat != null) 
				{
					if(mat.mainTexture != null) Destroy(mat.mainTexture);
					Destroy(mat); 
				}
			}
			mergeMat = null;
		}
	}
	
	private void ClickStrengthen()
	{
		if(curData.sn > 0) StartCoroutine(OnStrengthen());
	}
	
	private IEnumerator OnStrengthen()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后..."); 
		float timeout = 0;
		Access.optionFlag = 0;
		Client.UpgradeCard(curData.sn);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30) yield break;
			yield return new WaitForSeconds(0.1f);
		}
		if(Access.optionFlag > 0)
		{
			// Status 0 is success and 1 is failure; both refresh the card's level and the panel.
			// Status 2 means the upgrade is on cooldown.
			if(Access.upCardResult.status == 0 || Access.upCardResult.status == 1)
			{
				if(Access.upCardResult.status == 0)
				{
					Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]强化成功！[-]");
					// On success, the level and stats are grown locally using the card
					// definition's growth values, not reloaded from the server.
					curData.level += 1;
					GameData.Card data = GameData.GetCard(curData.dbsn);
					curData.attack += data.atkGrow;
					curData.damage += data.dmgGrow;
					SetData(curData);
					strengthen.particle.startColor = GameData.GetRareColor(strengthen.card.Rare);
					if(Access.effect) strengthen.particle.Play();
				}
				else if(Access.upCardResult.status == 1) Messenger.Broadcast<string>(MessageType.TipTool, "[FF0000]强化失败！[-]");
				ItemCard card = CurCard;
				// The on-screen card takes the level reported by the server.
				if(card != null) card.Level = Access.upCardResult.cardLv;
				if(strengthen != null) strengthen.ApplyCard(curData);
			}
			if(Access.upCardResult.status == 2) 
			{
				Messenger.Broadcast<string>(MessageType.TipTool, "[FF0000]强化冷却中！[-]");
				if(strengthen != null) strengthen.SendMessage("ClickColdTime");
			}
			if(strengthen != null)	strengthen.StrengthenDoneCheck(Access.upCardResult);
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void ClickRefreshSkill()
	{
		if(curData.sn > 0 && !refreshSkill.IsAnim) StartCoroutine(OnRefreshSkill());
	}
	
	private IEnumerator OnRefreshSkill()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后..."); 
		float timeout = 0;
		Access.optionFlag = 0;
		Client.ReSkillCard(curData.sn);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30) yield break;
			yield return new WaitForSeconds(0.1f);
		}
		if(Access.optionFlag > 0)
		{
			// reserve_1 and reserve_0 hold the refreshed skill as a pending result until it is
			// saved by the replace action.
			curData.reserve_1 = Access.reSkillResult.skillRare;
			curData.reserve_0 = Access.reSkillResult.skillValue;
			SetData(curData);
			if(refreshSkill != null) refreshSkill.ReSkillDone(curData);
			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]洗练成功！[-]");
		}
		else if(Access.error.errCode == 13)
		{
			// Error code 13 opens a dialog; choosing the first button opens the gold purchase for
			// the refresh item, and a successful buy adds the bought amount to the panel's count.
			Messenger.Broadcast<string,string,Callback<string>>(MessageType.SystemBoxEnter, Access.error.content, "购买|取消" , input =>
			                                                    {
				if(input == "购买")
				{
					if(refreshSkill != null) 
					Manager.BuyOption.Init(refreshSkill.PropsSN, "gold", delegate(bool success, string type, int sn)
					{
						if(success)
						{
							refreshSkill.PropsNum += Access.buyResult.goodsNum;
						}
					});
				}
			});
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void ClickReplaceSkill()
	{
		if(curData.sn > 0 && !refreshSkill.IsAnim) StartCoroutine(OnReplaceSkill());
	}
	
	private IEnumerator OnReplaceSkill()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后..."); 
		float timeout = 0;
		Access.optionFlag = 0;
		Client.SaveCardSkill(curData.sn);
		while(Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if(timeout > 30) yield break;
			yield return new WaitForSeconds(0.1f);
		}
		if(Access.optionFlag > 0)
		{
			// Saving copies the pending skill value into the card and clears the pending fields.
			curData.skillValue = curData.reserve_0;
			curData.reserve_1 = 0;
			curData.reserve_0 = 0;
			SetData(curData);
			refreshSkill.ApplyCard(curData);
			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]替换成功！[-]");
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void ClickCard(ItemCard card)
	{
		// In the skill view, card switching is blocked while the panel animation runs.
		if(Mathf.Abs(initValue) == 2 && refreshSkill.IsAnim) return;
		if(card.SN == curData.sn) return;
		ItemCard oldCard = CurCard;
		if(oldCard != null) oldCard.Selected = false;
		curData = GetData(card.SN);
		card.Selected = true;
		ChangeView(initValue);
	}
	
	private void ClickView(MouseEventForward mef)
	{
		int value = (int)mef.Param;
		if(value == Mathf.Abs(initValue)) return;
		// The new view keeps the current sign of initValue.
		ChangeView(value * (initValue > 0 ? 1 : -1));
	}
	
	void Help()
	{
		if(Mathf.Abs(initValue) == 2) Manager.Help.Enter("5|1");
		else Manager.Help.Enter("5|0");
	}
		
	private void Return()
	{
		// A window opened with a negative initValue returns to the recorded window when one
		// exists; otherwise it goes home.
		if(initValue < 0 && Access.winRecord != WinFormStyle.Non) Manager.ShowRecordWin();
		else Manager.ToHome();
	}
	
	private void Home()
	{
		Manager.ToHome();
	}
	
	/// <summary>
	/// Returns an empty CardData (sn 0) when the sn is not in the list.
	/// </summary>
	private CardData GetData(uint sn)
	{
		if(cardData != null && sn > 0 && cardData.Count > 0)
		{
			foreach(CardData data in cardData)
			{
				if(data.sn == sn) return data;
			}
		}
		return new CardData();
	}
	
	/// <summary>
	/// Every list entry with a matching sn is replaced by the given data.
	/// </summary>
	private void SetData(CardData data)
	{
		if(cardData != null && data.sn > 0 && cardData.Count > 0)
		{
			for(int i = 0; i < cardData.Count; i++)
			{
				if(cardData[i].sn == data.sn) cardData[i] = data;
			}
		}
	}
}
