using SkiaSharp;

namespace FenbeRa.Video.SampleGrabbers;

/// <summary>
/// Reads the frames of one video file: its rate, length and size, a position as time (ms) or
/// frame, and GrabImage, which returns the frame at the position and moves on to the next.
/// </summary>
public interface IVideoSampleGrabber
{
    double Fps { get; }

    long FramesCount { get; }

    uint FrameWidth { get; }

    uint FrameHeight { get; }

    long Time { get; set; }

    long Frame { get; set; }

    void Open(string videoPath);

    void Close();

    SKBitmap? GrabImage();
}
