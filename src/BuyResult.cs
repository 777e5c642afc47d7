// JSON reply of up_shop_prop_buy: a prop purchase.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BuyResult
{
    public int goodsNum;
    public int copper;
    public int gold;
}
