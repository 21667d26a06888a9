/*
 * Builds each frame of a show by combining authored automation with live audio modulation. The
 * constructor resolves the show's automation curves once. Each Evaluate call lays the curve values
 * over the caller's base values, collects the cues whose timestamps fall after the previous call
 * and up to the current one, and passes the merged values to the live engine. Timestamps must not
 * decrease between calls, and Reset clears both the window start and the live engine so playback
 * can seek backward.
 */
namespace Spectra.Reactive;

/// <summary>Authored timeline followed by bounded, phase-preserving live reactivity.</summary>
public sealed record HybridShowFrame(
    ReactiveEvaluationFrame ReactiveFrame,
    IReadOnlyList<AuthoredCue> Cues);

/// <summary>Coordinates a complete authored show with audio reactivity.</summary>
public sealed class HybridShowEvaluator
{
    private readonly AuthoredShow _show;
    private readonly ReactiveEngine _liveEngine;
    private readonly IReadOnlyDictionary<string, AutomationCurve> _curves;
    /// <summary>
    /// -1 lies below every accepted timestamp, so a cue at timestamp 0 is included on the first
    /// call.
    /// </summary>
    private long _lastTimestamp = -1;

    public HybridShowEvaluator(AuthoredShow show, ReactiveEngine liveEngine)
    {
        _show = show ?? throw new ArgumentNullException(nameof(show));
        _liveEngine = liveEngine ?? throw new ArgumentNullException(nameof(liveEngine));
        _curves = show.ResolveCurves();
    }

    /// <summary>Evaluates cues in (last, current] and then applies live modulation.</summary>
    public HybridShowFrame Evaluate(
        long timestamp,
        ReactiveSignalFrame liveSignals,
        IReadOnlyDictionary<string, double> authoredBaseValues,
        double liveReactivityAmount)
    {
        if (timestamp < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timestamp));
        }
        ArgumentNullException.ThrowIfNull(liveSignals);
        if (liveSignals.Timestamp != timestamp)
        {
            throw new ArgumentException(
                "The live signal frame and hybrid-show timestamp must match.",
                nameof(liveSignals));
        }
        ArgumentNullException.ThrowIfNull(authoredBaseValues);
        // Repeating the same timestamp is allowed and yields no cues, because the window (t, t] is
        // empty.
        if (_lastTimestamp > timestamp)
        {
            throw new InvalidOperationException(
                "Hybrid-show timestamps must be monotonic. Call Reset before seeking backward.");
        }

        var baseValues = new Dictionary<string, double>(
            authoredBaseValues,
            StringComparer.Ordinal);
        // Curve values replace any caller-supplied base value that has the same control ID.
        foreach (var (controlId, curve) in _curves)
        {
            baseValues[controlId] = curve.Evaluate(timestamp);
        }
        // Cues are scanned in show order, and each appears in exactly one frame while timestamps
        // keep increasing.
        var cues = _show.Cues
            .Where(cue => cue.Timestamp > _lastTimestamp && cue.Timestamp <= timestamp)
            .ToArray();

        _lastTimestamp = timestamp;
        return new HybridShowFrame(
            _liveEngine.Evaluate(liveSignals, baseValues, liveReactivityAmount),
            cues);
    }

    public void Reset()
    {
        _lastTimestamp = -1;
        _liveEngine.Reset();
    }
}
