/*
 * Fixed 12-byte packet header made of a 4-byte signature, a length and a checksum, converted to
 * and from a byte array.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PacketHeader
{
    /// <summary>
    /// 4-byte identifier.
    /// </summary>
    public byte[] signature;

    public uint length;

    public uint checksum;

    public byte[] ToBytes()
    {
        // Layout: signature at bytes 0–3, length at 4–7 and checksum at 8–11. BitConverter uses
        // the machine's byte order.
        byte[] b = new byte[12];

        // The signature must hold at least 4 bytes; only the first 4 are copied.
        Array.Copy(signature, 0, b, 0, 4);
        Array.Copy(System.BitConverter.GetBytes(length), 0, b, 4, 4);
        Array.Copy(System.BitConverter.GetBytes(checksum), 0, b, 8, 4);

        return b;
    }

    public static PacketHeader FromBytes(byte[] bytes)
    {
        // The input must hold at least 12 bytes laid out as in ToBytes.
        PacketHeader cd = new PacketHeader();

        cd.signature = new byte[4];
        Array.Copy(bytes, 0, cd.signature, 0, 4);

        cd.length = BitConverter.ToUInt32(bytes, 4);

        cd.checksum = BitConverter.ToUInt32(bytes, 8);

        return cd;
    }

};
