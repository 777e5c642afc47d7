// A server broadcast for the marquee (main 211, sub 0); 520 bytes.
public struct S_ServerMessage
{
    public PacketHead head;
    [Field(StringSize = 512)]
    public string content;
}
