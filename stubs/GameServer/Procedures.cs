// Stand-in for the game server's stored procedures (shared/server-contract.md section 3): accounts, login, player info, cards and deck.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStub
{
    /// <summary>Answers every up_* procedure from its parameters and the in-memory World.</summary>
    public partial class Procedures
    {
        readonly World w;
        Tables T { get { return w.T; } }
        Random Rng { get { return w.Rng; } }

        public Procedures(World world)
        {
            w = world;
            SeedRobots();
        }

        public Reply Handle(Connection c, ushort main, ushort sub, string func, List<string> a)
        {
            lock (w.Sync)
            {
                switch (func)
                {
                    case "up_player_reg": return Register(a);
                    case "up_player_logon": return Logon(c, a);
                    case "up_player_relogon": return Relogon(c, a);
                    case "up_player_randname": return RandName(c);
                }
                Player p = c.Player;
                if (p == null || a.Count == 0 || Tables.Int(a[0]) != p.Sn)
                {
                    // The client's timer asks for cool-downs before any login; there is nothing to report then.
                    if (func == "up_get_player_cd") return null;
                    return new Reply { ErrorPacket = true, Result = -1, Data = "请先登录游戏" };
                }
                Daily(p);
                switch (func)
                {
                    case "up_char_tyro_select": return TyroSelect(p, I(a, 1));
                    case "up_get_player_cd": return ColdTimes(p);
                    case "up_player_change": return Change(p, I(a, 1), S(a, 2), S(a, 3));
                    case "up_get_player_info": return Info(p);
                    case "up_give_firstrmb": return FirstRecharge(p);
                    case "up_excode_use": return ExCode(p, S(a, 1));
                    case "up_player_fight": return Fight(p, (uint)I(a, 1), S(a, 2));
                    case "up_get_player_glv_star": return LevelRecord(p, I(a, 1));
                    case "up_get_player_lst": return PlayerList(p, S(a, 1));
                    case "up_get_boss_info": return BossInfoReply(p);
                    case "up_get_player_char": return CardsPage(p, I(a, 1), S(a, 2), I(a, 3));
                    case "up_player_deck_set": return DeckSet(p, S(a, 1));
                    case "up_player_deck_get": return DeckGet(p);
                    case "up_char_up": return CardUp(p, (uint)I(a, 1));
                    case "up_char_skill_refine": return SkillRefine(p, (uint)I(a, 1));
                    case "up_char_skill_save": return SkillSave(p, (uint)I(a, 1));
                    case "up_char_reclaim": return Reclaim(p, (uint)I(a, 1), S(a, 2));
                    case "up_get_option": return Option(p);
                    case "up_char_raise": return Raise(p, (uint)I(a, 1), (uint)I(a, 2));
                    case "up_char_sacrifice": return Sacrifice(p, S(a, 1), S(a, 2));
                    case "up_get_player_props": return Props(p);
                    case "up_player_props_use2": return UseProp(p, I(a, 1));
                    case "up_get_player_trea": return TreasureList(p);
                    case "up_player_trea": return TreasureOpt(p, S(a, 1));
                    case "up_score_shop_buy": return ScoreBuy(p, I(a, 1), I(a, 2));
                    case "up_shop_prop_buy": return PropBuy(p, I(a, 1), I(a, 2), S(a, 3));
                    case "up_shop_bag_buy": return SpreeBuy(p, I(a, 1));
                    case "up_shop_char_get": return ShopGet(p);
                    case "up_shop_char_buy": return ShopBuy(p, I(a, 1), I(a, 2));
                    case "up_shop_char_renew": return ShopRenew(p, S(a, 1));
                    case "up_charge_proc2": return Charge(p, I(a, 1), I(a, 2), S(a, 3), S(a, 5), I(a, 6), S(a, 7));
                    case "up_get_player_rank": return Ranking(p, S(a, 1));
                    case "up_player_msg": return Message(p, S(a, 1), S(a, 2));
                    case "up_player_fans": return Fans(p, (uint)I(a, 1), S(a, 2), S(a, 3));
                    case "up_give_online_rw": return OnlineRw(p);
                    case "up_get_player_live": return Liveness(p);
                    case "up_give_live_rw": return LivenessRw(p, I(a, 1));
                    case "up_player_cd_clear": return CdClear(p, S(a, 1), S(a, 2));
                    case "up_give_turn2_rw": return Slot(p, S(a, 1));
                    case "up_give_turn1_rw": return Dial(p);
                    case "up_get_char_info": return CardInfo(p, S(a, 1));
                    case "up_get_sign_in": return SignIn(p);
                    case "up_slot_go": return Gamble(p, I(a, 1));
                    case "up_secret_enter": return MazeEnter(p, I(a, 1));
                    case "up_secret_go": return MazeGoReply(p);
                }
                return new Reply { ErrorPacket = true, Result = -1, Data = "未知的请求" };
            }
        }

        static int I(List<string> a, int i) { return i < a.Count ? Tables.Int(a[i]) : 0; }
        static string S(List<string> a, int i) { return i < a.Count ? a[i] : string.Empty; }
        static Reply Fail(string message, int code = -1) { return Reply.Fail(code, message); }
        int Vip(Player p) { return T.VipFor(p.TotalGold); }

        /// <summary>Daily counters start again on a new day.</summary>
        void Daily(Player p)
        {
            DateTime today = DateTime.Today;
            if (p.LastLogin.Date == today) return;
            p.LastLogin = today;
            p.LoginTimes = 0;
            p.RankTimes = 0;
            p.DialLeft = 3;
            p.SlotLeft = 3;
            p.ShopRefreshes = 5;
            p.LiveCount.Clear();
            p.LiveTaken.Clear();
            p.MazeLeft = 10;
        }

        // ---- accounts and login ----

        Reply Register(List<string> a)
        {
            int server = I(a, 0);
            string acc = S(a, 1), pwd = S(a, 2);
            bool fast = acc.Length == 0 && S(a, 10) == "taste";
            if (fast)
            {
                do acc = "guest" + Rng.Next(100000, 999999); while (w.FindAccount(acc) != null);
            }
            else if (acc.Length < 2) return Fail("账号长度不足！");
            if (pwd.Length == 0) return Fail("密码不能为空！");
            if (w.FindAccount(acc) != null) return Fail("该账号已被注册！");
            Account account = w.NewAccount(acc, pwd);
            account.Fast = fast;
            Register reg = new Register { serverSN = DefaultServer(server), account = acc };
            return Reply.Ok(account.Id, reg);
        }

        ushort DefaultServer(int wanted)
        {
            if (T.Servers.Contains(wanted)) return (ushort)wanted;
            return (ushort)(T.Servers.Count > 0 ? T.Servers[0] : 1);
        }

        Reply Logon(Connection c, List<string> a)
        {
            int server = I(a, 0);
            string acc = S(a, 1), pwd = S(a, 2), thirdAcc = S(a, 4), thirdId = S(a, 5);
            int partner = I(a, 3);
            Account account;
            if (partner != 0 && thirdId.Length > 0)
            {
                // SDK sign-in: the third-party id names the account; the first sign-in creates it.
                account = w.Accounts.FirstOrDefault(x => x.ThirdId == thirdId);
                if (account == null)
                {
                    string name = acc.Length > 0 ? acc : (thirdAcc.Length > 0 ? thirdAcc : "sdk" + thirdId);
                    string unique = name;
                    for (int n = 2; w.FindAccount(unique) != null; n++) unique = name + n;
                    account = w.NewAccount(unique, string.Empty);
                    account.ThirdId = thirdId;
                }
            }
            else
            {
                account = w.FindAccount(acc);
                if (account == null || account.ThirdId.Length > 0 && account.Pwd.Length == 0) return Fail("账号不存在！");
                if (account.Pwd != pwd) return Fail("密码错误！");
            }
            c.Account = account;
            if (server == 0)
            {
                // Account-level login: the reply names the login account and the server played last (or the first one) for the server pick.
                ushort s = account.LastServer != 0 ? account.LastServer : DefaultServer(0);
                return Reply.Ok(new UserInfo { serverSN = s, account = account.Name, key = string.Empty, level = 1, equip = new int[3] });
            }
            if (!T.Servers.Contains(server)) return Fail("服务器不存在！");
            Player p;
            if (!account.Players.TryGetValue((ushort)server, out p))
            {
                p = w.NewPlayer(account, (ushort)server);
                p.Rank = w.Players.Values.Count(x => x.Server == p.Server);
                if (w.NameTaken(p.Name, p.Server, p)) p.Name = p.Name + p.Sn;
            }
            account.LastServer = (ushort)server;
            p.Key = Guid.NewGuid().ToString("N").Substring(0, 16);
            Daily(p);
            p.LoginTimes++;
            c.Player = p;
            return Reply.Ok(User(p));
        }

        Reply Relogon(Connection c, List<string> a)
        {
            Player p;
            if (!w.Players.TryGetValue((uint)I(a, 0), out p) || p.Key.Length == 0 || p.Key != S(a, 1)) return Fail("登录已失效，请重新登录！");
            c.Account = p.Acc;
            c.Player = p;
            Daily(p);
            return Reply.Ok(User(p));
        }

        UserInfo User(Player p)
        {
            return new UserInfo
            {
                userSN = p.Sn, serverSN = p.Server, account = p.Name, key = p.Key, userAvatar = p.Avatar, level = (uint)p.Level,
                exp = p.Exp, life = p.Life, gold = p.Gold, copper = p.Copper, score = p.Score, token = p.Token, vip = (byte)Vip(p),
                equip = (int[])p.Equip.Clone()
            };
        }

        static readonly string[] Surnames = { "李", "王", "张", "刘", "陈", "杨", "赵", "黄", "周", "吴" };
        static readonly string[] Given = { "云", "风", "天", "明", "龙", "飞", "羽", "雪", "星", "辰", "安", "宁" };

        Reply RandName(Connection c)
        {
            ushort server = c.Player != null ? c.Player.Server : (ushort)0;
            string name;
            int tries = 0;
            do
            {
                name = Surnames[Rng.Next(Surnames.Length)] + Given[Rng.Next(Given.Length)] + (Rng.Next(2) == 0 ? Given[Rng.Next(Given.Length)] : string.Empty);
            } while (w.NameTaken(name, server, c.Player) && ++tries < 50);
            return Reply.Ok(name);
        }

        Reply Change(Player p, int logo, string name, string pwd)
        {
            if (name.Length > 0 && name != p.Name)
            {
                if (name.Length > 8 || name.Contains("\"") || name.Contains(":")) return Fail("昵称不合法！");
                if (w.NameTaken(name, p.Server, p)) return Fail("该昵称已被使用！");
                if (p.Acc.Fast)
                {
                    // A quick-registered account logs in with its nickname from now on.
                    Account other = w.FindAccount(name);
                    if (other != null && other != p.Acc) return Fail("该昵称已被使用！");
                    p.Acc.Name = name;
                }
                p.Name = name;
            }
            if (pwd.Length > 0)
            {
                p.Acc.Pwd = pwd;
                p.Acc.Fast = false;
            }
            if (logo > 0) p.Avatar = logo;
            return Reply.Ok(p.Name);
        }

        Reply ColdTimes(Player p)
        {
            int online = (int)Math.Ceiling((p.OnlineRewardAt - DateTime.Now).TotalSeconds);
            ColdTime ct = new ColdTime
            {
                coldTime = new[] { p.Cd(0), p.Cd(1), p.Cd(2), p.Cd(3) },
                coldLimit = new[] { p.Cd(0) > 0 ? 1 : 0, p.Cd(1) > 0 ? 1 : 0, p.Cd(2) > 0 ? 1 : 0, StrengthenLocked(p) ? 1 : 0 },
                onlineColdTIme = Math.Max(0, online),
                rankTimes = p.RankTimes,
                surplusDialCount = p.DialLeft,
                surplusSlotMachineCount = p.SlotLeft
            };
            return Reply.Ok(ct);
        }

        Reply Info(Player p)
        {
            UserInfoUpdate u = new UserInfoUpdate
            {
                vipLv = Vip(p), gold = p.Gold, copper = p.Copper, totalGold = p.TotalGold, firstRecharge = p.FirstRecharge,
                attackExp = p.AttackExp, damageExp = p.DamageExp, lifeExp = p.LifeExp, loginTimes = p.LoginTimes,
                newMessageNum = p.Messages.Count(m => m.New),
                boss = BossAlive() && !PlayerDead(p) ? 1 : 0,
                livenessPrizeNum = LiveThresholds.Count(t => t <= LiveValue(p) && !p.LiveTaken.Contains(t)),
                levelReward = NextGift(p)
            };
            return Reply.Ok(u);
        }

        /// <summary>The level of the next level gift (lv_bag.xml) not yet opened, 0 when none is left.</summary>
        int NextGift(Player p)
        {
            foreach (int lv in T.LevelGifts) if (lv > p.LevelGiftTaken) return lv;
            return 0;
        }

        Reply FirstRecharge(Player p)
        {
            if (p.FirstRecharge == 0) return Fail("您还没有充值！");
            if (p.FirstRecharge == 2) return Fail("首充奖励已经领取过了！");
            p.FirstRecharge = 2;
            p.Gold += 100;
            p.Copper += 10000;
            string desc = "获得100金币，10000铜板";
            if (T.Card(278) != null)
            {
                w.NewCard(p, 278);
                desc += "，" + T.Card(278).Name;
            }
            return Reply.Ok(new FirstRechargeRewarw { gold = p.Gold, copper = p.Copper, desc = desc + "。" });
        }

        Reply ExCode(Player p, string code)
        {
            int gold;
            code = code.Trim().ToUpperInvariant();
            if (w.UsedCodes.Contains(code)) return Fail("该兑换码已被使用！");
            if (!w.Codes.TryGetValue(code, out gold)) return Fail("兑换码无效！");
            w.UsedCodes.Add(code);
            p.Gold += gold;
            return Reply.Ok("兑换成功，获得" + gold + "金币！");
        }

        // ---- cards and deck ----

        Reply TyroSelect(Player p, int index)
        {
            if (p.Cards.Count > 0 || p.Deck.Any(x => x != 0)) return Fail("您已经选择过初始战灵！");
            if (index < 1 || index > 4) return Fail("选择无效！");
            List<CardDef> pool = T.Cards.Values.Where(x => x.Clan == index).OrderBy(x => x.Rare).ThenBy(x => x.Db).ToList();
            foreach (CardDef d in T.Cards.Values.OrderBy(x => x.Rare).ThenBy(x => x.Db))
            {
                if (pool.Count >= 4) break;
                if (!pool.Contains(d)) pool.Add(d);
            }
            if (pool.Count == 0) return Fail("没有可选的战灵！");
            TiroCard t = new TiroCard { cardDB = new ushort[4], attack = new int[4], damage = new int[4] };
            for (int i = 0; i < 4; i++)
            {
                PCard c = w.NewCard(p, pool[i % pool.Count].Db);
                p.Deck[i] = c.Sn;
                t.cardDB[i] = (ushort)c.Db;
                t.attack[i] = c.Atk;
                t.damage[i] = c.Dmg;
            }
            return Reply.Ok(t);
        }

        int Rare(PCard c)
        {
            CardDef d = T.Card(c.Db);
            return d == null ? 0 : d.Rare;
        }

        Reply CardsPage(Player p, int clan, string type, int page)
        {
            IEnumerable<PCard> cards = p.Cards;
            if (clan > 0) cards = cards.Where(c => T.Card(c.Db) != null && T.Card(c.Db).Clan == clan);
            if (type == "double") cards = cards.Where(c => p.Cards.Count(o => o.Db == c.Db) > 1);
            List<PCard> list = cards.OrderByDescending(Rare).ThenByDescending(c => c.Level).ThenBy(c => c.Sn).Skip(Math.Max(0, page - 1) * 16).Take(16).ToList();
            CardPage cp = new CardPage
            {
                count = list.Count,
                cardSN = list.Select(c => c.Sn).ToArray(),
                cardDB = list.Select(c => (ushort)c.Db).ToArray(),
                attack = list.Select(c => c.Atk).ToArray(),
                damage = list.Select(c => c.Dmg).ToArray(),
                cardLv = list.Select(c => c.Level).ToArray(),
                starLv = list.Select(c => c.Star).ToArray(),
                skillValue = list.Select(c => c.Skill).ToArray()
            };
            return Reply.Ok(cp);
        }

        Reply DeckSet(Player p, string list)
        {
            uint[] sns = list.Split(',').Select(x => (uint)Math.Max(0, Tables.Int(x))).ToArray();
            if (sns.Length != 4 || sns.Any(x => x == 0)) return Fail("卡组需要4张战灵！");
            if (sns.Distinct().Count() != 4) return Fail("同一张战灵不能重复上阵！");
            if (sns.Any(x => p.Card(x) == null)) return Fail("战灵不存在！");
            p.Deck = sns;
            return Reply.Ok(string.Empty);
        }

        Reply DeckGet(Player p)
        {
            CardGroup g = new CardGroup
            {
                cardSN = new uint[4], cardDB = new ushort[4], attack = new int[4], damage = new int[4],
                cardLv = new int[4], starLv = new int[4], skillValue = new ushort[4]
            };
            for (int i = 0; i < 4; i++)
            {
                PCard c = p.Card(p.Deck[i]);
                if (c == null) continue;
                g.cardSN[i] = c.Sn;
                g.cardDB[i] = (ushort)c.Db;
                g.attack[i] = c.Atk;
                g.damage[i] = c.Dmg;
                g.cardLv[i] = c.Level;
                g.starLv[i] = c.Star;
                g.skillValue[i] = (ushort)Math.Max(0, c.Skill);
            }
            return Reply.Ok(g);
        }

        /// <summary>Each strengthen adds 120 s of cool-down; none may start while that would pass 600 s.</summary>
        bool StrengthenLocked(Player p) { return p.Cd(3) > 600 - 120; }

        int SuccessRate(Player p) { return Math.Max(30, 100 - p.Cd(3) / 15); }

        Reply CardUp(Player p, uint sn)
        {
            PCard c = p.Card(sn);
            if (c == null) return Fail("战灵不存在！");
            CardDef d = T.Card(c.Db);
            if (StrengthenLocked(p))
            {
                return Reply.Ok(new UpgradeCard { status = 2, cardLv = c.Level, copper = p.Copper, gold = p.Gold, coldTime = p.Cd(3), canUpgrade = 1 });
            }
            if (c.Level >= 100) return Fail("战灵已达到最高等级！");
            int cost = StrengthenCost(c.Level, Rare(c));
            if (p.Copper < cost) return Fail("铜板不足！");
            p.Copper -= cost;
            bool ok = Rng.Next(100) < SuccessRate(p);
            if (ok)
            {
                c.Level++;
                if (d != null) { c.Atk += d.AtkGrow; c.Dmg += d.DmgGrow; }
            }
            DateTime from = p.CdEnd[3] > DateTime.Now ? p.CdEnd[3] : DateTime.Now;
            p.CdEnd[3] = from.AddSeconds(120);
            Live(p, 5);
            return Reply.Ok(new UpgradeCard
            {
                status = ok ? 0 : 1, cardLv = c.Level, copper = p.Copper, gold = p.Gold, coldTime = p.Cd(3), canUpgrade = StrengthenLocked(p) ? 1 : 0
            });
        }

        /// <summary>charlv.xml: the row for level+1, the column for the rarity (as GameData.GetStrengthSpend reads it).</summary>
        int StrengthenCost(int level, int rare)
        {
            int[] row;
            if (T.StrengthenCost.TryGetValue(Math.Min(100, level) + 1, out row) && rare >= 0 && rare < row.Length) return row[rare];
            return 100 * level;
        }

        Reply Option(Player p)
        {
            return Reply.Ok(new StrengthenInfo { successRate = SuccessRate(p), trend = p.Cd(3) > 0 ? -1 : 0 });
        }

        int PropAt(int index)
        {
            return index >= 0 && index < T.Props.Count ? Tables.Int(Tables.Get(T.Props[index], "sn")) : 0;
        }

        Reply SkillRefine(Player p, uint sn)
        {
            PCard c = p.Card(sn);
            if (c == null) return Fail("战灵不存在！");
            // The refine stone for a card is the props.xml row at the card's rarity (RefreshSkillPage reads Backpack.count[rare]).
            int prop = PropAt(Rare(c));
            if (prop == 0 || p.Prop(prop) <= 0) return Fail("洗炼道具不足！", 13);
            p.AddProp(prop, -1);
            c.PendSkill = w.SkillRoll(Rare(c));
            c.PendRare = 1 + Math.Min(4, c.PendSkill / 20);
            Live(p, 6);
            return Reply.Ok(new ReSkillCard { skillValue = c.PendSkill, skillRare = c.PendRare });
        }

        Reply SkillSave(Player p, uint sn)
        {
            PCard c = p.Card(sn);
            if (c == null) return Fail("战灵不存在！");
            if (c.PendSkill == 0) return Fail("没有可保存的技能！");
            c.Skill = c.PendSkill;
            c.PendSkill = c.PendRare = 0;
            return Reply.Ok(string.Empty);
        }

        int Price(PCard c) { return 100 * (Rare(c) + 1) * c.Level; }

        Reply Reclaim(Player p, uint sn, string opt)
        {
            PCard c = p.Card(sn);
            if (c == null) return Fail("战灵不存在！");
            int price = Price(c);
            if (opt == "sell")
            {
                if (p.Deck.Contains(sn)) return Fail("上阵的战灵不能回收！");
                p.Cards.Remove(c);
                p.Copper += price;
            }
            return Reply.Ok(new ReclaimCardResult { price = price });
        }

        Reply Raise(Player p, uint mainSn, uint secdSn)
        {
            PCard m = p.Card(mainSn), s = p.Card(secdSn);
            if (m == null || s == null || m == s) return Fail("战灵不存在！");
            if (m.Db != s.Db) return Fail("只有相同的战灵才能合成！");
            if (p.Deck.Contains(secdSn)) return Fail("上阵的战灵不能作为材料！");
            CardDef d = T.Card(m.Db);
            if (d != null && d.MaxStar > 0 && m.Star >= d.MaxStar) return Fail("战灵已达到最高星级！");
            int[] row;
            // charstar.xml "star,rare" for the next star: [card level needed, attack+, damage+, copper].
            T.StarTable.TryGetValue((m.Star + 1) + "," + Rare(m), out row);
            if (row != null && row.Length > 0 && m.Level < row[0]) return Fail("战灵等级不足" + row[0] + "级！");
            int atk = row != null && row.Length > 1 ? row[1] : 10, dmg = row != null && row.Length > 2 ? row[2] : 10;
            int cost = row != null && row.Length > 3 ? row[3] : 1000;
            if (p.Copper < cost) return Fail("铜板不足！");
            p.Copper -= cost;
            p.Cards.Remove(s);
            m.Star++;
            m.Atk += atk;
            m.Dmg += dmg;
            Live(p, 6);
            return Reply.Ok(new CardUpStarResult { starLv = m.Star, atk = atk, dmg = dmg, copper = p.Copper });
        }

        Reply Sacrifice(Player p, string list, string opt)
        {
            List<PCard> cards = list.Split(',').Select(x => p.Card((uint)Math.Max(0, Tables.Int(x)))).ToList();
            if (cards.Count == 0 || cards.Any(c => c == null)) return Fail("战灵不存在！");
            if (cards.Any(c => p.Deck.Contains(c.Sn))) return Fail("上阵的战灵不能献祭！");
            foreach (PCard c in cards.Distinct())
            {
                int exp = 10 * (Rare(c) + 1) * c.Level;
                if (opt == "2") p.DamageExp += exp;
                else if (opt == "3") p.LifeExp += exp;
                else p.AttackExp += exp;
                p.Cards.Remove(c);
            }
            return Reply.Ok(new CardSacrificeResult());
        }

        Reply CardInfo(Player p, string arg)
        {
            string[] v = arg.Split('|');
            Player target;
            if (v.Length < 3 || !w.Players.TryGetValue((uint)Math.Max(0, Tables.Int(v[1])), out target)) return Fail("玩家不存在！");
            int db = Tables.Int(v[2]);
            PCard c = target.Deck.Select(target.Card).FirstOrDefault(x => x != null && x.Db == db) ?? target.Cards.FirstOrDefault(x => x.Db == db);
            if (c == null) return Fail("战灵不存在！");
            return Reply.Ok(CardDataOf(c));
        }

        static CardData CardDataOf(PCard c)
        {
            return new CardData
            {
                sn = c.Sn, dbsn = (ushort)c.Db, attack = c.Atk, damage = c.Dmg, level = c.Level, starLv = c.Star, skillValue = c.Skill,
                reserve_0 = c.PendSkill, reserve_1 = c.PendRare
            };
        }
    }
}
