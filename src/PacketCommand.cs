// The command half of the TCP packet header (bytes 4-7).
public struct PacketCommand
{
    public ushort main;
    /// <summary>110 marks an error packet.</summary>
    public ushort sub;
}
