// JSON reply part, an element of SignResult.signReward.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct SignReward
{
    public int type;
    public int count;
}
