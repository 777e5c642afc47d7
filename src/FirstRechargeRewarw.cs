// JSON reply of up_give_firstrmb: the first-recharge reward.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct FirstRechargeRewarw
{
    public int gold;
    public int copper;
    public string desc;
}
