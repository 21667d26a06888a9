using System;
using System.IO;
using Xunit;

namespace LSS4.Tests.LSS;

public class LooseDLExportTests
{
    // The LDM writer behind the U-disk export: slot 0 opens EFF001.LDM with the frame rate in the
    // header, each packet is one frame, and finishing writes the frame count at offset 4.
    [Fact]
    public void LdmFileHoldsEachPacketAndItsFrameCount()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ldm-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var writer = new LdmFileWriter(dir);
            Assert.True(writer.MatchesColor(0, 30, 8));
            Assert.True(writer.MatchesBuffer(new byte[] { 1, 2, 3 }));
            Assert.True(writer.MatchesBuffer(new byte[] { 4, 5, 6 }));
            writer.Flush();

            byte[] file = File.ReadAllBytes(Path.Combine(dir, "EFF001.LDM"));
            Assert.Equal("LDMX", System.Text.Encoding.ASCII.GetString(file, 0, 4));
            Assert.Equal(2, BitConverter.ToUInt16(file, 4));
            Assert.Equal(30, BitConverter.ToUInt16(file, 6));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, file[32..]);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
