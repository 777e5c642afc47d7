// JSON reply of up_shop_char_get / up_shop_char_renew: the card shop.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ShopCardList
{
    public int status;
    public ShopCard[] cards;
    public int refreshNum;
    public int coldTime;
    public int copper;
}
