/*
 * Shows a one-time chest. Clicking it disables its collider, sets novice_chest to 1 in
 * GameData.User, and starts OpenChest. OpenChest refreshes MainUserInfo, fades in the spinning
 * glow, steps through the first two chest textures, and broadcasts the text of each "row" element
 * in tyro_bag.xml as a green tip, half a second apart. Once every tip is shown, isGet is set, so
 * the next OnClick calls MainHallManager.CheckMainEvent and destroys the chest.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class NoviceChest : MonoBehaviour {
	
	public Texture2D[] chestTexs;
	
	public UITexture chest;
	public UITexture glow;
	
	bool isGet = false;
	
	Vector3 angle = Vector3.zero; // 角度
	
	void Start () {
		chest.GetComponent<MouseEventForward>().SetClick(new Callback(ClickChest));
		chest.mainTexture = chestTexs[0];
		glow.gameObject.active = false;
		
		isGet = false;
	}
	void Update () {
		if(glow.gameObject.active){
			// Clamping the frame time to 0.04 caps each step at 4.8 degrees, so a long frame
			// cannot jump the glow; at 120 degrees per second one turn takes 3 seconds.
			float t = Mathf.Clamp(Time.deltaTime,0,0.04f);
			angle.z -= 120 * t;
			glow.cachedTransform.localEulerAngles = angle;
		}
		
	}
	
	#region 开箱放烟花
	void ClickChest(){
		chest.GetComponent<BoxCollider>().enabled = false;
		GameData.UserData tmp_user = GameData.User;
		tmp_user.novice_chest = 1;
		GameData.User = tmp_user;
		
		StartCoroutine(OpenChest());
	}
	IEnumerator OpenChest(){
		MainUserInfo uinfo = FindObjectOfType(typeof(MainUserInfo)) as MainUserInfo;
		if(uinfo != null){
			uinfo.UpdateUserInfo();
		}		
		
		glow.color = new Color(1,1,1,0);
		glow.gameObject.active = true;
		iTween.ColorTo(glow.gameObject,iTween.Hash("a",1,"time",0.3f));
			
		for(int i=0;i<2;i++){
			chest.mainTexture = chestTexs[i];
			yield return new WaitForSeconds(0.1f);
		}
		yield return new WaitForSeconds(0.12f);
		glow.GetComponent<TweenAlpha>().Play(true);
		glow.GetComponent<TweenScale>().Play(true);
		
		XmlDocument doc = new XmlDocument();
		doc.Load("file://"+Application.persistentDataPath+"/xml/tyro_bag.xml");
		XmlNodeList list = doc.GetElementsByTagName("row");
		foreach(XmlNode node in list){
			Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]"+node.InnerText+"[-]");
			yield return new WaitForSeconds(0.5f);
		}
		isGet = true;
	}
	#endregion
	
	void OnClick () {
		if(isGet){
			MainHallManager main = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
			
			if(main!=null){
				main.CheckMainEvent();
			}
			
			Destroy(gameObject);
		}
	}
}
