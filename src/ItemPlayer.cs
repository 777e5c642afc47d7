/*
 * Shows one player's row and lets the user inspect that player's four cards. Init stores the
 * player's serial number and card ids. Clicking a role slot either shows a tip straight away or,
 * for VIP users whose slot has no details yet, requests them from Client, waits on
 * Access.optionFlag and replaces the slot with Access.selectData.
 */
using System.Collections;
using UnityEngine;

public class ItemPlayer : MonoBehaviour
{
	public UITexture user_icon;
	public UILabel rank;
	public UILabel player_name;
	public UILabel level;
	public UITexture[] role;
	public GameObject btn_fight;

	uint sn;
	/// <summary>
	/// Four card slots; a dbsn of 0 marks an empty slot, and an sn of 0 means details are not
	/// loaded.
	/// </summary>
	CardData[] data = new CardData[4];

	void Start()
	{
		for (int i=0; i<role.Length; ++i)
		{
			role[i].GetComponent<MouseEventForward>().SetClick(ClickRole, i);
		}
	}

	public void Init(PlayerInfo player)
	{
		sn = player.sn;
		player_name.text = player.nickName;
		level.text = "等级:" + player.level.ToString();
		if (rank != null) rank.text = player.rank.ToString();
		
		for (int i=0; i<4; ++i)
		{
			// A slot whose card cannot be read, for example when cards has fewer than four
			// entries, is left empty.
			try { data[i].dbsn = player.cards[i]; } catch { data[i].dbsn = 0; }
		}
	}
	
	void ClickRole(MouseEventForward mef)
	{
		int idx = (int)mef.Param;
		// Clamped because role may have more entries than the four slots.
		idx = Mathf.Clamp(idx, 0, 3);
		if (data[idx].dbsn==0) return;
		if (Access.user.vip>0 && data[idx].sn==0) StartCoroutine(GetUserCardInfo(idx));
		else ShowCardInfo(idx);
	}

	IEnumerator GetUserCardInfo(int idx)
	{
		float timeout = 0f;
		Access.optionFlag = 0;
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
		Client.GetUserCardInfo(sn, data[idx].dbsn);
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30f)
				yield break;
			yield return new WaitForSeconds(0.1f);
		}
		
		if (Access.optionFlag > 0)
		{
			data[idx] = Access.selectData;
			ShowCardInfo(idx);
		}
		
		Messenger.Broadcast(MessageType.AppStatusBarExit);
	}

	void ShowCardInfo(int idx)
	{
		GameData.Card card = GameData.GetCard(data[idx].dbsn);
		string title = GameData.GetRareColorString(card.rare) + card.name;
		string message = string.Empty;
		if (data[idx].sn != 0)
			message = "等级:" + data[idx].level
					+ "\n星级:" + data[idx].starLv
						+ "\n阵营:" + GameData.GetClan(card.clan).name
							+ "\n攻击:" + data[idx].attack
								+ "\n伤害:" + data[idx].damage
									+ "\n技能:" + GameData.GetSkillString(card.skillSN, data[idx].skillValue);
		else
			message = "等级:??\n星级:??\n阵营:" + GameData.GetClan(card.clan).name
					+ "\n攻击:???\n伤害:???\n技能:????"
					+ "\n[00FF00](升级VIP可查看玩家卡牌信息)[-]";
		Messenger.Broadcast<string,string>(MessageType.TipTool, title, message);
	}

	public uint SN {
		get { return sn; }
	}
}
