/*
 * Shows the rank challenge window. Initialization clears old rows and runs GetRankRival on the
 * MainHallManager, which requests the rank list, polls Access.optionFlag, and on success shows the
 * remaining challenges and builds rows through ApplyRival. ApplyRival sorts players by rank,
 * creates one ItemPlayer per player, and packs every row's icon and four card images into one
 * shared texture. Update redraws the challenge cooldown clock every half second from
 * Access.coldTime, and ClickColdTime asks for confirmation before ClearCD requests the cooldown
 * clear.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// 排行榜
/// </summary>
public class WinRank : WinForm
{
    public GameObject prefabPlayer;
    public UILabel rank_number;
    public UILabel challenge_number;
    public UILabel time_show;
    public GameObject btn_speed_up;//加速按钮
    public MouseEventForward btnHelp;
    public UIGrid grid;
    private Material mergeMat;
    private ItemPlayer[] mItem;

    /// <summary>
    /// Frame time gathered since the clock was last redrawn.
    /// </summary>
    private float delta;

    void Start()
    {
        btn_speed_up.GetComponent<MouseEventForward>().SetClick(ClickColdTime);
        btnHelp.SetClick(Help);
    }
    void Update()
    {
        if (delta > 0.5f)
        {
            // Seconds split into h:m:s, e.g. 3725 shows as 01:02:05.
            int second = Access.coldTime.coldTime[0] % 60;
            int minute = Access.coldTime.coldTime[0] / 60 % 60;
            int hour = Access.coldTime.coldTime[0] / (60 * 60);
            time_show.text = hour.ToString("d2") + ":" + minute.ToString("d2") + ":" + second.ToString("d2");
            // Turns the clock white once the cooldown reaches 0; GetRankRival turns it red while
            // coldLimit[0] is nonzero.
            if (Access.coldTime.coldTime[0] == 0) time_show.color = Color.white;
            delta = 0;
        }
        else delta += Time.deltaTime;
    }
    public override void Initialization(int value)
    {
        CancelInvoke("DestroySelf");
        Dispose();
        // Started on the manager, so the coroutine runs while this window is still inactive.
        Manager.StartCoroutine(GetRankRival());
    }
    IEnumerator GetRankRival()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
        float timeout = 0f;
        Access.optionFlag = 0;
        Client.GetPlayerList("ttl", string.Empty);
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f)
            {
                // On timeout a window that was never shown is destroyed.
                if (!Active) DestroySelf();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // Remaining challenges are 15 minus rankTimes, floored at 0: 4 used gives 11 and 20
            // used gives 0.
            challenge_number.text = (Access.coldTime.rankTimes > 15 ? 0 : 15 - Access.coldTime.rankTimes).ToString();
            ApplyRival();
            if (!Active) Enter();
        }
        else if (Access.optionFlag < 0 && !Active) DestroySelf();
        // Runs after both success and failure.
        time_show.color = Access.coldTime.coldLimit[0] != 0 ? Color.red : Color.white;
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }
    protected override IEnumerator OnEnter()
    {
        // Waits 0.2 s before registering this as the current window.
        yield return new WaitForSeconds(0.2f);
        Manager.ChangeCurWinForm(this);
    }

    public override void Dispose()
    {
        if (mItem != null)
        {
            // Destroy is deferred, so the rows are detached first to keep them out of any grid
            // layout before they are gone.
            grid.transform.DetachChildren();
            foreach (ItemPlayer item in mItem)
            {
                if (item != null) Destroy(item.gameObject);
            }
            mItem = null;
        }
        if (mergeMat != null)
        {
            if (mergeMat.mainTexture != null) Destroy(mergeMat.mainTexture);
            Destroy(mergeMat);
            mergeMat = null;
        }
    }

    public MainHallManager Manager
    {
        get
        {
            // The condition holds whether manager is null or not, so the scene is searched on
            // every access.
            if (manager != null || !(manager is MainHallManager)) manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            return manager as MainHallManager;
        }
    }
    private void ApplyRival()
    {
        if (Access.playerList.players == null) return;
        //按照名次排序
        Array.Sort(Access.playerList.players, delegate(PlayerInfo x, PlayerInfo y)
        {
            if (x.rank < y.rank) return -1;
            else return 1;
        });

        // Cleared so the code can tell whether the user's own entry was found in the list.
        rank_number.text = string.Empty;
        int playerCount = Access.playerList.players.Length;
        UIDraggablePanel draggablePanel = grid.GetComponent<UIDraggablePanel>();
        #region 逐项生成
        if (mItem == null) mItem = new ItemPlayer[playerCount];
        // Five slots per player: n*5 is the icon and n*5+1 to n*5+4 are the cards, e.g. player 2
        // uses 10 for the icon and 11 to 14 for the cards.
        Texture2D[] texs = new Texture2D[playerCount * 5];
        for (int n = 0; n < playerCount; n++)
        {
            PlayerInfo info = Access.playerList.players[n];
            GameObject item = NGUITools.AddChild(draggablePanel.gameObject, prefabPlayer, string.Empty);
            item.name = "rank_" + n;
            item.GetComponent<UIDragPanelContents>().draggablePanel = draggablePanel;
            mItem[n] = item.GetComponent<ItemPlayer>();
            mItem[n].Init(info);

            // The fight button carries the row's SN, which ClickFight casts to uint.
            mItem[n].btn_fight.GetComponent<MouseEventForward>().SetClick(ClickFight, mItem[n].SN);
            mItem[n].btn_fight.GetComponentInChildren<UILabel>().text = "挑 战";

            // On the user's own row the rank is shown and the fight button is removed.
            if (info.sn == Access.user.userSN)
            {
                rank_number.text = info.rank.ToString();
                Destroy(mItem[n].btn_fight);
            }

            texs[n * 5] = GameData.LoadUserIcon(info.logo, info.vipLevel);
            for (int j = 0; j < 4; j++)
            {
                ushort card = 0;
                // A short or missing card list is logged and card 0 is used; the finally block
                // loads a texture either way, so every slot is filled.
                try { card = info.cards[j]; }
                catch
                {
                    Debug.Log("第" + (n + 1) + "条玩家信息的卡牌数据不正确!");
                }
                finally { texs[n * 5 + j + 1] = GameData.LoadRoleLite(card); }
            }
        }
        // If the user is not in the list, the shown rank is the last listed rank plus one.
        if (string.IsNullOrEmpty(rank_number.text)) rank_number.text = (Access.playerList.players[playerCount - 1].rank + 1).ToString();
        Texture2D merge = new Texture2D(512, 512, TextureFormat.RGB24, false);
        // Packs all images into the merged texture with 1 pixel padding; the rects come back in
        // the same order as texs and give each image's UV area.
        Rect[] rects = merge.PackTextures(texs, 1);
        merge.wrapMode = TextureWrapMode.Clamp;
        merge.filterMode = FilterMode.Bilinear;
        merge.anisoLevel = 4;
        // The source textures are destroyed because their pixels now live in the merged texture.
        foreach (Texture2D tex in texs) if (tex != null) Destroy(tex);
        if (mergeMat != null)
        {
            if (mergeMat.mainTexture != null) Destroy(mergeMat.mainTexture);
            Destroy(mergeMat);
        }
        mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mergeMat.mainTexture = merge;
        for (int n = 0; n < playerCount; n++)
        {
            ItemPlayer player = mItem[n];
            // All widgets share the one material and show their own image through uvRect.
            player.user_icon.material = mergeMat;
            player.user_icon.uvRect = rects[n * 5];
            for (int j = 0; j < 4; j++)
            {
                player.role[j].material = mergeMat;
                player.role[j].uvRect = rects[n * 5 + j + 1];
                player.role[j].GetComponent<UIDragPanelContents>().draggablePanel = draggablePanel;
            }
        }
        #endregion

        grid.Reposition();
        draggablePanel.RestrictWithinBounds(false);
        // When the window is not active, the rows are hidden until it enters.
        if (!Active) draggablePanel.gameObject.SetActiveRecursively(false);
    }
    private void ClickFight(MouseEventForward mef)
    {
        Client.ToBattle((uint)mef.Param, "0");
    }
    void ClickColdTime()
    {
        if (Access.coldTime.coldTime[0] > 0)
        {
            // The cost is the cooldown in minutes rounded up, e.g. 61 s costs 2 gold.
            Messenger.Broadcast<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, "是否花费" + Mathf.CeilToInt(Access.coldTime.coldTime[0]/60f) + "金币清除挑战冷却时间？", SystemBoxStyle.Choose, (confirmed) =>
            {
                // Run on the manager, like GetRankRival.
                if (confirmed) Manager.StartCoroutine(ClearCD());
            });
        }
    }

    /// <summary>
    /// 清除冷却时间
    /// </summary>
    IEnumerator ClearCD()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "请稍候...");
        float timeout = 0;
        Access.optionFlag = 0;
        Client.ClearCD("ttl_cd", "clear");
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30f) yield break;
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            Messenger.Broadcast<string>(MessageType.TipTool, "挑战冷却清除成功，花费" + Access.clearCdResult.spendGold + "金币。");
            // Zeroing the cooldown makes Update show 00:00:00 in white.
            Access.coldTime.coldTime[0] = 0;
            Access.coldTime.coldLimit[0] = 0;
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }
    void Help()
    {
        // Opens the shared help window with the key "2|0".
        Manager.Help.Enter("2|0");
    }
    void Return()
    {
        Manager.ToHome();
    }
    void Home()
    {
        Manager.ToHome();
    }
}
