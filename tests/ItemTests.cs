using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Srv = GameServerStub;

/// <summary>What the item, shop, treasure and social tests share: a new account in the hall, its windows, tips and boxes.</summary>
static class Ui
{
    /// <summary>Runs a test in the main hall of a new account whose belongings the server's database holds as arrange lays them out.</summary>
    public static void Run(Action<Srv.World, Srv.Player> arrange, Action<MainHallManager> test)
    {
        GameServer server = Game.Server();
        if (arrange != null) server.World.OnNewPlayer = p => arrange(server.World, p);
        try
        {
            Game.EnterMain();
            test(Game.Find<MainHallManager>());
        }
        finally { Game.Stop(server); }
    }

    public static uint Sn(Srv.World w, string name) { return w.Players.Values.First(x => x.Name == name).Sn; }

    /// <summary>Runs until window T is the hall's current one, shown.</summary>
    public static T Window<T>(MainHallManager main) where T : WinForm
    {
        Game.Wait(() => main.CurWinForm is T && main.CurWinForm.Active, typeof(T).Name);
        return (T)main.CurWinForm;
    }

    public static T[] Rows<T>(Component list) where T : Component { return list.GetComponentsInChildren<T>(); }

    public static bool Tip(string text) { return Rows<ItemTip>(Game.Find<ToolTip>()).Any(t => t.content.text.Contains(text)); }

    public static bool Box(string text) { return SystemMessage.IsShow && Game.Find<SystemMessage>().message.text.Contains(text); }

    /// <summary>Clicks the button of the shown box that carries this label.</summary>
    public static void Answer(string label)
    {
        Game.Click(Rows<MouseEventForward>(Game.Find<SystemMessage>().win.transform).First(b => (b.Param as string) == label).gameObject);
    }
}

public class ItemTests
{
    static BuyProps BuyDialog()
    {
        BuyProps buy = Game.Find<BuyProps>();
        Game.RunUntil(() => true);   // its Start wires the buttons
        return buy;
    }

    static ItemProp Goods(WinShop shop, string name) { return Ui.Rows<ItemProp>(shop.grid).First(i => i.gName.text == name); }

    [Fact]
    public void UseABackpackItem()
    {
        Ui.Run((w, p) => p.AddProp(6, 1), main =>
        {
            Game.Click(main.btnBag);
            WinBackpack bag = Ui.Window<WinBackpack>(main);
            ItemBackpack pill = Ui.Rows<ItemBackpack>(bag.grid).First(r => r.prop_name.text == "小补魂丹");
            Assert.Equal("数量 1", pill.number.text);
            Assert.Equal("使 用", pill.btnLab.text);
            int life = Access.user.life;
            Game.Click(pill.button);
            Game.Wait(() => Ui.Tip("血魂+50"), "used");
            Assert.Equal(life + 50, Access.user.life);
            Assert.False(pill.gameObject.active);   // none left: the row hides

            // The growth pack opens at level 5: below it the button takes no touch.
            ItemBackpack pack = Ui.Rows<ItemBackpack>(bag.grid).First(r => r.prop_name.text.Contains("成长大礼包"));
            Assert.Equal("5级成长大礼包", pack.prop_name.text);
            Assert.False(pack.button.GetComponent<BoxCollider>().enabled);
        });
    }

    [Fact]
    public void BuyItemsWithGold()
    {
        Ui.Run(null, main =>
        {
            Game.Click(main.btnShop);
            WinShop shop = Ui.Window<WinShop>(main);
            Game.Click(Goods(shop, "神魔令").btnBuy);
            BuyProps buy = BuyDialog();
            Assert.Equal("神魔令", buy.propsName.text);
            Game.Click(buy.btnAdd);
            Assert.Equal("20", buy.propsPrice.text);
            Game.Click(buy.btnSure);
            Game.Wait(() => Ui.Tip("获得:神魔令×2"), "bought");
            Assert.Equal(80, Access.user.gold);

            // Twenty of the dearest pill cost more gold than there is: the box offers to recharge.
            Game.Click(Goods(shop, "大补魂丹").btnBuy);
            buy = BuyDialog();
            buy.input.text = "20";
            buy.input.onSubmit(buy.input.text);
            Assert.Equal("800", buy.propsPrice.text);
            Game.Click(buy.btnSure);
            Game.Wait(() => Ui.Box("金币不足"), "money box");
            Assert.Equal(ErrorCode.MoneyNotEnough, (int)Access.error.errCode);
            Assert.Equal(80, Access.user.gold);
        });
    }

    [Fact]
    public void BuyAGiftPack()
    {
        Ui.Run(null, main =>
        {
            Game.Click(main.btnShop);
            WinShop shop = Ui.Window<WinShop>(main);
            Game.Click(shop.btn_spree);
            Game.Click(Goods(shop, "修行礼包").btnBuy);
            Game.Wait(() => Ui.Box("您确定购买吗？"), "the question");
            Ui.Answer("取消");   // changed mind: nothing is bought
            Game.Click(Goods(shop, "新手礼包").btnBuy);
            Game.Wait(() => Ui.Box("您确定购买吗？"), "the question");
            Ui.Answer("确定");
            Game.Wait(() => Ui.Tip("获得:铜币5000\n获得:神魔令×2\n获得:小补魂丹×2"), "the contents");
            Assert.Equal(90, Access.user.gold);
            Assert.Equal(10000, Access.user.copper);
        });
    }

    [Fact]
    public void ExchangeMeritForGoods()
    {
        Ui.Run((w, p) => p.Score = 100, main =>
        {
            // An announcement's button opens the shop at its exchange list (value 3), on that tab.
            Game.Click(main.btnAnno);
            Game.RunUntil(() => true);
            Game.Click(Ui.Rows<MouseEventForward>(Game.Find<WinAnnouncement>()).First(m => m.Param is string[] && ((string[])m.Param)[1] == "13,3").gameObject);
            WinShop shop = Ui.Window<WinShop>(main);
            Assert.Equal("btn_normal_selected", shop.exchange_bg.spriteName);
            ItemExchange[] goods = Ui.Rows<ItemExchange>(shop.grid);
            Assert.Equal(new[] { "战功:100", "战功:2000", "战功:5000" }, goods.Select(g => g.condition.text));
            Game.Click(goods[0].btnExchange);
            Game.Click(BuyDialog().btnSure);
            Game.Wait(() => Ui.Tip("获得:神魔令×1"), "exchanged");
            Assert.Equal(0, Access.user.score);

            Game.Click(shop.btn_prop);
            Game.Click(shop.btn_exchange);
            goods = Ui.Rows<ItemExchange>(shop.grid);
            Game.Click(goods[0].btnExchange);
            Game.Click(BuyDialog().btnSure);
            Game.Wait(() => Ui.Box("战功不足"), "merit box");
        });
    }

    static WinTreasure OpenTreasures(MainHallManager main)
    {
        Game.Click(main.btnTreasure);
        return Ui.Window<WinTreasure>(main);
    }

    static ItemTreasure Treasure(WinTreasure win, string name) { return Ui.Rows<ItemTreasure>(win.tTrans).First(t => t.treName.text == name); }

    [Fact]
    public void EquipAndUnequipATreasure()
    {
        Ui.Run((w, p) => p.Treasures[4] = new[] { 1, 0, 0, 0 }, main =>
        {
            WinTreasure win = OpenTreasures(main);
            Assert.Equal(new[] { "青铜镜", "射日弓", "破军刃", "回魂珠" }, Ui.Rows<ItemTreasure>(win.tTrans).Select(t => t.treName.text));
            Game.Click(Treasure(win, "青铜镜").gameObject);
            Assert.Contains("[FFFF00]已获得[-]", win.treInfoLab.text);
            Assert.Equal("装 备", win.btnLabel.text);
            GameObject button = win.btnLabel.cachedTransform.parent.gameObject;
            Game.Click(button);
            Game.Wait(() => win.btnLabel.text == "卸 下", "equipped");
            Assert.Contains("[00FF00]已装备[-]", win.treInfoLab.text);
            Assert.Equal(4, Access.user.equip[0]);
            // The header's slot, empty until now, shows it once the header refreshes (on claiming the online reward).
            Game.Click(main.btnHome);
            Game.Click(main.btnOnline);
            Game.Wait(() => main.userInfo.treasure[0].transform.FindChild("t_0").gameObject.active, "the treasure in the header");
            win = OpenTreasures(main);
            Game.Click(Treasure(win, "青铜镜").gameObject);
            button = win.btnLabel.cachedTransform.parent.gameObject;
            Game.Click(button);
            Game.Wait(() => win.btnLabel.text == "装 备", "unequipped");
            Assert.Equal(0, Access.user.equip[0]);
        });
    }

    [Fact]
    public void MergeATreasureFromItsPieces()
    {
        Ui.Run((w, p) => { p.Treasures[1] = new[] { 0, 1, 1, 1 }; p.Treasures[3] = new[] { 0, 2, 1 }; }, main =>
        {
            WinTreasure win = OpenTreasures(main);
            GameObject button = win.btnLabel.cachedTransform.parent.gameObject;
            // The server holds counts for the first two of five pieces only: those show, the rest are missing.
            Game.Click(Treasure(win, "回魂珠").gameObject);
            Assert.Equal(new[] { 2, 1, 0, 0, 0 }, Treasure(win, "回魂珠").SpallNum);
            // A treasure with missing pieces: they show as places to grab, and the merge is refused.
            Game.Click(Treasure(win, "破军刃").gameObject);
            Assert.Equal("合 成", win.btnLabel.text);
            Game.Click(button);
            Game.Wait(() => Ui.Box("碎片不足"), "pieces box");

            Game.Click(Treasure(win, "射日弓").gameObject);
            Assert.Equal(new[] { 1, 1, 1 }, Treasure(win, "射日弓").SpallNum);
            Game.Click(button);
            Game.Wait(() => win.btnLabel.text == "装 备", "merged");
            Assert.Equal(1, Treasure(win, "射日弓").HaveNum);
            Assert.Contains("[FFFF00]已获得[-]", win.treInfoLab.text);
        });
    }
}
