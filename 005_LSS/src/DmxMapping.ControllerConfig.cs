using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using FenbeRa.Performance;
using ReactiveUI;

/// <summary>
/// Pack = 1 gives a 577-byte block. ToBytes writes each field at the fixed offset this field order
/// implies.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct ControllerConfig
{
    public ushort version;
    public byte kind;
    public byte flags;
    public byte reserved;
    public ChannelTable settings;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] palette;

    public byte brightness;
    public DeviceHeader timing;
    public byte extra;
    public int offset;
    public byte modeA;
    public byte modeB;
    public byte modeC;
    public ushort checksum;

    // Default Init.
    public ControllerConfig()
    {
        // default(ControllerConfig) bypasses this constructor and leaves palette null.
        version = 257;
        kind = 0x00;
        flags = 0x00;
        reserved = 0x00;
        settings = new ChannelTable();
        palette = new byte[256];
        brightness = 0x01;
        timing = new DeviceHeader();
        extra = 0x00;
        // -1 serializes as four 0xFF bytes.
        offset = -1;
        modeA = 0x00;
        modeB = 0x00;
        modeC = 0x00;
        checksum = 0x0000;
    }

    public byte[] ToBytes()
    {
        // Layout: 0..4 header bytes, 5..267 settings, 268..523 palette, 524 brightness, 525..566
        // timing, 567 extra, 568..571 offset, 572..574 modes, 575..576 checksum.
        byte[] buff = new byte[577];

        // BitConverter uses host byte order, so multi-byte fields follow the machine's endianness.
        var v = BitConverter.GetBytes(version);
        Array.Copy(v, 0, buff, 0, 2);

        buff[2] = kind;
        buff[3] = flags;
        buff[4] = reserved;

        var s = settings.ToBytes();
        // Array.Copy throws if settings yields fewer than 263 bytes. The same holds for timing
        // with 42.
        Array.Copy(s, 0, buff, 5, 263);

        Array.Copy(palette, 0, buff, 268, 256);

        buff[524] = brightness;

        var t = timing.ToBytes();
        Array.Copy(t, 0, buff, 525, 42);

        buff[567] = extra;

        var o = BitConverter.GetBytes(offset);
        Array.Copy(o, 0, buff, 568, 4);

        buff[572] = modeA;
        buff[573] = modeB;
        buff[574] = modeC;

        var c = BitConverter.GetBytes(checksum);
        Array.Copy(c, 0, buff, 575, 2);

        return buff;
    }

    /// <summary>
    /// data must hold at least 577 bytes or the reads throw. The checksum is read but not verified
    /// here.
    /// </summary>
    public static ControllerConfig FromBytes(byte[] data)
    {
        ControllerConfig data2 = new ControllerConfig();

        data2.version = BitConverter.ToUInt16(data, 0);
        data2.kind = data[2];
        data2.flags = data[3];
        data2.reserved = data[4];

        data2.settings = ChannelTable.FromBytes(data);

        Array.Copy(data, 268, data2.palette, 0, 256);

        data2.brightness = data[524];

        data2.timing = DeviceHeader.FromBytes(data);

        data2.extra = data[567];
        data2.offset = BitConverter.ToInt32(data, 568);
        data2.modeA = data[572];
        data2.modeB = data[573];
        data2.modeC = data[574];
        data2.checksum = BitConverter.ToUInt16(data, 575);

        return data2;
    }
}
