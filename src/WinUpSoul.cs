using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Altar screen. The list shows every card the player owns; a click picks a card as an offering or
/// puts it back, and the start button sacrifices the picked cards. The server refuses deck cards.
/// Opened with 127 from the card popup, the popup's card (Access.selectData) starts out picked.
/// The soul buttons choose the soul that the offerings feed (attack, damage, life: GameData.GetSoulData's
/// types 1, 2, 3); the window shows that soul's level, exp and value, attack's on opening.
/// </summary>
public class WinUpSoul : WinForm {

	public GameObject prefabItemCard;
	public MouseEventForward btnStart;
	public UIGrid cardGrid;
	public UIDraggablePanel cardPanel;
	public MouseEventForward[] btnSouls;
	public UILabel soulInfo;

	private List<ItemCard> cards = new List<ItemCard> ();
	//祭献的战灵
	private List<uint> offers = new List<uint> ();
	//祭献喂养的战魂
	private int soulType = 1;

	void Awake() {
		btnStart.SetClick (Sacrifice);
		for (int i = 0; i < btnSouls.Length; i++) {
			btnSouls [i].SetClick<int> (ChooseSoul, i + 1);
		}
	}

	public override void Initialization(int value)
	{
		CancelInvoke ("DestroySelf");
		Dispose ();
		initValue = value;
		if (initValue == 127 && Access.selectData.sn != 0) {
			offers.Add (Access.selectData.sn);
		}
		ChooseSoul (1);
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		Manager.StartCoroutine (OnLoad ());
	}

	/// <summary>
	/// Loads every page of the player's cards, from page 1 on, while the server fills pages of 16.
	/// </summary>
	IEnumerator OnLoad() {
		int page = 0;
		do {
			page++;
			float timeout = 0;
			Access.optionFlag = 0;
			Client.GetCards (0, page, string.Empty);
			while (Access.optionFlag == 0) {
				timeout += 0.1f;
				if (timeout > 30f) {
					if (!Active) {
						DestroySelf ();
						Manager.ChangeCurWinForm (Manager.CurWinForm);
					}
					yield break;
				}
				yield return new WaitForSeconds (0.1f);
			}
			// A refused request leaves the count at 0, which also ends the loop.
			for (int i = 0; i < Access.cardPage.count; i++) {
				GameObject go = NGUITools.AddChild (cardGrid.gameObject, prefabItemCard, "card_" + cards.Count);
				go.AddComponent<UIDragPanelContents> ().draggablePanel = cardPanel;
				ItemCard card = go.GetComponent<ItemCard> ();
				card.Init (Access.cardPage.cardDB [i], Access.cardPage.attack [i], Access.cardPage.damage [i], Access.cardPage.cardLv [i],
				           Access.cardPage.starLv [i], Access.cardPage.skillValue [i], Access.cardPage.cardSN [i]);
				card.role.mainTexture = GameData.LoadRoleLite (card.DBSN, true, false);
				card.onClick = ClickCard;
				card.Selected = offers.Contains (card.SN);
				cards.Add (card);
			}
		} while (Access.cardPage.count == 16);
		Messenger.Broadcast (MessageType.AppStatusBarExit);
		cardGrid.Reposition ();
		cardPanel.ConstraintTop (true);
		Enter ();
	}

	protected override IEnumerator OnEnter() {
		yield return new WaitForSeconds (0.2f);
		Manager.ChangeCurWinForm (this);
	}

	public override void Dispose() {
		offers.Clear ();
		foreach (ItemCard card in cards) {
			DestroyCard (card);
		}
		cards.Clear ();
	}

	void DestroyCard(ItemCard card) {
		// Detached first, so the grid never lays out the dying card.
		card.transform.parent = null;
		Object.Destroy (card.role.mainTexture);
		Object.Destroy (card.role.material);
		Object.Destroy (card.gameObject);
	}

	void ClickCard(ItemCard card) {
		card.Selected = !offers.Remove (card.SN);
		if (card.Selected) {
			offers.Add (card.SN);
		}
	}

	void ChooseSoul(int type) {
		soulType = type;
		ShowSoul ();
	}

	void ShowSoul() {
		int curLevel, nxtLevel, curExp, nxtExp, curValue, nxtValue;
		GameData.GetSoulData (soulType, out curLevel, out nxtLevel, out curExp, out nxtExp, out curValue, out nxtValue);
		soulInfo.text = "等级:" + curLevel + "→" + nxtLevel + "\n经验:" + curExp + "/" + nxtExp + "\n数值:" + curValue + "→" + nxtValue;
	}

	void Sacrifice() {
		if (offers.Count > 0) {
			StartCoroutine (OnSacrifice ());
		}
	}

	IEnumerator OnSacrifice() {
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		float timeout = 0;
		Access.optionFlag = 0;
		Client.SacrificeCard (soulType.ToString (), offers.ToArray ());
		while (Access.optionFlag == 0) {
			timeout += 0.1f;
			if (timeout > 30f) {
				yield break;
			}
			yield return new WaitForSeconds (0.1f);
		}
		// A refusal is shown by the client's error box; the picked cards stay picked.
		if (Access.optionFlag > 0) {
			cards.RemoveAll (card => {
				if (!offers.Contains (card.SN)) {
					return false;
				}
				DestroyCard (card);
				return true;
			});
			// The popup's saved card is gone with them.
			if (offers.Contains (Access.selectData.sn)) {
				Access.selectData = new CardData ();
			}
			offers.Clear ();
			cardGrid.Reposition ();
			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]战灵祭献成功！[-]");
			// The player's info again, for the fed soul's new exp.
			bool waiting = true;
			Callback updated = delegate { waiting = false; };
			Messenger.AddListener (MessageType.UpadteUserInfo, updated);
			Client.UpdateUserInfo ();
			timeout = 0;
			while (waiting && timeout <= 30f) {
				timeout += 0.1f;
				yield return new WaitForSeconds (0.1f);
			}
			Messenger.RemoveListener (MessageType.UpadteUserInfo, updated);
			ShowSoul ();
		}
		Messenger.Broadcast (MessageType.AppStatusBarExit);
	}

	/// <summary>
	/// Returns this instance.
	/// </summary>
	void Return() {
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

	public MainHallManager Manager {
		get {
			if (manager == null || !(manager is MainHallManager)) {
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
}
