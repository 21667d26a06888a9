/*
 * Computes a final value for every registered target on each call by starting from an authored
 * value, folding in the contributions of enabled mappings driven by the frame's signals, then
 * applying safety clamps, slew limits and flash suppression. The constructor indexes targets by id
 * and validates mappings and the optional safety policy against them. Evaluate then walks targets
 * in ordinal id order and asks TryEvaluateMapping for each mapping's contribution. Event
 * de-duplication, trigger arming, holds, fades, smoothing, slew and flash all keep history in
 * per-mapping and per-target dictionaries across calls until Reset, so results depend on the
 * sequence and timestamps of the frames passed in.
 */
namespace Spectra.Reactive;

/// <summary>
/// Pure reactive evaluator. It does not inspect or mutate app state.
/// </summary>
public sealed class ReactiveEngine
{
    /// <summary>
    /// Passed by the three-argument overload so that no scope factor is applied and every target
    /// uses the global amount alone.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, double> EmptyScopeAmounts =
        new Dictionary<string, double>();

    /// <summary>
    /// ToDictionary throws on a repeated target Id, so the constructor also rejects duplicate
    /// targets; ordinal keys make ids case-sensitive.
    /// </summary>
    private readonly IReadOnlyDictionary<string, ReactiveTargetDescriptor> _targets;
    /// <summary>
    /// Evaluate re-sorts mappings per target, so the order of this array does not affect results.
    /// </summary>
    private readonly IReadOnlyList<ReactiveMapping> _mappings;
    private readonly ReactiveSafetyPolicy? _safetyPolicy;
    /// <summary>
    /// Runtime state per mapping Id, created on first use in TryEvaluateMapping; ValidateMappings
    /// guarantees ids are unique, so no two mappings share an entry.
    /// </summary>
    private readonly Dictionary<string, MappingState> _states = new(StringComparer.Ordinal);
    /// <summary>
    /// Last value returned by ApplySafetyPolicy and its timestamp per target, used as the slew
    /// baseline on the next frame.
    /// </summary>
    private readonly Dictionary<string, (double Value, long Timestamp)> _safetyValues = new(StringComparer.Ordinal);
    /// <summary>
    /// Per target: when the last admitted flash pulse began, whether any pulse has been admitted,
    /// and whether the previous value was at or above the threshold. A missing entry reads as the
    /// default tuple, meaning below threshold with no pulse.
    /// </summary>
    private readonly Dictionary<string, (long PulseStartedAt, bool PulseActive, bool Above)> _flashStates = new(StringComparer.Ordinal);

    public ReactiveEngine(
        IEnumerable<ReactiveTargetDescriptor> targets,
        IEnumerable<ReactiveMapping> mappings,
        ReactiveSafetyPolicy? safetyPolicy = null)
    {
        _targets = (targets ?? throw new ArgumentNullException(nameof(targets)))
            .ToDictionary(target => target.Id, StringComparer.Ordinal);
        _mappings = (mappings ?? throw new ArgumentNullException(nameof(mappings))).ToArray();
        _safetyPolicy = safetyPolicy;
        // Validation must run after both fields are set because it looks up each mapping's target
        // in _targets.
        ValidateMappings();
        ValidateSafetyPolicy();
    }

    public ReactiveEvaluationFrame Evaluate(
        ReactiveSignalFrame signals,
        IReadOnlyDictionary<string, double> authoredValues,
        double globalReactivityAmount)
        => Evaluate(signals, authoredValues, globalReactivityAmount, EmptyScopeAmounts);

    public ReactiveEvaluationFrame Evaluate(
        ReactiveSignalFrame signals,
        IReadOnlyDictionary<string, double> authoredValues,
        double globalReactivityAmount,
        IReadOnlyDictionary<string, double> scopedReactivityAmounts)
    {
        ArgumentNullException.ThrowIfNull(signals);
        ArgumentNullException.ThrowIfNull(authoredValues);
        ArgumentNullException.ThrowIfNull(scopedReactivityAmounts);
        // NaN and infinities fail IsFinite before the range test, so only values from 0 to 1
        // inclusive pass.
        if (!double.IsFinite(globalReactivityAmount) ||
            globalReactivityAmount is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(globalReactivityAmount));
        }

        foreach (var (scope, amount) in scopedReactivityAmounts)
        {
            if (string.IsNullOrWhiteSpace(scope) ||
                !double.IsFinite(amount) ||
                amount is < 0 or > 1)
            {
                throw new ArgumentException(
                    "Scope IDs must be non-empty and amounts must be finite values from zero to one.",
                    nameof(scopedReactivityAmounts));
            }

            // Each scope must match a tag on at least one target, found by a linear scan over all
            // targets for every scope.
            if (!_targets.Values.Any(target => target.Tags.Contains(scope, StringComparer.Ordinal)))
            {
                throw new ArgumentException(
                    $"Scoped reactivity references unknown target tag '{scope}'.",
                    nameof(scopedReactivityAmounts));
            }
        }

        var diagnostics = new List<string>();
        var evaluations = new Dictionary<string, ReactiveTargetEvaluation>(StringComparer.Ordinal);
        // Sorting by ordinal id keeps the order of frame-level diagnostics stable regardless of
        // dictionary insertion order.
        foreach (var target in _targets.Values.OrderBy(target => target.Id, StringComparer.Ordinal))
        {
            // A target with no authored entry starts from its NeutralValue; the clamped start is
            // kept as authoredValue for the evaluation record.
            var value = authoredValues.TryGetValue(target.Id, out var authored)
                ? authored
                : target.NeutralValue;
            value = Math.Clamp(value, target.Minimum, target.Maximum);
            var authoredValue = value;

            var contributions = new List<ReactiveContribution>();
            var targetDiagnostics = new List<string>();
            // Every matching scope multiplies in: global 0.8 on a target tagged with two scopes at
            // 0.5 each gives 0.2. Scopes the target lacks are ignored, and TryEvaluateMapping
            // applies this factor only to LiveAudio mappings.
            var scopedAmount = globalReactivityAmount;
            foreach (var (scope, amount) in scopedReactivityAmounts)
            {
                if (target.Tags.Contains(scope, StringComparer.Ordinal))
                {
                    scopedAmount *= amount;
                }
            }

            // Mappings run from the lowest Authority value to the highest, then by ascending
            // Priority, then by Id, so later mappings act on the result of earlier ones. Disabled
            // mappings are skipped without touching their state.
            foreach (var mapping in _mappings
                .Where(mapping => mapping.IsEnabled && mapping.TargetId == target.Id)
                .OrderBy(mapping => (int)mapping.Authority)
                .ThenBy(mapping => mapping.Priority)
                .ThenBy(mapping => mapping.Id, StringComparer.Ordinal))
            {
                if (TryEvaluateMapping(mapping, target, signals, scopedAmount, out var contribution, out var diagnostic))
                {
                    contributions.Add(contribution!);
                    // This amount already includes the scope factor when the mapping's authority
                    // is LiveAudio.
                    var transformedAmount = contribution!.Amount;
                    var transformed = contribution.TransformedValue;
                    switch (mapping.CombinationMode)
                    {
                        // Replace and WeightedMix blend identically; they differ only in the
                        // ambiguity check in ValidateMappings. Example: value 0.2, transformed 1,
                        // amount 0.5 gives 0.6.
                        case ReactiveCombinationMode.Replace:
                        case ReactiveCombinationMode.WeightedMix:
                            value = Lerp(value, transformed, transformedAmount);
                            break;
                        case ReactiveCombinationMode.Add:
                            // Example: value 0.2, transformed 0.3, amount 0.5 gives 0.35.
                            value += transformed * transformedAmount;
                            break;
                        case ReactiveCombinationMode.Multiply:
                            // The factor moves from 1 toward transformed, so amount 0 leaves the
                            // value unchanged; transformed 0.5 at amount 0.5 gives a factor of
                            // 0.75.
                            value *= Lerp(1, transformed, transformedAmount);
                            break;
                        case ReactiveCombinationMode.Minimum:
                            // The blended value can only pull the result down here, and only up in
                            // the Maximum case; at amount 1 this is simply the smaller of value
                            // and transformed.
                            value = Math.Min(value, Lerp(value, transformed, transformedAmount));
                            break;
                        case ReactiveCombinationMode.Maximum:
                            value = Math.Max(value, Lerp(value, transformed, transformedAmount));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Wrapping or clamping after each mapping keeps the value in range for the
                    // next one; a cyclic target wraps instead of clamping, so it can pass its
                    // maximum and reappear near its minimum.
                    value = target.Kind == ReactiveTargetKind.CyclicScalar
                        ? Wrap(value, target.Minimum, target.Maximum)
                        : Math.Clamp(value, target.Minimum, target.Maximum);
                }
                else if (diagnostic is not null)
                {
                    // Only failures that carry a diagnostic are recorded; all failures leave the
                    // value as the preceding mappings left it.
                    targetDiagnostics.Add(diagnostic);
                }
            }

            // The safety range is applied even when no mapping contributed, then the stateful
            // policy runs on the clamped value.
            value = Math.Clamp(value, target.SafetyMinimum, target.SafetyMaximum);
            // ApplySafetyPolicy updates slew and flash history, so it runs exactly once per target
            // per call.
            value = ApplySafetyPolicy(target, value, signals.Timestamp, targetDiagnostics);
            evaluations[target.Id] = new ReactiveTargetEvaluation(
                target,
                authoredValue,
                value,
                contributions.ToArray(),
                targetDiagnostics.ToArray());
            // The frame-level list prefixes each message with the target id, while the per-target
            // evaluation keeps the bare messages.
            diagnostics.AddRange(targetDiagnostics.Select(message => $"{target.Id}: {message}"));
        }

        return new ReactiveEvaluationFrame(signals.Timestamp, evaluations, diagnostics.ToArray());
    }

    /// <summary>
    /// After Reset the next frame behaves like the first: any non-negative event id is accepted,
    /// triggers start armed, no hold or fade is in progress, and slew has no baseline.
    /// </summary>
    public void Reset()
    {
        _states.Clear();
        _safetyValues.Clear();
        _flashStates.Clear();
    }

    private bool TryEvaluateMapping(
        ReactiveMapping mapping,
        ReactiveTargetDescriptor target,
        ReactiveSignalFrame frame,
        double globalAmount,
        out ReactiveContribution? contribution,
        out string? diagnostic)
    {
        contribution = null;
        diagnostic = null;
        if (!_states.TryGetValue(mapping.Id, out var state))
        {
            state = new MappingState();
            _states.Add(mapping.Id, state);
        }

        // A signal counts only if the frame has it, it is available, its confidence reaches the
        // mapping's minimum, and the target accepts its kind.
        var signalValid = frame.TryGetSignal(mapping.SourceId, out var signal) &&
            signal.IsAvailable &&
            signal.Confidence >= mapping.MinimumConfidence &&
            target.AcceptedSignalKinds.Contains(signal.Kind);
        if (signalValid && signal.Kind == ReactiveSignalKind.Event)
        {
            // Event ids must rise strictly; LastEventId starts at -1, so id 0 fires once and a
            // repeated frame does not fire again.
            if (signal.EventId < 0 || signal.EventId <= state.LastEventId)
            {
                signalValid = false;
            }
            else
            {
                state.LastEventId = signal.EventId;
            }
        }

        // Hysteresis for non-event signals: while armed, reaching TriggerThreshold fires and
        // disarms; while disarmed, falling to RearmThreshold re-arms without firing on that frame.
        // Example with trigger 0.8 and rearm 0.2: 0.9 fires, 0.5 does nothing, 0.1 re-arms, 0.85
        // fires. Frames that do not fire take the missing-signal path.
        if (signalValid && mapping.TriggerRule is not null && signal.Kind != ReactiveSignalKind.Event)
        {
            if (!state.TriggerArmed)
            {
                if (signal.Scalar <= mapping.TriggerRule.RearmThreshold)
                {
                    state.TriggerArmed = true;
                }
                signalValid = false;
            }
            else if (signal.Scalar >= mapping.TriggerRule.TriggerThreshold)
            {
                state.TriggerArmed = false;
            }
            else
            {
                signalValid = false;
            }
        }

        var heldOrFaded = false;
        var applyTransforms = true;
        double sourceValue;
        if (!signalValid)
        {
            // Held and faded values come from state.Value, which is already transformed, so
            // transforms are skipped to avoid applying them twice.
            if (!TryGetMissingValue(mapping, target, frame.Timestamp, state, out sourceValue, out heldOrFaded))
            {
                diagnostic = $"mapping '{mapping.Id}' has no eligible source signal";
                return false;
            }

            applyTransforms = false;
        }
        else
        {
            sourceValue = signal.Scalar;
            // Zero marks "not missing", so the next outage starts a fresh fade from the latest
            // value.
            state.MissingSinceTimestamp = 0;
        }

        if (signalValid && mapping.HoldRule is not null)
        {
            // While inside the hold window the stored value is reused, even when the signal is
            // valid; once the window ends, this frame's value is used and a new window starts from
            // its timestamp.
            if (state.HasValue && frame.Timestamp < state.HoldUntilTimestamp)
            {
                sourceValue = state.Value;
                applyTransforms = false;
                heldOrFaded = true;
            }
            else
            {
                var duration = GetHoldDurationTicks(mapping.HoldRule, frame);
                // checked makes a timestamp overflow throw instead of wrapping to a window that
                // ends in the past.
                state.HoldUntilTimestamp = checked(frame.Timestamp + duration);
            }
        }

        var transformed = sourceValue;
        if (applyTransforms)
        {
            for (var index = 0; index < mapping.Transforms.Count; index++)
            {
                transformed = ApplyTransform(mapping.Transforms[index], index, transformed, frame.Timestamp, state);
            }
        }

        // Held and faded results are stored too, so a later HoldLast or hold returns the most
        // recent output.
        state.Value = transformed;
        state.HasValue = true;
        state.LastTimestamp = frame.Timestamp;
        // Only LiveAudio mappings are scaled by the global and scoped amount; other authorities
        // use mapping.Amount unchanged.
        var effectiveAmount = mapping.Amount * (mapping.Authority == ReactiveAuthority.LiveAudio ? globalAmount : 1);
        contribution = new ReactiveContribution(
            mapping.Id,
            mapping.SourceId,
            mapping.Authority,
            mapping.Priority,
            mapping.CombinationMode,
            sourceValue,
            transformed,
            effectiveAmount,
            heldOrFaded);
        return true;
    }

    /// <summary>
    /// Returns hold length in ticks, reading Duration as seconds or as beats at the tempo signal's
    /// rate per minute. Example: 2 beats at 120 gives 1 second, which is 10,000,000 ticks. Beat
    /// holds throw if the tempo signal is absent, unavailable or not positive.
    /// </summary>
    private static long GetHoldDurationTicks(
        ReactiveHoldRule hold,
        ReactiveSignalFrame frame)
    {
        if (hold.Unit == ReactiveHoldUnit.Time)
        {
            return TimeSpan.FromSeconds(hold.Duration).Ticks;
        }

        if (!frame.TryGetSignal(hold.TempoSignalId, out var tempo) ||
            !tempo.IsAvailable ||
            tempo.Scalar <= 0)
        {
            throw new InvalidOperationException(
                $"Beat-based hold requires available positive tempo signal '{hold.TempoSignalId}'.");
        }

        var seconds = hold.Duration * 60.0 / tempo.Scalar;
        return TimeSpan.FromSeconds(seconds).Ticks;
    }

    private static bool TryGetMissingValue(
        ReactiveMapping mapping,
        ReactiveTargetDescriptor target,
        long timestamp,
        MappingState state,
        out double value,
        out bool heldOrFaded)
    {
        heldOrFaded = false;
        switch (mapping.MissingSignalBehavior)
        {
            // Both behaviours report no value, so the mapping contributes nothing for this frame
            // and Evaluate records a diagnostic.
            case ReactiveMissingSignalBehavior.ReturnToBase:
            case ReactiveMissingSignalBehavior.Disable:
                value = default;
                return false;
            case ReactiveMissingSignalBehavior.HoldLast:
                // HoldLast and FadeToNeutral both need a value from an earlier frame; without one
                // the mapping also drops out.
                if (!state.HasValue)
                {
                    value = default;
                    return false;
                }
                value = state.Value;
                heldOrFaded = true;
                return true;
            case ReactiveMissingSignalBehavior.FadeToNeutral:
                if (!state.HasValue)
                {
                    value = default;
                    return false;
                }
                // The fade origin is captured on the first missing frame. Example: start 1,
                // neutral 0, fade 2 s, 0.5 s missing gives 0.75; past the fade duration the value
                // stays at neutral.
                if (state.MissingSinceTimestamp == 0)
                {
                    state.MissingSinceTimestamp = timestamp;
                    state.MissingStartValue = state.Value;
                }
                var missingSeconds = TimeSpan.FromTicks(Math.Max(0, timestamp - state.MissingSinceTimestamp)).TotalSeconds;
                var fadeSeconds = mapping.MissingSignalFadeDuration.TotalSeconds;
                value = Lerp(state.MissingStartValue, target.NeutralValue, Math.Clamp(missingSeconds / fadeSeconds, 0, 1));
                heldOrFaded = true;
                return true;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// A and B mean different things per kind. Invert reflects around the midpoint of A and B, so
    /// with A 0 and B 1, 0.3 becomes 0.7. OutputRange maps 0 to A and 1 to B. Clamp accepts its
    /// bounds in either order.
    /// </summary>
    private static double ApplyTransform(
        ReactiveTransform transform,
        int transformIndex,
        double value,
        long timestamp,
        MappingState state)
    {
        switch (transform.Kind)
        {
            case ReactiveTransformKind.InputRange:
                return Normalize(value, transform.A, transform.B);
            case ReactiveTransformKind.Gain:
                return value * transform.A;
            case ReactiveTransformKind.Gate:
                return value >= transform.A ? value : transform.B;
            case ReactiveTransformKind.PowerCurve:
                return SignedPower(value, transform.A);
            case ReactiveTransformKind.AttackRelease:
                return Smooth(value, transform.A, transform.B, timestamp, transformIndex, state);
            case ReactiveTransformKind.Invert:
                return transform.A + transform.B - value;
            case ReactiveTransformKind.Clamp:
                return Math.Clamp(value, Math.Min(transform.A, transform.B), Math.Max(transform.A, transform.B));
            case ReactiveTransformKind.ScaleOffset:
                return value * transform.A + transform.B;
            case ReactiveTransformKind.OutputRange:
                return transform.A + value * (transform.B - transform.A);
            case ReactiveTransformKind.Quantize:
                return Quantize(value, transform.A, transform.B);
            default:
                throw new ArgumentOutOfRangeException(nameof(transform));
        }
    }

    /// <summary>
    /// One-pole exponential smoother with separate rise and fall times, keyed by transform index so
    /// several smoothers in one mapping keep separate history. Example: previous 0, input 1, attack
    /// 0.1 s, 0.1 s elapsed gives a coefficient of about 0.368 and a result of about 0.632.
    /// </summary>
    private static double Smooth(
        double value,
        double attackSeconds,
        double releaseSeconds,
        long timestamp,
        int transformIndex,
        MappingState state)
    {
        if (attackSeconds < 0 || releaseSeconds < 0)
        {
            throw new InvalidOperationException("Attack/release transform durations cannot be negative.");
        }

        // A first sample, or a timestamp that does not advance, passes through unchanged and
        // becomes the new history.
        if (!state.TransformValues.TryGetValue(transformIndex, out var previous) ||
            timestamp <= previous.Timestamp)
        {
            state.TransformValues[transformIndex] = (value, timestamp);
            return value;
        }

        // Attack applies when the input is at or above the previous output, release when it is
        // below; a zero duration snaps straight to the input.
        var duration = value >= previous.Value ? attackSeconds : releaseSeconds;
        if (duration <= 0)
        {
            state.TransformValues[transformIndex] = (value, timestamp);
            return value;
        }

        var elapsed = TimeSpan.FromTicks(timestamp - previous.Timestamp).TotalSeconds;
        var coefficient = Math.Exp(-elapsed / duration);
        var result = coefficient * previous.Value + (1 - coefficient) * value;
        state.TransformValues[transformIndex] = (result, timestamp);
        return result;
    }

    /// <summary>
    /// Maps minimum to 0 and maximum to 1 without clamping; reversed endpoints invert the
    /// direction, and inputs outside the range land outside 0..1.
    /// </summary>
    private static double Normalize(double value, double minimum, double maximum)
    {
        if (maximum == minimum)
        {
            throw new InvalidOperationException("InputRange transform requires different endpoints.");
        }

        return (value - minimum) / (maximum - minimum);
    }

    /// <summary>
    /// Keeps the sign: -0.25 with exponent 0.5 gives -0.5 rather than NaN.
    /// </summary>
    private static double SignedPower(double value, double exponent)
    {
        if (!double.IsFinite(exponent) || exponent <= 0)
        {
            throw new InvalidOperationException("PowerCurve exponent must be positive.");
        }

        return Math.CopySign(Math.Pow(Math.Abs(value), exponent), value);
    }

    /// <summary>
    /// Example: step 0.25, origin 0, value 0.375 gives 1.5 steps, which rounds away from zero to 2,
    /// returning 0.5.
    /// </summary>
    private static double Quantize(double value, double step, double origin)
    {
        if (!double.IsFinite(step) || step <= 0)
        {
            throw new InvalidOperationException("Quantize step must be positive.");
        }

        return origin + Math.Round((value - origin) / step, MidpointRounding.AwayFromZero) * step;
    }

    /// <summary>
    /// Rejects repeated mapping ids, mappings whose target is unknown, and combination modes the
    /// target does not list; disabled mappings are checked for these too.
    /// </summary>
    private void ValidateMappings()
    {
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var mapping in _mappings)
        {
            if (!ids.Add(mapping.Id))
            {
                throw new ArgumentException($"Duplicate mapping ID '{mapping.Id}'.");
            }

            if (!_targets.TryGetValue(mapping.TargetId, out var target))
            {
                throw new ArgumentException($"Mapping '{mapping.Id}' references missing target '{mapping.TargetId}'.");
            }

            if (!target.SupportedCombinationModes.Contains(mapping.CombinationMode))
            {
                throw new ArgumentException(
                    $"Target '{target.Id}' does not support {mapping.CombinationMode}.");
            }
        }

        // Enabled Replace mappings sharing target, authority and priority would be ordered only by
        // id, so such groups are rejected. Disabled mappings are excluded, and only the first
        // group found is reported.
        var ambiguousReplaceGroups = _mappings
            .Where(mapping => mapping.IsEnabled && mapping.CombinationMode == ReactiveCombinationMode.Replace)
            .GroupBy(mapping => new { mapping.TargetId, mapping.Authority, mapping.Priority })
            .Where(group => group.Count() > 1)
            .ToArray();
        if (ambiguousReplaceGroups.Length != 0)
        {
            var first = ambiguousReplaceGroups[0].Key;
            throw new ArgumentException(
                $"Target '{first.TargetId}' has multiple Replace mappings at the same explicit authority and priority.");
        }
    }

    /// <summary>
    /// Every slew and flash rule must name a registered target, and each flash threshold and
    /// suppressed value must lie within that target's safety range.
    /// </summary>
    private void ValidateSafetyPolicy()
    {
        if (_safetyPolicy is null)
        {
            return;
        }

        foreach (var targetId in _safetyPolicy.SlewRules.Select(rule => rule.TargetId)
            .Concat(_safetyPolicy.FlashRules.Select(rule => rule.TargetId)))
        {
            if (!_targets.ContainsKey(targetId))
            {
                throw new ArgumentException(
                    $"Safety policy references missing target '{targetId}'.");
            }
        }

        foreach (var rule in _safetyPolicy.FlashRules)
        {
            var target = _targets[rule.TargetId];
            if (rule.Threshold < target.SafetyMinimum ||
                rule.Threshold > target.SafetyMaximum ||
                rule.SuppressedValue < target.SafetyMinimum ||
                rule.SuppressedValue > target.SafetyMaximum)
            {
                throw new ArgumentException(
                    $"Flash safety rule values for '{target.Id}' are outside its target range.");
            }
        }
    }

    /// <summary>
    /// Only the first slew rule and the first flash rule for a target are used. Both rules read and
    /// update the per-target history dictionaries.
    /// </summary>
    private double ApplySafetyPolicy(
        ReactiveTargetDescriptor target,
        double value,
        long timestamp,
        ICollection<string> diagnostics)
    {
        if (_safetyPolicy is null)
        {
            return value;
        }

        var slew = _safetyPolicy.SlewRules.FirstOrDefault(rule =>
            string.Equals(rule.TargetId, target.Id, StringComparison.Ordinal));
        // Slew needs a baseline from an earlier frame and a later timestamp. Example: previous
        // 0.2, rise limit 1 per second, 0.1 s elapsed caps the value at 0.3.
        if (slew is not null &&
            _safetyValues.TryGetValue(target.Id, out var previous) &&
            timestamp > previous.Timestamp)
        {
            var elapsed = TimeSpan.FromTicks(timestamp - previous.Timestamp).TotalSeconds;
            var minimum = previous.Value - slew.MaximumFallPerSecond * elapsed;
            var maximum = previous.Value + slew.MaximumRisePerSecond * elapsed;
            var limited = Math.Clamp(value, minimum, maximum);
            if (limited != value)
            {
                diagnostics.Add($"safety slew limit changed {value} to {limited}");
            }
            value = limited;
        }

        var flash = _safetyPolicy.FlashRules.FirstOrDefault(rule =>
            string.Equals(rule.TargetId, target.Id, StringComparison.Ordinal));
        if (flash is null)
        {
            // The baseline is saved even without a flash rule, so slew keeps working on the next
            // frame.
            _safetyValues[target.Id] = (value, timestamp);
            return value;
        }

        _flashStates.TryGetValue(target.Id, out var state);
        // A value at or above the threshold passes only on a rising edge from below, and only if
        // MinimumInterval has passed since the last admitted pulse began; otherwise it is replaced
        // by SuppressedValue. A value that stays high is therefore suppressed after its first
        // frame.
        var above = value >= flash.Threshold;
        if (above)
        {
            var risingEdge = !state.Above;
            var intervalAvailable = !state.PulseActive ||
                timestamp - state.PulseStartedAt >= flash.MinimumInterval.Ticks;
            if (!risingEdge || !intervalAvailable)
            {
                diagnostics.Add($"safety flash limit suppressed value {value}");
                value = flash.SuppressedValue;
            }
            else
            {
                state.PulseStartedAt = timestamp;
                state.PulseActive = true;
            }
        }
        // Above records the unsuppressed value, so a suppressed frame still counts as high and
        // cannot create a new edge on the next frame.
        state.Above = above;
        _flashStates[target.Id] = state;
        // The stored baseline is the final, possibly suppressed, output, so the next slew limit
        // starts from what was actually returned.
        _safetyValues[target.Id] = (value, timestamp);
        return value;
    }

    /// <summary>
    /// Not clamped: an amount outside 0..1 extrapolates past either endpoint.
    /// </summary>
    private static double Lerp(double from, double to, double amount)
        => from + (to - from) * amount;

    /// <summary>
    /// Example with minimum 0 and maximum 360: 370 becomes 10, -30 becomes 330, and 360 itself
    /// becomes 0. An empty or inverted span returns the minimum.
    /// </summary>
    private static double Wrap(double value, double minimum, double maximum)
    {
        var span = maximum - minimum;
        if (span <= 0)
        {
            return minimum;
        }

        var wrapped = (value - minimum) % span;
        if (wrapped < 0)
        {
            wrapped += span;
        }

        return minimum + wrapped;
    }

    /// <summary>
    /// Runtime memory for one mapping. LastEventId starts at -1 so event id 0 is accepted,
    /// TriggerArmed starts true so the first crossing fires, and TransformValues holds smoother
    /// history by transform index.
    /// </summary>
    private sealed class MappingState
    {
        public bool HasValue { get; set; }
        public double Value { get; set; }
        public long LastTimestamp { get; set; }
        public long MissingSinceTimestamp { get; set; }
        public double MissingStartValue { get; set; }
        public long HoldUntilTimestamp { get; set; }
        public long LastEventId { get; set; } = -1;
        public bool TriggerArmed { get; set; } = true;
        public Dictionary<int, (double Value, long Timestamp)> TransformValues { get; } = new();
    }
}
