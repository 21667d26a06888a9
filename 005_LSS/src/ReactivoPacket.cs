/*
 * Fixed 42-byte packet laid out field by field with no padding, converted to and from bytes by
 * hand. ToBytes writes each field at its own offset and FromBytes reads them back at the same
 * offsets. Both ushort fields are in the machine's byte order.
 */
using System;

using System.Numerics;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
public struct ReactivoPacket
{
    public ushort PacketType;
    public byte flags;
    public byte mode;
    public byte channel;
    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] Payload;
    public byte status;
    public byte level;
    public byte code;
    public ushort checksum;

    /// <summary>
    /// default(ReactivoPacket) skips this constructor and leaves Payload null, which ToBytes cannot
    /// copy from.
    /// </summary>
    public ReactivoPacket()
    {
        PacketType = 256;
        flags = 0;
        mode = 0;
        channel = 0;
        Payload = new byte[32];
        status = 0;
        level = 0;
        code = 0;
        checksum = 0;
    }

    public byte[] ToBytes()
    {
        // 2 + 1 + 1 + 1 + 32 + 1 + 1 + 1 + 2 = 42 bytes, matching the packed struct.
        var result = new byte[42];
        {
            var b = BitConverter.GetBytes(PacketType);
            Array.Copy(b, 0, result, 0, 2);
        }
        result[2] = flags;
        result[3] = mode;
        result[4] = channel;
        // Payload fills offsets 5 to 36 and must hold at least 32 bytes.
        Array.Copy(Payload, 0, result, 5, 32);
        result[37] = status;
        result[38] = level;
        result[39] = code;
        {
            var b = BitConverter.GetBytes(checksum);
            Array.Copy(b, 0, result, 40, 2);
        }
        return result;
    }
    /// <summary>
    /// a needs at least 42 bytes. The checksum is copied as read; nothing here computes or compares
    /// it.
    /// </summary>
    public static ReactivoPacket FromBytes(byte[] a)
    {
        var b = new ReactivoPacket();
        b.PacketType = BitConverter.ToUInt16(a, 0);
        b.flags = a[2];
        b.mode = a[3];
        b.channel = a[4];
        Array.Copy(a, 5, b.Payload, 0, 32);
        b.status = a[37];
        b.level = a[38];
        b.code = a[39];
        b.checksum = BitConverter.ToUInt16(a, 40);
        return b;
    }
}
