// JSON reply of up_shop_char_buy: a card purchase.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BuyCardResult
{
    public uint cardSN;
    public ushort cardDBSN;
    public int attack;
    public int damage;
    public int gold;
    public int copper;
}
