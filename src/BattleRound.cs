// JSON reply part, an element of BattleData.round.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BattleRound
{
    public int[] selfCard;
    public int[] rivalCard;
    public int selfLife;
    public int rivalLife;
}
