/*
 * Shows the first-recharge reward panel. Start wires the recharge, close and claim buttons and
 * builds a card tooltip whose title and content are joined with '|', which ClickCardTip splits
 * again. Enter plays the TweenPosition forward and ClickClose plays it back; OnExit destroys the
 * panel only when the reverse tween ends. Claiming sends a request through Client, then polls the
 * shared Access.optionFlag, which is reset to 0 first and read as success when positive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 首充
/// </summary>
public class FirstRecharge : MonoBehaviour
{
    public GameObject btnRecharge;
    public GameObject btnGet;
    public GameObject btnClose;
    public MouseEventForward btnCardTip;

    /// <summary>
    /// Card id passed to GameData.GetCard in Start to fill the tooltip's name, rarity colour and
    /// clan.
    /// </summary>
    private ushort cardDB = 278;

    void Start()
    {
        btnRecharge.GetComponent<MouseEventForward>().SetClick(ClickRecharge);
        btnClose.GetComponent<MouseEventForward>().SetClick(ClickClose);
        // The claim button gets a click handler only while firstRecharge is 1; GetReward sets it
        // to 2 after a successful claim.
        if (Access.userUpdate.firstRecharge == 1) btnGet.GetComponent<MouseEventForward>().SetClick(ClickGet);
        btnGet.GetComponent<UIImageButton>().enabled = Access.userUpdate.firstRecharge == 1;
        GetComponent<TweenPosition>().onFinished = OnExit;
        GameData.Card card = GameData.GetCard(cardDB);
        string tip_title = GameData.GetRareColorString(card.rare) + card.name;
        string tip_content = "阵营:" + GameData.GetClan(card.clan).name + "\n攻击:" + "???" + "\n伤害:" + "???" + "\n技能:" + "????";
        btnCardTip.SetClick(ClickCardTip, tip_title + "|" + tip_content);
    }

    public void Enter()
    {
        GetComponent<TweenPosition>().Play(true);
    }

    void ClickClose() { GetComponent<TweenPosition>().Play(false); }

    void OnExit(UITweener tw)
    {
        if (tw.direction == AnimationOrTween.Direction.Reverse)
            Destroy(gameObject);
    }

    void ClickGet() 
    {
        // Checked again at click time, because the value can change after Start wired the button.
        if (Access.userUpdate.firstRecharge != 1) return;
        StartCoroutine(GetReward());
    }
    IEnumerator GetReward()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        float timeout = 0f;
        Access.optionFlag = 0;
        Client.GetFirstRecharge();
        // Polls every 0.1 s; the timeout adds 0.1 per poll, so it ends the coroutine after about
        // 300 polls.
        while (Access.optionFlag == 0) { timeout += 0.1f; if (timeout > 30f) yield break; yield return new WaitForSeconds(0.1f); }
        if (Access.optionFlag > 0)
        {
            print(Access.firstRecharge.desc);
            Messenger.Broadcast<string>(MessageType.TipTool, "[00FF00]" + Access.firstRecharge.desc.ToString() + "[-]");
            // Marks the reward as claimed so the guard in ClickGet rejects later clicks.
            Access.userUpdate.firstRecharge = 2;
            btnGet.GetComponent<UIImageButton>().enabled = false;
            MainUserInfo mainUser = FindObjectOfType(typeof(MainUserInfo)) as MainUserInfo;
            if (mainUser != null) mainUser.UpdateUserInfo();
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    void ClickRecharge() 
    {
        MainHallManager Manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
        if (Manager != null) Manager.ShowWinForm(WinFormStyle.WinRecharge);
    }

    void ClickCardTip(MouseEventForward mef) 
    {
        // Index 0 is the coloured card title and index 1 the stat text, in the order Start joined
        // them.
        string[] tip_parts = ((string)mef.Param).Split('|');
        Messenger.Broadcast<string, string>(MessageType.TipTool, tip_parts[0], tip_parts[1]);
    }
}
