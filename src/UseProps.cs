// JSON reply of up_player_props_use2: using a prop.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UseProps
{
    public int value;
    public string content;
}
