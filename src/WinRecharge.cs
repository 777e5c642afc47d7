/*
 * Runs the recharge window with three views chosen by ChangeView: 0 lists recharge items, 1 shows
 * the exchange-code input, and 2 lists VIP levels. The list views rebuild their items into a
 * scrollable table each time, after Dispose removes the old ones. Redeeming a code polls
 * Access.optionFlag, and a Recharge message refreshes user info while the window is enabled.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("框体/充值")]
public class WinRecharge : WinForm {
	
	public GameObject perfab_item_recharge;
	public GameObject perfab_item_vip;
	
	public GameObject exchange_layout;
	public UIInput input;
	public GameObject btn_to_exchange;	

	public GameObject btn_recharge;
	public GameObject btn_exchange;
	public GameObject btn_vip;
	
	public Transform scroll_weight;
	
	GameObject[] mItem;
	UIDraggablePanel panel;

	void OnEnable (){
		// Paired with OnDisable so the listener is registered only while the window is enabled and
		// is never added twice.
		Messenger.AddListener(MessageType.Recharge, RechargeSuccess);
	}
	
	void OnDisable (){
		Messenger.RemoveListener(MessageType.Recharge, RechargeSuccess);
	}
	
	// Use this for initialization
	void Start () {
		btn_recharge.GetComponent<MouseEventForward>().SetClick(ClickRecharge);
		// The exchange tab works only when GameData.excodeStatus is set; otherwise its button is
		// destroyed.
		if (GameData.excodeStatus){
			btn_exchange.GetComponent<MouseEventForward>().SetClick(ClickExchange);
		} else {
			Destroy(btn_exchange);
		}
		btn_vip.GetComponent<MouseEventForward>().SetClick(ClickVIP);
		btn_to_exchange.GetComponent<MouseEventForward>().SetClick(ClickToExChange);
	}
	
	public override void Initialization(int value)
	{
		CancelInvoke("DestroySelf");
		if (panel == null){
			panel = scroll_weight.GetComponent<UIDraggablePanel>();
		}
		Dispose();
		initValue = -1;
		Enter();
		ChangeView(value);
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
					// Detaching first matters because Destroy takes effect at the end of the
					// frame; without it the table reposition in the same frame would still lay out
					// the old children.
					go.transform.parent = null;
					Destroy(go);
				}
			}
		}
		mItem = null;
	}
	
	public MainHallManager Manager{
		get {
			if (manager != null && !(manager is MainHallManager)){
			    manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}
	
	void ClickToExChange ()
	{
		StartCoroutine(ExCode());
	}
	
	IEnumerator ExCode()
	{
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
		
	    float timeout = 0;
		// Reset before the request goes out, so the loop waits for this request's answer.
		Access.optionFlag = 0;
		Client.UseExCode(input.text);
	    while (Access.optionFlag == 0)
	    {
	        timeout += 0.1f;
	        // After about 300 polls of 0.1 s the coroutine stops without closing the status bar.
	        if (timeout > 30) yield break;
	        yield return new WaitForSeconds(0.1f);
	    }
		
		if (Access.optionFlag > 0){
			//输入码后重置为""
			input.ClearText();
			//显示提示
			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]"+ Access.error.content + "[-]");
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}

	void Return (){
		Manager.ToHome();
	}
	
	void ClickRecharge ()
	{
		// Clicking the tab that is already shown does nothing.
		if (initValue != 0){
			ChangeView(0);
		} 
	}
	
	void ClickExchange ()
	{
		if (initValue != 1){
			ChangeView(1);
		}
	}
	
	void ClickVIP ()
	{
		if (initValue != 2){
			ChangeView(2);
		}
	}
	
	void ChangeView (int view)
	{
		initValue = view;
		// View 1 hides the scroll list and shows the exchange layout; views 0 and 2 do the
		// reverse.
		scroll_weight.gameObject.SetActiveRecursively(view != 1);
		exchange_layout.SetActiveRecursively(view == 1);
		Dispose();
		if (view == 0){
			GameData.Recharge[] data = GameData.GetRecharge();
			int len = data.Length;
			mItem = new GameObject[len];
			for (int i = 0; i < len; i++){
				GameObject go = NGUITools.AddChild(scroll_weight.gameObject, perfab_item_recharge, "recharge_" + i);
				go.transform.localPosition = new Vector3(450, 0, 0);
				// Linking each item to the panel lets dragging on the item scroll the whole list.
				go.GetComponent<UIDragPanelContents>().draggablePanel = panel;
				go.GetComponent<ItemRecharge>().Init(data[i]);
				mItem[i] = go;
			}
		} else if (view == 2) {
			GameData.VipData[] data = GameData.GetVipData();
			int len = data.Length;
			mItem = new GameObject[len];
			for (int i = 0; i < len; i++){
				GameObject go = NGUITools.AddChild(scroll_weight.gameObject, perfab_item_vip, "vip_" + i);
				go.transform.localPosition = new Vector3(450, 0, 0);
				go.GetComponent<UIDragPanelContents>().draggablePanel = panel;
				go.GetComponent<ItemVIP>().Init(data[i]);
				mItem[i] = go;
			}
		}
		scroll_weight.GetComponent<UITable>().Reposition();
		panel.ConstraintTop(true);
	}
	
	void RechargeSuccess ()
	{
		Manager.userInfo.UpdateUserInfo();
	}
}
