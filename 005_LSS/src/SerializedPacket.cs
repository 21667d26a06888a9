/*
 * Defines a fixed 1052-byte record and converts it to and from a byte array by hand, writing or
 * reading each field at a running offset in declaration order. ToBytes and FromBytes must walk the
 * same sequence of widths, so adding, removing or resizing a field means changing both methods and
 * the 1052 total together. DeviceInfoPacket is a global alias for this struct, and the properties
 * at the end give second names to existing fields, so both names read and write the same storage
 * and serialize at the same offset. The nested PackedHeader and PackedSettings values are
 * converted by their own ToBytes and FromBytes methods.
 */
global using DeviceInfoPacket = SerializedPacket;
using System;
using System.Runtime.InteropServices;
using FenbeRa.Performance;

/// <summary>
/// Sequential layout with Pack = 1 keeps the fields in declaration order with no padding when the
/// struct is marshalled; ToBytes and FromBytes do not use this and compute every offset themselves.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SerializedPacket
{
    public ushort Sequence;
    public uint Timestamp;
    public ushort Length;
    public uint Serial;
    public byte Channel;
    public byte Priority;
    public byte Flags;
    public byte Reserved;
    public byte Mode;
    public uint Source;
    public PackedHeader Origin;
    public ushort Port;
    public byte Status;
    public byte Kind;
    /// <summary>
    /// SizeConst fixes the marshalled inline size at 18 bytes; ToBytes copies exactly 18 bytes from
    /// Label to offsets 29 to 46, so a shorter array assigned here makes Array.Copy throw.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public byte[] Label;

    public ushort Count;
    public byte Group;
    public byte Level;
    public byte Rank;
    public PackedSettings Header;
    /// <summary>
    /// Payload occupies offsets 629 to 884, directly after the 577-byte Header block.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] Payload;
    public byte Code;
    public byte Tag;
    public byte Slot;
    public byte Phase;
    public ushort Width;
    public ushort Height;
    public byte Depth;
    public ulong Token;
    public ushort Offset;
    public ushort Stride;
    public byte Layer;
    public byte Lane;
    public ushort Gain;
    public ushort Bias;
    public byte Shift;
    public ulong Hash;
    public ushort Span;
    public ushort Window;
    public byte Marker;
    /// <summary>
    /// Caption is copied as exactly 18 bytes at offsets 926 to 943, and the Title property exposes
    /// this same array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
    public byte[] Caption;
    public ushort Weight;
    public byte Bank;
    public byte Page;
    public ushort Step;
    public byte Route;
    public byte Zone;
    public byte Stage;
    public byte Index;
    public uint Delay;
    public ushort Burst;
    public byte Pulse;
    public byte Trim;
    public byte Fade;
    public uint Rate;
    public uint Limit;
    public uint Cycle;
    public byte Spin;
    public byte Lock;
    public byte Gate;
    public byte Latch;
    public ushort Cue;
    public byte Scale;
    public byte Tint;
    public byte Hue;
    public byte Dim;
    public byte Chroma;
    public byte Glow;
    public byte Flare;
    /// <summary>
    /// Trailer is the last field and fills offsets 988 to 1051, so its end matches the 1052-byte
    /// output length.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
    public byte[] Trailer;

    /// <summary>
    /// Allocates every array at the exact length the serializers copy and zeroes the numbers;
    /// default(SerializedPacket) does not run this constructor and leaves the arrays null, so
    /// ToBytes on such a value throws at the first Array.Copy of an array.
    /// </summary>
    public SerializedPacket()
    {
        Sequence = 0;
        Timestamp = 0;
        Length = 0;
        Serial = 0;
        Channel = 0;
        Priority = 0;
        Flags = 0;
        Reserved = 0;
        Mode = 0;
        Source = 0;
        // Origin and Header start as freshly constructed nested values so their ToBytes calls have
        // an instance to work on.
        Origin = new PackedHeader();
        Port = 0;
        Status = 0;
        Kind = 0;
        Label = new byte[18];
        Count = 0;
        Group = 0;
        Level = 0;
        Rank = 0;
        Header = new PackedSettings();
        Payload = new byte[256];
        Code = 0;
        Tag = 0;
        Slot = 0;
        Phase = 0;
        Width = 0;
        Height = 0;
        Depth = 0;
        Token = 0;
        Offset = 0;
        Stride = 0;
        Layer = 0;
        Lane = 0;
        Gain = 0;
        Bias = 0;
        Shift = 0;
        Hash = 0;
        Span = 0;
        Window = 0;
        Marker = 0;
        Caption = new byte[18];
        Weight = 0;
        Bank = 0;
        Page = 0;
        Step = 0;
        Route = 0;
        Zone = 0;
        Stage = 0;
        Index = 0;
        Delay = 0;
        Burst = 0;
        Pulse = 0;
        Trim = 0;
        Fade = 0;
        Rate = 0;
        Limit = 0;
        Cycle = 0;
        Spin = 0;
        Lock = 0;
        Gate = 0;
        Latch = 0;
        Cue = 0;
        Scale = 0;
        // Tint and Dim are the only fields that start at 0xff instead of zero, so a new packet
        // serializes 0xff at offsets 982 and 984.
        Tint = 0xff;
        Hue = 0;
        Dim = 0xff;
        Chroma = 0;
        Glow = 0;
        Flare = 0;
        Trailer = new byte[64];
    }

    /// <summary>
    /// Writes each field at startByte and then advances startByte by that field's width; multi-byte
    /// numbers come from BitConverter and so use the host's byte order, e.g. on a little-endian
    /// machine Sequence 0x0102 lands as 02 01 at offsets 0 and 1.
    /// </summary>
    public byte[] ToBytes() // Serialization (struct -> byte[])
    {
        // 1052 is the sum of all field widths, so the last write ends exactly at index 1051 and
        // any added field would run past the array end.
        byte[] output = new byte[1052];
        int startByte = 0;

        byte[] ManufacturerId = BitConverter.GetBytes(Sequence);
        Array.Copy(ManufacturerId, 0, output, startByte, 2);
        startByte += 2;

        byte[] SerialNumber = BitConverter.GetBytes(Timestamp);
        Array.Copy(SerialNumber, 0, output, startByte, 4);
        startByte += 4;

        byte[] HwVersion = BitConverter.GetBytes(Length);
        Array.Copy(HwVersion, 0, output, startByte, 2);
        startByte += 2;

        byte[] FirmwareVersion = BitConverter.GetBytes(Serial);
        Array.Copy(FirmwareVersion, 0, output, startByte, 4);
        startByte += 4;

        // Single-byte fields are stored directly; these five fill offsets 12 to 16, and Source
        // follows at 17.
        output[startByte] = Channel; ++startByte;
        output[startByte] = Priority; ++startByte;
        output[startByte] = Flags; ++startByte;
        output[startByte] = Reserved; ++startByte;
        output[startByte] = Mode; ++startByte;

        byte[] value = BitConverter.GetBytes(Source);
        Array.Copy(value, 0, output, startByte, 4);
        startByte += 4;

        // Only the first four bytes of Origin's serialized form are copied, to offsets 21 to 24;
        // if Origin.ToBytes returned fewer, Array.Copy would throw.
        byte[] color = Origin.ToBytes();
        Array.Copy(color, 0, output, startByte, 4);
        startByte += 4;

        byte[] zoom = BitConverter.GetBytes(Port);
        Array.Copy(zoom, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Status; ++startByte;
        output[startByte] = Kind; ++startByte;

        // Label fills offsets 29 to 46.
        Array.Copy(Label, 0, output, startByte, 18);
        startByte += 18;

        byte[] temp1 = BitConverter.GetBytes(Count);
        Array.Copy(temp1, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Group; ++startByte;
        output[startByte] = Level; ++startByte;
        output[startByte] = Rank; ++startByte;

        // Header is the largest block, 577 bytes at offsets 52 to 628; PackedSettings.ToBytes must
        // return at least that many bytes.
        byte[] globalConfigurationReg = Header.ToBytes();
        Array.Copy(globalConfigurationReg, 0, output, startByte, 577);
        startByte += 577;

        Array.Copy(Payload, 0, output, startByte, 256);
        startByte += 256;

        output[startByte] = Code; ++startByte;
        output[startByte] = Tag; ++startByte;
        output[startByte] = Slot; ++startByte;
        output[startByte] = Phase; ++startByte;

        byte[] parameterSetNumber = BitConverter.GetBytes(Width);
        Array.Copy(parameterSetNumber, 0, output, startByte, 2);
        startByte += 2;

        byte[] steps = BitConverter.GetBytes(Height);
        Array.Copy(steps, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Depth; ++startByte;

        // Token is eight bytes at offsets 894 to 901.
        byte[] serialNumberMain = BitConverter.GetBytes(Token);
        Array.Copy(serialNumberMain, 0, output, startByte, 8);
        startByte += 8;

        byte[] offsetBytes = BitConverter.GetBytes(Offset);
        Array.Copy(offsetBytes, 0, output, startByte, 2);
        startByte += 2;

        byte[] strideBytes = BitConverter.GetBytes(Stride);
        Array.Copy(strideBytes, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Layer; ++startByte;
        output[startByte] = Lane; ++startByte;

        byte[] gainBytes = BitConverter.GetBytes(Gain);
        Array.Copy(gainBytes, 0, output, startByte, 2);
        startByte += 2;

        byte[] biasBytes = BitConverter.GetBytes(Bias);
        Array.Copy(biasBytes, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Shift; ++startByte;

        // Hash is eight bytes at offsets 913 to 920.
        byte[] serialNumberHead = BitConverter.GetBytes(Hash);
        Array.Copy(serialNumberHead, 0, output, startByte, 8);
        startByte += 8;

        byte[] spanBytes = BitConverter.GetBytes(Span);
        Array.Copy(spanBytes, 0, output, startByte, 2);
        startByte += 2;

        byte[] windowBytes = BitConverter.GetBytes(Window);
        Array.Copy(windowBytes, 0, output, startByte, 2);
        startByte += 2;
        output[startByte] = Marker; ++startByte;

        Array.Copy(Caption, 0, output, startByte, 18);
        startByte += 18;

        byte[] temp2 = BitConverter.GetBytes(Weight);
        Array.Copy(temp2, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Bank; ++startByte;
        output[startByte] = Page; ++startByte;

        byte[] stepBytes = BitConverter.GetBytes(Step);
        Array.Copy(stepBytes, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Route; ++startByte;
        output[startByte] = Zone; ++startByte;
        output[startByte] = Stage; ++startByte;
        output[startByte] = Index; ++startByte;

        // Delay is four bytes at offsets 954 to 957.
        byte[] mainOptions = BitConverter.GetBytes(Delay);
        Array.Copy(mainOptions, 0, output, startByte, 4);
        startByte += 4;

        byte[] burstBytes = BitConverter.GetBytes(Burst);
        Array.Copy(burstBytes, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Pulse; ++startByte;
        output[startByte] = Trim; ++startByte;
        output[startByte] = Fade; ++startByte;

        byte[] rateBytes = BitConverter.GetBytes(Rate);
        Array.Copy(rateBytes, 0, output, startByte, 4);
        startByte += 4;

        byte[] limitBytes = BitConverter.GetBytes(Limit);
        Array.Copy(limitBytes, 0, output, startByte, 4);
        startByte += 4;

        byte[] cycleBytes = BitConverter.GetBytes(Cycle);
        Array.Copy(cycleBytes, 0, output, startByte, 4);
        startByte += 4;

        output[startByte] = Spin; ++startByte;
        output[startByte] = Lock; ++startByte;
        output[startByte] = Gate; ++startByte;
        output[startByte] = Latch; ++startByte;

        byte[] cueBytes = BitConverter.GetBytes(Cue);
        Array.Copy(cueBytes, 0, output, startByte, 2);
        startByte += 2;

        output[startByte] = Scale; ++startByte;
        // Tint sits at offset 982 and Dim at 984, the two fields that default to 0xff.
        output[startByte] = Tint; ++startByte;
        output[startByte] = Hue; ++startByte;
        output[startByte] = Dim; ++startByte;
        output[startByte] = Chroma; ++startByte;
        output[startByte] = Glow; ++startByte;
        output[startByte] = Flare; ++startByte;

        // Trailer fills offsets 988 to 1051, after which startByte equals 1052, the array's
        // length.
        Array.Copy(Trailer, 0, output, startByte, 64);
        startByte += 64;

        // Each call returns a new array, so callers may keep or change it without affecting the
        // struct.
        return output;
    }

    /// <summary>
    /// Reads the fields back in the same order and widths that ToBytes writes them; data must hold
    /// at least 1052 bytes or a BitConverter read or Array.Copy throws, and bytes beyond 1052 are
    /// not read.
    /// </summary>
    public static SerializedPacket FromBytes(byte[] data)  // Deserialization (byte[] -> struct)
    {
        // Starting from the constructed packet supplies the Label, Payload, Caption and Trailer
        // arrays that the Array.Copy calls below fill.
        SerializedPacket result = new SerializedPacket();
        int startByte = 0;

        // BitConverter reads in host byte order, which matches ToBytes when both run on machines
        // of the same endianness.
        result.Sequence = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Timestamp = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Length = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Serial = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Channel = data[startByte]; ++startByte;
        result.Priority = data[startByte]; ++startByte;
        result.Flags = data[startByte]; ++startByte;
        result.Reserved = data[startByte]; ++startByte;
        result.Mode = data[startByte]; ++startByte;

        result.Source = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        // startByte moves past Origin's four bytes so that Port is read from offset 25, where
        // ToBytes wrote it.
        result.Origin = PackedHeader.FromBytes(data);
        startByte += 4;

        result.Port = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Status = data[startByte]; ++startByte;
        result.Kind = data[startByte]; ++startByte;

        // Label is filled from offsets 29 to 46 of data into the 18-byte array the constructor
        // allocated.
        Array.Copy(data, startByte, result.Label, 0, 18);
        startByte += 18;

        result.Count = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Group = data[startByte]; ++startByte;
        result.Level = data[startByte]; ++startByte;
        result.Rank = data[startByte]; ++startByte;

        // startByte moves past the 577-byte Header block so that Payload is read from offset 629.
        result.Header = PackedSettings.FromBytes(data);
        startByte += 577;

        // Payload is filled from offsets 629 to 884.
        Array.Copy(data, startByte, result.Payload, 0, 256);
        startByte += 256;

        result.Code = data[startByte]; ++startByte;
        result.Tag = data[startByte]; ++startByte;
        result.Slot = data[startByte]; ++startByte;
        result.Phase = data[startByte]; ++startByte;

        result.Width = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Height = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Depth = data[startByte]; ++startByte;

        result.Token = BitConverter.ToUInt64(data, startByte);
        startByte += 8;

        result.Offset = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Stride = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Layer = data[startByte]; ++startByte;
        result.Lane = data[startByte]; ++startByte;

        result.Gain = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Bias = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Shift = data[startByte]; ++startByte;

        result.Hash = BitConverter.ToUInt64(data, startByte);
        startByte += 8;

        result.Span = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Window = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Marker = data[startByte]; ++startByte;

        // Caption is filled from offsets 926 to 943.
        Array.Copy(data, startByte, result.Caption, 0, 18);
        startByte += 18;

        result.Weight = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Bank = data[startByte]; ++startByte;
        result.Page = data[startByte]; ++startByte;

        result.Step = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Route = data[startByte]; ++startByte;
        result.Zone = data[startByte]; ++startByte;
        result.Stage = data[startByte]; ++startByte;
        result.Index = data[startByte]; ++startByte;

        result.Delay = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Burst = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Pulse = data[startByte]; ++startByte;
        result.Trim = data[startByte]; ++startByte;
        result.Fade = data[startByte]; ++startByte;

        result.Rate = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Limit = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Cycle = BitConverter.ToUInt32(data, startByte);
        startByte += 4;

        result.Spin = data[startByte]; ++startByte;
        result.Lock = data[startByte]; ++startByte;
        result.Gate = data[startByte]; ++startByte;
        result.Latch = data[startByte]; ++startByte;

        result.Cue = BitConverter.ToUInt16(data, startByte);
        startByte += 2;

        result.Scale = data[startByte]; ++startByte;
        result.Tint = data[startByte]; ++startByte;
        result.Hue = data[startByte]; ++startByte;
        result.Dim = data[startByte]; ++startByte;
        result.Chroma = data[startByte]; ++startByte;
        result.Glow = data[startByte]; ++startByte;
        result.Flare = data[startByte]; ++startByte;

        // Trailer is read last, from offsets 988 to 1051.
        Array.Copy(data, startByte, result.Trailer, 0, 64);
        startByte += 64;

        // The struct is returned by value, but its array fields still refer to the arrays filled
        // above.
        return result;
    }

    // Names the DeviceInfoPacket callers use (joined from src/DeviceInfoPacket.cs).
    public ushort Revision { get => Sequence; set => Sequence = value; }
    /// <summary>
    /// Interval reads and writes Port, so it serializes at offsets 25 and 26.
    /// </summary>
    public ushort Interval { get => Port; set => Port = value; }
    /// <summary>
    /// Speed is Kind, offset 28.
    /// </summary>
    public byte Speed { get => Kind; set => Kind = value; }
    /// <summary>
    /// Enabled is Level, offset 50.
    /// </summary>
    public byte Enabled { get => Level; set => Level = value; }
    /// <summary>
    /// Locked is Rank, offset 51.
    /// </summary>
    public byte Locked { get => Rank; set => Rank = value; }
    /// <summary>
    /// Curve is Depth, offset 893.
    /// </summary>
    public byte Curve { get => Depth; set => Depth = value; }
    /// <summary>
    /// EndPoint is a ushort alias for Stride, offsets 904 and 905.
    /// </summary>
    public ushort EndPoint { get => Stride; set => Stride = value; }
    /// <summary>
    /// Repeat is Layer, offset 906.
    /// </summary>
    public byte Repeat { get => Layer; set => Layer = value; }
    /// <summary>
    /// Hold is Window, offsets 923 and 924.
    /// </summary>
    public ushort Hold { get => Window; set => Window = value; }
    /// <summary>
    /// Title returns the Caption array itself, so writing its elements changes Caption; assigning a
    /// new array replaces Caption, and ToBytes then copies 18 bytes from it.
    /// </summary>
    public byte[] Title { get => Caption; set => Caption = value; }
    /// <summary>
    /// Order is Weight, offsets 944 and 945.
    /// </summary>
    public ushort Order { get => Weight; set => Weight = value; }
    /// <summary>
    /// Saturation is Trim, offset 961.
    /// </summary>
    public byte Saturation { get => Trim; set => Trim = value; }
    /// <summary>
    /// Position is Rate, four bytes at offsets 963 to 966.
    /// </summary>
    public uint Position { get => Rate; set => Rate = value; }
    /// <summary>
    /// Mask is Glow, offset 986.
    /// </summary>
    public byte Mask { get => Glow; set => Glow = value; }
    /// <summary>
    /// Footer is Flare, offset 987.
    /// </summary>
    public byte Footer { get => Flare; set => Flare = value; }
    /// <summary>
    /// Notes returns or replaces the Trailer array, whose first 64 bytes ToBytes copies.
    /// </summary>
    public byte[] Notes { get => Trailer; set => Trailer = value; }
}
