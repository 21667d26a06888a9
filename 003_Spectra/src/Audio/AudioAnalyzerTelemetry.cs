/*
 * Holds one immutable snapshot of capture and analysis counters, buffer and latency timings, the
 * analysis rate and the last error message.
 */
namespace Spectra.Audio;

public sealed record AudioAnalyzerTelemetry(
    long CaptureCallbacks,
    long CapturedFrames,
    long AnalysisFrames,
    long DroppedInputFrames,
    long Overruns,
    TimeSpan LatestDataAge,
    TimeSpan EffectiveBufferDuration,
    TimeSpan DevicePeriod,
    TimeSpan StreamLatency,
    double EffectiveAnalysisRate,
    string? LastError)
{
    /// <summary>
    /// One shared instance with every counter, duration and rate at zero and no error.
    /// </summary>
    public static AudioAnalyzerTelemetry Empty { get; } = new(
        0,
        0,
        0,
        0,
        0,
        TimeSpan.Zero,
        TimeSpan.Zero,
        TimeSpan.Zero,
        TimeSpan.Zero,
        0,
        null);
}
