using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FenbeRa.Video.FFMpeg;
using LSS.GUI.Tools;
using Xunit;

namespace LSS4.Tests.LSS;

public class VideoMjpegTests
{
    // The MJPEG conversion as IGMjpegUC (or a video dropped onto a bank) opens it: the dialog
    // names the converted file beside the clip, and FenbeRa's converter probes the clip, scales it
    // into the dialog's size limits and writes every frame as JPEG through ffmpeg, into the AVI
    // that a video layer's reader opens.
    [AvaloniaFact]
    public void TheConverterDialogWritesTheClipScaledIntoItsLimits()
    {
        if (!RunsOnPath("ffmpeg"))
            return; // the job needs the system's ffmpeg (Debian's package); without it there is nothing to run

        string dir = Directory.CreateTempSubdirectory("lss-mjpeg").FullName;
        string input = Path.Combine(dir, "clip.mp4");
        Run("ffmpeg", $"-y -f lavfi -i testsrc=size=320x240:rate=50 -t 3 -pix_fmt yuv420p \"{input}\"");

        var dialog = new IGMjpegFileConverterDialog(input);
        string? converted = null;
        dialog.VideoFileConverted += path => converted = path;
        dialog.Show();
        dialog.FindControl<NumericUpDown>("maxWidthNumericUpDown")!.Value = 160;
        dialog.FindControl<NumericUpDown>("maxHeightNumericUpDown")!.Value = 160;
        dialog.FindControl<Button>("stopButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        var until = DateTime.Now.AddSeconds(60);
        while (converted == null && DateTime.Now < until)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }

        Assert.Equal(Path.Combine(dir, "clip-160x160.mjpeg.avi"), converted);
        string frames = Run("ffprobe", $"-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"{converted}\"");
        Assert.Equal("mjpeg,160,120,150", frames.Trim());
        var reader = new global::FenbeRa.Video.MJpeg.MJpegFileReader();
        Assert.True(reader.Open(converted!)); // the reader a video layer plays the file with
        Assert.Equal(150, reader.NumOfFrames);
        reader.Close();
        Directory.Delete(dir, true);
    }

    // A file that is no video stops the conversion before ffmpeg runs: Convert answers false and
    // names the file in LastError, which the dialog shows.
    [Fact]
    public void ConvertToMJpegRefusesAFileThatIsNoVideo()
    {
        if (!RunsOnPath("ffmpeg"))
            return;

        string input = Path.Combine(Path.GetTempPath(), "lss-no-video.txt");
        File.WriteAllText(input, "not a video");
        string output = input + ".mjpeg";

        var converter = new ConvertToMJpeg(null!);
        Assert.False(converter.Convert(input, output, true));
        Assert.Contains("lss-no-video.txt", converter.LastError);
        Assert.False(File.Exists(output));
        File.Delete(input);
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
