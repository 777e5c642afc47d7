// JSON reply of up_char_tyro_select: the starter cards.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct TiroCard
{
    public ushort[] cardDB;
    public int[] attack;
    public int[] damage;
}
