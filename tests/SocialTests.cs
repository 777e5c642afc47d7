/*
 * Tests of the social, activity and leaderboard windows on top of a stub server. Each test hands
 * Ui.Run an optional callback that prepares the world and the player, plus a body that drives the
 * main hall. Open clicks the community button, and FriendView adds the switch to the friend tab
 * with a wait for rows to appear. The tabs are told apart by which of the window's tableBgs
 * textures the table background shows: index 1 for friends, 2 for private mail and 3 for foes.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Srv = GameServerStub;

public class SocialTests
{
    /// <summary>Opens the social window.</summary>
    static WinSocial Open(MainHallManager main)
    {
        Game.Click(main.btnCommunity);
        // Ui.Window is handed the main hall as well as the window type.
        return Ui.Window<WinSocial>(main);
    }

    /// <summary>
    /// Friend and foe rows are both ItemSocial under the same table, so this helper serves both
    /// tabs.
    /// </summary>
    static ItemSocial[] Friends(WinSocial win) { return Ui.Rows<ItemSocial>(win.table); }

    static void AddFriend(WinSocial win, string name)
    {
        // The name goes into the search field first, since the find button submits whatever that
        // field holds.
        win.nameIpt.text = name;
        Game.Click(win.btnFind.gameObject);
    }

    /// <summary>The social window on the friend list the server holds.</summary>
    static WinSocial FriendView(MainHallManager main)
    {
        WinSocial win = Open(main);
        Game.Click(win.btnFriend.gameObject);
        // Waits for both the friend texture and at least one row, so it only suits accounts that
        // already have a friend.
        Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[1] && Friends(win).Length > 0, "friend view");
        Game.RunUntil(() => true);   // the rows start
        return win;
    }

    [Fact]
    public void SendABroadcast()
    {
        Ui.Run(null, main =>
        {
            Game.Click(Open(main).btnBroad.gameObject);
            DialogMsg dialog = Game.Find<DialogMsg>();
            Assert.Equal("发布广播", dialog.title.text);
            // With an empty message the send click must not show the success tip within the half
            // second run below.
            Game.Click(dialog.btn_msg.gameObject);   // nothing written: nothing is sent
            Game.RunUntil(() => false, 0.5f);
            Assert.False(Ui.Tip("发送成功"));
            dialog.msg_edit.text = "今晚攻城";
            Game.Click(dialog.btn_msg.gameObject);
            Game.Wait(() => Ui.Tip("发送成功!"), "sent");
            // The dialog is only deactivated after the success tip.
            Game.Wait(() => !dialog.gameObject.active, "the dialog slides out");
        });
    }

    [Fact]
    public void ReadAndDeleteAMessage()
    {
        // Places one unread message from 守卫甲 in the player's mailbox, taking its number from the
        // world's counter.
        Ui.Run((w, p) => p.Messages.Add(new Srv.Msg { Sn = w.NextMsg++, From = Ui.Sn(w, "守卫甲"), FromName = "守卫甲", FromLv = 1, Text = "今晚攻城", Time = DateTime.Now }), main =>
        {
            WinSocial win = Open(main);
            // Unread mail makes the window open on the private-message tab, not the default one.
            Assert.Same(win.tableBgs[2], win.tableBg.mainTexture);   // new mail: the private view first
            ItemMessage message = Ui.Rows<ItemMessage>(win.table).Single();
            Assert.Equal(new[] { "守卫甲", "Lv:1", "今晚攻城" }, new[] { message.playerName.text, message.playerLv.text, message.content.text });
            Assert.True(message.IsNew && message.newTag.active);
            Assert.False(Game.Unfolded(message.content.transform.parent));
            Game.Click(message.gameObject);
            // Opening the message destroys its new tag and unfolds the text, and IsNew is then
            // false.
            Game.Wait(() => message.newTag == null && Game.Unfolded(message.content.transform.parent), "the text shown");
            Assert.False(message.IsNew);
            Game.Click(message.btnDelete.gameObject);
            Game.Wait(() => Ui.Tip("删除成功!"), "deleted");
            Assert.Empty(Ui.Rows<ItemMessage>(win.table));
        });
    }

    [Fact]
    public void AddAFriend()
    {
        Ui.Run(null, main =>
        {
            WinSocial win = Open(main);
            Game.Click(win.btnFriend.gameObject);
            Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[1], "friend view");
            Assert.Empty(Friends(win));
            AddFriend(win, "无名氏");
            // An unknown name is answered with a box that must be dismissed before the next
            // search.
            Game.Wait(() => Ui.Box("玩家不存在"), "no such player");
            Ui.Answer("确定");
            AddFriend(win, "守卫甲");
            Game.Wait(() => Ui.Box("添加好友成功!"), "added");
            // After a successful add the friend list reloads with the new row.
            Game.Wait(() => Friends(win).Length == 1, "the friend list again");
            Assert.Equal("守卫甲", Friends(win)[0].player_name.text);
            Assert.Equal("Lv:1", Friends(win)[0].level.text);
        });
    }

    [Fact]
    public void DeleteAFriendAndLookAtFoes()
    {
        Ui.Run((w, p) => { p.Friends.Add(Ui.Sn(w, "守卫乙")); p.Foes.Add(Ui.Sn(w, "守卫丙")); }, main =>
        {
            WinSocial win = FriendView(main);
            ItemSocial friend = Friends(win).Single();
            Assert.Equal(new[] { "守卫乙", "Lv:2" }, new[] { friend.player_name.text, friend.level.text });
            Game.Click(friend.btn_delete.gameObject);
            Game.Wait(() => Ui.Box("你确定删除该好友吗？"), "the question");
            // Cancelling the question must leave the row in place, checked once the box has
            // closed.
            Ui.Answer("取消");   // changed mind: the friend stays
            Game.RunUntil(() => !SystemMessage.IsShow);
            Assert.Single(Friends(win));
            Game.Click(friend.btn_delete.gameObject);
            Game.Wait(() => Ui.Box("你确定删除该好友吗？"), "the question");
            Ui.Answer("确定");
            Game.Wait(() => Ui.Tip("删除成功!"), "deleted");
            Assert.Empty(Friends(win));

            Game.Click(win.btnGrudge.gameObject);
            // Two taps in a row must still leave one foe row, checked after a further half second.
            Game.Click(win.btnGrudge.gameObject);   // a second tap while the list loads: it is not loaded twice
            Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[3] && Friends(win).Length > 0, "foe view");
            Game.RunUntil(() => false, 0.5f);
            Assert.Equal("守卫丙", Friends(win).Single().player_name.text);
        });
    }

    [Fact]
    public void LookAtAnotherPlayersCards()
    {
        Ui.Run((w, p) => p.Friends.Add(Ui.Sn(w, "守卫甲")), main =>
        {
            Game.Click(Friends(FriendView(main))[0].role[0].gameObject);
            ToolTip tip = Game.Find<ToolTip>();
            Assert.Contains("青木童子", tip.propsTitle.text);
            // Without VIP the numbers stay hidden.
            Assert.Contains("攻击:???", tip.propsIntro.text);
            Assert.Contains("升级VIP可查看玩家卡牌信息", tip.propsIntro.text);
        });
    }

    [Fact]
    public void DailyActivityReward()
    {
        // Today: three levels fought and four PVP fights, 70 points.
        Ui.Run((w, p) => { p.LastLogin = DateTime.Today; p.LiveCount[1] = 3; p.LiveCount[3] = 4; }, main =>
        {
            Game.Click(main.btnActivity);
            WinLiveness win = Ui.Window<WinLiveness>(main);
            Assert.Equal("当前进度:70/335", win.progress.text);
            Assert.Equal(new[] { "3/3", "0/4", "4/5" }, Ui.Rows<ItemLiveness>(win.grid).Take(3).Select(r => r.count.text));
            Transform tiers = win.slider.transform.parent;
            UILabel first = tiers.FindChild("WidgetPrize_00").GetComponentInChildren<UILabel>();
            UILabel second = tiers.FindChild("WidgetPrize_01").GetComponentInChildren<UILabel>();
            // The second tier's label shows its point threshold, 134, which 70 points have not
            // reached.
            Assert.Equal("134", second.text);
            Game.Click(second.gameObject);   // not reached yet: no reward to ask for
            // The first tier's label shows it can be claimed.
            Assert.Equal("可领取", first.text);
            Game.Click(first.gameObject);
            Game.Wait(() => Ui.Tip("获得:金币×6\n获得:铜板×3350\n获得:战功×33"), "the reward");
            Assert.Equal("已领取", first.text);
            // Claiming the first tier marks it claimed and leaves the second tier unchanged.
            Assert.Equal("134", second.text);
        });
    }

    [Fact]
    public void Leaderboards()
    {
        Ui.Run(null, main =>
        {
            // The rank button is found by name under the main hall.
            Game.Click(main.transform.FindChild("btnRank").gameObject);
            WinBillboard board = Ui.Window<WinBillboard>(main);
            ItemBillboard[] rows = Ui.Rows<ItemBillboard>(board.grid);
            Assert.Equal(4, rows.Length);
            Assert.Equal(new[] { "守卫丙", "排名:1", "等级:3" }, new[] { rows[0].player_name.text, rows[0].ranking.text, rows[0].level.text });
            Game.Click(board.btn_wealth);
            // On the wealth board each row's level label shows copper instead.
            Game.Wait(() => Ui.Rows<ItemBillboard>(board.grid).All(r => r.level.text == "铜板:5000"), "the wealth board");
            rows = Ui.Rows<ItemBillboard>(board.grid);
            Game.Click(board.btn_wealth);   // the board shown already: nothing reloads
            Game.RunUntil(() => false, 0.5f);
            // Comparing the row arrays checks the same components are still there, so a rebuild of
            // the list would fail.
            Assert.Equal(rows, Ui.Rows<ItemBillboard>(board.grid));
        });
    }
}
