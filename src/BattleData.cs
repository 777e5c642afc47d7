// JSON reply of up_player_fight: a whole battle and its rewards.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BattleData
{
    public int result;
    public BattleUserInfo[] userInfo;
    public BattleRound[] round;
    public int copper;
    public int copperEx;
    public int gold;
    public int exp;
    public int expEx;
    public int score;
    public int scoreEx;
    public int level;
    public int levelLife;
    public int levelCopper;
    public int levelPrizeSN;
    public int levelPrizeNum;
    public int prizeTreasure;
    public int prizeSpall;
    public int[] prizeCard;
    public int tokenNum;
}
