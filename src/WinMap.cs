/*
 * Builds the campaign map window: a row of main-map buttons and, for the selected main map, a
 * scrolling list of level entries whose card portraits share one packed atlas texture.
 * Initialization either builds from the level record already held or requests it through
 * GetLevelData. GetLevelData polls Access.optionFlag until the reply arrives or about 30 seconds
 * pass. Clicking an unlocked main map reruns GetLevelData for that map, which rebuilds only the
 * level list. Cached portrait textures and the atlas material are owned here and released in
 * Dispose and DisposeSubMap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class WinMap : WinForm
{
	public GameObject item_map;
	public GameObject item_detail_map;
	public Transform mapParent;
	public Transform detailMapParent;
	
	/// <summary>
	/// Portrait textures keyed by card dbsn, reused across main-map switches and destroyed only in
	/// Dispose.
	/// </summary>
	private Dictionary<ushort, Texture2D> roles;
	private Material mergeMat;
	private GameObject[] maps;
	private ItemDetailMap[] subMaps;
	private int curMainMap;
	/// <summary>
	/// Index of the first level with a zero record, which is the list's scroll target; -1 means
	/// every level has a record.
	/// </summary>
	private int curSubIdx = -1;

	public override void Initialization(int value)
	{
		CancelInvoke("DestroySelf");
		Dispose(); //releaseMemory
		roles = new Dictionary<ushort, Texture2D>();
		
		// A value of 1 with a loaded record opens on Manager.battle.MainLevel; anything else
		// fetches the record and opens on its highLevel.
		if (value == 1 && Access.levelRecord.record != null)
		{
			curMainMap = Manager.battle.MainLevel - 1;	//选中当前地图
			curMainMap = Mathf.Max(0, curMainMap);		//开始值为0
			BuildSubMaps();								//创建当前大地图
			BuildMaps();								//创建所有的地图
			Enter();
		}
		else
		{
			Manager.StartCoroutine(GetLevelData(0));
		}
	}
	
	/// <summary>
	/// 获得关卡数据
	/// </summary>
	/// <param name="sn">大地图ID(SN)!!【1.开始】</param>
	/// <returns></returns>
	IEnumerator GetLevelData(int sn)
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		float timeout = 0;
		// The flag is zeroed so the loop waits for the reply to set it: positive means success,
		// negative means failure.
		Access.optionFlag = 0;
		Client.GetGameLevelRecord(sn);
		while (Access.optionFlag == 0)
		{
			// Each pass adds 0.1 and waits 0.1 seconds, so the limit of 30 gives up after about
			// 300 polls.
			timeout += 0.1f;
			if (timeout > 30)
			{
				if (!Active) DestroySelf();
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (Access.optionFlag > 0)
		{
			if (maps != null)
			{
				// Moves the highlight to the new map; sn is 1-based, so sn 3 highlights maps[2].
				maps[curMainMap].GetComponentInChildren<UISprite>().spriteName = "btn_map_normal";
				maps[sn-1].GetComponentInChildren<UISprite>().spriteName = "btn_map_select";
			}
			// An sn of 0 opens the highest unlocked map; for example, a highLevel of 4 gives index
			// 3.
			curMainMap = (sn > 0 ? sn : Access.levelRecord.highLevel) - 1;	//选中当前地图
			BuildSubMaps();													//创建当前大地图
			// Main-map buttons are built only on the first load; later switches keep them.
			if (maps == null)
			{
				BuildMaps();												//创建所有的地图
				Enter();
			}
		}
		else if (Access.optionFlag < 0 && !Active)
		{
			DestroySelf();
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	void BuildMaps()
	{
		//创建所有
		UIDraggablePanel dp = mapParent.GetComponent<UIDraggablePanel>();
		GameData.GameMainLevel[] mainLevels = GameData.GetMainLevel();
		int count = mainLevels.Length;
		maps = new GameObject[count];
		for (int i = 0; i < count; i++)
		{
			GameObject result = NGUITools.AddChild(mapParent.gameObject, item_map, string.Empty);
			result.AddComponent<UIDragPanelContents>().draggablePanel = dp;
			result.GetComponentInChildren<UILabel>().text = mainLevels[i].name;
			if (i == curMainMap)	//这个
				result.GetComponentInChildren<UISprite>().spriteName = "btn_map_select";
			// Maps beyond highLevel get the disabled sprite and no click handler.
			if (i > Access.levelRecord.highLevel - 1)
				result.GetComponentInChildren<UISprite>().spriteName = "btn_map_disable";
			else
				result.AddComponent<MouseEventForward>().SetClick(ClickMainMap, i);
			maps[i] = result;
		}
		mapParent.GetComponent<UIGrid>().Reposition();
		if (!Active) mapParent.gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// 创建小地图
	/// </summary>
	void BuildSubMaps()
	{
		curSubIdx = -1;
		DisposeSubMap();
		UIDraggablePanel dp = detailMapParent.GetComponent<UIDraggablePanel>();
		GameData.GameLevel[] levels = GameData.GetGameLevels(curMainMap + 1);
		// Orders levels by the number after the first comma in sn, so "1,10" sorts after "1,2"
		// numerically rather than as text.
		Array.Sort(levels, delegate(GameData.GameLevel x, GameData.GameLevel y) {
			int fx = ByteConvert.ConvertType<int>(x.sn.Split(',')[1]);
			int fy = ByteConvert.ConvertType<int>(y.sn.Split(',')[1]);
			if (fx > fy) return 1;
			else if (fx < fy) return -1;
			else return 0;
		});
		int count = levels.Length;
		subMaps = new ItemDetailMap[count];
		bool isLock = false;
		
		// Four portraits per level, stored at i*4+j so each packed rect maps back to the same
		// entry and slot.
		Texture2D[] mergedList = new Texture2D[count * 4];
		
		for (int i = 0; i < count; i++)
		{
			GameObject result = NGUITools.AddChild(detailMapParent.gameObject, item_detail_map, string.Empty);
			result.name = "sub_map_" + i.ToString("d2");
			result.AddComponent<UIDragPanelContents>().draggablePanel = dp;
			int record = 0;
			try{
				record = Access.levelRecord.record[i];
			} catch (Exception err) {
				Debug.LogError(err);
			}
			subMaps[i] = result.GetComponent<ItemDetailMap>();
			subMaps[i].CheckDesc();
			subMaps[i].Init(levels[i], record);
			if (record == 0 && curSubIdx < 0)
				curSubIdx = i;
			for (int j = 0; j < 4; j++)
			{
				Texture2D tex = null;
				ushort cardDbSn = levels[i].cards[j].dbsn;
				// A missing key leaves tex null, so only uncached cards are loaded; Remove drops
				// any entry that held a null texture before the new one is added.
				roles.TryGetValue(cardDbSn, out tex);
				if (tex == null)
				{
					tex = GameData.LoadRoleLite(cardDbSn, levels[i].cards[j].rare, false);
					roles.Remove(cardDbSn);
					roles.Add(cardDbSn, tex);
				}
				mergedList[i*4+j] = tex;
			}
			
			// Every level after the first unplayed one loses its fight button. The first unplayed
			// level keeps its button unless it is level 0 of a map beyond highLevel.
			if (isLock)
			{
				Destroy(subMaps[i].btnFight);
			}
			else if (record <= 0)
			{
				isLock = true;
				if (i == 0 && curMainMap > Access.levelRecord.highLevel - 1)
				{
					Destroy(subMaps[i].btnFight);
				}
			}
		}
		//合并贴图
		Texture2D cache = new Texture2D(512, 512, TextureFormat.ARGB32, false);
		// Packs the portraits with one-pixel padding and returns one UV rect per input, in input
		// order.
		Rect[] mergedMapping = cache.PackTextures(mergedList, /*iPadding*/1);
		cache.wrapMode = TextureWrapMode.Clamp;
		cache.filterMode = FilterMode.Trilinear;
		cache.anisoLevel = 4;
		
		if (mergeMat != null)
		{
			if (mergeMat.mainTexture != null)
				Destroy(mergeMat.mainTexture);
			Destroy(mergeMat);
		}
		mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mergeMat.mainTexture = cache;
		if (mergedMapping != null)
		{
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					subMaps[i].cardRole[j].material = mergeMat;
					subMaps[i].cardRole[j].uvRect = mergedMapping[i*4+j];
					subMaps[i].cardRole[j].GetComponent<UIDragPanelContents>().draggablePanel = dp;
				}
			}
		}
		detailMapParent.GetComponent<UITable>().RepositionNow();
		
		//这里定位到哪一个地图
		if (curSubIdx >= 0)
		{
			// Scrolls to the target entry by name, which is why entries are named sub_map_ plus a
			// two-digit index.
			dp.ConstraintChild("sub_map_" + curSubIdx.ToString("d2"), true);
			dp.RestrictWithinBounds(true);
		}
		if (!Active)
			detailMapParent.gameObject.SetActiveRecursively(false);
	}
	
	void ClickMainMap(MouseEventForward mef)
	{
		int selIdx = (int)mef.Param;
		// Reselecting the current map or clicking a locked one does nothing.
		if (selIdx == curMainMap || selIdx > Access.levelRecord.highLevel - 1)
			return;
		StartCoroutine(GetLevelData(selIdx + 1));	//字段是从1开始
	}
	
	void Return()
	{
		Manager.ToHome();
	}
	
	void Home()
	{
		Manager.ToHome();
	}

	protected override IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);
		// Cases 2 and 10 point at fight buttons, so they need at least one and two level entries
		// respectively.
		switch (GameData.User.tutorial)
		{
		case 2:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, subMaps[0].btnFight.transform));
			break;
		case 4:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, GameData.GetTutorialNpc("npc"), Manager.btnBag.transform));
			break;
		case 10:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, subMaps[1].btnFight.transform));
			break;
		case 13:
			StartCoroutine(Tutorial.PlayTutorial(gameObject, Manager.btnHome.transform, Manager.btnCast.transform));
			break;
		case 25:
			if (Access.user.level == 5)
			{
				StartCoroutine(Tutorial.PlayTutorial(gameObject, Manager.btnBag.transform));
			}
			break;
		case 37:
			if (Access.user.level == 10)
			{
				StartCoroutine(Tutorial.PlayTutorial(gameObject, Manager.btnBag.transform));
			}
			break;
		}
	}
	
	/// <summary>
	/// Destroys everything built here, including cached portraits; Initialization calls this first,
	/// so a reopened window starts empty.
	/// </summary>
	public override void Dispose()
	{
		if (maps != null)
		{
			foreach (GameObject go in maps)
			{
				if (go != null)
					Destroy(go);
			}
			maps = null;
			// Destroy takes effect later in the frame, so the children are detached now to keep
			// the layout from counting them.
			mapParent.DetachChildren();
		}
		DisposeSubMap();

		if (roles != null)
		{
			foreach (Texture2D tex in roles.Values)
			{
				if (tex != null)
					Destroy(tex);
			}
			roles.Clear();
			roles = null;
		}
	}
	
	void DisposeSubMap()
	{
		if (subMaps != null)
		{
			foreach (ItemDetailMap map in subMaps)
			{
				if (map != null)
					Destroy(map.gameObject);
			}
			subMaps = null;
			detailMapParent.DetachChildren();
		}
		if (mergeMat != null)
		{
			if (mergeMat.mainTexture != null)
				Destroy(mergeMat.mainTexture);
			Destroy(mergeMat);
			mergeMat = null;
		}
	}
	
	void OnEnable()
	{
		// Each time the window is enabled, every entry rechecks its intro panel scale.
		if (subMaps != null)
		{
			foreach (ItemDetailMap map in subMaps)
			{
				map.CheckDesc();
			}
		}
	}
	
	public MainHallManager Manager
	{
		get
		{
			// Looks the manager up again when the cached field is missing or is not a
			// MainHallManager.
			if (manager == null || !(manager is MainHallManager))
			{
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
}
