/*
 * Fills a PVP list entry with a fixed icon, name and level text, and points its fight button at a
 * handler that only logs a message.
 */
using UnityEngine;

public class ItemPVP : MonoBehaviour {
	
	public UISprite user_icon;
	public UILabel player_name;
	public UILabel level;
	public UITexture[] role;
	
	public GameObject btn_fight;
	// Use this for initialization
	public void Init () {
		user_icon.spriteName = "user_icon_18";
		player_name.text = "面包很忙";
		level.text = "等级:12";
		
		btn_fight.GetComponent<UIEventListener>().onClick = BtnFight;
	}
	
	void BtnFight (GameObject go){
		print("BtnFight click it");
	}
}
