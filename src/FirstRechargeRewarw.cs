// The project's own FirstRechargeRewarw, rebuilt from its callers: JSON reply of up_give_firstrmb: the first-recharge reward (name spelled as the callers spell it).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct FirstRechargeRewarw
{
    public int gold;
    public int copper;
    public string desc;
}
