namespace Spectra.Capture.TextureShare;

/// <summary>
/// One GPU frame slot acquired from a receiver. SlotIndex and Generation name the slot to the
/// native side; the rest is the source telemetry read when the slot was captured. The content
/// signature is only meaningful when HasContentSignature is true.
/// </summary>
internal readonly record struct GpuPhaseFrame(
    int SlotIndex,
    ulong Generation,
    int Width,
    int Height,
    double SourceFps,
    long NativeSourceFrameNumber,
    long CapturedTimestamp,
    ulong ContentSignature,
    bool HasContentSignature);
