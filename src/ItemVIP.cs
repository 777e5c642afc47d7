/*
 * Shows one VIP level's description and cost, sizes the background to the text (relativeSize.y 3
 * gives 3*24+20 = 92), and starts collapsed.
 */
using UnityEngine;

public class ItemVIP : MonoBehaviour {
	
	public UILabel title;
	public UILabel desc;
	public Transform bg;
	
	public void Init (GameData.VipData data){
		desc.text = data.desc;
		title.text = "VIP "+ data.level + " (需充值" + data.gold + "金币)";
		bg.localScale = new Vector3(900, desc.relativeSize.y * 24 + 20, 0);
		bg.parent.gameObject.SetActiveRecursively(false);
	}
}
