// JSON reply part, an element of GetPlayerList.players.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct PlayerInfo
{
    public uint sn;
    public string nickName;
    public int level;
    public int rank;
    public int logo;
    public int vipLevel;
    public ushort[] cards;
}
