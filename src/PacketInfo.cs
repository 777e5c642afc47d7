// The first 4 bytes of every TCP packet header.
public struct PacketInfo
{
    /// <summary>Total packet size in bytes, header included (StructToBytes with hasPackLength writes it).</summary>
    public ushort length;
    /// <summary>Not read or written by the client; sent as 0.</summary>
    public ushort reserve;
}
