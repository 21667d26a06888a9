using System;
using FenbeRa.ArtNet;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class ArtNetTests
{
    [Fact]
    public void DmxPacketForAUniverseHasTheArtDmxLayout()
    {
        var packet = new ArtNetOutPacket();

        packet.InitAndGetArray(7, 1, 3, 512, out var buffer, out var start);
        buffer[start] = 255;
        buffer[start + 511] = 17;
        var bytes = packet.BA.ToArray();

        Assert.Equal(18, start);
        Assert.Equal(530, bytes.Length);
        Assert.Equal("Art-Net\0"u8.ToArray(), bytes[..8]);
        // OpOutput 0x5000 low byte first, protocol 14 high byte first, sequence, physical,
        // universe low byte first, length 512 high byte first
        Assert.Equal(new byte[] { 0x00, 0x50, 0, 14, 7, 1, 3, 0, 0x02, 0x00 }, bytes[8..18]);
        Assert.Equal(255, bytes[18]);
        Assert.Equal(17, bytes[529]);
    }
}
