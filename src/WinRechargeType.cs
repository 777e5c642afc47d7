/*
 * Runs the window that lists payment methods for one amount and shares its tables with
 * ItemRechargeType and RechargeDialog through static dictionaries. Awake fills those tables.
 * Initialization stores the amount, and ApplyLayout adds one ItemRechargeType per method that
 * offers it, with only the first listed one expanded. Return closes an open RechargeDialog and
 * restores the list, or goes back to the recharge window when none is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WinRechargeType : WinForm {
	
	public GameObject item_rc_ty;
	public UILabel title;
	public GameObject scroll_weight;
	
	/// <summary>
	/// rcType maps a method name to its sub-options, rcCard maps a card name to its denominations
	/// as strings, and orderType maps a card name to the code sent as OrderType.
	/// </summary>
	public static Dictionary<string, string[]> rcType = new Dictionary<string, string[]>();
	public static Dictionary<string, string[]> rcCard = new Dictionary<string, string[]>();
	public static Dictionary<string, string> orderType = new Dictionary<string, string>();

	string[] rc_type_icon = new string[] { "mobile_icon", "alipay_icon", "gamec_icon" };
	
	string[] rc_type = new string[] { "充值卡充值", "支付宝充值", "游戏卡充值"};
	string[] rc_rcc = new string[] { "移动", "联通", "电信"};
	string[] rc_yd_num = new string[] { "10", "20", "30", "50", "100", "300", "500" };
	string[] rc_lt_num = new string[] { "20", "30", "50", "100", "300", "500" };
	string[] rc_dx_num = new string[] { "50", "100" };
	/// <summary>
	/// A single "0" marks the method without sub-options; ItemRechargeType turns it into one
	/// clickable entry.
	/// </summary>
	string[] rc_apc = new string[] { "0" };
	
	string[] rc_gamec = new string[] { "骏网", "盛大", "网易", "征途", "完美", "搜狐", "久游", "天下", "纵游", "天宏", "Q币" };
	string[] rc_jw_num = new string[] { "5", "10", "30", "50" };
	string[] rc_sd_num = new string[] { "5", "10", "30", "100" };
	string[] rc_wy_num = new string[] { "10", "20", "30", "50" };
	string[] rc_zt_num = new string[] { "10", "20", "30", "50" };
	string[] rc_wm_num = new string[] { "15", "30", "50", "100" };
	string[] rc_sh_num = new string[] { "5", "10", "30", "100" };
	string[] rc_jy_num = new string[] { "5", "10", "30", "50" };
	string[] rc_tx_num = new string[] { "5", "10", "30", "50" };
	string[] rc_zy_num = new string[] { "5", "10", "30", "50" };
	string[] rc_th_num = new string[] { "5", "10", "30", "50" };
	string[] rc_qb_num = new string[] { "5", "10", "15", "20", "30", "60", "100", "200" };
	
	GameObject[] mItem;
	UIDraggablePanel panel;
	int rmb;
	
	void Awake () {
		InitData();
	}
	// Use this for initialization
	void Start () {
		
	}
	
	//----------------- data
	void InitData () {
		// The statics outlive each window and Dictionary.Add throws on a duplicate key, so every
		// key is removed before it is added again when a new instance wakes.
		for (int i = 0; i < rc_type.Length; i++){
			if (rcType.ContainsKey(rc_type[i])){
				rcType.Remove(rc_type[i]);
			}
		}
		for (int i = 0; i < rc_rcc.Length; i++){
			if (rcCard.ContainsKey(rc_rcc[i])){
				rcCard.Remove(rc_rcc[i]);
			}
			if (orderType.ContainsKey(rc_rcc[i])){
				orderType.Remove(rc_rcc[i]);
			}
		}
		for (int i = 0; i < rc_gamec.Length; i++){
			if (rcCard.ContainsKey(rc_gamec[i])){
				rcCard.Remove(rc_gamec[i]);
			}
			if (orderType.ContainsKey(rc_gamec[i])){
				orderType.Remove(rc_gamec[i]);
			}
		}
		rcType.Add(rc_type[0], rc_rcc);
		rcType.Add(rc_type[1], rc_apc);
		rcType.Add(rc_type[2], rc_gamec);
		
		rcCard.Add(rc_rcc[0], rc_yd_num);
		rcCard.Add(rc_rcc[1], rc_lt_num);
		rcCard.Add(rc_rcc[2], rc_dx_num);
		rcCard.Add(rc_gamec[0], rc_jw_num);
		rcCard.Add(rc_gamec[1], rc_sd_num);
		rcCard.Add(rc_gamec[2], rc_wy_num);
		rcCard.Add(rc_gamec[3], rc_zt_num);
		rcCard.Add(rc_gamec[4], rc_wm_num);
		rcCard.Add(rc_gamec[5], rc_sh_num);
		rcCard.Add(rc_gamec[6], rc_jy_num);
		rcCard.Add(rc_gamec[7], rc_tx_num);
		rcCard.Add(rc_gamec[8], rc_zy_num);
		rcCard.Add(rc_gamec[9], rc_th_num);
		rcCard.Add(rc_gamec[10], rc_qb_num);
		
		orderType.Add(rc_gamec[0], "101");
		orderType.Add(rc_gamec[1], "102");
		orderType.Add(rc_gamec[2], "109");
		orderType.Add(rc_gamec[3], "104");
		orderType.Add(rc_gamec[4], "110");
		orderType.Add(rc_gamec[5], "111");
		orderType.Add(rc_gamec[6], "107");
		orderType.Add(rc_gamec[7], "114");
		orderType.Add(rc_gamec[8], "113");
		orderType.Add(rc_gamec[9], "115");
		orderType.Add(rc_gamec[10], "105");
		orderType.Add(rc_rcc[0], "103");
		orderType.Add(rc_rcc[1], "106");
		orderType.Add(rc_rcc[2], "112");
	}
	
	public override void Initialization(int value)
	{
		CancelInvoke("DestroySelf");
		if (panel == null){
			panel = scroll_weight.GetComponent<UIDraggablePanel>();
		}
		Dispose();
		// value is the amount to pay; only methods and cards that offer it are listed.
		rmb = value;
		title.text = "请选择充值方式";
		Enter();
		ApplyLayout();
	}

	protected override System.Collections.IEnumerator OnEnter()
	{
		yield return new WaitForSeconds(0.2f);
		
		Manager.ChangeCurWinForm(this);
	}
	
	public override void Dispose () {
		if (mItem != null){
			foreach (GameObject go in mItem){
				if (go != null){
					go.transform.parent = null;
					Destroy(go);
				}
			}
		}
		mItem = null;
	}
	
	public override void Exit (){
		// The window is deactivated and its items freed at once; the object itself is destroyed 10
		// seconds later unless Initialization cancels that call first.
		Active = false;
		Dispose();
		Resources.UnloadUnusedAssets();
		//彻底清除没用资源
		Invoke("DestroySelf", 10);
	}
	
	public MainHallManager Manager{
		get {
			// Finds and caches the MainHallManager when the inherited field is empty or holds
			// another type.
			if (manager == null || !(manager is MainHallManager)){
			    manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
	
	void Return () {
		RechargeDialog rdC = FindObjectOfType(typeof(RechargeDialog)) as RechargeDialog;
		if (rdC != null){
			rdC.Exit();
			// LoadRechargeDialog hid the list, and re-enabling it recursively also re-enables the
			// collapsed bodies, so those with y scale 0 are switched off again.
			if (!scroll_weight.active){
				scroll_weight.SetActiveRecursively(true);
			}
			for (int i = 0; i < mItem.Length; i++){
				if (mItem[i] != null){
					ItemRechargeType irtC = mItem[i].GetComponent<ItemRechargeType>();
					if (irtC.bg.parent.transform.localScale.y == 0){
						irtC.bg.parent.gameObject.SetActiveRecursively(false);
					}
				}
			}
			title.text = "请选择充值方式";
		} else {
			// With no dialog open, going back shows the recharge window at view 0.
			Manager.ShowWinForm(WinFormStyle.WinRecharge, 0);
		}
	}
	
	void Home (){
		Manager.ToHome();
	}
	
	void ApplyLayout () {
		bool first = true;
		// One slot per method; methods not listed leave null slots, which Dispose and Return skip.
		mItem = new GameObject[rc_type.Length];
		for (int i = 0; i < rc_type.Length; i++){
			if (rcType.ContainsKey(rc_type[i])){
				// The single-option method is always listed; the others only when one of their
				// cards offers rmb.
				if (rc_type[i] == "支付宝充值" || ContainSelect(rcType[rc_type[i]])){
					GameObject go = (GameObject)NGUITools.AddChild(scroll_weight, item_rc_ty, "item_rc_ty_"+i);
					go.transform.localPosition = new Vector3(450, 0, 0);
					go.GetComponent<UIDragPanelContents>().draggablePanel = panel;
					ItemRechargeType irtC = go.GetComponent<ItemRechargeType>();
					irtC.title.text = rc_type[i];
					irtC.icon.spriteName = rc_type_icon[i];
					irtC.Init(ChangeTitle, rcType[rc_type[i]], rmb);
					// With rmb 100 the phone cards (i 0) stay expanded, while the single-option
					// method and the game cards collapse to y scale 0 and are deactivated; with
					// rmb 15 the phone cards are skipped and both remaining entries start
					// collapsed.
					if (!first || rc_type[i] == "支付宝充值"){
						irtC.bg.parent.transform.localScale = new Vector3(1, 0, 1);
						irtC.bg.parent.gameObject.SetActiveRecursively(false);
					}
					first = false;
					mItem[i] = go;
				}
			}
		}
		scroll_weight.GetComponent<UITable>().RepositionNow();
	}
	
	/// <summary>
	/// Passed to each item so that the dialog's title replaces the window title.
	/// </summary>
	void ChangeTitle(string str){
		title.text = str;
	}
	
	/// <summary>
	/// True if the denominations of any sub-option include rmb, compared as strings.
	/// </summary>
	bool ContainSelect(string[] str){
		if (str == null){
			return false;
		}
		for (int j = 0; j < str.Length; j++){
			if (rcCard.ContainsKey(str[j])){
				for (int i = 0; i < rcCard[str[j]].Length; i++){
					if (rcCard[str[j]][i] == rmb.ToString()){
						return true;
					}
				}
			}
		}
		return false;
	}
}
