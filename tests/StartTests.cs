using UnityEngine;
using Xunit;

public class StartTests
{
    static bool BoxSays(string text)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        return box != null && box.message.text.Contains(text);
    }

    [Fact]
    public void WithNoServerTheStartAsksToCheckTheNetwork()
    {
        Game.Boot();
        Assert.Equal("system", Application.loadedLevelName);
        Assert.True(Game.RunUntil(() => BoxSays("请检查网络环境")));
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
            Assert.NotNull(GameData.GetCard(1).name);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void WhenTheGamePortRefusesTheBoxOffersToReconnect()
    {
        GameServer server = Game.Server(9199);
        try
        {
            Game.Boot();
            Assert.True(Game.RunUntil(() => BoxSays("无法连接服务器，请重新连接")));
            Assert.Equal("system", Application.loadedLevelName);
        }
        finally { Game.Stop(server); }
    }
}
