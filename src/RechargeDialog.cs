/*
 * Shows a payment form for one amount and posts it to the game server. Init picks the layout: type
 * 1 shows the matching denomination plus serial and password fields, and type 2 shows one locked
 * amount field. The recharge button, wired in Start, routes by that type to OtherPay or AliPay,
 * which check the input, build the form and run WaitForRequest; type 2 replies are parsed as XML
 * and handed to the SDK.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class RechargeDialog : MonoBehaviour {
	
	public GameObject rc_ty_button;
	public GameObject rechargeInput;
	public UILabel show;
	public GameObject widget;
	public GameObject w_1;
	public GameObject w_2;
	public GameObject btn_recharge;
	
	string geRexAStr = "^[0-9]+$";
	string geRexABCStr = "^[A-Za-z0-9]+$";
	
	GameObject[] mItem;
	GameObject input_1;
	GameObject input_2;
	int mIndex;
	int mType;	
	string[] mRcNum;
	string mRcTypeName;
	string rmb;

	// Use this for initialization
	void Start () {
		btn_recharge.GetComponent<MouseEventForward>().SetClick(BtnRecharge);
	}
	
	public void Init (string rc_type_name, string[] rc_num, int type, int _rmb) {
		mRcTypeName = rc_type_name;
		mRcNum = rc_num;
		mType = type;
		rmb = _rmb.ToString();
		// Only the denomination equal to _rmb gets a button, and that button is disabled; the
		// other mItem slots stay null.
		if (rc_num != null){
			mItem = new GameObject[rc_num.Length];
			for (int i = 0; i < rc_num.Length; i++){
				if (rc_num[i] == _rmb.ToString()){
					GameObject go = (GameObject)NGUITools.AddChild(w_1, rc_ty_button, "rc_ty_button_" + i);
					RcTyButton button = go.GetComponent<RcTyButton>();
					button.label.text = rc_num[i];
					button.btn.enabled = false;
					mItem[i] = go;
				}
			}
			w_1.GetComponent<UIGrid>().RepositionNow();
		}
		if (type == 1){
			input_1 = (GameObject)NGUITools.AddChild (w_2, rechargeInput, "input_1");
			RechargeInput inputC = input_1.GetComponent<RechargeInput>();
			inputC.title.text = "序列号";
			input_2 = (GameObject)NGUITools.AddChild (w_2, rechargeInput, "input_2");
			RechargeInput inputC1 = input_2.GetComponent<RechargeInput>();
			inputC1.title.text = "密码";
			inputC1.input.isPassword = true;
			w_2.GetComponent<UIGrid>().RepositionNow();
		} else if (type == 2){
			input_1 = (GameObject)NGUITools.AddChild (w_2, rechargeInput, "input_1");
			RechargeInput inputC = input_1.GetComponent<RechargeInput>();
			inputC.title.text = "金额";
			// Type 2 pre-fills the amount with _rmb and disables the field so it cannot be edited.
			input_1.GetComponent<RechargeInput>().input.text = _rmb.ToString();
			input_1.GetComponent<RechargeInput>().input.enabled = false;
			w_2.GetComponent<UIGrid>().RepositionNow();
		}
	}
	
	public void Exit (){
		Destroy(gameObject);
	}
	//================ Button Events ==================
	void BtnRecharge () {
		if (mType == 1){
			OtherPay();
		} else if (mType == 2){
			AliPay();
		}
	}
	
	// 支付宝支付
	void AliPay () {
		string str = input_1.GetComponent<RechargeInput>().input.text;
		if (str.Length == 0){
			return ;
		}
		// The empty string already returned above; here every character must be a digit, so "30"
		// passes and "3.5" stops the payment.
		if (!JudgeStandardNum(str)){
			return ;
		}
		
		WWWForm form = new WWWForm();
	
		form.AddField("OrderType", "116");
		form.AddField("Denomination", string.Empty);
		form.AddField("CardNO", string.Empty);
		form.AddField("CardPwd", string.Empty);
		// Amount is built by appending "00" to the text, so "30" is sent as "3000".
		form.AddField("Amount", str + "00");
		form.AddField("MerPriv", Access.user.userSN.ToString());
 
        WWW www = new WWW("http://" + GameData.ServerAddress + "/pay_rlsz/req_feiliu.aspx", form);
        StartCoroutine(WaitForRequest(www));
	}
	
	// 其他支付
	void OtherPay () {
		string str = input_1.GetComponent<RechargeInput>().input.text;
		if (str.Length == 0){
			return ;
		}
		// Serial and password must each be non-empty and contain only letters and digits; any
		// failure returns without sending.
		if (!JudgeStandardNumAndABC(str)){
			return ;
		}
		string str1 = input_2.GetComponent<RechargeInput>().input.text;
		if (str1.Length == 0){
			return ;
		}
		if (!JudgeStandardNumAndABC(str1)){
			return ;
		}
		WWWForm form = new WWWForm();
	
		// The orderType indexer throws KeyNotFoundException if mRcTypeName has no entry;
		// Denomination and Amount come from rmb, not from the typed fields.
		form.AddField("OrderType", WinRechargeType.orderType[mRcTypeName]);
		form.AddField("Denomination", rmb);
		form.AddField("CardNO", str);
		form.AddField("CardPwd", str1);
		form.AddField("Amount", rmb + "00");
		form.AddField("MerPriv", Access.user.userSN.ToString());
 
        WWW www = new WWW("http://" + GameData.ServerAddress + "/pay_rlsz/req_feiliu.aspx", form);
        StartCoroutine(WaitForRequest(www));
	}
	
	bool JudgeStandardNum(string text){
		System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(geRexAStr);
        return rex.IsMatch(text);
	}
	
	bool JudgeStandardNumAndABC(string text){
		System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(geRexABCStr);
        return rex.IsMatch(text);
	}
	
    IEnumerator WaitForRequest(WWW www)
    {
        // Suspends the coroutine until the request completes.
        yield return www;

        // check for errors
        if (www.error == null)
        {
			// Type 1 only reports that the order was submitted, while type 2 needs the reply body
			// to continue the payment.
			if (mType == 1){
				Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "你的订单已经提交成功，服务器将效验后通知你支付结果!"); 
			} else if (mType == 2){
				LoadXml(www.text);
			}
			
        } else {
            Debug.Log("WWW Error: " + www.error);
        }
    }	
	
    void LoadXml(string xml){
		XmlDocument xmldoc = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the reply are not fetched.
		xmldoc.XmlResolver = null;
		try{
			xmldoc.LoadXml(xml);
			// SelectSingleNode returns null when Response/RetMsg is missing, and the resulting
			// exception is caught below and printed like a load failure.
			string condition = xmldoc.SelectSingleNode("Response/RetMsg").InnerText;
			// The unescaped message is passed on only when SDKComponent.HasFLSDK is true;
			// otherwise the reply is dropped.
			if (SDKComponent.HasFLSDK){
				SDKComponent.Pay(0, WWW.UnEscapeURL(condition));
			}
		} catch (System.Exception e){
			// 错误记入日志文件
			print(e);
		}
    }
}
