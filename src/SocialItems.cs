/*
 * Two NGUI row components for the social window. ItemMessage shows one message and manages its
 * unread tag. ItemSocial shows one player with four card slots. WinSocial fills the public widgets
 * and wires the buttons, then sets MessageSN and IsNew or calls Init. Each row handles its own
 * clicks and talks to the server through Client. ItemSocial waits for a reply by polling the
 * shared Access.optionFlag, so it depends on that flag being set when the response arrives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// 留言条目
/// </summary>
public class ItemMessage : MonoBehaviour
{
    public GameObject tagPrefab;
    public MouseEventForward btnDelete;
    public MouseEventForward btnMessage;
    public UILabel content;
    public UILabel playerName;
    public UILabel playerLv;
    public UILabel time;
    public UITexture playerAvatar;
    public GameObject newTag;
    public int MessageSN;
    bool isNew;

    void Start()
    {
        // The container that holds the message body starts hidden on every row.
        content.cachedTransform.parent.gameObject.SetActiveRecursively(false);
    }

    void OnClick()
    {
        // Only an unread row reports itself. A read row sends nothing, so the see request goes out
        // at most once until IsNew is set true again.
        if (isNew)
        {
            Client.PlayerMessage("see|" + MessageSN, "");
            IsNew = false;
        }
    }

    public bool IsNew
    {
        get { return isNew; }
        set
        {
            // Setting true creates the tag from tagPrefab the first time, at a fixed offset and
            // tilted 30 degrees, and reactivates it after that. Setting false destroys the tag
            // instead of hiding it, so a later true builds a fresh one.
            isNew = value;
            if (isNew)
            {
                if (newTag == null)
                {
                    newTag = NGUITools.AddChild(gameObject, tagPrefab, "new_tag");
                    newTag.GetComponent<UIWidget>().MakePixelPerfect();
                    newTag.transform.localPosition = new Vector3(-423, 18, -0.5f);
                    newTag.transform.localEulerAngles = new Vector3(0, 0, 30);
                }
                else
                {
                    newTag.active = true;
                }
            }
            else
            {
                if (newTag != null) Destroy(newTag);
            }
        }
    }
}

/// <summary>
/// 社交条目
/// </summary>
public class ItemSocial : MonoBehaviour
{
    public UITexture user_icon;
    public UILabel player_name;
    public UILabel level;
    public UITexture[] role;
    public GameObject btn_fight;
    public MouseEventForward btn_message;
    public MouseEventForward btn_delete;

    /// <summary>
    /// Exactly four card slots. ClickRole clamps the index into 0..3 to match.
    /// </summary>
    CardData[] data = new CardData[4];

    uint mPlayerSN;

    void Start()
    {
        btn_fight.GetComponent<MouseEventForward>().SetClick(BtnFight);

        // Each role texture forwards its click with its slot index as the parameter, and ClickRole
        // reads it back from mef.Param.
        for (int i = 0; i < role.Length; i++)
        {
            role[i].GetComponent<MouseEventForward>().SetClick(ClickRole, i);
        }
    }

    /// <summary>
    /// Only dbsn is written into each slot. Other CardData fields keep whatever an earlier fetch
    /// stored until GetUserCardInfo replaces the whole slot.
    /// </summary>
    public void Init(PlayerInfo info)
    {
        mPlayerSN = info.sn;
        player_name.text = info.nickName;
        level.text = "Lv:" + info.level;

        for (int i = 0; i < 4; ++i)
        {
            // If info.cards has fewer than four entries, the missing slots get dbsn 0, which
            // ClickRole treats as empty.
            try
            {
                data[i].dbsn = info.cards[i];
            }
            catch
            {
                data[i].dbsn = 0;
            }
        }
    }

    void BtnFight()
    {
        Client.ToBattle(mPlayerSN, "4");
    }

    void ClickRole(MouseEventForward mef)
    {
        int index = (int)mef.Param;
        index = Mathf.Clamp(index, 0, 3);
        // An empty slot is ignored. Stats are fetched only for VIP users and only while sn is
        // still 0. After a fetch, later clicks go straight to ShowCardInfo.
        if (data[index].dbsn == 0) return;

        if (Access.user.vip > 0 && data[index].sn == 0)
        {
            StartCoroutine(GetUserCardInfo(index));
        }
        else
        {
            ShowCardInfo(index);
        }
    }

    IEnumerator GetUserCardInfo(int idx)
    {
        float timeout = 0;
        Access.optionFlag = 0;
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        Client.GetUserCardInfo(mPlayerSN, data[idx].dbsn);

        // Polls in 0.1 s steps for the flag to leave 0 and gives up after about 30 s. A positive
        // flag replaces the slot with Access.selectData; a negative one leaves the slot unchanged.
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
            data[idx] = Access.selectData;
            ShowCardInfo(idx);
        }

        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    private void ShowCardInfo(int idx)
    {
        GameData.Card card = GameData.GetCard(data[idx].dbsn);
        string title = GameData.GetRareColorString(card.rare) + card.name;
        string content = string.Empty;
        // A non-zero sn means full stats were fetched, so real values are shown. Otherwise only
        // the card name is known and the stats are masked with a prompt to upgrade VIP.
        if (data[idx].sn != 0)
        {
            content = "等级:" + data[idx].level + "\n"
                + "星级:" + data[idx].starLv + "\n"
                + "攻击:" + data[idx].attack + "\n"
                + "伤害:" + data[idx].damage + "\n"
                + "技能:" + GameData.GetSkillString(card.skillSN, data[idx].skillValue);
        }
        else
        {
            content = "等级:??\n"
                + "攻击:???\n"
                + "伤害:???\n"
                + "技能:????\n"
                + "[00FF00](升级VIP可查看玩家卡牌信息)[-]";
        }

        Messenger.Broadcast<string, string>(MessageType.TipTool, title, content);
    }

    public uint PlayerSN { get { return mPlayerSN; } }
}
