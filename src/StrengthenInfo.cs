// JSON reply of up_get_option: the current strengthening odds.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct StrengthenInfo
{
    public int successRate;
    public int trend;
}
