using System;
using System.Collections.Generic;
using System.IO;
using FenbeRa.Cryptography;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class MiniLZOTests
{
    [Fact]
    public void CompressedFrameUnpacksToTheSameBytes()
    {
        var frame = new byte[3000];
        for (int i = 0; i < frame.Length; i++)
        {
            frame[i] = (byte)(i % 7 == 0 ? i / 7 : i % 3);
        }

        MiniLZO.Compress(frame, out var packed);
        var unpacked = new byte[frame.Length];

        Assert.True(packed.Length < frame.Length / 2);
        Assert.Equal(frame.Length, MiniLZO.Decompress(packed, unpacked));
        Assert.Equal(frame, unpacked);
    }

    [Fact]
    public void RepeatsFarBackAndLongLiteralRunsSurviveTheRoundTrip()
    {
        // 20000 random bytes (one long literal run), then the first 5000 again from 20000 back:
        // only an M4 match (more than 0x4000 back) reaches them.
        var frame = new byte[25000];
        new Random(3).NextBytes(frame.AsSpan(0, 20000));
        Array.Copy(frame, 0, frame, 20000, 5000);

        MiniLZO.Compress(frame, out var packed);
        var unpacked = new byte[frame.Length];

        Assert.True(packed.Length < 20500);
        Assert.Equal(frame.Length, MiniLZO.Decompress(packed, unpacked));
        Assert.Equal(frame, unpacked);
    }

    [Fact]
    public void UnpacksAStreamOfTheReferenceLzo1xCodec()
    {
        // liblzo2's lzo1x_1 output for ("LEDN" + bytes 0..11) x 6 + "xyz" x 10: a literal run,
        // then M3 and M2 matches and literals carried in a match's low bits.
        var stream = Convert.FromHexString("0d4c45444e000102030405060708090a0b202f3f0078797a2a08000c78797a78797a78797a78797a78797a110000");
        var expected = new List<byte>();
        for (int i = 0; i < 6; i++)
        {
            expected.AddRange("LEDN"u8.ToArray());
            for (byte b = 0; b < 12; b++) expected.Add(b);
        }
        for (int i = 0; i < 10; i++) expected.AddRange("xyz"u8.ToArray());

        var unpacked = new byte[expected.Count];

        Assert.Equal(expected.Count, MiniLZO.Decompress(stream, unpacked));
        Assert.Equal(expected.ToArray(), unpacked);
    }

    [Fact]
    public void CutOrOversizedStreamsAreRejected()
    {
        var frame = new byte[500];
        for (int i = 0; i < frame.Length; i++) frame[i] = (byte)(i % 10);
        MiniLZO.Compress(frame, out var packed);

        // cut before the end marker
        Assert.Throws<InvalidDataException>(() => MiniLZO.Decompress(packed[..^3], new byte[frame.Length]));
        // output buffer smaller than the frame
        Assert.Throws<InvalidDataException>(() => MiniLZO.Decompress(packed, new byte[frame.Length - 1]));
    }
}
