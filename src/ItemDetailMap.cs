/*
 * Fills one level entry in the map list with the level's name, intro and star count. It wires each
 * card portrait to a stat tooltip and the fight button to start that level's battle.
 */
using UnityEngine;

public class ItemDetailMap : MonoBehaviour
{
	public GameObject btnFight;
	public UILabel mapName;
	public UILabel mapIntro;
	public UIRepeat stars;
	public Transform introBg;
	public UITexture[] cardRole;
	
	private GameData.NpcCard[] cards;
	private string gameLevel = string.Empty;
	
	void Start()
	{
		btnFight.AddComponent<MouseEventForward>().SetClick(OnFight);
	}
	
	public void Init(GameData.GameLevel data, int record)
	{
		this.gameLevel = data.sn;
		mapName.text = data.name;
		mapIntro.text = data.intro;
		this.cards = data.cards;
		// The record is both the star count and the reveal switch below: with zero stars, card
		// stats show as question marks.
		stars.TotalCount = record;
		if (cards != null)
		{
			for (int i=0; i<cardRole.Length; i++)
			{
				// Slots whose card dbsn is 0 get no click handler, so clicking them shows nothing.
				if (cards[i].dbsn == 0) continue;
				// The part before the first '|' is the tooltip title and the part after it the
				// body; ClickRole splits on that character.
				string msg = GameData.GetRareColorString(cards[i].rare) + cards[i].name + "|";
				if (stars.TotalCount > 0) {
					msg += "种族:" + GameData.GetClan(cards[i].clan).name + "\n力量:" + cards[i].atk + "\n伤害:" + cards[i].dmg + "\n技能:" + GameData.GetSkillString(cards[i].skillSN, cards[i].skillValue);
				} else {
					msg += "种族:" + GameData.GetClan(cards[i].clan).name + "\n力量:???\n伤害:???\n技能:????";
				}
				cardRole[i].GetComponent<MouseEventForward>().SetClick(ClickRole, msg);
			}
		}
	}
	
	void OnFight()
	{
		if (string.IsNullOrEmpty(gameLevel)) return;
		// Commas in sn become '|' and "1|" is prepended, so an sn of "2,3" is sent as "1|2|3".
		Client.ToBattle(0, "1|" + gameLevel.Replace(",", "|"));
	}
	
	public void CheckDesc()
	{
		// A parent scaled below 0.1 in y counts as collapsed, and its whole subtree is
		// deactivated.
		if (introBg.parent.localScale.y < 0.1f)
		{
			introBg.parent.gameObject.SetActiveRecursively(false);
		}
	}
	
	void ClickRole(MouseEventForward mef)
	{
		string msg = (string)mef.Param;
		string[] param = msg.Split('|');
		if (param.Length < 2) return;
		Messenger.Broadcast<string, string>(MessageType.TipTool, param[0], param[1]);
	}
}
