/*
 * Plays the game's battle features through clicks in the main hall, each test against a fresh game
 * server that its finally block stops even when an assertion fails. Enter must run first in each
 * test, because Bm, Res and the window helpers all read the hall it stores. The helpers wait on
 * what a player would see together with the server's last reply in Access. A condition that is
 * never true, passed to RunUntil, just lets half a second of game time pass so that a late
 * reaction to a click would show.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Battles from the main hall against the server stand-in.</summary>
public class BattleTests
{
    static MainHallManager hall;
    /// <summary>
    /// Both read through hall on every use, so they follow whatever battle and result objects the
    /// hall holds at that moment.
    /// </summary>
    static BattleManager Bm { get { return hall.battle; } }
    static BattleResult Res { get { return hall.battle.result; } }

    static void Enter()
    {
        Game.EnterMain();
        hall = Game.Find<MainHallManager>();
    }

    /// <summary>Clicks a hall tab; returns the window once it shows.</summary>
    static T Open<T>(GameObject tab) where T : WinForm
    {
        Game.Click(tab);
        T win = Game.Find<T>();
        // Waits for the hall's current window to be this one and active, not merely found, so the
        // returned window already takes clicks; the type name labels a timeout.
        Game.Wait(() => hall.CurWinForm == win && win.Active, typeof(T).Name);
        return win;
    }

    static WinMap OpenMap()
    {
        return Open<WinMap>(hall.btnBattle);
    }

    static ItemDetailMap[] Stages(WinMap map)
    {
        return map.detailMapParent.GetComponentsInChildren<ItemDetailMap>();
    }

    /// <summary>Clicks a fight button and waits until the battle on the server's reply has begun (the last result closed).</summary>
    static void Fight(GameObject button, string mode)
    {
        // Compared by reference below: only a new round array from the server's battle reply
        // counts as an answer, so a click that is refused or ignored times out here.
        BattleRound[] before = Access.battle.round;
        Game.Click(button);
        // Also waits for EnBattle to stop being pending and for the previous result panel to
        // close, so the caller never reads the last battle's result as the new one.
        Game.Wait(() => Access.battle.round != before && Bm.gameObject.active && !hall.IsInvoking("EnBattle") && !Res.gameObject.active, "battle " + mode);
        // The last request must carry the mode in single quotes, so a fight of the wrong kind
        // fails here even if a battle started.
        Assert.Contains("'" + mode + "'", Access.reBattleData);
    }

    /// <summary>The result panel once its scrolls have opened and its buttons take clicks.</summary>
    static void WaitResult()
    {
        // Checks the third button, the one Leave clicks, for both being visible and having an
        // enabled collider; a visible panel alone can still ignore clicks.
        Game.Wait(() => Res.gameObject.active && Res.buttons[2].active && Res.buttons[2].GetComponent<BoxCollider>().enabled, "the result");
    }

    static string Label(GameObject button)
    {
        return button.GetComponentInChildren<UILabel>().text;
    }

    [Fact]
    public void TheMapListsTheStagesAndTheFirstOneStartsAFight()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinMap map = OpenMap();
            // The second chapter is listed but drawn with the disabled sprite, the state the later
            // tests expect a locked chapter to have.
            Assert.Equal(new[] { "青云山", "落霞谷" }, map.mapParent.GetComponentsInChildren<UILabel>().Select(l => l.text));
            Assert.Equal(new[] { "btn_map_select", "btn_map_disable" }, map.mapParent.GetComponentsInChildren<UISprite>().Select(s => s.spriteName));
            ItemDetailMap[] stages = Stages(map);
            Assert.Equal(new[] { "山脚", "山腰", "山顶" }, stages.Select(s => s.mapName.text));
            // A new player has no stars on any stage, and only the first stage has a fight button.
            Assert.All(stages, s => Assert.Equal(0, s.stars.TotalCount));
            Assert.Equal(new[] { true, false, false }, stages.Select(s => s.btnFight != null));

            // The locked chapter takes no click: the first chapter stays.
            Game.Click(map.mapParent.GetChild(1).gameObject);
            Game.RunUntil(() => false, 0.5f);
            // The stage list still shows the first chapter, so the click on the locked chapter
            // changed nothing.
            Assert.Equal("山脚", Stages(map)[0].mapName.text);

            Fight(stages[0].btnFight, "1|1|1");
            Assert.Equal("山脚", Bm.rivalName.text);
            Assert.Equal(com.fenbeto.FENBETOAndroidSDK.NickName, Bm.selfName.text);
            Assert.Equal(GameData.GetGameLevel(1, 1).cards.Select(c => c.name), Bm.rivalCards.Select(c => c.cardName.text));
            // Each fight spends one token: 9 here, and 8 after the second fight of the result
            // test.
            Assert.Equal(9, Access.user.token);
        }
        finally { Game.Stop(server); }
    }

    static bool Marked(Card card, bool won)
    {
        return card.GetComponentsInChildren<UISprite>().Any(s => s.spriteName == (won ? "card_win" : "card_lost"));
    }

    [Fact]
    public void TheBattlePlaysTheServersRoundsOneByOneToTheResult()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            Fight(Stages(OpenMap())[0].btnFight, "1|1|1");
            BattleData data = Access.battle;
            Assert.Equal(data.userInfo[0].life.ToString(), Bm.selfLifeLabel.text);
            // Index 0 of userInfo is the player and index 1 the rival, matching the self and rival
            // life labels.
            Assert.Equal(data.userInfo[1].life.ToString(), Bm.rivalLifeLabel.text);
            // A first clear cannot be skipped: the view-result button is hidden.
            Assert.False(Bm.btnViewResult.active);
            // Clicked even though hidden, to show that it does not cut the playback short: every
            // round below must still be shown.
            Game.Click(Bm.btnViewResult);
            for (int i = 0; i < data.round.Length; i++)
            {
                BattleRound round = data.round[i];
                // The rule the marks must follow: the higher first self value wins, and a tie goes
                // to the player on even rounds. With 5 against 5, round 0 counts as won and round
                // 1 as lost.
                bool won = round.selfCard[0] > round.rivalCard[0] || round.selfCard[0] == round.rivalCard[0] && i % 2 == 0;
                Game.Wait(() => Marked(Bm.selfCards[i], won) && Marked(Bm.rivalCards[i], !won), "round " + i);
                // The result must stay hidden while rounds are still playing.
                Assert.False(Res.gameObject.active);
                Game.Wait(() => Bm.selfLifeLabel.text == round.selfLife.ToString() && Bm.rivalLifeLabel.text == round.rivalLife.ToString(), "lives after round " + i);
            }
            WaitResult();
            // A positive result is a win, and the result sprite must say so.
            Assert.Equal(data.result > 0 ? "win" : "lost", Res.result.spriteName);
        }
        finally { Game.Stop(server); }
    }

    static string Prize(string name)
    {
        // Looks a prize up by object name, such as 0_prize_copper, and gives its label text, or
        // null when that prize is not shown.
        Transform prize = Res.prizeGrid.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
        return prize == null ? null : prize.GetComponentInChildren<UILabel>().text;
    }

    /// <summary>Fights, then skips the playback with the view-result button.</summary>
    static void FightAndSkip(GameObject button, string mode)
    {
        Fight(button, mode);
        // Holds only for fights that allow skipping; a first clear hides this button, so those
        // tests use Fight and WaitResult instead.
        Assert.True(Bm.btnViewResult.active);
        Game.Click(Bm.btnViewResult);
        WaitResult();
    }

    /// <summary>Waits for the message box saying `says`, then clicks its button `button`.</summary>
    static void Answer(string says, string button)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        // Looks the button up again on each check, since the box may still show an earlier
        // message; the button is matched by its forwarded Param, not by its label.
        Func<MouseEventForward> find = () => box.message.text.Contains(says) ? box.win.GetComponentsInChildren<MouseEventForward>().FirstOrDefault(m => button.Equals(m.Param)) : null;
        Game.Wait(() => find() != null, "the box " + says);
        Game.Click(find().gameObject);
    }

    [Fact]
    public void WithNoTokensLeftTheFightIsRefusedAndATokenBoughtWithGoldLetsItGoOn()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            Fight(Stages(OpenMap())[0].btnFight, "1|1|1");
            WaitResult();
            // Fights again from the result's first button until the server reports no tokens,
            // skipping each playback.
            while (Access.user.token > 0)
                FightAndSkip(Res.buttons[0], "1|1|1");

            // Again with no token: the server refuses, the box offers the token prop (its box "use it when short" ticked),
            // there is none, the box offers to buy one (its box "buy it when short" ticked).
            Game.Click(Res.buttons[0]);
            Answer("神魔令不足", "使用神魔令");
            Answer("神魔令数量不足", "购买");
            // Both answers also tick the automatic options that the last fight below relies on.
            Assert.True(Access.autoUseToken && Access.autoBuyToken);
            BuyProps buy = Game.Find<BuyProps>();
            Game.Wait(() => buy.propsName.text == "神魔令" && buy.propsPrice.text == "10", "the buy box");
            // Eleven cost more gold than the 100 the player has: the server says so and nothing is bought.
            buy.input.text = "11";
            buy.input.onSubmit("11");
            // The total follows the quantity: 11 at 10 each shows 110.
            Assert.Equal("110", buy.propsPrice.text);
            Game.Click(buy.btnSure);
            Answer("金币不足", "取消");
            Assert.Equal(100, Access.user.gold);
            // The refusal leaves both gold and tokens unchanged.
            Assert.Equal(0, Access.user.token);

            // Again: now a token is bought with gold and used without asking, and the battle goes on.
            Fight(Res.buttons[0], "1|1|1");
            // Gold drops by exactly one token's price: 100 − 10 = 90.
            Assert.Equal(90, Access.user.gold);
            Assert.Equal(4, Access.user.token);
        }
        finally { Game.Stop(server); }
    }

    static WinRank OpenRank()
    {
        return Open<WinRank>(hall.btnContest);
    }

    static ItemPlayer Row(Component list, string name)
    {
        // Single throws when the name is missing or shown twice, so a duplicated row fails the
        // test here.
        return list.GetComponentsInChildren<ItemPlayer>().Single(r => r.player_name.text == name);
    }

    static void Leave()
    {
        // The third result button closes the battle; the wait ends only once the window the fight
        // was started from is active again.
        Game.Click(Res.buttons[2]);
        Game.Wait(() => !Bm.gameObject.active && hall.CurWinForm != null && hall.CurWinForm.Active, "back from the battle");
    }

    static bool Tipped(string text)
    {
        return Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>().Any(t => t.content.text.Contains(text));
    }

    [Fact]
    public void TheArenaListsTheRanksAndAChallengeIsFought()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinRank rank = OpenRank();
            string me = com.fenbeto.FENBETOAndroidSDK.NickName;
            ItemPlayer[] rows = rank.grid.GetComponentsInChildren<ItemPlayer>();
            // The player ranks fourth, after three guards, and has no challenge button on their
            // own row.
            Assert.Equal(new[] { "守卫甲", "守卫乙", "守卫丙", me }, rows.Select(r => r.player_name.text));
            Assert.Equal(new[] { "1", "2", "3", "4" }, rows.Select(r => r.rank.text));
            Assert.Equal(new[] { "挑 战", "挑 战", "挑 战" }, rows.Take(3).Select(r => Label(r.btn_fight)));
            Assert.True(rows[3].btn_fight == null);
            Assert.Equal("4", rank.rank_number.text);
            Assert.Equal("15", rank.challenge_number.text);

            ItemPlayer rival = Row(rank.grid, "守卫丙");
            FightAndSkip(rival.btn_fight, "0");
            Assert.Equal("守卫丙", Bm.rivalName.text);
            // Each rival card is named from the server's entry: the name of the card with its
            // first value, a plus sign, then its second value.
            Assert.Equal(Access.battle.userInfo[1].cards.Select(c => GameData.GetCard((ushort)c[0]).name + "+" + c[1]), Bm.rivalCards.Select(c => c.cardName.text));
            bool won = Access.battle.result > 0;
            Leave();
            Assert.Same(rank, hall.CurWinForm);
            // One challenge is spent, 15 becomes 14, and the timer no longer reads zero because a
            // cool-down is running.
            Game.Wait(() => rank.challenge_number.text == "14" && rank.time_show.text != "00:00:00", "the arena again");
            // A win raises the player to rank 3; a loss leaves rank 4.
            Assert.Equal(won ? "3" : "4", rank.rank_number.text);

            // Challenging again while cooling down: the server refuses; cancelling leaves everything as it was.
            Game.Click(Row(rank.grid, "守卫甲").btn_fight);
            Answer("挑战冷却中", "取消");
            Game.RunUntil(() => false, 0.5f);
            Assert.Same(rank, hall.CurWinForm);
            Assert.False(Bm.gameObject.active);
            // The refused challenge spent nothing.
            Assert.Equal("14", rank.challenge_number.text);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ACoolDownIsClearedWithGoldFromTheRefusalBox()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinRank rank = OpenRank();
            // Speeding up with no cool-down running asks nothing.
            Game.Click(rank.btn_speed_up);
            Game.RunUntil(() => false, 0.5f);
            // The message box shows no cool-down text, so no refusal was raised.
            Assert.DoesNotContain("冷却", Game.Find<SystemMessage>().message.text);

            FightAndSkip(Row(rank.grid, "守卫丙").btn_fight, "0");
            Leave();
            // Index 0 of the cool-downs is the one the arena challenge starts; the test waits for
            // the server to report it before challenging again.
            Game.Wait(() => Access.coldTime.coldTime[0] > 0, "the cool-down");
            Game.Click(Row(rank.grid, "守卫乙").btn_fight);
            Answer("挑战冷却中", "清除冷却");
            // The refusal box leads to a second box that asks to confirm the gold cost.
            Answer("金币清除挑战冷却时间", "确定");
            Game.Wait(() => Tipped("挑战冷却清除成功"), "the tip");
            // Gold is checked against the server's own reported spend, starting from the 100 the
            // player has; a spend of 5 would leave 95.
            Assert.Equal(100 - Access.clearCdResult.spendGold, Access.user.gold);
            Assert.True(Access.clearCdResult.spendGold > 0);
            Assert.Equal(0, Access.coldTime.coldTime[0]);
            // The same challenge now goes through without a refusal box.
            FightAndSkip(Row(rank.grid, "守卫乙").btn_fight, "0");
        }
        finally { Game.Stop(server); }
    }

    /// <summary>Below VIP 5 the tower's and the maze's view-result button shows only after 15 s (a shorter battle ends first).</summary>
    static void SkipWhenOffered()
    {
        Game.Wait(() => Bm.btnViewResult.active || Res.gameObject.active, "the view-result button");
        // If the battle has already ended, the button is never clicked and the result is awaited
        // directly.
        if (Bm.btnViewResult.active)
            Game.Click(Bm.btnViewResult);
        WaitResult();
    }

    [Fact]
    public void TheTowerIsClimbedFloorByFloor()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinBabel babel = Open<WinBabel>(hall.btnHell);
            Assert.Equal("所在层:1", babel.cur.text);
            Assert.Equal("0", babel.freeNum.text);
            ItemBabel[] floors = babel.grid.GetComponentsInChildren<ItemBabel>();
            // Each floor's first award count must equal the second award value of its tower row,
            // in the order the rows are listed.
            Assert.Equal(GameData.GetBabels().Select(b => b.award[1].ToString()), floors.Select(f => f.award_count[0].text));
            Assert.All(babel.rank, r => Assert.Equal("", r.text));

            Fight(babel.btn_start, "5");
            // The request carries the floor number before the mode: 1 here, then 2 for the next
            // floor.
            Assert.Contains(",1,'5'", Access.reBattleData);
            Assert.Equal(GameData.GetBabel(1).cards.Select(c => c.name), Bm.rivalCards.Select(c => c.cardName.text));
            // At the start of a tower fight the view-result button is hidden, so SkipWhenOffered
            // must wait for it.
            Assert.False(Bm.btnViewResult.active);
            SkipWhenOffered();
            Assert.True(Access.battle.result > 0);
            // After a floor is won, the first button is hidden and the second leads to the next
            // floor.
            Assert.False(Res.buttons[0].active);
            Assert.Equal("下一层", Label(Res.buttons[1]));

            Fight(Res.buttons[1], "5");
            Assert.Contains(",2,'5'", Access.reBattleData);
            SkipWhenOffered();
            // Lost on floor 2: the result offers the replay, which plays the same battle again without asking the server.
            Assert.True(Access.battle.result < 0);
            Assert.Equal("回  放", Label(Res.buttons[0]));
            // Kept so that the replay can be shown to reuse this same array, that is, no new
            // battle reply arrived.
            BattleRound[] lost = Access.battle.round;
            Game.Click(Res.buttons[0]);
            // The replay has begun once the result closes and the first self card no longer
            // carries the loss mark.
            Game.Wait(() => !Res.gameObject.active && Bm.selfCards[0].GetComponentsInChildren<UISprite>().All(s => s.spriteName != "card_lost"), "the replay");
            Assert.Same(lost, Access.battle.round);
            SkipWhenOffered();

            Leave();
            Assert.Same(babel, hall.CurWinForm);
            // The player now stands on floor 2, and the first ranking line shows the player's
            // name.
            Game.Wait(() => babel.cur.text == "所在层:2", "the tower again");
            Assert.Equal(com.fenbeto.FENBETOAndroidSDK.NickName + "(1)", babel.rank[0].text);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheWorldBossIsFoughtAndTheFallenPlayerRevivedWithGold()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinBoss boss = Open<WinBoss>(hall.btnBoss);
            FightBossInfo info = Access.mFightBossInfo;
            Assert.Equal(info.bossInfo.boss_cur_life + "/" + info.bossInfo.boss_all_life, boss.boss_blood_number.text);
            // The bar starts full, since the current life equals the total.
            Assert.Equal(1f, boss.boss_blood.sliderValue);
            Assert.Equal("begin", boss.flag.spriteName);
            Assert.Equal("0", boss.my_number.text);
            Game.Wait(() => boss.btn_fight.active && !boss.btn_revive.active, "the fight button");

            FightAndSkip(boss.btn_fight, "6");
            Assert.Equal(GameData.GetBoss(1).cards.Select(c => c.name), Bm.rivalCards.Select(c => c.cardName.text));
            // The boss shows the prizes (the damage dealt as copper) even when the player lost: no loss shortcuts.
            int dealt = Access.battle.copper;
            // The copper prize shows the damage only when it is above zero; otherwise Prize gives
            // null. The stars equal a positive result and are 0 otherwise, so a result of −1
            // expects 0 stars.
            Game.Wait(() => Prize("0_prize_copper") == (dealt > 0 ? dealt.ToString() : null) && Res.stars.TotalCount == Math.Max(0, Access.battle.result), "the prizes");
            Assert.DoesNotContain(Res.clip.GetComponentsInChildren<Transform>(), t => t.name == "btn_card");
            Leave();
            Assert.Same(boss, hall.CurWinForm);
            // After the fight the player has fallen: the revive button shows and the fight panel
            // is hidden.
            Game.Wait(() => boss.btn_revive.active && !boss.fight.gameObject.active, "the revive button");
            Assert.Equal(dealt > 0 ? "1" : "0", boss.my_number.text);
            Assert.Equal(dealt.ToString(), boss.my_score.text);
            // The boss's life drops by the damage dealt: from 1000 of 1000 with 250 dealt, it
            // reads 750/1000.
            Assert.Equal(info.bossInfo.boss_cur_life - dealt + "/" + info.bossInfo.boss_all_life, boss.boss_blood_number.text);

            // Fallen: the fight button does nothing until revived.
            BattleRound[] before = Access.battle.round;
            Game.Click(boss.btn_fight);
            Game.RunUntil(() => false, 0.5f);
            Assert.False(Bm.gameObject.active);
            // The same round array means no new battle reply came.
            Assert.Same(before, Access.battle.round);

            Game.Click(boss.btn_revive);
            Answer("金币立即复活", "确定");
            // The price is read after the first confirmation, so the later checks can show that
            // the second tap charged nothing more.
            int price = Access.clearCdResult.spendGold;
            Answer("金币立即复活", "确定");   // tapped again while the box fades out: no second payment
            Game.Wait(() => boss.fight.gameObject.active && !boss.btn_revive.active, "revived");
            // A little more time lets a second payment arrive, if one were made, before gold and
            // spend are checked.
            Game.RunUntil(() => false, 0.5f);
            Assert.True(Access.autoRevive);
            Assert.Equal(price, Access.clearCdResult.spendGold);
            // Only one payment was taken from the 100 gold.
            Assert.Equal(100 - price, Access.user.gold);
            FightAndSkip(boss.btn_fight, "6");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheMazeIsWalkedWithTheDieUntilAGuardIsFought()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinMaze maze = Open<WinMaze>(hall.btnFate);
            Assert.Equal("剩余次数:10", maze.remainTimes.text);
            Assert.Empty(maze.maps[0].GetComponentsInChildren<UITexture>());
            // Only the first map has no texture; every other map holds exactly one, drawn with the
            // lock material.
            Assert.All(maze.maps.Skip(1), m => Assert.Same(maze.lockMat, m.GetComponentsInChildren<UITexture>().Single().material));
            // A locked map does not open.
            Game.Click(maze.maps[1]);
            Game.RunUntil(() => false, 0.5f);
            Assert.True(maze.map.active && !maze.detail.active);
            Game.Click(maze.maps[0]);
            Game.Wait(() => maze.detail.active && !maze.map.active, "the route");

            // length is the number of obstacle squares on map 1, the last square the figure can
            // reach. At most ten rolls are made, the number of tries shown.
            int length = GameData.GetMazeObstacles(1).Length, rolls = 0;
            while (Access.mMazeGo.obstacleName != "fight" && rolls < 10)
            {
                // The tips already shown are taken before the roll, so the wait below looks only
                // for a new one.
                ItemTip[] tips = Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>();
                int pos = Access.mMazeMap.pos;
                Game.Click(maze.dice);
                rolls++;
                // Each roll walks the figure the die's number of squares, at most to the guard of the last one, and tells what is there.
                Game.Wait(() => Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>().Except(tips).Any(), "the walk");
                int step = int.Parse(Access.mMazeGo.step);
                Assert.Equal("dice_" + step, maze.dice.GetComponent<UISprite>().spriteName);
                // The position moves by the roll, capped at the route's end: from square 4 with a
                // roll of 5 on a 7-square route, it reaches 7.
                Assert.Equal(Math.Min(pos + step, length), Access.mMazeMap.pos);
            }
            // npc index 3 is announced as the boss; any other index is announced as a guard.
            Assert.True(Tipped(Access.mMazeGo.npcIndex == 3 ? "遇到秘境BOSS" : "遇到秘境守卫"));
            Game.Wait(() => Bm.gameObject.active && !hall.IsInvoking("EnBattle"), "the maze battle");
            Assert.Contains("'7|1|" + Access.mMazeGo.npcIndex + "'", Access.reBattleData);
            Assert.Equal(GameData.GetMazeNpc(1, Access.mMazeGo.npcIndex).cards.Select(c => c.name), Bm.rivalCards.Select(c => c.cardName.text));
            SkipWhenOffered();
            // The remaining count is checked only after a loss or after the fight with npc 3; then
            // it reads 10 minus the rolls, for example 7 after three rolls.
            bool reloaded = Access.battle.result < 0 || Access.mMazeGo.npcIndex == 3;
            // A maze battle offers no next button.
            Assert.False(Res.buttons[1].active);
            Leave();
            Assert.Same(maze, hall.CurWinForm);
            if (reloaded)
                Assert.Equal("剩余次数:" + (10 - rolls), maze.remainTimes.text);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AFriendIsFoughtFromTheSocialList()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinSocial social = Open<WinSocial>(hall.btnCommunity);
            Game.Click(social.btnFriend.gameObject);
            // The friends tab is shown once the loading bar is gone and the table background is
            // the second of its textures.
            Game.Wait(() => !AppStatusBar.IsShow && social.tableBg.mainTexture == social.tableBgs[1], "the friends");
            Assert.Empty(social.table.GetComponentsInChildren<ItemSocial>());
            // Finding a friend with no name typed asks nothing.
            Game.Click(social.btnFind.gameObject);
            Game.RunUntil(() => false, 0.5f);
            Assert.False(AppStatusBar.IsShow);

            social.nameIpt.text = "守卫甲";
            Game.Click(social.btnFind.gameObject);
            Answer("添加好友成功", "确定");
            // Confirming the added friend must bring exactly one row.
            Game.Wait(() => social.table.GetComponentsInChildren<ItemSocial>().Length == 1, "the friend's row");
            ItemSocial friend = social.table.GetComponentsInChildren<ItemSocial>()[0];
            Assert.Equal("守卫甲", friend.player_name.text);
            // The row's fight button must have its click forwarder before it is clicked.
            Game.Wait(() => friend.btn_fight.GetComponents<MouseEventForward>().Length > 0, "the row's buttons");

            FightAndSkip(friend.btn_fight, "4");
            Assert.Equal("守卫甲", Bm.rivalName.text);
            Assert.Equal(Access.battle.userInfo[1].cards.Select(c => GameData.GetCard((ushort)c[0]).name + "+" + c[1]), Bm.rivalCards.Select(c => c.cardName.text));
            Leave();
            // Leaving the battle returns to the social window it was started from.
            Assert.Same(social, hall.CurWinForm);
        }
        finally { Game.Stop(server); }
    }

    /// <summary>Clicks the grab mark of the shown treasure's missing fragment n.</summary>
    static void GrabMark(WinTreasure treasure, int n)
    {
        // Fragment n is the object spall_ followed by n − 1, so fragment 1 is spall_0; Single
        // throws unless there is exactly one.
        GameObject mark = treasure.GetComponentsInChildren<Transform>().Single(t => t.name == "spall_" + (n - 1)).gameObject;
        // A missing fragment shows the grab sprite on its mark.
        Assert.Equal("sp_grab", mark.GetComponent<UISprite>().spriteName);
        Game.Click(mark);
    }

    [Fact]
    public void ATreasureFragmentIsGrabbedFromAnotherPlayer()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinTreasure treasure = Open<WinTreasure>(hall.btnTreasure);
            Assert.Equal("射日弓", treasure.treNameLab.text);
            GrabMark(treasure, 1);
            WinGrab grab = Game.Find<WinGrab>();
            Game.Wait(() => hall.CurWinForm == grab && grab.Active, "the grab list");
            // The grab list names the treasure's first fragment.
            Assert.Equal("射日弓碎片1", grab.spallName.text);
            ItemPlayer[] rows = grab.pTrans.GetComponentsInChildren<ItemPlayer>();
            Assert.Equal(new[] { "守卫甲", "守卫乙", "守卫丙" }, rows.Select(r => r.player_name.text));
            Assert.All(rows, r => Assert.Equal("抢 夺", Label(r.btn_fight)));

            FightAndSkip(rows[0].btn_fight, "3|1|1");
            Assert.Equal("守卫甲", Bm.rivalName.text);
            bool won = Access.battle.result > 0;
            if (won)
                Game.Wait(() => Res.prizeGrid.GetComponentsInChildren<Transform>().Any(t => t.name == "3_prize_spall") && !Res.GetComponentsInChildren<PrizeAnim>().Any(), "the fragment won");
            Leave();
            // Back to the treasure, the one fought for: its first fragment now owned if won.
            Game.Wait(() => hall.CurWinForm == treasure && treasure.Active, "the treasures");
            Assert.Equal("射日弓", treasure.treNameLab.text);
            // The first fragment count of the treasure with sn 1 is 1 after a win and 0 after a
            // loss.
            Assert.Equal(won ? 1 : 0, treasure.tTrans.GetComponentsInChildren<ItemTreasure>().Single(t => t.BaseData.sn == 1).SpallNum[0]);

            // Grabbing again while cooling down: the server refuses; cancelled, the treasures stay.
            Game.Wait(() => Access.coldTime.coldTime[2] > 0, "the cool-down");
            GrabMark(treasure, 2);
            Answer("抢夺冷却中", "取消");
            // Cancelling returns to the treasure window with the loading bar gone.
            Game.Wait(() => hall.CurWinForm == treasure && treasure.Active && !AppStatusBar.IsShow, "the treasures again");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ThePvpArenaAsksTheServerNothingAndRemovesItselfUnseen()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinLiveness live = Open<WinLiveness>(hall.btnActivity);
            // The entry with SN 3 is the PvP one, by its label.
            ItemLiveness pvp = live.grid.GetComponentsInChildren<ItemLiveness>().Single(i => i.SN == 3);
            Assert.Equal("参加PVP", pvp.work_name.text);
            Game.Click(pvp.btn_go);
            WinPVP win = Game.Find<WinPVP>();
            Assert.False(win.Active);
            // The window exists but stays hidden while the loading bar shows.
            Assert.True(AppStatusBar.IsShow);
            // Its load sends no request, so no answer comes: after its 30 s wait the window removes itself without showing,
            // the loading bar goes at its own timeout, and the liveness list stays.
            float end = Time.time + 31;
            // Waits on game time until one second past the window's 30 s wait.
            Game.Wait(() => Time.time > end, "31 s");
            Assert.True(win == null);
            Assert.False(AppStatusBar.IsShow);
            Assert.Same(live, hall.CurWinForm);
            Assert.True(live.Active);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AgainNextAndLeaveFromTheResultAndTheStarsAreRecorded()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            WinMap map = OpenMap();
            Fight(Stages(map)[0].btnFight, "1|1|1");
            BattleData first = Access.battle;
            // The first fight must be a win, because the star and prize checks below expect it.
            Assert.True(first.result > 0);
            // "Again" pressed while the scrolls still open is ignored.
            Game.Wait(() => Res.gameObject.active && Res.buttons[0].active, "the result");
            Game.Click(Res.buttons[0]);
            WaitResult();
            // The rounds equal the first battle's, element by element, so the early click started
            // no new fight.
            Assert.Equal(first.round, Access.battle.round);
            Assert.Equal(new[] { "再  战", "下一关" }, Res.buttons.Take(2).Select(Label));
            // The stars equal the result: a result of 3 shows three stars. The copper and
            // experience prizes must match the battle data.
            Game.Wait(() => Res.stars.TotalCount == first.result && Prize("0_prize_copper") == first.copper.ToString() && Prize("1_prize_exp") == first.exp.ToString(), "stars and prizes");

            FightAndSkip(Res.buttons[0], "1|1|1");
            Assert.Equal(8, Access.user.token);
            // A stage keeps its best result over both fights: results of 2 and then 3 record 3.
            int best = Math.Max(first.result, Access.battle.result);

            Fight(Res.buttons[1], "1|1|2");
            WaitResult();
            // A lost stage records 0, so a negative result counts as 0.
            int second = Math.Max(0, Access.battle.result);
            Game.Click(Res.buttons[2]);
            Game.Wait(() => !Bm.gameObject.active && hall.CurWinForm == map && map.Active, "the map again");
            Assert.Equal(new[] { best, second, 0 }, Access.levelRecord.record);
            // The server's record and the stars drawn on the map must agree.
            Assert.Equal(new[] { best, second, 0 }, Stages(map).Select(s => s.stars.TotalCount));
            // A cleared stage shows its guards' strength; the fight reaches up to the first stage not won.
            ItemDetailMap[] stages = Stages(map);
            Game.Click(stages[0].cardRole[0].gameObject);
            Assert.Contains("力量:105", Game.Find<ToolTip>().propsIntro.text);
            // The first two stages keep their fight buttons, and the third gets one only if the
            // second was won.
            Assert.Equal(new[] { true, true, second > 0 }, stages.Select(s => s.btnFight != null));
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ALostFirstTryOfAChaptersLastStageLeavesTheNextChapterLocked()
    {
        GameServer server = Game.Server();
        try
        {
            Enter();
            GameServerStub.Player me = server.World.Players[Access.user.userSN];
            // Changes the server's player record directly: one star each under the keys 1,1 and
            // 1,2 gives the third stage the fight button used below.
            me.Stars["1,1"] = me.Stars["1,2"] = 1;
            // Sets attack and damage of every deck card to one value: 0 makes the fight below a
            // loss, and 1000 makes the later one a win.
            Action<int> deck = strength => { foreach (uint sn in me.Deck) me.Card(sn).Atk = me.Card(sn).Dmg = strength; };
            deck(0);
            WinMap map = OpenMap();
            // Reads the second chapter's sprite anew on each call, after the map has been redrawn.
            Func<string> next = () => map.mapParent.GetChild(1).GetComponentInChildren<UISprite>().spriteName;

            Fight(Stages(map)[2].btnFight, "1|1|3");
            WaitResult();
            Assert.True(Access.battle.result <= 0);
            Game.Click(Res.buttons[2]);
            Game.Wait(() => !Bm.gameObject.active && hall.CurWinForm == map && map.Active, "the map again");
            // The loss leaves the next chapter drawn as disabled, and clicking it leaves the first
            // chapter's stages shown.
            Assert.Equal("btn_map_disable", next());
            Game.Click(map.mapParent.GetChild(1).gameObject);
            Game.RunUntil(() => false, 0.5f);
            Assert.Equal("山脚", Stages(map)[0].mapName.text);

            deck(1000);
            Fight(Stages(map)[2].btnFight, "1|1|3");
            // The chapter's first clear tells its story before the result.
            Game.Wait(() => Game.Find<BattlePlot>() != null && Game.Find<BattlePlot>().GetComponent<BoxCollider>().enabled, "the story");
            while (Game.Find<BattlePlot>() != null)
            {
                Game.Click(Game.Find<BattlePlot>().gameObject);
                Game.RunUntil(() => Game.Find<BattlePlot>() == null, 0.2f);
            }
            WaitResult();
            Assert.True(Access.battle.result > 0);
            Game.Click(Res.buttons[2]);
            Game.Wait(() => !Bm.gameObject.active && hall.CurWinForm == map && map.Active, "the map again");
            // The win unlocks the next chapter, and opening it shows that chapter's first stage.
            Assert.NotEqual("btn_map_disable", next());
            Game.Click(map.mapParent.GetChild(1).gameObject);
            Game.Wait(() => Stages(map)[0].mapName.text == "谷口", "the next chapter's stages");
        }
        finally { Game.Stop(server); }
    }
}
