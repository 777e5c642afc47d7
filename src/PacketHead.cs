// The 8-byte header that starts every TCP packet.
public struct PacketHead
{
    public PacketInfo info;
    public PacketCommand command;
}
