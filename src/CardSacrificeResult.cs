// JSON reply of up_char_sacrifice: nothing of the reply is read.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct CardSacrificeResult
{
}
