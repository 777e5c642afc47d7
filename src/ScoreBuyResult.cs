// JSON reply of up_score_shop_buy: a card bought with merit.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ScoreBuyResult
{
    public uint sn;
    public ushort dbsn;
    public int attack;
    public int damage;
    public int score;
}
