// JSON reply of up_get_boss_info: the world boss and its ranking.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct FightBossInfo
{
    public BossInfo bossInfo;
    public BossRankPlayer[] playerInfo;
    public int me_rank;
    public int me_fight_life;
    public int me_life;
    public int me_fight_cd;
    public int cd_flag;
}
