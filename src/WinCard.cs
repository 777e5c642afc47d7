/*
 * Loads the player's cards from the server in pages of up to 16 per clan and shows them through a
 * sliding window of two 8-card pages. Initialization resets everything and starts OnPage for clan
 * 0, page 1. OnPage polls Access.optionFlag and appends the results to cardData; once a real
 * clan's data runs out, it also appends that clan's unowned cards. ApplyCards shifts the 2×8 cards
 * array by pageDirection, creates the missing cards, packs their role images into one atlas
 * material per page and scrolls the panel; it is driven by OnDragPage, OnPage and MarkSellCard.
 * Clicking a card either passes it to the group window in add-member mode or opens the sell
 * dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinCard : WinForm {
	public GameObject prefabCard;
	public GameObject prefabClan;

	public Transform clanTran;

	public UIDraggablePanel cardPanel;
	public UIGrid cardGrid;

	/// <summary>
	/// [p, c] is slot c of page p, where page 0 is curPage and page 1 is curPage + 1.
	/// </summary>
	private Card[,] cards;
	private GameObject[] clans;

	private List<CardData> cardData;
	/// <summary>
	/// Role images cached by DBSN; unowned cards cache a grayscale copy.
	/// </summary>
	private Dictionary<ushort, Texture2D> roles;
	/// <summary>
	/// Atlas material for each of the two pages, with the same indexing as the first dimension of
	/// cards.
	/// </summary>
	private Material[] mergeMat;

	private int serverPage;				// 当前请求的战灵列表页
	private byte curClan;				// 当前分系
	private int curPage;				// 当前页
	/// <summary>
	/// -1 back, 0 none, 1 forward; ApplyCards adds it to curPage.
	/// </summary>
	private int pageDirection;			// 卡片移动方向
	/// <summary>
	/// Set when a response holds fewer than 16 cards or fails.
	/// </summary>
	private bool dataEnd;
	private bool isLoading;

	public WinCard () : base() {
	}

	#region IManager
	// 战灵分系默认为0读当前战灵列表，参数可为0-7
	public override void Initialization(int value) {
		// Cancels a pending DestroySelf so a window that is shown again is not destroyed.
		CancelInvoke("DestroySelf");
		Dispose();
		roles = new Dictionary<ushort, Texture2D>();
		mergeMat = new Material[2];
		initValue = value;

		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		Manager.StartCoroutine(OnPage(0, 1));
	}

	// 拖动翻页
	private void OnDragPage(float f) {
		if (isLoading) return;

		// f > 0 pages back and f < 0 pages forward. Forward uses loaded data only if a page exists
		// past both shown pages: with 24 cards TotalPage is 3, so at curPage 0 the check 2 < 3
		// passes, and at curPage 1 it fetches the next server page instead. pageDirection stays 1
		// so the fetch's ApplyCards advances.
		pageDirection = 0;
		if (f > 0f) {
			if (curPage > 0) {
				pageDirection = -1;
				ApplyCards();
			}
		} else if (f < 0f) {
			if (curPage + 2 < TotalPage) {
				pageDirection = 1;
				ApplyCards();
			} else if (!dataEnd) {
				pageDirection = 1;

				Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "更多信息...");
				Manager.StartCoroutine(OnPage(curClan, serverPage + 1));
			}
		}
	}

	// 请求战灵
	private IEnumerator OnPage(byte clan, int page) {
		isLoading = true;

		float timeout = 0f;
		Access.optionFlag = 0;
		Client.GetCards(clan, page, string.Empty);
		// Polls every 0.1s; after about 300 polls (30s) it gives up and clears isLoading.
		while (Access.optionFlag == 0) {
			timeout += 0.1f;
			if (timeout > 30f) {
				if (!Active) DestroySelf();
				isLoading = false;
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}

		// A clan switch drops the old cards and moves the highlighted tab.
		if (curClan != clan) {
			DisposeCard();
			clans[curClan].GetComponentInChildren<UISprite>().spriteName = "bg_item";
			clans[clan].GetComponentInChildren<UISprite>().spriteName = "bg_item_select";
			curClan = clan;
		}

		serverPage = page;
		if (cardData == null) cardData = new List<CardData>();
		if (Access.optionFlag > 0 && Access.cardPage.count > 0) {
			for (int i = 0; i < Access.cardPage.count; i++) {
				CardData item = new CardData();
				item.sn = Access.cardPage.cardSN[i];
				item.dbsn = Access.cardPage.cardDB[i];
				item.attack = Access.cardPage.attack[i];
				item.damage = Access.cardPage.damage[i];
				item.level = Access.cardPage.cardLv[i];
				item.starLv = Access.cardPage.starLv[i];
				item.skillValue = Access.cardPage.skillValue[i];
				cardData.Add(item);
			}

			// A full page of 16 does not mark the end; only a shorter page does.
			if (Access.cardPage.count < 16) {
				dataEnd = true;
				if (curClan > 0) FilledData();
			}
			ApplyCards();
		} else {
			// 服务器返回错误
			dataEnd = true;
			// On a server error the cards are only reapplied if filler entries were added.
			if (curClan > 0 && FilledData () > 0) ApplyCards ();
		}

		Messenger.Broadcast(MessageType.AppStatusBarExit);
		// The first load builds the clan tabs and shows the window.
		if (clans == null) {
			ApplyClans();
			Enter();
		}

		isLoading = false;
	}

	// 显示未拥有战灵
	private int FilledData() {
		// Adds nothing until all owned cards of a real clan are loaded.
		if (!dataEnd || curClan == 0) {
			return 0;
		}

		GameData.Card[] cards = GameData.GetCards(curClan);
		List<ushort> fDb = new List<ushort>();
		foreach (GameData.Card c in cards) {
			bool has = false;
			foreach (CardData cd in cardData) {
				if (c.dbsn == cd.dbsn) {
					has = true;
					break;
				}
			}
			// Matches by dbsn; filler entries keep sn 0, which the rest of the class treats as
			// unowned.
			if (!has) fDb.Add(c.dbsn);
		}

		foreach (ushort db in fDb) {
			CardData cd = new CardData();
			cd.dbsn = db;
			cardData.Add(cd);
		}

		return fDb.Count;
	}

	// 应用分系
	private void ApplyClans() {
		UIDraggablePanel uip = clanTran.GetComponent<UIDraggablePanel>();
		// Tab 0 is the owned list and tabs 1 to ClanCount are the clans; clan names get spaces
		// inserted after their first character.
		int N = GameData.ClanCount + 1;
		clans = new GameObject[N];
		for (int i = 0; i < N; i++) {
			GameObject obj = Instantiate(prefabClan) as GameObject;
			obj.name = "clan_" + i;
			Transform objTran = obj.transform;
			objTran.parent = clanTran;
			objTran.localScale = Vector3.one;
			objTran.localPosition = Vector3.zero;

			obj.GetComponent<UIDragPanelContents>().draggablePanel = uip;
			obj.GetComponent<MouseEventForward>().SetClick(ClickClan, i);
			obj.GetComponentInChildren<UILabel>().text = i == 0 ? "已   有" : GameData.GetClan((byte)i).name.Insert(1, "   ");
			clans[i] = obj;
		}

		clans[curClan].GetComponentInChildren<UISprite>().spriteName = "bg_item_select";
		clanTran.GetComponent<UIGrid>().Reposition();
		uip.ConstraintTop(true);

		if (!Active) clanTran.gameObject.SetActiveRecursively(false);
	}

	// 应用卡片 < 2 page
	private void ApplyCards() {
		if (cardData == null || cardData.Count == 0) return;
		if (cards == null) cards = new Card[2, 8];

		curPage += pageDirection;
		int sameCount = 0;

		// 上下翻页 删除未使用卡片数据
		if (pageDirection > 0) {
			for (int i = 0; i < 8; i++) {
				if (cards[0, i] != null) {
					cards[0, i].transform.parent = null;
					Destroy(cards[0, i].gameObject);
					sameCount++;
				}

				cards[0, i] = cards[1, i];
				cards[1, i] = null;
				if (cards[0, i] != null) {
					cards[0, i].gameObject.name = "card_0_" + i;
				}
			}

			if (mergeMat[0] != null) {
				if (mergeMat[0].mainTexture != null) {
					Destroy(mergeMat[0].mainTexture);
				}
				Destroy(mergeMat[0]);
			}
			
			mergeMat[0] = mergeMat[1];
		} else if (pageDirection < 0) {
			for (int i = 0; i < 8; i++) {
				if (cards[1, i] != null) {
					cards[1, i].transform.parent = null;
					Destroy(cards[1, i].gameObject);
				}
				
				cards[1, i] = cards[0, i];
				cards[0, i] = null;
				if (cards[1, i] != null) {
					cards[1, i].gameObject.name = "card_1_" + i;
					sameCount++;
				}
			}

			if (mergeMat[1] != null) {
				if (mergeMat[1].mainTexture != null) {
					Destroy(mergeMat[1].mainTexture);
				}
				Destroy(mergeMat[1]);
			}

			mergeMat[1] = mergeMat[0];
		}

		// Turns the card count into rows of four: 8 cards give 2 rows and 5 give 2.
		sameCount = Mathf.CeilToInt((float) sameCount / 4);

		// 读取卡片数据、包拼贴图
		int count = cardData.Count;
		for (int p = 0; p < 2; p++) {
			// First data index of the page: at curPage 2, page p = 1 starts at 24.
			int start = (p + curPage) * 8;
			if (start >= count) break;

			Texture2D[] texs = new Texture2D[8];
			bool isFound = false;
			for (int c = 0; c < 8; c++) {
				int index = start + c;
				if (index >= count) break;

				Card card = cards[p, c];
				// Slots already filled by the shift are kept as they are.
				if (card != null) continue;

				GameObject obj =  NGUITools.AddChild(cardPanel.gameObject, prefabCard,  "card_" + p + "_" + c);
				obj.AddComponent<UIDragPanelContents>().draggablePanel = cardPanel;
				card = obj.GetComponent<Card>();
				card.Init(cardData[index]);
				card.Click = ClickCard;

				// SN 0 marks an unowned filler card, so its stats are blanked.
				if (card.SN == 0) {
					card.atkLabel.text = string.Empty;
					card.dmgLabel.text = string.Empty;
					card.skillLabel.text = string.Empty;
				}

				// On a cache miss the image is loaded, in grayscale for unowned cards. Remove
				// before Add avoids a duplicate key when the key is cached with a null value.
				roles.TryGetValue(card.DBSN, out texs[c]);
				if (texs[c] == null) {
					texs[c] = (card.SN == 0) ? ImageProcess.SetGrayscale(GameData.LoadRole(card.DBSN), true) : GameData.LoadRole(card.DBSN);
					roles.Remove(card.DBSN);
					roles.Add(card.DBSN, texs[c]);
				}

				isFound = true;
				cards[p, c] = card;
			}
					
			// Only a page that got new cards gets a new atlas.
			if (!isFound) continue;
					
			// Makes a 512×512 RGB565 atlas with 1-pixel padding; PackTextures returns one UV rect
			// per input image.
			Texture2D tex = new Texture2D(512, 512, TextureFormat.RGB565, false);
			Rect[] uvRects = tex.PackTextures(texs, 1);
			tex.wrapMode = TextureWrapMode.Clamp;
			tex.filterMode = FilterMode.Trilinear;
			tex.anisoLevel = 4;
			mergeMat[p] = new Material(Shader.Find("Unlit/Transparent Colored"));
			mergeMat[p].mainTexture = tex;

			for (int c = 0; c < 8; c++) {
				int index = start + c;
				if (index >= count) break;
				Card card = cards[p, c];
				// Only new cards, which have no material yet, take the new atlas; shifted cards
				// keep the material that moved with them.
				if (card == null || card.role.material != null) continue;

				card.role.material = mergeMat[p];
				card.role.uvRect = uvRects[c];
			}
		}

		cardGrid.Reposition();
				
		// 平滑滚动
		if (sameCount != 0) {
			SpringPanel sp = cardPanel.GetComponent<SpringPanel>();
			if (sp != null) Destroy(sp);
			cardPanel.MoveRelative(new Vector3(0f, -pageDirection * sameCount * cardGrid.cellHeight, 0f));
		}

		// A fresh load snaps to the top; paging only clamps to the bounds.
		if (pageDirection == 0) {
			cardPanel.ConstraintTop(true);
		} else {
			cardPanel.RestrictWithinBounds(false);
		}

		if (!Active) cardPanel.gameObject.SetActiveRecursively(false);
	}

	protected override IEnumerator OnEnter() {
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);

		// Tutorial step 17 points at cards[0, 4], so it needs at least five cards on the first
		// page.
		switch (GameData.User.tutorial) {
		case 17:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, cards[0, 4].transform));
			break;
		}
	}

	public override void Dispose() {
		Manager.StopCoroutine("OnPage");

		initValue = 0;
		curClan = 0;
		isLoading = false;

		clanTran.DetachChildren();
		if (clans != null) {
			foreach (GameObject cls in clans) {
				if (cls != null) Destroy(cls);
			}
			clans = null;
		}

		DisposeCard();

		roles = null;
		mergeMat = null;
	}

	// 释放卡片数据
	private void DisposeCard() {
		serverPage = 0;
		curPage = 0;
		dataEnd = false;
		pageDirection = 0;

		// Children are detached before the cards are destroyed.
		cardPanel.transform.DetachChildren();
		if (cardData != null) {
			cardData.Clear();
			cardData = null;
		}
		if (cards != null) {
			foreach (Card c in cards) {
				if (c != null) Destroy(c.gameObject);
			}
			cards = null;
		}

		if (roles != null) {
			foreach (Texture2D role in roles.Values) {
				// Negative instance IDs mark textures created at runtime, such as the grayscale
				// copies; loaded assets are left to UnloadUnusedAssets.
				if (role != null && role.GetInstanceID() < 0) {
					Destroy(role);
				}
			}
			roles.Clear();
		}

		if (mergeMat != null) {
			foreach (Material m in mergeMat) {
				if (m != null) {
					if (m.mainTexture != null) Destroy(m.mainTexture);
					Destroy(m);
				}
			}
		}

		Resources.UnloadUnusedAssets();
	}

	// 选择分系
	private void ClickClan(MouseEventForward mef) {
		byte clan = ByteConvert.ConvertType<byte>(mef.Param);
		// Re-clicking the current clan, or any clan while a page is loading, does nothing.
		if (curClan == clan || isLoading) return;

		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		StartCoroutine(OnPage(clan, 1));
	}

	// 点击卡片
	private void ClickCard(Card card) {
		// Unowned filler cards ignore clicks.
		if (card.SN == 0) return;

		// In add-member mode a card already in the group is refused; otherwise its stats are
		// copied into Access.selectData and the group window is shown.
		if (initValue == (byte)WinGroup.OprationMode.AddMember && card.SN > 0) {
			WinForm wf = WinForm.GetWinForm(WinFormStyle.WinGroup);
			if (wf != null) {
				WinGroup wg = wf as WinGroup;
				if (wg.CheckRepeat(card.DBSN)) {
					Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "你的战组中已存在此战灵！\n请重新选择。");
					return;
				}

				Access.selectData.sn = card.SN;
				Access.selectData.dbsn = card.DBSN;
				Access.selectData.attack = card.Attack;
				Access.selectData.damage = card.Damage;
				Access.selectData.level = card.Level;
				Access.selectData.starLv = card.StarLevel;
				Access.selectData.skillValue = card.SkillValue;
				Manager.ShowWinForm(WinFormStyle.WinGroup, (int)WinGroup.OprationMode.AddMember);
			} else {
				// 没有创建战组窗口则直接重置opration属性
				initValue = 0;
			}
		} else {
			// 处理卡片删除
			Manager.CardOption.markSellCard = MarkSellCard;
			Manager.CardOption.ShowCard(card);
		}
	}

	// 处理删除卡片
	private void MarkSellCard(uint sn) {
		// An sn of 0 means nothing was sold.
		if (sn == 0) {
			return;
		}

		// 清除卡片数据
		cardData.RemoveAll(item => {return item.sn == sn;});
		// 销毁卡片
		for (int i = 0; i < 2; i++) {
			for (int j = 0; j < 8; j++) {
				if (cards[i, j] != null && cards[i, j].SN == sn) {
					cards[i, j].transform.parent = null;
					Destroy(cards[i, j].gameObject);
					cards[i, j] = null;
				}
			}
		}
		// 紧缩卡片数组
		TrimCard();
		// 重定位
		cardGrid.Reposition();
		cardPanel.CalculatedBounds();
		cardPanel.RestrictWithinBounds(false);
		// 面板未填满则继续翻页
		if (!cardPanel.IsFillPanel) {
			// It pages forward: with existing data while there is a next page, otherwise it
			// triggers a server load of more unless the data is complete.
			OnDragPage(-1f);
		}
	}

	/// <summary>
	/// Packs the non-null cards in row-major order into a new array of the same shape. If cards[0,
	/// 3] is removed, [0, 4..7] move left and [1, 0] becomes [0, 7].
	/// </summary>
	private void TrimCard() {
		if (cards == null) {
			return;
		}

		int row = cards.GetLength(0);
		int column = cards.GetLength(1);
		Card[,] tmp = new Card[row, column];
		int index = 0;

		foreach (Card c in cards) {
			if (c != null) {
				tmp[Mathf.FloorToInt (index / column), index % column] = c;
				index++;
			}
		}

		cards = tmp;
	}
	#endregion

	private void Return () {
		// In add-member mode it goes back to the group window in show mode instead of home.
		if (initValue == (byte)WinGroup.OprationMode.AddMember) {
			Manager.ShowWinForm(WinFormStyle.WinGroup, (int)WinGroup.OprationMode.ShowOn);
		} else {
			Home ();
		}
	}

	private void Home() {
		Manager.ToHome();
	}

	public MainHallManager Manager {
		get {
			// Looks the manager up again when the cached one is missing or has another type.
			if (manager == null || !(manager is MainHallManager)) {
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}

	public int TotalPage {
		// Eight cards per page: 17 cards give ceil(2.125) = 3.
		get { return cardData == null ? 0 : Mathf.CeilToInt(cardData.Count * 0.125f); }
	}
}
