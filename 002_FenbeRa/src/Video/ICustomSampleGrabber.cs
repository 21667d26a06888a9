using SkiaSharp;

namespace FenbeRa.Video;

/// <summary>
/// Receives what a playing video shows: its info whenever it changes, and each grabbed frame.
/// </summary>
public interface ICustomSampleGrabber
{
    VideoInfo VideoInfo { get; set; }

    void Grab(SKBitmap? frame);
}
