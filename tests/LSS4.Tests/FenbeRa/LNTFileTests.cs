using System;
using System.Drawing;
using System.IO;
using System.Linq;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.LEDNET3.LNTFiles;
using FenbeRa.LEDNET3.LNTFiles.LN2;
using FenbeRa.LEDNET3.LNTFiles.LNT;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.Performance;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class LNTFileTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lnt-tests").FullName + Path.DirectorySeparatorChar;

    public void Dispose() => Directory.Delete(_dir, true);

    private static RGBWFrame Frame(byte shade)
    {
        var rgb = new RGBWStrip { Type = StripType.AvTypes.D705Normal, StripIndex = 0 };
        rgb.Pixels = Enumerable.Range(0, 5).Select(i => new ColorRGBW((byte)(shade + i), 2, 3)).ToArray();
        var rgbw = new RGBWStrip { Type = StripType.AvTypes.WS2811_RGBW, StripIndex = 1 };
        rgbw.Pixels = Enumerable.Range(0, 3).Select(i => new ColorRGBW(4, 5, (byte)(shade + i), 9)).ToArray();
        var distributor = new RGBWDistributor { OutputIndex = 2 };
        distributor.Strips.Add(rgb);
        distributor.Strips.Add(rgbw);
        var frame = new RGBWFrame();
        frame.AddOutput(distributor);
        return frame;
    }

    private static void AssertSameFrame(RGBWFrame expected, RGBWFrame actual)
    {
        Assert.NotNull(actual);
        var e = expected.Distributors.Single();
        var a = actual.Distributors.Single();
        Assert.Equal(e.OutputIndex, a.OutputIndex);
        Assert.Equal(e.Strips.Count, a.Strips.Count);
        for (int s = 0; s < e.Strips.Count; s++)
        {
            Assert.Equal(e.Strips[s].Type, a.Strips[s].Type);
            Assert.Equal(e.Strips[s].StripIndex, a.Strips[s].StripIndex);
            Assert.Equal(e.Strips[s].Pixels.Select(p => (p.R, p.G, p.B, p.W)), a.Strips[s].Pixels.Select(p => (p.R, p.G, p.B, p.W)));
        }
    }

    [Fact]
    public void LntFileIsWrittenAndReadBack()
    {
        var file = _dir + "show.lnt";
        var writer = new FileWriterLNT { FPS = 30 };
        Assert.True(writer.Init(file));
        Assert.True(writer.SaveFrame(Frame(10)));
        Assert.True(writer.SaveFrame(Frame(20)));
        writer.Close();

        var reader = LNTFileUtils.TryToOpenFile(file);

        Assert.IsType<FileReaderLNT>(reader);
        Assert.Equal(2, reader.NumOfFrames);
        Assert.Equal(30, reader.FPS);
        AssertSameFrame(Frame(10), reader.GetNextFrame());
        AssertSameFrame(Frame(20), reader.GetNextFrame());
        Assert.Null(reader.GetNextFrame());
        Assert.True(reader.GotoFrame(1));
        AssertSameFrame(Frame(20), reader.GetNextFrame());
        reader.Close();
    }

    [Fact]
    public void Ln2FileIsWrittenAndReadBackWithItsPixelMap()
    {
        var file = _dir + "show.ln2";
        var strip = new VRStrip { Type = StripType.AvTypes.D705Normal, StripIndex = 0 };
        strip.Points.AddRange(new[] { new PointF(1.5f, 2), new PointF(3, 4.25f) });
        var distr = new VRDistr { DistrIndex = 2 };
        distr.Strips.Add(strip);
        var map = new VREthernet();
        map.Distributors.Add(distr);

        var writer = new FileWriterLN2 { FPS = 25, TempPath = _dir };
        Assert.True(writer.Init(file, map), writer.LastError);
        Assert.True(writer.SaveFrame(Frame(10)));
        Assert.True(writer.SaveFrame(Frame(20)));
        Assert.True(writer.Close(), writer.LastError);

        var reader = LNTFileUtils.TryToOpenFile(file);

        Assert.IsType<FileReaderLN2>(reader);
        Assert.Equal(2, reader.NumOfFrames);
        Assert.Equal(25, reader.FPS);
        var readStrip = reader.GetVisualRep().Distributors.Single().Strips.Single();
        Assert.Equal(strip.Points, readStrip.Points);
        Assert.True(reader.GotoFrame(1));
        AssertSameFrame(Frame(20), reader.GetNextFrame());
        Assert.True(reader.GotoFrame(0));
        AssertSameFrame(Frame(10), reader.GetNextFrame());
        reader.Close();
    }

    [Fact]
    public void FilesOfNeitherKindAreNotOpened()
    {
        var file = _dir + "junk.ln2";
        File.WriteAllBytes(file, Enumerable.Repeat((byte)0x41, 100).ToArray());

        Assert.Null(LNTFileUtils.TryToOpenFile(file));
        Assert.Null(LNTFileUtils.TryToOpenFile(_dir + "missing.lnt"));
    }
}
