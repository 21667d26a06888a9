using FenbeRa.Performance;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class ColorRGBWTests
{
    [Fact]
    public void HsvWithWhiteMovesTheCommonPartOfRgbIntoW()
    {
        // Half-saturated red is RGB (1, .5, .5): the shared .5 goes to W, the rest stays in R.
        var pastelRed = ColorRGBW.FromHSVWithW(0, 0.5f, 1);

        Assert.Equal(new ColorRGBW(128, 0, 0, 128), pastelRed);
    }
}
