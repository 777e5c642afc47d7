/*
 * Drives the player through the main hall against a local GameServer, one xUnit fact per hall
 * feature. Each fact starts the server, reaches the hall with a newly named platform account
 * through Game.EnterMain, then clicks NGUI objects and steps frames with Game.Wait and
 * Game.RunUntil; finally calls Game.Stop, which also fails the fact if the run logged an error.
 * Tip, Box and Answer read and answer tooltips and the message box by their text. Device opens a
 * second raw TCP connection, so the server sees another sign-in beside the player's own. Every
 * fact works on the same static game state.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class HallTests
{
    /// <summary>The main hall for a new platform account.</summary>
    static MainHallManager Hall()
    {
        // EnterMain returns only once btnAccManage carries a MouseEventForward, so the hall's
        // buttons are wired by the time this returns.
        Game.EnterMain();
        // EnterMain returns nothing, so the manager is looked up again; FindObjectOfType gives the
        // first active instance.
        return Game.Find<MainHallManager>();
    }

    /// <summary>
    /// Matches a substring of any ItemTip row, so one line of a multi-line tip is enough; with no
    /// ToolTip in the scene, Find returns null and this throws.
    /// </summary>
    static bool Tip(string text)
    {
        return Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>().Any(t => t.content.text.Contains(text));
    }

    static bool Box(string text)
    {
        // Checking win.active as well as the text keeps a hidden box, whose label still holds its
        // last message, from counting.
        SystemMessage box = Game.Find<SystemMessage>();
        return box.win.active && box.message.text.Contains(text);
    }

    /// <summary>Clicks the button of that label in the message box.</summary>
    static void Answer(string button)
    {
        // The box's buttons carry their label as Param; the cast throws on a non-string Param, and
        // First throws when no label matches, failing the fact.
        Game.Click(Game.Find<SystemMessage>().win.GetComponentsInChildren<MouseEventForward>().First(m => (string)m.Param == button).gameObject);
    }

    /// <summary>Another device signs in the platform account on server 1; returns its connection once the server answered.</summary>
    static Socket Device(string nick, string uin)
    {
        // Port 9103 is the default game port that Game.Server opens.
        Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        s.Connect("127.0.0.1", 9103);
        // Nick and uin go into the sign-in's argument list, in the same positions the server stub
        // reads for a player logon.
        s.Send(ByteConvert.JsonToBytes("up_player_logon", string.Format("1,'{0}','',8,'{0}','{1}',0,0,1,@out", nick, uin), 230, 1));
        // Receive can return part of the reply, so the loop reads until the whole fixed-size reply
        // has arrived before the socket is handed back.
        byte[] reply = new byte[GameServer.ReplySize];
        for (int n = 0; n < reply.Length;)
            n += s.Receive(reply, n, reply.Length - n, SocketFlags.None);
        // The socket stays open: the account counts as signed in from this connection until the
        // caller closes it.
        return s;
    }

    [Fact]
    public void HallTabsOpenWindowsAndHomeOrTheBackKeyReturns()
    {
        // The server starts before the try, so the finally block always has a server to stop.
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnShop);
            // Opening a tab sets CurWinForm to that tab's window and hides the hall panel.
            Game.Wait(() => hall.CurWinForm != null && hall.CurWinForm.FormStyle == WinFormStyle.WinShop, "shop");
            Assert.False(hall.mainPanel.active);
            // The selected tab is shown by its first child's sprite, whose name ends in _glow.
            Assert.Equal("btn_shop_glow", hall.btnShop.transform.GetChild(0).GetComponent<UISprite>().spriteName);
            // Escape is the key Unity reports for the Android back key; from a window it leads
            // back to the hall and selects the home tab.
            Host.PressKey(KeyCode.Escape);
            Game.Wait(() => hall.CurWinForm == null && hall.mainPanel.active, "back to the hall");
            Assert.Equal("btn_home_glow", hall.btnHome.transform.GetChild(0).GetComponent<UISprite>().spriteName);

            Game.Click(hall.btnBoss);
            Game.Wait(() => hall.CurWinForm != null && hall.CurWinForm.FormStyle == WinFormStyle.WinBoss, "boss");
            // The home tab closes the current window just as the back key does.
            Game.Click(hall.btnHome);
            Game.Wait(() => hall.CurWinForm == null && hall.mainPanel.active, "home");

            // The back key in the hall itself asks whether to quit; cancelling keeps the game.
            Host.PressKey(KeyCode.Escape);
            // With no window open, the back key asks whether to quit instead of going back.
            Game.Wait(() => Box("是否退出游戏？"), "quit box");
            Answer("取消");
            // The result is not asserted; this only runs frames until the box has closed, and the
            // check that counts is the next line.
            Game.RunUntil(() => !Box("是否退出游戏？"));
            Assert.False(Host.QuitRequested);
        }
        finally { Game.Stop(server); }
    }

    /// <summary>
    /// After the header's initial values, the copper shown changes only when the hall asks the
    /// server for the player info again.
    /// </summary>
    [Fact]
    public void HeaderShowsThePlayerAndFollowsTheServersInfo()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            MainUserInfo head = hall.userInfo;
            // The header shows the account name the platform sign-in gave, which EnterMain also
            // typed as the role's name.
            Assert.Equal(Access.user.account, head.userName.text);
            Assert.Equal("Lv:1", head.level.text);
            Assert.Equal(0f, head.exp.sliderValue);
            // Gold, copper, token and life of a new account, in that order.
            Assert.Equal(new[] { "100", "5000", "10", "100" }, new[] { head.gold.text, head.copper.text, head.token.text, head.life.text });
            Assert.False(hall.btnVip.active);
            Game.Click(head.level.gameObject);
            // The level tip shows experience as current over next: 0/100 at level 1, the same 0 as
            // the slider.
            Assert.Equal("0/100", Game.Find<ToolTip>().toolText.text);

            // The online reward claimed on another device shows once the hall asks for the player info again (on leaving the bag).
            Socket other = Device(com.fenbeto.FENBETOAndroidSDK.NickName, com.fenbeto.FENBETOAndroidSDK.Uin);
            // The reward is claimed for this player's userSN over the second connection, so the
            // client itself is not told.
            other.Send(ByteConvert.JsonToBytes("up_give_online_rw", Access.user.userSN + ",1,@out", 210, 1));
            // One reply is read so the server has handled the claim before the connection closes.
            other.Receive(new byte[GameServer.ReplySize]);
            other.Close();
            // Still 5000: nothing has refreshed the header yet.
            Assert.Equal("5000", head.copper.text);
            Game.Click(hall.btnBag);
            Game.Wait(() => hall.CurWinForm != null, "bag");
            Game.Click(hall.btnHome);
            // 5000 before plus the reward's 510 gives 5510, which shows only after leaving the bag
            // for the hall triggers UpadteUserInfo.
            Game.Wait(() => head.copper.text == "5510", "copper after UpadteUserInfo");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void NewPlayerTutorialLeadsFromTheGuideToTheCampaign()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            // A new account starts at tutorial step 0.
            Assert.Equal(0, GameData.User.tutorial);
            Game.Wait(() => GameObject.Find("npc") != null, "guide after the subtitle");
            Assert.Equal("欢迎！点击征战开始第一场战斗。", GameObject.Find("npc").GetComponentInChildren<UILabel>().text);
            Game.Click(GameObject.Find("npc"));
            // Clicking the guide moves the tutorial to step 1 and puts a pointer object, named
            // Tutorial.PointerName, under the campaign button.
            Game.Wait(() => hall.btnCampaign.transform.FindChild(Tutorial.PointerName) != null, "pointer on the campaign button");
            Assert.Equal(1, GameData.User.tutorial);
            // The click goes to the pointer itself, not the button beneath it.
            Game.Click(hall.btnCampaign.transform.FindChild(Tutorial.PointerName).gameObject);
            Game.Wait(() => WinForm.GetWinForm(WinFormStyle.WinMap) != null, "campaign map");
            // Reaching the campaign map is step 2.
            Assert.Equal(2, GameData.User.tutorial);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void NoviceChestOpensWhenANewPlayerSignsInAgainInTheHall()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnAccManage);
            // The account panel is opened before the line drops.
            Game.Wait(() => Game.Find<AccountManage>() != null, "account panel");
            // Signed in on another device, the line drops: the relogin is refused and the player signs in again.
            Device(com.fenbeto.FENBETOAndroidSDK.NickName, com.fenbeto.FENBETOAndroidSDK.Uin).Close();
            // A sign-in from another device takes the account, and the server then closes every
            // connection.
            server.DropConnections();
            Game.Click(hall.btnOnline);
            // Runs frames for 0.2 seconds of wall time, because the predicate never holds, so the
            // first request has run its course before the second.
            Game.RunUntil(() => false, 0.2f);
            Game.Click(hall.btnOnline);   // the second request finds the line down
            // The second request is refused with the message that the login is no longer valid.
            Game.Wait(() => Box("登录已失效"), "refused relogin");
            // Confirming signs the player in again, and since the chest is still unclaimed it
            // opens in the hall.
            Answer("确定");
            Game.Wait(() => Game.Find<NoviceChest>() != null, "novice chest");
            NoviceChest chest = Game.Find<NoviceChest>();
            // The header shows 0 copper before the chest and 5000 after it, so the 5000 comes from
            // the chest.
            Assert.Equal("0", hall.userInfo.copper.text);
            // One frame so the chest's Start wires its parts before the click.
            Game.RunUntil(() => true);
            Game.Click(chest.chest.gameObject);
            // The flag is set on the click itself, before the reward rows have shown.
            Assert.Equal(1, GameData.User.novice_chest);
            // The reward rows show one after another; waiting for the last one means all of them
            // have been given.
            Game.Wait(() => Tip("小补魂丹×2"), "last reward row");
            Assert.Equal("5000", hall.userInfo.copper.text);
            // The click repeats every frame until the chest is gone, so the fact doesn't depend on
            // which frame first accepts a close.
            Game.Wait(() => { Game.Click(chest.gameObject); return Game.Find<NoviceChest>() == null; }, "chest closed");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AnnouncementsComeFromTheServerAndTheirButtonOpensTheMap()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            // Deleting the cached copy means the texts must come from the server; the assertion
            // below shows the file is written again.
            string cached = Application.persistentDataPath + "/xml/anno.xml";
            File.Delete(cached);
            Game.Click(hall.btnAnno);
            Game.Wait(() => Game.Find<WinAnnouncement>() != null, "announcements");
            WinAnnouncement anno = Game.Find<WinAnnouncement>();
            string[] texts = anno.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
            // Title, body, button label and note come first, in that order, in the hierarchy's
            // label order.
            Assert.Equal(new[] { "欢迎", "这是本地测试服务器的公告。", "去 征 战", "说明" }, texts.Take(4));
            Assert.True(File.Exists(cached));
            // The picture loads after the window has shown, so it is waited for separately.
            Game.Wait(() => anno.GetComponentsInChildren<UITexture>().Any(t => t.mainTexture != null), "the announcement's picture");
            // The announcement's action button is the one whose Param is a string array.
            Game.Click(anno.GetComponentsInChildren<MouseEventForward>().First(m => m.Param is string[]).gameObject);
            // The map opens and the announcement window closes in the same step.
            Game.Wait(() => WinForm.GetWinForm(WinFormStyle.WinMap) != null && Game.Find<WinAnnouncement>() == null, "map, announcements gone");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void SettingsTurnMusicSoundAndEffectsOff()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnSetting);
            SetDialog set = Game.Find<SetDialog>();
            // One frame so the dialog's Start sets the checkboxes from the saved settings; all
            // three start checked.
            Game.RunUntil(() => true);
            Assert.True(set.CheckboxMusic.isChecked && set.CheckboxSound.isChecked && set.CheckboxEffect.isChecked);
            // Each checkbox sends its new state to the dialog's handler.
            foreach (UICheckbox box in new[] { set.CheckboxMusic, set.CheckboxSound, set.CheckboxEffect })
            {
                // Clicking turns each one off, and its label changes to the off text.
                Game.Click(box.gameObject);
                Assert.Equal("已关闭", box.GetComponentInChildren<UILabel>().text);
            }
            // Music and effects are off in the game's flags, and the music player is disabled.
            Assert.False(Access.music || Access.effect || Game.Find<MusicPlayer>().enabled);
            Assert.Equal(0f, NGUITools.soundVolume);
            // The sum with defaults of 1 is 0 only if both Music and Effect were stored as 0.
            Assert.Equal(0, PlayerPrefs.GetInt("Music", 1) + PlayerPrefs.GetInt("Effect", 1));
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void HelpListsTheOutlinesAndAWindowsHelpOpensItsTopic()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnHelp);
            HelpDialog help = Game.Find<HelpDialog>();
            // One frame for the dialog to build its outline rows.
            Game.RunUntil(() => true);
            ItemHelp[] outlines = help.GetComponentsInChildren<ItemHelp>();
            Assert.Equal(new[] { "游戏简介", "关卡", "竞技场" }, outlines.Take(3).Select(i => i.outline.text));
            // The second outline starts folded.
            Assert.False(Game.Unfolded(outlines[1].node.transform));
            Game.Click(outlines[1].gameObject);
            // Unfolding shows the node and then scales it to y = 1 over several frames, hence the
            // wait.
            Game.Wait(() => Game.Unfolded(outlines[1].node.transform), "the outline's topics");
            UILabel[] topics = outlines[1].node.GetComponentsInChildren<UILabel>();
            Assert.Equal(new[] { "挑战关卡", "星级" }, topics.Select(t => t.text));
            // A topic click fills title as outline:topic and the matching description.
            Game.Click(topics[1].gameObject);
            Assert.Equal("关卡:星级", help.title.text);
            Assert.Equal("关卡：星级的说明。", help.desc.text);
            Game.Click(help.btnShut.gameObject);

            Game.Click(hall.btnBoss);
            Game.Wait(() => hall.CurWinForm != null, "boss window");
            // The assertions below run on the dialog found earlier, so they hold only if the boss
            // window's help button opens that same object at its own topic.
            Game.Click(((WinBoss)hall.CurWinForm).btnHelp.gameObject);
            Assert.Equal("世界BOSS:奖励", help.title.text);
            Assert.Equal("世界BOSS：奖励的说明。", help.desc.text);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AvatarClickChangesTheAvatar()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnAccManage);
            AccountManage acc = Game.Find<AccountManage>();
            // One frame so the panel's Start fills its labels.
            Game.RunUntil(() => true);
            Assert.Equal(Access.user.account, acc.userName.text);
            // The server name of server 1, the one a new account signs in to.
            Assert.Equal("一区", acc.serverName.text);
            // The avatar's number comes from the child's name: avatar_003 sets userAvatar to 3.
            Game.Click(acc.avatarPanel.transform.FindChild("avatar_003").gameObject);
            Game.Wait(() => Tip("修改头像成功"), "avatar tip");
            Assert.Equal(3, Access.user.userAvatar);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void PasswordButtonGoesToThePlatformWhereSigningOutSwitchesTheAccount()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            Game.Click(hall.btnAccManage);
            AccountManage acc = Game.Find<AccountManage>();
            Game.RunUntil(() => true);
            Assert.True(acc.btnChangeAcc == null);   // removed with the platform SDK: accounts are the platform's
            Game.Click(acc.btnChangePwd.gameObject);
            // While the platform still has an account signed in, the button changes nothing for
            // 0.3 seconds.
            Game.RunUntil(() => false, 0.3f);
            Assert.Equal("main", Application.loadedLevelName);   // still signed in on the platform: nothing changes

            com.fenbeto.FENBETOAndroidSDK.Uin = "";   // signs out in the platform's account centre
            // With no platform account, the same button signs out and returns to the login scene.
            Game.Click(acc.btnChangePwd.gameObject);
            LoginManager login = Game.Scene<LoginManager>("login");
            Assert.False(Access.isLogin);
            Game.RunUntil(() => false, 0.3f);
            // Another platform account signs in from the login scene.
            com.fenbeto.FENBETOAndroidSDK.NickName = "switched";
            com.fenbeto.FENBETOAndroidSDK.Uin = "another";
            Game.Click(login.touch.gameObject);
            // The first touch only signs in; the game stays in the login scene.
            Game.Wait(() => Access.isLogin && Access.user.account == "switched" && Client.gameStates.Count == 0, "other platform account");
            // The second touch enters the game, and a new account goes to the first-card scene.
            Game.Click(login.touch.gameObject);
            Game.Scene<FirstManager>("first");   // a new account chooses its first card
            Host.PressKey(KeyCode.Escape);   // the hall is gone: its back key handler with it
            Game.RunUntil(() => false, 0.3f);
            // No quit box: the hall's back-key handler left with the hall.
            Assert.False(SystemMessage.IsShow);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ChatGoesToTheWorldAndToOnePlayerFilteringWords()
    {
        GameServer server = Game.Server();
        try
        {
            MainHallManager hall = Hall();
            ChatWin chat = hall.btnChat.GetComponent<ChatWin>();
            // One frame so the chat's Start wires its buttons.
            Game.RunUntil(() => true);
            Game.Click(chat.btnOpen.gameObject);
            Game.Click(chat.btnSend.gameObject);   // an empty line sends nothing
            // chatTime stays 0 because an empty input is not sent.
            Assert.Equal(0, ChatWin.chatTime);

            Socket bob = Device("bob", "bob-uin");   // another player, in the world channel
            // senderName is left empty, yet the line reads bob, so the name shown is the one the
            // server knows for bob's connection.
            CS_UserChat line = new CS_UserChat { senderName = "", content = "有人吗" };
            line.head.command.main = 212;
            bob.Send(ByteConvert.StructToBytes(typeof(CS_UserChat), line, true));
            Game.Wait(() => Lines(chat).Contains("[世界]bob：有人吗"), "bob's world line");

            // Clicking bob's line and then the chat button makes bob the private channel.
            Game.Click(chat.chats.GetComponentInChildren<MouseEventForward>().gameObject);
            Game.Click(GameObject.Find("btn_chat"));
            Assert.Equal("bob", chat.curChannel.text);
            // The second word is a filtered one: both the own line and what bob hears show it as
            // **.
            chat.chatInput.text = "你好，笨蛋";
            Game.Click(chat.btnSend.gameObject);
            Game.Wait(() => Lines(chat).Contains("[私聊]" + Access.user.account + "：你好，**"), "own private line");
            string heard = "";
            byte[] buf = new byte[4096];
            // Reads only what Available reports, so a frame never blocks; bytes are decoded as
            // GB2312 and gathered until the filtered text shows.
            Game.Wait(() => { while (bob.Available > 0) heard += System.Text.Encoding.GetEncoding("gb2312").GetString(buf, 0, bob.Receive(buf)); return heard.Contains("你好，**"); }, "bob hears it");
            bob.Close();

            // Back to the world channel, where a second line within ten seconds is refused.
            Game.Click(chat.btnWord.gameObject);
            chat.chatInput.text = "大家好";
            Game.Click(chat.btnSend.gameObject);   // within ten seconds of the last line
            Game.Wait(() => Tip("发言过于频繁"), "too-soon tip");
        }
        finally { Game.Stop(server); }
    }

    /// <summary>
    /// Label texts under the chat list, in hierarchy order.
    /// </summary>
    static string[] Lines(ChatWin chat)
    {
        return chat.chats.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
    }

    [Fact]
    public void ServerBroadcastScrollsInTheMarquee()
    {
        GameServer server = Game.Server();
        try
        {
            Hall();
            ServerMessage marquee = Game.Find<ServerMessage>();
            server.BroadcastServerMessage("今晚八点维护");
            // The marquee shows while the broadcast text scrolls.
            Game.Wait(() => marquee.gameObject.active && marquee.messge.text == "今晚八点维护", "marquee text");
            // It hides once the scroll is done.
            Game.Wait(() => !marquee.gameObject.active, "marquee done");
        }
        finally { Game.Stop(server); }
    }
}
