// JSON reply of up_player_reg: the new account's server and name.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct Register
{
    public ushort serverSN;
    public string account;
}
