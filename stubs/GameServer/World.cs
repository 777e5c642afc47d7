// Stand-in for the game server's database: accounts, players and their belongings, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStub
{
    public class Account
    {
        public int Id;
        public string Name = string.Empty;
        /// <summary>The 15-character MD5 part the client sends.</summary>
        public string Pwd = string.Empty;
        public string ThirdId = string.Empty;
        public bool Fast;
        public ushort LastServer;
        public Dictionary<ushort, Player> Players = new Dictionary<ushort, Player>();
    }

    public class PCard
    {
        public uint Sn;
        public int Db, Level = 1, Star, Atk, Dmg, Skill;
        /// <summary>A refined skill value waiting for up_char_skill_save, and its rarity (0 = none).</summary>
        public int PendSkill, PendRare;
    }

    public class Msg
    {
        public int Sn;
        public uint From;
        public string FromName = string.Empty;
        public int FromLv, FromLogo, FromVip;
        public string Text = string.Empty;
        public string Box = "pri";
        public DateTime Time;
        public bool New = true;
    }

    public class Player
    {
        public uint Sn;
        public Account Acc;
        public ushort Server;
        public string Name = string.Empty;
        public string Key = string.Empty;
        public int Level = 1, Exp, Gold, Copper, Score, Token, Life, Avatar;
        public int TotalGold;
        public int FirstRecharge; // 0 none, 1 claimable, 2 claimed
        public List<PCard> Cards = new List<PCard>();
        public uint[] Deck = new uint[4];
        public Dictionary<int, int> Props = new Dictionary<int, int>();
        /// <summary>Per treasure sn: [0] = whole treasures owned, [1..n] = pieces per piece number.</summary>
        public Dictionary<int, int[]> Treasures = new Dictionary<int, int[]>();
        public int[] Equip = new int[3];
        public HashSet<uint> Friends = new HashSet<uint>();
        public HashSet<uint> Foes = new HashSet<uint>();
        public List<Msg> Messages = new List<Msg>();
        /// <summary>Cool-downs: [0] ranking, [1] PVP, [2] grab, [3] strengthen; the time each one ends.</summary>
        public DateTime[] CdEnd = new DateTime[4];
        public DateTime OnlineRewardAt;
        public int RankTimes;
        public int DialLeft = 3, SlotLeft = 3;
        public int SignDay;
        public DateTime LastSign = DateTime.MinValue;
        public int LoginTimes;
        public DateTime LastLogin = DateTime.MinValue;
        public Dictionary<int, int> LiveCount = new Dictionary<int, int>();
        public HashSet<int> LiveTaken = new HashSet<int>();
        public int AttackExp, DamageExp, LifeExp;
        public int LevelGiftTaken;
        /// <summary>Stars per "main,sub" level won.</summary>
        public Dictionary<string, int> Stars = new Dictionary<string, int>();
        public int TowerFloor;
        public DateTime BossDeadUntil;
        public int BossDamage;
        /// <summary>A server-made rival (arena, grab, lists); nobody logs in with it.</summary>
        public bool Robot;
        public int MazeMap = 1, MazePos, MazeLeft = 10;
        public int[] ShopCards = new int[3]; // dbsn per slot, 0 = bought
        public DateTime ShopRefreshAt;
        public int ShopRefreshes;
        public int Rank;

        public PCard Card(uint sn) { return Cards.FirstOrDefault(c => c.Sn == sn); }

        public int Cd(int i)
        {
            double s = (CdEnd[i] - DateTime.Now).TotalSeconds;
            return s > 0 ? (int)Math.Ceiling(s) : 0;
        }

        public int Prop(int sn)
        {
            int n;
            return Props.TryGetValue(sn, out n) ? n : 0;
        }

        public void AddProp(int sn, int n)
        {
            Props[sn] = Math.Max(0, Prop(sn) + n);
        }
    }

    public class World
    {
        public readonly object Sync = new object();
        public readonly Tables T;
        public readonly Random Rng = new Random();
        public List<Account> Accounts = new List<Account>();
        public Dictionary<uint, Player> Players = new Dictionary<uint, Player>();
        uint nextPlayer = 10001;
        uint nextCard = 1;
        int nextAccount = 1;
        public int NextMsg = 1;
        /// <summary>Exchange codes the server knows; each can be used once per player.</summary>
        public HashSet<string> UsedCodes = new HashSet<string>();
        public Dictionary<string, int> Codes = new Dictionary<string, int> { { "GIFT2024", 100 }, { "WELCOME", 50 } };
        public int BossSn, BossLife, BossAllLife;
        public DateTime BossEnd;

        /// <summary>A test's arrangement of each new player's belongings, as the database would hold them.</summary>
        public Action<Player> OnNewPlayer;

        public World(Tables t) { T = t; }

        public Account FindAccount(string name)
        {
            return Accounts.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.Ordinal));
        }

        public Account NewAccount(string name, string pwd)
        {
            Account a = new Account { Id = nextAccount++, Name = name, Pwd = pwd ?? string.Empty };
            Accounts.Add(a);
            return a;
        }

        public Player NewPlayer(Account a, ushort server)
        {
            Player p = new Player { Sn = nextPlayer++, Acc = a, Server = server, Name = a.Name };
            // A new player starts with some money, a few battle tokens and life.
            p.Copper = 5000;
            p.Gold = 100;
            p.Token = 10;
            p.Life = 100;
            p.Avatar = 1;
            a.Players[server] = p;
            Players[p.Sn] = p;
            if (OnNewPlayer != null) OnNewPlayer(p);
            return p;
        }

        public PCard NewCard(Player p, int db)
        {
            CardDef d = T.Card(db);
            PCard c = new PCard { Sn = nextCard++, Db = db, Level = 1 };
            if (d != null)
            {
                c.Atk = d.Atk;
                c.Dmg = d.Dmg;
                c.Skill = SkillRoll(d.Rare);
            }
            p.Cards.Add(c);
            return c;
        }

        /// <summary>A card's skill value, drawn by rarity (a higher rarity allows a higher value).</summary>
        public int SkillRoll(int rare)
        {
            return 10 + Rng.Next(0, 10 * (Math.Max(0, rare) + 1));
        }

        public bool NameTaken(string name, ushort server, Player except)
        {
            return Players.Values.Any(p => p != except && p.Server == server && p.Name == name);
        }
    }
}
