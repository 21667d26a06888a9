using FenbeRa.SystemUtils;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class ChecksumTests
{
    [Fact]
    public void SimpleChecksumAddsEachByteToItsOffsetWithinTheRange()
    {
        var data = new byte[] { 9, 5, 5, 200 };

        // range [1,3): (0+5)+(1+5)
        Assert.Equal(11u, Checksum.CountSimpleChecksum(data, 1, 2));
    }
}
