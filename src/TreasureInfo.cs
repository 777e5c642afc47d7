// JSON reply of up_get_player_trea: equipped treasures and owned treasures/pieces.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct TreasureInfo
{
    public int[] equipped;
    public int[][] info;
}
