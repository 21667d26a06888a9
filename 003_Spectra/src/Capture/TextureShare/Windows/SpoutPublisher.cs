using System;

namespace Spectra.Capture.TextureShare.Windows;

/// <summary>
/// Re-publishes a synthesized RGBA frame as a Spout DX2.0 sender so that any Spout app
/// on the same machine can receive it.
///
/// Windows only.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class SpoutPublisher : ITexturePublisher, IDisposable
{
    public void Initialize(string serverName)
    {
        // This sets up the single sender that PublishFrame writes into.
        SpoutBridge.spout_sender_init(serverName);
    }

    public void PublishFrame(nint rgbaData, int width, int height)
    {
        SpoutBridge.spout_sender_publish_rgba(rgbaData, width, height);
    }

    public void Dispose()
    {
        // Disposing stops the sender. No further frames should be published after this call.
        SpoutBridge.spout_sender_stop();
    }
}
