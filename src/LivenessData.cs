// JSON reply of up_get_player_live: activity points and their rewards.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct LivenessData
{
    public int livenessVal;
    public int[] threshold;
    public int[] obtainedReward;
    public int[] itemNum;
}
