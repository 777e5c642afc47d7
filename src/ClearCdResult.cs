// JSON reply of up_player_cd_clear: clearing a cooldown with gold.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ClearCdResult
{
    public int spendGold;
    public int gold;
}
