using System.Collections.Generic;

namespace Spectra.Capture.TextureShare;

/// <summary>
/// Platform-neutral contract for receiving GPU-shared textures.
/// </summary>
public interface ITextureReceiver : System.IDisposable
{
    /// <summary>Fired when a new frame is available.</summary>
    event System.Action OnFrameAvailable;

    /// <summary>Fired on connect/disconnect.</summary>
    event System.Action OnConnectionChanged;

    /// <summary>Connect to a Spout/Syphon server by app + server name.</summary>
    bool Start(string appName, string serverName);

    /// <summary>True while the transport connection is established.</summary>
    bool IsConnected { get; }

    /// <summary>Source FPS queried from the native receiver.</summary>
    double SourceFps { get; }

    /// <summary>Most recent source-reported frame rate.</summary>
    double ReportedSourceFps { get; }

    /// <summary>Where the current source FPS value came from.</summary>
    TextureSourceFpsOrigin SourceFpsOrigin { get; }

    /// <summary>Frame counter of the last received source frame.</summary>
    long SourceFrameNumber { get; }

    /// <summary>Copy the most recent frame as RGBA bytes at the native source size.</summary>
    int CopyFrameRgba(nint data, int dataLength, out int width, out int height);

    /// <summary>
    /// Copy the most recent frame, downscaled to the requested dimensions, as RGBA bytes.
    /// </summary>
    int CopyFrameRgbaDownscaled(nint destData, int destLength, out int srcWidth, out int srcHeight,
                                int targetWidth, int targetHeight);

    /// <summary>List the servers currently visible via the native registry lookup.</summary>
    IReadOnlyList<AvailableTextureServer> GetAvailableServers();

    /// <summary>
    /// After Stop, OnConnectionChanged may fire and IsConnected reports false.
    /// </summary>
    void Stop();
}
