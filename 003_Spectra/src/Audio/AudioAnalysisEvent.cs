namespace Spectra.Audio;

/// <summary>
/// Represents a detected audio analysis event.
/// </summary>
public sealed record AudioAnalysisEvent(
    long Id,
    AudioAnalysisEventType Type,
    long Timestamp,
    double Strength,
    double Confidence,
    long FrameSequence
);
