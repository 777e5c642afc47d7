// JSON reply of up_give_turn1_rw / up_give_turn2_rw: a dial or slot-machine play.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct PlayResult
{
    public int index;
    public string desc;
    public int copper;
    public int gold;
    public int surplusPlayCount;
    public int[] card;
}
