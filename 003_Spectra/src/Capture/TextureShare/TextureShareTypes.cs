namespace Spectra.Capture.TextureShare;

/// <summary>
/// Chooses between GPU-side and CPU-side frame processing.
/// </summary>
public enum TextureShareProcessingMode
{
    Gpu,
    Cpu,
    /// <summary>The receiver's name for the CPU side: pixels are transferred to memory as BGRA.</summary>
    PixelTransferBgra = Cpu,
    /// <summary>The texture-share scene's name for the GPU side: frames are passed through, not read back.</summary>
    PassthroughOnly = Gpu
}

/// <summary>Origin of a Spout/Syphon source-frame estimate.</summary>
public enum TextureFrameNumberSource
{
    Unavailable = 0,
    NativeSource,
    ContentHashConfirmed,
    /// <summary>
    /// Inferred from timing alone, so it is the weakest of the frame-number origins.
    /// </summary>
    CadenceEstimated,
    /// <summary>The receiver's name for NativeSource.</summary>
    Native = NativeSource
}

public enum TextureSourceFpsOrigin
{
    Unavailable = 0,
    NativeTelemetry,
    ObservedCadence,
    /// <summary>
    /// The source announced this rate but observed cadence has not confirmed it.
    /// </summary>
    ReportedUnverified
}

public enum TextureFrameStatus
{
    Unavailable,
    Available,
    NotConnected,
    Buffering,
    NoFrameForTime,
    PhaseLockDisabled,
    BufferTooSmall,
    InvalidTargetSize,
    /// <summary>The sampler is connected but could not read the shared texture.</summary>
    AirGapUnavailable,
    /// <summary>The receiver's names: a frame was read (Available), no sender is there yet (NotConnected).</summary>
    Ok = Available,
    WaitingForSender = NotConnected
}
