using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Represents a bank header.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct BankHeader
{
    /// <summary>
    /// The tag array.
    /// </summary>
    public byte[] Tag;

    /// <summary>
    /// Size.
    /// </summary>
    public uint Size;

    /// <summary>
    /// Checksum.
    /// </summary>
    public uint Checksum;

    public byte[] ToBytes()
    {
        // The 12-byte layout is Tag in bytes 0-3, Size in bytes 4-7 and Checksum in bytes 8-11.
        // BitConverter uses the machine's byte order. This layout comes from these offsets, not
        // from StructLayout, because Tag is an array reference.
        byte[] data = new byte[12];
        // Only the first 4 bytes of Tag are written; a header built without one (the remote's
        // replies) carries the "LEDN" tag its requests open with.
        Array.Copy(Tag ?? Encoding.ASCII.GetBytes("LEDN"), 0, data, 0, 4);
        var sizeBytes = BitConverter.GetBytes(Size);
        Array.Copy(sizeBytes, 0, data, 4, 4);
        var checksumBytes = BitConverter.GetBytes(Checksum);
        Array.Copy(checksumBytes, 0, data, 8, 4);
        return data;
    }

    /// <summary>
    /// Loads a header.
    /// </summary>
    /// <param name="bytes">Data</param>
    /// <returns>Instance</returns>
    public static BankHeader FromBytes(byte[] bytes)
    {
        // The input must have at least 12 bytes, in the same layout that ToBytes writes.
        BankHeader m = new BankHeader();
        byte[] tag = new byte[4];
        m.Tag = tag;
        Array.Copy(bytes, 0, m.Tag, 0, 4);
        m.Size = BitConverter.ToUInt32(bytes, 4);
        m.Checksum = BitConverter.ToUInt32(bytes, 8);
        return m;
    }
}
