/*
 * Device record made of scalar fields, fixed-size byte arrays and two nested settings blocks,
 * converted by hand to and from a 1052-byte buffer. ToBytes and FromBytes walk the fields in the
 * same order, and each step moves a shared running offset by that field's width. A field's byte
 * position is therefore the sum of the widths before it. Multi-byte values go through
 * BitConverter, so they use the machine's byte order. The two methods must change together:
 * reordering or resizing a field in only one of them shifts every later field.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Sequential layout with Pack 1 affects only interop marshalling. ToBytes and FromBytes do not use
/// it and compute their own offsets.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DeviceInfoPacket
{
    public ushort Revision;

    public uint Serial;
    public ushort Status;

    public uint Checksum;

    public byte Mode;
    public byte Brightness;
    public byte RedLevel;
    public byte GreenLevel;
    public byte BlueLevel;

    public uint Timestamp;

    /// <summary>
    /// Takes bytes 21 to 24 of the buffer.
    /// </summary>
    public EffectSettings Header;

    public ushort Interval;

    public byte Direction;
    public byte Speed;

    /// <summary>
    /// The attribute fixes the marshalled size at 18 bytes. Copying the struct copies only the
    /// array reference, so the copies share these bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public byte[] Label;

    public ushort Offset;

    public byte Priority;
    public byte Enabled;
    public byte Locked;

    /// <summary>
    /// The largest block, at bytes 52 to 628 (577 bytes).
    /// </summary>
    public ControllerConfig Calibration;

    /// <summary>
    /// Bytes 629 to 884.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] Payload;
    public byte Channel;
    public byte Gain;
    public byte Bias;
    public byte Phase;

    public ushort PeakLevel;
    public ushort MinLevel;

    public byte Curve;

    public ulong Tag;

    public ushort StartPoint;
    public ushort EndPoint;

    public byte Repeat;
    public byte Reverse;

    public ushort StepSize;
    public ushort StepCount;
    public byte Dither;

    public ulong Signature;

    public ushort Delay;
    public ushort Hold;

    public byte Fade;

    /// <summary>
    /// Bytes 926 to 943.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public byte[] Title;

    public ushort Order;

    public byte Group;
    public byte Lane;

    public ushort Length;

    public byte Flag1;
    public byte Flag2;
    public byte Flag3;
    public byte Flag4;

    public uint Duration;
    public ushort Cycle;

    public byte Tint;
    public byte Saturation;
    public byte Hue;

    public uint Position;
    public uint Scale;
    public uint Origin;

    public byte Option1;
    public byte Option2;
    public byte Option3;
    public byte Option4;
    public ushort Code;
    public byte Trigger;
    public byte Release;
    public byte Sustain;
    public byte Attack;
    public byte Decay;
    public byte Mask;
    public byte Footer;

    /// <summary>
    /// The final block, bytes 988 to 1051.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] Notes;

    /// <summary>
    /// Allocates each array at its marshalled size, sets Release and Attack to 255, and sets every
    /// other scalar to 0. default(DeviceInfoPacket), or a new array of these structs, skips this
    /// constructor and leaves the arrays null. ToBytes would then throw on the first array copy.
    /// </summary>
    public DeviceInfoPacket()
    {
        Revision = 0;
        Serial = 0;
        Status = 0;
        Checksum = 0;
        Mode = 0;
        Brightness = 0;
        RedLevel = 0;
        GreenLevel = 0;
        BlueLevel = 0;
        Timestamp = 0;
        Header = new EffectSettings();
        Interval = 0;
        Direction = 0;
        Speed = 0;
        Label = new byte[18];
        Offset = 0;
        Priority = 0;
        Enabled = 0;
        Locked = 0;
        Calibration = new ControllerConfig();
        Payload = new byte[256];
        Channel = 0;
        Gain = 0;
        Bias = 0;
        Phase = 0;
        PeakLevel = 0;
        MinLevel = 0;
        Curve = 0;
        Tag = 0;
        StartPoint = 0;
        EndPoint = 0;
        Repeat = 0;
        Reverse = 0;
        StepSize = 0;
        StepCount = 0;
        Dither = 0;
        Signature = 0;
        Delay = 0;
        Hold = 0;
        Fade = 0;
        Title = new byte[18];
        Order = 0;
        Group = 0;
        Lane = 0;
        Length = 0;
        Flag1 = 0;
        Flag2 = 0;
        Flag3 = 0;
        Flag4 = 0;
        Duration = 0;
        Cycle = 0;
        Tint = 0;
        Saturation = 0;
        Hue = 0;
        Position = 0;
        Scale = 0;
        Origin = 0;
        Option1 = 0;
        Option2 = 0;
        Option3 = 0;
        Option4 = 0;
        Code = 0;
        Trigger = 0;
        Release = 255;
        Sustain = 0;
        Attack = 255;
        Decay = 0;
        Mask = 0;
        Footer = 0;
        Notes = new byte[64];
    }

    public byte[] ToBytes()
    {
        // 1052 is the sum of all field widths. The leading fields take 52 bytes, Calibration and
        // Payload end at 884, and Notes ends exactly at 1052.
        var data = new byte[1052];
        var offset = 0;

        // Copies exactly length bytes. A shorter source makes Array.Copy throw, and bytes past
        // length are dropped. Running past 1052 throws as well.
        void Write(byte[] source, int length)
        {
            Array.Copy(source, 0, data, offset, length);
            offset += length;
        }

        void WriteByte(byte value)
        {
            data[offset] = value;
            offset++;
        }

        Write(BitConverter.GetBytes(Revision), 2);
        // Serial takes bytes 2 to 5. On a little-endian machine, 0x01020304 is written as 04 03 02
        // 01.
        Write(BitConverter.GetBytes(Serial), 4);
        Write(BitConverter.GetBytes(Status), 2);
        Write(BitConverter.GetBytes(Checksum), 4);
        WriteByte(Mode);
        WriteByte(Brightness);
        WriteByte(RedLevel);
        WriteByte(GreenLevel);
        WriteByte(BlueLevel);
        Write(BitConverter.GetBytes(Timestamp), 4);
        // Only the first 4 bytes of the header's output are kept, so that output must be at least
        // 4 bytes long.
        Write(Header.ToBytes(), 4);
        Write(BitConverter.GetBytes(Interval), 2);
        WriteByte(Direction);
        WriteByte(Speed);
        Write(Label, 18);
        Write(BitConverter.GetBytes(Offset), 2);
        WriteByte(Priority);
        WriteByte(Enabled);
        WriteByte(Locked);
        // Likewise, exactly 577 bytes of the calibration output are kept.
        Write(Calibration.ToBytes(), 577);
        Write(Payload, 256);
        WriteByte(Channel);
        WriteByte(Gain);
        WriteByte(Bias);
        WriteByte(Phase);
        Write(BitConverter.GetBytes(PeakLevel), 2);
        Write(BitConverter.GetBytes(MinLevel), 2);
        WriteByte(Curve);
        Write(BitConverter.GetBytes(Tag), 8);
        Write(BitConverter.GetBytes(StartPoint), 2);
        Write(BitConverter.GetBytes(EndPoint), 2);
        WriteByte(Repeat);
        WriteByte(Reverse);
        Write(BitConverter.GetBytes(StepSize), 2);
        Write(BitConverter.GetBytes(StepCount), 2);
        WriteByte(Dither);
        Write(BitConverter.GetBytes(Signature), 8);
        Write(BitConverter.GetBytes(Delay), 2);
        Write(BitConverter.GetBytes(Hold), 2);
        WriteByte(Fade);
        Write(Title, 18);
        Write(BitConverter.GetBytes(Order), 2);
        WriteByte(Group);
        WriteByte(Lane);
        Write(BitConverter.GetBytes(Length), 2);
        WriteByte(Flag1);
        WriteByte(Flag2);
        WriteByte(Flag3);
        WriteByte(Flag4);
        Write(BitConverter.GetBytes(Duration), 4);
        Write(BitConverter.GetBytes(Cycle), 2);
        WriteByte(Tint);
        WriteByte(Saturation);
        WriteByte(Hue);
        Write(BitConverter.GetBytes(Position), 4);
        Write(BitConverter.GetBytes(Scale), 4);
        Write(BitConverter.GetBytes(Origin), 4);
        WriteByte(Option1);
        WriteByte(Option2);
        WriteByte(Option3);
        WriteByte(Option4);
        Write(BitConverter.GetBytes(Code), 2);
        WriteByte(Trigger);
        WriteByte(Release);
        WriteByte(Sustain);
        WriteByte(Attack);
        WriteByte(Decay);
        WriteByte(Mask);
        WriteByte(Footer);
        Write(Notes, 64);

        return data;
    }

    /// <summary>
    /// Needs at least 1052 bytes; a shorter array throws once a read passes its end, and bytes past
    /// 1052 are ignored. It starts from a constructed packet so that ReadBlock has arrays to fill.
    /// </summary>
    public static DeviceInfoPacket FromBytes(byte[] data)
    {
        var packet = new DeviceInfoPacket();
        var offset = 0;

        // Returns the byte at the current offset, then moves the offset on by one.
        byte ReadByte() => data[offset++];

        ushort ReadUInt16()
        {
            var value = BitConverter.ToUInt16(data, offset);
            offset += 2;
            return value;
        }

        uint ReadUInt32()
        {
            var value = BitConverter.ToUInt32(data, offset);
            offset += 4;
            return value;
        }

        ulong ReadUInt64()
        {
            var value = BitConverter.ToUInt64(data, offset);
            offset += 8;
            return value;
        }

        void ReadBlock(byte[] target, int length)
        {
            Array.Copy(data, offset, target, 0, length);
            offset += length;
        }

        packet.Revision = ReadUInt16();
        packet.Serial = ReadUInt32();
        packet.Status = ReadUInt16();
        packet.Checksum = ReadUInt32();
        packet.Mode = ReadByte();
        packet.Brightness = ReadByte();
        packet.RedLevel = ReadByte();
        packet.GreenLevel = ReadByte();
        packet.BlueLevel = ReadByte();
        packet.Timestamp = ReadUInt32();
        packet.Header = EffectSettings.FromBytes(data);
        // The header parse cannot move this local offset, so the four header bytes (21 to 24) are
        // skipped here. Interval is then read from 25, as ToBytes wrote it.
        offset += 4;
        packet.Interval = ReadUInt16();
        packet.Direction = ReadByte();
        packet.Speed = ReadByte();
        ReadBlock(packet.Label, 18);
        packet.Offset = ReadUInt16();
        packet.Priority = ReadByte();
        packet.Enabled = ReadByte();
        packet.Locked = ReadByte();
        packet.Calibration = ControllerConfig.FromBytes(data);
        // Skips the 577 calibration bytes, so Payload is read from 629.
        offset += 577;
        ReadBlock(packet.Payload, 256);
        packet.Channel = ReadByte();
        packet.Gain = ReadByte();
        packet.Bias = ReadByte();
        packet.Phase = ReadByte();
        packet.PeakLevel = ReadUInt16();
        packet.MinLevel = ReadUInt16();
        packet.Curve = ReadByte();
        packet.Tag = ReadUInt64();
        packet.StartPoint = ReadUInt16();
        packet.EndPoint = ReadUInt16();
        packet.Repeat = ReadByte();
        packet.Reverse = ReadByte();
        packet.StepSize = ReadUInt16();
        packet.StepCount = ReadUInt16();
        packet.Dither = ReadByte();
        packet.Signature = ReadUInt64();
        packet.Delay = ReadUInt16();
        packet.Hold = ReadUInt16();
        packet.Fade = ReadByte();
        ReadBlock(packet.Title, 18);
        packet.Order = ReadUInt16();
        packet.Group = ReadByte();
        packet.Lane = ReadByte();
        packet.Length = ReadUInt16();
        packet.Flag1 = ReadByte();
        packet.Flag2 = ReadByte();
        packet.Flag3 = ReadByte();
        packet.Flag4 = ReadByte();
        packet.Duration = ReadUInt32();
        packet.Cycle = ReadUInt16();
        packet.Tint = ReadByte();
        packet.Saturation = ReadByte();
        packet.Hue = ReadByte();
        packet.Position = ReadUInt32();
        packet.Scale = ReadUInt32();
        packet.Origin = ReadUInt32();
        packet.Option1 = ReadByte();
        packet.Option2 = ReadByte();
        packet.Option3 = ReadByte();
        packet.Option4 = ReadByte();
        packet.Code = ReadUInt16();
        packet.Trigger = ReadByte();
        packet.Release = ReadByte();
        packet.Sustain = ReadByte();
        packet.Attack = ReadByte();
        packet.Decay = ReadByte();
        packet.Mask = ReadByte();
        packet.Footer = ReadByte();
        ReadBlock(packet.Notes, 64);

        return packet;
    }
}
