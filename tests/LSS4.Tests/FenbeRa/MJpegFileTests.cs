using System.IO;
using System.Text;
using FenbeRa.Video.MJpeg;
using SkiaSharp;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class MJpegFileTests
{
    static void Chunk(BinaryWriter w, string id, byte[] data)
    {
        w.Write(Encoding.ASCII.GetBytes(id));
        w.Write(data.Length);
        w.Write(data);
        if ((data.Length & 1) == 1) w.Write((byte)0);
    }

    static byte[] List(string type, params byte[][] chunks)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes(type));
        foreach (var c in chunks) w.Write(c);
        return ms.ToArray();
    }

    static byte[] ChunkBytes(string id, byte[] data)
    {
        var ms = new MemoryStream();
        Chunk(new BinaryWriter(ms), id, data);
        return ms.ToArray();
    }

    [Fact]
    public void AviWithJpegFramesOpensWithItsFramesSizeAndRate()
    {
        using var bitmap = new SKBitmap(6, 4);
        bitmap.Erase(SKColors.Red);
        byte[] jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        var avih = new byte[56];
        System.BitConverter.GetBytes(40000).CopyTo(avih, 0); // 25 frames per second

        var body = new MemoryStream();
        var bw = new BinaryWriter(body);
        bw.Write(Encoding.ASCII.GetBytes("AVI "));
        Chunk(bw, "LIST", List("hdrl", ChunkBytes("avih", avih)));
        Chunk(bw, "LIST", List("movi", ChunkBytes("00dc", jpeg), ChunkBytes("00dc", jpeg)));
        string path = Path.GetTempFileName();
        try
        {
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(Encoding.ASCII.GetBytes("RIFF"));
                file.Write((int)body.Length);
                file.Write(body.ToArray());
            }

            var reader = new MJpegFileReader();
            Assert.True(reader.Open(path));
            Assert.Equal(2, reader.NumOfFrames);
            Assert.Equal((6, 4), (reader.Width, reader.Height));
            Assert.Equal(25, reader.FrameRate, 6);
            using var second = reader.ReadBitmap(1);
            Assert.Equal(6, second!.Width);
            reader.Close();
        }
        finally
        {
            File.Delete(path);
        }
    }
}
