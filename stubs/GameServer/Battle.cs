// Stand-in for the game server's battles (up_player_fight) and the level, tower, boss and maze progress they change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStub
{
    public partial class Procedures
    {
        /// <summary>One side of a battle: name, life, 4 cards as [dbsn, level, skillValue, attack, damage, starLv], equipped treasures.</summary>
        class Side
        {
            public string Name = string.Empty;
            public int Life;
            public int[][] Cards = new int[4][];
            public int[] Treasure = new int[3];
        }

        Side SideOf(Player p)
        {
            Side s = new Side { Name = p.Name, Life = p.Life, Treasure = (int[])p.Equip.Clone() };
            for (int i = 0; i < 4; i++)
            {
                PCard c = p.Card(p.Deck[i]);
                s.Cards[i] = c == null ? new int[6] : new[] { c.Db, c.Level, Math.Max(0, c.Skill), c.Atk, c.Dmg, c.Star };
            }
            return s;
        }

        static Side SideOf(string name, CardDef[] npc, int life)
        {
            Side s = new Side { Name = name };
            int levels = 0;
            for (int i = 0; i < 4; i++)
            {
                CardDef c = npc != null && i < npc.Length ? npc[i] : null;
                s.Cards[i] = c == null ? new int[6] : new[] { c.Db, c.Level, Math.Max(0, c.SkillValue), c.Atk, c.Dmg, 0 };
                if (c != null) levels += Math.Max(1, c.Level);
            }
            s.Life = life > 0 ? life : 50 + 10 * levels;
            return s;
        }

        /// <summary>Up to 4 rounds, card i against card i: the higher attack wins the round (a tie goes to the player in even rounds) and the loser's side loses the winner's damage.</summary>
        BattleData Battle(Side me, Side rival, out bool win, out int roundsWon, out int dealt)
        {
            int selfLife = me.Life, rivalLife = rival.Life;
            List<BattleRound> rounds = new List<BattleRound>();
            roundsWon = 0;
            dealt = 0;
            for (int i = 0; i < 4 && selfLife > 0 && rivalLife > 0; i++)
            {
                int[] a = me.Cards[i], b = rival.Cards[i];
                bool mine = a[3] > b[3] || a[3] == b[3] && i % 2 == 0;
                if (mine) { rivalLife -= a[4]; dealt += a[4]; roundsWon++; }
                else selfLife -= b[4];
                rounds.Add(new BattleRound
                {
                    selfCard = new[] { a[3], a[4], 0, 0 }, rivalCard = new[] { b[3], b[4], 0, 0 },
                    selfLife = Math.Max(0, selfLife), rivalLife = Math.Max(0, rivalLife)
                });
            }
            if (rivalLife <= 0) win = true;
            else if (selfLife <= 0) win = false;
            else win = (long)selfLife * Math.Max(1, rival.Life) >= (long)rivalLife * Math.Max(1, me.Life);
            return new BattleData
            {
                result = win ? Math.Min(5, 1 + roundsWon) : -1,
                userInfo = new[] { Info(me), Info(rival) },
                round = rounds.ToArray()
            };
        }

        static BattleUserInfo Info(Side s)
        {
            return new BattleUserInfo { userName = s.Name, life = s.Life, cards = s.Cards, treasure = s.Treasure, soul = new int[3] };
        }

        Reply Fight(Player p, uint rivalSn, string type)
        {
            if (p.Deck.Any(x => p.Card(x) == null)) return Fail("请先设置卡组！");
            string[] t = type.Split('|');
            int kind = Tables.Int(t[0]);
            Side me = SideOf(p), rival;
            Player other = null;
            bool win;
            int won, dealt;
            BattleData b;
            int copper = 0, exp = 0, score = 0, gold = 0;
            switch (t[0])
            {
                case "0":
                case "3":
                case "4":
                    {
                        if (!w.Players.TryGetValue(rivalSn, out other) || other == p) return Fail("对手不存在！");
                        if (kind == 0)
                        {
                            if (p.Cd(0) > 0) return Fail("挑战冷却中！", 11);
                            if (p.RankTimes >= 15) return Fail("今日挑战次数已用完！");
                        }
                        int tsn = 0, piece = 0;
                        if (kind == 3)
                        {
                            if (p.Cd(2) > 0) return Fail("抢夺冷却中！", 11);
                            tsn = t.Length > 1 ? Tables.Int(t[1]) : 0;
                            piece = t.Length > 2 ? Tables.Int(t[2]) : 0;
                            if (Pieces(tsn) < piece || piece < 1) return Fail("碎片不存在！");
                        }
                        rival = SideOf(other);
                        b = Battle(me, rival, out win, out won, out dealt);
                        if (kind == 0)
                        {
                            p.RankTimes++;
                            p.CdEnd[0] = DateTime.Now.AddSeconds(300);
                            score = win ? 20 : 5;
                            copper = win ? 200 : 50;
                            if (win && other.Rank < p.Rank) { int r = other.Rank; other.Rank = p.Rank; p.Rank = r; }
                            Live(p, 4);
                        }
                        else if (kind == 3)
                        {
                            p.CdEnd[2] = DateTime.Now.AddSeconds(600);
                            if (win)
                            {
                                TreasureRow(p, tsn)[piece]++;
                                if (!other.Robot) TreasureRow(other, tsn)[piece] = Math.Max(0, TreasureRow(other, tsn)[piece] - 1);
                                b.prizeTreasure = tsn;
                                b.prizeSpall = piece;
                            }
                            Live(p, 3);
                        }
                        if (win && !other.Robot) other.Foes.Add(p.Sn);
                        if (!win) p.Foes.Add(other.Sn);
                        break;
                    }
                case "1":
                    {
                        int main = t.Length > 1 ? Tables.Int(t[1]) : 0, sub = t.Length > 2 ? Tables.Int(t[2]) : 0;
                        CardDef[] npc;
                        if (!T.Levels.TryGetValue(main + "," + sub, out npc)) return Fail("关卡不存在！");
                        if (!LevelOpen(p, main, sub)) return Fail("关卡尚未开启！");
                        if (p.Token <= 0) return Fail("神魔令不足！", 13);
                        p.Token--;
                        rival = SideOf(LevelName(main, sub), npc, 0);
                        b = Battle(me, rival, out win, out won, out dealt);
                        if (win)
                        {
                            string key = main + "," + sub;
                            int old;
                            p.Stars.TryGetValue(key, out old);
                            if (b.result > old) p.Stars[key] = b.result;
                            copper = 20 * b.result * Math.Max(1, main);
                            exp = 10 * Math.Max(1, main) + 5 * sub;
                        }
                        else exp = 2;
                        Live(p, 1);
                        break;
                    }
                case "5":
                    {
                        CardDef[] npc;
                        if (rivalSn != p.TowerFloor + 1) return Fail("只能挑战当前层！");
                        if (!T.Tower.TryGetValue((int)rivalSn, out npc)) return Fail("已通过全部楼层！");
                        rival = SideOf("第" + rivalSn + "层", npc, 0);
                        b = Battle(me, rival, out win, out won, out dealt);
                        if (win)
                        {
                            p.TowerFloor++;
                            copper = 100 * (int)rivalSn;
                            score = 5 * (int)rivalSn;
                        }
                        Live(p, 3);
                        break;
                    }
                case "6":
                    {
                        Boss();
                        if (PlayerDead(p)) return Fail("复活冷却中！", 11);
                        CardDef[] npc;
                        T.Bosses.TryGetValue(w.BossSn, out npc);
                        rival = SideOf("BOSS", npc, w.BossLife);
                        b = Battle(me, rival, out win, out won, out dealt);
                        dealt = Math.Min(dealt, w.BossLife);
                        w.BossLife -= dealt;
                        p.BossDamage += dealt;
                        p.BossDeadUntil = DateTime.Now.AddSeconds(60);
                        copper = dealt;
                        score = dealt / 10;
                        if (w.BossLife <= 0) NextBoss();
                        Live(p, 3);
                        break;
                    }
                case "7":
                    {
                        int map = t.Length > 1 ? Tables.Int(t[1]) : 0, npcIndex = t.Length > 2 ? Tables.Int(t[2]) : 0;
                        CardDef[] npc;
                        if (map != p.MazeMap || !T.MazeNpc.TryGetValue(map + "," + npcIndex, out npc)) return Fail("秘境守卫不存在！");
                        rival = SideOf(npcIndex >= 3 ? "秘境首领" : "秘境守卫", npc, 0);
                        b = Battle(me, rival, out win, out won, out dealt);
                        if (win)
                        {
                            copper = 200 * npcIndex;
                            exp = 10 * npcIndex;
                            if (npcIndex >= 3) { p.MazeMap = p.MazeMap % MazeMapCount() + 1; p.MazePos = 0; }
                        }
                        Live(p, 3);
                        break;
                    }
                default:
                    return Fail("未知的战斗类型！");
            }
            p.Copper += copper;
            p.Score += score;
            p.Gold += gold;
            p.Exp += exp;
            b.copper = copper;
            b.exp = exp;
            b.score = score;
            b.gold = gold;
            int level = T.LevelFor(p.Exp, p.Level);
            b.level = p.Level;
            if (level > p.Level)
            {
                // Level-up bonus: the client adds levelLife and levelCopper itself (battle.copper carries levelCopper too).
                b.level = level;
                b.levelLife = 10 * (level - p.Level);
                b.levelCopper = 100 * level;
                b.copper += b.levelCopper;
                p.Life += b.levelLife;
                p.Copper += b.levelCopper;
                p.Level = level;
            }
            b.tokenNum = p.Token;
            return Reply.Ok(b);
        }

        string LevelName(int main, int sub)
        {
            string name;
            return T.LevelNames.TryGetValue(main + "," + sub, out name) && name.Length > 0 ? name : main + "-" + sub;
        }

        List<int> SubLevels(int main)
        {
            return T.Levels.Keys.Select(k => k.Split(',')).Where(v => Tables.Int(v[0]) == main).Select(v => Tables.Int(v[1])).OrderBy(x => x).ToList();
        }

        List<int> MainLevels()
        {
            return T.Levels.Keys.Select(k => Tables.Int(k.Split(',')[0])).Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>The highest main level open: the first one not fully cleared.</summary>
        int HighLevel(Player p)
        {
            int high = 1;
            foreach (int main in MainLevels())
            {
                high = main;
                if (!SubLevels(main).All(s => p.Stars.ContainsKey(main + "," + s))) break;
            }
            return high;
        }

        bool LevelOpen(Player p, int main, int sub)
        {
            if (main > HighLevel(p)) return false;
            foreach (int s in SubLevels(main))
            {
                if (s == sub) return true;
                if (!p.Stars.ContainsKey(main + "," + s)) return false;
            }
            return false;
        }

        Reply LevelRecord(Player p, int main)
        {
            int high = HighLevel(p);
            if (main <= 0) main = high;
            List<int> subs = SubLevels(main);
            if (subs.Count == 0) return Fail("关卡不存在！");
            int[] record = subs.Select(s => { int v; p.Stars.TryGetValue(main + "," + s, out v); return v; }).ToArray();
            return Reply.Ok(new MapRecord { highLevel = high, record = record });
        }

        // ---- world boss ----

        void Boss()
        {
            if (w.BossSn == 0 || DateTime.Now >= w.BossEnd) NextBoss();
        }

        void NextBoss()
        {
            List<int> sns = T.Bosses.Keys.ToList();
            int i = sns.IndexOf(w.BossSn);
            w.BossSn = sns.Count == 0 ? 1 : sns[(i + 1) % sns.Count];
            CardDef[] npc;
            T.Bosses.TryGetValue(w.BossSn, out npc);
            w.BossAllLife = w.BossLife = npc == null ? 5000 : Math.Max(1000, npc.Sum(c => c.Dmg) * 20);
            w.BossEnd = DateTime.Now.AddHours(1);
            foreach (Player p in w.Players.Values) { p.BossDamage = 0; p.BossDeadUntil = DateTime.MinValue; }
        }

        bool BossAlive() { return w.BossSn != 0 && w.BossLife > 0 && DateTime.Now < w.BossEnd; }
        static bool PlayerDead(Player p) { return DateTime.Now < p.BossDeadUntil; }

        Reply BossInfoReply(Player p)
        {
            Boss();
            List<Player> top = w.Players.Values.Where(x => x.BossDamage > 0).OrderByDescending(x => x.BossDamage).ToList();
            int dead = PlayerDead(p) ? (int)Math.Ceiling((p.BossDeadUntil - DateTime.Now).TotalSeconds) : 0;
            FightBossInfo f = new FightBossInfo
            {
                bossInfo = new BossInfo
                {
                    bossSN = w.BossSn, boss_cur_life = w.BossLife, boss_all_life = w.BossAllLife,
                    boss_end_cd = Math.Max(0, (int)(w.BossEnd - DateTime.Now).TotalSeconds)
                },
                playerInfo = top.Take(5).Select(x => new BossRankPlayer { nickName = x.Name, score = x.BossDamage }).ToArray(),
                me_rank = p.BossDamage > 0 ? top.IndexOf(p) + 1 : 0,
                me_fight_life = p.BossDamage,
                me_life = dead > 0 ? 1 : 0,
                me_fight_cd = dead,
                cd_flag = BossAlive() ? 0 : 1
            };
            return Reply.Ok(f);
        }

        // ---- maze ----

        int MazeMapCount()
        {
            int n = T.MazeCell.Keys.Select(k => Tables.Int(k.Split(',')[0])).DefaultIfEmpty(1).Max();
            return Math.Max(1, Math.Min(6, n));
        }

        /// <summary>The squares of a maze map: the cell indexes of secr_cell.xml "map,index" in order.</summary>
        List<int> MazeCells(int map)
        {
            return T.MazeCell.Keys.Select(k => k.Split(',')).Where(v => Tables.Int(v[0]) == map).Select(v => Tables.Int(v[1])).OrderBy(x => x).ToList();
        }

        Reply MazeEnter(Player p, int map)
        {
            List<int> cells = MazeCells(p.MazeMap);
            if (cells.Count == 0) return Fail("秘境尚未开放！");
            return Reply.Ok(new MazeMap { mapSN = p.MazeMap, pos = p.MazePos, obstacleIndex = cells.ToArray(), RemainCount = p.MazeLeft });
        }

        Reply MazeGoReply(Player p)
        {
            List<int> cells = MazeCells(p.MazeMap);
            if (cells.Count == 0) return Fail("秘境尚未开放！");
            if (p.MazeLeft <= 0) return Fail("今日秘境次数已用完！");
            p.MazeLeft--;
            int die = Rng.Next(1, 7);
            MazeGo g = new MazeGo { step = die.ToString(), obstacleName = "nil" };
            // The last square's guard bars the way out: a walk stops there, and the next map opens once it is beaten (Fight "7").
            // (The client reloads the maze only after a maze battle, so a map left without one would keep it on the old map.)
            p.MazePos = Math.Min(p.MazePos + die, cells.Count);
            int index = cells[p.MazePos - 1];
            string name;
            T.MazeCell.TryGetValue(p.MazeMap + "," + index, out name);
            g.endObstacleIndex = index;
            g.obstacleName = string.IsNullOrEmpty(name) ? "nil" : name;
            if (g.obstacleName == "fight")
            {
                List<int> fights = cells.Where(i => { string n; return T.MazeCell.TryGetValue(p.MazeMap + "," + i, out n) && n == "fight"; }).ToList();
                int k = fights.IndexOf(index) + 1;
                g.npcIndex = k == fights.Count ? 3 : Math.Min(3, k);
            }
            return Reply.Ok(g);
        }
    }
}
