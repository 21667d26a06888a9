using FenbeRa.Performance;
using Xunit;

namespace LSS4.Tests.LSS;

// Colour job: a colour balance preset's calibrated colours change the colour an output sends.
public class LooseACColorTests
{
    [Fact]
    public void ACalibratedRedChangesAPureRedOutput()
    {
        var preset = new ColorBalancePreset();
        preset.InitializeDefaults();
        preset.SetChannelColor((int)ColorBalancePreset.RgbColor.Red, new byte[] { 200, 0, 0 });

        var red = new ColorRGBW(255, 0, 0, 0);
        preset.ApplyColorBalance(ref red);
        Assert.Equal(200, red.R);
        Assert.Equal(0, red.G);

        // Black is sent unchanged, whatever the calibration.
        var black = new ColorRGBW(0, 0, 0, 0);
        preset.ApplyColorBalance(ref black);
        Assert.Equal(0, black.R);
    }
}
