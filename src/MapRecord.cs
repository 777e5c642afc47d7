// JSON reply of up_get_player_glv_star: stars per stage of a chapter.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct MapRecord
{
    public int highLevel;
    public int[] record;
}
