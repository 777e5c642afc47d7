/*
 * Builds one payment-method entry of the recharge-type list. A lone "0" option makes the whole
 * entry clickable; otherwise one button is added per sub-option whose rcCard denominations include
 * the chosen amount, and the background is sized in rows of five. Either kind of click opens a
 * RechargeDialog beside the list and sends its title back through the callback given to Init.
 */
using UnityEngine;

public class ItemRechargeType : MonoBehaviour {
	
	public GameObject rechargeDialog;
	public GameObject rc_ty_button;
	public UISprite icon;
	public UILabel title;
	public Transform bg;
	public UIGrid allBtn;
	
	GameObject[] mItem;
	string mRcTypeName;
	Callback<string> callBack;
	int rmb;
	
	public void Init (Callback<string> cb, string[] btnStr, int _rmb) {
		if (btnStr == null){
			return;
		}
		callBack = cb;
		rmb = _rmb;
		// A lone "0" entry has no sub-options, so its click tween is removed and a click on the
		// entry goes straight to a type 2 dialog.
		if (btnStr.Length == 1 && btnStr[0] == "0"){
			UIButtonTween btnTween = GetComponent<UIButtonTween>();
			if (btnTween != null){
				Destroy(btnTween);
			}
			GetComponent<MouseEventForward>().SetClick(BtnItemClick);
			return ;
		}
		int len = 0;
		for (int i = 0; i < btnStr.Length; i++){
			if (ContainSelect(btnStr[i])){
				len += 1;
			}
		}
		mItem = new GameObject[len];
		for (int i = 0; i < btnStr.Length; i++){
			if (ContainSelect(btnStr[i])){
				GameObject go = (GameObject)NGUITools.AddChild(allBtn.gameObject, rc_ty_button, "rc_ty_button_" + i);
				RcTyButton button = go.GetComponent<RcTyButton>();
				button.label.text = btnStr[i];
				button.btn.GetComponent<MouseEventForward>().SetClick(BtnClick, btnStr[i]);
			}
		}
		// Rows of five: with 10 buttons len becomes 9 and 9/5 = 1, so the height is 85*2 - 10*1 =
		// 160 and the grid moves to y -47.25, while 1 to 5 buttons keep 85 and -44.5.
		len -= 1; // 下标
		bg.localScale = new Vector3(900, 85 * (len / 5 + 1) - 10*(len / 5), 0);
		allBtn.transform.localPosition = new Vector3(-346, -44.5f - 2.75f * (len / 5), 0);
		allBtn.RepositionNow();
	}
	
	/// <summary>
	/// True when rcCard lists the current rmb among str's denominations, compared as strings; rmb
	/// 20 against {"50","100"} gives false.
	/// </summary>
	bool ContainSelect(string str){
		if (str == null){
			return false;
		}
		
		if (WinRechargeType.rcCard.ContainsKey(str)){
			for (int i = 0; i < WinRechargeType.rcCard[str].Length; i++){
				if (WinRechargeType.rcCard[str][i] == rmb.ToString()){
					return true;
				}
			}
		}
		return false;
	}
	
	void BtnClick(MouseEventForward mef) {
		mRcTypeName = (string)mef.Param;
		if (WinRechargeType.rcCard.ContainsKey(mRcTypeName)){
			LoadRechargeDialog(WinRechargeType.rcCard[mRcTypeName], 1);
		}
	}
	
	void BtnItemClick(){
		LoadRechargeDialog(null, 2);
	}
	
	/// <summary>
	/// Hides the list that holds this entry, then adds the dialog to the list's parent so the
	/// dialog stays visible.
	/// </summary>
	void LoadRechargeDialog(string[] num, int type){
		if (transform.parent.gameObject.active){
			transform.parent.gameObject.SetActiveRecursively(false);
		}
		GameObject go = (GameObject)NGUITools.AddChild(transform.parent.parent.gameObject, rechargeDialog, "rechargeDialog");
		go.transform.localPosition = new Vector3(-428, 12, -5);
		go.GetComponent<RechargeDialog>().Init(mRcTypeName, num, type, rmb);
		string dialogTitle = null;
		if (type == 1){
			// The three names in rc_rcc get the phone-credit title; every other card name gets the
			// game-card title.
			if (mRcTypeName == "移动" || mRcTypeName == "联通" || mRcTypeName == "电信"){
				dialogTitle = mRcTypeName + "手机话费充值";
			} else {
				dialogTitle = mRcTypeName + "游戏卡充值";
			}
		} else if (type == 2){
			dialogTitle = "支付宝充值";
		}
		callBack(dialogTitle);
	}
}
