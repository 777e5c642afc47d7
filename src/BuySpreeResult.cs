// JSON reply of up_shop_bag_buy: a gift pack purchase.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct BuySpreeResult
{
    public int gold;
}
