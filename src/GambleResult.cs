// JSON reply of up_slot_go: the gamble cell and what it holds.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct GambleResult
{
    public int sn;
    public int[] matter;
}
