// A chat packet (main 212), the same layout both ways; 308 bytes.
public struct CS_UserChat
{
    public PacketHead head;
    public ushort serverSN;
    public uint targetSN;
    public ushort guildSN;
    public uint senderSN;
    [Field(StringSize = 32)]
    public string senderName;
    [Field(StringSize = 256)]
    public string content;
}
