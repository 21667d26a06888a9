/*
 * Value types laid out for unmanaged memory: sequential layout with Pack = 1 keeps fields in
 * declaration order with no padding, and some records embed others inline (ShortIntRecord in
 * PairRecord, ShortQuad in LargeHeader).
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct DataBlock
{
    public int Length;
    /// <summary>
    /// Marshaled as 244 ints stored inline, so the struct occupies 4 + 244 × 4 = 980 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 244)]
    public int[] Values;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct Quadruple
{
    public int First;
    public int Second;
    public int Third;
    public int Fourth;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct PairRecord
{
    /// <summary>
    /// Embedded inline: its 8 bytes come first, putting Flags at offset 8 and Reserved at 12, for
    /// 16 bytes in all.
    /// </summary>
    private ShortIntRecord Header;
    public int Flags;
    public int Reserved;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct LargeHeader
{
    public int Major;
    public int Minor;
    public int Checksum;
    public short Revision;
    public short Build;
    public int Offset;
    public int Length;
    public int Alignment;
    public int Attributes;
    public int Entries;
    public int Capacity;
    public int Reserved;
    public int Trailer;
    /// <summary>
    /// Inline 8-byte ShortQuad at offset 48, making the struct 56 bytes.
    /// </summary>
    public ShortQuad Quad;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct MidHeader
{
    public short Type;
    public short Class;
    public int Timestamp;
    public int Serial;
    public short Status;
    public short Priority;
    /// <summary>
    /// Pack = 1 leaves no trailing padding, so this struct is 18 bytes rather than 20.
    /// </summary>
    public short Flags;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct IntBlock
{
    public int Alpha;
    public int Beta;
    public int Gamma;
    public int Delta;
    public int Epsilon;
    public int Zeta;
    public int Eta;
    public int Theta;
    public int Iota;
    public int Kappa;
    public int Lambda;
    public int Mu;
    public int Nu;
    public int Xi;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ShortQuad
{
    public short Alpha;
    public short Beta;
    public short Gamma;
    public short Delta;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ShortIntRecord
{
    public short Major;
    public short Minor;
    public int Span;
}
