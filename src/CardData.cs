// JSON reply of up_get_char_info: one card (also built locally).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct CardData
{
    public uint sn;
    public ushort dbsn;
    public int attack;
    public int damage;
    public int level;
    public int starLv;
    public int skillValue;
    public int reserve_0;
    public int reserve_1;
}
