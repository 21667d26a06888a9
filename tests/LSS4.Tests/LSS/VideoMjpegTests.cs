using System;
using System.Diagnostics;
using System.IO;
using FenbeRa.Video.FFMpeg;
using Xunit;

namespace LSS4.Tests.LSS;

public class VideoMjpegTests
{
    // The MJPEG conversion of IGMjpegFileConverterDialog: FenbeRa's converter probes the clip,
    // scales it into the dialog's size limits and writes a stream of JPEG frames through ffmpeg.
    [Fact]
    public void ConvertToMJpegScalesAClipIntoTheLimitsAndKeepsEveryFrame()
    {
        if (!RunsOnPath("ffmpeg"))
            return; // the job needs the system's ffmpeg (Debian's package); without it there is nothing to run

        string dir = Directory.CreateTempSubdirectory("lss-mjpeg").FullName;
        string input = Path.Combine(dir, "clip.mp4");
        string output = Path.Combine(dir, "clip.mjpeg");
        Run("ffmpeg", $"-y -f lavfi -i testsrc=size=320x240:rate=50 -t 3 -pix_fmt yuv420p \"{input}\"");

        var info = FFMpegUtils.GetVideoInfo(input);
        Assert.Equal(320, info.width);
        Assert.Equal(240, info.height);

        var converter = new ConvertToMJpeg(null!) { MaxWidth = 160, MaxHeight = 160 };
        Assert.True(converter.Convert(input, output, true));

        string frames = Run("ffprobe", $"-v error -count_frames -select_streams v:0 -show_entries stream=width,height,nb_read_frames -of csv=p=0 \"{output}\"");
        Assert.Equal("160,120,150", frames.Trim());
        Directory.Delete(dir, true);
    }

    private static bool RunsOnPath(string tool)
    {
        try { Run(tool, "-version"); return true; }
        catch (System.ComponentModel.Win32Exception) { return false; }
    }

    private static string Run(string file, string args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var err = p.StandardError.ReadToEndAsync();
        string text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        _ = err.Result;
        return text;
    }
}
