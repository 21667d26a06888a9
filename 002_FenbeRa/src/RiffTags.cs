/*
 * Holds the constants for reading AVI/RIFF data. These include flag bits for the main AVI header,
 * stream headers and index entries, and chunk and list identifiers packed by RiffParser.ToFourCC.
 * They are static readonly rather than const, so they are computed when the class is first used.
 * Flags are tested with a bitwise AND against a header or index field.
 */
using System;

#pragma warning disable IDE1006 // 命名样式
#pragma warning restore IDE1006 // 命名样式
internal sealed class RiffTags
{
    #pragma warning disable      IDE1006 // 命名样式

    #region RIFF Tags
    /// <summary>
    /// In hex: 16 = 0x10, 32 = 0x20, 256 = 0x100, 2048 = 0x800, 65536 = 0x10000, 131072 = 0x20000;
    /// for example, (flags &amp; AviHasIndex) != 0.
    /// </summary>
    public static readonly Int32 AviHasIndex = 16;
    public static readonly Int32 AviMustUseIndex = 32;
    public static readonly Int32 AviIsInterleaved = 256;
    public static readonly Int32 AviTrustChunkType = 2048;
    public static readonly Int32 AviWasCaptureFile = 65536;
    public static readonly Int32 AviCopyrighted = 131072;
    /// <summary>
    /// Stream-header flag bits, tested in the same way as the AVI header flags above.
    /// </summary>
    public static readonly Int32 StreamDisabled = 1;
    public static readonly Int32 StreamVideoPaletteChanges = 65536;
    /// <summary>
    /// Index-entry flags; IndexCompressor is 0x0FFF0000, a mask spanning bits 16 through 27 rather
    /// than a single bit.
    /// </summary>
    public static readonly Int32 IndexList = 1;
    public static readonly Int32 IndexKeyFrame = 16;
    public static readonly Int32 IndexNoTime = 256;
    public static readonly Int32 IndexCompressor = 268369920;
    public static readonly Int32 Reserved7 = 7;
    public static readonly Int32 Reserved8 = 8;

    /// <summary>
    /// Each tag is a four-character string packed into an Int32 by ToFourCC, so it can be compared
    /// directly with an identifier read from the file.
    /// </summary>
    public static readonly Int32 Riff = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("RIFF");
    public static readonly Int32 List = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("LIST");
    public static readonly Int32 HeaderList = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("hdrl");
    public static readonly Int32 MovieList = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("movi");
    public static readonly Int32 AviHeader = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("avih");
    public static readonly Int32 Junk = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("JUNK");
    public static readonly Int32 Index = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("idx1");
    public static readonly Int32 StreamList = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("strl");
    /// <summary>
    /// These tags keep '#' in the first two characters, unlike Stream0CompressedVideo below, which
    /// spells them out as 00.
    /// </summary>
    public static readonly Int32 CompressedVideo = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("##dc");
    public static readonly Int32 UncompressedVideo = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("##db");
    public static readonly Int32 Text = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("##tx");
    public static readonly Int32 AudioData = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("##wb");
    public static readonly Int32 AmvHeader = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("amvh");
    public static readonly Int32 AmvStream = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("amvs");
    /// <summary>
    /// A plain number (0x55), not a FourCC like its neighbours; it is the standard WAVE format tag
    /// for MPEG Layer-3.
    /// </summary>
    public static readonly Int32 WaveFormatMp3 = 85;
    public static readonly Int32 Stream0CompressedVideo = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("00dc");
    public static readonly Int32 AmvFrame = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("amvf");
    public static readonly Int32 StreamHeader = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("strh");
    public static readonly Int32 StreamFormat = FenbeRa.Video.MJpeg.RiffParser.ToFourCC("strf");
    #endregion
    #pragma warning restore      IDE1006 // 命名样式
}
