// A stored-procedure request as ByteConvert.JsonToBytes sends it (header, 0, name length, parameter length, name + parameters).
public struct SC_JSONStruct
{
    public PacketHead head;
    public uint value;
    /// <summary>GB2312 byte count of the procedure name at the start of data.</summary>
    public ushort funcLen;
    /// <summary>GB2312 byte count of the parameter string that follows the name.</summary>
    public ushort paraLen;
    /// <summary>Procedure name and parameters, no separator; StringSize 0 sends exactly their bytes.</summary>
    [Field(StringSize = 0)]
    public string data;
}
