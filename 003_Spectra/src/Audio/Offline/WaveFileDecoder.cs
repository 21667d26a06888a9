/*
 * Reads a little-endian RIFF WAVE file into per-channel float arrays. Decode walks every chunk to
 * collect the format fields and locate the data chunk, then validates them. It reads the
 * interleaved frames, splitting them into one array per channel. ReadSample turns each stored
 * sample into a float, PCM scaled by its bit depth and IEEE float passed through. DecodedWaveFile
 * holds the result together with the source format fields.
 */
using System.Text;

namespace Spectra.Audio.Offline;

/// <summary>
/// Fully decoded PCM or float WAVE data.
/// </summary>
internal sealed class DecodedWaveFile
{
    /// <summary>
    /// Creates decoded WAVE data; <paramref name="channels"/> are the original non-interleaved channels.
    /// </summary>
    public DecodedWaveFile(
        int sampleRate,
        int channelCount,
        AudioSampleEncoding encoding,
        int bitsPerSample,
        float[][] channels)
    {
        SampleRate = sampleRate;
        ChannelCount = channelCount;
        Encoding = encoding;
        BitsPerSample = bitsPerSample;
        // The channel arrays are stored as given. FrameCount reads the first array's length, and
        // zero channels give 0 frames.
        Channels = channels;
    }

    /// <summary>
    /// Gets the audio sample rate.
    /// </summary>
    public int SampleRate { get; }

    /// <summary>
    /// Gets the original file channel count.
    /// </summary>
    public int ChannelCount { get; }

    /// <summary>
    /// Gets the decoded encoding.
    /// </summary>
    public AudioSampleEncoding Encoding { get; }

    /// <summary>
    /// Gets the source bits per sample.
    /// </summary>
    public int BitsPerSample { get; }

    /// <summary>
    /// Gets the original decoded channels.
    /// </summary>
    public float[][] Channels { get; }

    /// <summary>
    /// Gets the number of sample frames.
    /// </summary>
    public int FrameCount => Channels.Length == 0 ? 0 : Channels[0].Length;
}

/// <summary>
/// Supports PCM at 8, 16, 24 or 32 bits, 32-bit IEEE float, and extensible headers whose sub-format
/// is one of those.
/// </summary>
internal static class WaveFileDecoder
{
    private const ushort PcmFormat = 0x0001;
    private const ushort IeeeFloatFormat = 0x0003;
    private const ushort ExtensibleFormat = 0xFFFE;

    public static DecodedWaveFile Decode(string path)
    {
        // The whole data chunk is decoded into memory before returning.
        using var stream = File.OpenRead(path);
        using var reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true);
        if (ReadFourCc(reader) != "RIFF") throw new InvalidDataException("Only little-endian RIFF WAVE files are supported.");
        // The RIFF size field is ignored, and the chunk walk is bounded by the real stream length
        // instead.
        _ = reader.ReadUInt32();
        if (ReadFourCc(reader) != "WAVE") throw new InvalidDataException("The file is not a WAVE stream.");

        ushort formatTag = 0;
        ushort channels = 0;
        uint sampleRate = 0;
        ushort blockAlign = 0;
        ushort bitsPerSample = 0;
        long dataOffset = -1;
        uint dataSize = 0;

        // Each chunk has an 8-byte header. Bodies are padded to an even length, so a 3-byte chunk
        // advances 4 bytes.
        while (stream.Position + 8 <= stream.Length)
        {
            var id = ReadFourCc(reader);
            var size = reader.ReadUInt32();
            var bodyOffset = stream.Position;
            // The end offset is computed checked and compared with the file length, so a bad size
            // throws instead of seeking past the end.
            var next = checked(bodyOffset + size + (size & 1));
            if (next > stream.Length)
                throw new InvalidDataException($"WAVE chunk '{id}' extends beyond the file.");

            if (id == "fmt ")
            {
                // The first 16 bytes hold the basic format fields, and the byte-rate field is
                // skipped.
                if (size < 16)
                    throw new InvalidDataException("The WAVE format chunk is incomplete.");
                formatTag = reader.ReadUInt16();
                channels = reader.ReadUInt16();
                sampleRate = reader.ReadUInt32();
                _ = reader.ReadUInt32();
                blockAlign = reader.ReadUInt16();
                bitsPerSample = reader.ReadUInt16();
                // For extensible headers, the real format tag is read from the first two bytes of
                // the sub-format GUID. A chunk shorter than 40 bytes keeps the extensible tag and
                // is rejected later.
                if (formatTag == ExtensibleFormat && size >= 40)
                {
                    var extensionSize = reader.ReadUInt16();
                    if (extensionSize < 22)
                        throw new InvalidDataException("The extensible WAVE format chunk is incomplete.");
                    _ = reader.ReadUInt16(); // Valid bits per sample
                    _ = reader.ReadUInt32(); // Channel mask
                    formatTag = reader.ReadUInt16();
                }
            }
            else if (id == "data")
            {
                // Only the data chunk's location is noted here. With several data chunks the last
                // one wins, and a format chunk after data is still read.
                dataOffset = bodyOffset;
                dataSize = size;
            }

            stream.Position = next;
        }

        if (channels == 0 || sampleRate == 0 || blockAlign == 0 || bitsPerSample == 0)
            throw new InvalidDataException("The WAVE file does not contain a valid format chunk.");
        if (dataOffset < 0)
            throw new InvalidDataException("The WAVE file does not contain an audio data chunk.");
        if (formatTag != PcmFormat && formatTag != IeeeFloatFormat)
            throw new NotSupportedException($"WAVE format tag {formatTag} is not supported.");
        // blockAlign is bytes per frame, so the data must hold a whole number of frames.
        if (dataSize % blockAlign != 0)
            throw new InvalidDataException("The WAVE data length is not aligned to complete sample frames.");

        // For example, 192000 bytes of 16-bit stereo (blockAlign 4) gives 48000 frames.
        var frameCount = checked((int)(dataSize / blockAlign));
        var samples = new float[channels][];
        for (var ch = 0; ch < channels; ch++)
            samples[ch] = new float[frameCount];

        stream.Position = dataOffset;
        // Samples are interleaved frame by frame, one per channel, and split here into separate
        // arrays.
        for (var frame = 0; frame < frameCount; frame++)
        {
            for (var ch = 0; ch < channels; ch++)
                samples[ch][frame] = ReadSample(reader, formatTag, bitsPerSample);
        }

        return new DecodedWaveFile(
            checked((int)sampleRate),
            channels,
            formatTag == IeeeFloatFormat ? AudioSampleEncoding.Float32 : AudioSampleEncoding.PcmInteger,
            bitsPerSample,
            samples);
    }

    private static float ReadSample(BinaryReader reader, ushort formatTag, ushort bitsPerSample)
    {
        if (formatTag == IeeeFloatFormat)
        {
            if (bitsPerSample != 32)
                throw new NotSupportedException($"IEEE-float WAVE with {bitsPerSample} bits per sample is not supported.");
            return reader.ReadSingle();
        }

        // 8-bit data is unsigned around 128. Wider PCM is signed and divided by 2^(bits-1), so
        // values fall in [-1, 1).
        return bitsPerSample switch
        {
            8 => (reader.ReadByte() - 128) / 128f,
            16 => reader.ReadInt16() / 32768f,
            24 => ReadPcm24(reader) / 8_388_608f,
            32 => reader.ReadInt32() / 2_147_483_648f,
            _ => throw new NotSupportedException($"PCM WAVE with {bitsPerSample} bits per sample is not supported.")
        };
    }

    private static int ReadPcm24(BinaryReader reader)
    {
        // The three bytes are little-endian. When bit 23 is set the value is sign-extended, so
        // bytes FF FF FF become -1.
        int value = reader.ReadByte() | (reader.ReadByte() << 8) | (reader.ReadByte() << 16);
        return (value & 0x0080_0000) == 0 ? value : value | unchecked((int)0xFF00_0000);
    }

    private static string ReadFourCc(BinaryReader reader)
    {
        // Fewer than four bytes left means the header is truncated.
        var bytes = reader.ReadBytes(4);
        if (bytes.Length != 4)
            throw new EndOfStreamException();
        return Encoding.ASCII.GetString(bytes);
    }
}
