// JSON reply of up_get_player_char: a page of up to 16 cards as parallel arrays.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct CardPage
{
    public int count;
    public uint[] cardSN;
    public ushort[] cardDB;
    public int[] attack;
    public int[] damage;
    public int[] cardLv;
    public int[] starLv;
    public int[] skillValue;
}
