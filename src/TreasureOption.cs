// JSON reply of up_player_trea: a merge/equip/unequip result.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct TreasureOption
{
    public int option;
    public int[] equip;
}
