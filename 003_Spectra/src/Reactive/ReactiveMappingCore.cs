/*
 * Defines immutable descriptions of reactive signals and of the outputs they can drive. The signal
 * record stores its values as given, while the target constructor checks every bound before it
 * assigns any property, so a target always has finite limits with its neutral value and safety
 * band inside them. List arguments are copied into de-duplicated arrays, so later changes to the
 * caller's lists do not reach the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Reactive;

/// <summary>Describes a signal that a workspace may assign to a control.</summary>
public sealed record ReactiveSignalDescriptor(
    string Id,
    string DisplayName,
    ReactiveSignalKind Kind,
    string Unit,
    double Minimum,
    double Maximum,
    IReadOnlyList<string> Tags);

/// <summary>Describes a controllable output.</summary>
public sealed record ReactiveTargetDescriptor
{
    /// <summary>
    /// Rejects a blank ID or display path, then checks the range, the neutral value and the safety
    /// band in that order.
    /// </summary>
    public ReactiveTargetDescriptor(
        string id,
        string displayPath,
        ReactiveTargetKind kind,
        string unit,
        double minimum,
        double maximum,
        double neutralValue,
        double safetyMinimum,
        double safetyMaximum,
        IReadOnlyList<ReactiveCombinationMode> supportedCombinationModes,
        IReadOnlyList<ReactiveSignalKind> acceptedSignalKinds,
        IReadOnlyList<string> tags)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("A stable target ID is required.", nameof(id));

        if (string.IsNullOrWhiteSpace(displayPath))
            throw new ArgumentException("A target display path is required.", nameof(displayPath));

        // NaN or infinity fails the IsFinite test; a zero-width range such as 5..5 is accepted.
        if (!double.IsFinite(minimum) || !double.IsFinite(maximum) || maximum < minimum)
            throw new ArgumentOutOfRangeException(nameof(maximum));

        // The neutral value may sit on either bound and is not required to lie inside the safety
        // band.
        if (!double.IsFinite(neutralValue) || neutralValue < minimum || neutralValue > maximum)
            throw new ArgumentOutOfRangeException(nameof(neutralValue));

        // With a range of 0..10, a safety band of 2..8 passes and 2..11 throws; every failure here
        // is reported under safetyMaximum, even when safetyMinimum is the bad value.
        if (!double.IsFinite(safetyMinimum) ||
            !double.IsFinite(safetyMaximum) ||
            safetyMinimum < minimum ||
            safetyMaximum > maximum ||
            safetyMaximum < safetyMinimum)
        {
            throw new ArgumentOutOfRangeException(nameof(safetyMaximum));
        }

        Id = id;
        DisplayPath = displayPath;
        Kind = kind;
        // Unit is optional, so null becomes an empty string.
        Unit = unit ?? string.Empty;
        Minimum = minimum;
        Maximum = maximum;
        NeutralValue = neutralValue;
        SafetyMinimum = safetyMinimum;
        SafetyMaximum = safetyMaximum;
        SupportedCombinationModes = (supportedCombinationModes ?? throw new ArgumentNullException(nameof(supportedCombinationModes))).Distinct().ToArray();
        AcceptedSignalKinds = (acceptedSignalKinds ?? throw new ArgumentNullException(nameof(acceptedSignalKinds))).Distinct().ToArray();
        // Tags are compared ordinally, so "Bass" and "bass" are both kept.
        Tags = (tags ?? throw new ArgumentNullException(nameof(tags))).Distinct(StringComparer.Ordinal).ToArray();
    }

    public string Id { get; }

    /// <summary>Human-readable path of the target.</summary>
    public string DisplayPath { get; }

    public ReactiveTargetKind Kind { get; }

    public string Unit { get; }

    /// <summary>Lowest native and display value. SafetyMinimum is never below it.</summary>
    public double Minimum { get; }

    /// <summary>Highest native and display value. SafetyMaximum is never above it.</summary>
    public double Maximum { get; }

    public double NeutralValue { get; }

    public double SafetyMinimum { get; }

    public double SafetyMaximum { get; }

    public IReadOnlyList<ReactiveCombinationMode> SupportedCombinationModes { get; }

    public IReadOnlyList<ReactiveSignalKind> AcceptedSignalKinds { get; }

    public IReadOnlyList<string> Tags { get; }
}
