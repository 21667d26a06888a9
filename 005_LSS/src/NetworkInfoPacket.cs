/*
 * Fixed binary record with a sequential, byte-packed layout and hand-written conversion to and
 * from a 33-byte array. BitConverter is used, so multi-byte fields follow the host machine's byte
 * order.
 */
using System;
using System.Runtime.InteropServices;

// Fixed 33 byte packet layout.
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct NetworkInfoPacket
{
    #region Fields
    public ushort Type;
    public uint Serial;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public byte[] Payload;
    public uint Timestamp;
    public ushort Flags;
    public ushort Channel;
    public byte Status;
    #endregion // Fields

    #region Constructor
    public NetworkInfoPacket()
    {
        Type = 0;
        Serial = 0;
        Payload = new byte[18];
        Timestamp = 0;
        Flags = 0;
        Channel = 0;
        Status = 0;
    }
    #endregion // Constructor

    #region Methods
    /// <summary>
    /// Byte offsets: Type 0-1, Serial 2-5, Payload 6-23, Timestamp 24-27, Flags 28-29, Channel
    /// 30-31, Status 32. Payload must hold at least 18 bytes or Array.Copy throws.
    /// </summary>
    public byte[] ToBytes()
    {
        byte[] result = new byte[33];

        Array.Copy(BitConverter.GetBytes(Type), 0, result, 0, 2);
        Array.Copy(BitConverter.GetBytes(Serial), 0, result, 2, 4);
        Array.Copy(Payload, 0, result, 6, 18);
        Array.Copy(BitConverter.GetBytes(Timestamp), 0, result, 24, 4);
        Array.Copy(BitConverter.GetBytes(Flags), 0, result, 28, 2);
        Array.Copy(BitConverter.GetBytes(Channel), 0, result, 30, 2);
        result[32] = Status;

        return result;
    }
    /// <summary>
    /// data must be at least 33 bytes long, or BitConverter or Array.Copy throws; any extra bytes
    /// are ignored.
    /// </summary>
    public static NetworkInfoPacket FromBytes(byte[] data)
    {
        NetworkInfoPacket packet = new NetworkInfoPacket();

        packet.Type = BitConverter.ToUInt16(data, 0);
        packet.Serial = BitConverter.ToUInt32(data, 2);
        Array.Copy(data, 6, packet.Payload, 0, 18);
        packet.Timestamp = BitConverter.ToUInt32(data, 24);
        packet.Flags = BitConverter.ToUInt16(data, 28);
        packet.Channel = BitConverter.ToUInt16(data, 30);
        packet.Status = data[32];

        return packet;
    }
    #endregion // Methods
}
