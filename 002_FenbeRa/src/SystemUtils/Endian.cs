/*
 * Reverses the byte order of 16- and 32-bit integers; for example 0x1234 becomes 0x3412, and
 * 0x12345678 becomes 0x78563412.
 */
using System;

namespace FenbeRa.SystemUtils;
public class Endian
{
    public static Int16 Swap(Int16 val)
    {
        return (Int16)((val << 8) | ((val >> 8) & 255));
    }

    public static UInt16 Swap(UInt16 val)
    {
        return (UInt16)((val << 8) | ((val >> 8) & 255));
    }

    public static UInt32 Swap(UInt32 val)
    {
        return (val << 24) | ((val << 8) & 16711680) | ((val >> 8) & 65280) | (val >> 24);
    }

}
