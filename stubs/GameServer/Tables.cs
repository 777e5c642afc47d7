// Stand-in for the game server's data tables: the same xml files the server hands to the client (content/rlsz/NewRes/xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace GameServerStub
{
    /// <summary>A card as the tables describe it (char.xml `at`, or an NPC card c1..c4).</summary>
    public class CardDef
    {
        public int Db, Clan, Skill, Atk, Dmg, AtkGrow, DmgGrow, Rare, MaxStar, Level = 1, SkillValue;
        public string Name = string.Empty;
    }

    public class Tables
    {
        readonly string xmlDir;
        public List<int> Servers = new List<int>();
        public Dictionary<int, CardDef> Cards = new Dictionary<int, CardDef>();
        /// <summary>gamelv2.xml: "main,sub" → NPC deck.</summary>
        public Dictionary<string, CardDef[]> Levels = new Dictionary<string, CardDef[]>();
        public Dictionary<string, string> LevelNames = new Dictionary<string, string>();
        public SortedDictionary<int, CardDef[]> Tower = new SortedDictionary<int, CardDef[]>();
        public Dictionary<int, int[]> TowerAward = new Dictionary<int, int[]>();
        public SortedDictionary<int, CardDef[]> Bosses = new SortedDictionary<int, CardDef[]>();
        public Dictionary<string, CardDef[]> MazeNpc = new Dictionary<string, CardDef[]>();
        public Dictionary<string, string> MazeCell = new Dictionary<string, string>();
        /// <summary>props.xml rows in file order (Backpack.count is positional in this order).</summary>
        public List<Dictionary<string, string>> Props = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> ScoreShop = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Sprees = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Live = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Recharge = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Treasures = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> Slot = new List<Dictionary<string, string>>();
        public SortedDictionary<int, int> Vip = new SortedDictionary<int, int>();
        public SortedDictionary<int, int> LevelExp = new SortedDictionary<int, int>();
        public Dictionary<int, int[]> StrengthenCost = new Dictionary<int, int[]>();
        public Dictionary<string, int[]> StarTable = new Dictionary<string, int[]>();
        public SortedSet<int> LevelGifts = new SortedSet<int>();

        public Tables(string contentRoot)
        {
            xmlDir = Path.Combine(Path.Combine(Path.Combine(contentRoot, "rlsz"), "NewRes"), "xml");
            LoadServers();
            foreach (var r in Rows("char.xml"))
            {
                int[] at = Ints(Get(r, "at"));
                CardDef c = new CardDef
                {
                    Db = Int(Get(r, "sn")), Name = Get(r, "nm"), Clan = At(at, 0), Skill = At(at, 1), Atk = At(at, 2), Dmg = At(at, 3),
                    AtkGrow = At(at, 4), DmgGrow = At(at, 5), Rare = At(at, 6), MaxStar = At(at, 8)
                };
                Cards[c.Db] = c;
            }
            foreach (var r in Rows("gamelv2.xml"))
            {
                string key = Get(r, "gl").Replace(" ", string.Empty);
                Levels[key] = Npc(r);
                LevelNames[key] = Get(r, "nm");
            }
            foreach (var r in Rows("gtower.xml")) { Tower[Int(Get(r, "sn"))] = Npc(r); TowerAward[Int(Get(r, "sn"))] = Ints(Get(r, "rw")); }
            foreach (var r in Rows("boss.xml")) Bosses[Int(Get(r, "sn"))] = Npc(r);
            foreach (var r in Rows("secr_guard.xml")) MazeNpc[Get(r, "gl").Replace(" ", string.Empty)] = Npc(r);
            foreach (var r in Rows("secr_cell.xml")) MazeCell[Get(r, "sn").Replace(" ", string.Empty)] = Get(r, "pi");
            Props = Rows("props.xml");
            ScoreShop = Rows("score_shop.xml");
            Sprees = Rows("shop_bag.xml");
            Live = Rows("live.xml");
            Recharge = Rows("recharge.xml");
            Treasures = Rows("treasure.xml");
            Slot = Rows("slot.xml");
            foreach (var r in Rows("vip.xml")) Vip[Int(Get(r, "lv"))] = Int(Get(r, "g"));
            foreach (var r in Rows("lv_exp.xml")) LevelExp[Int(Get(r, "lv"))] = Int(Get(r, "ex"));
            foreach (var r in Rows("charlv.xml")) StrengthenCost[Int(Get(r, "lv"))] = Ints(Get(r, "co"));
            foreach (var r in Rows("charstar.xml")) StarTable[Get(r, "sn").Replace(" ", string.Empty)] = Ints(Get(r, "at"));
            foreach (var r in Rows("lv_bag.xml")) LevelGifts.Add(Int(Get(r, "lv")));
        }

        void LoadServers()
        {
            string file = Path.Combine(xmlDir, "server.xml");
            if (!File.Exists(file)) return;
            // The client reads it with XmlReader: every <sn> element is a server number.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlNode n in doc.GetElementsByTagName("sn"))
            {
                int sn = Int(n.InnerText);
                if (sn > 0 && sn < 256 && sn != 110 && !Servers.Contains(sn)) Servers.Add(sn);
            }
        }

        public List<Dictionary<string, string>> Rows(string file)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            string path = Path.Combine(xmlDir, file);
            if (!File.Exists(path)) return rows;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            foreach (XmlNode row in doc.GetElementsByTagName("row"))
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                foreach (XmlNode c in row.ChildNodes)
                {
                    if (c.NodeType == XmlNodeType.Element) d[c.Name] = c.InnerText.Trim();
                }
                d[""] = row.InnerText.Trim();
                rows.Add(d);
            }
            return rows;
        }

        static CardDef[] Npc(Dictionary<string, string> r)
        {
            CardDef[] deck = new CardDef[4];
            for (int i = 0; i < 4; i++)
            {
                // dbsn,name,clan,rare,level,atk,dmg,skillSN,skillValue
                string[] v = Get(r, "c" + (i + 1)).Split(',');
                deck[i] = new CardDef
                {
                    Db = Int(Part(v, 0)), Name = Part(v, 1), Clan = Int(Part(v, 2)), Rare = Int(Part(v, 3)), Level = Int(Part(v, 4)),
                    Atk = Int(Part(v, 5)), Dmg = Int(Part(v, 6)), Skill = Int(Part(v, 7)), SkillValue = Int(Part(v, 8))
                };
            }
            return deck;
        }

        public static string Get(Dictionary<string, string> r, string key)
        {
            string v;
            return r.TryGetValue(key, out v) ? v : string.Empty;
        }

        static string Part(string[] v, int i) { return i < v.Length ? v[i].Trim() : string.Empty; }
        static int At(int[] a, int i) { return i < a.Length ? a[i] : 0; }

        public static int Int(string s)
        {
            int n;
            if (int.TryParse((s ?? string.Empty).Trim(), out n)) return n;
            double d;
            return double.TryParse((s ?? string.Empty).Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        public static int[] Ints(string s)
        {
            if (string.IsNullOrEmpty(s)) return new int[0];
            return s.Split(',').Select(Int).ToArray();
        }

        public CardDef Card(int db)
        {
            CardDef c;
            return Cards.TryGetValue(db, out c) ? c : null;
        }

        /// <summary>Player level reached with this cumulative exp (lv_exp.xml `ex` is the exp needed for `lv`).</summary>
        public int LevelFor(int exp, int current)
        {
            int lv = Math.Max(1, current);
            foreach (var kv in LevelExp)
            {
                if (kv.Key > lv && exp >= kv.Value && kv.Key <= 100) lv = kv.Key;
            }
            return lv;
        }

        public int VipFor(int totalGold)
        {
            int vip = 0;
            foreach (var kv in Vip)
            {
                if (kv.Value > 0 && totalGold >= kv.Value && kv.Key > vip) vip = kv.Key;
            }
            return vip;
        }

        public int PropIndex(int sn)
        {
            for (int i = 0; i < Props.Count; i++) if (Int(Get(Props[i], "sn")) == sn) return i;
            return -1;
        }

        public Dictionary<string, string> Treasure(int sn)
        {
            return Treasures.FirstOrDefault(r => Int(Get(r, "sn")) == sn);
        }
    }
}
