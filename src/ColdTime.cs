// JSON reply of up_get_player_cd: cooldowns in seconds, counted down by Client's timer thread.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ColdTime
{
    public int[] coldTime;
    public int[] coldLimit;
    public int onlineColdTIme;
    public int rankTimes;
    public int surplusDialCount;
    public int surplusSlotMachineCount;
}
