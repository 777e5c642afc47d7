// JSON reply of up_give_live_rw: an activity reward.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct LivenessReward
{
    public int gold;
    public int copper;
    public int score;
    public int prop_sn;
    public int prop_val;
}
