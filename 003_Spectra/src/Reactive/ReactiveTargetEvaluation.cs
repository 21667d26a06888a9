/*
 * Holds immutable results of reactive evaluation: each target record pairs its authored and
 * effective values with its contributions and diagnostics, and a frame groups those records by
 * string key under a timestamp.
 */
using System;
using System.Collections.Generic;

namespace Spectra.Reactive;

public sealed record ReactiveTargetEvaluation(
    ReactiveTargetDescriptor Target,
    double AuthoredValue,
    double EffectiveValue,
    IReadOnlyList<ReactiveContribution> Contributions,
    IReadOnlyList<string> Diagnostics);

public sealed class ReactiveEvaluationFrame
{
    public ReactiveEvaluationFrame(
        long timestamp,
        IReadOnlyDictionary<string, ReactiveTargetEvaluation> targets,
        IReadOnlyList<string> diagnostics)
    {
        Timestamp = timestamp;
        // A null dictionary or list throws here, so readers never need null checks; empty
        // collections are accepted.
        Targets = targets ?? throw new ArgumentNullException(nameof(targets));
        Diagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
    }

    public long Timestamp { get; }

    public IReadOnlyDictionary<string, ReactiveTargetEvaluation> Targets { get; }

    public IReadOnlyList<string> Diagnostics { get; }
}
