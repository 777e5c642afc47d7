// JSON reply of up_get_player_rank / up_get_player_lst: a page of players.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct GetPlayerList
{
    public PlayerInfo[] players;
    public int reserve;
}
