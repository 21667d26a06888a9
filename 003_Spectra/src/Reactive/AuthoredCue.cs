using System;

namespace Spectra.Reactive;

/// <summary>
/// Represents one occurrence of a deterministic engine event in a show authored in advance.
///
/// <para>Cues attach only to stable identifiers and never duplicate measured waveform data. An ID
/// remains stable when other cues move or are deleted. The schema validates only structure and
/// ownership; template compatibility and overrides belong to later application stages.</para>
/// </summary>
public sealed record AuthoredCue
{
    public AuthoredCue(
        string id,
        long timestamp,
        AuthoredCueType type,
        string targetId,
        string value,
        double confidence)
    {
        // Whitespace-only IDs are rejected as well, because cues are referenced by stable ID.
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("A stable cue ID is required.", nameof(id));
        }

        // Zero is a valid start time; only negative timestamps are rejected.
        if (timestamp < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timestamp));
        }

        if (string.IsNullOrWhiteSpace(targetId))
        {
            throw new ArgumentException("A stable cue target ID is required.", nameof(targetId));
        }

        // IsFinite is needed because NaN fails both range comparisons and would otherwise pass;
        // the bounds 0.0 and 1.0 themselves are accepted.
        if (!double.IsFinite(confidence) || confidence is < 0.0 or > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(confidence));
        }

        Id = id;
        Timestamp = timestamp;
        Type = type;
        TargetId = targetId;
        // An empty value is allowed; only null is rejected.
        Value = value ?? throw new ArgumentNullException(nameof(value));
        Confidence = confidence;
    }

    public string Id { get; }
    public long Timestamp { get; }
    public AuthoredCueType Type { get; }
    public string TargetId { get; }
    public string Value { get; }

    /// <summary>Immutable analyzer confidence in the inclusive range [0, 1].</summary>
    public double Confidence { get; }
}
