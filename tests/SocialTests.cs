using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The friend row prefab as its data lays it out: four card pictures.</summary>
class SocialRow : ItemSocial
{
    void Awake() { role = Game.Blanks(this, "role", 4).Select(g => g.GetComponent<UITexture>()).ToArray(); }
}

/// <summary>The message row prefab as its data lays it out: the content label sits in its own part, which the row hides at start.</summary>
class MessageRow : ItemMessage
{
    void Awake() { content.transform.parent = transform.FindChild("detail"); }
}

public class SocialTests
{
    /// <summary>Opens the social window and lays out its data: a background for each of the four views and the two row prefabs.</summary>
    internal static WinSocial Open(MainHallManager main)
    {
        WinSocial win = Hall.Load<WinSocial>(main, WinFormStyle.WinSocial);
        win.tableBgs = Enumerable.Range(0, 4).Select(i => new Texture2D(1, 1, TextureFormat.ARGB32, false)).ToArray();
        win.item_social.AddComponent<SocialRow>();
        win.item_message.AddComponent<MessageRow>();
        Game.Click(main.btnCommunity);
        return Hall.Window<WinSocial>(main);
    }

    static ItemSocial[] Friends(WinSocial win) { return Hall.Rows<ItemSocial>(win.table); }

    static void AddFriend(WinSocial win, string name)
    {
        win.nameIpt.text = name;
        Game.Click(win.btnFind.gameObject);
    }

    static WinSocial FriendOf(MainHallManager main, string name)
    {
        WinSocial win = Open(main);
        Game.Click(win.btnFriend.gameObject);
        Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[1], "friend view");
        AddFriend(win, name);
        Game.Wait(() => Hall.Box("添加好友成功!"), "added");
        Hall.Answer("确定");
        Game.Wait(() => Friends(win).Any(f => f.player_name.text == name), "the friend's row");
        Game.RunUntil(() => true);   // the row starts
        return win;
    }

    static DialogMsg Send(WinSocial win, string text)
    {
        Game.Click(win.btnBroad.gameObject);
        DialogMsg dialog = Game.Find<DialogMsg>();
        dialog.msg_edit.text = text;
        Game.Click(dialog.btn_msg.gameObject);
        return dialog;
    }

    [Fact]
    public void SendABroadcast()
    {
        Hall.Run(Game.Server(), main =>
        {
            DialogMsg dialog = Send(Open(main), "");   // nothing written: nothing is sent
            Assert.Equal("发布广播", dialog.title.text);
            Game.RunUntil(() => false, 0.5f);
            Assert.False(Hall.Tip("发送成功"));
            dialog.msg_edit.text = "今晚攻城";
            Game.Click(dialog.btn_msg.gameObject);
            Game.Wait(() => Hall.Tip("发送成功!"), "sent");
            Game.Wait(() => !dialog.gameObject.active, "the dialog slides out");
        });
    }

    [Fact]
    public void ReadAndDeleteAMessage()
    {
        Hall.Run(Game.Server(), main =>
        {
            WinSocial win = Open(main);
            Send(win, "今晚攻城");
            Game.Wait(() => Hall.Tip("发送成功!"), "sent");
            Game.Click(win.btnMessage.gameObject);
            Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[2], "private view");
            Game.Click(win.btnBroadcast.gameObject);
            Game.Wait(() => Hall.Rows<ItemMessage>(win.table).Length == 1, "the broadcast");
            ItemMessage message = Hall.Rows<ItemMessage>(win.table)[0];
            Assert.Equal("今晚攻城", message.content.text);
            Assert.Equal(Access.user.account, message.playerName.text);
            Assert.True(message.IsNew && message.newTag.active);
            Game.Click(message.gameObject);
            Game.RunUntil(() => message.newTag == null);
            Assert.False(message.IsNew);
            Game.Click(message.btnDelete.gameObject);
            Game.Wait(() => Hall.Tip("删除成功!"), "deleted");
            Assert.Empty(Hall.Rows<ItemMessage>(win.table));
        });
    }

    [Fact]
    public void AddAFriend()
    {
        Hall.Run(Game.Server(), main =>
        {
            WinSocial win = Open(main);
            Game.Click(win.btnFriend.gameObject);
            Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[1], "friend view");
            Assert.Empty(Friends(win));
            AddFriend(win, "无名氏");
            Game.Wait(() => Hall.Box("玩家不存在"), "no such player");
            Hall.Answer("确定");
            AddFriend(win, "守卫甲");
            Game.Wait(() => Hall.Box("添加好友成功!"), "added");
            Game.Wait(() => Friends(win).Length == 1, "the friend list again");
            Assert.Equal("守卫甲", Friends(win)[0].player_name.text);
            Assert.Equal("Lv:1", Friends(win)[0].level.text);
        });
    }

    [Fact]
    public void DeleteAFriendAndLookAtFoes()
    {
        Hall.Run(Game.Server(), main =>
        {
            WinSocial win = FriendOf(main, "守卫乙");
            ItemSocial friend = Friends(win)[0];
            Game.Click(friend.btn_delete.gameObject);
            Game.Wait(() => Hall.Box("你确定删除该好友吗？"), "the question");
            Hall.Answer("取消");
            Game.RunUntil(() => !SystemMessage.IsShow);
            Assert.Single(Friends(win));
            Game.Click(friend.btn_delete.gameObject);
            Game.Wait(() => Hall.Box("你确定删除该好友吗？"), "the question");
            Hall.Answer("确定");
            Game.Wait(() => Hall.Tip("删除成功!"), "deleted");
            Assert.Empty(Friends(win));

            Game.Click(win.btnGrudge.gameObject);
            Game.Wait(() => win.tableBg.mainTexture == win.tableBgs[3], "foe view");
            Assert.Empty(Friends(win));
        });
    }

    [Fact]
    public void LookAtAnotherPlayersCards()
    {
        Hall.Run(Game.Server(), main =>
        {
            ItemSocial friend = Friends(FriendOf(main, "守卫甲"))[0];
            Game.Click(friend.role[0].gameObject);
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
        Hall.Run(Game.Server(), main =>
        {
            // One purchase in the shop is the first task of the day.
            Game.Click(main.btnShop);
            Game.Click(Hall.Rows<ItemProp>(Hall.Window<WinShop>(main).grid).First(i => i.gName.text == "神魔令").btnBuy);
            Game.RunUntil(() => true);
            Game.Click(Game.Find<BuyProps>().btnSure);
            Game.Wait(() => Hall.Tip("获得:神魔令×1"), "bought");

            Game.Click(main.btnActivity);
            WinLiveness win = Hall.Window<WinLiveness>(main);
            Assert.Equal("当前进度:10/150", win.progress.text);
            Assert.Equal("1/5", Hall.Rows<ItemLiveness>(win.grid).First(r => r.work_name.text == "商城购物").count.text);
            Transform tiers = win.slider.transform.parent;
            UILabel first = tiers.FindChild("WidgetPrize_00").GetComponentInChildren<UILabel>();
            UILabel second = tiers.FindChild("WidgetPrize_01").GetComponentInChildren<UILabel>();
            Assert.Equal("30", second.text);
            Game.Click(second.gameObject);   // not reached yet: no reward to ask for
            Assert.Equal("可领取", first.text);
            Game.Click(first.gameObject);
            Game.Wait(() => Hall.Tip("获得:金币×1\n获得:铜板×500\n获得:战功×5"), "the reward");
            Assert.Equal("已领取", first.text);
            Assert.Equal("30", second.text);
        });
    }

    [Fact]
    public void Leaderboards()
    {
        Hall.Run(Game.Server(), main =>
        {
            main.SendMessage("OnRank");   // as a button wired in the scene would
            WinBillboard board = Hall.Window<WinBillboard>(main);
            ItemBillboard[] rows = Hall.Rows<ItemBillboard>(board.grid);
            Assert.Equal(4, rows.Length);
            Assert.Equal(new[] { "守卫丙", "排名:1", "等级:3" }, new[] { rows[0].player_name.text, rows[0].ranking.text, rows[0].level.text });
            Game.Click(board.btn_wealth);
            Game.Wait(() => Hall.Rows<ItemBillboard>(board.grid).All(r => r.level.text == "铜板:5000"), "the wealth board");
            rows = Hall.Rows<ItemBillboard>(board.grid);
            Game.Click(board.btn_wealth);   // the board shown already: nothing reloads
            Game.RunUntil(() => false, 0.5f);
            Assert.Equal(rows, Hall.Rows<ItemBillboard>(board.grid));
        });
    }
}
