namespace Spectra.Visualization;

/// <summary>Monotonic runtime telemetry. Bitmap data stays adapter-owned.</summary>
public sealed record VisualizationTelemetry(
    long RenderedFrames,
    long DroppedFrames,
    TimeSpan LastRenderDuration,
    TimeSpan LastInputAge,
    int Width,
    int Height);
