/*
 * Holds the game's process-wide state in public static fields: user settings, login and account
 * values, and the latest data or result object for each game area, grouped by region. Any code can
 * read or overwrite these fields, so their values are whatever was last assigned. Most reference
 * fields start null. CheckCardFightFLag looks up a card serial in the card group currently held in
 * group.
 */
using System.Collections.Generic;
using UnityEngine;

public class Access
{
    #region UI_UserSetting
    /// <summary>
    /// Starts at 0 until assigned; qualityLevel does the same.
    /// </summary>
    public static int language = 0;
    public static bool fastReg = false;
    public static bool isLogin = false;
    public static string account = string.Empty;
    public static string password = string.Empty;
    public static string nickName = string.Empty;
    public static bool autoUseToken = false;


    public static int qualityLevel = 0;

    /// <summary>
    /// Neither of these flags has an initializer, so both start false.
    /// </summary>
    public static bool useBackground;
    public static bool useShake;
    /// <summary>
    /// 是否自动兑换行动力
    /// </summary>
    public static bool autoBuyToken = false;
    /// <summary>
    /// 是否在闯关死亡后自动复活
    /// </summary>
    public static bool autoRevive = false;
    /// <summary>
    /// 是否看过签到奖励界面
    /// </summary>
    public static bool seeLoginAward = false;

    /// <summary>
    /// 背景音乐
    /// </summary>
    public static bool music = true;
    /// <summary>
    /// 静音
    /// </summary>
    public static bool mute = false;
    /// <summary>
    /// 音效
    /// </summary>
    public static bool effect = false;
    #endregion

    /// <summary>
    /// Created eagerly, like user and playerChat, so these can be read before any assignment
    /// without a null check.
    /// </summary>
    public static S_Error error = new S_Error();
    public static byte[] servers;

    public static int jsonResult = 1;//判断JsonConnect注册状态使用 -1-账号已经存在  1-玩家注册成功  10206-激活码失效  0-玩家未选择
    public static int optionFlag = 0;
    public static UserInfo user = new UserInfo();
    public static TiroCard tiroCard;
    public static UserInfoUpdate userUpdate;
    public static FirstRechargeRewarw firstRecharge;
    public static ColdTime coldTime;
    #region 战斗
    public static BattleData battle;
    public static string reBattleData = string.Empty;
    /// <summary>
    /// Starts at Non, as winRecord does.
    /// </summary>
    public static WinFormStyle battleLost = WinFormStyle.Non;
    public static GetPlayerList playerList;
    #endregion
    #region 关卡
    public static MapRecord levelRecord;
    public static FightBossInfo mFightBossInfo;
    #endregion
    #region 卡片
    public static CardData selectData;
    /// <summary>
    /// Starts at -1, which is below any zero-based index.
    /// </summary>
    public static int groupIndex = -1;
    public static ShopCardList shopCardList;
    public static CardPage cardPage;
    public static CardGroup group;
    public static ReclaimCardResult sellCardResult;
    public static ReSkillCard reSkillResult;
    public static UpgradeCard upCardResult;
    public static StrengthenInfo strengthen;
    public static CardUpStarResult upStar;
    public static CardSacrificeResult sacrifice;
    #endregion
    #region 仓库
    public static TreasureInfo treasureInfo;
    public static TreasureOption treasureOption;
    public static Backpack mBackpack;
    public static UseProps usePropsResult;
    #endregion
    #region 消息
    public static UserMessagePage messages;
    #endregion
    #region 兑换商店
    public static BuyResult buyResult;
    public static ScoreBuyResult scoreBuyResult;
    public static BuyCardResult buyCardResult;
    #endregion
    #region VIP特权
    public static RechargeResult mRechargeResult;
    #endregion
    #region 在线奖励
    public static OnlineReward mOnlineReward;
    #endregion
    #region 活动签到
    public static LivenessData livenessData;
    public static LivenessReward livenessReward;
    #endregion
    /// <summary>
    /// 每日清CD 返回状态
    /// </summary>
    public static ClearCdResult clearCdResult;
    /// <summary>
    /// 扫荡结果
    /// </summary>
    public static PlayResult playResult;
    /// <summary>
    /// 每日签到 返回状态
    /// </summary>
    public static SignResult signResult;
    /// <summary>
    /// 神秘商店 购买刷新 结果
    /// </summary>
    public static GambleResult gambleResult;

    public static WinFormStyle winRecord = WinFormStyle.Non;
    /// <summary>
    /// Starts at 0 and is paired with winRecord.
    /// </summary>
    public static int winRecordValue = 0;

    /// <summary>
    /// Starts as an empty list, so callers can add to it or iterate it before any chat arrives.
    /// </summary>
    public static List<CS_UserChat> playerChat = new List<CS_UserChat>();

    public static bool mShowCardSkill = true;

    /// <summary>
    /// 迷宫地图
    /// </summary>
    public static MazeMap mMazeMap;

    public static MazeGo mMazeGo;

    /// <summary>
    /// 检测卡组内的卡片数据和当前卡片ID
    /// </summary>
    /// <param name="cardSN"></param>
    /// <returns></returns>
    public static bool CheckCardFightFLag(uint cardSN)
    {
        // A serial of 0 returns false before group is touched.
        if (cardSN == 0)
        {
            return false;
        }
        // group itself must already be assigned, because only its cardSN list is checked for null
        // here.
        if (group.cardSN == null)
        {
            return false;
        }
        // Linear scan that stops at the first match. For example, serial 5 against {3, 5} returns
        // true on the second element, and an empty list returns false.
        foreach (var sn in group.cardSN)
        {
            if (sn == cardSN)
            {
                return true;
            }
        }
        return false;
    }
}
