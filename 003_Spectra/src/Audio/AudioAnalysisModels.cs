using System.Text.Json.Serialization;

namespace Spectra.Audio;

/// <summary>
/// One persisted analyzed feature keyframe.
/// </summary>
public sealed record AudioFeatureKeyframe(
    [property: JsonPropertyName("timestamp_ticks")] long Timestamp,
    [property: JsonPropertyName("value")] double Value);

/// <summary>
/// One neutral persisted signal-activity region.
/// </summary>
public sealed record AudioActivityRegion(
    [property: JsonPropertyName("start_ticks")] long StartTimestamp,
    [property: JsonPropertyName("end_ticks")] long EndTimestamp,
    [property: JsonPropertyName("is_signal_present")] bool IsSignalPresent);

/// <summary>
/// One neutral persisted tempo/beat keyframe.
/// </summary>
public sealed record AudioTempoKeyframe(
    [property: JsonPropertyName("timestamp_ticks")] long Timestamp,
    [property: JsonPropertyName("tempo_bpm")] double TempoBpm,
    [property: JsonPropertyName("confidence")] double Confidence,
    [property: JsonPropertyName("beat_index")] long BeatIndex,
    [property: JsonPropertyName("beat_phase")] double BeatPhase);

/// <summary>
/// One persisted structural-analysis candidate.
/// </summary>
public sealed record AudioStructuralCandidate(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("type")] AudioStructuralCandidateType Type,
    [property: JsonPropertyName("timestamp_ticks")] long Timestamp,
    [property: JsonPropertyName("confidence")] double Confidence);
