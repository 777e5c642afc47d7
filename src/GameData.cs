/*
 * Loads and serves the game's static configuration and the local per-account save record from one
 * static class. LoadXmlData reads XML files under persistentDataPath/xml, plus two text assets,
 * into private dictionaries and lookup tables. The Get methods answer from those, falling back to
 * placeholder structs, zeroed structs or null when a key is missing, so LoadXmlData must run
 * before lookups return real data. The per-account record goes through Decrypt/Encrypt and
 * ByteConvert, and the User property reloads it whenever Access.user switches account. Other
 * helpers persist settings in PlayerPrefs, load a language table, composite icon textures pixel by
 * pixel and build a payment check code.
 */
using UnityEngine;
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;

////游戏数据
public class GameData
{
    #region 版本
    public const string ClientVersion = "3.5.6.1";
    #endregion
    #region 各种路径
    /// <summary>
    /// Built once at class initialization from persistentDataPath, each with a trailing slash so
    /// callers can append a file name directly.
    /// </summary>
    public static string UserPath = Application.persistentDataPath + "/user/";
    public static string XmlPath = Application.persistentDataPath + "/xml/";
    public static string TempPath = Application.persistentDataPath + "/temp/";
    public static string PicPath = Application.persistentDataPath + "/pic/";
    /// <summary>
    /// Same value as UserPath; this private copy is the one LoadUserData and SaveUserData build
    /// file paths from, so reassigning UserPath at runtime does not move the save records.
    /// </summary>
    private static string userPath = Application.persistentDataPath + "/user/";
    #endregion

	#region 控制
	public static bool excodeStatus = true;
	public static bool dialStatus = true;
	public static bool slotStatus = true;
	#endregion

    #region 服务器信息
    /// <summary>
    /// Default only: LoadAppParams replaces it with the "Server Address" PlayerPrefs entry and
    /// keeps this value when that key is absent.
    /// </summary>
    public static string ServerAddress = "203.0.113.10"; 
    public static int ServerPort = 9103;
    public static string ResName = "rlsz";
    #endregion
    #region 游戏数据定义
    /// <summary>
    /// Upper bound used to clamp levels in GetExp, GetTotlaExp and CurExp, so exp_table needs at
    /// least MaxLevel + 1 entries for those calls to stay in range.
    /// </summary>
    public const uint MaxLevel = 100; 
    public const uint SkillActiveLevel = 5;//出手积5
    #endregion
    #region 私有数据
    /// <summary>
    /// Cumulative table: exp_table[n] is the total needed to reach level n and index 0 is 0; GetExp
    /// derives one level's cost as the difference of neighbouring entries.
    /// </summary>
    private static int[] exp_table;//玩家升级所需经验 索引为等级值 保存该等级所需经验
    /// <summary>
    /// Row index is the soul level from altarlv.xml; column 0 is the cumulative experience
    /// threshold for that level, and columns 1 to 3 hold one value per soul type, selected by
    /// GetSoulData's type argument.
    /// </summary>
    private static int[,] soul_table;
    /// <summary>
    /// Indexed [lv, rare] with five rarity columns; GetStrengthSpend reads row cardLv + 1, so the
    /// cost for card level n comes from the row whose lv is n + 1.
    /// </summary>
    private static int[,] strengthen_table;
    /// <summary>
    /// Indexed [star, rare, k]: k = 0 is read by GetUpStarSubLv, and k = 1 to 3 are the attack
    /// growth, damage growth and cost returned by GetUpStarData.
    /// </summary>
    private static int[,,] upstar_table;
    /// <summary>
    /// Cached save record for one account; its sn tells the User property which account the cache
    /// belongs to.
    /// </summary>
    private static GameData.UserData user;
    /// <summary>
    /// Comma-separated words from the chat_filter text asset; while it is null, FilterChat returns
    /// its input unchanged.
    /// </summary>
    private static string[] chatFilter;
    /// <summary>
    /// Stays null when game_tip.xml has no rows, which GetGameTip treats as having no tip.
    /// </summary>
    private static string[] gameTips;
	#endregion
    #region XML属性容器定义
    /// <summary>
    /// Filled by LoadSimpleXml, which uses Add, so a repeated server sn or a second LoadXmlData
    /// call throws instead of overwriting as the other loaders do.
    /// </summary>
    private static Dictionary<int,string> server = new Dictionary<int, string>();
    private static Dictionary<int, VipData> vipData = new Dictionary<int, VipData>();
    private static RandomName randomName = new RandomName();
    private static Dictionary<uint, Skill> skill = new Dictionary<uint, Skill>();
    private static Dictionary<byte,Clan> clan = new Dictionary<byte, Clan>();
    private static Dictionary<ushort, Card> card = new Dictionary<ushort, Card>();
    private static Dictionary<int, Treasure> treasure = new Dictionary<int, Treasure>();
    private static Dictionary<int, Props> props = new Dictionary<int, Props>();
    private static Dictionary<int, ScoreProps> scoreProps = new Dictionary<int, ScoreProps>();
    private static Dictionary<int, Spree> spree = new Dictionary<int, Spree>();
    private static Dictionary<int,GameMainLevel> mainLevel = new Dictionary<int, GameMainLevel>();
    /// <summary>
    /// Keyed by the raw gl text of gamelv2.xml; lookups build the key as "main,sub", and the prefix
    /// searches rely on that comma form.
    /// </summary>
    private static Dictionary<string, GameLevel> gameLevel = new Dictionary<string, GameLevel>();
    private static Dictionary<int, Liveness> liveness = new Dictionary<int, Liveness>();
    private static Dictionary<int, Recharge> recharge = new Dictionary<int, Recharge>();
    /// <summary>
    /// Same row shape as recharge, loaded from recharge_iap.xml; the two GetRecharge methods choose
    /// between the tables from SDKComponent flags.
    /// </summary>
    private static Dictionary<int, Recharge> recharge_iap = new Dictionary<int, Recharge>();
    private static Dictionary<int, HelpOutline> mHelpOutline = new Dictionary<int, HelpOutline>();
    /// <summary>
    /// Keyed by the gl text in "outline,node" form, matching the keys GetHelpNode builds and the
    /// prefix GetHelpNodes searches.
    /// </summary>
    private static Dictionary<string, HelpNode> mHelpNode = new Dictionary<string,HelpNode> ();
    private static Dictionary<int, TutorialOutline> mTutorialOutline = new Dictionary<int, TutorialOutline>();
    /// <summary>
    /// Keyed by the gl text in "outline,node" form, matching GetTutorialNode and GetTutorialNodes.
    /// </summary>
    private static Dictionary<string, TutorialNode> mTutorialNode = new Dictionary<string,TutorialNode> ();
    private static Dictionary<int, Babel> mBabel = new Dictionary<int, Babel>();
    private static Dictionary<int, Boss> mBoss = new Dictionary<int, Boss>();
    /// <summary>
    /// Keyed by the sn text in "map,index" form, matching GetMazeObstacle and GetMazeObstacles.
    /// </summary>
    private static Dictionary<string, MazeObstacle> mMazeObstacle = new Dictionary<string, MazeObstacle>();
    private static Dictionary<string, MazeNpc> mMazeNpc = new Dictionary<string, MazeNpc>();
    private static Dictionary<string, Gamble> mGamble = new Dictionary<string, Gamble>();
    private static Dictionary<int, LevelReward> mLevelReward = new Dictionary<int, LevelReward>();
    #endregion
    #region 游戏数据结构
    //Language
	private static Dictionary<string, string> Language = new Dictionary<string, string>();
    #endregion
    #region 玩家信息
    /// <summary>
    /// Loads the save record for userSN into the cache, or creates and saves a fresh one when the
    /// file is missing or fails to parse; a userSN of 0 returns at once and leaves the cache as it
    /// was.
    /// </summary>
    public static void LoadUserData(uint userSN)
    {
        if (userSN == 0)
            return;

        string path = userPath + userSN;
        // A null result counts as no file and sends control to the fresh-record branch below.
        byte[] buffer = FileHelper.ReadFile(path);
        if (buffer != null)
        {
            try
            {
                // Decrypt undoes Encrypt in place on buffer before ByteConvert maps the bytes onto
                // UserData; these two steps must stay the mirror of SaveUserData.
                user = (UserData)ByteConvert.BytesToStruct(typeof(UserData), Decrypt(buffer), 0);
				Debug.Log(user.account);
                // sn comes from the argument rather than from the file, so the record stays tied
                // to the path it was read from.
                user.sn = userSN;
                // The tutorial bit flags are rebuilt from Access.user.level rather than kept from
                // the file: level 12 gives 127; level 10 gives 127 only if the stored flags were
                // 47 and otherwise falls to 35; level 7 gives 35; level 5 keeps 35 if stored as 35
                // and otherwise gets 23; level 3 gives 23; level 1 or 0 gives 0.
                if (Access.user.level > 10)
                    user.tutorial = 127;
                else if (Access.user.level == 10 && user.tutorial == 47)
                    user.tutorial = 127;
                else if (Access.user.level > 5)
                    user.tutorial = 35;
                else if (Access.user.level == 5 && user.tutorial == 35)
                    user.tutorial = 35;
                else if (Access.user.level > 1)
                    user.tutorial = 23;
                else
                    user.tutorial = 0;

                // A tip time more than 48 hours ahead of NowHour, for instance after the device
                // clock is set back, is pulled back to the current hour.
                if (user.tipTime > NowHour + 48)
                    user.tipTime = NowHour;

                // When the stored slot-machine tip hour has passed and the soltMachine flag is 1,
                // the flag is cleared and the hour restamped to now.
                if (user.soltMachineTipTime <= NowHour && user.soltMachine == 1)
                {
                    user.soltMachine = 0;
                    user.soltMachineTipTime = NowHour;
                }
				// A positive Access.user.exp sets novice_chest to 1 (claimed, per the field's
				// comment); nothing here sets it back to 0.
				if (Access.user.exp > 0)
					user.novice_chest = 1;
            }
            catch
            {
                // Any exception in decrypting, mapping or adjusting the record lands here; nulling
                // buffer makes the block below replace the record with a fresh one and overwrite
                // the file.
                Debug.LogWarning("用户存档损坏！");
                buffer = null;
            }
        }

        if (buffer == null)
        {
            // Fresh record: the account is copied from Access.user and the tutorial flags come
            // from the same level thresholds as above, without the level-5 and level-10 special
            // cases. The record is then written to disk at once, so the next load finds a file.
            user = new UserData();
            user.account = Access.user.account;
            user.sn = userSN;
			if (Access.user.exp > 0)
				user.novice_chest = 1;
            if (Access.user.level > 10)
                user.tutorial = 127;
            else if (Access.user.level > 5)
                user.tutorial = 35;
            else if (Access.user.level > 1)
                user.tutorial = 23;
            else
                user.tutorial = 0;

            SaveUserData();
        }
    }


    /// <summary>
    /// Returns the constant 1 and reads no state.
    /// </summary>
    public static int GetOutline()
    {
        return 1;
    }
    /// <summary>
    /// Writes the cached record to userPath + sn; it does nothing while sn is 0, which covers a
    /// default-initialized record.
    /// </summary>
    public static void SaveUserData()
    {
        if (user.sn == 0)
            return;

        string path = userPath + user.sn;
        // Order matters: struct to bytes first, then Encrypt over those bytes in place, matching
        // the Decrypt-then-parse order in LoadUserData.
        FileHelper.WriteFile(path, Encrypt(ByteConvert.StructToBytes(typeof(GameData.UserData), user, false)));
    }
    /// <summary>
    /// Account-aware accessor: a read reloads from disk whenever Access.user.userSN differs from
    /// the cached sn, and a write replaces the cache and saves it at once. UserData is a struct, so
    /// edits to a copy are stored only when it is assigned back.
    /// </summary>
    public static GameData.UserData User
    {
        get
        {
            if (Access.user.userSN != user.sn)
                LoadUserData(Access.user.userSN);
            return user;
        }
        set
        {
            user = value;
            SaveUserData();
        }
    }
    #endregion

    #region 各种数据加载
    /// <summary>
    /// 加载配置数据
    /// </summary>
    public static void LoadXmlData()
    {
        // Apart from the random-name and chat-filter text assets, every loader reads from
        // persistentDataPath/xml; a missing file makes its Load call throw, and the loaders after
        // it in this list do not run.
        LoadSimpleXml(server, "server.xml");
        LoadVip();
        LoadRandomName();
        LoadChatFilter();
        LoadExpXml();
        LoadGameTip();
        LoadSkillXml();
        LoadCardXml();
        LoadGameMainLevel();
        LoadGameLevel();
        LoadStrengthSpendXml();
        LoadUpStarXml();
        LoadClanXml();
        LoadTreasureXml();
        LoadPropsXml();
        LoadScorePropsXml();
        LoadSpreeXml();
        LoadLivenessXml();
        LoadRechargeXml();
        LoadHelpOutline();
        LoadHelpNode();
        LoadTutorialOutline();
        LoadTutorialNode();
        LoadSoulLevel();
        LoadBabel();
        LoadBoss();
        LoadMazeObstacle();
        LoadMazeNpc();
		LoadGamble ();
        LoadLevelRewardXml();
    }
    /// <summary>
    /// Each row's lv, r, g and d elements become one VipData keyed by level; a missing element
    /// makes SelectSingleNode return null and the InnerText access throw.
    /// </summary>
    private static void LoadVip()
    {
        XmlDocument xml = new XmlDocument();
        // With no resolver, the document's external references such as DTDs are not fetched during
        // Load.
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/vip.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            VipData data = new VipData();
            data.level = ByteConvert.ConvertType<int>(node.SelectSingleNode("lv").InnerText);
            data.rmb = ByteConvert.ConvertType<int>(node.SelectSingleNode("r").InnerText);
            data.gold = ByteConvert.ConvertType<int>(node.SelectSingleNode("g").InnerText);
            data.desc = node.SelectSingleNode("d").InnerText;
            
            // Remove-then-Add lets a later row with the same level replace an earlier one instead
            // of throwing, and lets a second LoadXmlData call refresh the table in place; most of
            // the loaders below follow the same pattern.
            if (vipData.ContainsKey(data.level))
                vipData.Remove(data.level);
            
            vipData.Add(data.level, data);
        }
    }
    private static void LoadRandomName()
    {
        string[] lines = (Resources.Load("text/random_name") as TextAsset).text.Trim().Split('\n');
        randomName.firstName = lines[0].Split(',');
        randomName.manName = lines[1].Split(',');
        randomName.womenName = lines[2].Split(',');
    }

    private static void LoadChatFilter()
    {
        // Trim removes only the outer whitespace, so entries keep any spaces next to the commas,
        // and FilterChat matches them literally.
        chatFilter = (Resources.Load("text/chat_filter") as TextAsset).text.Trim().Split(',');
    }

    /// <summary>
    /// The table gets row count + 1 rows and each row's lv is used directly as the row index, so lv
    /// values must lie between 0 and the row count. An empty file leaves a single zero row, so
    /// GetStrengthSpend's lookups fall into its catch instead of hitting a null table.
    /// </summary>
    private static void LoadStrengthSpendXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/charlv.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        if (nodeList.Count == 0)
        {
            strengthen_table = new int[1, 5];
            return;
        }

        strengthen_table = new int[nodeList.Count + 1, 5];

        foreach (XmlNode node in nodeList)
        {
            int level = ByteConvert.ConvertType<int>(node.SelectSingleNode("lv").InnerText);
            // Only the first five co values are used; fewer than five throw while the row is
            // filled.
            int[] datas = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("co").InnerText.Split(','));
            for (int i = 0; i < 5; i++)
                strengthen_table[level, i] = datas[i];
        }
    }

    /// <summary>
    /// The first dimension is sized from the first number of the last row's sn, so rows must end
    /// with the highest star level; for example, a last sn of "6,4" gives 7 star rows. The second
    /// dimension holds rarity 0 to 4 and the third four values per cell.
    /// </summary>
    private static void LoadUpStarXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/charstar.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        if (nodeList.Count == 0)
        {
            upstar_table = new int[1, 5, 4];
            return;
        }

        int max = ByteConvert.ConvertType<int>(nodeList[nodeList.Count - 1].SelectSingleNode("sn").InnerText.Split(',')[0]) + 1;
        upstar_table = new int[max, 5, 4];

        foreach (XmlNode node in nodeList)
        {
            int[] level = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("sn").InnerText.Split(','));
            int[] datas = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("at").InnerText.Split(','));
            // Array.Resize pads a short at list with zeros or cuts a long one, so at "10,20,30" is
            // stored as 10, 20, 30, 0.
            if (datas.Length != 4)
                Array.Resize(ref datas, 4);
            for (int i = 0; i < 4; i++)
                upstar_table[level[0], level[1], i] = datas[i];
        }
    }

    /// <summary>
    /// Sizes the table to row count + 1 and places each ex at its lv index; with no rows it
    /// allocates 101 zeros, enough for every level up to MaxLevel.
    /// </summary>
    private static void LoadExpXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/lv_exp.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        if (nodeList.Count == 0)
        {
            exp_table = new int[101];
            return;
        }

        exp_table = new int[nodeList.Count + 1];

        //0 对应物0  当N==0时   = 0
        exp_table[0] = 0;

        foreach (XmlNode node in nodeList)
        {
            int level = ByteConvert.ConvertType<int>(node.SelectSingleNode("lv").InnerText);
            int exp = ByteConvert.ConvertType<int>(node.SelectSingleNode("ex").InnerText);
            // lv must lie between 1 and the row count, and an index that no row names keeps the
            // value 0.
            exp_table[level] = exp;
        }
    }

    /// <summary>
    /// Collects the full inner text of each row, so the text of any child elements is run together.
    /// </summary>
    private static void LoadGameTip()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/game_tip.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        List<string> items = new List<string>();
        foreach (XmlNode node in nodeList)
        {
            items.Add(node.InnerText);
        }
        gameTips = items.ToArray();
    }

    /// <summary>
    /// Rows give sn, nm and cp; with an empty file the table stays empty, and GetMainLevel then
    /// returns its placeholder or null.
    /// </summary>
    private static void LoadGameMainLevel()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/gamelv1.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            GameMainLevel data = new GameMainLevel();
            data.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            data.name = node.SelectSingleNode("nm").InnerText;
            data.plot = node.SelectSingleNode("cp").InnerText;

            if (mainLevel.ContainsKey(data.sn))
                mainLevel.Remove(data.sn);
            mainLevel.Add(data.sn, data);
        }
    }
    /// <summary>
    /// Each row's gl text is the key, and c1 to c4 each hold nine comma-separated fields for one
    /// opposing card; LoadBabel, LoadBoss and LoadMazeNpc parse the same nine-field layout.
    /// </summary>
    private static void LoadGameLevel()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/gamelv2.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            GameLevel data = new GameLevel();
            data.sn = node.SelectSingleNode("gl").InnerText;
            data.name = node.SelectSingleNode("nm").InnerText;
            // NpcCard is a struct, so data.cards[i].field writes straight into the array element;
            // all four slots are filled for every row.
            data.cards = new NpcCard[4];
            for (int i = 0; i < 4; i++)
            {
                // Field order is dbsn, name, clan, rare, level, atk, dmg, skillSN, skillValue; dmg
                // is parsed as ushort and then widened into the int field.
                string[] card = node.SelectSingleNode("c" + (i + 1)).InnerText.Split(',');
                data.cards[i].dbsn = ByteConvert.ConvertType<ushort>(card[0]);
                data.cards[i].name = card[1];
                data.cards[i].clan = ByteConvert.ConvertType<byte>(card[2]);
                data.cards[i].rare = ByteConvert.ConvertType<byte>(card[3]);
                data.cards[i].level = ByteConvert.ConvertType<int>(card[4]);
                data.cards[i].atk = ByteConvert.ConvertType<int>(card[5]);
                data.cards[i].dmg = ByteConvert.ConvertType<ushort>(card[6]);
                data.cards[i].skillSN = ByteConvert.ConvertType<byte>(card[7]);
                data.cards[i].skillValue = ByteConvert.ConvertType<int>(card[8]);
            }
            data.intro = node.SelectSingleNode("cp").InnerText;

            if (gameLevel.ContainsKey(data.sn))
                gameLevel.Remove(data.sn);
            gameLevel.Add(data.sn, data);
        }
    }
    /// <summary>
    /// The at element carries ten comma-separated values in the order clan, skillSN, atk, dmg,
    /// atkGrow, dmgGrow, rare, outPrint, maxStar, sacExp, which differs from the NpcCard order.
    /// </summary>
    private static void LoadCardXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/char.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Card item = new Card();
            item.dbsn = ByteConvert.ConvertType<ushort>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            string[] values = node.SelectSingleNode("at").InnerText.Split(',');
            item.clan = ByteConvert.ConvertType<byte>(values[0]);
            item.skillSN = ByteConvert.ConvertType<byte>(values[1]);
            item.atk = ByteConvert.ConvertType<int>(values[2]);
            item.dmg = ByteConvert.ConvertType<int>(values[3]);
            item.atkGrow = ByteConvert.ConvertType<int>(values[4]);
            item.dmgGrow = ByteConvert.ConvertType<int>(values[5]);
            item.rare = ByteConvert.ConvertType<byte>(values[6]);
            item.outPrint = ByteConvert.ConvertType<int>(values[7]);
            item.maxStar = ByteConvert.ConvertType<int>(values[8]);
            item.sacExp = ByteConvert.ConvertType<int>(values[9]);
            item.intro = node.SelectSingleNode("ci").InnerText;

            if (card.ContainsKey(item.dbsn))
                card.Remove(item.dbsn);
            card.Add(item.dbsn, item);
        }
    }

    /// <summary>
    /// vn becomes the threshold array that GetSkillRare scans from the highest index down.
    /// </summary>
    private static void LoadSkillXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/abi_char.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Skill item = new Skill();
            item.sn = ByteConvert.ConvertType<uint>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.code = node.SelectSingleNode("ab").InnerText;
            item.value = ByteConvert.ConvertType<int>(node.SelectSingleNode("iv").InnerText);
            item.optionValue = ByteConvert.ConvertType<int>(node.SelectSingleNode("ao").InnerText);
            item.threshold = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("vn").InnerText.Split(','));
            if (skill.ContainsKey(item.sn))
                skill.Remove(item.sn);

            skill.Add(item.sn, item);
        }
    }

    /// <summary>
    /// Rows give cs, nm, sk, ab, av and cc, keyed by the byte cs value; GetClanSkill returns the sk
    /// text.
    /// </summary>
    private static void LoadClanXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/clan.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Clan item = new Clan();
            item.sn = ByteConvert.ConvertType<byte>(node.SelectSingleNode("cs").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.skill = node.SelectSingleNode("sk").InnerText;
            item.skillCode = node.SelectSingleNode("ab").InnerText;
            item.skillValue = ByteConvert.ConvertType<int>(node.SelectSingleNode("av").InnerText);
            item.intro = node.SelectSingleNode("cc").InnerText;
            
            if (clan.ContainsKey(item.sn))
                clan.Remove(item.sn);
            
            clan.Add(item.sn, item);
        }
    }

    /// <summary>
    /// at and ef become int arrays; the treasure icon loaders read at[0] as the rarity that picks a
    /// frame.
    /// </summary>
    private static void LoadTreasureXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/treasure.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Treasure item = new Treasure();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.attribute = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("at").InnerText.Split(','));
            item.effect = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("ef").InnerText.Split(','));
            item.intro = node.SelectSingleNode("rc").InnerText;
            
            if (treasure.ContainsKey(item.sn))
                treasure.Remove(item.sn);

            treasure.Add(item.sn, item);
        }
    }

    /// <summary>
    /// This loader has no empty check, so an empty file simply leaves the table empty; count is not
    /// read from the file and stays 0.
    /// </summary>
    private static void LoadPropsXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/props.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        foreach (XmlNode node in nodeList)
        {
            Props item = new Props();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.price = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("pr").InnerText.Split(','));
            item.vipLv = ByteConvert.ConvertType<byte>(node.SelectSingleNode("vl").InnerText);
            item.type = ByteConvert.ConvertType<byte>(node.SelectSingleNode("ty").InnerText);
            item.unit = node.SelectSingleNode("un").InnerText;
            item.intro = node.SelectSingleNode("ds").InnerText;

            if (props.ContainsKey(item.sn))
                props.Remove(item.sn);
            props.Add(item.sn, item);
        }
    }

    /// <summary>
    /// pr here is a single score, not a list as in props.xml, and co is kept as text in type.
    /// </summary>
    private static void LoadScorePropsXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/score_shop.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        foreach (XmlNode node in nodeList)
        {
            ScoreProps item = new ScoreProps();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.score = ByteConvert.ConvertType<int>(node.SelectSingleNode("pr").InnerText);
            item.vipLv = ByteConvert.ConvertType<byte>(node.SelectSingleNode("vl").InnerText);
            item.type = node.SelectSingleNode("co").InnerText;
            item.value = ByteConvert.ConvertType<int>(node.SelectSingleNode("gv").InnerText);
            item.intro = node.SelectSingleNode("ds").InnerText;

            if (scoreProps.ContainsKey(item.sn))
                scoreProps.Remove(item.sn);
            scoreProps.Add(item.sn, item);
        }
    }

    /// <summary>
    /// Rows give sn, nm, pr, vl and ds; pr is a single price.
    /// </summary>
    private static void LoadSpreeXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/shop_bag.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        foreach (XmlNode node in nodeList)
        {
            Spree item = new Spree();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.price = ByteConvert.ConvertType<int>(node.SelectSingleNode("pr").InnerText);
            item.vipLv = ByteConvert.ConvertType<byte>(node.SelectSingleNode("vl").InnerText);
            item.intro = node.SelectSingleNode("ds").InnerText;

            if (spree.ContainsKey(item.sn))
                spree.Remove(item.sn);

            spree.Add(item.sn, item);
        }
    }
    /// <summary>
    /// vv becomes the int array described on Liveness.value.
    /// </summary>
    private static void LoadLivenessXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/live.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        foreach (XmlNode node in nodeList)
        {
            Liveness item = new Liveness();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.name = node.SelectSingleNode("nm").InnerText;
            item.value = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("vv").InnerText.Split(','));

            if (liveness.ContainsKey(item.sn))
                liveness.Remove(item.sn);
            liveness.Add(item.sn, item);
        }
    }
    /// <summary>
    /// Two passes fill separate tables from recharge.xml and recharge_iap.xml with the same r, g, h
    /// row layout; both files are loaded unconditionally, so both must exist.
    /// </summary>
    private static void LoadRechargeXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/recharge.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        foreach (XmlNode node in nodeList)
        {
            Recharge item = new Recharge();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.rmb = ByteConvert.ConvertType<int>(node.SelectSingleNode("r").InnerText);
            item.gold = ByteConvert.ConvertType<int>(node.SelectSingleNode("g").InnerText);
            item.handsel = ByteConvert.ConvertType<int>(node.SelectSingleNode("h").InnerText);

            if (recharge.ContainsKey(item.sn))
                recharge.Remove(item.sn);
            recharge.Add(item.sn, item);
        }

        // A fresh XmlDocument for the second file, with the resolver cleared again.
        xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/recharge_iap.xml");
        nodeList = xml.GetElementsByTagName("row");

        foreach (XmlNode node in nodeList)
        {
            Recharge item = new Recharge();
            item.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            item.rmb = ByteConvert.ConvertType<int>(node.SelectSingleNode("r").InnerText);
            item.gold = ByteConvert.ConvertType<int>(node.SelectSingleNode("g").InnerText);
            item.handsel = ByteConvert.ConvertType<int>(node.SelectSingleNode("h").InnerText);
            if (recharge_iap.ContainsKey(item.sn))
                recharge_iap.Remove(item.sn);
            recharge_iap.Add(item.sn, item);
        }
    }
    /// <summary>
    /// 加载帮助大纲
    /// </summary>
    private static void LoadHelpOutline()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/helplv1.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            HelpOutline data = new HelpOutline();
            data.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            data.name = node.SelectSingleNode("nm").InnerText;

            if (mHelpOutline.ContainsKey(data.sn))
                mHelpOutline.Remove(data.sn);
            mHelpOutline.Add(data.sn, data);
        }
    }
    /// <summary>
    /// 加载帮助内容节点
    /// </summary>
    private static void LoadHelpNode()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/helplv2.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            HelpNode data = new HelpNode();
            // gl must be in "outline,node" form for GetHelpNode and GetHelpNodes to find the
            // entry.
            data.sn = node.SelectSingleNode("gl").InnerText;
            data.title = node.SelectSingleNode("nm").InnerText;
            data.desc = node.SelectSingleNode("cp").InnerText;

            if (mHelpNode.ContainsKey(data.sn))
                mHelpNode.Remove(data.sn);
            mHelpNode.Add(data.sn, data);
        }
    }
    /// <summary>
    /// 加载新手指引大纲
    /// </summary>
    private static void LoadTutorialOutline()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/tutoriallv1.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            TutorialOutline data = new TutorialOutline();
            data.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            data.name = node.SelectSingleNode("nm").InnerText;

            if (mTutorialOutline.ContainsKey(data.sn))
                mTutorialOutline.Remove(data.sn);
            mTutorialOutline.Add(data.sn, data);
        }
    }
    /// <summary>
    /// 加载新手指引节点
    /// </summary>
    private static void LoadTutorialNode()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/tutoriallv2.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            TutorialNode data = new TutorialNode();
            data.sn = node.SelectSingleNode("gl").InnerText;
			data.show = ByteConvert.ConvertType<int> (node.SelectSingleNode ("s").InnerText);
            data.desc = node.SelectSingleNode("nm").InnerText;
            // pos needs three comma values for the NPC position; NPCPos stays Vector3.zero only
            // when the conversion returns null.
            int[] pos = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("pos").InnerText.Split(','));
            if (pos != null)
                data.NPCPos = new Vector3(pos[0],pos[1],pos[2]);

            if (mTutorialNode.ContainsKey(data.sn))
                mTutorialNode.Remove(data.sn);
            mTutorialNode.Add(data.sn, data);
        }
    }
    /// <summary>
    /// Unlike the other level tables, this one has exactly row-count rows, so lv values must run
    /// from 0 to row count - 1. An empty file gives one zero row, which GetSoulData then reports as
    /// the maximum level.
    /// </summary>
    private static void LoadSoulLevel()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/altarlv.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        if (nodeList.Count == 0)
        {
            soul_table = new int[1, 4];
            return;
        }

        soul_table = new int[nodeList.Count, 4];

        foreach (XmlNode node in nodeList)
        {
            int level = ByteConvert.ConvertType<int>(node.SelectSingleNode("lv").InnerText);
            // va needs at least four values: the threshold, then one value for each soul type.
            int[] datas = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("va").InnerText.Split(','));
            for (int i = 0; i < 4; i++)
                soul_table[level, i] = datas[i];
        }
    }
    /// <summary>
    /// Rows give sn, four NpcCard entries c1 to c4 and an rw list stored as award.
    /// </summary>
    private static void LoadBabel()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/gtower.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Babel data = new Babel();
            data.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            data.cards = new NpcCard[4];
            for (int i = 0; i < 4; i++)
            {
                string[] card = node.SelectSingleNode("c" + (i + 1)).InnerText.Split(',');
                data.cards[i].dbsn = ByteConvert.ConvertType<ushort>(card[0]);
                data.cards[i].name = card[1];
                data.cards[i].clan = ByteConvert.ConvertType<byte>(card[2]);
                data.cards[i].rare = ByteConvert.ConvertType<byte>(card[3]);
                data.cards[i].level = ByteConvert.ConvertType<int>(card[4]);
                data.cards[i].atk = ByteConvert.ConvertType<int>(card[5]);
                data.cards[i].dmg = ByteConvert.ConvertType<ushort>(card[6]);
                data.cards[i].skillSN = ByteConvert.ConvertType<byte>(card[7]);
                data.cards[i].skillValue = ByteConvert.ConvertType<int>(card[8]);
            }
            data.award = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("rw").InnerText.Split(','));

            if (mBabel.ContainsKey(data.sn))
                mBabel.Remove(data.sn);
            mBabel.Add(data.sn, data);
        }
    }
    /// <summary>
    /// Same row layout as LoadBabel, read from boss.xml into mBoss.
    /// </summary>
    private static void LoadBoss()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/boss.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            Boss data = new Boss();
            data.sn = ByteConvert.ConvertType<int>(node.SelectSingleNode("sn").InnerText);
            data.cards = new NpcCard[4];
            for (int i = 0; i < 4; i++)
            {
                string[] card = node.SelectSingleNode("c" + (i + 1)).InnerText.Split(',');
                data.cards[i].dbsn = ByteConvert.ConvertType<ushort>(card[0]);
                data.cards[i].name = card[1];
                data.cards[i].clan = ByteConvert.ConvertType<byte>(card[2]);
                data.cards[i].rare = ByteConvert.ConvertType<byte>(card[3]);
                data.cards[i].level = ByteConvert.ConvertType<int>(card[4]);
                data.cards[i].atk = ByteConvert.ConvertType<int>(card[5]);
                data.cards[i].dmg = ByteConvert.ConvertType<ushort>(card[6]);
                data.cards[i].skillSN = ByteConvert.ConvertType<byte>(card[7]);
                data.cards[i].skillValue = ByteConvert.ConvertType<int>(card[8]);
            }
            data.award = ByteConvert.ConvertArrType<int>(node.SelectSingleNode("rw").InnerText.Split(','));

            if (mBoss.ContainsKey(data.sn))
                mBoss.Remove(data.sn);
            mBoss.Add(data.sn, data);
        }
    }
    /// <summary>
    /// sn is kept as text and must be "map,index" for GetMazeObstacle and GetMazeObstacles.
    /// </summary>
    private static void LoadMazeObstacle()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/secr_cell.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            MazeObstacle data = new MazeObstacle();
            data.sn = node.SelectSingleNode("sn").InnerText;
            data.ObstacleName = node.SelectSingleNode("pi").InnerText;
            data.ObstacleDesc = node.SelectSingleNode("ds").InnerText;

            if (mMazeObstacle.ContainsKey(data.sn))
                mMazeObstacle.Remove(data.sn);
            mMazeObstacle.Add(data.sn, data);
        }
    }
    /// <summary>
    /// Keyed by gl in "map,index" form, with the four-card NpcCard layout used by LoadGameLevel.
    /// </summary>
    private static void LoadMazeNpc()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/secr_guard.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");

        if (nodeList.Count == 0)
            return;

        foreach (XmlNode node in nodeList)
        {
            MazeNpc data = new MazeNpc();
            data.sn = node.SelectSingleNode("gl").InnerText;
            data.npcName = node.SelectSingleNode("nm").InnerText;
            data.cards = new NpcCard[4];
            for (int i = 0; i < 4; i++)
            {
                string[] card = node.SelectSingleNode("c" + (i + 1)).InnerText.Split(',');
                data.cards[i].dbsn = ByteConvert.ConvertType<ushort>(card[0]);
                data.cards[i].name = card[1];
                data.cards[i].clan = ByteConvert.ConvertType<byte>(card[2]);
                data.cards[i].rare = ByteConvert.ConvertType<byte>(card[3]);
                data.cards[i].level = ByteConvert.ConvertType<int>(card[4]);
                data.cards[i].atk = ByteConvert.ConvertType<int>(card[5]);
                data.cards[i].dmg = ByteConvert.ConvertType<ushort>(card[6]);
                data.cards[i].skillSN = ByteConvert.ConvertType<byte>(card[7]);
                data.cards[i].skillValue = ByteConvert.ConvertType<int>(card[8]);
            }

            if (mMazeNpc.ContainsKey(data.sn))
                mMazeNpc.Remove(data.sn);
            mMazeNpc.Add(data.sn, data);
        }
    }
	/// <summary>
	/// Keys come from sn and must begin with a number and a comma for GetGambles to group them.
	/// </summary>
	private static void LoadGamble()
	{
		XmlDocument xml = new XmlDocument();
		xml.XmlResolver = null;
		xml.Load("file://" + Application.persistentDataPath + "/xml/slot.xml");
		XmlNodeList nodeList = xml.GetElementsByTagName("row");
		
		if (nodeList.Count == 0)
			return;
		
		foreach (XmlNode node in nodeList)
		{
			Gamble data = new Gamble();
			data.sn = node.SelectSingleNode("sn").InnerText;
			data.name = node.SelectSingleNode("pi").InnerText;
			data.vl = ByteConvert.ConvertType<int>(node.SelectSingleNode ("vl").InnerText);
			data.desc = node.SelectSingleNode("ds").InnerText;
			
			if (mGamble.ContainsKey(data.sn))
				mGamble.Remove(data.sn);
			mGamble.Add(data.sn, data);
		}
	}
    /// <summary>
    /// Keyed by lv; when lv repeats, the last row wins.
    /// </summary>
    private static void LoadLevelRewardXml()
    {
        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        xml.Load("file://" + Application.persistentDataPath + "/xml/lv_bag.xml");
        XmlNodeList nodeList = xml.GetElementsByTagName("row");
        foreach (XmlNode node in nodeList)
        {
            LevelReward item = new LevelReward();
            item.lv = ByteConvert.ConvertType<int>(node.SelectSingleNode("lv").InnerText);
            item.desc = node.SelectSingleNode("cp").InnerText;

            if (mLevelReward.ContainsKey(item.lv))
                mLevelReward.Remove(item.lv);
            mLevelReward.Add(item.lv, item);
        }
    }
    #endregion

    #region 属性获取
    /// <summary>
    /// Lookup in the server.xml table, with a fixed fallback name for an unknown sn.
    /// </summary>
    public static string GetServerName(int sn)
    {
        if (server.ContainsKey(sn))
            return server[sn];
        return "未知服务器";
    }
    /// <summary>
    /// Copies the values into a new array in Dictionary enumeration order, which is not guaranteed
    /// to follow level; an empty table gives an empty array.
    /// </summary>
    public static VipData[] GetVipData()
    {
		List<VipData> temp = new List<VipData>();
		foreach (VipData data in vipData.Values) {
			temp.Add(data);
		}
		return temp.ToArray();
    }
    /// <summary>
    /// An unknown level returns a default VipData with level 0 and a null desc.
    /// </summary>
    public static VipData GetVipData(int level)
    {
        if (vipData.ContainsKey(level))
            return vipData[level];
        return new VipData();
    }
    /// <summary>
    /// Returns an empty string until LoadRandomName has filled all three lists.
    /// </summary>
    public static string GetRandomName()
    {
        string name = string.Empty;

        if (randomName.firstName == null || randomName.manName == null || randomName.womenName == null)
            return name;

        // Integer Random.Range excludes its upper bound, so every index is valid.
        name = randomName.firstName[UnityEngine.Random.Range(0, randomName.firstName.Length)];
        // Splitting the float range at 0 picks the female list for about half of the calls.
        if (UnityEngine.Random.Range(-1f,1f) < 0)
            name += randomName.womenName[UnityEngine.Random.Range(0, randomName.womenName.Length)];
        else
            name += randomName.manName[UnityEngine.Random.Range(0, randomName.manName.Length)];
        
        return name;
    }

    /// <summary>
    /// Applies each filter word in list order and replaces every occurrence with "**" whatever the
    /// word's length, so an earlier replacement can change what a later word matches.
    /// </summary>
    public static string FilterChat(string content)
    {
        if (chatFilter != null)
        {
            foreach (string filterStr in chatFilter)
            {
                content = content.Replace(filterStr, "**");
            }
        }

        return content;
    }

    public static string GetGameTip()
    {
        if (gameTips == null || gameTips.Length == 0)
            return string.Empty;
        return gameTips[UnityEngine.Random.Range(0, gameTips.Length)];
    }
	/// <summary>
	/// 获取某等级升级所需经验
	/// </summary>
	/// <param name="level">等级</param>
	public static int GetExp(uint level)
	{
		// Level is clamped to MaxLevel and the step is exp_table[level] - exp_table[level - 1];
		// with exp_table[4] = 300 and exp_table[5] = 500, GetExp(5) returns 200. Level 0 returns 0
		// without touching the table.
		if (level > MaxLevel)
			level = MaxLevel;

		if (level > 0)
			return exp_table[level] - exp_table[level - 1];
		else
			return 0;
	}
	/// <summary>
	/// 获取某等级总经验
	/// </summary>
	/// <param name="level">等</param>
	public static int GetTotlaExp(uint level)
	{
		// Returns the cumulative entry directly; with the example above, GetTotlaExp(5) is 500.
		if (level > MaxLevel)
			level = MaxLevel;

		return exp_table[level];
	}

	/// <summary>
	/// Experience gained inside the current level: with level 5, exp_table[5] = 500 and exp 620 it
	/// returns 120, and it returns 0 while exp is still below the current level's total.
	/// </summary>
	public static int CurExp
	{
		get
		{
			// The clamp writes back to Access.user.level, so reading this property can change that
			// shared value.
			if (Access.user.level > MaxLevel)
				Access.user.level = MaxLevel;

			if (Access.user.exp < exp_table[Access.user.level])
				return 0;

			return Access.user.exp - exp_table[Access.user.level];
		}
	}

    /// <summary>
    /// The outs start at 0, and any index failure is caught and logged, so an unknown starLv or
    /// rare returns zeros.
    /// </summary>
    public static void GetUpStarData(int starLv, int rare, out int atkGrow, out int dmgGrow, out int cost)
    {
        atkGrow = 0;
        dmgGrow = 0;
        cost = 0;
        try
        {
            atkGrow = upstar_table[starLv, rare, 1];
            dmgGrow = upstar_table[starLv, rare, 2];
            cost = upstar_table[starLv, rare, 3];
        }
        catch (Exception ex)
        { Debug.Log(ex); }
    }
    /// <summary>
    /// Reads slot 0 of the star and rarity cell and returns 0 after logging when either index is
    /// outside the table.
    /// </summary>
    public static int GetUpStarSubLv(int starLv, int rare)
    {
        try
        {
            return upstar_table[starLv, rare, 0];
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
        return 0;
    }

    /// <summary>
    /// type 2 and 3 select damageExp and lifeExp; any other value is forced to 1 and uses
    /// attackExp. type also selects the soul_table value column.
    /// </summary>
    public static void GetSoulData(int type, out int curLevel, out int nxtLevel, out int curExp, out int nxtExp, out int curValue, out int nxtValue)
    {
        switch (type)
        {
            case 2:
                curExp = Access.userUpdate.damageExp;
                break;
            case 3:
                curExp = Access.userUpdate.lifeExp;
                break;
            default:
                type = 1;
                curExp = Access.userUpdate.attackExp;
                break;
        }

        // curLevel becomes the highest row whose column-0 threshold is at most curExp, assuming
        // thresholds rise row by row; with thresholds 0, 100, 300 and curExp 150, the scan breaks
        // at row 2 with curLevel 1.
        int max = soul_table.GetLength(0);
        curLevel = 0; nxtLevel = 1;

        for (int i = 0; i < max; i++)
        {
            if (curExp >= soul_table[i, 0])
                curLevel = i;
            else
                break;
        }

        // At the last row there is no next level, so both levels equal max - 1, both exp outputs
        // are 0 and both values come from that row.
        if (curLevel >= max - 1)
        {
            curLevel = nxtLevel = max - 1;
            nxtExp = curExp = 0;
            curValue = nxtValue = soul_table[curLevel, type];
        }
        else
        {
            // Below the top, exp is reported relative to the current threshold: in the example,
            // curExp becomes 50, nxtExp is 300 - 100 = 200, and the values come from rows 1 and 2.
            nxtLevel = curLevel + 1;
            curExp = curExp - soul_table[curLevel, 0];
            nxtExp = soul_table[nxtLevel, 0] - soul_table[curLevel, 0];
            curValue = soul_table[curLevel, type];
            nxtValue = soul_table[nxtLevel, type];
        }
    }

    /// <summary>
    /// Index of the last soul_table row, matching the top level GetSoulData reports.
    /// </summary>
    public int SoulMaxLevel { get { return soul_table.GetLength(0) - 1; } }

    /// <summary>
    /// Levels above 100 are clamped, then row cardLv + 1 and column rare are read: cardLv 3 and
    /// rare 2 read strengthen_table[4, 2]. Any out-of-range index is logged and 0 is returned.
    /// </summary>
    public static int GetStrengthSpend(int cardLv, int rare)
    {
        if (cardLv > 100)
            cardLv = 100;

        try
        {
            return strengthen_table[cardLv + 1, rare];
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
        return 0;
    }

	/// <summary>
	/// An unknown mainSN yields a fresh placeholder with sn 0 and name and plot set to "无".
	/// </summary>
	public static GameMainLevel GetMainLevel(int mainSN)
	{
		if (mainLevel.ContainsKey(mainSN))
			return mainLevel[mainSN];
		
		return VoidGameMainLevel;
	}
	/// <summary>
	/// Returns null rather than an empty array when no main levels are loaded, so callers must
	/// check for null.
	/// </summary>
	public static GameMainLevel[] GetMainLevel()
	{
		List<GameMainLevel> temp = new List<GameMainLevel>();
		foreach (GameMainLevel data in mainLevel.Values) {
			temp.Add(data);
		}
		if (temp.Count > 0)
			return temp.ToArray ();
		return null;
	}
	/// <summary>
	/// 获取关卡数据
	/// </summary>
	/// <param name="gameSN">关卡序列</param>
	/// <returns></returns>
	public static GameLevel GetGameLevel(int mainSN, int subSN)
	{
		// The key must match the gl text of gamelv2.xml exactly: mainSN 2 and subSN 5 look up
		// "2,5".
		string key = mainSN + "," + subSN;
		if (gameLevel.ContainsKey(key))
			return gameLevel[key];
		
		return VoidGameLevel;
	}

	/// <summary>
	/// 获取副关列表
	/// </summary>
	/// <param name="gameSN"></param>
	/// <returns></returns>
	public static GameLevel[] GetGameLevels(int mainSN)
	{
		List<GameLevel> temp = new List<GameLevel> ();
		foreach (KeyValuePair<string,GameLevel> pair in gameLevel) {
			// The trailing comma in the prefix keeps main level 1 from matching keys such as
			// "11,3".
			if (pair.Key.StartsWith(mainSN + ","))
				temp.Add(pair.Value);
		}
		if (temp.Count > 0)
			return temp.ToArray();
		return null;
	}

    /// <summary>
    /// Counts keys with the same "mainSN," prefix as GetGameLevels, so the two agree; it returns 0
    /// rather than null when nothing matches.
    /// </summary>
    public static int GetMainLevelSubCounts(int mainSN)
    {
        int retVal = 0;
        foreach (KeyValuePair<string, GameLevel> pair in gameLevel)
        {
            if (pair.Key.StartsWith(mainSN + ","))
                retVal++;
        }
        return retVal;
    }

    public static int MainLevelCount { get { return mainLevel.Count; } }

    /// <summary>
    /// An unknown dbsn returns a placeholder card with name and intro "无" and all numbers 0.
    /// </summary>
    public static Card GetCard(ushort dbsn)
    {
        if (card.ContainsKey(dbsn))
            return card[dbsn];
        return VoidCard;
    }
    /// <summary>
    /// Linear scan that returns the first card whose name matches exactly; with duplicate names,
    /// the result depends on Dictionary enumeration order.
    /// </summary>
    public static Card GetCard(string name)
    {
        foreach (KeyValuePair<ushort,Card> pair in card)
        {
            Card item = pair.Value;
            if (item.name == name)
                return pair.Value;
        }
        return VoidCard;
    }
    /// <summary>
    /// Returns an empty array, not null, when no card has the clan.
    /// </summary>
    public static Card[] GetCards(byte clan)
    {
        List<Card> list = new List<Card>();
        foreach (KeyValuePair<ushort,Card> pair in card)
        {
            if (pair.Value.clan == clan)
                list.Add(pair.Value);
        }
        return list.ToArray();
    }
    public static Card[] GetCards()
    {
        // Snapshot of all cards; Card is a struct, so edits to the returned elements do not reach
        // the table.
        Card[] values = new Card[card.Values.Count];
        card.Values.CopyTo(values, 0);
        return values;
    }

    /// <summary>
    /// The ushort argument widens to the uint key of the skill table.
    /// </summary>
    public static Skill GetSkill(ushort skillSN)
    {
        if (skill.ContainsKey(skillSN))
            return skill[skillSN];
        return VoidSkill;
    }

    /// <summary>
    /// Puts the absolute value in place of the P1 placeholder in the skill name, so -30 and 30
    /// render the same; unknown skills give "无技能".
    /// </summary>
    public static string GetSkillString(ushort skillSN, int value)
    {
        if (skill.ContainsKey(skillSN))
            return skill[skillSN].name.Replace("P1", Mathf.Abs(value).ToString());
        return "无技能";
    }

    /// <summary>
    /// Returns the highest threshold index that |value| reaches: with thresholds 0, 10, 20, 40, 80
    /// and value -25, the scan from index 4 down first succeeds at index 2. skillSN 0, unknown
    /// skills and values below every threshold return 0.
    /// </summary>
    public static int GetSkillRare(ushort skillSN, int value)
    {
        if (!skill.ContainsKey(skillSN) || skillSN == 0)
            return 0;
        int val = Math.Abs(value);

        for (int i = skill[skillSN].threshold.Length - 1; i >= 0; i--)
        {
            if (val >= skill[skillSN].threshold[i])
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Maps the rarity from GetSkillRare through GetRareColor.
    /// </summary>
    public static Color GetSkillColor(ushort skillSN, int value)
    {
        return GetRareColor(GetSkillRare(skillSN, value));
    }
    public static Clan GetClan(byte sn)
    {
        if (clan.ContainsKey(sn))
            return clan[sn];
        return VoidClan;
    }
    /// <summary>
    /// Linear scan by exact name; the first match in enumeration order wins, otherwise the
    /// placeholder is returned.
    /// </summary>
    public static Clan GetClan(string name)
    {
        foreach (KeyValuePair<byte,Clan> pair in clan)
        {
            Clan item = pair.Value;
            if (item.name == name)
                return pair.Value;
        }
        return VoidClan;
    }
    public static string GetClanSkill(byte sn)
    {
        if (clan.ContainsKey(sn))
            return clan[sn].skill;
        return "未知";
    }
    public static Treasure GetTreasure(int sn)
    {
        if (treasure.ContainsKey(sn))
            return treasure[sn];
        return VoidTreasure;
    }

    /// <summary>
    /// Snapshot array of every treasure; an empty table gives an empty array.
    /// </summary>
    public static Treasure[] GetTreasure()
    {
        Treasure[] values = new Treasure[treasure.Values.Count];
        treasure.Values.CopyTo(values, 0);
        return values;
    }

    public static Props GetProps(int sn)
    {
        if (props.ContainsKey(sn))
            return props[sn];
        return VoidProps;
    }


    public static Props[] GetProps()
    {
        Props[] values = new Props[props.Values.Count];
        props.Values.CopyTo(values, 0);
        return values;
    }

    public static ScoreProps GetScoreProps(int sn)
    {
        if (scoreProps.ContainsKey(sn))
            return scoreProps[sn];
        return VoidScoreProps;
    }

    public static ScoreProps[] GetScoreProps()
    {
        ScoreProps[] values = new ScoreProps[scoreProps.Values.Count];
        scoreProps.Values.CopyTo(values, 0);
        return values;
    }
    public static Spree GetSpree(int sn)
    {
        if (spree.ContainsKey(sn))
            return spree[sn];
        return VoidSpree;
    }
    public static Spree[] GetSpree()
    {
        Spree[] values = new Spree[spree.Values.Count];
        spree.Values.CopyTo(values, 0);
        return values;
    }

    public static Liveness[] GetLiveness()
    {
        Liveness[] values = new Liveness[liveness.Values.Count];
        liveness.Values.CopyTo(values, 0);
        return values;
    }
    /// <summary>
    /// An unknown sn returns a default Liveness whose value array is null, unlike the lookups that
    /// return Void placeholders.
    /// </summary>
    public static Liveness GetLiveness(int sn)
    {
        if (liveness.ContainsKey(sn))
            return liveness[sn];
        return new Liveness();
    }

    /// <summary>
    /// Lists the IAP table when SDKComponent.HasIAP is set, otherwise the plain recharge table.
    /// </summary>
    public static Recharge[] GetRecharge()
    {
        if (SDKComponent.HasIAP)
        {
            Recharge[] values = new Recharge[recharge_iap.Values.Count];
            recharge_iap.Values.CopyTo(values, 0);
            return values;
        }
        else
        {
            Recharge[] values = new Recharge[recharge.Values.Count];
            recharge.Values.CopyTo(values, 0);
            return values;
        }
    }
    public static Recharge GetRecharge(int sn)
    {
        // Single lookups use the plain table when any of HasPay, HasYeePay or HasAliPay is set and
        // the IAP table otherwise; an unknown sn returns a zeroed Recharge.
        if (SDKComponent.HasPay || SDKComponent.HasYeePay || SDKComponent.HasAliPay)
        {
            if (recharge.ContainsKey(sn))
                return recharge[sn];
        }
        else
        {
            if (recharge_iap.ContainsKey(sn))
                return recharge_iap[sn];
        }
        return new Recharge();
    }
    /// <summary>
    /// 获取帮助大纲
    /// </summary>
    /// <param name="sn">大纲编号</param>
    /// <returns></returns>
    public static HelpOutline GetHelpOutline(int sn)
    {
        if (mHelpOutline.ContainsKey(sn))
            return mHelpOutline[sn];

        return VoidHelpOutline;
    }
    /// <summary>
    /// 获取帮助大纲列表
    /// </summary>
    /// <returns></returns>
    public static HelpOutline[] GetHelpOutlines()
    {
		List<HelpOutline> temp = new List<HelpOutline>();
		foreach (HelpOutline data in mHelpOutline.Values) {
			temp.Add(data);
		}
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }
    /// <summary>
    /// 获取帮助节点
    /// </summary>
    /// <param name="outlineSN">大纲编号</param>
    /// <param name="nodeSN">节点编号</param>
    /// <returns></returns>
    public static HelpNode GetHelpNode(int outlineSN, int nodeSN)
    {
        // The key must match the gl text of helplv2.xml, e.g. outline 1 and node 4 look up "1,4".
        string key = outlineSN + "," + nodeSN;
        if (mHelpNode.ContainsKey(key))
            return mHelpNode[key];

        return VoidHelpNode;
    }
    /// <summary>
    /// 获取帮助节点列表
    /// </summary>
    /// <param name="outlineSN">大纲编号</param>
    /// <returns></returns>
    public static HelpNode[] GetHelpNodes(int outlineSN)
    {
		List<HelpNode> temp = new List<HelpNode> ();
		foreach (KeyValuePair<string,HelpNode> pair in mHelpNode) {
			// The comma in the prefix keeps outline 1 from matching nodes of outline 10 and above.
			if (pair.Key.StartsWith(outlineSN + ","))
				temp.Add(pair.Value);
		}
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }
    /// <summary>
    /// 获取指引大纲
    /// </summary>
    /// <param name="sn">大纲编号</param>
    /// <returns></returns>
    public static TutorialOutline GetTutorialOutline(int sn)
    {
        if (mTutorialOutline.ContainsKey(sn))
            return mTutorialOutline[sn];

        return VoidTutorialOutline;
    }
    /// <summary>
    /// 获取指引大纲列表
    /// </summary>
    /// <returns></returns>
    public static TutorialOutline[] GetTutorialOutlines()
    {
		List<TutorialOutline> temp = new List<TutorialOutline>();
		foreach (TutorialOutline data in mTutorialOutline.Values) {
			temp.Add(data);
		}
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }
    /// <summary>
    /// 获取指引节点
    /// </summary>
    /// <param name="outlineSN">大纲编号</param>
    /// <param name="nodeSN">节点编号</param>
    /// <returns></returns>
    public static TutorialNode GetTutorialNode(int outlineSN, int nodeSN)
    {
        // The key must match the gl text of tutoriallv2.xml in "outline,node" form.
        string key = outlineSN + "," + nodeSN;
        if (mTutorialNode.ContainsKey(key))
            return mTutorialNode[key];

        return VoidTutorialNode;
    }
    /// <summary>
    /// 获取指引节点列表
    /// </summary>
    /// <param name="outlineSN">大纲编号</param>
    /// <returns></returns>
    public static TutorialNode[] GetTutorialNodes(int outlineSN)
    {
		List<TutorialNode> temp = new List<TutorialNode>();
		foreach (KeyValuePair<string,TutorialNode> pair in mTutorialNode) {
			if (pair.Key.StartsWith(outlineSN + ","))
				temp.Add(pair.Value);
		}
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }

    public static Babel[] GetBabels()
    {
        Babel[] values = new Babel[mBabel.Values.Count];
        mBabel.Values.CopyTo(values, 0);
        return values;
    }

    public static Babel GetBabel(int sn)
    {
        if (mBabel.ContainsKey(sn))
            return mBabel[sn];
        // An unknown sn returns a default Babel with null cards and award.
        return new Babel();
    }
    public static Boss[] GetBosss()
    {
        Boss[] values = new Boss[mBoss.Values.Count];
        mBoss.Values.CopyTo(values, 0);
        return values;
    }

    public static Boss GetBoss(int sn)
    {
        if (mBoss.ContainsKey(sn))
            return mBoss[sn];
        // An unknown sn returns a default Boss with null cards and award.
        return new Boss();
    }
    public static MazeObstacle GetMazeObstacle(int mapSN, int indexSN)
    {
        // The key must match the sn text of secr_cell.xml in "map,index" form.
        string key = mapSN + "," + indexSN;
        if (mMazeObstacle.ContainsKey(key))
            return mMazeObstacle[key];

        return VoidMazeObstacle;
    }
    public static MazeObstacle[] GetMazeObstacles(int mapSN)
    {
        List<MazeObstacle> temp = new List<MazeObstacle>();
        foreach (KeyValuePair<string,MazeObstacle> pair in mMazeObstacle)
        {
            if (pair.Key.StartsWith(mapSN + ","))
                temp.Add(pair.Value);
        }
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }
    public static MazeNpc GetMazeNpc(int mapSN, int indexSN)
    {
        string key = mapSN + "," + indexSN;
        // The key must match the gl text of secr_guard.xml; unknown keys return a placeholder with
        // null cards.
        if (mMazeNpc.ContainsKey(key))
            return mMazeNpc[key];

        return VoidMazeNpc;
    }
    public static MazeNpc[] GetMazeNpcs(int mapSN)
    {
        List<MazeNpc> temp = new List<MazeNpc>();
        foreach (KeyValuePair<string, MazeNpc> pair in mMazeNpc)
        {
            if (pair.Key.StartsWith(mapSN + ","))
                temp.Add(pair.Value);
        }
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }
	/// <summary>
	/// 获取老虎机倍数
	/// </summary>
	/// <returns>The gambles.</returns>
	/// <param name="sn">Sn.</param>
	public static Gamble[] GetGambles(int sn)
	{
		List<Gamble> temp = new List<Gamble>();
		foreach (KeyValuePair<string,Gamble> pair in mGamble)
		{
			// Groups slot.xml rows by the number before the first comma of their sn; returns null
			// when none match.
			if (pair.Key.StartsWith(sn + ","))
				temp.Add(pair.Value);
		}
		if (temp.Count > 0)
			return temp.ToArray();
		return null;
	}
    /// <summary>
    /// Order follows Dictionary enumeration, not lv; returns null when the table is empty.
    /// </summary>
    public static LevelReward[] GetLevelRewards()
    {
        List<LevelReward> temp = new List<LevelReward>();
        foreach (LevelReward data in mLevelReward.Values)
        {
            temp.Add(data);
        }
        if (temp.Count > 0)
            return temp.ToArray();
        return null;
    }

    public static LevelReward GetLevelReward(int lv)
	{
        if (mLevelReward.ContainsKey(lv))
            return mLevelReward[lv];

        return VoidLevelReward;
	}

    #endregion

    #region 设置与语言
    /// <summary>
    /// Language 0 means the keys are themselves the displayed text; otherwise the loaded
    /// translation is used, falling back to the key when it is missing.
    /// </summary>
    public static string GetLanguage(string key)
    {
        if (Access.language == 0)
            return key;

        string value;
        if (Language.TryGetValue(key, out value))
            return value;
        
        return key;
    }
    /// <summary>
    /// Fills the Access settings from PlayerPrefs, with each second argument as the default for a
    /// missing key, so a first launch has music and effects on and mute off. A MusicPlayer must be
    /// present in the scene, because the FindObjectOfType result is used without a null check.
    /// </summary>
    public static void LoadAppParams()
    {
        Access.qualityLevel = PlayerPrefs.GetInt("Rendering Quality Level", 0);	
		Access.mute = Convert.ToBoolean(PlayerPrefs.GetInt("Mute", 0));
        Access.music = Convert.ToBoolean(PlayerPrefs.GetInt("Music", 1));
		Access.effect = Convert.ToBoolean(PlayerPrefs.GetInt("Effect", 1));
        Access.language = PlayerPrefs.GetInt("Language", 0);
        Access.useBackground = Convert.ToBoolean(PlayerPrefs.GetInt("Use Game Background", 1));
        Access.useShake = Convert.ToBoolean(PlayerPrefs.GetInt("Use Moblie Shake", 1));
        Access.account = PlayerPrefs.GetString("Account", string.Empty);
        Access.password = PlayerPrefs.GetString("Password", string.Empty);
        // The stored address replaces the default only when the key is present; SaveAppParams does
        // not write this key.
        ServerAddress = PlayerPrefs.GetString("Server Address", ServerAddress);
		
        // The engine quality is set to level 0 here, whatever qualityLevel was read above.
        QualitySettings.SetQualityLevel(0);
		// -1 leaves the frame rate at the platform default.
		Application.targetFrameRate = -1;
		
		(MonoBehaviour.FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).HasMusic = Access.music;

        // -1 is SleepTimeout.NeverSleep, which keeps the screen on while the game runs.
        Screen.sleepTimeout = -1;
    }
    /// <summary>
    /// Mirrors LoadAppParams for the same keys except Server Address, storing booleans as 0 or 1.
    /// </summary>
    public static void SaveAppParams()
    {
        PlayerPrefs.SetInt("Rendering Quality Level", Access.qualityLevel);
        PlayerPrefs.SetInt("Music", Convert.ToInt32(Access.music));
		PlayerPrefs.SetInt ("Mute", Convert.ToInt32 (Access.mute));
		PlayerPrefs.SetInt ("Effect", Convert.ToInt32 (Access.effect));
        PlayerPrefs.SetInt("Language", Access.language);
        PlayerPrefs.SetInt("Use Game Background", Convert.ToInt32(Access.useBackground));
        PlayerPrefs.SetInt("Use Moblie Shake", Convert.ToInt32(Access.useShake));
        PlayerPrefs.SetString("Account", Access.account);
        PlayerPrefs.SetString("Password", Access.password);
    }

	/// <summary>
	/// Does nothing for language 0; a missing Language asset resets Access.language to 0, so
	/// GetLanguage then returns keys unchanged.
	/// </summary>
	public static void LoadLanguage()
	{
		if (Access.language == 0)
			return;
		TextAsset asset = Resources.Load("Language/Language", typeof(TextAsset)) as TextAsset;
		if (asset == null || asset.bytes == null)
		{
			Access.language = 0;
			Debug.LogWarning("Language load failed,will use default!");
			return;
		}
		
		ByteReader reader = new ByteReader(asset.bytes);
		char[] split = new char[] { '\t' };
		while (reader.canRead)
		{
			string line = reader.ReadLine();
			if (string.IsNullOrEmpty(line))
				continue;
			
			// Only lines whose first tab-separated field is "Text" are used; RemoveEmptyEntries
			// drops blank cells, so one blank cell moves every later column one place left.
			string[] datas = line.Split(split, StringSplitOptions.RemoveEmptyEntries);
			if (datas[0] != "Text")
				continue;
			
			string text = datas[1];
			if (string.IsNullOrEmpty(text))
				continue;
			
			// texts is the part of the line after the first tab: texts[0] is the key and
			// texts[Access.language] the translation. A line of Text, Hello, Bonjour, Hola
			// separated by tabs maps Hello to Hola for language 2, and lines with too few columns
			// are skipped.
			string[] texts = line.Substring(line.IndexOf('\t') + 1).Split(split, StringSplitOptions.RemoveEmptyEntries);
			if (texts.Length <= Access.language)
				continue;
			
			// A later line with the same key replaces the earlier translation.
			if (Language.ContainsKey(texts[0]))
				Language.Remove(texts[0]);
			Language.Add(texts[0], texts[Access.language]);
		}
	}

    /// <summary>
    /// Writes tex into the sprite's outer rectangle on its atlas texture, which must be a
    /// Texture2D.
    /// </summary>
    public static void WriteTexture(UISprite sprite, Texture2D tex, bool apply = false)
    {
        Texture2D mainTex = sprite.mainTexture as Texture2D;
        Rect rect = sprite.sprite.outer;
        WriteTexture(mainTex, rect, tex, apply);
    }

    public static void WriteTexture(Texture2D mainTex, Rect rect, Texture2D tex, bool apply = false)
    {
        // The rect's y counts from the top while Texture2D rows start at the bottom, so y is
        // flipped: with height 512, y 10 and rect height 64, the write starts at row 438.
        rect.y = mainTex.height - rect.y - rect.height;
        // A rect whose origin falls outside the texture is ignored; one that overhangs the right
        // or top edge is cropped to fit.
        if (mainTex == null || rect.x < 0 || rect.x >= mainTex.width || rect.y < 0 || rect.y >= mainTex.height)
            return;

        if (mainTex.width < rect.x + rect.width)
            rect.width = mainTex.width - rect.x;
        if (mainTex.height < rect.y + rect.height)
            rect.height = mainTex.height - rect.y;

        // A null tex clears the region to transparent black and returns before the apply step, so
        // the caller must call Apply for that change to upload.
        if (tex == null)
        {
            int max = (int)rect.width * (int)rect.height;
            Color[] clearPixel = new Color[max];
            for (int i = 0; i < max; i++)
                clearPixel[i] = new Color(0, 0, 0, 0);
            mainTex.SetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height, clearPixel);
            return;
        }
        else
        {
            // SetPixels needs exactly width × height colors, so a differently sized tex goes
            // through TextureScale.Bilinear first; the copy then reads tex.GetPixels(), relying on
            // that call to resize tex itself.
            if ((int)rect.width != tex.width || (int)rect.height != tex.height)
                TextureScale.Bilinear(tex, (int)rect.width, (int)rect.height);
            mainTex.SetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height, tex.GetPixels());
        }

        // Apply is optional, so several writes can share a single upload.
        if (apply)
            mainTex.Apply();
    }
    #endregion

    #region 加载图片
    public static Texture2D LoadTexture(string path)
    {
        return Resources.Load(path) as Texture2D;
    }

	/// <summary>
	/// Builds an avatar texture from a 72×72 avatar, optionally with the VIP badge blended in,
	/// returned alone or inside the 76×76 avatar_bg frame. Unknown icon numbers fall back to
	/// avatar_0, and the pixel math assumes these exact sizes and readable textures.
	/// </summary>
	public static Texture2D LoadUserIcon(int iconSN, int vip, bool hasBg = true, bool apply = false)
    {
        Texture2D icon = Resources.Load("Avatar/avatar_" + iconSN) as Texture2D;
        if (icon == null)
			icon = Resources.Load("Avatar/avatar_0") as Texture2D;

        string name = icon.name;
        if (vip <= 0 && !hasBg)
        {
            // With no badge and no frame, the loaded asset is copied with Instantiate so the
            // original can be unloaded and the caller owns the copy.
            Texture2D result = GameObject.Instantiate(icon) as Texture2D;
            Resources.UnloadAsset(icon);
            return result;
        }
        
        Color[] avatar = icon.GetPixels();
        Resources.UnloadAsset(icon);

        if (vip > 0)
        {
            Texture2D viptex = Resources.Load("Avatar/vip_icon_" + vip) as Texture2D;
            if (viptex != null)
            {
				Color[] vipavatar = viptex.GetPixels();
                Resources.UnloadAsset(viptex);
                
				// The 38×13 badge is blended onto avatar rows 1 to 13 and columns 34 to 71: for y
				// 0 and x 0 the index is 1 × 72 + 34 = 106.
				for (int y = 0; y < 13; y++)
                {
                    for (int x = 0; x < 38; x++)
                    {
						int index = (y + 1) * 72 + x + 34;
                        Color back = avatar[index];
                        Color fg = vipavatar[y * 38 + x];
						// Over blend with the badge's alpha, back + (fg - back) × fg.a: alpha 1
						// shows the badge, alpha 0 leaves the avatar.
						avatar[index] = new Color((fg.r - back.r) * fg.a + back.r, (fg.g - back.g) * fg.a + back.g, (fg.b - back.b) * fg.a + back.b, (fg.a - back.a) * fg.a + back.a);
                    }
                }
            }

			// A VIP icon without the frame returns the 72×72 composite here; only hasBg goes on to
			// the frame step.
			if (!hasBg) {
				Texture2D hicon = new Texture2D(72, 72, TextureFormat.RGBA32, false);
				hicon.name = name;
				hicon.SetPixels(avatar);
				if (apply)
					hicon.Apply();
				return hicon;
			}
        }

        Texture2D bgTexture = Resources.Load("Avatar/avatar_bg") as Texture2D;
        Color[] bg = bgTexture.GetPixels();
        Resources.UnloadAsset(bgTexture);
        //贴图大小
        for (int j = 0; j < 76; j++)
        {
            for (int i = 0; i < 76; i++)
            {
                // Only the inner 72×72 area, 2 pixels in from each edge, is touched; the border
                // keeps the background pixels.
                if (!(j < 2 || j > 73 || i < 2 || i > 73))
                {
                    int index = j * 76 + i;
                    Color fg = avatar[(j - 2) * 72 + i - 2];
                    Color bgc = bg[index];
                    // Here the frame is blended over the avatar with the frame's alpha, so opaque
                    // frame pixels hide the avatar and transparent ones show it; j 2, i 2 maps
                    // frame index 154 onto avatar pixel 0.
                    bg[index] = new Color((bgc.r - fg.r) * bgc.a + fg.r, (bgc.g - fg.g) * bgc.a + fg.g, (bgc.b - fg.b) * bgc.a + fg.b, (bgc.a - fg.a) * bgc.a + fg.a);
                }
            }
        }

        Texture2D texture = new Texture2D(76, 76, TextureFormat.RGBA32, false);
        texture.name = name;
        texture.SetPixels(bg);
        if (apply)
            texture.Apply();
        return texture;
    }
    /// <summary>
    /// Prefers a downloaded JPEG under persistentDataPath/assets/role, then the bundled role/a_
    /// resource, then role/default.
    /// </summary>
    public static Texture2D LoadRole(ushort cardDBSN)
    {
        byte[] file = FileHelper.ReadFile(Application.persistentDataPath + "/assets/role/a_" + cardDBSN+".jpg");
        if (file != null)
        {
            // LoadImage replaces the 1×1 placeholder with the decoded image's size.
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            if (tex.LoadImage(file)) 
                return tex;
        }

        return Resources.Load("role/a_" + cardDBSN) as Texture2D 
            ?? Resources.Load("role/default") as Texture2D;
    }

    public static Texture2D LoadRareRole(int rare)
    {
        return Resources.Load("role/r_" + rare) as Texture2D
            ?? Resources.Load("role/default_b") as Texture2D;
    }
    public static Texture2D LoadRoleLite(ushort cardDBSN, bool frame = true, bool apply = false)
    {
        // frame false passes rarity -1, which skips the frame; otherwise the card's rare picks the
        // frame texture.
        return LoadRoleLite(cardDBSN, frame ? GetCard(cardDBSN).rare : -1, apply);
    }
    public static Texture2D LoadRoleLite(ushort cardDBSN, int rare, bool apply = false)
    {
        Texture2D fg = new Texture2D(1, 1, TextureFormat.RGB24, false);
        byte[] file = FileHelper.ReadFile(Application.persistentDataPath + "/assets/role/b_"+cardDBSN+".jpg");
        if (file == null || !fg.LoadImage(file))
        {
            Texture2D temp = Resources.Load("role/b_" + cardDBSN) as Texture2D
                ?? Resources.Load("role/default_b") as Texture2D;
            GameObject.Destroy(fg);
            // The bundled asset is copied, so fg is always an owned texture that the later Destroy
            // call may free; the original is then unloaded.
            fg = GameObject.Instantiate(temp) as Texture2D;
            Resources.UnloadAsset(temp);
        }
		
        // A negative rare returns the bare portrait.
        if (rare < 0)
            return fg;
        
        Texture2D bg = Resources.Load("role/card_frame_lite_" + rare) as Texture2D;
        // With no frame for this rarity, the portrait is returned as it is.
        if (bg == null)
        {
            return fg;
        }
        Color[] fgBuf = fg.GetPixels();
        GameObject.Destroy(fg);
        Color[] bgBuf = bg.GetPixels();
        Resources.UnloadAsset(bg);
        
        //贴图大小
        for (int j = 0; j < 68; j++)
        {
            for (int i = 0; i < 68; i++)
            {
                // The 64×64 portrait sits 2 pixels inside the 68×68 frame, and the frame's alpha
                // decides how much portrait shows; j 2, i 2 reads fgBuf[0].
                if (!(j < 2 || j > 65 || i < 2 || i > 65))
                {
                    int index = j * 68 + i;
                    Color f = fgBuf[(j - 2) * 64 + i - 2];
                    Color b = bgBuf[index];
                    bgBuf[index] = new Color((b.r - f.r) * b.a + f.r, (b.g - f.g) * b.a + f.g, (b.b - f.b) * b.a + f.b, (b.a - f.a) * b.a + f.a);
                }
            }
        }
        // Clamp wrap mode keeps sampling at the edges from wrapping to the opposite side; the
        // other composited icons use the same settings.
        Texture2D texture = new Texture2D(68, 68, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.SetPixels(bgBuf);
        if (apply)
            texture.Apply();
        return texture;
    }
    /// <summary>
    /// Composites the 43-wide small treasure icon inside a 50×50 rarity frame chosen by
    /// attribute[0]; if either texture is missing, the icon is returned alone, possibly null.
    /// </summary>
    public static Texture2D LoadTreasureLiteWithRareFrame(int sn, bool apply = false)
    {
        Texture2D bg = LoadTreasure(sn, "s");
        int rare = GetTreasure(sn).attribute[0];

        Texture2D fg = Resources.Load("Treasure/spall_frame_" + rare) as Texture2D;
        if (fg == null || bg == null)
        {
            return bg;
        }
        Color[] bgBuf = bg.GetPixels();
        Color[] fgBuf = fg.GetPixels();
        Resources.UnloadAsset(bg);
        Resources.UnloadAsset(fg);

        //贴图大小
        for (int j = 0; j < 50; j++)
        {
            for (int i = 0; i < 50; i++)
            {
                // The inner area runs from 4 to 45, 42 pixels each way, so source rows and columns
                // 0 to 41 of the 43-wide icon are used.
                if (!(j < 4 || j > 45 || i < 4 || i > 45))
                {
                    int index = j * 50 + i;
                    Color f = bgBuf[(j - 4) * 43 + i - 4];
                    Color b = fgBuf[index];
                    fgBuf[index] = new Color((b.r - f.r) * b.a + f.r, (b.g - f.g) * b.a + f.g, (b.b - f.b) * b.a + f.b, (b.a - f.a) * b.a + f.a);
                }
            }
        }
        Texture2D texture = new Texture2D(50, 50, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.SetPixels(fgBuf);
        if (apply)
            texture.Apply();

        return texture;
    }

    /// <summary>
    /// Same compositing with the single treasure_frame at 45×45 and a 1-pixel border, which fits
    /// the 43×43 icon exactly: j 1 to 43 reads source rows 0 to 42.
    /// </summary>
    public static Texture2D LoadTreasureLiteWithFrame(int sn, bool needFrame = true, bool apply = false)
    {
        Texture2D bg = LoadTreasure(sn, "s");

        Texture2D fg = Resources.Load("Treasure/treasure_frame") as Texture2D;
        // needFrame false returns the Resources asset itself rather than a copy.
        if (!needFrame || fg == null || bg == null)
        {
            return bg;
        }
        Color[] bgBuf = bg.GetPixels();
        Color[] fgBuf = fg.GetPixels();
        Resources.UnloadAsset(bg);
        Resources.UnloadAsset(fg);

        //贴图大小
        for (int j = 0; j < 45; j++)
        {
            for (int i = 0; i < 45; i++)
            {
                if (!(j < 1 || j > 43 || i < 1 || i > 43))
                {
                    int index = j * 45 + i;
                    Color f = bgBuf[(j - 1) * 43 + i - 1];
                    Color b = fgBuf[index];
                    fgBuf[index] = new Color((b.r - f.r) * b.a + f.r, (b.g - f.g) * b.a + f.g, (b.b - f.b) * b.a + f.b, (b.a - f.a) * b.a + f.a);
                }
            }
        }
        Texture2D texture = new Texture2D(45, 45, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.SetPixels(fgBuf);
        if (apply)
            texture.Apply();

        return texture;
    }
    /// <summary>
    /// An empty size yields a name ending in an underscore: sn 12 gives Treasure/treasure_12_,
    /// while size "s" gives Treasure/treasure_12_s.
    /// </summary>
    public static Texture2D LoadTreasure(int sn, string size = "")
    {
        return Resources.Load("Treasure/treasure_" + sn + "_" + size) as Texture2D;
    }

    public static Texture2D LoadTreasureSpall(int sn, int spall)
    {
        return Resources.Load("Treasure/spall_" + sn + "_" + spall) as Texture2D;
    }
    /// <summary>
    /// The spall image and its rarity frame are both 50×50, so they are blended index for index
    /// with no offset, frame over image.
    /// </summary>
    public static Texture2D LoadTreasureSpallWithFrame(int sn,int spall, bool apply = false)
    {
        Texture2D bg = LoadTreasureSpall(sn, spall);
        int rare = GetTreasure(sn).attribute[0];
        
        Texture2D fg = Resources.Load("Treasure/spall_frame_" + rare) as Texture2D;
        if (fg == null || bg == null)
        {
            return bg;
        }
        Color[] bgBuf = bg.GetPixels();
        Color[] fgBuf = fg.GetPixels();
        Resources.UnloadAsset(bg);
        Resources.UnloadAsset(fg);

        //贴图大小
        for (int j = 0; j < 50; j++)
        {
            for (int i = 0; i < 50; i++)
            {
                int index = j * 50 + i;
                Color f = bgBuf[index];
                Color b = fgBuf[index];
                fgBuf[index] = new Color((b.r - f.r) * b.a + f.r, (b.g - f.g) * b.a + f.g, (b.b - f.b) * b.a + f.b, (b.a - f.a) * b.a + f.a);
            }
        }
        Texture2D texture = new Texture2D(50, 50, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.SetPixels(fgBuf);
        if (apply)
            texture.Apply();

        return texture;
    }

    public static Texture2D LoadProps(int sn)
    {
        return Resources.Load("Props/props_" + sn) as Texture2D;
    }
    /// <summary>
    /// Icon and frame are both 70×70 and blended index for index, frame over icon; if either
    /// texture is missing, the icon is returned, possibly null.
    /// </summary>
    public static Texture2D LoadPropsWithFrame(int sn, bool apply = false)
    {
        Texture2D bg = LoadProps(sn);

        Texture2D fg = Resources.Load("Props/props_frame") as Texture2D;
        if (fg == null || bg == null)
        {
            return bg;
        }
        Color[] bgBuf = bg.GetPixels();
        Color[] fgBuf = fg.GetPixels();
        Resources.UnloadAsset(bg);
        Resources.UnloadAsset(fg);

        //贴图大小
        for (int j = 0; j < 70; j++)
        {
            for (int i = 0; i < 70; i++)
            {
                int index = j * 70 + i;
                Color f = bgBuf[index];
                Color b = fgBuf[index];
                fgBuf[index] = new Color((b.r - f.r) * b.a + f.r, (b.g - f.g) * b.a + f.g, (b.b - f.b) * b.a + f.b, (b.a - f.a) * b.a + f.a);
            }
        }
        Texture2D texture = new Texture2D(70, 70, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Trilinear;
        texture.anisoLevel = 4;
        texture.SetPixels(fgBuf);
        if (apply)
            texture.Apply();

        return texture;
    }


    public static Texture2D LoadSpree(int sn)
    {
        return Resources.Load("Spree/spree_" + sn) as Texture2D;
    }

    /// <summary>
    /// Tries a downloaded file under persistentDataPath/assets/Babel with no extension, then the
    /// bundled award image, then Babel/default.
    /// </summary>
    public static Texture2D LoadBabelAward(int sn)
    {
        Texture2D bg = new Texture2D(1, 1, TextureFormat.RGB24, false);
        byte[] temp = FileHelper.ReadFile(Application.persistentDataPath + "/assets/Babel/award_" + sn);
        if (temp == null || !bg.LoadImage(temp))
        {
            GameObject.Destroy(bg);
            bg = Resources.Load("Babel/award_" + sn) as Texture2D 
            ?? Resources.Load("Babel/default") as Texture2D;
        }
        
        return bg;            
    }
    #endregion

    #region 其他方法
    /// <summary>
    /// Streams the file and, at each element named sn, reads its integer content and then the text
    /// of the element that follows as the value, so every sn must be directly followed by its value
    /// element.
    /// </summary>
    private static void LoadSimpleXml(Dictionary<int,string> dic, string file)
    {
        XmlReader xr = XmlReader.Create("file://" + Application.persistentDataPath + "/xml/" + file);
        while(xr.Read())
		{
            if (xr.Name == "sn")
            {
                int key = xr.ReadElementContentAsInt();
                string value = xr.ReadElementString();
                // Add throws on a repeated key, unlike the remove-then-add loaders.
                dic.Add(key, value);
            }
		}
    }


    /// <summary>
    /// Reversible byte transform done in place on data: moving left to right, each byte is inverted
    /// and the next byte is XORed with that inverted value, so 01 02 becomes FE FC. A one-byte
    /// array is returned unchanged, and null or empty input returns null.
    /// </summary>
    public static byte[] Encrypt(byte[] data)
    {
        if (data == null || data.Length == 0)
            return null;

        for (int i = 1; i < data.Length; i++)
        {
            data[i - 1] = (byte)~data[i - 1];
            data[i] = (byte)(data[i - 1] ^ data[i]);
        }
        return data;
    }

    /// <summary>
    /// Undoes Encrypt by walking right to left: each byte is XORed with the still-encoded byte
    /// before it, and only then is that earlier byte inverted back. For FE FC, index 1 becomes FE ^
    /// FC = 02 and index 0 becomes ~FE = 01; the reverse order matters because each step needs the
    /// previous byte still encoded.
    /// </summary>
    public static byte[] Decrypt(byte[] data)
    {
        if (data == null || data.Length == 0)
            return null;

        for (int i = data.Length - 1; i > 0; i--)
        {
            data[i] = (byte)(data[i - 1] ^ data[i]);
            data[i - 1] = (byte)~data[i - 1];
        }
        return data;
    }
    #endregion

    #region 游戏数据结构
    public struct RandomName
    {
        public string[] firstName;
        public string[] manName;
        public string[] womenName;
    }

    /// <summary>
    /// Converted both ways by ByteConvert, so the field order and the 16-character account size
    /// decide the save file's byte layout; a file that throws while parsing under the current
    /// layout lands in LoadUserData's catch and is replaced.
    /// </summary>
    public struct UserData
    {
        public uint sn;
        [Field(StringSize = 16)]
        public string account;
        public byte fastUser;       //快速注册用户标识
        public byte tutorial;       //玩家指引标识，按位做标记
        public uint tipTime;        //上次提示时间
        public byte soltMachine;    //玩家老虎机标识，按位做标记
        public uint soltMachineTipTime;//上次提示老虎机时间
        public byte soulTip;        //玩家祭魂骨架标识,按位做标记
        public byte novice_chest; //新手宝箱领取标识 1领取 0未领取
    }

    public struct VipData
    {
        public int level;
        public int rmb;
        public int gold;
        public string desc;
    }

    public struct Clan
    {
        public byte sn;
        public string name;
        public string skillCode;
        public int skillValue;
        public string skill;
        public string intro;
    }

    /// <summary>
    /// threshold holds the rarity cut-offs that GetSkillRare scans.
    /// </summary>
    public struct Skill
    {
        public uint sn;
        public string name;
        public string code;
        public int value;
        public int optionValue;
        public int[] threshold;
    }

    public struct GameMainLevel
    {
        public int sn;
        public string name;
        public string plot;
    }

    /// <summary>
    /// sn holds the "main,sub" key text rather than a number.
    /// </summary>
    public struct GameLevel
    {
        public string sn;
        public string name;
        public NpcCard[] cards;
        public string intro;
    }

    public struct Card
    {
        public ushort dbsn;
        public string name;
        public byte clan;
        public int atk;
        public int atkGrow;
        public int dmg;
        public int dmgGrow;
        public byte skillSN;
        public byte rare;
        public int maxStar;
        public int outPrint;
        public int sacExp;
        public string intro;
    }

    /// <summary>
    /// attribute[0] is the rarity used to pick treasure frames.
    /// </summary>
    public struct Treasure
    {
        public int sn;
        public string name;
        public int[] attribute;
        public int[] effect;
        public string intro;
    }
	/// <summary>
	/// 老虎机
	/// </summary>
	public struct Gamble
	{
		public string sn;
		public string name;
		public int vl;
		public string desc;
	}

    /// <summary>
    /// LoadPropsXml never sets count, so entries from the table carry 0 there.
    /// </summary>
    public struct Props
    {
        public int sn;
        public string name;
        public string intro;
        public int[] price;
        public string unit;
        public byte vipLv;
        public byte type;
        public int count;
    }

    public struct ScoreProps
    {
        public int sn;
        public string name;
        public string intro;
        public int score;
        public byte vipLv;
        /// <summary>
        /// 物品作用类型
        /// </summary>
        public string type;
        /// <summary>
        /// 物品指数
        /// </summary>
        public int value;
    }

	public struct Spree
	{
		public int sn;
		public string name;
		public string intro;
		public int price;
        public byte vipLv;
	}

	public struct Liveness
	{
		public int sn;
		public string name;
		/// <summary>
		/// 次数，活跃度，复活
		/// </summary>
		public int[] value;
	}

    public struct Recharge
    {
        public int sn;
        public int rmb;
        public int gold;
        public int handsel;
    }

    public struct HelpOutline
    {
        public int sn;
        public string name;
    }

    public struct HelpNode
    {
        public string sn;
        public string title;
        public string desc;
    }

    public struct TutorialOutline
    {
        public int sn;
        public string name;
    }

    /// <summary>
    /// NPCPos comes from the three pos values when they are present.
    /// </summary>
    public struct TutorialNode
    {
        public string sn;
        public int show;
        public Vector3 NPCPos;
        public string desc;
    }

    public struct Babel
    {
        public int sn;
        public NpcCard[] cards;
        public int[] award;
    }

    /// <summary>
    /// Opposing card parsed from the nine-field lists in level, Babel, Boss and maze rows; it has
    /// no growth or star fields, and level and skillValue are given directly.
    /// </summary>
    public struct NpcCard
    {
        public ushort dbsn;
        public string name;
        public byte clan;
        public int atk;
        public int dmg;
        public byte skillSN;
        public byte rare;
        public int level;
        public int skillValue;
    }

    public struct Boss
    {
        public int sn;
        public NpcCard[] cards;
        public int[] award;
    }

    public struct MazeObstacle
    {
        public string sn;
        public string ObstacleName;
        public string ObstacleDesc;
    }

    /// <summary>
    /// sn holds the "map,index" key text.
    /// </summary>
    public struct MazeNpc
    {
        public string sn;
        public string npcName;
        public NpcCard[] cards;
    }

    public struct LevelReward
    {
        public int lv;
        public string desc;
    }
    #endregion

    #region 游戏数据辅助对象
    /// <summary>
    /// Each placeholder is built fresh on every read, so callers may modify the returned copy;
    /// strings are set to "无" so display code gets non-null text.
    /// </summary>
    private static GameMainLevel VoidGameMainLevel { get { return new GameMainLevel() { name = "无", plot = "无", }; } }
    /// <summary>
    /// cards holds four default NpcCards, so callers that index 0 to 3 do not fail.
    /// </summary>
    private static GameLevel VoidGameLevel { get { return new GameLevel() { sn = "0", name = "无", intro = "无", cards = new NpcCard[4]}; } }
    private static Card VoidCard { get { return new Card() { name = "无", intro = "无" }; } }
    private static Clan VoidClan { get { return new Clan() { name = "无", skill = "无" }; } }
    private static Skill VoidSkill { get { return new Skill() { code = "nil", name = "无技能", threshold = new int[5] }; } }
    /// <summary>
    /// effect has three zeros, while attribute stays null.
    /// </summary>
    private static Treasure VoidTreasure { get { return new Treasure() { name = "无", intro = "nil", effect = new int[3] }; } }
    private static Props VoidProps { get { return new Props() { name = "无" }; } }
    private static ScoreProps VoidScoreProps { get { return new ScoreProps() { name = "无" }; } }
    private static Spree VoidSpree { get { return new Spree() { name = "无" }; } }
    private static HelpOutline VoidHelpOutline { get { return new HelpOutline() { name = "无" }; } }
    private static HelpNode VoidHelpNode { get { return new HelpNode() { sn = "0", title = "无", desc = "无" }; } }
    private static TutorialOutline VoidTutorialOutline { get { return new TutorialOutline() { name = "无" }; } }
    private static TutorialNode VoidTutorialNode { get { return new TutorialNode() { sn = "0", desc = "无" }; } }
    private static MazeObstacle VoidMazeObstacle { get { return new MazeObstacle() { sn = "0", ObstacleName = "无", ObstacleDesc = "无" }; } }
    private static MazeNpc VoidMazeNpc { get { return new MazeNpc() { sn = "0", npcName = "无" }; } }
    private static LevelReward VoidLevelReward { get { return new LevelReward() { lv = 0, desc = "无" }; } }
    #endregion

    #region 视图辅助程序
    /// <summary>
    /// 1-based variant; GetTreasueTypeByIndex uses 0-based numbers for the same three names.
    /// </summary>
    public static string GetTreasueType(int type)
    {
        switch (type)
        {
            case 1: return "法宝";
            case 2: return "魔器";
            case 3: return "仙珍";
        }
        return "未知";
    }

    public static string GetTreasueTypeByIndex(int index)
    {
        switch (index)
        {
            case 0: return "法宝";
            case 1: return "魔器";
            case 2: return "仙珍";
        }
        return "未知";
    }

    /// <summary>
    /// Rarity 0 and any unknown value are white; the other four colors use the same RGB values as
    /// GetRareColorString, e.g. 120, 253, 114 is 78FD72.
    /// </summary>
    public static Color GetRareColor(int rare)
    {
        switch (rare)
        {
            case 0:
            default:
                return Color.white;
            case 1: return new Color(120 / 255f, 253 / 255f, 114 / 255f);
            case 2: return new Color(146 / 255f, 218 / 255f, 225 / 255f);
            case 3: return new Color(230 / 255f, 114 / 255f, 239 / 255f);
            case 4: return new Color(231 / 255f, 142 / 255f, 75 / 255f);
        }
    }

    /// <summary>
    /// Bracketed hex form used as inline color markup in label text; keep it in step with
    /// GetRareColor.
    /// </summary>
    public static string GetRareColorString(int rare)
    {
        switch (rare)
        {
            case 0:
            default:
                return "[FFFFFF]";
            case 1: return "[78FD72]";
            case 2: return "[92DAE1]";
            case 3: return "[E672EF]";
            case 4: return "[E78E4B]";
        }
    }

    public static int ClanCount { get { return clan.Count; } }
    #endregion

    #region 支付相关
    /// <summary>
    /// 当前小时数（1小时 = 36,000,000,000Tick）
    /// </summary>
    public static uint NowHour { get { return (uint)(DateTime.Now.Ticks / 36000000000); } }
    /// <summary>
    /// 获取Unix时间戳
    /// </summary>
    /// <returns></returns>
    public static int GetUnixTimesTamp()
    {
        // The epoch is converted to local time, so subtracting it from the local DateTime.Now
        // gives seconds since the epoch, truncated to int.
        DateTime m_1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        return (int)(DateTime.Now - m_1970).TotalSeconds;
    }

    /// <summary>
    /// 计算校验码
    /// </summary>
    /// <param name="cpsOrder">CPS订单号</param>
    /// <param name="money">金额</param>
    /// <returns></returns>
    public static string GetCheckCode(string cpsOrder, int money)
    {
        // Joins userSN, cpsOrder, money and the current Unix seconds with no separators, so the
        // result changes every second.
        string cut = Access.user.userSN + cpsOrder + string.Empty + money + string.Empty + GetUnixTimesTamp();
        string md5 = MD5Provider.GetMD5(cut, false);
        // The ASCII code of the hash's seventh character, modulo 7, picks a start from 0 to 6, and
        // the 11 characters from there are hashed again: a '6' (code 54) gives start 5 and a slice
        // over characters 5 to 15.
        cut = md5.Substring(System.Text.Encoding.ASCII.GetBytes(md5.Substring(6, 1))[0] % 7, 11);
        return MD5Provider.GetMD5(cut, false);
    }
    #endregion
	#region 指引相关
	/// <summary>
	/// 获取指引NPC（需要针对特效做显示）
	/// </summary>
	/// <param name="name">名称.</param>
	public static Transform GetTutorialNpc(string name = "npc")
	{
		// Creates a new empty GameObject on every call; the caller owns it and must destroy it.
		return new GameObject(name).transform;
	}
	#endregion
}
