// JSON reply part, FightBossInfo.bossInfo.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BossInfo
{
    public int bossSN;
    public int boss_cur_life;
    public int boss_all_life;
    public int boss_end_cd;
}
