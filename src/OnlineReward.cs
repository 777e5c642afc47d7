// JSON reply of up_give_online_rw: the online-time reward.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct OnlineReward
{
    public int cd;
    public int gold;
    public int coin;
    public int score;
    public int prop_sn;
    public int prop_val;
}
