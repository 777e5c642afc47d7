// JSON reply part, an element of BattleData.userInfo ([0] self, [1] rival).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BattleUserInfo
{
    public string userName;
    public int life;
    public int[][] cards;
    public int[] treasure;
    public int[] soul;
}
