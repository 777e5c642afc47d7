// The project's own RechargeResult, rebuilt from its callers: JSON reply of up_charge_proc2: a recharge (names spelled as the callers spell them).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct RechargeResult
{
    public int glod;
    public int allGlod;
    public int vipLevel;
}
