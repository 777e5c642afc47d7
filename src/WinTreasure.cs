/*
 * Shows the player's treasures as a scrollable list and the selected one either as a whole image
 * or as its fragments, and sends equip, unequip, merge and cooldown-clear requests. Initialization
 * picks a preferred treasure sn from how the window was opened, then GetTreasureList requests the
 * list. On success, ApplyTreasure builds the items and packs their icons into one texture, and
 * ChangeToSelect shows the selection through ApplyIntegral or ApplySpall. Every server request
 * resets the shared Access.optionFlag to 0 and polls it every 0.1 s for up to about 30 s; a
 * positive value means success and a negative one failure. The created materials and packed
 * textures belong to this window and are released in the Dispose methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinTreasure : WinForm 
{
	public GameObject				frameParticlePrefab;
	public GameObject				prefabTreasure;
	public GameObject				lightEffect;
	public ParticleSystem			particle;
	public Transform				tTrans;
	/// <summary>
	/// Fragment slots are indexed through ApplyPosIndex, so for treasures with 3 to 6 fragments
	/// this array must reach index 7.
	/// </summary>
	public UISprite[]				spallBgs;
	public UITexture				mainTre;
	public UISprite					mainTreBg;
	public UILabel					btnLabel;
	public UILabel					coldTime;
	public GameObject				btnColdTime;
	public MouseEventForward		btnHelp;
	public UILabel					treNameLab;
	public UILabel					treInfoLab;
	
	/// <summary>
	/// Material for the packed list icons; its texture is created here, so it is freed with
	/// Destroy.
	/// </summary>
	private Material				treMat;
	private Material				splMat;
	/// <summary>
	/// Material for the whole-treasure image; its texture comes from GameData.LoadTreasure and is
	/// freed with Resources.UnloadAsset instead.
	/// </summary>
	private Material				intMat;
	/// <summary>
	/// Cache of loaded fragment textures; Dispose sets it to null, so Initialization must recreate
	/// it before ApplySpall runs.
	/// </summary>
	private Dictionary<string, Texture2D>	spallTexs;
	
	private ItemTreasure[]			treasures;
	private GameObject[]			spalls;
	
	/// <summary>
	/// While true, treasure clicks and the option button are ignored; the merge light animation
	/// sets it and LightOver clears it.
	/// </summary>
	private bool					isAnim=false;
	private ItemTreasure			curTreasure;
	/// <summary>
	/// A value of 0 means no treasure was requested, so ApplyTreasure picks the first unowned one.
	/// </summary>
	private int						selectSN;
	/// <summary>
	/// Accumulates frame time so the cooldown label refreshes about twice a second instead of every
	/// frame.
	/// </summary>
	private float					delta;
	
	private void Start() 
	{
		// The button that carries btnLabel is that label's parent object.
		btnLabel.cachedTransform.parent.GetComponent<MouseEventForward>().SetClick(ClickOption);
		btnColdTime.GetComponent<MouseEventForward>().SetClick(BtnColdTime);
		btnHelp.SetClick(Help);
	}
	
	private void Update() 
	{
		if (delta > 0.5f)
		{
			// Slot 2 of the cooldown arrays is the one shown and cleared by this window; e.g. 3725
			// s gives hours 1, min 2, sec 5, shown as "01:02:05".
			int sec = Access.coldTime.coldTime[2] % 60;
			int min = Access.coldTime.coldTime[2] / 60 % 60;
			int hours = Access.coldTime.coldTime[2] / 3600;
			coldTime.text = hours.ToString("d2") + ":" + min.ToString("d2") + ":" + sec.ToString("d2");
			// The colour is only reset to white here, when the cooldown reaches zero.
			if (Access.coldTime.coldTime[2] == 0)
			{
				coldTime.color = Color.white;
			}
			delta = 0f;
		}
		else
		{
			delta += Time.deltaTime;
		}
	}
	
	public override void Initialization(int value)
	{
		// Cancels any pending delayed DestroySelf so a reopened window is not destroyed, then
		// frees the previous list before rebuilding.
		CancelInvoke("DestroySelf");
		Dispose();
		spallTexs = new Dictionary<string, Texture2D>();
		curTreasure = null;
		if (value == 1) // 从战报跳转到来
		{
			// Takes the third comma-separated field with quotes removed; a value such as "3|1203"
			// selects sn 1203, and any other value leaves selectSN unchanged.
			string target =  Access.reBattleData.Split(',')[2].Replace("'", string.Empty);
			if (target.StartsWith("3|"))
			{
				selectSN = int.Parse(target.Split('|')[1]);
			}
		}
		else if (value == 2) // 从碎片合成界面跳转过来
		{
			try
			{
				// Any failure, including a missing or differently typed window, falls back to no
				// preference.
				selectSN = (WinForm.GetWinForm(WinFormStyle.WinGrab) as WinGrab).TreasureSN;
			}
			catch
			{
				selectSN = 0;
			}
		}
		else
		{
			Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
		}
		
		// Runs on the manager, so the request does not depend on this window's GameObject being
		// active.
		Manager.StartCoroutine(GetTreasureList());
	}
	
	private IEnumerator GetTreasureList()
	{
		float timeout = 0;
		Access.optionFlag = 0;
		Client.GetTresureList();
		while(Access.optionFlag == 0)
		{
			// Counts 0.1 s waits, so more than 300 polls ends the wait.
			timeout += 0.1f;
			if (timeout > 30f)
			{
				// If the window is not showing, it is torn down and the manager's current window
				// is shown again.
				if (!Active)
				{
					DestroySelf();
					Manager.ChangeCurWinForm(Manager.CurWinForm);
				}
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (Access.optionFlag > 0)
		{
			ApplyTreasure();
			// Stays null when ApplyTreasure found no data, in which case Enter is skipped.
			if (treasures != null)
			{
				Enter();
			}
		}
		else if (Access.optionFlag < 0 && !Active)
		{
			DestroySelf();
			Manager.ChangeCurWinForm(Manager.CurWinForm);
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	private void ApplyTreasure()
	{
		DisposeTreasures();
		DisposeSpall();
		
		GameData.Treasure[] tres = GameData.GetTreasure();
		int len = tres.Length;
		// Returning here leaves treasures null, which GetTreasureList checks.
		if (len == 0 || Access.treasureInfo.equipped == null || Access.treasureInfo.info == null)
		{
			return;
		}
		
		// 排序
		System.Array.Sort(tres, delegate(GameData.Treasure x, GameData.Treasure y)
		{
			// At tutorial step 41 and level 10, only the named tutorial treasure is moved to the
			// front, and all other pairs compare equal.
			if (GameData.User.tutorial == 41 && Access.user.level == 10)
			{
				if (x.name == "射日弓")
				{
					return -1;
				}
				else if (y.name == "射日弓")
				{
					return 1;
				}
				return 0;
			}
			
			bool firstHave = HasTreasure(x.sn);
			bool secondHave = HasTreasure(y.sn);
			
			// 都有或都没有,按占地面品质降序
			if (firstHave == secondHave)
			{
				if (x.attribute[0] > y.attribute[0])
				{
					return -1;
				}
				else if (y.attribute[0] > x.attribute[0])
				{
					return 1;
				}
				return 0;
			}
			
			if (firstHave)
			{
				return -1;
			}
			
			return 1;
		});
		
		treasures = new ItemTreasure[len];
		Texture2D[] texs = new Texture2D[len];
		
		UIDraggablePanel dPanel = tTrans.GetComponent<UIDraggablePanel>();
		
		for (int i=0; i<len; i++)
		{
			GameObject go = NGUITools.AddChild(tTrans.gameObject, prefabTreasure);
			// The two-digit name is what ConstraintChild later uses to find the selected item.
			go.name = "treasure_" + i.ToString("d2");
			
			go.GetComponent<UIDragPanelContents>().draggablePanel = dPanel;
			go.GetComponent<MouseEventForward>().SetClick(ClickTreasure, tres[i].sn);
			
			texs[i] = GameData.LoadTreasureLiteWithFrame(tres[i].sn);
			treasures[i] = go.GetComponent<ItemTreasure>();
			treasures[i].Init(tres[i], TreasureServerData(tres[i].sn));
			
			// With no requested sn, the first unowned treasure in sorted order is chosen; if all
			// are owned, ChangeToSelect falls back to the first item.
			if (selectSN == 0 && treasures[i].HaveNum <= 0)
			{
				selectSN = tres[i].sn;
			}
		}
		
		Texture2D packTex = new Texture2D(256, 256, TextureFormat.ARGB32, false);
		// Resizes packTex as needed with 1 px padding and returns one UV rect per input in the
		// same order, so uvs[i] matches treasures[i].
		Rect[] uvs = packTex.PackTextures(texs, 1);
		
		packTex.wrapMode = TextureWrapMode.Clamp;
		packTex.filterMode = FilterMode.Bilinear;
		packTex.anisoLevel = 4;
		
		// Unity's == treats destroyed objects as null, so after DisposeTreasures this block is
		// skipped.
		if (treMat != null)
		{
			if (treMat.mainTexture != null)
			{
				GameObject.Destroy(treMat.mainTexture);
			}
			GameObject.Destroy(treMat);
		}
		treMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		treMat.mainTexture = packTex;
		
		for (int i=0; i<len; i++)
		{
			treasures[i].trePic.material = treMat;
			treasures[i].trePic.uvRect = uvs[i];
			treasures[i].trePic.GetComponent<UIDragPanelContents>().draggablePanel = dPanel;
		}
		
		// Must run after the items exist, because it sets curTreasure, which ConstraintChild below
		// dereferences.
		ChangeToSelect();
		
		tTrans.GetComponent<UIGrid>().RepositionNow();
		dPanel.ConstraintChild(curTreasure.name, true);
		dPanel.RestrictWithinBounds(true);
		
		if (!Active)
		{
			// A list built while the window is hidden is kept inactive.
			tTrans.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// The first info row with a matching sn decides ownership by its count in cur[1]; a treasure
	/// with no row counts as not owned.
	/// </summary>
	private bool HasTreasure(int sn)
	{
		foreach (int[] cur in Access.treasureInfo.info)
		{
			if (cur != null && cur[0] == sn)
			{
				if (cur[1] > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the raw server row for ItemTreasure.Init, or null when the treasure has no row.
	/// </summary>
	private int[] TreasureServerData(int sn)
	{
		foreach (int[] cur in Access.treasureInfo.info)
		{
			if (cur != null && cur[0] == sn)
			{
				return cur;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Does nothing if the selection is unchanged; otherwise it deselects, searches linearly (the
	/// last match wins), and falls back to the first item, which the len check in ApplyTreasure
	/// guarantees exists.
	/// </summary>
	private void ChangeToSelect()
	{
		if (curTreasure != null)
		{
			if (curTreasure.BaseData.sn == selectSN)
			{
				return;
			}
			
			curTreasure.Selected = false;
			curTreasure = null;
		}
		
		foreach (ItemTreasure tre in treasures)
		{
			if (tre.BaseData.sn == selectSN)
			{
				curTreasure = tre;
			}
		}
		
		if (curTreasure == null)
		{
			curTreasure = treasures[0];
		}
		curTreasure.Selected = true;
		UpdateTextInfo();
		
		// 当完整时
		if (curTreasure.HaveNum > 0)
		{
			ApplyIntegral();
		}
		// 缺失
		else
		{
			ApplySpall();
		}
	}
	
	private void UpdateTextInfo()
	{
		treNameLab.text = curTreasure.treName.text;
		// attribute[2] is a 1-based equip slot, so a value of 2 checks equipped[1]; the status
		// reads equipped (green), owned (yellow) or not owned (red).
		treInfoLab.text = curTreasure.treType.text + "\n效果:" + curTreasure.BaseData.intro 
						+ "\n状态:" + (curTreasure.HaveNum > 0 ? (Access.treasureInfo.equipped[curTreasure.BaseData.attribute[2]-1] == curTreasure.BaseData.sn ? "[00FF00]已装备[-]" : "[FFFF00]已获得[-]") : "[FF0000]未获得[-]");
	}
	
	private void ApplyIntegral()
	{
		// Clears fragment objects and the old image first, because both views share mainTre and
		// the slot backgrounds.
		DisposeSpall();
		
		mainTre.enabled = true;
		mainTreBg.spriteName = "treasure_bg_0";
		
		if (intMat != null)
		{
			if (intMat.mainTexture != null)
			{
				Resources.UnloadAsset(intMat.mainTexture);
			}
			GameObject.Destroy(intMat);
		}
		intMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		intMat.mainTexture = GameData.LoadTreasure(curTreasure.BaseData.sn, "b");
		mainTre.material = intMat;
		
		mainTre.GetComponent<MouseEventForward>().SetClick(curTreasure.ClickTip);
		
		// The button offers unequip when this treasure fills its slot, otherwise equip.
		if (Access.treasureInfo.equipped[curTreasure.BaseData.attribute[2] - 1] == curTreasure.BaseData.sn)
		{
			btnLabel.text = "卸 下";
		}
		else
		{
			btnLabel.text = "装 备";
		}
	}
	
	private void ApplySpall()
	{
		DisposeSpall();
		btnLabel.text = "合 成";
		
		// SpallNum has one count per fragment; idxs maps fragment i to its background slot.
		int len = curTreasure.SpallNum.Length;
		int[] idxs = ApplyPosIndex(len);
		spalls = new GameObject[len];
		Transform parent = spallBgs[0].cachedTransform.parent;
		Texture2D[] texs = new Texture2D[len];
		for (int i=0; i<len; i++)
		{
			GameObject go = new GameObject("spall_" + i);
			Transform temTran = go.transform;
			temTran.parent = parent;
			temTran.localPosition = spallBgs[idxs[i]].cachedTransform.localPosition;
			
			if (curTreasure.SpallNum[i] > 0)
			{
				spallBgs[idxs[i]].spriteName = "treasure_bg_1";
				string key = curTreasure.BaseData.sn + "|" + i + 1;
				// TryGetValue leaves null on a miss, which triggers the load below.
				spallTexs.TryGetValue(key, out texs[i]);
				if (texs[i] == null)
				{
					texs[i] = GameData.LoadTreasureSpall(curTreasure.BaseData.sn, i+1);
					// Removed first because Add throws on an existing key.
					spallTexs.Remove(key);
					spallTexs.Add(key, texs[i]);
				}
			}
			else
			{
				spallBgs[idxs[i]].spriteName = "treasure_bg_1";
				
				UISprite temSpr = go.AddComponent<UISprite>();
				temSpr.atlas = mainTreBg.atlas;
				temSpr.spriteName = "sp_grab";
				temSpr.depth = 2;
				temSpr.MakePixelPerfect();
				NGUITools.AddWidgetCollider(go).center = Vector3.zero;
				// An unowned fragment shows a grab icon whose click passes the 1-based fragment
				// index to ClickGrab.
				go.AddComponent<MouseEventForward>().SetClick(ClickGrab, i+1);
			}
			
			spallBgs[idxs[i]].enabled = true;
			
			spalls[i] = go;
		}
		
		Texture2D packTex = new Texture2D(256, 256, TextureFormat.ARGB32, false);
		// Only owned fragments read their rect from uvs below.
		Rect[] uvs = packTex.PackTextures(texs, 1);
		
		packTex.wrapMode = TextureWrapMode.Clamp;
		packTex.filterMode = FilterMode.Bilinear;
		packTex.anisoLevel = 4;
		
		if (splMat != null)
		{
			if (splMat.mainTexture != null)
			{
				GameObject.Destroy(splMat.mainTexture);
			}
			GameObject.Destroy(splMat);
		}
		splMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		splMat.mainTexture = packTex;
		
		for (int i = 0; i < len; i++)
		{
			if (curTreasure.SpallNum[i] > 0)
			{
				spalls[i].transform.localScale = Vector3.one;
				
				GameObject iconGo = new GameObject("icon");
				UITexture temGra = iconGo.AddComponent<UITexture>();
				temGra.cachedTransform.parent = spalls[i].transform;
				// z of -1 places the icon in front of its slot background.
				temGra.cachedTransform.localPosition = new Vector3(0, 0, -1);
				temGra.material = splMat;
				temGra.uvRect = uvs[i];
				temGra.MakePixelPerfect();
				
				GameObject countObject = new GameObject("count");
				UILabel temLab =  countObject.AddComponent<UILabel>();
				temLab.cachedTransform.parent = spalls[i].transform;
				temLab.cachedTransform.localPosition = new Vector3(0, -40, 0);
				temLab.font = Manager.mainFont;
				temLab.text = curTreasure.SpallNum[i].ToString();
				temLab.depth = 2;
				temLab.MakePixelPerfect();
				
				NGUITools.AddWidgetCollider(spalls[i]).center = Vector3.zero;
				spalls[i].AddComponent<MouseEventForward>().SetClick(ClickSpall, i+1);
			}
		}
		
		mainTre.enabled = false;
		// With no whole image shown, clicking it must not open the treasure tip.
		mainTre.GetComponent<MouseEventForward>().ClearEvent();
		
		if (!Active)
		{
			parent.gameObject.SetActiveRecursively(false);
		}
	}
	
	public override void Dispose()
	{
		DisposeTreasures();
		DisposeSpall();
		if (intMat != null)
		{
			if (intMat.mainTexture != null)
			{
				Resources.UnloadAsset(intMat.mainTexture);
			}
			GameObject.Destroy(intMat);
		}
		if (spallTexs != null)
		{
			foreach (Texture2D cur in spallTexs.Values)
			{
				if (cur != null)
				{
					Resources.UnloadAsset(cur);
				}
			}
			spallTexs.Clear();
			spallTexs = null;
		}
	}
	
	private void DisposeTreasures()
	{
		if (treasures != null)
		{
			// Detaching first takes the children off the grid at once, since Destroy only takes
			// effect after the current frame.
			tTrans.DetachChildren();
			foreach (ItemTreasure tTre in treasures)
			{
				if (tTre != null)
				{
					Destroy(tTre.gameObject);
				}
			}
			treasures = null;
		}
		if (treMat != null)
		{
			if (treMat.mainTexture != null)
			{
				GameObject.Destroy(treMat.mainTexture);
			}
			GameObject.Destroy(treMat);
		}
	}
	
	private void DisposeSpall()
	{
		// The image is cleared here as well, so ApplyIntegral must set its material again after
		// calling this.
		mainTre.material = null;
		mainTre.mainTexture = null;
		
		mainTreBg.spriteName = "treasure_bg_1";
		
		if (spalls != null)
		{
			foreach (GameObject spall in spalls)
			{
				if (spall != null)
				{
					Destroy(spall);
				}
			}
		}
		
		// All slot backgrounds are hidden; ApplySpall enables only the ones it uses.
		foreach (UISprite spBg in spallBgs)
		{
			spBg.enabled = false;
		}
		
		if (splMat != null)
		{
			if (splMat.mainTexture != null)
			{
				GameObject.Destroy(splMat.mainTexture);
			}
			GameObject.Destroy(splMat);
		}
	}
	
	protected override IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.ChangeCurWinForm(this);
		
		switch (GameData.User.tutorial)
		{
		case 41:
			// Points at the third fragment, which needs the tutorial treasure sorted first,
			// selected and shown as at least three fragments.
			if (Access.user.level == 10)
			{
				StartCoroutine(Tutorial.PlayTutorial(gameObject, spalls[2].transform));
			}
			break;
		case 44:
			if (Access.user.level == 10)
			{
				StartCoroutine(Tutorial.PlayTutorial(gameObject, btnLabel.cachedTransform.parent, btnLabel.cachedTransform.parent, GameData.GetTutorialNpc("npc")));
			}
			break;
		}
	}
	
	private void ClickTreasure(MouseEventForward mef)
	{
		if (isAnim)
		{
			return;
		}
		// Param carries the treasure sn registered in ApplyTreasure.
		selectSN = (int)mef.Param;
		
		ChangeToSelect();
	}
	
	private void ClickSpall(MouseEventForward mef)
	{
		if (curTreasure != null)
		{
			int index = (int)mef.Param;
			// Param is a 1-based fragment index, hence index-1.
			Messenger.Broadcast<string, string>(MessageType.TipTool, curTreasure.treName.text + "碎片" + index, "数量:" + curTreasure.SpallNum[index-1]);
		}
	}
	
	private void ClickGrab(MouseEventForward mef)
	{
		if (curTreasure != null)
		{
			int index = (int)mef.Param;
			// Packs sn and fragment into one int, e.g. sn 1203, fragment 2 gives 12032.
			Manager.ShowWinForm(WinFormStyle.WinGrab, curTreasure.BaseData.sn * 10 + index);
		}
	}

	private void ClickOption()
	{
		if (curTreasure != null && !isAnim)
		{
			StartCoroutine(OnOption());
		}
	}
	
	private IEnumerator OnOption()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍后...");
		float timeout = 0;
		Access.optionFlag = 0;
		// An unowned treasure is merged, an equipped one is unequipped, and any other owned
		// treasure is equipped.
		string option = "merge";
		if (curTreasure.HaveNum > 0)
		{
		if (Access.treasureInfo.equipped[curTreasure.BaseData.attribute[2] - 1] == curTreasure.BaseData.sn)
		{
			option = "unequ";
		}
		else
		{
			option = "equip";
		}
		}
		
		Client.TreasureOption(curTreasure.BaseData.sn, option);
		
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30f)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (Access.optionFlag > 0)
		{
			switch (Access.treasureOption.option)
			{
			case 1:
				// With effects, each fragment sends a light to the main image and LightOver
				// finishes the merge; without them, the merge is shown at once.
				if (Access.effect)
				{
					isAnim = true;
					int sLen = spalls.Length;
					if (spalls != null && sLen > 0)
					{
						for (int i = 0; i < sLen; i++)
						{
							ForceMove fm = NGUITools.AddChild(mainTreBg.cachedTransform.parent.gameObject, lightEffect).GetComponent<ForceMove>();
							fm.name = "light_" + i;
							fm.transform.localScale = new Vector3(100, 100, 100);
							fm.transform.localPosition = spalls[i].transform.localPosition + new Vector3(0, 0, -10);
							fm.destination = mainTreBg.cachedTransform.localPosition + new Vector3(0, 0, -10);
							fm.deviation = new Vector3(20, 20, 20);
							fm.forceAmount = 2000;
							// The start velocity points 120° away from the direct line to the
							// target.
							Vector3 direction = ToolHelper.RotateZ(fm.destination - fm.transform.localPosition, 120f).normalized;
							fm.velocity = direction * 800;
							fm.moveOver = LightOver;
							fm.playOnAwake = true;
							ParticleSystem ps = fm.GetComponent<ParticleSystem>();
							ps.startColor = GameData.GetRareColor(curTreasure.BaseData.attribute[0]);
							ps.Emit(200);
						}
					}
					
					// Fragments are removed shortly after their lights are launched.
					yield return new WaitForSeconds(0.3f);
					if (spalls != null)
					{
						foreach (GameObject spall in spalls)
						{
							if (spall != null)
							{
								Destroy(spall);
							}
						}
					}
				}
				else
				{
					particle.startColor = GameData.GetRareColor(curTreasure.BaseData.attribute[0]);
					particle.Emit(200);
					
					curTreasure.SetHave();
					
					ApplyIntegral();
				}
				break;
			case 2:
				// The server's slot array replaces the local one so labels and the next option
				// reflect the new state.
				Access.treasureInfo.equipped = Access.treasureOption.equip;
				btnLabel.text = "卸 下";
				break;
			case 3:
				Access.treasureInfo.equipped = Access.treasureOption.equip;
				btnLabel.text = "装 备";
				break;
			}
			UpdateTextInfo();
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	/// <summary>
	/// Runs for every light that arrives; only a call made while the main particle is idle and the
	/// treasure is still unowned completes the merge and clears isAnim.
	/// </summary>
	private void LightOver(ForceMove fm)
	{
		fm.GetComponent<ParticleSystem>().Emit(200);
		fm.GetComponent<ParticleSystem>().Stop();
		Destroy(fm.gameObject, 1f);
		
		if (!particle.isPlaying && curTreasure.HaveNum <= 0)
		{
			particle.startColor = GameData.GetRareColor(curTreasure.BaseData.attribute[0]);
			particle.Emit(200);
			
			NGUITools.AddChild(mainTre.cachedTransform.parent.gameObject, frameParticlePrefab).GetComponent<FrameParticle>().Play(Vector3.zero, new Vector3(128, 128), particle.startColor);
			
			curTreasure.SetHave();
			
			ApplyIntegral();
			UpdateTextInfo();
			
			isAnim = false;
		}
	}
	
	private void Help()
	{
		Manager.Help.Enter("4|1");
	}
	
	private void Return()
	{
		Manager.ToHome();
	}
	
	private void Home()
	{
		Manager.ToHome();
	}
	
	/// <summary>
	/// Slot maps, e.g. 3 fragments use 1,5,7; 4 use 1,3,4,6; 5 use 1,3,4,5,7; 6 use 1,3,4,5,6,7;
	/// any other count uses 0 to len-1.
	/// </summary>
	private int[] ApplyPosIndex(int len)
	{
		int[] temIndex = new int[len];
		switch (len)
		{
		case 3:
			temIndex[0] = 1;
			temIndex[1] = 5;
			temIndex[2] = 7;
			break;
		case 4:
			temIndex[0] = 1;
			temIndex[1] = 3;
			temIndex[2] = 4;
			temIndex[3] = 6;
			break;
		case 5:
			temIndex[0] = 1;
			for (int i = 1; i < 4; i++)
			{
				temIndex[i] = i + 2;
			}
			temIndex[4] = 7;
			break;
		case 6:
			temIndex[0] = 1;
			for (int i = 1; i < 6; i++)
			{
				temIndex[i] = i + 2;
			}
			break;
		default:
			for (int i = 0; i < len; i++)
			{
				temIndex[i] = i;
			}
			break;
		}
		return temIndex;
	}
	
	private void BtnColdTime()
	{
		if (Access.coldTime.coldTime[2] > 0)
		{
			// The quoted price is one gold per started 600 s, e.g. 3725 s gives 7; the charge
			// actually reported comes from clearCdResult.
			Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "是否花费" + Mathf.CeilToInt(Access.coldTime.coldTime[2] / 600f) + "金币清除挑战冷却时间？", 
				SystemBoxStyle.Choose, delegate(bool confirmed)
				{
					if (confirmed)
					{
						StartCoroutine(ClearCD());
					}
				});
		}
	}
	
	private IEnumerator ClearCD()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
		float timeout = 0;
		Access.optionFlag = 0;
		
		Client.ClearCD("db_cd", "clear");
		
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30f)
			{
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if (Access.optionFlag > 0)
		{
			Messenger.Broadcast<string>(MessageType.TipTool, "夺宝冷却清除成功，花费" + Access.clearCdResult.spendGold + "金币。");
			// Zeroing the local values makes Update show 00:00:00 and turn the label white.
			Access.coldTime.coldTime[2] = 0;
			Access.coldTime.coldLimit[2] = 0;
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}
	
	public MainHallManager Manager
	{
		get
		{
			// Looks the manager up again whenever the cached field is null or of another type.
			if (manager == null || !(manager is MainHallManager))
			{
				manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
    
}
