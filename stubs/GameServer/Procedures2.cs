// Stand-in for the game server's stored procedures (shared/server-contract.md section 3): treasures, props, shops, social, rewards and draws.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStub
{
    public partial class Procedures
    {
        static readonly string[] RobotNames = { "守卫甲", "守卫乙", "守卫丙" };

        /// <summary>Three server-made players per server, so arena, grab and lists have rivals from the start.</summary>
        void SeedRobots()
        {
            List<CardDef> cheap = T.Cards.Values.OrderBy(c => c.Rare).ThenBy(c => c.Db).ToList();
            foreach (int server in T.Servers)
            {
                for (int i = 0; i < RobotNames.Length; i++)
                {
                    Account a = w.NewAccount("robot_" + server + "_" + i, Guid.NewGuid().ToString("N"));
                    Player p = w.NewPlayer(a, (ushort)server);
                    p.Robot = true;
                    p.Name = RobotNames[i];
                    p.Level = i + 1;
                    p.Rank = i + 1;
                    p.Avatar = i + 1;
                    for (int k = 0; k < 4 && cheap.Count > 0; k++) p.Deck[k] = w.NewCard(p, cheap[(i + k) % cheap.Count].Db).Sn;
                    foreach (var row in T.Treasures)
                    {
                        int[] r = TreasureRow(p, Tables.Int(Tables.Get(row, "sn")));
                        for (int k = 1; k < r.Length; k++) r[k] = 1;
                    }
                }
            }
        }

        // ---- treasures ----

        /// <summary>treasure.xml `at` = [rarity, pieces, type].</summary>
        int Pieces(int tsn)
        {
            var row = T.Treasure(tsn);
            if (row == null) return 0;
            int[] at = Tables.Ints(Tables.Get(row, "at"));
            return at.Length > 1 ? Math.Max(1, at[1]) : 1;
        }

        int TreasureType(int tsn)
        {
            var row = T.Treasure(tsn);
            int[] at = row == null ? new int[0] : Tables.Ints(Tables.Get(row, "at"));
            return at.Length > 2 ? Math.Max(1, Math.Min(3, at[2])) : 1;
        }

        int[] TreasureRow(Player p, int tsn)
        {
            int[] r;
            if (!p.Treasures.TryGetValue(tsn, out r)) p.Treasures[tsn] = r = new int[1 + Pieces(tsn)];
            return r;
        }

        Reply TreasureList(Player p)
        {
            List<int[]> info = new List<int[]>();
            foreach (var row in T.Treasures)
            {
                int sn = Tables.Int(Tables.Get(row, "sn"));
                info.Add(new[] { sn }.Concat(TreasureRow(p, sn)).ToArray());
            }
            return Reply.Ok(new TreasureInfo { equipped = (int[])p.Equip.Clone(), info = info.ToArray() });
        }

        Reply TreasureOpt(Player p, string arg)
        {
            string[] v = arg.Split('|');
            int tsn = v.Length > 1 ? Tables.Int(v[1]) : 0;
            if (T.Treasure(tsn) == null) return Fail("宝物不存在！");
            int[] r = TreasureRow(p, tsn);
            int type = TreasureType(tsn);
            int option;
            switch (v[0])
            {
                case "merge":
                    for (int i = 1; i < r.Length; i++) if (r[i] <= 0) return Fail("碎片不足，无法合成！");
                    for (int i = 1; i < r.Length; i++) r[i]--;
                    r[0]++;
                    option = 1;
                    break;
                case "equip":
                    if (r[0] <= 0) return Fail("尚未拥有该宝物！");
                    p.Equip[type - 1] = tsn;
                    option = 2;
                    break;
                case "unequ":
                    if (p.Equip[type - 1] != tsn) return Fail("该宝物未装备！");
                    p.Equip[type - 1] = 0;
                    option = 3;
                    break;
                default:
                    return Fail("操作无效！");
            }
            Live(p, 8);
            return Reply.Ok(new TreasureOption { option = option, equip = (int[])p.Equip.Clone() });
        }

        // ---- props ----

        Reply Props(Player p)
        {
            int gift = NextGift(p);
            int[] count = T.Props.Select(r =>
            {
                int sn = Tables.Int(Tables.Get(r, "sn"));
                // The level-gift row shows the level of the next gift (WinBackpack relabels it so).
                return Tables.Get(r, "nm") == GiftName ? gift : p.Prop(sn);
            }).ToArray();
            return Reply.Ok(new Backpack { count = count });
        }

        const string GiftName = "成长大礼包";

        Dictionary<string, string> PropRow(int sn)
        {
            return T.Props.FirstOrDefault(r => Tables.Int(Tables.Get(r, "sn")) == sn);
        }

        Reply UseProp(Player p, int sn)
        {
            var row = PropRow(sn);
            if (row == null) return Fail("道具不存在！");
            string name = Tables.Get(row, "nm");
            if (name == GiftName)
            {
                int lv = NextGift(p);
                if (lv == 0) return Fail("礼包已经全部领取！", 13);
                if (p.Level < lv) return Fail(lv + "级才能打开礼包！");
                p.LevelGiftTaken = lv;
                int copper = 1000 * lv, gold = 2 * lv;
                p.Copper += copper;
                p.Gold += gold;
                return Reply.Ok(new UseProps { value = NextGift(p), content = "获得" + copper + "铜板，" + gold + "金币。" });
            }
            if (p.Prop(sn) <= 0) return Fail(name + "数量不足！", 13);
            int value = 0;
            string content;
            if (sn >= 6 && sn <= 8)
            {
                value = 50 * (sn - 5);
                p.Life += value;
                content = "血魂+" + value;
            }
            else if (sn == 11)
            {
                value = 5;
                p.Token += value;
                content = "神魔令+" + value;
            }
            else if (Tables.Int(Tables.Get(row, "ty")) != 2)
            {
                return Fail(name + "不能直接使用！");
            }
            else content = "使用" + name + "成功！";
            p.AddProp(sn, -1);
            Live(p, 7);
            return Reply.Ok(new UseProps { value = value, content = content });
        }

        // ---- shops ----

        Reply ScoreBuy(Player p, int sn, int num)
        {
            var row = T.ScoreShop.FirstOrDefault(r => Tables.Int(Tables.Get(r, "sn")) == sn);
            if (row == null) return Fail("商品不存在！");
            num = Math.Max(1, num);
            if (Vip(p) < Tables.Int(Tables.Get(row, "vl"))) return Fail("VIP等级不足！");
            int cost = Tables.Int(Tables.Get(row, "pr")) * num;
            if (p.Score < cost) return Fail("战功不足！");
            string type = Tables.Get(row, "co");
            int value = Tables.Int(Tables.Get(row, "gv"));
            ScoreBuyResult res = new ScoreBuyResult();
            if (type == "char" || type.StartsWith("rare"))
            {
                CardDef d = type == "char" ? T.Card(value) : RandomCard(value);
                if (d == null) return Fail("商品不存在！");
                PCard c = w.NewCard(p, d.Db);
                res.sn = c.Sn; res.dbsn = (ushort)c.Db; res.attack = c.Atk; res.damage = c.Dmg;
            }
            else if (type == "copper") p.Copper += value * num;
            else if (type == "gold") p.Gold += value * num;
            else if (PropRow(value) != null) p.AddProp(value, num);
            else return Fail("商品不存在！");
            p.Score -= cost;
            res.score = p.Score;
            return Reply.Ok(res);
        }

        CardDef RandomCard(int rare = -1)
        {
            List<CardDef> pool = T.Cards.Values.Where(c => rare < 0 || c.Rare == rare).ToList();
            if (pool.Count == 0) pool = T.Cards.Values.ToList();
            return pool.Count == 0 ? null : pool[Rng.Next(pool.Count)];
        }

        Reply PropBuy(Player p, int sn, int num, string type)
        {
            var row = PropRow(sn);
            if (row == null) return Fail("道具不存在！");
            num = Math.Max(1, num);
            if (Vip(p) < Tables.Int(Tables.Get(row, "vl"))) return Fail("VIP等级不足！");
            int[] pr = Tables.Ints(Tables.Get(row, "pr"));
            bool gold = type != "copper";
            int price = gold ? (pr.Length > 1 ? pr[1] : 0) : (pr.Length > 0 ? pr[0] : 0);
            if (price <= 0) return Fail("该道具不能用" + (gold ? "金币" : "铜板") + "购买！");
            int cost = price * num;
            if (gold ? p.Gold < cost : p.Copper < cost) return Fail(gold ? "金币不足！" : "铜板不足！", 12);
            if (gold) p.Gold -= cost; else p.Copper -= cost;
            p.AddProp(sn, num);
            Live(p, 9);
            return Reply.Ok(new BuyResult { goodsNum = p.Prop(sn), copper = p.Copper, gold = p.Gold });
        }

        Reply SpreeBuy(Player p, int sn)
        {
            var row = T.Sprees.FirstOrDefault(r => Tables.Int(Tables.Get(r, "sn")) == sn);
            if (row == null) return Fail("礼包不存在！");
            if (Vip(p) < Tables.Int(Tables.Get(row, "vl"))) return Fail("VIP等级不足！");
            int price = Tables.Int(Tables.Get(row, "pr"));
            if (p.Gold < price) return Fail("金币不足！", 12);
            p.Gold -= price;
            // The bag holds what its text lists after "内含": "铜币N" and "name×N" of props.xml.
            string ds = Tables.Get(row, "ds");
            foreach (string part in ds.Substring(ds.IndexOf("内含") + 2).Split('，'))
            {
                string[] nv = part.Split('×');
                var prop = T.Props.FirstOrDefault(r => Tables.Get(r, "nm") == nv[0]);
                if (part.StartsWith("铜币")) p.Copper += Tables.Int(part.Substring(2));
                else if (prop != null && nv.Length > 1) p.AddProp(Tables.Int(Tables.Get(prop, "sn")), Tables.Int(nv[1]));
            }
            Live(p, 9);
            return Reply.Ok(new BuySpreeResult { gold = p.Gold });
        }

        /// <summary>How many cards a player may hold (the card slots).</summary>
        public int CardSlots = 60;

        bool ShopRefresh(Player p, bool force)
        {
            if (!force && DateTime.Now < p.ShopRefreshAt && p.ShopCards.Any(x => x != 0)) return false;
            for (int i = 0; i < 3; i++)
            {
                CardDef d = RandomCard();
                p.ShopCards[i] = d == null ? 0 : d.Db;
            }
            p.ShopRefreshAt = DateTime.Now.AddHours(2);
            return true;
        }

        int ShopPrice(int db)
        {
            CardDef d = T.Card(db);
            return 10 * ((d == null ? 0 : d.Rare) + 1);
        }

        ShopCardList ShopList(Player p, bool refreshed)
        {
            return new ShopCardList
            {
                status = refreshed ? 1 : 0,
                cards = p.ShopCards.Select(db =>
                {
                    CardDef d = T.Card(db);
                    return d == null ? new ShopCard() : new ShopCard { dbsn = (ushort)db, attack = d.Atk, damage = d.Dmg, gold = ShopPrice(db) };
                }).ToArray(),
                refreshNum = p.ShopRefreshes,
                coldTime = Math.Max(0, (int)Math.Ceiling((p.ShopRefreshAt - DateTime.Now).TotalSeconds)),
                copper = p.Copper
            };
        }

        Reply ShopGet(Player p)
        {
            bool refreshed = ShopRefresh(p, false);
            return Reply.Ok(ShopList(p, refreshed));
        }

        Reply ShopBuy(Player p, int index, int opt)
        {
            if (index < 1 || index > 3) return Fail("卡牌不存在！");
            int db = p.ShopCards[index - 1];
            CardDef d = T.Card(db);
            if (d == null) return Fail("该战灵已被购买！");
            int price = ShopPrice(db);
            if (p.Gold < price) return Fail("金币不足！", 12);
            if (p.Cards.Count >= CardSlots && opt != 2) return Fail("战灵栏已满！", ErrorCode.CardSlotFull);
            p.Gold -= price;
            p.ShopCards[index - 1] = 0;
            Live(p, 11);
            // Force 2 takes the card's refine stone (props sn = rarity + 1) instead of the card.
            if (opt == 2)
            {
                p.AddProp(d.Rare + 1, 1);
                return Reply.Ok(new BuyCardResult { cardDBSN = (ushort)db, gold = p.Gold, copper = p.Copper });
            }
            PCard c = w.NewCard(p, db);
            return Reply.Ok(new BuyCardResult { cardSN = c.Sn, cardDBSN = (ushort)c.Db, attack = c.Atk, damage = c.Dmg, gold = p.Gold, copper = p.Copper });
        }

        Reply ShopRenew(Player p, string opt)
        {
            string[] v = opt.Split('|');
            if (v[0] == "coin")
            {
                if (p.ShopRefreshes <= 0) return Fail("今日刷新次数已用完！", 13);
                p.ShopRefreshes--;
            }
            else if (v[0] == "card")
            {
                // Refresh cards are props 9 and 10 (WinBuyCard offers to buy 8 + N).
                int sn = 8 + Math.Max(1, v.Length > 1 ? Tables.Int(v[1]) : 1);
                if (p.Prop(sn) <= 0) return Fail("刷新卡不足！", 13);
                p.AddProp(sn, -1);
            }
            else return Fail("操作无效！");
            ShopRefresh(p, true);
            return Reply.Ok(ShopList(p, true));
        }

        Reply Charge(Player p, int parSn, int money, string cpsName, string cpsOrder, int time, string check)
        {
            bool ok = false;
            for (int t = time - 1; t <= time + 1 && !ok; t++)
            {
                string cut = MD5Provider.GetMD5(p.Sn + cpsOrder + money + t, false);
                cut = cut.Substring(System.Text.Encoding.ASCII.GetBytes(cut.Substring(6, 1))[0] % 7, 11);
                ok = MD5Provider.GetMD5(cut, false) == check;
            }
            if (!ok) return Fail("订单校验失败！");
            if (money <= 0) return Fail("充值金额无效！");
            var row = T.Recharge.FirstOrDefault(r => Tables.Int(Tables.Get(r, "r")) == money);
            int gold = row != null ? Tables.Int(Tables.Get(row, "g")) + Tables.Int(Tables.Get(row, "h")) : money * 10;
            p.Gold += gold;
            p.TotalGold += gold;
            if (p.FirstRecharge == 0) p.FirstRecharge = 1;
            return Reply.Ok(new RechargeResult { glod = gold, allGlod = p.Gold, vipLevel = Vip(p) });
        }

        // ---- player lists and social ----

        PlayerInfo InfoOf(Player x, int rank)
        {
            return new PlayerInfo
            {
                sn = x.Sn, nickName = x.Name, level = x.Level, rank = rank, logo = x.Avatar, vipLevel = Vip(x),
                cards = x.Deck.Select(s => { PCard c = x.Card(s); return (ushort)(c == null ? 0 : c.Db); }).ToArray()
            };
        }

        /// <summary>A page of players; trimmed from the end if it would not fit the 640-byte reply.</summary>
        Reply Players(IEnumerable<PlayerInfo> list, int reserve)
        {
            List<PlayerInfo> l = list.ToList();
            GetPlayerList g = new GetPlayerList { players = l.ToArray(), reserve = reserve };
            while (GameServer.DataBytes(Json.Write(g)) > GameServer.DataSize && l.Count > 0)
            {
                l.RemoveAt(l.Count - 1);
                g.players = l.ToArray();
            }
            return Reply.Ok(g);
        }

        Reply PlayerList(Player p, string arg)
        {
            string[] v = arg.Split('|');
            List<Player> same = w.Players.Values.Where(x => x.Server == p.Server).ToList();
            switch (v[0])
            {
                case "ttl":
                    {
                        // The arena: the ten places up to and including the player's own.
                        List<Player> ranked = same.OrderBy(x => x.Rank).ToList();
                        int me = ranked.IndexOf(p);
                        int from = Math.Max(0, me - 9);
                        return Players(ranked.Skip(from).Take(10).Select(x => InfoOf(x, x.Rank)), 0);
                    }
                case "dbw":
                    {
                        int tsn = v.Length > 1 ? Tables.Int(v[1]) : 0, piece = v.Length > 2 ? Tables.Int(v[2]) : 0;
                        if (T.Treasure(tsn) == null || piece < 1 || piece > Pieces(tsn)) return Fail("碎片不存在！");
                        if (p.Cd(2) > 0) return Fail("抢夺冷却中！", 11);
                        List<Player> owners = same.Where(x => x != p && x.Treasures.ContainsKey(tsn) && x.Treasures[tsn][piece] > 0)
                            .OrderBy(x => Math.Abs(x.Level - p.Level)).Take(5).ToList();
                        return Players(owners.Select(x => InfoOf(x, x.Rank)), 0);
                    }
            }
            return Fail("操作无效！");
        }

        Reply Ranking(Player p, string arg)
        {
            string[] v = arg.Split('|');
            int page = Math.Max(1, v.Length > 1 ? Tables.Int(v[1]) : 1);
            List<Player> same = w.Players.Values.Where(x => x.Server == p.Server).ToList();
            Func<Player, int> value;
            IEnumerable<Player> list;
            switch (v[0])
            {
                case "lv": value = x => x.Level; list = same; break;
                case "money": value = x => x.Copper; list = same; break;
                case "score": value = x => x.Score; list = same; break;
                case "char": value = x => x.Cards.Count; list = same; break;
                case "ttt":
                    {
                        List<Player> top = same.Where(x => x.TowerFloor > 0).OrderByDescending(x => x.TowerFloor).Take(5).ToList();
                        return Players(top.Select(x => InfoOf(x, x.TowerFloor - 1)), p.TowerFloor);
                    }
                case "friend": return Players(p.Friends.Select(Find).Where(x => x != null).OrderBy(x => x.Sn).Skip((page - 1) * 10).Take(10).Select(x => InfoOf(x, x.Level)), 0);
                case "foe": return Players(p.Foes.Select(Find).Where(x => x != null).OrderBy(x => x.Sn).Skip((page - 1) * 10).Take(10).Select(x => InfoOf(x, x.Level)), 0);
                default: return Fail("操作无效！");
            }
            return Players(list.OrderByDescending(value).ThenBy(x => x.Sn).Skip((page - 1) * 10).Take(10).Select(x => InfoOf(x, value(x))), 0);
        }

        Player Find(uint sn)
        {
            Player x;
            return w.Players.TryGetValue(sn, out x) ? x : null;
        }

        Reply Fans(Player p, uint sn, string name, string opt)
        {
            if (opt == "add")
            {
                Player f = sn != 0 ? Find(sn) : w.Players.Values.FirstOrDefault(x => x.Server == p.Server && x.Name == name);
                if (f == null) return Fail("玩家不存在！");
                if (f == p) return Fail("不能添加自己为好友！");
                if (p.Friends.Contains(f.Sn)) return Fail("对方已经是您的好友！");
                p.Friends.Add(f.Sn);
                return Reply.Ok(string.Empty);
            }
            if (opt == "del")
            {
                if (!p.Friends.Remove(sn)) return Fail("对方不是您的好友！");
                return Reply.Ok(string.Empty);
            }
            return Fail("操作无效！");
        }

        UserMessage MessageOf(Msg m)
        {
            return new UserMessage
            {
                sn = m.Sn, senderName = m.FromName, senderLogo = m.FromLogo, senderLv = m.FromLv, senderVipLv = m.FromVip,
                content = m.Text, sendTime = m.Time.ToString("MM-dd HH.mm"), isNew = m.New ? 1 : 0
            };
        }

        Reply Message(Player p, string opt, string msg)
        {
            string[] v = opt.Split('|');
            switch (v[0])
            {
                case "lst":
                    {
                        int cursor = v.Length > 1 ? Tables.Int(v[1]) : int.MaxValue;
                        if (cursor <= 0) cursor = int.MaxValue;
                        string box = msg == "pri" ? "pri" : "bro";
                        UserMessage[] page = p.Messages.Where(m => m.Box == box && m.Sn < cursor).OrderByDescending(m => m.Sn).Take(4).Select(MessageOf).ToArray();
                        UserMessagePage up = new UserMessagePage { messages = page };
                        // Long texts are shortened until the page fits the 640-byte reply.
                        while (GameServer.DataBytes(Json.Write(up)) > GameServer.DataSize)
                        {
                            int longest = 0;
                            for (int i = 1; i < page.Length; i++) if (page[i].content.Length > page[longest].content.Length) longest = i;
                            page[longest].content = page[longest].content.Substring(0, page[longest].content.Length - 1);
                        }
                        return Reply.Ok(up);
                    }
                case "see":
                case "del":
                    {
                        int sn = v.Length > 1 ? Tables.Int(v[1]) : 0;
                        Msg m = p.Messages.FirstOrDefault(x => x.Sn == sn);
                        if (m == null) return Fail("消息不存在！");
                        if (v[0] == "see") m.New = false; else p.Messages.Remove(m);
                        return Reply.Ok(new UserMessagePage());
                    }
                case "ssn":
                case "snm":
                case "bro":
                    {
                        msg = (msg ?? string.Empty).Trim();
                        if (msg.Length == 0) return Fail("内容不能为空！");
                        if (msg.Length > 100) msg = msg.Substring(0, 100);
                        List<Player> to;
                        if (v[0] == "ssn") to = new[] { Find((uint)Math.Max(0, v.Length > 1 ? Tables.Int(v[1]) : 0)) }.Where(x => x != null).ToList();
                        else if (v[0] == "snm")
                        {
                            string name = v.Length > 1 ? v[1] : string.Empty;
                            int server = v.Length > 2 ? Tables.Int(v[2]) : p.Server;
                            to = w.Players.Values.Where(x => x.Name == name && x.Server == server).ToList();
                        }
                        else to = w.Players.Values.Where(x => x.Server == p.Server).ToList();
                        if (to.Count == 0) return Fail("玩家不存在！");
                        foreach (Player x in to)
                        {
                            x.Messages.Add(new Msg
                            {
                                Sn = w.NextMsg++, From = p.Sn, FromName = p.Name, FromLv = p.Level, FromLogo = p.Avatar, FromVip = Vip(p),
                                Text = msg, Box = v[0] == "bro" ? "bro" : "pri", Time = DateTime.Now
                            });
                        }
                        return Reply.Ok(new UserMessagePage());
                    }
            }
            return Fail("操作无效！");
        }

        // ---- rewards, liveness, cool-downs ----

        Reply OnlineRw(Player p)
        {
            int left = (int)Math.Ceiling((p.OnlineRewardAt - DateTime.Now).TotalSeconds);
            if (left > 0) return Fail("领取时间未到！");
            int coin = 500 + 10 * p.Level;
            p.Copper += coin;
            p.Score += 10;
            p.OnlineRewardAt = DateTime.Now.AddMinutes(10);
            Live(p, 2);
            return Reply.Ok(new OnlineReward { cd = 600, coin = coin, gold = 0, score = 10 });
        }

        /// <summary>Counts one more of a liveness task (live.xml sn), up to its daily cap.</summary>
        void Live(Player p, int sn)
        {
            var row = T.Live.FirstOrDefault(r => Tables.Int(Tables.Get(r, "sn")) == sn);
            if (row == null) return;
            int[] vv = Tables.Ints(Tables.Get(row, "vv"));
            int n;
            p.LiveCount.TryGetValue(sn, out n);
            if (vv.Length < 2 || n < vv[1]) p.LiveCount[sn] = n + 1;
        }

        int LiveValue(Player p)
        {
            int sum = 0;
            foreach (var row in T.Live)
            {
                int[] vv = Tables.Ints(Tables.Get(row, "vv"));
                int n;
                p.LiveCount.TryGetValue(Tables.Int(Tables.Get(row, "sn")), out n);
                if (vv.Length > 0) sum += vv[0] * (vv.Length > 1 ? Math.Min(n, vv[1]) : n);
            }
            return sum;
        }

        /// <summary>Five reward tiers, evenly up to what all of live.xml's tasks can give in a day.</summary>
        int[] LiveThresholds
        {
            get
            {
                int max = T.Live.Sum(r => { int[] vv = Tables.Ints(Tables.Get(r, "vv")); return vv.Length > 1 ? vv[0] * vv[1] : 0; });
                if (max <= 0) return new[] { 100 };
                return Enumerable.Range(1, 5).Select(i => Math.Max(1, max * i / 5)).Distinct().ToArray();
            }
        }

        Reply Liveness(Player p)
        {
            int maxSn = T.Live.Select(r => Tables.Int(Tables.Get(r, "sn"))).DefaultIfEmpty(1).Max();
            int[] items = new int[Math.Max(1, maxSn)];
            foreach (var kv in p.LiveCount) if (kv.Key >= 1 && kv.Key <= items.Length) items[kv.Key - 1] = kv.Value;
            return Reply.Ok(new LivenessData
            {
                livenessVal = LiveValue(p), threshold = LiveThresholds, obtainedReward = p.LiveTaken.OrderBy(x => x).ToArray(), itemNum = items
            });
        }

        Reply LivenessRw(Player p, int point)
        {
            if (!LiveThresholds.Contains(point)) return Fail("奖励不存在！");
            if (p.LiveTaken.Contains(point)) return Fail("奖励已经领取过了！");
            if (LiveValue(p) < point) return Fail("活跃度不足！");
            p.LiveTaken.Add(point);
            LivenessReward r = new LivenessReward { copper = 50 * point, gold = Math.Max(1, point / 10), score = point / 2 };
            p.Copper += r.copper;
            p.Gold += r.gold;
            p.Score += r.score;
            return Reply.Ok(r);
        }

        Reply CdClear(Player p, string cat, string opt)
        {
            int seconds, cost, index;
            switch (cat)
            {
                case "ttl_cd": index = 0; seconds = p.Cd(0); cost = (seconds + 59) / 60; break;
                case "db_cd": index = 2; seconds = p.Cd(2); cost = (seconds + 599) / 600; break;
                case "zqh_cd": index = 3; seconds = p.Cd(3); cost = (seconds + 59) / 60; break;
                case "boss_cd":
                    index = -1;
                    seconds = PlayerDead(p) ? (int)Math.Ceiling((p.BossDeadUntil - DateTime.Now).TotalSeconds) : 0;
                    cost = (seconds + 9) / 10;
                    break;
                default: return Fail("操作无效！");
            }
            // "get" only quotes the price (result 1); "clear" pays it.
            if (opt == "get" && cost > 0) return Reply.Ok(1, new ClearCdResult { spendGold = cost, gold = p.Gold });
            if (p.Gold < cost) return Fail("金币不足！", 12);
            p.Gold -= cost;
            if (index >= 0) p.CdEnd[index] = DateTime.MinValue;
            else p.BossDeadUntil = DateTime.MinValue;
            return Reply.Ok(new ClearCdResult { spendGold = cost, gold = p.Gold });
        }

        // ---- draws ----

        static readonly int[] SlotCardCells = { 2, 10, 14, 22 };

        /// <summary>A draw's prize: a card, or copper/gold by the cell number.</summary>
        PlayResult Prize(Player p, int index, bool card, int scale)
        {
            PlayResult r = new PlayResult { index = index, card = new int[3] };
            CardDef d = card ? RandomCard() : null;
            if (d != null)
            {
                PCard c = w.NewCard(p, d.Db);
                r.card = new[] { c.Db, c.Atk, c.Dmg };
                r.desc = d.Name;
            }
            else if (index % 3 == 0)
            {
                int gold = scale * (1 + index % 4);
                p.Gold += gold;
                r.desc = gold + "金币";
            }
            else
            {
                int copper = 100 * scale * (1 + index % 5);
                p.Copper += copper;
                r.desc = copper + "铜板";
            }
            r.copper = p.Copper;
            r.gold = p.Gold;
            return r;
        }

        Reply Dial(Player p)
        {
            if (p.DialLeft <= 0) return Fail("今日转盘次数已用完！");
            p.DialLeft--;
            PlayResult r = Prize(p, Rng.Next(8), false, 5);
            r.surplusPlayCount = p.DialLeft;
            return Reply.Ok(r);
        }

        Reply Slot(Player p, string type)
        {
            if (type == "boss")
            {
                // The boss wheel takes a cube (a props.xml row of type 3).
                var cube = T.Props.FirstOrDefault(r => Tables.Int(Tables.Get(r, "ty")) == 3 && p.Prop(Tables.Int(Tables.Get(r, "sn"))) > 0);
                if (cube == null) return Fail("没有可用的战灵魔方！");
                p.AddProp(Tables.Int(Tables.Get(cube, "sn")), -1);
            }
            else if (p.SlotLeft > 0) p.SlotLeft--;
            else
            {
                if (p.Gold < 20) return Fail("金币不足！", 12);
                p.Gold -= 20;
            }
            int index = Rng.Next(24);
            PlayResult r = Prize(p, index, SlotCardCells.Contains(index), 10);
            r.surplusPlayCount = p.SlotLeft;
            return Reply.Ok(r);
        }

        Reply Gamble(Player p, int money)
        {
            List<Dictionary<string, string>> cells = T.Slot.Where(r => Tables.Get(r, "sn").Replace(" ", string.Empty).StartsWith(money + ",")).ToList();
            if (cells.Count == 0) return Fail("转盘不存在！");
            if (p.Gold < money) return Fail("金币不足！");
            p.Gold -= money;
            int i = Rng.Next(cells.Count);
            string pi = Tables.Get(cells[i], "pi");
            int vl = Tables.Int(Tables.Get(cells[i], "vl"));
            int[] matter = new int[5];
            if (pi == "char" || pi.StartsWith("rare"))
            {
                CardDef d = pi == "char" ? T.Card(vl) : RandomCard(vl);
                if (d != null)
                {
                    PCard c = w.NewCard(p, d.Db);
                    matter[0] = c.Db; matter[1] = Math.Max(1, c.Atk); matter[2] = Math.Max(1, c.Dmg);
                }
            }
            else if (pi.StartsWith("trrr"))
            {
                int tsn = T.Treasure(vl) != null ? vl : (T.Treasures.Count > 0 ? Tables.Int(Tables.Get(T.Treasures[Rng.Next(T.Treasures.Count)], "sn")) : 0);
                if (tsn != 0)
                {
                    int piece = 1 + Rng.Next(Pieces(tsn));
                    TreasureRow(p, tsn)[piece]++;
                    matter[3] = tsn; matter[4] = piece;
                }
            }
            else if (pi.Contains("gold")) p.Gold += vl;
            else if (pi.Contains("token")) p.Token += vl;
            else p.Copper += vl;
            return Reply.Ok(new GambleResult { sn = i + 1, matter = matter });
        }

        Reply SignIn(Player p)
        {
            DateTime today = DateTime.Today;
            if (p.LastSign.Date == today) return Fail("今天已经签到过了！");
            p.SignDay = p.LastSign.Date == today.AddDays(-1) ? p.SignDay % 7 + 1 : 1;
            p.LastSign = today;
            SignReward r = SignRewards()[p.SignDay - 1];
            switch (r.type)
            {
                case 1: p.Copper += r.count; break;
                case 2: p.Gold += r.count; break;
                case 4: if (T.Card(r.count) != null) w.NewCard(p, r.count); break;
                default: if (r.type / 100 == 3) p.AddProp(r.type % 100, r.count); break;
            }
            return Reply.Ok(new SignResult { signSN = p.SignDay, signReward = SignRewards() });
        }

        /// <summary>The week's sign-in rewards: 1 copper, 2 gold, 3xx prop xx, 4 a card (count = dbsn).</summary>
        SignReward[] SignRewards()
        {
            int prop = T.Props.Select(r => Tables.Int(Tables.Get(r, "sn"))).FirstOrDefault(sn => sn == 11);
            if (prop == 0) prop = T.Props.Where(r => Tables.Int(Tables.Get(r, "ty")) == 2).Select(r => Tables.Int(Tables.Get(r, "sn"))).FirstOrDefault();
            CardDef card = T.Cards.Values.OrderByDescending(c => c.Rare).ThenBy(c => c.Db).FirstOrDefault();
            return new[]
            {
                new SignReward { type = 1, count = 1000 }, new SignReward { type = 2, count = 10 },
                prop > 0 && prop < 100 ? new SignReward { type = 300 + prop, count = 1 } : new SignReward { type = 1, count = 1500 },
                new SignReward { type = 1, count = 2000 }, new SignReward { type = 2, count = 20 },
                prop > 0 && prop < 100 ? new SignReward { type = 300 + prop, count = 2 } : new SignReward { type = 1, count = 3000 },
                card != null ? new SignReward { type = 4, count = card.Db } : new SignReward { type = 2, count = 50 }
            };
        }
    }
}
