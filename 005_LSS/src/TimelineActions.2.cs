/*
 * Defines a four-byte header whose fields default to 1, 0, 0, 0 and converts it to and from a byte
 * array in field order; sequential layout with Pack = 1 keeps the struct free of padding.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using ReactiveUI;
using FenbeRa.Xml;


[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PackedHeader
{
    public byte FirstByte = 1;
    public byte SecondByte = 0;
    public byte ThirdByte = 0;
    public byte FourthByte = 0;

    public PackedHeader()
    {
    }

    public byte[] ToBytes()
    {
        byte[] tmp = new byte[4]
        {
            FirstByte,
            SecondByte,
            ThirdByte,
            FourthByte
        };
        return tmp;
    }

    /// <summary>
    /// Reads value[0] through value[3]; a shorter array throws IndexOutOfRangeException, and bytes
    /// after index 3 are ignored.
    /// </summary>
    public static PackedHeader FromBytes(byte[] value)
    {
        PackedHeader ret = new PackedHeader();
        ret.FirstByte = value[0];
        ret.SecondByte = value[1];
        ret.ThirdByte = value[2];
        ret.FourthByte = value[3];
        return ret;
    }
}
