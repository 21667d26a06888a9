/*
 * Holds the keyframes for one target in timestamp order and samples them at any time. The
 * constructor validates and sorts them once, so Evaluate can clamp to the ends and binary-search
 * between them. It then returns the left keyframe's value for step interpolation, or a linear
 * blend otherwise.
 */
namespace Spectra.Reactive;

public sealed class AutomationCurve
{
    private readonly AutomationKeyframe[] _keyframes;

    public AutomationCurve(
        string targetId,
        AutomationInterpolation interpolation,
        IReadOnlyList<AutomationKeyframe> keyframes)
    {
        if (string.IsNullOrWhiteSpace(targetId))
        {
            throw new ArgumentException("A stable target ID is required.", nameof(targetId));
        }
        if (keyframes is null || keyframes.Count == 0)
        {
            throw new ArgumentException("At least one keyframe is required.", nameof(keyframes));
        }
        if (keyframes.Any(keyframe => !double.IsFinite(keyframe.Value)))
        {
            throw new ArgumentException("Keyframe values must be finite.", nameof(keyframes));
        }

        TargetId = targetId;
        Interpolation = interpolation;
        // Sorting here lets callers pass keyframes in any order. The duplicate check runs on the
        // sorted copy and rejects any repeated timestamp, which keeps the span in Evaluate above
        // zero.
        _keyframes = keyframes.OrderBy(keyframe => keyframe.Timestamp).ToArray();
        if (_keyframes.Select(keyframe => keyframe.Timestamp).Distinct().Count() != _keyframes.Length)
        {
            throw new ArgumentException("Automation timestamps must be unique.", nameof(keyframes));
        }
    }

    public string TargetId { get; }
    public AutomationInterpolation Interpolation { get; }
    public IReadOnlyList<AutomationKeyframe> Keyframes => _keyframes;

    public double Evaluate(long timestamp)
    {
        // Times at or past either end return the end value, which also makes the search below land
        // strictly inside the array.
        if (timestamp <= _keyframes[0].Timestamp)
        {
            return _keyframes[0].Value;
        }
        if (timestamp >= _keyframes[^1].Timestamp)
        {
            return _keyframes[^1].Value;
        }

        var exactIndex = Array.BinarySearch(
            _keyframes,
            new AutomationKeyframe(timestamp, 0),
            AutomationTimestampComparer.Instance);
        if (exactIndex >= 0)
        {
            return _keyframes[exactIndex].Value;
        }

        // When the search misses, its complement is the index of the first later keyframe. The end
        // checks above keep it between 1 and Length - 1, so both neighbours exist.
        var nextIndex = ~exactIndex;
        var left = _keyframes[nextIndex - 1];
        var right = _keyframes[nextIndex];
        // Any interpolation other than Step falls through to the linear blend below.
        if (Interpolation == AutomationInterpolation.Step)
        {
            return left.Value;
        }

        // Example: keyframes (0, 10) and (100, 30) evaluated at time 25 give progress 0.25 and a
        // value of 10 + 20 × 0.25 = 15.
        var span = right.Timestamp - left.Timestamp;
        var progress = (timestamp - left.Timestamp) / (double)span;
        return left.Value + ((right.Value - left.Value) * progress);
    }

    private sealed class AutomationTimestampComparer : IComparer<AutomationKeyframe>
    {
        public static AutomationTimestampComparer Instance { get; } = new();

        /// <summary>
        /// A null keyframe compares as if its timestamp were 0.
        /// </summary>
        public int Compare(AutomationKeyframe? x, AutomationKeyframe? y) =>
            (x?.Timestamp ?? 0).CompareTo(y?.Timestamp ?? 0);
    }
}
