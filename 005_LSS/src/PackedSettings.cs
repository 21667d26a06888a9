/*
 * Holds a device settings block and converts it to and from a fixed 577-byte image. ToBytes and
 * FromBytes share one layout: version at 0, three mode bytes at 2–4, Config at 5 (263 bytes),
 * Payload at 268 (256), Channel at 524, Calibration at 525 (42), Reserved at 567, Offset at 568,
 * group bytes at 572–574 and Checksum at 575.
 */
using FenbeRa.Mathematics;
using FenbeRa;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Pack = 1 removes padding for marshalling, but ToBytes builds the byte image field by field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PackedSettings
{
    public ushort ProtocolVersion;
    public byte BrightnessMode;
    public byte GammaMode;
    public byte FadeMode;
    public BinaryRecord Config;

    /// <summary>
    /// Payload must stay exactly 256 bytes, because ToBytes copies 256 from it and FromBytes copies
    /// 256 into it.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] Payload;

    public byte Channel;

    public ReactivoPacket Calibration;

    public byte Reserved;

    public int Offset;

    public byte GroupOne;

    public byte GroupTwo;

    public byte GroupThree;

    public ushort Checksum;

    public PackedSettings()
    {
        ProtocolVersion = 257;
        BrightnessMode = 0;
        GammaMode = 0;
        FadeMode = 0;
        Config = new BinaryRecord();
        Payload = new byte[256];
        Channel = 1;
        Calibration = new ReactivoPacket();
        Reserved = 0;
        Offset = -1;
        GroupOne = 0;
        GroupTwo = 0;
        GroupThree = 0;
        Checksum = 0;
    }


    public byte[] ToBytes()
    {
        var arr = new byte[577];

        // BitConverter writes multi-byte fields in the machine's byte order, so the image reads
        // back correctly only where endianness matches.
        var spArr = BitConverter.GetBytes(ProtocolVersion);
        Array.Copy(spArr, 0, arr, 0, 2);
        arr[2] = BrightnessMode;
        arr[3] = GammaMode;
        arr[4] = FadeMode;

        var arrCID = Config.ToBytes();
        Array.Copy(arrCID, 0, arr, 5, 263);

        Array.Copy(Payload, 0, arr, 268, 256);

        arr[524] = Channel;

        var arrTree = Calibration.ToBytes();
        Array.Copy(arrTree, 0, arr, 525, 42);

        arr[567] = Reserved;

        var a = BitConverter.GetBytes(Offset);
        Array.Copy(a, 0, arr, 568, 4);

        arr[572] = GroupOne;
        arr[573] = GroupTwo;
        arr[574] = GroupThree;

        // Checksum is written as held; nothing here computes it.
        var arr4 = BitConverter.GetBytes(Checksum);
        Array.Copy(arr4, 0, arr, 575, 2);

        return arr;
    }

    public static PackedSettings FromBytes(byte[] arr)
    {
        var aAch = new PackedSettings();
        aAch.ProtocolVersion = BitConverter.ToUInt16(arr, 0);
        aAch.BrightnessMode = arr[2];
        aAch.GammaMode = arr[3];
        aAch.FadeMode = arr[4];
        aAch.Config = BinaryRecord.FromBytes(arr);
        Array.Copy(arr, 268, aAch.Payload, 0, 256);
        aAch.Channel = arr[524];
        aAch.Calibration = ReactivoPacket.FromBytes(arr);
        aAch.Reserved = arr[567];
        aAch.Offset = BitConverter.ToInt32(arr, 568);
        aAch.GroupOne = arr[572];
        aAch.GroupTwo = arr[573];
        aAch.GroupThree = arr[574];
        aAch.Checksum = BitConverter.ToUInt16(arr, 575);
        return aAch;
    }

}
