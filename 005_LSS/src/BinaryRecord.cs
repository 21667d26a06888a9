/*
 * Converts a packed record between its fields and a 263-byte array: a 16-bit block size at offsets
 * 0–1, the Kind, Flags, Version, Reserved and Priority bytes at 2–6, and a 256-byte payload from
 * offset 7. ToBytes and FromBytes use the same offsets, so a round trip keeps every field.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BinaryRecord
{
    #region Fields
    public ushort BlockSize;
    public byte Kind;
    public byte Flags;
    public byte Version;
    public byte Reserved;
    public byte Priority;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] Payload;
    #endregion

    public BinaryRecord()
    {
        BlockSize = 256;
        Kind = 255;
        Flags = 0;
        Version = 0;
        Reserved = 0;
        Priority = 0;
        Payload = new byte[256];
    }

    #region Conversion
    public byte[] ToBytes()
    {
        byte[] buffer = new byte[263];

        // BitConverter uses the machine's byte order, so on a little-endian machine a size of 256
        // is written as 0x00 then 0x01; FromBytes reads it back the same way.
        byte[] size = BitConverter.GetBytes(BlockSize);
        Array.Copy(size, 0, buffer, 0, 2);

        buffer[2] = Kind;
        buffer[3] = Flags;
        buffer[4] = Version;
        buffer[5] = Reserved;
        buffer[6] = Priority;

        Array.Copy(Payload, 0, buffer, 7, 256);

        return buffer;
    }

    public static BinaryRecord FromBytes(byte[] data)
    {
        // The parameterless constructor allocates the 256-byte Payload that the copy below fills;
        // data must hold at least 263 bytes.
        BinaryRecord record = new BinaryRecord();

        record.BlockSize = BitConverter.ToUInt16(data, 0);
        record.Kind = data[2];
        record.Flags = data[3];
        record.Version = data[4];
        record.Reserved = data[5];
        record.Priority = data[6];

        Array.Copy(data, 7, record.Payload, 0, 256);

        return record;
    }
    #endregion
}
