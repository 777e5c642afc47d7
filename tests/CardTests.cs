/*
 * Drives the client's card screens end to end against a test server, one scenario per test. xUnit
 * builds a fresh instance for each test, so the field initializer starts a server, the constructor
 * enters the main hall, and Dispose stops that server afterwards. Helpers open a window by
 * clicking its hall button and waiting for the hall's current form, answer message boxes, catch
 * newly raised tool tips and simulate touch drags. Results are checked in up to three places that
 * must agree: the visible widgets, the client's Access state and, where a test reaches into it,
 * the server's own world data.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Cards: from the main hall of a new player with the starter deck.</summary>
public class CardTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the server exists before
    /// Game.EnterMain runs.
    /// </summary>
    readonly GameServer server = Game.Server();
    MainHallManager hall;

    public CardTests()
    {
        Game.EnterMain();
        hall = Game.Find<MainHallManager>();
    }

    public void Dispose() { Game.Stop(server); }

    T Open<T>(GameObject button) where T : WinForm
    {
        // The click alone does not show the window; the wait polls hall.CurWinForm until it has
        // the requested type, with the type name as the wait's description, so the cast below
        // cannot fail.
        Game.Click(button);
        Game.Wait(() => hall.CurWinForm is T, typeof(T).Name);
        return (T)hall.CurWinForm;
    }

    static bool BoxSays(string text)
    {
        // A missing box, a hidden one or one whose text lacks the fragment all count as false, so
        // callers can poll this inside Game.Wait before any box exists.
        SystemMessage box = Game.Find<SystemMessage>();
        return box != null && box.gameObject.active && box.message.text.Contains(text);
    }

    /// <summary>Clicks the message box's button with that label.</summary>
    static void Answer(string label)
    {
        SystemMessage box = Game.Find<SystemMessage>();
        // Buttons are matched by the string in their Param, not by a label widget; First throws
        // when no button carries that label, which fails the test at once.
        Game.Click(box.win.GetComponentsInChildren<MouseEventForward>().First(b => (string)b.Param == label).gameObject);
    }

    static ItemTip[] Tips() { return Game.Find<ToolTip>().GetComponentsInChildren<ItemTip>(); }

    /// <summary>Does act and runs until a new tip shows; its text.</summary>
    static string NextTip(Action act)
    {
        // The snapshot defines what counts as new: a tip left over from an earlier action is in it
        // and never ends the wait.
        ItemTip[] before = Tips();
        act();
        string text = null;
        // The assignment inside the predicate keeps the found text; the wait stops once it is
        // non-null, and FirstOrDefault takes the first new tip if several appear together.
        Game.Wait(() => (text = Tips().Where(t => !before.Contains(t)).Select(t => t.content.text).FirstOrDefault()) != null, "a tip");
        return text;
    }

    static Card[] Shown(WinCard win) { return win.cardPanel.GetComponentsInChildren<Card>(); }

    WinBuyCard OpenShop()
    {
        WinBuyCard shop = Open<WinBuyCard>(hall.btnSummon);
        // The window must list the same card kinds, in the same order, as the client's last shop
        // list, so tests can treat shop slot indexes and the server's offer slots alike.
        Assert.Equal(Access.shopCardList.cards.Select(c => c.dbsn), shop.cards.Select(c => c.DBSN));
        return shop;
    }

    /// <summary>Buys the card in shop slot i (0..2) and runs until the new-card popup shows it.</summary>
    static BuyCardResult Buy(WinBuyCard shop, int i)
    {
        // The kind is read before clicking, so the wait compares the popup with the card offered
        // at the moment of buying.
        ushort db = shop.cards[i].DBSN;
        Game.Click(shop.buyBtns[i]);
        // Each Find is repeated inside the predicate because the popup may not exist yet;
        // requiring the bought kind keeps a popup from an earlier purchase of another kind from
        // ending the wait.
        Game.Wait(() => Game.Find<PopCardOption>() != null && Game.Find<PopCardOption>().gameObject.active && Game.Find<PopCardOption>().card.DBSN == db, "the new card shown");
        // The client's purchase record; callers use its cardSN to find the new card.
        return Access.buyCardResult;
    }

    /// <summary>A touch that presses go, moves by `by` and lets go.</summary>
    static void Drag(GameObject go, Vector2 by)
    {
        // The press opens the touch on the widget, the drag moves it by the whole offset in one
        // step and the release ends it; callers assert the new order or slot straight after this
        // returns, with no wait in between.
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnDrag", by);
        UICamera.Notify(go, "OnPress", false);
    }

    static void Escape()
    {
        // RunUntil with an already true condition lets the game handle the key before the test
        // goes on; tests use this to leave a window and to trigger its save.
        Host.PressKey(KeyCode.Escape);
        Game.RunUntil(() => true);
    }

    [Fact]
    public void TheCollectionShowsTheOwnedCardsAndAClanTabAddsItsUnownedOnesInGrey()
    {
        WinCard win = Open<WinCard>(hall.btnAtlas);
        Card[] owned = Shown(win);
        Assert.Equal(4, owned.Length);   // the starter cards
        // Owned cards carry a non-zero SN; SN 0 marks a card shown only through a clan page, as
        // the grey card below.
        Assert.All(owned, c => Assert.NotEqual(0u, c.SN));

        Game.Click(win.clanTran.Find("clan_2").gameObject);
        Game.Click(win.clanTran.Find("clan_2").gameObject);   // a second tap while the page loads: it is not loaded twice
        Game.Wait(() => Shown(win).Any() && Shown(win).All(c => c.Clan == 2), "clan 2");
        // Runs half a second more so a second load, had the double tap caused one, has time to add
        // its cards before the comparison.
        Game.RunUntil(() => false, 0.5f);
        // Both sides are sorted and compared as whole sequences, so a duplicated card shows up as
        // an extra entry: a clan with 5 kinds must show exactly 5 cards.
        Assert.Equal(GameData.GetCards(2).Select(c => c.dbsn).OrderBy(db => db), Shown(win).Select(c => c.DBSN).OrderBy(db => db));
        Card unowned = Shown(win).First(c => c.SN == 0);
        Assert.DoesNotContain(unowned.DBSN, owned.Select(c => c.DBSN));
        // An unowned card shows an empty attack label.
        Assert.Equal("", unowned.atkLabel.text);

        Game.Click(unowned.gameObject);   // a grey card is not the player's: no popup
        // Gives a popup 0.3 seconds to appear; the popup may never have been created, hence the
        // null check.
        Game.RunUntil(() => false, 0.3f);
        Assert.True(Game.Find<PopCardOption>() == null || !Game.Find<PopCardOption>().gameObject.active);
    }

    [Fact]
    public void ACardsPopupShowsItAndItsStrengthenButtonOpensStrengthenOnThatCard()
    {
        WinCard win = Open<WinCard>(hall.btnAtlas);
        Card card = Shown(win)[1];
        Game.Click(card.gameObject);
        // Checked without waiting, so the click alone shows the popup.
        PopCardOption pop = Game.Find<PopCardOption>();
        Assert.True(pop.gameObject.active);
        Assert.Equal(card.SN, pop.card.SN);
        Assert.Equal(GameData.GetCard(card.DBSN).name, pop.cardName.text);
        Assert.Equal(GameData.GetRareColor(card.Rare), pop.cardName.color);
        // The fight button's label depends on where the popup was opened; the deck version appears
        // in the replacement test.
        Assert.Equal("出  战", pop.btnFight.GetComponentInChildren<UILabel>().text);

        Game.Click(pop.btnStren);
        Game.Wait(() => hall.CurWinForm is WinStrengthen, "strengthen");
        Assert.False(pop.gameObject.active);
        Assert.Equal(card.SN, Game.Find<StrengthenPage>().card.SN);
        // The collection is kept as the window to return to, which the Escape below relies on.
        Assert.Equal(WinFormStyle.WinCard, Access.winRecord);

        Escape();   // back to where the popup was opened
        Game.Wait(() => hall.CurWinForm is WinCard, "back to the collection");
    }

    [Fact]
    public void TheCardShopSellsACardForGoldAndRefreshesItsOffer()
    {
        WinBuyCard shop = OpenShop();
        // Gold and price are read before buying so the gold label can be checked against their
        // difference, e.g. 1000 gold and a price of 300 must show 700.
        int gold = Access.user.gold, price = Access.shopCardList.cards[0].gold;
        Assert.Equal(price.ToString(), shop.prices[0].text);

        BuyCardResult bought = Buy(shop, 0);
        PopCardOption pop = Game.Find<PopCardOption>();
        Assert.Equal(bought.cardSN, pop.card.SN);
        Assert.Equal((gold - price).ToString(), shop.userGold.text);
        // The sold slot's buy button stays hidden until the offer is refreshed.
        Assert.False(shop.buyBtns[0].active);
        Game.Click(pop.btnClose);

        // The refresh count is read before clicking; the wait ends when the label shows one fewer,
        // e.g. 3 becomes "2", which marks the new offer as received.
        int times = Access.shopCardList.refreshNum;
        Game.Click(shop.btnRefresh);
        Game.Wait(() => shop.refreshTimes.text == (times - 1).ToString(), "a new offer");
        Assert.True(shop.buyBtns[0].active);
        // After the refresh, slot 0 can be bought again and the listed kinds follow the new shop
        // list.
        Assert.Equal(Access.shopCardList.cards.Select(c => c.dbsn), shop.cards.Select(c => c.DBSN));
    }

    [Fact]
    public void WithEveryCardSlotTakenTheShopOffersTheCardsRefineStoneInstead()
    {
        // Set on the server after the hall was entered but before the shop opens, so the purchase
        // meets the limit.
        server.CardSlots = 4;   // the starter cards fill them
        WinBuyCard shop = OpenShop();
        // The rarity is taken before buying because the item handed out is the prop numbered
        // rarity plus one, e.g. rarity 0 gives prop 1.
        int rare = shop.cards[0].Rare;
        Game.Click(shop.buyBtns[0]);
        Game.Wait(() => BoxSays("战灵栏已满"), "the full-slot box");
        // Accepting the full-slot box is followed by a second box naming that prop with a count of
        // one.
        Answer("确定");
        Game.Wait(() => BoxSays("您获得" + GameData.GetProps(rare + 1).name + "×1"), "the stone");
    }

    [Fact]
    public void SellingACardOutsideTheDeckPaysItsPriceWhileDeckCardsCannotBeSold()
    {
        WinBuyCard shop = OpenShop();
        uint sn = Buy(shop, 0).cardSN;
        Game.Click(Game.Find<PopCardOption>().btnClose);
        Open<WinGroup>(hall.btnCast);   // the deck is read
        Escape();
        WinCard win = Open<WinCard>(hall.btnAtlas);
        // The same popup object serves both cards clicked below.
        PopCardOption pop = Game.Find<PopCardOption>();

        // Access.group holds the deck read when the deck window was opened; the first shown card
        // belonging to it must not be sellable.
        Game.Click(Shown(win).First(c => Access.group.cardSN.Contains(c.SN)).gameObject);
        Assert.True(pop.gameObject.active);
        Assert.False(pop.btnSell.GetComponent<UIImageButton>().enabled);   // a deck card: no selling
        Game.Click(pop.btnClose);

        Game.Click(Shown(win).First(c => c.SN == sn).gameObject);
        Assert.True(pop.btnSell.GetComponent<UIImageButton>().enabled);
        int copper = Access.user.copper;
        Game.Click(pop.btnSell);
        Game.Wait(() => BoxSays("当前战灵可回收铜币"), "the price");
        // The price is read while the confirmation box is up, before the sale is confirmed, so the
        // success text and the copper gain can both be checked against it.
        int price = Access.sellCardResult.price;
        Answer("确定");
        Game.Wait(() => BoxSays("回收战灵成功，您获得了" + price + "铜币。"), "the sale");
        Assert.Equal(copper + price, Access.user.copper);
        Assert.DoesNotContain(sn, Shown(win).Select(c => c.SN));
        // Four starter cards plus the bought one, minus the sold one, leave four.
        Assert.Equal(4, Shown(win).Length);
    }

    [Fact]
    public void DraggingTheFirstDeckCardToTheLastPlaceSavesTheNewOrder()
    {
        WinGroup deck = Open<WinGroup>(hall.btnCast);
        // The window's four cards must match the deck the client read.
        uint[] was = deck.cards.Select(c => c.SN).ToArray();
        Assert.Equal(Access.group.cardSN, was);
        // Moving the first card to the end shifts the rest forward: [a, b, c, d] becomes [b, c, d,
        // a].
        uint[] order = { was[1], was[2], was[3], was[0] };

        Drag(deck.cards[0].gameObject, new Vector2(600, 0));
        // The window reorders at once, before anything is saved.
        Assert.Equal(order, deck.cards.Select(c => c.SN));
        Escape();   // leaving saves it
        Game.Wait(() => Access.group.cardSN.SequenceEqual(order), "the saved order");

        // Reopening reads the deck back, so both the client state and the shown cards must keep
        // the saved order.
        deck = Open<WinGroup>(hall.btnCast);   // read back from the server
        Assert.Equal(order, Access.group.cardSN);
        Assert.Equal(order, deck.cards.Select(c => c.SN));
    }

    [Fact]
    public void ReplacingADeckCardWithAnotherDeckCardIsRefusedButANewCardTakesItsPlaceAndALaterReorderIsSaved()
    {
        // The server's record of this player, found through the client's userSN, lets the test add
        // cards and read the saved deck directly.
        GameServerStub.Player me = server.World.Players[Access.user.userSN];
        uint added = server.World.NewCard(me, 5).Sn;   // a card of a kind the deck lacks
        WinGroup deck = Open<WinGroup>(hall.btnCast);
        Game.Click(deck.cards[0].gameObject);
        PopCardOption pop = Game.Find<PopCardOption>();
        // Opened from the deck, the popup's fight button carries the replace label.
        Assert.Equal("替  换", pop.btnFight.GetComponentInChildren<UILabel>().text);
        WinCard win = Open<WinCard>(pop.btnFight);
        // Picking a card already in the deck is refused, and neither the deck window nor the
        // client's group changes.
        Game.Click(Shown(win).First(c => c.SN == deck.cards[1].SN).gameObject);
        Game.Wait(() => BoxSays("你的战组中已存在此战灵！"), "the refusal");
        Assert.Equal(Access.group.cardSN, deck.cards.Select(c => c.SN));
        Answer("确定");

        Game.Click(Shown(win).First(c => c.SN == added).gameObject);   // the new card takes slot 0 and is saved
        // Choosing the new card returns to the very same deck window instance.
        Game.Wait(() => hall.CurWinForm == deck, "back to the deck");
        // Waits for both the server's deck and the client's group, so the save has reached both
        // sides.
        Game.Wait(() => me.Deck[0] == added && Access.group.cardSN[0] == added, "the new card saved");
        uint[] was = deck.cards.Select(c => c.SN).ToArray();
        // The same rotation as the plain reorder test, now on the deck holding the new card in
        // slot 0.
        uint[] order = { was[1], was[2], was[3], was[0] };
        Drag(deck.cards[0].gameObject, new Vector2(600, 0));
        Assert.Equal(order, deck.cards.Select(c => c.SN));
        Escape();   // leaving saves the new order too
        Game.Wait(() => me.Deck.SequenceEqual(order), "the reorder saved");
    }

    StrengthenPage OpenStrengthen()
    {
        // Opens strengthening through the deck window; the success rate label gaining text marks
        // the page as filled for its card.
        Open<WinStrengthen>(Open<WinGroup>(hall.btnCast).btn_strengthen);
        StrengthenPage page = Game.Find<StrengthenPage>();
        Game.Wait(() => page.successRate.text != "", "the success rate");
        return page;
    }

    /// <summary>Strengthens the page's card; the tip it brings.</summary>
    static string Strengthen(StrengthenPage page)
    {
        return NextTip(() => Game.Click(page.btnStrengthen));
    }

    [Fact]
    public void StrengtheningACardRaisesItsLevelForCopperAndStartsTheCoolDown()
    {
        StrengthenPage page = OpenStrengthen();
        Assert.Equal("100%", page.successRate.text);   // no cool-down yet
        // The cost is parsed from the spend label, so a label that is not a plain number makes
        // int.Parse throw.
        int level = page.card.Level, copper = Access.user.copper, cost = int.Parse(page.spend.text);
        Assert.Contains("强化成功", Strengthen(page));
        Assert.Equal(level + 1, page.card.Level);
        Assert.Equal((level + 1).ToString(), page.cardLv.text);
        Assert.Equal(copper - cost, Access.user.copper);
        Assert.Equal(Access.user.copper.ToString(), page.copper.text);
        // Entry 3 of the client's cool-down table must lie between 100 and 120 inclusive.
        Assert.InRange(Access.coldTime.coldTime[3], 100, 120);
    }

    [Fact]
    public void StrengtheningDuringALongCoolDownIsRefusedWithTheMessage()
    {
        StrengthenPage page = OpenStrengthen();
        // Picks a card of rarity 0 from the strengthen window's list; First throws if the list has
        // none.
        ItemCard common = Game.Find<WinStrengthen>().cardTrans.GetComponentsInChildren<ItemCard>().First(c => GameData.GetCard(c.DBSN).rare == 0);
        Game.Click(common.gameObject);
        Assert.Equal(common.SN, page.card.SN);
        string tip = "";
        // Strengthens up to six times, stopping at the first tip with the cool-down text; tip
        // starts empty, so the loop runs at least once.
        for (int i = 0; i < 6 && !tip.Contains("强化冷却中"); i++)
            tip = Strengthen(page);
        Assert.Contains("强化冷却中", tip);
        Assert.True(BoxSays("强化冷却中！是否花费"));   // the offer to clear it for gold
        // Entry 3 of coldLimit reads 1 once the refusal has appeared.
        Assert.Equal(1, Access.coldTime.coldLimit[3]);
    }

    [Fact]
    public void RefiningASkillWantsAStoneThenRollsANewValueThatReplacingKeeps()
    {
        Open<WinStrengthen>(Open<WinGroup>(hall.btnCast).btn_succinct);
        RefreshSkillPage page = Game.Find<RefreshSkillPage>();
        // The player starts with no stone; the page names the prop for the card's rarity plus one.
        Game.Wait(() => page.propsNum.text == "×0", "the stones owned");
        Assert.Equal(GameData.GetProps(page.oldCard.Rare + 1).name, page.propsName.text);

        Game.Click(page.btnRfresh);   // no stone yet: the box offers one
        Game.Wait(() => BoxSays("洗炼道具不足"), "the box");
        // Answering with the buy label opens the BuyProps popup.
        Answer("购买");
        BuyProps buy = Game.Find<BuyProps>();
        Game.RunUntil(() => true);   // the popup shows (its buttons are wired as it starts)
        Assert.Equal(page.propsName.text, buy.propsName.text);
        Assert.Contains("获得:" + page.propsName.text + "×1", NextTip(() => Game.Click(buy.btnSure)));
        Game.Wait(() => page.propsNum.text == "×1", "the stone");

        Assert.Contains("洗练成功", NextTip(() => Game.Click(page.btnRfresh)));
        // The bought stone is spent, so the count is back at zero.
        Assert.Equal("×0", page.propsNum.text);
        Game.Wait(() => page.btnRplace.active, "the new value (after the light trails land)");
        int rolled = page.newCard.SkillValue;
        // Only magnitudes are compared, so a difference of sign between the shown value and the
        // client's result record does not fail the test.
        Assert.Equal(Math.Abs(Access.reSkillResult.skillValue), Math.Abs(rolled));

        GameServerStub.PCard onServer = server.World.Players[Access.user.userSN].Card(page.oldCard.SN);
        // The pending value is kept so it can be restored after the refusal case below.
        int pending = onServer.PendSkill;
        onServer.PendSkill = 0;   // the value was taken meanwhile: the save is refused and no success is shown
        // Snapshot of the tips, so only tips raised by this click are searched for the success
        // text.
        ItemTip[] before = Tips();
        Game.Click(page.btnRplace);
        // The wait also requires AppStatusBar.IsShow to be false before the tips are checked.
        Game.Wait(() => BoxSays("没有可保存的技能") && !AppStatusBar.IsShow, "the refusal");
        Assert.DoesNotContain(Tips().Except(before), t => t.content.text.Contains("替换成功"));
        Answer("确定");
        // Restoring the pending value lets the second replace succeed.
        onServer.PendSkill = pending;

        Assert.Contains("替换成功", NextTip(() => Game.Click(page.btnRplace)));
        // The kept card now carries the rolled value, and the replace button is hidden again.
        Assert.Equal(rolled, page.oldCard.SkillValue);
        Assert.False(page.btnRplace.active);

        Escape();   // read back from the server
        Open<WinStrengthen>(Open<WinGroup>(hall.btnCast).btn_succinct);
        page = Game.Find<RefreshSkillPage>();
        Assert.Equal(rolled, page.oldCard.SkillValue);
    }

    /// <summary>Drags a card of the star window's list so that its picture lands on `at`.</summary>
    static void DragItem(ItemCard item, Vector3 at)
    {
        // Waits until every SpringPosition on the card is disabled so its local position is final;
        // the drag is then the target plus 55 on x minus that position, e.g. a card at (100, 36,
        // 0) dropped at (-309, 36, 0) moves by (-354, 0). Unity's implicit conversion to Vector2
        // drops z.
        Game.Wait(() => item.GetComponents<SpringPosition>().All(sp => !sp.enabled), "the card at rest");
        Drag(item.role.gameObject, at + new Vector3(55, 0, 0) - item.transform.localPosition);
    }

    [Fact]
    public void MergingASecondCopyRaisesTheKeptCardsStarButADeckCardIsNoOffering()
    {
        Open<WinGroup>(hall.btnCast);   // the deck is read
        Escape();
        // A second copy of a deck card: the server's shop offers one in its second slot.
        GameServerStub.Player me = server.World.Players[Access.user.userSN];
        // Forces the server's second shop slot to offer the kind of the first deck card.
        me.ShopCards[1] = me.Card(me.Deck[0]).Db;
        me.ShopRefreshAt = DateTime.Now.AddHours(1);
        WinBuyCard shop = OpenShop();
        // Buys from slot 1, the one forced above.
        BuyCardResult copy = Buy(shop, 1);
        Game.Click(Game.Find<PopCardOption>().btnClose);
        Escape();

        WinCard cards = Open<WinCard>(hall.btnAtlas);
        Game.Click(Shown(cards).First(c => c.SN == copy.cardSN).gameObject);
        WinUpStar win = Open<WinUpStar>(Game.Find<PopCardOption>().btnStar);
        Assert.Equal(copy.cardSN, win.upCards[1].SN);   // the card the popup was opened on
        // Single requires exactly one card in the star window's list; it is evaluated anew at each
        // use because the listed card changes as cards move between slots.
        Func<ItemCard> listed = () => win.cardTrans.GetComponentsInChildren<ItemCard>().Single();
        uint inDeck = listed().SN;
        Assert.Contains(inDeck, Access.group.cardSN);

        // (-309, 36, 0) is the offering slot, upCards[0]; a deck card is refused there and the
        // slot stays empty with SN 0.
        Assert.Contains("出战战灵无法被祭献", NextTip(() => DragItem(listed(), new Vector3(-309, 36, 0))));
        Assert.Equal(0u, win.upCards[0].SN);

        DragItem(listed(), new Vector3(303, 36, 0));   // the deck card is kept instead
        Assert.Equal(inDeck, win.upCards[1].SN);
        DragItem(listed(), new Vector3(-309, 36, 0));   // and the bought copy offered
        Assert.Equal(copy.cardSN, win.upCards[0].SN);
        // Copper is read and the cost parsed from the info label, minus its prefix, before merging
        // so the charge can be checked.
        int copper = Access.user.copper, cost = int.Parse(win.info.text.Replace("花费铜币:", ""));

        Assert.Contains("战灵合成成功", NextTip(() => Game.Click(win.btnStart.gameObject)));
        // The star level is waited for because it updates later than the tip.
        Game.Wait(() => win.upCards[1].StarLevel == 1, "the new star (after the light lands)");
        Assert.Equal(inDeck, win.upCards[1].SN);
        Assert.Equal(copper - cost, Access.user.copper);
        // The offering slot is hidden after the merge.
        Assert.False(win.upCards[0].gameObject.active);

        // Two copies of another card: the popup puts one in slot 1, and the other dropped on slot 0 shows its picture.
        uint kept = server.World.NewCard(me, 5).Sn, offered = server.World.NewCard(me, 5).Sn;
        Escape();   // back to the collection, read again
        // Waits on the current form rather than an old reference, since the collection must have
        // read the two new cards.
        Game.Wait(() => hall.CurWinForm is WinCard && Shown((WinCard)hall.CurWinForm).Any(c => c.SN == kept), "the collection");
        Game.Click(Shown((WinCard)hall.CurWinForm).First(c => c.SN == kept).gameObject);
        win = Open<WinUpStar>(Game.Find<PopCardOption>().btnStar);
        Assert.Equal(kept, win.upCards[1].SN);
        // The second copy is the only card left in the list.
        Assert.Equal(offered, listed().SN);
        DragItem(listed(), new Vector3(-309, 36, 0));
        Assert.Equal(offered, win.upCards[0].SN);
        // The dropped card's picture must have a material with a texture.
        Assert.True(win.upCards[0].role.material != null && win.upCards[0].role.material.mainTexture != null, "the offered card's picture");
    }

    [Fact]
    public void TheAltarFeedsTheChosenSoulWithTwoBoughtCardsButRefusesADeckCard()
    {
        GameServerStub.Player me = server.World.Players[Access.user.userSN];
        me.ShopCards = new[] { 2, 5, 1 };   // two of rarity 1: 20 exp each
        me.ShopRefreshAt = DateTime.Now.AddHours(1);
        WinBuyCard shop = OpenShop();
        uint first = Buy(shop, 0).cardSN;
        Game.Click(Game.Find<PopCardOption>().btnClose);
        uint second = Buy(shop, 1).cardSN;
        Game.Click(Game.Find<PopCardOption>().btnClose);
        // The player's card serials as the server holds them, read again at each call.
        Func<uint[]> onServer = () => me.Cards.Select(c => c.Sn).ToArray();

        WinUpSoul altar = Open<WinUpSoul>(Open<WinGroup>(hall.btnCast).btn_altar);   // the deck window's altar: nothing picked
        Func<ItemCard[]> listed = () => altar.cardGrid.GetComponentsInChildren<ItemCard>();
        // The altar lists every card the server holds, compared in sorted order.
        Assert.Equal(onServer().OrderBy(sn => sn), listed().Select(c => c.SN).OrderBy(sn => sn));
        Assert.DoesNotContain(listed(), c => c.Selected);
        Assert.Equal("等级:0→1\n经验:0/100\n数值:0→5", altar.soulInfo.text);   // the attack soul
        // A deck card selected alone is refused, and both the server and the list keep all six
        // cards: four starter plus two bought.
        ItemCard inDeck = listed().First(c => Access.group.cardSN.Contains(c.SN));
        Game.Click(inDeck.gameObject);
        Game.Click(altar.btnStart.gameObject);
        Game.Wait(() => BoxSays("上阵的战灵不能献祭！"), "the refusal");
        Answer("确定");
        Assert.Equal(6, onServer().Length);
        Assert.Equal(6, listed().Length);
        Escape();

        WinCard win = Open<WinCard>(hall.btnAtlas);
        Game.Click(Shown(win).First(c => c.SN == first).gameObject);
        altar = Open<WinUpSoul>(Game.Find<PopCardOption>().btnSoul);   // the popup's card is picked already
        // Only the popup's card is selected on opening.
        Assert.Equal(new[] { first }, listed().Where(c => c.Selected).Select(c => c.SN));
        Game.Click(listed().First(c => c.SN == second).gameObject);
        // The second soul button picks the damage soul, whose preview shows a gain of 3.
        Game.Click(altar.btnSouls[1].gameObject);
        Assert.Equal("伤害", altar.btnSouls[1].GetComponentInChildren<UILabel>().text);
        Assert.Equal("等级:0→1\n经验:0/100\n数值:0→3", altar.soulInfo.text);
        Assert.Contains("战灵祭献成功", NextTip(() => Game.Click(altar.btnStart.gameObject)));
        // Two rarity 1 cards at 20 exp each give 40 to the damage soul and nothing to the other
        // two.
        Assert.Equal(new[] { 0, 40, 0 }, new[] { me.AttackExp, me.DamageExp, me.LifeExp });
        Game.Wait(() => altar.soulInfo.text == "等级:0→1\n经验:40/100\n数值:0→3", "the damage soul's new exp");
        // The two fed cards are gone, leaving the four starter cards on the server and in the
        // list.
        Assert.Equal(4, onServer().Length);
        Assert.DoesNotContain(first, onServer());
        Assert.DoesNotContain(second, onServer());
        Assert.Equal(onServer().OrderBy(sn => sn), listed().Select(c => c.SN).OrderBy(sn => sn));

        Escape();   // back to the collection, read again
        Game.Wait(() => hall.CurWinForm is WinCard, "the collection");
        // Waits on the collection window opened earlier until it shows the four cards left.
        Game.Wait(() => Shown(win).Length == 4, "the four cards left");
    }
}
