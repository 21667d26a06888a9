/*
 * Lays out a fixed 42-byte packed header: a 2-byte signature, three single bytes, a 32-byte
 * payload, three more bytes and a 2-byte checksum. ToBytes and FromBytes convert it field by field
 * at fixed offsets. BitConverter uses the machine's byte order, so both ends must share it. The
 * checksum is copied as stored and is neither computed nor checked here.
 */
#pragma warning disable
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DeviceHeader
{
    public ushort signature;
    public byte command;
    public byte flags;
    public byte mode;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] payload;
    public byte status;
    public byte channel;
    public byte reserved;
    public ushort checksum;

    /// <summary>
    /// default(DeviceHeader) skips this constructor and leaves payload null, which makes ToBytes
    /// throw. Only new DeviceHeader() allocates it.
    /// </summary>
    public DeviceHeader()
    {
        signature = 0x100;
        command = 0;
        flags = 0;
        mode = 0;
        payload = new byte[32];
        status = 0;
        channel = 0;
        reserved = 0;
        checksum = 0;
    }

    public byte[] ToBytes()
    {
        // 2 + 1 + 1 + 1 + 32 + 1 + 1 + 1 + 2 = 42, matching the offsets used below.
        byte[] data = new byte[42]; // Exact size of the packed struct
        Array.Copy(
        BitConverter.GetBytes(signature), 0,
        data, 0, sizeof(ushort));

        data[2] = command;
        data[3] = flags;
        data[4] = mode;

        // payload needs at least 32 bytes, or Array.Copy throws. Extra bytes are ignored.
        Array.Copy(payload, 0, data, 5, 32);

        data[37] = status;
        data[38] = channel;
        data[39] = reserved;

        byte[] checksumBytes = BitConverter.GetBytes(checksum);
        Array.Copy(checksumBytes, 0, data, 40, 2);

        return data;
    }

    /// <summary>
    /// data must hold at least 42 bytes, or the reads throw. The constructor call supplies the
    /// payload array that receives the copy.
    /// </summary>
    public static DeviceHeader FromBytes(byte[] data)
    {
        var header = new DeviceHeader();
        header.signature = BitConverter.ToUInt16(data, 0);
        header.command = data[2];
        header.flags = data[3];
        header.mode = data[4];

        Array.Copy(data, 5, header.payload, 0, 32);

        header.status = data[37];
        header.channel = data[38];
        header.reserved = data[39];
        header.checksum = BitConverter.ToUInt16(data, 40);

        return header;
    }
}
#pragma warning restore
