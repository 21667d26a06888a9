using System.Xml;
using FenbeRa.Performance;
using FenbeRa.Xml;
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

    // A configuration of the colour balance window (a new preset, as its Add Configuration makes)
    // is saved with the workspace and read back whole into a new preset: the calibrated colours in
    // their cube order and the four channel curves.
    [Fact]
    public void ASavedConfigurationReadsBackAndBalancesTheSame()
    {
        var preset = new ColorBalancePreset();
        preset.Name = "Stage left";
        preset.SetChannelColor((int)ColorBalancePreset.RgbColor.Green, new byte[] { 10, 180, 0 });
        preset.FadeG.AddPoint(128, 64);

        var doc = new XmlDocument();
        var root = doc.CreateElement("ColorBalance");
        doc.AppendChild(root);
        preset.SaveXml(new XmlSaveFile(doc, "balance.xml"), root);

        var loaded = new ColorBalancePreset();
        Assert.True(loaded.LoadXml(new XmlLoadFile(doc, "balance.xml"), root));
        Assert.Equal("Stage left", loaded.Name);

        var expected = new ColorRGBW(0, 255, 0);
        preset.ApplyColorBalance(ref expected);
        var actual = new ColorRGBW(0, 255, 0);
        loaded.ApplyColorBalance(ref actual);
        Assert.Equal((expected.R, expected.G, expected.B), (actual.R, actual.G, actual.B));
        Assert.NotEqual((byte)180, actual.G);
    }
}
