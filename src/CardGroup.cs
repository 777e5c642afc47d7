// JSON reply of up_player_deck_get: the 4-card deck as parallel arrays.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct CardGroup
{
    public uint[] cardSN;
    public ushort[] cardDB;
    public int[] attack;
    public int[] damage;
    public int[] cardLv;
    public int[] starLv;
    public ushort[] skillValue;
}
