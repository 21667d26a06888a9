using FenbeRa.Performance;
using Xunit;

namespace LSS4.Tests.LSS;

public class VideoColorBalanceTests
{
    // The colour balance of ColorBalanceWindow as the output applies it: a calibrated primary
    // (the RGB cube's red) replaces that colour at full brightness and keeps its share at a lower
    // one; an uncalibrated preset leaves colours as they are.
    [Fact]
    public void ACalibratedRedBalancesRedAtEveryBrightness()
    {
        var preset = new ColorBalancePreset();
        preset.InitializeDefaults();

        var untouched = new ColorRGBW(255, 0, 0);
        preset.ApplyColorBalance(ref untouched);
        Assert.Equal((255, 0, 0), (untouched.R, untouched.G, untouched.B));

        preset.SetChannelColor((int)ColorBalancePreset.RgbColor.Red, new byte[] { 200, 0, 30 });

        var full = new ColorRGBW(255, 0, 0);
        preset.ApplyColorBalance(ref full);
        Assert.Equal((200, 0, 30), (full.R, full.G, full.B));

        var half = new ColorRGBW(128, 0, 0);
        preset.ApplyColorBalance(ref half);
        Assert.Equal((100, 0, 15), (half.R, half.G, half.B));
    }
}
