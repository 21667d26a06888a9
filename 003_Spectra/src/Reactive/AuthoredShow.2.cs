using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Reactive;

/// <summary>
/// Versioned, portable representation of a show authored in advance.
///
/// <para>This value is the durable bridge between deterministic offline analysis and ordinary
/// local playback. Version 1 contains immutable source-audio identity, analysis provenance,
/// analyzer-generated drawn curves, deliberate user curve edits, and deterministic cues.</para>
///
/// <para>User curve edits are keyed by stable generated-curve IDs. Resolved generated/user curves
/// are the same regardless of edit recency: a user curve always replaces the generated curve with
/// the same target ID.</para>
/// </summary>
public sealed record AuthoredShow
{
    /// <summary>Initial durable schema version.</summary>
    public const int CurrentSchemaVersion = 1;

    [System.Text.Json.Serialization.JsonConstructor]
    public AuthoredShow(
        int schemaVersion,
        string audioSha256,
        AuthoredAnalysisProvenance analysisProvenance,
        IReadOnlyList<AutomationCurve> generatedCurves,
        IReadOnlyList<AutomationCurve> userCurves,
        IReadOnlyList<AuthoredCue> cues)
    {
        // Only versions below CurrentSchemaVersion are rejected; higher numbers pass this check.
        if (schemaVersion < CurrentSchemaVersion)
        {
            throw new ArgumentOutOfRangeException(nameof(schemaVersion));
        }

        if (string.IsNullOrWhiteSpace(audioSha256))
        {
            throw new ArgumentException("The source audio SHA-256 is required.", nameof(audioSha256));
        }

        SchemaVersion = schemaVersion;
        AudioSha256 = audioSha256;
        AnalysisProvenance = analysisProvenance ?? throw new ArgumentNullException(nameof(analysisProvenance));
        // ToArray copies the inputs, so later changes to the caller's lists don't alter this show.
        GeneratedCurves = generatedCurves?.ToArray() ?? throw new ArgumentNullException(nameof(generatedCurves));
        UserCurves = userCurves?.ToArray() ?? throw new ArgumentNullException(nameof(userCurves));
        // OrderBy is stable, so cues sharing a timestamp keep their input order.
        Cues = cues?.OrderBy(cue => cue.Timestamp).ToArray() ?? throw new ArgumentNullException(nameof(cues));
    }

    public int SchemaVersion { get; }
    public string AudioSha256 { get; }
    public AuthoredAnalysisProvenance AnalysisProvenance { get; }
    public IReadOnlyList<AutomationCurve> GeneratedCurves { get; }
    public IReadOnlyList<AutomationCurve> UserCurves { get; }
    public IReadOnlyList<AuthoredCue> Cues { get; }

    public IReadOnlyDictionary<string, AutomationCurve> ResolveCurves()
    {
        // Ordinal comparison makes target IDs case-sensitive; two generated curves with the same
        // target ID make ToDictionary throw.
        var curves = GeneratedCurves.ToDictionary(
            curve => curve.TargetId,
            StringComparer.Ordinal);
        foreach (var editedCurve in UserCurves)
        {
            // The indexer overwrites, so a user curve replaces the generated one, and among
            // duplicate user targets the last one wins.
            curves[editedCurve.TargetId] = editedCurve;
        }

        return curves;
    }
}
