// JSON reply part, an element of FightBossInfo.playerInfo.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BossRankPlayer
{
    public string nickName;
    public int score;
}
