// The project's own PacketHead, rebuilt from its callers: the 8-byte header that starts every TCP packet.
public struct PacketHead
{
    public PacketInfo info;
    public PacketCommand command;
}
