/*
 * Runs a two-slot card merge screen. Cards come from the server a page at a time into a scrolling
 * list of up to two rows of eight. The user drags them into slot 0 or slot 1 of `upCards`.
 * `OnPage` polls `Access.optionFlag` until `Client.GetCards` answers, appends the results to
 * `cardData`, and lets `ApplyCards` build the visible rows, each backed by one packed texture
 * atlas. The drag handlers check the drop position against `bounds`, validate the pair, and move
 * widgets between panels with `AddPanel` and `RemovePanel`. `OnUpStar` sends both serial numbers,
 * removes the slot-0 card, and applies the server's star gain to the slot-1 card, either at once
 * or when the last light particle arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinUpStar : WinForm {

	/// <summary>
	/// Instantiated once per list entry in `ApplyCards`; the prefab must carry an `ItemCard`
	/// component.
	/// </summary>
	public GameObject prefabItemCard;
	/// <summary>
	/// Spawned once per flying light after a merge; it needs `ForceMove` and `ParticleSystem`
	/// components.
	/// </summary>
	public GameObject lightEffect;//光效果
	public MouseEventForward btnHelp;
	public MouseEventForward btnStart;
	//
	public Transform cardTrans;
	/// <summary>
	/// Repositioned after each list change; its `cellWidth` also sets how far the scroll panel
	/// jumps when rows shift.
	/// </summary>
	public UIGrid cardGrid;
	/// <summary>
	/// Disabled while a list item is dragged so the list does not scroll under the finger, then
	/// re-enabled on drop or return.
	/// </summary>
	public UIDraggablePanel cardDragPanel;
	/// <summary>
	/// Panels that get the widgets back when a dragged card's temporary panel is removed:
	/// `ItemCard` objects return to `cardPanel`, slot cards to `winPanel`.
	/// </summary>
	public UIPanel winPanel;
	public UIPanel cardPanel;

//特效 0是大光圈、1是小光圈
	public ParticleSystem[] effects;

	/// <summary>
	/// Filled by `UpdateLabel` from the slot-1 card; both are blank while slot 1 is empty.
	/// </summary>
	public UILabel attrib;
	public UILabel info;

	/// <summary>
	/// Three glow tweens indexed like `bounds`: 0 and 1 are the slots, 2 is the list strip.
	/// </summary>
	public TweenAlpha[] glows;
	//
	private Dictionary<ushort, Texture2D> roles;
	/// <summary>
	/// One atlas material per visible row; paging moves the material together with its row.
	/// </summary>
	private Material[] mergeMat;

	//主战灵&祭献战灵
	public Card[] upCards = new  Card[2];//注释：0是主战灵、1是祭献战灵

	/// <summary>
	/// Hit rectangles in `winPanel` local space. `Rect.Contains` on a `Vector3` tests only x and y.
	/// </summary>
	private Rect[] bounds = new Rect[3];
	/// <summary>
	/// Where a list item sat when pressed, so an accepted or rejected drop can put it back there.
	/// </summary>
	private Vector3 itemInitPos = Vector3.zero;
	/// <summary>
	/// Added to a dragged item's position before hit testing, shifting the test point 55 units
	/// left.
	/// </summary>
	private Vector3 itemRolePos = new Vector3 (-55f, 0f);

	//卡牌材质
	private Material cardMat;

	//卡牌数据集
	private List<CardData> cardData;
	//显示的卡牌
	private ItemCard[,] cards;

	//服务器的翻页
	private int serverPage;
	//位置的翻页
	private int curPage;

	/// <summary>
	/// -1 for back, 1 for forward, 0 for an initial load; `ApplyCards` and `OnPage` read the value
	/// set by the last `OnDragPage`.
	/// </summary>
	private int pageDirection;
	/// <summary>
	/// Set once a server page returns fewer than 16 cards or none, which stops further fetches.
	/// </summary>
	private bool dataEnd;
	/// <summary>
	/// Blocks new page requests from `OnDragPage` while `OnPage` is waiting.
	/// </summary>
	private bool isLoading;

	//卡牌拖拽的位置
	private int dragIdx;

	/// <summary>
	/// True from the start of the merge light effect until `LightOver` handles the last light;
	/// `UpStar` refuses to start while it is set and effects are on.
	/// </summary>
	private bool isAnim;//特效是否播放循序变量
	//特效数量
	int lightsLeft = 0;

	public WinUpStar()
	{
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake() {
		//按钮事件
		btnHelp.SetClick (Help);
		// Both slots share `OnDragCard`; the handler works out which slot is being dragged by
		// comparing transforms.
		btnStart.SetClick(UpStar);

		//主战灵和祭献战灵
		upCards [0].GetComponent<UIDragObject> ().onDragStatus = OnDragCard;
		upCards [1].GetComponent<UIDragObject> ().onDragStatus = OnDragCard;

		//坐标
		bounds [0] = new Rect (-427.5f, -99f, 237f, 270f);
		// `bounds[0]` spans x -427.5 to -190.5 and y -99 to 171, so its center is (-309, 36). This
		// rect mirrors it on the right with center (303, 36). The slot centers are where slot
		// cards rest.
		bounds [1] = new Rect (184.5f, -99f, 237f, 270f);
		// The list strip, from x -433 to 433 and y -270 to -110; a slot card dropped here goes
		// back to the list.
		bounds [2] = new Rect (-433f, -270f, 866f, 160f);
	}

	/// <summary>
	/// Initialization the specified value.
	/// </summary>
	/// <param name="value">Value.</param>
	public override void Initialization(int value)
	{
		// `Dispose` clears `cardData`, `roles` and `mergeMat`, so they must be recreated below
		// before any page is loaded.
		CancelInvoke ("DestroySelf");
		Dispose ();
		//
		initValue = value;
		//
		cardData = new List<CardData> ();
		roles = new Dictionary<ushort, Texture2D>();
		mergeMat = new Material[2];
		//
		if (initValue == 127 && Access.selectData.sn != 0) {
			// Entry value 127 with a selected card places that card straight into slot 1.
			upCards[1].Init(Access.selectData);
			// The shared material is built for this card, so a matching card dropped on slot 0 reuses it.
			SetMaterial(Access.selectData.dbsn);
			upCards[1].role.material = cardMat;
			upCards[1].gameObject.SetActiveRecursively(true);

			//更新
			UpdateLabel();
		}
		//
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		// Loads server page 1; the window is entered only after this first page arrives.
		Manager.StartCoroutine (OnPage (1));
	}

	/// <summary>
	/// Ons the drag page.
	/// </summary>
	/// <param name="f">F.</param>
	void OnDragPage(float f) {
		if(isLoading){
			return;
		}
		// A negative `f` steps back one row if possible. A positive `f` shows the next buffered
		// row, or fetches the next server page when every loaded row is already visible.
		pageDirection = 0;
		if (f < 0) {
			if (curPage > 0) {
				pageDirection = -1;
				ApplyCards ();
			}
		} else if (f > 0) {
			// `HasPage` counts the filled visible rows (0 to 2). With 40 loaded cards `TotalPage`
			// is 5, so at `curPage` 2 with two rows shown, 4 < 5 and a buffered row is still
			// available.
			if (curPage + HasPage < TotalPage) {
				pageDirection = 1;
				ApplyCards ();
			} else if (!dataEnd) {
				pageDirection = 1;
				Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "更多信息...");
				// `pageDirection` stays 1 so the `ApplyCards` call inside `OnPage` shifts the rows
				// forward once the data arrives.
				Manager.StartCoroutine(OnPage(cardData == null ? 1 : serverPage + 1));
			}
		}
	}

	/// <summary>
	/// Raises the page event.
	/// </summary>
	/// <param name="page">Page.</param>
	IEnumerator OnPage(int page){
		isLoading = true;
		// Polls every 0.1 s. The counter adds 0.1 per pass, so it gives up after about 300 polls.
		// On timeout, serverPage is left as it was and isLoading is cleared.
		float timeout = 0;
		// The flag is cleared before the request; the loop below waits until the response sets it
		// nonzero, and a positive value means success.
		Access.optionFlag = 0;
		Client.GetCards (0, page, "double");
		//等待异步操作，自带超时控制
		while (Access.optionFlag == 0) {
			timeout += 0.1f;
			if(timeout > 30f) {
				// On timeout, a window that was never shown destroys itself and re-enters the
				// current form.
				if(!Active){
					DestroySelf();
					Manager.ChangeCurWinForm(Manager.CurWinForm);
				}
				isLoading = false;
				yield break;
			}
			yield return new WaitForSeconds (0.1f);
		}
		// Recorded only after an answer, so the next fetch asks for the following page.
		serverPage = page;
		Messenger.Broadcast (MessageType.AppStatusBarExit);
		//
		if (Access.optionFlag > 0 && Access.cardPage.count > 0) {
			for (int i = 0; i < Access.cardPage.count; i++) {
				CardData temp = new CardData ();
				temp.sn = Access.cardPage.cardSN [i];
				temp.dbsn = Access.cardPage.cardDB [i];
				temp.attack = Access.cardPage.attack [i];
				temp.damage = Access.cardPage.damage [i];
				temp.level = Access.cardPage.cardLv [i];
				temp.starLv = Access.cardPage.starLv [i];
				temp.skillValue=Access.cardPage.skillValue[i];
				//
				cardData.Add (temp);
			}
			// 16 cards fill two rows of eight, so a shorter page is treated as the last one.
			if (Access.cardPage.count < 16) {
				dataEnd = true;
			}
			ApplyCards();
		} else {
			dataEnd = true;
		}
		isLoading = false;
		// On the first load the window becomes visible only now, after its data is in place.
		if(!Active){
			Enter();
		}
	}

	/// <summary>
	/// Applies the cards.
	/// </summary>
	void ApplyCards(){
		// `cards` is a 2×8 window over `cardData`. Row i shows entries (i + `curPage`) × 8 to (i +
		// `curPage`) × 8 + 7.
		if (cardData == null || cardData.Count == 0) {
			return;
		}
		if (cards == null) {
			cards = new ItemCard[2, 8];
		}
		//
		int destroyRows = 0;
		// Forward paging happens only when the second row is filled. Row 0 is destroyed, row 1
		// moves up, and row 1's atlas becomes row 0's. The emptied row 1 is rebuilt below.
		if (pageDirection > 0) {
			if (cards [1, 0] != null) {
				curPage++;
				for (int i = 0; i < 8; i++) {
					if(cards[0,i]!=null){
						cards[0,i].transform.parent=null;
						Object.Destroy(cards[0,i].gameObject);
						// This counts destroyed cards, not rows; the scroll shift below moves one
						// `cellWidth` per counted card.
						destroyRows++;
					}
					cards[0,i]=cards[1,i];
					cards[1,i]=null;
					if(cards[0,i]!=null){
						cards[0,i].gameObject.name="card_0_"+i;
					}
				}
				if(mergeMat[0]!=null){
					if(mergeMat[0].mainTexture!=null){
						Object.Destroy(mergeMat[0].mainTexture);
					}
					Object.Destroy(mergeMat[0]);
				}
				mergeMat[0]=mergeMat[1];
			}
		} else if (pageDirection < 0) {
			// Backward paging drops row 1, moves row 0 down into it, and rebuilds row 0 from
			// earlier data.
			if (curPage <= 0) {
				return;
			}
			curPage--;
			for (int i = 0; i < 8; i++) {
				if(cards[1,i]!=null){
					cards[1,i].transform.parent=null;
					Object.Destroy(cards[1,i].gameObject);
				}
				cards[1,i]=cards[0,i];
				cards[0,i]=null;
				if(cards[1,i]!=null){
					cards[1,i].gameObject.name="card_1_"+i;
					destroyRows++;
				}
			}
			if(mergeMat[1]!=null){
				if(mergeMat[1].mainTexture!=null){
					Object.Destroy(mergeMat[1].mainTexture);
				}
				Object.Destroy(mergeMat[1]);
			}
			mergeMat[1]=mergeMat[0];
		}
		//
		int cardDataCount = cardData.Count;
		for (int i = 0; i < 2; i++) {
			// With `curPage` 3, row 1 starts at entry 32; rows or cells past the end of the data
			// stay empty.
			int startIdx=(i+curPage)*8;
			if(startIdx>=cardDataCount){
				break;
			}
			Texture2D[] textures=new Texture2D[8];
			bool creatFlag=false;
			for (int j = 0; j < 8; j++) {
				int curCardIdx=startIdx+j;
				if(curCardIdx>=cardDataCount){
					break;
				}
				ItemCard curCard=cards[i,j];
				// Cells kept from a shift keep their card and material; only empty cells are
				// built.
				if(curCard!=null){
					continue;
				}
				GameObject go = Object.Instantiate (prefabItemCard) as GameObject;
				go.name = "card_"+i+"_"+j;
				go.AddComponent<UIDragPanelContents>().draggablePanel = cardDragPanel;
				//
				Transform tr = go.transform;
				tr.parent = cardTrans;
				tr.localScale = Vector3.one;
				tr.localPosition = Vector3.zero;
				//
				curCard = go.GetComponent<ItemCard> ();
				//
				curCard.Init(cardData[curCardIdx]);
				// The collider and drag script sit on the role widget, but the drag moves the
				// whole card (`target` = `tr`).
				NGUITools.AddWidgetCollider(curCard.role.gameObject).center = Vector3.zero;
				UIDragObject dragObj=curCard.role.gameObject.AddComponent<UIDragObject>();
				dragObj.target=tr;
				dragObj.dragEffect=UIDragObject.DragEffect.None;
				dragObj.onDragStatus=OnDragItemCard;
				dragObj.OnDragPress=OnItemDragPress;
				//是否已经存在于战位中
				if(curCard.SN==upCards[0].SN||curCard.SN==upCards[1].SN){
					go.SetActiveRecursively(false);
				}
				//
				roles.TryGetValue(curCard.DBSN, out textures[j]);
				if(textures[j]==null){
					textures[j]=GameData.LoadRoleLite(curCard.DBSN, true,false);
					roles.Remove(curCard.DBSN);
					roles.Add(curCard.DBSN,textures[j]);
				}
				creatFlag=true;
				cards[i,j] = curCard;
			}
			if(!creatFlag){
				continue;
			}
			//
			Texture2D merge = new Texture2D (256, 256, TextureFormat.RGBA32, false);
			// Packs the row's role textures with 1-pixel padding; `uvs[j]` is the region for cell
			// j.
			Rect[] uvs = merge.PackTextures (textures, 1);
			merge.wrapMode = TextureWrapMode.Clamp;
			merge.filterMode = FilterMode.Trilinear;
			merge.anisoLevel = 4;
			mergeMat[i]= new Material (Shader.Find ("Unlit/Transparent Colored"));
			mergeMat[i].mainTexture = merge;
			//
			for (int j = 0; j < 8; j++) {
				int curCardIdx=startIdx+j;
				if(curCardIdx>=cardDataCount){
					break;
				}
				ItemCard curCard=cards[i,j];
				// Cards that already have a material, such as those moved from the other row, keep
				// it; only new cards get this row's atlas.
				if(curCard==null||curCard.role.material!=null){
					continue;
				}
				curCard.role.material=mergeMat[i];
				curCard.role.uvRect=uvs[j];
			}
		}
		//
		cardGrid.Reposition();
		//
		if (destroyRows != 0) {
			SpringPanel sp=cardDragPanel.GetComponent<SpringPanel>();
			if(sp!=null){
				Object.Destroy(sp);
			}
			cardDragPanel.MoveRelative(new Vector3(pageDirection * destroyRows * cardGrid.cellWidth, 0f, 0f));
		}
		// A fresh load snaps the list to its left edge.
		if (pageDirection == 0) {
			cardDragPanel.ConstraintLeft (true);
		}
		//
		if(!Active){
			cardTrans.gameObject.SetActiveRecursively(false);
		}
		
	}


	/// <summary>
	/// Updates the label.
	/// </summary>
	void UpdateLabel() {
		// The preview uses the slot-1 card's next star level. Attack 100 with a 20-point gain
		// reads "100→120".
		if (upCards[1].SN == 0 || !upCards[1].gameObject.active) {
			attrib.text=string.Empty;
			info.text=string.Empty;
		} else {
			int atk=0;
			int dmg=0;
			int cost=0;

			GameData.GetUpStarData(upCards[1].StarLevel+1,upCards[1].Rare, out atk, out dmg, out cost);

			attrib.text="攻击:"+upCards[1].Attack+"→"+(upCards[1].Attack+atk)
				+"\n伤害:"+upCards[1].Damage+"→"+(upCards[1].Damage+dmg);
			info.text="花费铜币:"+cost;
		}
	}

	/// <summary>
	/// Ons the enter.
	/// </summary>
	/// <returns>The enter.</returns>
	protected override IEnumerator OnEnter() {
		// The short delay comes before the window becomes current; then the start button state is
		// refreshed and all three glows are hidden.
		yield return new WaitForSeconds (0.2f);
		Manager.ChangeCurWinForm (this);
		CheckEnableStart ();
		for (int i=0; i<3; i++) {
			glows[i].gameObject.active=false;
		}
	}

	/// <summary>
	/// Releases all resource used by the <see cref="WinUpStar"/> object.
	/// </summary>
	public override void Dispose() {
		//----重置主战灵和祭献战灵
		upCards[0].Init(0, 0, 0, 0, 0, 0, 0);
		// `Init` with zeros sets SN to 0, which every check in this class reads as an empty slot.
		upCards[0].gameObject.SetActiveRecursively(false);
		upCards[1].Init(0, 0, 0, 0, 0, 0, 0);
		upCards[1].gameObject.SetActiveRecursively(false);
		cardPanel.enabled = true;
		isAnim = false;
		isLoading = false;
		serverPage = 0;
		curPage = 0;
		dataEnd = false;
		pageDirection = 0;
		if (cardData != null) {
			cardData.Clear();
			cardData = null;
		}
		//----
		if (cards != null)
		{
			// Children are unparented first because `Object.Destroy` completes only at the end of
			// the frame, and the grid should not keep counting them until then.
			cardTrans.DetachChildren();
			foreach (ItemCard card in cards) {
				if (card != null) {
					Object.Destroy (card.gameObject);
				}
			}
			cards = null;
		}
		//
		for (int i=0; i<2; i++) {
			// A slot card may still own a temporary panel from a drag; its widgets are handed back
			// to `winPanel` before the panel is destroyed.
			UIPanel pan=upCards[i].GetComponent<UIPanel>();
			if(pan!=null){
				UIWidget[] ws=upCards[i].GetComponentsInChildren<UIWidget>();
				foreach (UIWidget w in ws) {
					pan.RemoveWidget(w);
					winPanel.AddWidget(w);
				}
				Object.Destroy(pan);
			}
			//
			if(bounds!=null){
				// Slots return to their rect centers, in case a swap left them elsewhere.
				upCards[i].CacheTransform.localPosition=bounds[i].center;
			}
		}
		//消除原有的光效
		foreach (TweenAlpha t in glows) {
			// Each glow is reset, disabled and made fully transparent, so the next `SetGlow`
			// starts from invisible.
			t.Reset();
			t.enabled=false;
			t.gameObject.active=false;
			UIWidget widget=t.GetComponent<UIWidget>();
			Color color=widget.color;
			color.a=0f;
			widget.color=color;
		}
		//
		if (roles != null)
		{
			foreach(Texture2D texture in roles.Values){
				if(texture!=null){
					Object.Destroy(texture);
				}
			}
			roles.Clear();
			roles=null;
		}
		if (mergeMat != null)
		{
			foreach (Material mat in mergeMat) {
				if (mat != null) {
					if(mat.mainTexture!=null){
						Object.Destroy(mat.mainTexture);
					}
					Object.Destroy(mat);
				}
			}
			mergeMat = null;
		}
		if (cardMat != null) {
			if (cardMat.mainTexture != null) {
				// `cardMat`'s texture came from `GameData.LoadRole`, so it is unloaded as an asset
				// rather than destroyed.
				Resources.UnloadAsset(cardMat.mainTexture);
			}
			Object.Destroy(cardMat);
		}
		//
		UpdateLabel ();

	}

	/// <summary>
	/// Raises the drag crad event.
	/// </summary>
	/// <param name="cardDrag">Card drag.</param> 
	/// <param name="status">Status.</param> 0开始拖拽，1正在拖拽，2拖拽结束
	void OnDragCard(UIDragObject cardDrag, int status) {
		switch (status) {
		case 0: {
			// A temporary panel draws the dragged slot card above the rest, and the -1 z offset
			// brings it forward. `dragIdx` keeps its old value if the target is neither slot.
			AddPanel(cardDrag.gameObject);
			cardDrag.target.localPosition+=new Vector3(0, 0, -1f);
			for(int i=0;i<2;i++){
				if(cardDrag.target==upCards[i].CacheTransform){
					dragIdx=i;
					break;
				}
			}
		}

			break;
		case 1: {
			if (bounds [0].Contains (cardDrag.target.localPosition)) {
				//当前位置状态
				bool curFlag=upCards[0].SN!=0&&upCards[0].gameObject.active;
				// Dragging the slot-1 card over slot 0 swaps the slots mid-drag if slot 0 is
				// empty. Otherwise the slot-0 card must be below its max star and the dragged
				// card's level must meet `GetUpStarSubLv` for that card's next star. A slot-1 card
				// with `FightFlag` never moves.
				if(dragIdx==1 && !upCards[1].FightFlag){//出战中的战灵保护
					if (!curFlag || upCards [0].StarLevel < upCards [0].Data.maxStar
					    && upCards [1].Level >= GameData.GetUpStarSubLv (upCards [0].StarLevel + 1, upCards [0].Rare)) {
						//再次拖动连接
						upCards [1] = upCards [0];
						if(upCards[0].gameObject.active){
							// Swapping the array entries changes which card is which slot; the
							// other card springs to its new home only if it is visible.
							SpringPosition.Begin(upCards [1].gameObject, bounds [1].center, 13f).onFinished=null;
						}
						upCards [0] = cardDrag.GetComponent<Card>();
						//
						UpdateLabel ();
						dragIdx=0;
					}
				}
				//显示高亮
				SetGlow(0);
			}else if(bounds[1].Contains(cardDrag.target.localPosition)){
				//当前位置状态
				bool curFlag=upCards[1].SN!=0&&upCards[1].gameObject.active;
				// Mirror of the case above, with the dragged slot-0 card moving to slot 1 and the
				// old slot-1 card moving to slot 0 under the same level and star checks.
				if(dragIdx==0 && !upCards[1].FightFlag){//出战中的战灵保护
					if (!curFlag || upCards [0].StarLevel < upCards [0].Data.maxStar
					    && upCards [1].Level >= GameData.GetUpStarSubLv (upCards [0].StarLevel + 1, upCards [0].Rare)) {
						//再次拖动连接
						upCards [0] = upCards [1];
						if(upCards[1].gameObject.active){
							SpringPosition.Begin(upCards [0].gameObject, bounds [0].center, 13f).onFinished=null;
						}
						upCards [1] = cardDrag.GetComponent<Card>();
						//
						UpdateLabel ();
						dragIdx=1;
					}
				}
				//显示高亮
				SetGlow(1);
			} else if (bounds [2].Contains (cardDrag.target.localPosition)) {
				//显示高亮
				SetGlow(2);
			} else {
				//取消高亮
				DisGlow();
			}
		}
			break;
		case 2: {
			// Dropping a slot card on the list empties the slot, shows its list item again, and
			// parks the hidden slot card at its slot center.
			if (bounds [2].Contains (cardDrag.target.localPosition)) {
				RemovePanel(cardDrag.gameObject);
				cardDrag.gameObject.SetActiveRecursively(false);
				cardDrag.target.localPosition=bounds[dragIdx].center;
				//
				Card card=cardDrag.GetComponent<Card>();
				//恢复选择
				GetBackItemCard(card.SN, true);
				//
				card.Init(0, 0, 0, 0, 0, 0, 0);
				// Only slot 1 drives the labels, so emptying slot 0 leaves them unchanged.
				if(dragIdx==1){
					UpdateLabel();
				}
				CheckEnableStart();
			} else {
				// Reaching another slot here means the swap in case 1 was refused; these tips
				// repeat the same checks to tell the user why.
				if(dragIdx != 0 && bounds[0].Contains (cardDrag.target.localPosition)){
					bool curFlag=upCards[0].SN!=0&&upCards[0].gameObject.active;
					if(upCards[1].FightFlag){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]主战灵是出战战灵，无法切换为祭献战灵！[-]");
					}
					if(curFlag){
						int subLevel=GameData.GetUpStarSubLv (upCards[0].StarLevel + 1, upCards[0].Rare);
						if(upCards[0].StarLevel>=upCards[0].Data.maxStar){
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵星级已满，无法切换到主战灵！[-]");
						}else if(upCards[1].Level<subLevel){
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]主战灵强化等级未达到" + subLevel + "级，无法切换为祭献战灵！[-]");
						}
					}
				}else if(dragIdx != 1 && bounds[1].Contains (cardDrag.target.localPosition)){
					bool curFlag=upCards[1].SN!=0&&upCards[1].gameObject.active;
					if(upCards[1].FightFlag){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]主战灵是出战战灵，无法切换为祭献战灵！[-]");
					}
					if(curFlag){
						int subLevel=GameData.GetUpStarSubLv (upCards[0].StarLevel + 1, upCards[0].Rare);
						if(upCards[0].StarLevel>=upCards[0].Data.maxStar){
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵星级已满，无法切换到主战灵！[-]");
						}else if(upCards[1].Level<subLevel){
							Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]主战灵强化等级未达到" + subLevel + "级，无法切换为祭献战灵！[-]");
						}
					}
				}
				//恢复位置
				SpringPosition.Begin(cardDrag.gameObject, bounds[dragIdx].center, 13f).onFinished=BackPosition;
			}
			//取消高亮
			DisGlow();
		}
			break;
		default: {}
			break;
		}
	}

	void OnItemDragPress(UIDragObject itemDrag, bool pressed){
		// While a card owns a temporary panel it is still dragging or springing back, so its
		// position is not recorded as a home point.
		if (itemDrag.target.GetComponent<UIPanel> () == null) {
			//初始的锚点坐标
			itemInitPos=itemDrag.target.localPosition;
		}
	}

	/// <summary>
	/// Raises the drag item card event.
	/// </summary>
	/// <param name="cardDrag">Card drag.</param>
	/// <param name="status">Status.</param>  0开始拖拽，1正在拖拽，2拖拽结束
	void OnDragItemCard(UIDragObject itemDrag, int status){
		switch (status) {
		case 0:{
			cardDragPanel.enabled=false;
			// The item is moved under `winPanel` so it can leave the list's clipping and share the
			// coordinate space that `bounds` uses.
			AddPanel(itemDrag.target.gameObject);
			//
			itemDrag.target.parent = winPanel.cachedTransform;
			itemDrag.target.localPosition+=new Vector3(0, 0, -1f);

		}
			break;
		case 1:{
			cardDragPanel.enabled=false;
			for(int i=0;i<3;i++){
				// Rects are tested in order 0, 1, 2, and the first match gets the glow.
				if(bounds[i].Contains (itemDrag.target.localPosition+itemRolePos)){
					//显示高亮
					SetGlow(i);
					return;
				}
			}
			//取消高亮
			DisGlow();
		}
			break;
		case 2:{
			//是否成功
			bool accepted=false;
			ItemCard itemCard=itemDrag.target.GetComponent<ItemCard>();
			if(bounds[0].Contains (itemDrag.target.localPosition+itemRolePos)){
				bool curFlag=upCards[1].SN!=0&&upCards[1].gameObject.active;
				//
				if(itemCard.FightFlag){
					Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]出战战灵无法被祭献！[-]");
				}else if(curFlag){
					int subLevel=GameData.GetUpStarSubLv (upCards[1].StarLevel + 1, upCards[1].Rare);
					if(itemCard.DBSN!=upCards[1].DBSN){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵必须与主战灵相同！[-]");
					}else if(itemCard.StarLevel!=upCards[1].StarLevel){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵必须与主战灵的星级相同！[-]");
					}else if(itemCard.Level<subLevel){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]此次合成需求祭献战灵的强化等级达到" + subLevel + "级！[-]");
					}else{
						accepted=true;
					}
				}else{
					accepted=true;
				}
				if(accepted){
					//
					RemovePanel(itemDrag.target.gameObject);
					// The list item is hidden and put back at its home position under the list, so
					// it reappears in the same place when returned.
					itemDrag.target.gameObject.SetActiveRecursively(false);
					//
					itemDrag.target.parent = cardTrans;
					itemDrag.target.localPosition = itemInitPos;
					//----
					if(upCards[0].SN!=0){
						GetBackItemCard(upCards[0].SN, true);
					}
					upCards[0].Init(itemCard);
					// With slot 1 filled, the DBSNs already match, so its `cardMat` is reused;
					// otherwise a material is built for this DBSN.
					if(!curFlag){
						SetMaterial(itemCard.DBSN);
					}
					upCards[0].role.material=cardMat;
					//
					upCards[0].CacheTransform.localPosition = bounds [0].center;
					upCards[0].gameObject.SetActiveRecursively(true);
					cardDragPanel.enabled=true;
					itemDrag.target.transform.localScale=Vector3.one;
					CheckEnableStart();
					DisGlow();
					return;
				}
			}else if(bounds[1].Contains (itemDrag.target.localPosition+itemRolePos)){
				bool curFlag=upCards[0].SN!=0&&upCards[0].gameObject.active;
				// For slot 1, a card at max star is refused. A mismatch with a filled slot 0 does
				// not refuse the drop; instead it evicts the slot-0 card back to the list.
				if(itemCard.StarLevel>=itemCard.MaxStarLv){
					Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]战灵星级已满，无法再合成！[-]");
				}else if(curFlag){
					int subLevel=GameData.GetUpStarSubLv (itemCard.StarLevel + 1, itemCard.Rare);
					if(upCards[0].DBSN!=itemCard.DBSN){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵必须与主战灵相同！[-]");
					}else if(upCards[0].StarLevel != itemCard.StarLevel){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]祭献战灵必须与主战灵的星级相同！[-]");
					}else if(upCards[0].Level< subLevel){
						Messenger.Broadcast<string>(MessageType.TipTool, "[FFA600]此次合成需求祭献战灵的强化等级达到" + subLevel + "级！[-]");
					}else{
						accepted=true;
					}
					if(!accepted){
						upCards[0].gameObject.SetActiveRecursively(false);
						GetBackItemCard(upCards[0].SN, true);
						upCards[0].Init(0, 0, 0, 0, 0, 0, 0);
						curFlag=false;
						accepted=true;
					}
				}else {
					accepted=true;
				}
				if(accepted){
					//
					RemovePanel(itemDrag.target.gameObject);
					itemDrag.target.gameObject.SetActiveRecursively(false);
					itemDrag.target.parent = cardTrans;
					itemDrag.target.localPosition = itemInitPos;
					//----
					if(upCards[1].SN!=0){
						GetBackItemCard(upCards[1].SN, true);
					}
					upCards[1].Init(itemCard);
					if(!curFlag){
						SetMaterial(itemCard.DBSN);
					}
					upCards[1].role.material=cardMat;
					//
					upCards[1].CacheTransform.localPosition = bounds [1].center;
					upCards[1].gameObject.SetActiveRecursively(true);
					UpdateLabel();
					//顺序
					cardDragPanel.enabled=true;
					itemDrag.target.transform.localScale=Vector3.one;
					CheckEnableStart();
					DisGlow();
					return;
				}
			}
			//
			itemDrag.target.parent = cardTrans;
			// A rejected item springs back to its home position; `BackItemPosition` then removes
			// its panel, restores scale and re-enables scrolling.
			SpringPosition.Begin(itemDrag.target.gameObject, itemInitPos, 13f).onFinished=BackItemPosition;
			//
			DisGlow();
		}
			break;
		default: {}
			break;
		}
	}

	void BackItemPosition(SpringPosition sp){
		RemovePanel(sp.gameObject);
		//
		cardDragPanel.enabled=true;
		sp.transform.localScale = Vector3.one;
	}

	void BackPosition(SpringPosition sp){
		RemovePanel(sp.gameObject);
	}

	void AddPanel(GameObject go){
		UIPanel pan = go.GetComponent<UIPanel> ();
		//
		if ((pan = pan ?? go.AddComponent<UIPanel> ()) != null) {
			UIWidget[] ws=go.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget w in ws) {
				if(w.panel!=null){
					w.panel.RemoveWidget(w);
				}
				pan.AddWidget(w);
			}
		}
	}
	
	void RemovePanel(GameObject go){
		UIPanel pan = go.GetComponent<UIPanel> ();
		//
		UIPanel parentPan=go.GetComponent<ItemCard>() != null ? cardPanel : winPanel;
		if (pan != null) {
			UIWidget[] ws=go.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget w in ws) {
				pan.RemoveWidget(w);
				parentPan.AddWidget(w);
			}
			Object.Destroy(pan);
		}
	}

	void SetMaterial(ushort dbsn) {
		if (cardMat != null) {
			if (cardMat.mainTexture != null) {
				// A texture with a positive instance ID is unloaded as an asset; any other texture
				// is destroyed as a runtime object.
				if(cardMat.mainTexture.GetInstanceID()>0){
					Resources.UnloadAsset(cardMat.mainTexture);
				}else{
					Object.Destroy(cardMat.mainTexture);
				}
			}
			Object.Destroy(cardMat);
		}
		cardMat = new Material (Shader.Find ("Unlit/Transparent Colored"));
		// The single material is shared by both slots, which always hold the same DBSN once both
		// are filled.
		cardMat.mainTexture = GameData.LoadRole (dbsn);
	}

	/// <summary>
	/// item 放回容器中
	/// </summary>
	/// <param name="sn">Sn.</param>
	/// <param name="back">If set to <c>true</c> back.</param>
	void GetBackItemCard(uint sn, bool back) {
		// SN 0 means an empty slot and is ignored. Only cards in the two visible rows are
		// searched, and only the first match is shown or hidden.
		if (sn != 0 && cards != null) {
			foreach (ItemCard item in cards) {
				if (item != null && item.SN == sn) {
					item.gameObject.SetActiveRecursively(back);
					if(back){
						cardGrid.RepositionNow();
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ups the star.
	/// </summary>
	/// 合成
	void UpStar() {
		// Nothing happens while the effect plays, when either slot is empty, or when both slots
		// hold the same card.
		if ((Access.effect && isAnim) || upCards [0].SN == 0 || upCards [1].SN == 0 || upCards [0].SN == upCards [1].SN) {
			return;
		}
		StartCoroutine (OnUpStar ());
	}

	/// <summary>
	/// Raises the up star event.
	/// </summary>
	/// <returns>The up star.</returns>
	IEnumerator OnUpStar() {
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		//
		float timeout = 0;
		Access.optionFlag = 0;
		// Slot 1's SN is sent first; on success the slot-0 card is consumed and the slot-1 card is
		// upgraded.
		Client.UpCardStar (upCards [1].SN, upCards [0].SN);
		//等待异步操作，自带超时控制
		while (Access.optionFlag == 0) {
			timeout += 0.1f;
			if(timeout > 30f) {
				yield break;
			}
			yield return new WaitForSeconds (0.1f);
		}
		//请求成功
		if (Access.optionFlag > 0) {
			//
			uint ssn=upCards[0].SN;
			// The consumed card leaves both the data list and the grid.
			cardData.RemoveAll(item=>{
				if(item.sn==ssn){
					return true;
				}
				return false;
			});
			//
			for(int i=0;i<2;i++){
				for(int j=0;j<8;j++){
					if(cards[i,j]!=null && cards[i,j].SN==ssn){
						cards[i,j].transform.parent=null;
						Object.Destroy(cards[i,j].gameObject);
						cards[i,j]=null;
					}
				}
			}
			// Closing the gap left by the removed card keeps `HasPage` and the row-shift logic
			// working, since they look at `cards[i,0]` and row order.
			TrimCardItem();
			cardGrid.RepositionNow();
			//
			cardDragPanel.CalculatedBounds();
			cardDragPanel.RestrictWithinBounds(false);
			if(!cardDragPanel.IsFillPanel){
				// If the list no longer fills the panel, it pages back when no server data
				// remains, and forward otherwise.
				OnDragPage(dataEnd?-1:1);
			}
			//
			upCards[0].Init(0, 0, 0, 0, 0, 0, 0);
			upCards[0].gameObject.SetActiveRecursively(false);
			//

			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]战灵合成成功！[-]");

			// With effects on, the new stats are applied in `LightOver` once the last light lands;
			// otherwise they are applied right away below.
			if(Access.effect){
				isAnim = true;
				//光效播放
				Color cor=GameData.GetRareColor(upCards[1].Rare);
				effects[0].startColor =cor;
				effects[0].Emit(500);
				// 8 to 11 light particles. lightsLeft counts down in LightOver, and the last one to
				// arrive finishes the upgrade.
				lightsLeft = Random.Range(8, 12);

				//飘向祭献的光粒效果
				for (int i=0; i<lightsLeft; i++) {
					ForceMove fm = (NGUITools.AddChild(base.gameObject, lightEffect)).GetComponent<ForceMove>();
					fm.name = "light_"+i;
					fm.transform.localScale = new Vector3(100,100,100);
					// Each light starts near slot 0 with a random offset of up to 40 in x and 50
					// in y, and flies toward slot 1 with a random launch speed of 400 to 800.
					fm.transform.localPosition = upCards[0].CacheTransform.localPosition + new Vector3(Random.Range(-40, 40), Random.Range(-50, 50), -5);
					fm.destination =  upCards[1].CacheTransform.localPosition + new Vector3(0, 0, -5);
					fm.deviation = new Vector3(50,80,10);
					fm.playOnAwake = true;
					fm.forceAmount = 2000;
					float v=Random.Range(400f, 800f);
					float ra=Random.Range(0, 360);
					fm.velocity = new Vector3(v * Mathf.Sin(ra), v * Mathf.Cos(ra));
					fm.moveOver = LightOver;
					fm.GetComponent<ParticleSystem>().startColor=cor;
				}
			}else{
				//没有开启光效
				uint msn=upCards[1].SN;
				int len=cardData.Count;
				for(int i=0;i<len;i++){
					CardData data=cardData[i];
					if(data.sn==msn){
						// The star level comes straight from the server response, while attack and
						// damage are increased by the returned gains. The entry is stored back at
						// the same index.
						data.starLv=Access.upStar.starLv;
						data.attack+=Access.upStar.atk;
						data.damage+=Access.upStar.dmg;
						upCards[1].Init(data);
						//
						ItemCard card;
						foreach (ItemCard item in cards) {
							card=item;
							if(card!=null && card.SN==msn){
								card.Init(data);
							}
						}
						cardData[i]=data;
						break;
					}
				}
				UpdateLabel();
			}
			CheckEnableStart();
		}
		//
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}

	void LightOver(ForceMove fm){
		lightsLeft -= 1;
		// Each arriving light gives one burst and stops; its object is destroyed after one second
		// so the burst can finish.
		fm.GetComponent<ParticleSystem>().Emit(200);
		fm.GetComponent<ParticleSystem>().Stop();
		Object.Destroy(fm.gameObject, 1.0f);
		if (lightsLeft > 0) {
			return;
		}
		//
		Color cor=GameData.GetRareColor(upCards[1].Rare);
		effects[1].startColor =cor;
		effects[1].Emit(500);
		uint msn=upCards[1].SN;
		int len=cardData.Count;
		for(int i=0;i<len;i++){
			CardData data=cardData[i];
			if(data.sn==msn){
				data.starLv=Access.upStar.starLv;
				data.attack+=Access.upStar.atk;
				data.damage+=Access.upStar.dmg;
				upCards[1].Init(data);
				ItemCard card;
				foreach (ItemCard item in cards) {
					card=item;
					if(card!=null && card.SN==msn){
						card.Init(data);
					}
				}
				cardData[i]=data;
				break;
			}
		}
		UpdateLabel();
		isAnim = false;
	}

	/// <summary>
	/// Help this instance.
	/// </summary>
	void Help() {
		Manager.Help.Enter("6|1");
	}

	/// <summary>
	/// Returns this instance.
	/// </summary>
	void Return() {
		// Entry value 127 returns to the record window when one is set; every other entry goes
		// home.
		if (initValue == 127 && Access.winRecord != WinFormStyle.Non) {
			Manager.ShowRecordWin();
		} else {
			Home ();
		}
	}

	/// <summary>
	/// Return to homepage
	/// </summary>
	void Home() {
		Manager.ToHome ();
	}

	/// <summary>
	/// Gets the manager.
	/// </summary>
	/// <value>The manager.</value>
	public MainHallManager Manager {
		get {
			// The cached manager is looked up again if it is missing or of another type.
			if (manager == null || !(manager is MainHallManager)) {
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}

	//高亮显示
	private void SetGlow(int idx) {
		//
		idx = Mathf.Clamp (idx, 0, 2);
		// The glow is restarted only if it is hidden or fading out, so repeated calls during a
		// drag do not restart it every frame; the other glows fade out.
		if (!glows[idx].gameObject.active || glows[idx].direction==AnimationOrTween.Direction.Reverse)
		{
			//播放新高亮
			for (int i=0; i<3; i++) {
				if(idx!=i){
					glows[i].Play (false);
				}
			}
			glows[idx].gameObject.active = true;
			glows[idx].Play (true);
		}
	}

	//取消高亮显示
	private void DisGlow() {
		for (int i=0; i<3; i++) {
			// Glows already fading out are left alone so their tween is not restarted.
			if(glows[i].direction!=AnimationOrTween.Direction.Reverse){
				glows[i].Play (false);
			}
		}
	}
	/// <summary>
	/// 开始祭献合成
	/// </summary>
	void CheckEnableStart() {
		// The start button is enabled and white only when both slots hold a visible card;
		// otherwise it is disabled and gray.
		if (upCards[0].SN != 0 && upCards[0].gameObject.active 
		    && upCards[1].SN != 0 && upCards[1].gameObject.active) {
			btnStart.GetComponent<BoxCollider>().enabled=true;
			btnStart.GetComponentInChildren<UITexture>().color=Color.white;
		} else {
			btnStart.GetComponent<BoxCollider>().enabled=false;
			btnStart.GetComponentInChildren<UITexture>().color=Color.gray;
		}
	}

	/// <summary>
	/// Raises the show event.
	/// </summary>
	void OnEnable() {
		//
		if (upCards [0].SN == 0) {
			upCards[0].gameObject.SetActiveRecursively(false);
		} else if (cards != null) {
			foreach (ItemCard item in cards) {
				if (item != null && item.SN == upCards[0].SN) {
					item.gameObject.SetActiveRecursively(false);
					cardGrid.Reposition();
					break;
				}
			}
		}
		if (upCards [1].SN == 0) {
			upCards[1].gameObject.SetActiveRecursively(false);
		} else if (cards != null) {
			foreach (ItemCard item in cards) {
				if (item != null && item.SN == upCards[1].SN) {
					item.gameObject.SetActiveRecursively(false);
					cardGrid.Reposition();
					break;
				}
			}
		}
	}

	private void TrimCardItem(){
		if (cards == null) {
			return;
		}
		int row=cards.GetLength(0);
		int col=cards.GetLength(1);
		ItemCard[,] trimmed=new ItemCard[row,col];
		int cur=0;
		foreach (ItemCard card in cards) {
			if(card!=null){
				// Packs the remaining cards in row-major order. With 7 cards left in row 0 and 5
				// in row 1, the 12 cards fill all of row 0 and the first four cells of row 1.
				trimmed[Mathf.FloorToInt(cur/col),cur%col]=card;
				cur++;
			}
		}
		cards=trimmed;
	}

	private int HasPage{
		get{
			int sum=0;
			if(cards!=null){
				for(int i=0;i<cards.GetLength(0);i++){
					// Counts leading rows whose first cell is filled and stops at the first empty
					// one.
					if(cards[i,0]!=null){
						sum++;
					}else{
						break;
					}
				}
			}
			return sum;
		}
	}

	public int TotalPage {
		get{
			if(cardData==null){
				return 0;
			}
			// Rows of eight, rounded up: 17 cards give 2.125, which becomes 3.
			return Mathf.CeilToInt (cardData.Count * 0.125f);
		}
	}
}
