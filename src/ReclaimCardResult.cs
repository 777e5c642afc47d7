// JSON reply of up_char_reclaim: the card's sell price.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ReclaimCardResult
{
    public int price;
}
