// An error packet (sub 110) outside the JSON mains, and the client's current error; 649 bytes.
public struct S_Error
{
    public PacketHead head;
    public byte errCode;
    [Field(StringSize = 640)]
    public string content;
}
