/*
 * Defines immutable, validated settings for how a reactive source signal drives a target: a
 * mapping with its authority, priority, combination mode, amount, confidence floor, missing-signal
 * handling and transforms, plus optional trigger and hold rules. Each of these constructors throws
 * on bad input, so any instance that exists already meets its rules. ReactiveContribution is a
 * positional record with no checks of its own.
 */
namespace Spectra.Reactive;

public sealed record ReactiveTriggerRule // kept in ReactiveMapping.cs but used by the mapping record below
{
    private readonly double _triggerThreshold;
    private readonly double _rearmThreshold;
    /// <summary>
    /// Rearm may not exceed trigger: 0.8 with rearm 0.5 passes, equal values pass, and 0.5 with
    /// rearm 0.8 throws. NaN or infinity in either value throws too, always naming rearmThreshold.
    /// </summary>
    public ReactiveTriggerRule(double triggerThreshold, double rearmThreshold)
    { if (!double.IsFinite(triggerThreshold) || !double.IsFinite(rearmThreshold) || rearmThreshold > triggerThreshold) throw new ArgumentOutOfRangeException(nameof(rearmThreshold)); _triggerThreshold = triggerThreshold; _rearmThreshold = rearmThreshold; }
    public double TriggerThreshold => _triggerThreshold; public double RearmThreshold => _rearmThreshold;
}
public sealed record ReactiveHoldRule
{
    private readonly ReactiveHoldUnit _unit;
    private readonly double _duration;
    private readonly string _tempoSignalId;
    /// <summary>
    /// Duration must be finite and strictly above zero. The tempo signal ID is required only for
    /// Beats; for other units a null or blank ID is stored as given.
    /// </summary>
    public ReactiveHoldRule(ReactiveHoldUnit unit, double duration, string tempoSignalId)
    { if (!double.IsFinite(duration) || duration <= 0) throw new ArgumentOutOfRangeException(nameof(duration)); if (unit == ReactiveHoldUnit.Beats && string.IsNullOrWhiteSpace(tempoSignalId)) throw new ArgumentException("Beat-based hold requires an explicit tempo signal ID."); _unit = unit; _duration = duration; _tempoSignalId = tempoSignalId; }
    public ReactiveHoldUnit Unit => _unit; public double Duration => _duration; public string TempoSignalId => _tempoSignalId;
}
public sealed record ReactiveMapping
{
    private readonly string _id;
    private readonly string _sourceId;
    private readonly string _targetId;
    private readonly bool _isEnabled;
    private readonly ReactiveAuthority _authority;
    private readonly int _priority;
    private readonly ReactiveCombinationMode _combinationMode;
    private readonly double _amount;
    private readonly double _minimumConfidence;
    private readonly ReactiveMissingSignalBehavior _missingSignalBehavior;
    private readonly TimeSpan _missingSignalFadeDuration;
    private readonly IReadOnlyList<ReactiveTransform> _transforms;
    private readonly ReactiveTriggerRule? _triggerRule;
    private readonly ReactiveHoldRule? _holdRule;
    /// <summary>
    /// Checks run in source order, so a null transforms list is reported only after every other
    /// argument has passed. Priority is not range-checked.
    /// </summary>
    public ReactiveMapping(string id, string sourceId, string targetId, bool isEnabled, ReactiveAuthority authority, int priority, ReactiveCombinationMode combinationMode, double amount, double minimumConfidence, ReactiveMissingSignalBehavior missingSignalBehavior, TimeSpan missingSignalFadeDuration, IReadOnlyList<ReactiveTransform> transforms, ReactiveTriggerRule? triggerRule = null, ReactiveHoldRule? holdRule = null)
    {
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("A stable mapping ID is required.", nameof(id));
        if (string.IsNullOrWhiteSpace(sourceId)) throw new ArgumentException("A source ID is required.", nameof(sourceId));
        if (string.IsNullOrWhiteSpace(targetId)) throw new ArgumentException("A target ID is required.", nameof(targetId));
        // Inclusive range, so an amount of exactly 0 or 1 is accepted.
        if (!double.IsFinite(amount) || amount < 0 || amount > 1) throw new ArgumentOutOfRangeException(nameof(amount));
        if (!double.IsFinite(minimumConfidence) || minimumConfidence is < 0 or > 1) throw new ArgumentOutOfRangeException(nameof(minimumConfidence));
        // A zero fade is allowed here; only FadeToNeutral needs it to be positive.
        if (missingSignalFadeDuration < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(missingSignalFadeDuration));
        if (missingSignalBehavior == ReactiveMissingSignalBehavior.FadeToNeutral && missingSignalFadeDuration <= TimeSpan.Zero) throw new ArgumentException("FadeToNeutral requires an explicit positive fade duration.");
        // ToArray copies the caller's list, so later changes to that list do not reach this
        // mapping. Record equality compares this array by reference, so two mappings built from
        // equal lists are not equal.
        _id = id; _sourceId = sourceId; _targetId = targetId; _isEnabled = isEnabled; _authority = authority; _priority = priority; _combinationMode = combinationMode; _amount = amount; _minimumConfidence = minimumConfidence; _missingSignalBehavior = missingSignalBehavior; _missingSignalFadeDuration = missingSignalFadeDuration; _transforms = transforms is null ? throw new ArgumentNullException(nameof(transforms)) : transforms.ToArray(); _triggerRule = triggerRule; _holdRule = holdRule;
    }
    /// <summary>
    /// Transforms exposes the copied array typed as a read-only list.
    /// </summary>
    public string Id => _id; public string SourceId => _sourceId; public string TargetId => _targetId; public bool IsEnabled => _isEnabled; public ReactiveAuthority Authority => _authority; public int Priority => _priority; public ReactiveCombinationMode CombinationMode => _combinationMode; public double Amount => _amount; public double MinimumConfidence => _minimumConfidence; public ReactiveMissingSignalBehavior MissingSignalBehavior => _missingSignalBehavior; public TimeSpan MissingSignalFadeDuration => _missingSignalFadeDuration; public IReadOnlyList<ReactiveTransform> Transforms => _transforms; public ReactiveTriggerRule? TriggerRule => _triggerRule; public ReactiveHoldRule? HoldRule => _holdRule;
}
/// <summary>
/// Nothing here is validated; values are stored exactly as passed.
/// </summary>
public sealed record ReactiveContribution(string MappingId, string SourceId, ReactiveAuthority Authority, int Priority, ReactiveCombinationMode CombinationMode, double SourceValue, double TransformedValue, double Amount, bool UsedHeldOrFadedValue);
