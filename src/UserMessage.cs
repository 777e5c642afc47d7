// Part of a JSON reply, an element of UserMessagePage.messages.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UserMessage
{
    public int sn;
    public string senderName;
    public int senderLogo;
    public int senderLv;
    public int senderVipLv;
    public string content;
    public string sendTime;
    public int isNew;
}
