namespace Spectra.Capture.TextureShare;

/// <summary>
/// GPU phase extension for receivers that can hold one acquired frame slot
/// while it is sampled or downscaled, and release it explicitly afterwards.
/// </summary>
internal interface ITextureReceiverGpuPhase
{
    /// <summary>
    /// Returns false when no slot was acquired; a true result must be paired with
    /// ReleaseGpuPhaseFrame or the slot stays held.
    /// </summary>
    bool TryCaptureGpuPhaseFrame(int slotCount, out GpuPhaseFrame frame);

    /// <summary>
    /// Runs only between capture and release of the same frame; outRgba needs four bytes for each
    /// of the count points.
    /// </summary>
    int SampleGpuPhaseFrame(GpuPhaseFrame frame, int[] points, int count, int windowSize, byte[] outRgba);

    int CopyGpuPhaseFrameRgbaDownscaled(GpuPhaseFrame frame, nint destData, int destLength, out int srcWidth, out int srcHeight,
                                        int targetWidth, int targetHeight);

    /// <summary>Releases the slot acquired by <see cref="TryCaptureGpuPhaseFrame"/>.</summary>
    void ReleaseGpuPhaseFrame(GpuPhaseFrame frame);
}
