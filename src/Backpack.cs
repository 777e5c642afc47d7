// JSON reply of up_get_player_props: prop counts in props.xml order.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct Backpack
{
    public int[] count;
}
