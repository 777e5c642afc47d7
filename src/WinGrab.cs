/*
 * Shows the players who can be raided for one treasure fragment, with a cooldown countdown and a
 * paid cooldown clear. Initialization splits the combined number, clears old rows and starts
 * GetRankRival, which sends a request and polls Access.optionFlag until a reply or about 30
 * seconds. On success ApplyRival builds one row per player and packs every icon into a single
 * atlas material; on failure or timeout the treasure window is shown instead. ClearCD uses the
 * same flag-polling pattern, and Dispose frees the rows and atlas that ApplyRival and
 * Initialization share through mItem and mergeMat.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 竞争碎片功能
/// </summary>
public class WinGrab : WinForm 
{
	public GameObject prefabPlayer;
	public Transform pTrans;                        // 玩家列表容器
	public UILabel spallName;
	public UILabel coldTime;
	public GameObject btnRefresh;					// 刷新按钮
	public GameObject btnColdTime;
	
	private Material mergeMat;
	private int treasureSN;			// 珍宝编号
	private int spallSN;			// 碎片编号	
	/// <summary>
	/// Row i matches Access.playerList.players[i]; it is null until ApplyRival runs and again after
	/// Dispose.
	/// </summary>
	private ItemPlayer[] mItem;		// 玩家条目集(copy prefabPlayer)
	/// <summary>
	/// Frame time accumulated so the countdown label is rebuilt about twice a second instead of
	/// every frame.
	/// </summary>
	private float delta;
	
	// Use this for initialization
	void Start () 
	{
		btnRefresh.GetComponent<MouseEventForward>().SetClick(OnRefresh);
		btnColdTime.GetComponent<MouseEventForward>().SetClick(ClickColdTime);
	}
		
	void Update()
	{
		if (delta > 0.5f)
		{
			// Example: 3725 seconds gives hours 1, minutes 62 % 60 = 2 and seconds 5, shown as
			// 01:02:05.
			int sec = Access.coldTime.coldTime[2] % 60;
			int min = (Access.coldTime.coldTime[2] / 60) % 60;
			int hours = (Access.coldTime.coldTime[2] / 3600);
			coldTime.text = hours.ToString("d2") + ":" + min.ToString("d2") + ":" + sec.ToString("d2");
			if (Access.coldTime.coldTime[2] == 0)
			{
				coldTime.color = Color.white;
			}
			delta = 0;
		}
		else
		{
			delta += Time.deltaTime;
		}
	}
	
	/// <summary>
	///  初始话界面
	/// </summary>
	/// <param name='value'> 珍宝编号和碎片编号组合值 </param>
	public override void Initialization(int value)
	{
		// Cancels any DestroySelf call still scheduled, so a reopened window is not removed by it.
		CancelInvoke("DestroySelf");
		Dispose();
		// Example: value 123 gives treasureSN 12 and spallSN 3; the fragment number must be a
		// single digit.
		treasureSN = Mathf.FloorToInt(value * 0.1f);
		spallSN = value - treasureSN * 10;
		spallName.text = GameData.GetTreasure(treasureSN).name + "碎片" + spallSN;
		// Started on the manager rather than this component, so the poll can run while this window
		// is not yet active.
		Manager.StartCoroutine(GetRankRival());
	}
	
	IEnumerator GetRankRival()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		float timeout = 0;
		// Cleared before sending; a nonzero value ends the loop below, positive meaning success
		// and negative failure.
		Access.optionFlag = 0;
		string snData = string.Concat(treasureSN, "|", spallSN);
		Client.GetPlayerList("dbw", snData);	// 发送竞争消息
		
		while (Access.optionFlag == 0)
		{
			// Counts polls rather than real time: roughly 300 waits of 0.1 seconds before giving
			// up.
			timeout += 0.1f;
			if (timeout > 30.0f)
			{
				Manager.ShowWinForm(WinFormStyle.WinTreasure, 2);
				if (!Active)
				{
					DestroySelf();
				}
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if (Access.optionFlag > 0) 
		{	
			ApplyRival();
			// If the window is not showing yet, this is the first load, so it is entered now; a
			// refresh while open only rebuilds the rows.
			if (!Active)
			{
				Enter();	// 进入本窗口
			}
		}
		else if (Access.optionFlag < 0) // 操作失败
		{
			Manager.ShowWinForm(WinFormStyle.WinTreasure, 2);
			if (!Active)
			{
				DestroySelf();
			}
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void ApplyRival()
	{
		PlayerInfo[] players = Access.playerList.players;
		if (players == null) return;
		int rivalCount = players.Length;
		UIDraggablePanel scrollView = pTrans.GetComponent<UIDraggablePanel>();
		// After Dispose this is null, so the array is sized to the current player count.
		if (mItem == null)
		{
			mItem = new ItemPlayer[rivalCount];
		}
		// Five slots per player: i*5 is the avatar and i*5+1 to i*5+4 are the four cards, so
		// player 2 uses slots 10 to 14.
		Texture2D[] textures = new Texture2D[rivalCount * 5];
		for (int i = 0; i < rivalCount; i++)
		{
			PlayerInfo player = players[i];
			GameObject player_box = NGUITools.AddChild(scrollView.gameObject, prefabPlayer);
			player_box.name = "rival_" + i;
			player_box.GetComponent<UIDragPanelContents>().draggablePanel = scrollView;
			mItem[i] = player_box.GetComponent<ItemPlayer>();
			Destroy(mItem[i].rank.gameObject);
			
			mItem[i].Init(player);
			mItem[i].btn_fight.GetComponent<MouseEventForward>().SetClick(ClickFight, mItem[i].SN);
			mItem[i].btn_fight.GetComponentInChildren<UILabel>().text = "抢 夺";
			textures[i*5] = GameData.LoadUserIcon(player.logo, player.vipLevel);
			for (int j = 0; j < 4; j++)
			{
				ushort cardSN = 0;
				// A card list shorter than four throws here; the slot still gets the texture
				// loaded for card 0, so the atlas indices stay aligned.
				try
				{
					cardSN = player.cards[j];
				}
				catch
				{
					Debug.Log(string.Concat("第", i+1, "条玩家信息的卡牌数据不正确!"));
				}
				finally
				{
					textures[i*5+j+1] = GameData.LoadRoleLite(cardSN);
				}
			}
		}
		
		Texture2D mergeMap = new Texture2D(512, 512, TextureFormat.RGB24, false);
		// The returned rects follow the order of the textures array, which is what lets
		// uvs[i*5+...] map back to each row.
		Rect[] uvs = mergeMap.PackTextures(textures, 1);

		mergeMap.wrapMode = TextureWrapMode.Clamp;
		mergeMap.filterMode = FilterMode.Bilinear;
		mergeMap.anisoLevel = 4;
		// The atlas keeps its own pixels, so the source textures are no longer needed.
		foreach (Texture2D texture in textures) 
		{
			if (texture != null)
			{
				Destroy(texture);
			}
		}
		
		// 删除原有图谱
		if (mergeMat != null)
		{
			if (mergeMat.mainTexture != null)
			{
				Destroy(mergeMat.mainTexture);
			}
			Destroy(mergeMat);
		}
		mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mergeMat.mainTexture = mergeMap;
		for (int i = 0; i < rivalCount; i++)
		{
			ItemPlayer player = mItem[i];
			player.user_icon.material = mergeMat;
			player.user_icon.uvRect = uvs[i*5];
			for (int j = 0; j < 4; j++)
			{
				player.role[j].material = mergeMat;
				player.role[j].uvRect = uvs[i*5+1+j];
				player.role[j].GetComponent<UIDragPanelContents>().draggablePanel = scrollView;
			}
		}
		
		pTrans.GetComponent<UIGrid>().Reposition();
		
		scrollView.RestrictWithinBounds(false);
		// Rows built for a window that is not showing are hidden along with the panel.
		if (!Active)
		{
			scrollView.gameObject.SetActiveRecursively(false);
		}
	}
	

	
	protected override IEnumerator OnEnter ()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);
		GameData.UserData user = GameData.User;
		switch(user.tutorial)
		{
		// At tutorial step 42 and level 10, the tutorial points at the fight button of the row
		// with this exact player name.
		case 42:
			if (Access.user.level == 10)
			{
				for (int i = 0; i < mItem.Length; i++)
				{
					if (mItem[i].player_name.text == "如来弟子")
					{
						Transform fightTrans = mItem[i].btn_fight.transform;
						StartCoroutine(Tutorial.PlayTutorial(this.gameObject, new Transform[] { fightTrans }));
						break;
					}
				}
			}
			break;
		default:
			break;
		}
	}
	
	public override void Dispose()
	{
		if (mItem != null)
		{
			// Destroy only takes effect at the end of the frame, so the rows are detached first to
			// leave pTrans empty at once.
			pTrans.DetachChildren();
			foreach(ItemPlayer item in mItem)
			{
				if (item != null)
				{
					Destroy(item.gameObject);
				}
			}
			mItem = null;
		}
		
		if (mergeMat != null)
		{
			if (mergeMat.mainTexture != null)
			{
				Destroy(mergeMat.mainTexture);
			}
			Destroy(mergeMat);
			mergeMat = null;
		}
	}
	
	public MainHallManager Manager
	{
		get 
		{
			// Falls back to a scene search when the cached manager is missing or of another type.
			if (manager == null || !(manager is MainHallManager))
			 {
				manager = GameObject.FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return (manager as MainHallManager);
		}
	}
	
	// 返回
	void Return()
	{
		Manager.ShowWinForm(WinFormStyle.WinTreasure, 2);
	}
	
	// 返回主场景
	void Home()
	{
		Manager.ToHome();
	}
	
	void ClickColdTime()
	{
		if (Access.coldTime.coldTime[2] > 0)
		{
			// The cost is one gold per started 600 seconds: 1201 seconds costs 3 gold.
			Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "是否花费" + Mathf.CeilToInt(Access.coldTime.coldTime[2] / 600.0f) + "金币清除挑战冷却时间？", 
				SystemBoxStyle.Choose, delegate(bool confirmed){
					if (confirmed)
					{
						Manager.StartCoroutine(ClearCD());
					}
			});
		}
	}
	
	IEnumerator ClearCD()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
		float timeout = 0;
		Access.optionFlag = 0;
		Client.ClearCD("db_cd", "clear");
		
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30.0f)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if (Access.optionFlag > 0) 
		{	
			Messenger.Broadcast<string>(MessageType.TipTool, "夺宝冷却清除成功，花费" + Access.clearCdResult.spendGold  + "金币。");
			// Zeroing the local values makes Update show 00:00:00 in white without waiting for the
			// server.
			Access.coldTime.coldTime[2] = 0;
			Access.coldTime.coldLimit[2] = 0;
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void OnRefresh()
	{
		Dispose();
		Manager.StartCoroutine(GetRankRival());
	}	
	
	void ClickFight(MouseEventForward mef)
	{
		uint sn = (uint)mef.Param;
		// The fight request carries the mode number 3 followed by the treasure and fragment
		// numbers.
		Client.ToBattle(sn, string.Concat("3|", treasureSN, "|", spallSN));
	}

	public int TreasureSN
	{
		get { return treasureSN; }
	}
}
