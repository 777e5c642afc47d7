// JSON reply of up_get_player_info: the hall's extra player info (Access.userUpdate).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UserInfoUpdate
{
    public int vipLv;
    public int gold;
    public int copper;
    public int totalGold;
    public int firstRecharge;
    public int attackExp;
    public int damageExp;
    public int lifeExp;
    public int loginTimes;
    public int newMessageNum;
    public int boss;
    public int livenessPrizeNum;
    public int levelReward;
}
