/*
 * Tests the login scene in its two modes: with the platform SDK, where SignIn sets the SDK's nick
 * and uin before booting, and without it (Player.Program.NoSdk), where LoginWindow brings up the
 * account window. Login caches the server button's label in serverLabel, and most waits poll it:
 * it reads 一区, server 1's name, once an account is signed in. Restarting on an earlier run's data
 * folder keeps that run's saved account, prefs and user save, so a later boot can log in with
 * them. Every fact starts a GameServer and stops it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.fenbeto;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Returns an empty string while no message box exists, so waits on Contains keep polling
    /// instead of throwing.
    /// </summary>
    static string Box()
    {
        SystemMessage box = Game.Find<SystemMessage>();
        return box == null ? "" : box.message.text;
    }

    /// <summary>
    /// Set by Login for the scene just loaded; after a scene change it points to the old label
    /// until Login runs again.
    /// </summary>
    static UILabel serverLabel;

    /// <summary>The login scene, its server button's label arranged as the scene has it, before it starts.</summary>
    static LoginManager Login()
    {
        LoginManager login = Game.Scene<LoginManager>("login");
        serverLabel = login.btnServer.transform.FindChild("label").GetComponent<UILabel>();
        return login;
    }

    /// <summary>Starts the game and waits for the platform sign-in to show the server button.</summary>
    static LoginManager SignIn(string nick, string uin)
    {
        // The SDK's nick and uin are set before Boot so the new run signs in with them.
        FENBETOAndroidSDK.NickName = nick;
        FENBETOAndroidSDK.Uin = uin;
        Game.Boot();
        LoginManager login = Login();
        // A non-empty label means the platform sign-in has finished.
        Game.Wait(() => serverLabel.text != "", "the server button");
        return login;
    }

    /// <summary>The player started without the platform SDK (again on an earlier run's data folder, if given): its login window.</summary>
    static WinLogin LoginWindow(string dir = null)
    {
        // Without a folder the run starts fresh; with one, Restart keeps what that run saved.
        if (dir == null)
            Game.Boot(Player.Program.NoSdk);
        else
            Game.Restart(dir, Player.Program.NoSdk);
        Login();
        WinLogin win = null;
        // The window is assigned inside the predicate so the wait both finds it and returns it.
        Game.Wait(() => (win = (WinLogin)WinForm.GetWinForm(WinFormStyle.WinLogin)) != null && win.Active, "the login window");
        // One more frame so the window's Start wires its buttons.
        Game.RunUntil(() => true);
        return win;
    }

    /// <summary>The account the window made enters the game: the touch area leads a new one to scene `first`.</summary>
    static void Enter()
    {
        // The account window's sign-in is done once the label shows server 1.
        Game.Wait(() => serverLabel.text == "一区", "the server button");
        Game.Click(Game.Find<LoginManager>().touch.gameObject);
        Game.Scene<FirstManager>("first");
    }

    static void Register(WinLogin win, string account, string password)
    {
        // The first right button click switches to registration; the second, after the fields are
        // filled, submits it.
        Game.Click(win.btnRight);
        win.account.text = account;
        win.password.text = password;
        Game.Click(win.btnRight);
    }

    [Fact]
    public void TheFirstSdkSignInMakesTheAccountALaterOneLogsIntoIt()
    {
        GameServer server = Game.Server();
        try
        {
            // The same uin is used for both sign-ins.
            string uin = Guid.NewGuid().ToString("N");
            SignIn("云中客", uin);
            Assert.Equal("一区", serverLabel.text);
            Assert.Equal("云中客", Access.user.account);
            SignIn("另一个名字", uin);
            // The second sign-in, under another nick, still gets the first name: the account goes
            // with the uin, not the nick.
            Assert.Equal("云中客", Access.user.account);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheTouchAreaEntersTheGameWithTheUserSave()
    {
        GameServer server = Game.Server();
        try
        {
            Game.EnterMain();
            // The user save is a file named by userSN under the data folder's user directory.
            string save = Application.persistentDataPath + "/user/" + Access.user.userSN;
            Assert.True(File.Exists(save));
            // persistentDataPath is the folder Boot passed in, so the restart sees the save.
            Game.Restart(Application.persistentDataPath);
            LoginManager login = Login();
            Game.Wait(() => serverLabel.text != "", "the server button");
            Game.Click(login.touch.gameObject);
            Game.Scene<MainHallManager>("main");
            // The loaded deck has no empty slot (card 0).
            Assert.DoesNotContain((ushort)0, Access.group.cardDB);
            Assert.Equal(Access.user.userSN, GameData.User.sn);
            Assert.Equal(FENBETOAndroidSDK.NickName, GameData.User.account);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheServerListChangesTheServer()
    {
        GameServer server = Game.Server();
        try
        {
            LoginManager login = SignIn("择服者", Guid.NewGuid().ToString("N"));
            Game.Click(login.btnServer);
            // The list has two servers.
            WinServerList list = (WinServerList)WinForm.GetWinForm(WinFormStyle.WinServerList);
            Game.Wait(() => list.Active && list.servers.childCount == 2, "the server list");
            // The server button hides while the list is open.
            Assert.False(login.btnServer.active);
            Assert.Equal("一区,二区", string.Join(",", Enumerable.Range(1, 2).Select(i => list.servers.FindChild("server_" + i).GetComponentInChildren<UILabel>().text)));
            // Choosing the second entry sets the label and closes the list.
            Game.Click(list.servers.FindChild("server_2").gameObject);
            Assert.Equal("二区", serverLabel.text);
            Assert.False(list.Active);
            Game.Click(login.touch.gameObject);
            Game.Scene<FirstManager>("first");
            // The account made from the first scene belongs to server 2.
            Assert.Equal(2, Access.user.serverSN);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheLoginWindowLogsInWithTheSavedAccount()
    {
        GameServer server = Game.Server();
        try
        {
            Register(LoginWindow(), "lianghe", "secret1");
            Game.Wait(() => serverLabel.text == "一区", "the registration");
            // The restart on the same folder shows the saved account and password in the window.
            WinLogin win = LoginWindow(Application.persistentDataPath);
            Assert.Equal("lianghe", win.account.text);
            string saved = win.password.text;
            // The wrong password has the same seven characters as secret1, so only its content
            // differs.
            win.password.text = "wrong12";
            Game.Click(win.btnLeft);
            Game.Wait(() => Box().Contains("密码错误"), "the wrong password box");
            // The value the window filled in is put back, and the sign-in succeeds.
            win.password.text = saved;
            Game.Click(win.btnLeft);
            Game.Wait(() => serverLabel.text == "一区", "the server button");
            Assert.Equal("lianghe", Access.user.account);
            Assert.False(win.Active);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheLoginWindowRegistersAnAccount()
    {
        GameServer server = Game.Server();
        try
        {
            WinLogin win = LoginWindow();
            // A one-letter account is refused by its length.
            Register(win, "a", "secret1");
            Game.Wait(() => Box().Contains("账号长度不足"), "the short account box");
            // The password is kept, and clicking the right button again submits the registration.
            win.account.text = "xinren";
            Game.Click(win.btnRight);
            Enter();
            // The account name is saved in PlayerPrefs under Account.
            Assert.Equal("xinren", PlayerPrefs.GetString("Account", ""));
            Assert.Equal("xinren", GameData.User.account);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void FastRegistrationMakesAGuestAccount()
    {
        GameServer server = Game.Server();
        try
        {
            WinLogin win = LoginWindow();
            // Switches to registration, then takes the fast registration.
            Game.Click(win.btnRight);
            Game.Click(win.btnCenter);
            Enter();
            Assert.True(Access.fastReg);
            Assert.StartsWith("guest", Access.account);
            Assert.Equal(Access.account, PlayerPrefs.GetString("Account", ""));
            Assert.Equal(1, GameData.User.fastUser);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AnotherAccountTakenInTheHallKeepsTheHeaderListening()
    {
        GameServer server = Game.Server();
        try
        {
            // Two accounts with their decks, as the database holds them.
            foreach (string name in new[] { "zhanghu1", "zhanghu2" })
            {
                // Passwords are stored as MD5Provider.GetMD5 of the text.
                GameServerStub.Account a = server.World.NewAccount(name, MD5Provider.GetMD5("secret1", true));
                GameServerStub.Player p = server.World.NewPlayer(a, 1);
                // Server 1 is the account's last server, so the login shows it.
                a.LastServer = 1;
                // Each player gets a four-card deck with cards 1 to 4.
                for (int i = 0; i < 4; i++)
                    p.Deck[i] = server.World.NewCard(p, i + 1).Sn;
            }
            WinLogin win = LoginWindow();
            win.account.text = "zhanghu1";
            win.password.text = "secret1";
            Game.Click(win.btnLeft);
            Game.Wait(() => serverLabel.text == "一区", "the server button");
            Game.Click(Game.Find<LoginManager>().touch.gameObject);
            MainHallManager hall = Game.Scene<MainHallManager>("main");
            Game.Wait(() => hall.btnAccManage.GetComponents<MouseEventForward>().Length > 0, "the hall");
            Game.Click(hall.btnAccManage);
            AccountManage acc = Game.Find<AccountManage>();
            Game.RunUntil(() => true);
            // In this mode the panel has the change-account button that the SDK mode lacks.
            Game.Click(acc.btnChangeAcc.gameObject);
            SystemMessage box = Game.Find<SystemMessage>();
            // The box's first input is the account, the second the password.
            UIInput[] inputs = box.win.GetComponentsInChildren<UIInput>();
            inputs[0].text = "zhanghu2";
            inputs[1].text = "secret1";
            Game.Click(box.win.GetComponentsInChildren<MouseEventForward>().First(m => (string)m.Param == "确定").gameObject);
            Game.Wait(() => Access.user.account == "zhanghu2" && Client.gameStates.Count == 0 && !AppStatusBar.IsShow, "the other account");
            Assert.Equal("main", Application.loadedLevelName);
            // The header still takes the player's info updates.
            Assert.True(Messenger.ContainsMessage(MessageType.UpadteUserInfo));
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AfterTheConnectionDropsTheGameReconnectsAndLogsInAgain()
    {
        GameServer server = Game.Server();
        try
        {
            Game.EnterMain();
            string key = Access.user.key;
            AppStatusBar bar = Game.Find<AppStatusBar>();
            Game.Wait(() => !AppStatusBar.IsShow, "a quiet hall");
            // The private reading thread is fetched before the drop so the test can watch that
            // thread end.
            Thread reader = (Thread)typeof(Client).GetField("socketThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            server.DropConnections();
            // The closed connection ends the reading thread at once; the heartbeat timeout then reconnects.
            Assert.True(Game.RunUntil(() => !reader.IsAlive, 3), "the reading thread ends");
            // The status bar shows the reconnection message while the client connects again.
            Game.Wait(() => AppStatusBar.IsShow && bar.message.text.StartsWith("正在连接服务器"), "the reconnection");
            Game.Wait(() => !AppStatusBar.IsShow, "the re-login");
            // The timeout message is left as the last error.
            Assert.Equal("网络连接超时，请重新连接！", Access.error.content);
            // The re-login keeps the same user key.
            Assert.Equal(key, Access.user.key);
            Assert.False(Client.IsClose);
        }
        finally { Game.Stop(server); }
    }
}
