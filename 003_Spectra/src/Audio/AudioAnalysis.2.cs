/*
 * Enumerations naming the kinds of analysis events and structural candidates.
 */
namespace Spectra.Audio;

public enum AudioAnalysisEventType
{
    Onset,
    Beat,
    SignalStarted,
    SignalStopped,
    ClockDiscontinuity
}

public enum AudioStructuralCandidateType
{
    Downbeat,
    Section
}
