/*
 * Covers the first-time scene: choosing a role, seeing its starter cards, naming the character and
 * reaching the main hall. Each test starts its own server and stops it in finally, so an assertion
 * failure still stops it. Roles enters the scene and waits until the choose button's click handler
 * is set before any click is made.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FirstTests
{
    /// <summary>Scene `first` after its background has played: the roles take clicks.</summary>
    static FirstManager Roles()
    {
        FirstManager first = Game.EnterFirst();
        first.bg_anim[0].GetComponent<UITexture>();
        // The choose button's UIEventListener gets its onClick only once the roles take clicks, so
        // its presence ends the wait.
        Game.Wait(() => first.btn_choose.GetComponent<UIEventListener>().onClick != null, "the roles");
        return first;
    }

    [Fact]
    public void ChoosingARoleBringsItsThreeStarterCards()
    {
        GameServer server = Game.Server();
        try
        {
            FirstManager first = Roles();
            Assert.Equal(0f, first.bg_anim[0].GetComponent<UITexture>().alpha);
            // Choosing stays disabled until a role is picked.
            Assert.False(first.btn_choose.GetComponent<UIButton>().isEnabled);
            Game.Click(first.role[2]);
            // Only the clicked role's own child is shown.
            Assert.True(first.role[2].transform.FindChild("role_2").gameObject.active);
            Assert.False(first.role[0].transform.FindChild("role_0").gameObject.active);
            Assert.True(first.btn_choose.GetComponent<UIButton>().isEnabled);
            Game.Click(first.btn_choose);
            Game.Wait(() => first.show_go.active, "the starter cards");
            Card[] cards = Enumerable.Range(0, 3).Select(i => first.transform.FindChild("card" + i).GetComponent<Card>()).ToArray();
            // The three cards shown are the client's starter list without its first entry.
            Assert.Equal(Access.tiroCard.cardDB.Skip(1), cards.Select(c => c.DBSN));
            Assert.Equal("role_2_name", first.role_name.GetComponent<UISprite>().spriteName);
            Assert.False(first.role[0].active);
            Assert.True(first.role[2].active);
            // Only the chosen role stays, moved to x = -335.
            Assert.Equal(-335f, first.role[2].transform.localPosition.x);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheNewPlayerNamesTheCharacterAndPicksAnAvatar()
    {
        GameServer server = Game.Server();
        try
        {
            FirstManager first = Roles();
            Game.Click(first.role[1]);
            Game.Click(first.btn_choose);
            Game.Wait(() => first.show_go.active, "the starter cards");
            Game.Click(first.btn_start);
            NewUserName user = Game.NewUser();
            user.iptName.text = "一个太长的名字不能用";
            Game.Click(user.btnSure);
            // A name that is too long is refused with a message box.
            Game.Wait(() => Game.Find<SystemMessage>() != null && Game.Find<SystemMessage>().message.text == "昵称不合法！", "the box");
            Game.Click(user.dice.gameObject);
            string name = user.iptName.text;
            // The dice fills in a name whose first character comes from the given set.
            Assert.Contains(name.Substring(0, 1), "赵钱孙李周吴");
            Game.Click(user.leftAvatar.transform.FindChild("avatar_03").gameObject);
            Game.Click(user.btnSure);
            Game.Scene<MainHallManager>("main");
            Assert.Equal(name, Access.user.account);
            // Picking avatar_03 stores avatar 4.
            Assert.Equal(4, Access.user.userAvatar);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ANewPlayerGoesFromTheStartThroughTheFirstSceneAndTheNamingIntoTheHallWithNoError()
    {
        GameServer server = Game.Server();
        try
        {
            Game.EnterMain();
            // Runs one more second in the hall so late errors are caught before Game.Errors is
            // checked.
            Game.RunUntil(() => false, 1f);
            Assert.Empty(Game.Errors);
        }
        finally { Game.Stop(server); }
    }
}
