using System;
using System.Linq;
using System.Reflection;
using GameServerStub;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RewardTests
{
    readonly ITestOutputHelper o;
    static ITestOutputHelper cur;
    static RewardTests() { Host.LogMessage += (l, t) => { if (l != "Log" && cur != null) cur.WriteLine(l + ": " + t); }; }
    public RewardTests(ITestOutputHelper o) { this.o = o; cur = o; }

    static GameServer server;

    /// <summary>The main hall for a new platform account whose player the server holds as `arrange` leaves it.</summary>
    static MainHallManager Hall(Action<GameServerStub.Player> arrange = null)
    {
        server = Game.Server();
        server.World.OnNewPlayer = arrange;
        Game.EnterMain();
        MainHallManager hall = Game.Find<MainHallManager>();
        hall.userInfo.treasure = Game.Blanks(hall.userInfo, "treasure", 3);
        return hall;
    }

    static GameServerStub.Player Me { get { return server.World.Players[Access.user.userSN]; } }

    static bool TipSays(string text)
    {
        return Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>().Any(t => t.content.text.Contains(text));
    }

    static bool BoxSays(string text)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        return box != null && box.gameObject.active && box.message.text.Contains(text);
    }

    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    [Fact]
    public void SignInShowsTheWeeksRewardsAndASecondSignInIsRefused()
    {
        MainHallManager hall = Hall();
        try
        {
            Game.Click(hall.btnSign);
            Sign sign = Game.Find<Sign>();
            Game.Wait(() => Access.seeLoginAward, "the sign-in board");
            Assert.Equal(1, Access.signResult.signSN);
            Assert.Equal(new Vector3(-261, 127, 0), sign.signAnim.transform.localPosition);
            string[] counts = sign.GetComponentsInChildren<UILabel>().Where(l => l.name.StartsWith("reward_count_")).Select(l => l.text).ToArray();
            Assert.Equal(new[] { "1000", "10", "1", "2000", "20", "2" }, counts);
            Game.Click(sign.btn_shut);
            Game.Wait(() => sign == null, "the board to close");
            Game.Click(hall.btnSign);
            Game.Wait(() => BoxSays("今天已经签到过了"), "the refusal");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheOnlineRewardAddsItsCopperToTheHeaderAndWaitsForItsCoolDown()
    {
        MainHallManager hall = Hall();
        try
        {
            int copper = Access.user.copper;
            Game.Click(hall.btnOnline);
            Game.Wait(() => TipSays("获得:铜板×" + Access.mOnlineReward.coin), "the reward");
            Assert.Equal((copper + Access.mOnlineReward.coin).ToString(), hall.userInfo.copper.text);
            Game.Click(hall.btnOnline);
            Game.Wait(() => TipSays("奖励冷却时间未到"), "the cool-down tip");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheNoviceDialStopsOnTheDrawnSlotAndItsLastPlayHidesTheButton()
    {
        MainHallManager hall = Hall(p => { p.LastLogin = DateTime.Today; p.DialLeft = 1; });
        try
        {
            Game.Click(hall.btnDial);
            Dial dial = Game.Find<Dial>();
            Game.RunUntil(() => true);
            Assert.Equal("1", dial.surplusCount.text);
            Game.Click(dial.btn_start);
            Game.Wait(() => TipSays("恭喜你抽到了" + Access.playResult.desc), "the spin to stop");
            float off = ((dial.pointer.transform.localEulerAngles.z - (Access.playResult.index * 45 + 25)) % 360 + 540) % 360 - 180;
            Assert.InRange(off, -11f, 10f);
            Assert.Equal(Access.playResult.copper.ToString(), hall.userInfo.copper.text);
            Assert.Equal(Access.playResult.gold.ToString(), hall.userInfo.gold.text);
            Assert.Equal("0", dial.surplusCount.text);
            Assert.False(hall.btnDial.activeSelf);
        }
        finally { Game.Stop(server); }
    }
}
