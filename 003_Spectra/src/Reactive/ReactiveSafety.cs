namespace Spectra.Reactive;

/// <summary>
/// Caps the change of a target's value per second, independently for
/// increases and decreases. Both rates must be finite and positive.
/// </summary>
public sealed record ReactiveSlewSafetyRule
{
    public ReactiveSlewSafetyRule(
        string targetId,
        double maximumRisePerSecond,
        double maximumFallPerSecond)
    {
        if (string.IsNullOrWhiteSpace(targetId))
            throw new ArgumentException("A stable target ID is required.", nameof(targetId));
        // Rates are value units per second. For example, a rise cap of 2.0 allows at most +0.1
        // over a 50 ms step.
        if (!double.IsFinite(maximumRisePerSecond) || maximumRisePerSecond <= 0)
            throw new ArgumentOutOfRangeException(nameof(maximumRisePerSecond));
        if (!double.IsFinite(maximumFallPerSecond) || maximumFallPerSecond <= 0)
            throw new ArgumentOutOfRangeException(nameof(maximumFallPerSecond));

        TargetId = targetId;
        MaximumRisePerSecond = maximumRisePerSecond;
        MaximumFallPerSecond = maximumFallPerSecond;
    }

    public string TargetId { get; }
    public double MaximumRisePerSecond { get; }
    public double MaximumFallPerSecond { get; }
}

/// <summary>
/// Suppresses threshold crossings of one target within a minimum interval,
/// by holding the supplied substitute value while a crossing is suppressed.
/// </summary>
public sealed record ReactiveFlashSafetyRule
{
    public ReactiveFlashSafetyRule(
        string targetId,
        double threshold,
        TimeSpan minimumInterval,
        double suppressedValue)
    {
        if (string.IsNullOrWhiteSpace(targetId))
            throw new ArgumentException("A stable target ID is required.", nameof(targetId));
        // Both the threshold and the substitute value must be finite.
        if (!double.IsFinite(threshold) || !double.IsFinite(suppressedValue))
            throw new ArgumentOutOfRangeException(nameof(threshold));
        // The interval must be strictly positive. With 250 ms, at most four crossings per second
        // pass.
        if (minimumInterval <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(minimumInterval));

        TargetId = targetId;
        Threshold = threshold;
        MinimumInterval = minimumInterval;
        SuppressedValue = suppressedValue;
    }

    public string TargetId { get; }
    public double Threshold { get; }
    public TimeSpan MinimumInterval { get; }
    public double SuppressedValue { get; }
}
