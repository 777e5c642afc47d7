// JSON reply of up_player_msg: a page of messages.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UserMessagePage
{
    public UserMessage[] messages;
}
