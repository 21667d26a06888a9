/*
 * Lets a receiver report whether it raises native frame-available events.
 */
namespace Spectra.Capture.TextureShare;

internal interface ITextureReceiverFrameEvents
{
    bool UsesNativeFrameAvailableEvents { get; }
}
