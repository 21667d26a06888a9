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
    /// Sampling reports success as a bool. frameInfo is an out parameter, so implementations must
    /// assign it even when they return false.
    /// </summary>
    bool TrySamplePixels(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout);

    bool TrySamplePixelsLinear(SamplePoint[] points, PixelColor[] colors, long timestamp, out TextureFrameInfo frameInfo, int timeout);

    int ReadRegion(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight);
}
