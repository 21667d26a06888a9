/*
 * Contract for reading from a shared texture sender by name. Colors can be sampled at given
 * points, or a downscaled RGBA frame copied, each for a requested presentation timestamp and
 * reporting frame info. It is configured with a destination frame rate and a minimum buffer depth,
 * and exposes the sender's size, frame rates, frame number and their origins.
 */
using System.Collections.Generic;

namespace Spectra.Capture.TextureShare;

public interface IPhaseLockedTextureReader : System.IDisposable
{
    bool Start(string appName, string serverName);
    void ConfigurePhaseLock(double destinationFps, int minBufferFrames = 2, double phaseLockSourceFpsOverride = 0.0);
    bool ReadColorsAtTime(
        SamplePoint[] points,
        PixelColor[] colors,
        long presentationTimestamp,
        out TextureFrameInfo info,
        int windowSize = 1);
    /// <summary>
    /// Writes into unmanaged memory at destData, whose size is destLength, and reports the sender's
    /// size separately from the requested target size.
    /// </summary>
    int CopyFrameRgbaDownscaledAtTime(
        nint destData,
        int destLength,
        out int srcWidth,
        out int srcHeight,
        int targetWidth,
        int targetHeight,
        long presentationTimestamp,
        out TextureFrameInfo info);

    bool IsConnected { get; }

    /// <summary>Current sender texture dimensions.</summary>
    int SenderWidth { get; }
    int SenderHeight { get; }

    double SourceFps { get; }

    double ReportedSourceFps { get; }

    double PhaseLockSourceFpsOverride { get; }

    /// <summary>Origin of the source FPS used for texture phase-lock.</summary>
    TextureSourceFpsOrigin SourceFpsOrigin { get; }

    long SourceFrameNumber { get; }

    TextureFrameNumberSource SourceFrameNumberSource { get; }

    IReadOnlyList<AvailableTextureServer> GetAvailableServers();
    void Stop();
}
