/*
 * Tests of the game's start-up path up to the login scene, each starting its own server or none.
 * Boot starts the client in the system scene, and the tests wait for either a system box or a
 * scene change. The last test serves a modified copy of the content folder so the client finds a
 * newer version and downloads a package.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    static bool BoxSays(string text)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        // Unlike the reward tests' helper, this one does not require the box to be active.
        return box != null && box.message.text.Contains(text);
    }

    [Fact]
    public void WithNoServerTheStartAsksToCheckTheNetwork()
    {
        Game.Boot();
        Assert.Equal("system", Application.loadedLevelName);
        Assert.True(Game.RunUntil(() => BoxSays("请检查网络环境")));
        // No server was started, so null is passed to Stop.
        Game.Stop(null);
    }

    [Fact]
    public void TheStartLoadsTheDataAndReachesTheLoginScene()
    {
        GameServer server = Game.Server();
        try
        {
            Game.Boot();
            Assert.True(Game.RunUntil(() => Application.loadedLevelName == "login" && Game.Find<LoginManager>() != null));
            // Card data must be loaded by the time the login scene is reached.
            Assert.NotNull(GameData.GetCard(1).name);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void WhenTheGamePortRefusesTheBoxOffersToReconnect()
    {
        // The server is started with this argument, and the test expects the game connection to be
        // refused.
        GameServer server = Game.Server(9199);
        try
        {
            Game.Boot();
            Assert.True(Game.RunUntil(() => BoxSays("无法连接服务器，请重新连接")));
            // The client stays in the system scene while the reconnect box is shown.
            Assert.Equal("system", Application.loadedLevelName);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void WithoutThePlatformSdkTheStartOffersANewerClientAndDownloadsIt()
    {
        // The server's files: its content with a newer client version in UpdateFile.xml and that package under dl/.
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content");
        // A unique temporary folder keeps the edited files away from the shipped content and from
        // other runs.
        string content = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
        {
            // The relative part keeps its leading separator, so it is appended as a string;
            // Path.Combine would treat it as rooted and drop the folder. For shipped /b/content
            // and file /b/content/rlsz/a.xml the copy goes to content + /rlsz/a.xml.
            Directory.CreateDirectory(Path.GetDirectoryName(content + file.Substring(shipped.Length)));
            File.Copy(file, content + file.Substring(shipped.Length));
        }
        string update = Path.Combine(content, "rlsz/UpdateFile.xml");
        File.WriteAllText(update, File.ReadAllText(update).Replace("v=\"3.5.6.1\"", "v=\"3.5.7.0\""));
        byte[] package = new byte[300000];
        // A fixed seed makes the package bytes the same on every run.
        new System.Random(16).NextBytes(package);
        // The dl folder starts empty so the first download fails.
        Directory.CreateDirectory(Path.Combine(content, "rlsz/dl"));
        GameServer server = new GameServer(content);
        server.Start();
        try
        {
            Game.Boot(Player.Program.NoSdk);
            Assert.True(Game.RunUntil(() => BoxSays("客户端有新版本，是否更新？")));
            Game.Click(Game.Find<SystemMessage>().win.GetComponentsInChildren<MouseEventForward>().First(m => (string)m.Param == "确定").gameObject);
            // The package is not on the server yet: the failed download offers to try again, and the retry gets it.
            Assert.True(Game.RunUntil(() => BoxSays("下载意外中断，您是否重新下载？")));
            File.WriteAllBytes(Path.Combine(content, "rlsz/dl/game.apk"), package);
            Game.Click(Game.Find<SystemMessage>().win.GetComponentsInChildren<MouseEventForward>().First(m => (string)m.Param == "确定").gameObject);
            string apk = Application.temporaryCachePath + "/apk/game.apk";
            // Waits until the download component is gone and the file exists, then compares it
            // byte for byte with what the server held.
            Assert.True(Game.RunUntil(() => Game.Find<DownloadCom>() == null && File.Exists(apk)));
            Assert.Equal(package, File.ReadAllBytes(apk));
        }
        finally { Game.Stop(server); Directory.Delete(content, true); }
    }
}
