using System;
using Spectra.Capture.TextureShare;

/// <summary>
/// Source of captured frames. Status text and errors arrive through the two events, and Dispose
/// releases the source.
/// </summary>
public interface IFrameReceiver : IDisposable
{
    event Action<string> MessageReceived;

    event Action<string> ErrorReceived;

    bool IsRunning();

    EntryStatus GetFrameInfo();

    int ReadPixels(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight);

    int ReadPixelsWithInfo(nint buffer, int mode, out int width, out int height, int requestedWidth, int requestedHeight, long timestamp, out TextureFrameInfo frameInfo);

    bool TryGetFrame(out byte[] data, out int width, out int height);

    // The name the texture-share generator reads a frame by.
    bool TryCopyImage(out byte[] data, out int width, out int height) => TryGetFrame(out data, out width, out height);

    // Asks the source for a frame of this size (the texture-share generator's preview request).
    void EnsureSize(int width, int height);
}
