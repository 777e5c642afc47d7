/*
 * Exercises the main hall's reward, recharge and announcement screens against a stub game server.
 * Each test calls Hall to start a fresh server, optionally edit the new account's player, enter
 * the main scene and return the hall. It then clicks hall buttons and waits for a tooltip or
 * system box before checking labels against the server's player or the client's Access results. Me
 * reads the shared server field, so it is only meaningful after Hall has run in the same test.
 * Every test stops its server in a finally block, so a failed assertion does not leave a server
 * behind for the next test.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RewardTests
{
    /// <summary>
    /// Set by Hall and read by Me. xUnit runs a class's tests one after another, so one static
    /// field serves each test in turn.
    /// </summary>
    static GameServer server;

    /// <summary>The main hall for a new platform account whose player the server holds as `arrange` leaves it.</summary>
    static MainHallManager Hall(Action<GameServerStub.Player> arrange = null)
    {
        server = Game.Server();
        // Assigned before EnterMain so the callback can change the player when the account is
        // created; a null callback leaves the server's defaults.
        server.World.OnNewPlayer = arrange;
        Game.EnterMain();
        return Game.Find<MainHallManager>();
    }

    /// <summary>
    /// Looks up the server-side record by the serial number the client logged in with, so tests can
    /// read or change state the UI does not show.
    /// </summary>
    static GameServerStub.Player Me { get { return server.World.Players[Access.user.userSN]; } }

    static bool TipSays(string text)
    {
        // True when any item tip under the tooltip contains the text, so a tip carrying several
        // lines still matches on one of them.
        return Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>().Any(t => t.content.text.Contains(text));
    }

    static bool BoxSays(string text)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        // The box object can exist but be hidden, so the check also requires it to be active; a
        // missing box counts as no match.
        return box != null && box.gameObject.active && box.message.text.Contains(text);
    }

    /// <summary>The back key.</summary>
    static void Back()
    {
        Host.PressKey(KeyCode.Escape);
        Game.RunUntil(() => true);
    }

    static T Field<T>(object owner, string name)
    {
        // Reads a private instance field by reflection. GetField returns null for an unknown name,
        // so a misspelt name fails with a NullReferenceException, not an assertion.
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
            // Waits for the client's flag that the sign-in data arrived, not for the window, which
            // Find already returned.
            Game.Wait(() => Access.seeLoginAward, "the sign-in board");
            Assert.Equal(1, Access.signResult.signSN);
            // The sign-in mark must sit on the first day's cell, since the result above is sign
            // number 1.
            Assert.Equal(new Vector3(-261, 127, 0), sign.signAnim.transform.localPosition);
            // Reads only the labels whose names start with reward_count_, in hierarchy order, so
            // the expected array lists two days of three rewards each.
            string[] counts = sign.GetComponentsInChildren<UILabel>().Where(l => l.name.StartsWith("reward_count_")).Select(l => l.text).ToArray();
            Assert.Equal(new[] { "1000", "10", "1", "2000", "20", "2" }, counts);
            Game.Click(sign.btn_shut);
            // Relies on Unity's overloaded ==, which treats a destroyed component as null.
            Game.Wait(() => sign == null, "the board to close");
            Game.Click(hall.btnSign);
            // A second sign-in on the same day is answered with a system box instead of reopening
            // the board.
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
            // The copper is read before the click so the header can be checked against the old
            // value plus the reward.
            int copper = Access.user.copper;
            Game.Click(hall.btnOnline);
            Game.Wait(() => TipSays("获得:铜板×" + Access.mOnlineReward.coin), "the reward");
            Assert.Equal((copper + Access.mOnlineReward.coin).ToString(), hall.userInfo.copper.text);
            Game.Click(hall.btnOnline);
            // A click inside the cool-down must produce the cool-down tip and no second reward.
            Game.Wait(() => TipSays("奖励冷却时间未到"), "the cool-down tip");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheNoviceDialStopsOnTheDrawnSlotAndItsLastPlayHidesTheButton()
    {
        // The arranged login today with one spin left makes the dial show a count of 1.
        MainHallManager hall = Hall(p => { p.LastLogin = DateTime.Today; p.DialLeft = 1; });
        try
        {
            Game.Click(hall.btnDial);
            Dial dial = Game.Find<Dial>();
            Game.RunUntil(() => true);
            Assert.Equal("1", dial.surplusCount.text);
            // Refused (the day's spin used elsewhere meanwhile): the start button takes a click again.
            Me.DialLeft = 0;
            Game.Click(dial.btn_start);
            Game.Wait(() => BoxSays("今日转盘次数已用完"), "the refusal");
            // After the refusal the test waits for the start button's collider to come back on,
            // which is what lets the later click reach it.
            Game.Wait(() => dial.btn_start.GetComponent<BoxCollider>().enabled, "the start button again");
            Me.DialLeft = 1;
            Game.Click(dial.btn_start);
            Game.Wait(() => TipSays("恭喜你抽到了" + Access.playResult.desc), "the spin to stop");
            // Turns the difference between the pointer angle and the slot centre (index × 45 + 25)
            // into a signed angle between -180 and 180. The +540 before the second modulo handles
            // C#'s negative remainders. For index 7 the centre is 340; with z = 335 the difference
            // is -5, (-5 + 540) % 360 = 175, and 175 - 180 = -5, which lies in range.
            float off = ((dial.pointer.transform.localEulerAngles.z - (Access.playResult.index * 45 + 25)) % 360 + 540) % 360 - 180;
            Assert.InRange(off, -11f, 10f);
            // The header shows the copper and gold totals the play result returns, so they are
            // compared as strings directly, not added to the old values.
            Assert.Equal(Access.playResult.copper.ToString(), hall.userInfo.copper.text);
            Assert.Equal(Access.playResult.gold.ToString(), hall.userInfo.gold.text);
            Assert.Equal("0", dial.surplusCount.text);
            // Using the last spin hides the dial button in the hall.
            Assert.False(hall.btnDial.active);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ThePrizeWheelRefusesAStakeAboveTheGoldAndStopsOnTheDrawnSlot()
    {
        // With 50 gold, the stake behind btn_type_2 is refused while the btn_type_1 stake is
        // accepted.
        MainHallManager hall = Hall(p => p.Gold = 50);
        try
        {
            Game.Click(hall.btnLottery);
            Gamble gamble = Game.Find<Gamble>();
            Game.RunUntil(() => true);
            Game.Click(gamble.btn_type_2);
            Game.Click(gamble.btn_start);
            Game.Wait(() => BoxSays("金币不足"), "the refusal of the 58 wheel");
            Game.RunUntil(() => false, 0.3f);   // the wheel's own poll sees the refusal a frame after the box
            Game.Click(gamble.btn_type_1);
            Game.Click(gamble.btn_start);
            Game.Wait(() => TipSays("恭喜你抽到了"), "the prize");
            // The gamble result's sn counts from 1, so one is subtracted to index the wheel's
            // private positions.
            Vector3 slot = Field<Vector3[]>(gamble, "ScrollPos")[Access.gambleResult.sn - 1];
            // Only x and y must match the drawn slot; z is expected at a fixed depth.
            Assert.Equal(new Vector3(slot.x, slot.y, -7), gamble.tranScroll.localPosition);
            // The gold label is polled because it updates after the prize tip; its expected value
            // comes from the server's record.
            Game.Wait(() => hall.userInfo.gold.text == Me.Gold.ToString(), "the gold in the header");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void ASpiritCubeOpensTheSlotMachineWhichStopsOnTheDrawnSlotAndNeedsAnotherCube()
    {
        MainHallManager hall = Hall(p => p.AddProp(12, 1));
        try
        {
            Game.Click(hall.btnBag);
            // The cube row is found afresh on each call, as the wait below starts before the
            // backpack window exists.
            Func<ItemBackpack> cube = () => Game.Find<WinBackpack>().GetComponentsInChildren<ItemBackpack>().FirstOrDefault(i => i.Type == 3);
            Game.Wait(() => Game.Find<WinBackpack>() != null && cube() != null, "the cube in the backpack");
            ItemBackpack row = cube();
            Game.Click(row.button);
            SlotMachine slot = Game.Find<SlotMachine>();
            Game.RunUntil(() => true);
            Game.Click(slot.btn_start);
            Game.Wait(() => slot.info.text == "恭喜你抽到了" + Access.playResult.desc, "the prize");
            // Unlike the gamble result, playResult.index counts from 0, so it indexes ScrollPos
            // directly.
            Assert.Equal(Field<Vector3[]>(slot, "ScrollPos")[Access.playResult.index], slot.tranScroll.localPosition);
            // The used cube's row is deactivated, and the next start must then be refused for lack
            // of a cube.
            Game.Wait(() => !row.gameObject.active, "the used cube to leave the backpack");
            Game.Click(slot.btn_start);
            Game.Wait(() => BoxSays("没有可用的战灵魔方"), "the refusal");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheFirstRechargeRewardIsClaimedOnceAndItsButtonLeavesTheHall()
    {
        // FirstRecharge = 1 is what makes the claim button enabled when the window opens.
        MainHallManager hall = Hall(p => p.FirstRecharge = 1);
        try
        {
            Game.Click(hall.btnFirstRecharge);
            FirstRecharge reward = Game.Find<FirstRecharge>();
            Game.RunUntil(() => true);
            Assert.True(reward.btnGet.GetComponent<UIImageButton>().enabled);
            Game.Click(reward.btnGet);
            Game.Wait(() => TipSays("获得100金币，10000铜板"), "the reward");
            // The header shows 100 more gold and 10000 more copper than the new account's defaults
            // of 100 and 5000.
            Assert.Equal("200", hall.userInfo.gold.text);
            Assert.Equal("15000", hall.userInfo.copper.text);
            Assert.False(reward.btnGet.GetComponent<UIImageButton>().enabled);
            // Null here again relies on Unity's destroyed-object equality: the hall's
            // first-recharge button is destroyed after the claim.
            Assert.Null(hall.btnFirstRecharge);
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void TheVipDialogShowsTheLevelItsProgressAndEveryTier()
    {
        // With 500 gold recharged in total the dialog shows VIP 2 and a bar at 500/900 ≈ 0.556,
        // and 900 − 500 gives the 400 in the tip.
        MainHallManager hall = Hall(p => p.TotalGold = 500);
        try
        {
            Game.Click(hall.btnVip);
            VipDialog vip = Game.Find<VipDialog>();
            Assert.Equal("2", vip.vip_title_num.text);
            Assert.Equal(500f / 900, vip.vip_exp.sliderValue, 3);
            Assert.Equal("提示：您距离升级到VIP3，只需400", vip.vip_tip_label.text);
            VipDialogItem[] tiers = vip.grid.GetComponentsInChildren<VipDialogItem>();
            // Ten tier rows named 1 to 10 in order, so tiers[1] is VIP 2.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), tiers.Select(t => t.vip_name.text));
            Assert.Equal("VIP2特权：每日额外挑战次数+2", tiers[1].intro.text);
            Game.RunUntil(() => true);
            Game.Click(vip.btn_recharge);
            WinRecharge win = Game.Find<WinRecharge>();
            Game.RunUntil(() => true);
            Game.Click(win.btn_vip);
            // Row children are named from vip_0, so vip_9 is the tenth tier.
            ItemVIP top = win.scroll_weight.FindChild("vip_9").GetComponent<ItemVIP>();
            Assert.Equal("VIP 10 (需充值10000金币)", top.title.text);
            Assert.False(Game.Unfolded(top.bg.parent));
            Game.Click(top.gameObject);
            Game.Wait(() => Game.Unfolded(top.bg.parent), "the tier's background");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void RechargingGoesToTheBillingWhichCreditsNothingHere()
    {
        MainHallManager hall = Hall();
        try
        {
            Game.Click(hall.btnRecharge);
            WinRecharge win = Game.Find<WinRecharge>();
            ItemRecharge[] rows = win.scroll_weight.GetComponentsInChildren<ItemRecharge>();
            // The three recharge rows are checked column by column in display order: money paid,
            // gold and bonus gold.
            Assert.Equal(new[] { "10", "50", "100" }, rows.Select(r => r.rmb_amount.text));
            Assert.Equal(new[] { "100", "500", "1000" }, rows.Select(r => r.gold_amount.text));
            Assert.Equal(new[] { "0", "50", "150" }, rows.Select(r => r.handsel_amout.text));
            // The click is tried with the payment flag off and on; either way the header gold and
            // the server's recharge total must stay unchanged.
            foreach (bool pays in new[] { false, true })
            {
                com.fenbeto.FENBETOAndroidSDK.Pays = pays;
                Game.Click(rows[1].btn_recharge);
                Game.RunUntil(() => false, 0.3f);
            }
            Assert.Equal("100", hall.userInfo.gold.text);
            Assert.Equal(0, Me.TotalGold);
        }
        finally { com.fenbeto.FENBETOAndroidSDK.Pays = false; Game.Stop(server); }
    }

    [Fact]
    public void AnExchangeCodeGivesItsRewardOnceAndIsRefusedWhenUsed()
    {
        MainHallManager hall = Hall();
        try
        {
            Game.Click(hall.btnRecharge);
            WinRecharge win = Game.Find<WinRecharge>();
            Game.RunUntil(() => true);
            Game.Click(win.btn_exchange);
            Assert.True(win.exchange_layout.active);
            win.input.text = "gift2024";
            Game.Click(win.btn_to_exchange);
            Game.Wait(() => TipSays("兑换成功，获得100金币"), "the reward");
            // A successful exchange clears the input field.
            Assert.Equal("", win.input.text);
            Assert.Equal(200, Me.Gold);
            // The same code in other letter case is expected to be refused as already used.
            win.input.text = "GIFT2024";
            Game.Click(win.btn_to_exchange);
            Game.Wait(() => BoxSays("该兑换码已被使用"), "the refusal");
        }
        finally { Game.Stop(server); }
    }

    [Fact]
    public void AnAnnouncementButtonOpensThePhoneCardOrderFormWhichThePaymentPageTakes()
    {
        MainHallManager hall = Hall();
        try
        {
            Game.Click(hall.btnAnno);
            WinAnnouncement anno = Game.Find<WinAnnouncement>();
            Game.RunUntil(() => true);
            // Picks the announcement entry whose string array parameter has "25,10" as its second
            // entry, which opens the recharge-type page.
            Game.Click(anno.GetComponentsInChildren<MouseEventForward>().First(m => m.Param is string[] && ((string[])m.Param)[1] == "25,10").gameObject);
            WinRechargeType win = Game.Find<WinRechargeType>();
            ItemRechargeType[] types = win.scroll_weight.GetComponentsInChildren<ItemRechargeType>();
            Assert.Equal(new[] { "充值卡充值", "支付宝充值", "游戏卡充值" }, types.Select(t => t.title.text));
            // Only the first row starts unfolded; a folded row's click shows its buttons.
            Assert.Empty(types[2].allBtn.GetComponentsInChildren<RcTyButton>());
            Game.Click(types[2].gameObject);
            Game.Wait(() => Game.Unfolded(types[2].bg.parent), "the game cards");
            RcTyButton[] games = types[2].allBtn.GetComponentsInChildren<RcTyButton>();
            Assert.Equal(10, games.Length);   // all but 完美, which has no 10
            Game.Click(games[0].btn.gameObject);
            Assert.Equal("骏网游戏卡充值", win.title.text);
            Assert.Equal(new[] { "序列号", "密码" }, Game.Find<RechargeDialog>().w_2.GetComponentsInChildren<RechargeInput>().Select(i => i.title.text));
            // Back returns from the order form to the recharge-type list, whose title is checked
            // next.
            Back();
            Assert.Equal("请选择充值方式", win.title.text);
            Game.Click(types[1].gameObject);
            Assert.Equal("支付宝充值", win.title.text);
            // The first field of the order form is prefilled with 10.
            Assert.Equal("10", Game.Find<RechargeDialog>().w_2.GetComponentInChildren<RechargeInput>().input.text);
            Back();

            // The first row starts unfolded with exactly one button, so Single both finds it and
            // checks the count.
            RcTyButton mobile = types[0].allBtn.GetComponentsInChildren<RcTyButton>().Single();
            Assert.Equal("移动", mobile.label.text);
            Game.Click(mobile.btn.gameObject);
            Assert.Equal("移动手机话费充值", win.title.text);
            RechargeDialog order = Game.Find<RechargeDialog>();
            RechargeInput[] inputs = order.w_2.GetComponentsInChildren<RechargeInput>();
            Assert.Equal(new[] { "序列号", "密码" }, inputs.Select(i => i.title.text));
            inputs[0].input.text = "1234567890";
            inputs[1].input.text = "abc123";
            Game.RunUntil(() => true);
            Game.Click(order.btn_recharge);
            Game.Wait(() => BoxSays("你的订单已经提交成功"), "the order");
        }
        finally { Game.Stop(server); }
    }
}
