namespace Spectra.Capture.TextureShare;

/// <summary>
/// Native-boundary full-source publisher.
/// </summary>
public interface ITexturePublisher : System.IDisposable
{
    /// <summary>Initialize the transport under the given server name.</summary>
    void Initialize(string serverName);

    /// <summary>Publish one width × height frame from an RGBA pointer.</summary>
    void PublishFrame(nint rgbaData, int width, int height);
}
