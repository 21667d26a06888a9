using LSS.Data.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// MTC job: the rate bits of the quarter-frame message (piece 7, bits 1-2) are cast to SmpteFormat,
// and an MTC time's frames count at that rate.
public class ControlsMtcTests
{
    private static SmpteFormat FromPieceSeven(int value) => (SmpteFormat)((value & 0x6) >> 1);

    [Fact]
    public void QuarterFrameRateBitsGiveTheFrameRateTheTimeCountsIn()
    {
        var at25 = new MTCTime(1, 2, 3, FromPieceSeven(0x2), 12);
        Assert.Equal(SmpteFormat.MTC_FPS_25, at25.SMPTE);
        Assert.Equal(3_723_480L, at25.TimeInt64);

        var at30 = new MTCTime(0, 0, 0, FromPieceSeven(0x6), 15);
        Assert.Equal(SmpteFormat.MTC_FPS_30, at30.SMPTE);
        Assert.Equal(500, at30.Milisecond);

        Assert.Equal(SmpteFormat.MTC_FPS_24, FromPieceSeven(0x0));
        Assert.Equal(SmpteFormat.MTC_FPS_30_Drop, FromPieceSeven(0x4));
    }
}
