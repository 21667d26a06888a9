using System;
using System.IO;
using System.Text;
using Xunit;

namespace LSS4.Tests.LSS;

// HeaderReader and its WaveFileInfo are joined to FileHeaderReader and its FileHeader, the reader
// AudioSynchronizer takes a music file's length from.
public class WaveHeaderJoinTests
{
    private static string WriteWaveHeader(ushort channels, uint sampleRate, ushort bitsPerSample, uint dataBytes)
    {
        ushort blockAlign = (ushort)(channels * bitsPerSample / 8);
        string path = Path.Combine(Path.GetTempPath(), "lss4-wave-" + Guid.NewGuid().ToString("N") + ".wav");
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36u + dataBytes);
            writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16u);
            writer.Write((ushort)1);
            writer.Write(channels);
            writer.Write(sampleRate);
            writer.Write(sampleRate * blockAlign);
            writer.Write(blockAlign);
            writer.Write(bitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(dataBytes);
        }
        return path;
    }

    [Fact]
    public void ReadsTheFormatFieldsOfAWaveHeaderInFileOrder()
    {
        string path = WriteWaveHeader(2, 44100, 16, 176400);
        try
        {
            Assert.True(FileHeaderReader.TryReadHeader(out FileHeaderReader.FileHeader header, path));

            Assert.Equal(BitConverter.ToUInt32(Encoding.ASCII.GetBytes("RIFF"), 0), header.FirstUInt32);
            Assert.Equal("WAVE", new string(header.SignatureOne));
            Assert.Equal("fmt ", new string(header.SignatureTwo));
            Assert.Equal("data", new string(header.SignatureThree));
            Assert.Equal(36u + 176400u, header.SecondUInt32);
            Assert.Equal((ushort)2, header.SecondUInt16);
            Assert.Equal(44100u, header.FourthUInt32);
            Assert.Equal((ushort)4, header.ThirdUInt16);
            Assert.Equal((ushort)16, header.FourthUInt16);
            Assert.Equal(176400u, header.SixthUInt32);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void AMissingFileIsReportedAndLeavesAnEmptyHeader()
    {
        string path = Path.Combine(Path.GetTempPath(), "lss4-wave-missing-" + Guid.NewGuid().ToString("N") + ".wav");

        Assert.False(FileHeaderReader.TryReadHeader(out FileHeaderReader.FileHeader header, path));
        Assert.Equal(0u, header.FourthUInt32);
        Assert.Null(header.SignatureOne);
    }
}
