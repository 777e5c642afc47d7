// JSON reply of up_charge_proc2: a recharge.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct RechargeResult
{
    public int glod;
    public int allGlod;
    public int vipLevel;
}
