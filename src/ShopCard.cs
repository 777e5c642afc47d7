// JSON reply part, an element of ShopCardList.cards (dbsn 0 = empty slot).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ShopCard
{
    public ushort dbsn;
    public int attack;
    public int damage;
    public int gold;
}
