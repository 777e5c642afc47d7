// JSON reply of up_char_raise: a star raise.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct CardUpStarResult
{
    public int starLv;
    public int atk;
    public int dmg;
    public int copper;
}
