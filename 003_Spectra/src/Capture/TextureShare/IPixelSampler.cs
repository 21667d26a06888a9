using System.Collections.Generic;

namespace Spectra.Capture.TextureShare;

/// <summary>
/// Read-side view over a texture receiver that adds point colour sampling.
/// </summary>
public interface IPixelSampler : System.IDisposable
{
    /// <summary>Connect to the Spout/Syphon server and start the receiver.</summary>
    bool Start(string appName, string serverName);

    /// <summary>True once a server has been connected and has not been
    /// explicitly stopped.</summary>
    bool IsConnected { get; }

    /// <summary>Sender width in source texture pixels.</summary>
    int SenderWidth { get; }

    /// <summary>Sender height in source texture pixels.</summary>
    int SenderHeight { get; }

    /// <summary>Source frame rate.</summary>
    double SourceFps { get; }

    /// <summary>Most recent source-reported frame rate.</summary>
    double ReportedSourceFps { get; }

    /// <summary>Where the presented source FPS was derived from.</summary>
    TextureSourceFpsOrigin SourceFpsOrigin { get; }

    /// <summary>Frame counter for the source.</summary>
    long SourceFrameNumber { get; }

    /// <summary>List the Spout servers / Syphon directory entries currently
    /// visible to this process.</summary>
    IReadOnlyList<AvailableTextureServer> GetAvailableServers();

    /// <summary>Sample interleaved RGBA at the requested points into `colors`.</summary>
    bool ReadColors(SamplePoint[] points, PixelColor[] colors, int windowSize = 1);

    /// <summary>
    /// Copy the most recently received frame as RGBA bytes downscaled to the
    /// requested dimensions.
    /// </summary>
    int CopyLastFrameRgbaDownscaled(
        nint destData, int destLength, out int srcWidth, out int srcHeight,
        int targetWidth, int targetHeight);

    /// <summary>
    /// IsConnected reports false after this until Start succeeds again.
    /// </summary>
    void Stop();
}
