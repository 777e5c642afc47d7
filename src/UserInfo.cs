// JSON reply of up_player_logon / up_player_relogon: the logged-in player (Access.user).
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UserInfo
{
    public uint userSN;
    public ushort serverSN;
    public string account;
    public string key;
    public int userAvatar;
    public uint level;
    public int exp;
    public int life;
    public int gold;
    public int copper;
    public int score;
    public int token;
    public byte vip;
    public int[] equip;
}
