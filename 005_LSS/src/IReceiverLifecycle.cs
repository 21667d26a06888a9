/*
 * Disposable receiver of shared texture frames. It reports readiness, frame size and scale, the
 * fps origin and the frame timestamp, and takes an offset. It samples pixels at given points with
 * a timeout, either directly or linearly, and reads a region into a native buffer. The default
 * members at the end forward to these under the names the callers use.
 */
using System;
using Spectra.Capture.TextureShare;

public interface IReceiverLifecycle : IDisposable
{
    bool IsReady();

    int GetWidth();

    int GetHeight();

    double GetScaleX();

    double GetScaleY();

    TextureSourceFpsOrigin GetFpsOrigin();

    long GetFrameTimestamp();

    void SetOffset(double x, double y);

    /// <summary>
    /// frameInfo is an out parameter, so every implementation assigns it even when returning false.
    /// </summary>
    bool TrySamplePixels(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout);

    bool TrySamplePixelsLinear(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout);

    int ReadRegion(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight);

    // The names the texture-share presenter calls these by (its other copy calls the same members
    // IsConnected, TryGetPixels, TryGetPixelsAlt and SetOffset), issue 6.
    bool IsConnected() => IsReady();

    bool SampleColors(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout) => TrySamplePixels(points, colors, timestamp, out frameInfo, timeout);

    bool SampleColorsPaced(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout) => TrySamplePixelsLinear(points, colors, timestamp, out frameInfo, timeout);

    /// <summary>
    /// The fps and factor values pass unchanged as SetOffset's x and y.
    /// </summary>
    void ConfigurePacing(double fps, double factor) => SetOffset(fps, factor);
}
