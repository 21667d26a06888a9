/*
 * Provides two clock adapters. The external clock stores its last validated update and
 * extrapolates beat position forward at the received tempo, reporting unavailable once the update
 * is older than the maximum age. The offline beat grid computes position from a fixed tempo and
 * anchor, in the same way as the manual clock, but never changes tempo and refuses Reset.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

/// <summary>Consumes an already-parsed external timing message without opening a socket.</summary>
public sealed class ExternalMusicalClock : IMusicalClockAdapter
{
    private readonly string _sourceId;
    private readonly TimeSpan _maximumUpdateAge;
    private long _lastUpdateTimestamp;
    /// <summary>
    /// Kept apart from Current so extrapolation always starts from the last real update, not from
    /// the previous extrapolated state.
    /// </summary>
    private MusicalClockState _received = MusicalClockState.Unavailable;

    public MusicalClockState Current { get; private set; } = MusicalClockState.Unavailable;

    public ExternalMusicalClock(string sourceId, TimeSpan maximumUpdateAge)
    {
        if (string.IsNullOrWhiteSpace(sourceId))
        {
            throw new ArgumentException("An external clock source ID is required.", nameof(sourceId));
        }
        if (maximumUpdateAge <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumUpdateAge));
        }
        _sourceId = sourceId;
        _maximumUpdateAge = maximumUpdateAge;
    }

    public string SourceId => _sourceId;

    public void Update(
        long timestamp,
        double tempoBpm,
        double beatPhase,
        long beatIndex,
        long barIndex,
        double confidence,
        bool hasDiscontinuity)
    {
        // Only tempo, phase and confidence are validated; the beat and bar indices are stored
        // exactly as given.
        if (!double.IsFinite(tempoBpm) || tempoBpm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(tempoBpm));
        }
        if (!double.IsFinite(beatPhase) || beatPhase < 0 || beatPhase >= 1)
        {
            throw new ArgumentOutOfRangeException(nameof(beatPhase));
        }
        if (!double.IsFinite(confidence) || confidence < 0 || confidence > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(confidence));
        }
        _received = new MusicalClockState(
            MusicalClockSource.External, true, tempoBpm, beatPhase,
            beatIndex, barIndex, confidence, timestamp, hasDiscontinuity);
        _lastUpdateTimestamp = timestamp;
        // Until the next Advance, Current is the update exactly as received, including its
        // discontinuity flag.
        Current = _received;
    }

    public MusicalClockState Advance(long timestamp)
    {
        // The clock reports unavailable when it has no update yet, when the timestamp precedes the
        // update, or when the update is too old. For example, a one-second maximum age allows
        // 10,000,000 ticks.
        if (!_received.IsAvailable || timestamp < _lastUpdateTimestamp ||
            timestamp - _lastUpdateTimestamp > _maximumUpdateAge.Ticks)
        {
            Current = MusicalClockState.Unavailable;
            return Current;
        }

        var periodTicks = Math.Max(1L, TimeSpan.FromSeconds(60 / _received.TempoBpm).Ticks);
        var advancedBeats = (double)(timestamp - _lastUpdateTimestamp) / periodTicks;
        // Example: at 120 BPM the period is 5,000,000 ticks, so beat 7, phase 0.8 advanced by
        // 2,000,000 ticks gives 8.2, which is beat 8, phase 0.2.
        var absoluteBeats = _received.BeatIndex + _received.BeatPhase + advancedBeats;
        var beatIndex = (long)Math.Floor(absoluteBeats);
        // The copy keeps the received tempo, confidence, timestamp and bar index, so the bar index
        // does not advance with the beats.
        Current = _received with
        {
            BeatIndex = beatIndex,
            BeatPhase = absoluteBeats - beatIndex,
            HasDiscontinuity = false,
        };
        return Current;
    }

    public void Reset(long timestamp)
    {
        _received = MusicalClockState.Unavailable;
        // After a reset, Advance reports unavailable until the next Update.
        _lastUpdateTimestamp = timestamp;
        Current = MusicalClockState.Unavailable;
    }
}

/// <summary>Deterministic expander for loaded offline beat-grid data.</summary>
public sealed class OfflineBeatGridClock : IMusicalClockAdapter
{
    private readonly double _tempoBpm;
    private readonly int _beatsPerBar;
    private readonly long _anchorTimestamp;

    public OfflineBeatGridClock(double tempoBpm, int beatsPerBar, long anchorTimestamp)
    {
        if (!double.IsFinite(tempoBpm) || tempoBpm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(tempoBpm));
        }
        if (beatsPerBar < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(beatsPerBar));
        }
        _tempoBpm = tempoBpm;
        _beatsPerBar = beatsPerBar;
        _anchorTimestamp = anchorTimestamp;
        // The initial state at the anchor is beat 0, flagged as a discontinuity.
        Current = Create(anchorTimestamp, discontinuity: true);
    }

    public MusicalClockState Current { get; private set; }
    public MusicalClockState Advance(long timestamp)
    {
        Current = Create(timestamp, discontinuity: false);
        return Current;
    }

    /// <summary>
    /// Reset always throws, because the anchor is read-only.
    /// </summary>
    public void Reset(long timestamp) =>
        throw new NotSupportedException(
            "An authored offline beat-grid anchor is immutable; create a new clock for a different anchor.");

    private MusicalClockState Create(long timestamp, bool discontinuity)
    {
        var periodTicks = Math.Max(1L, TimeSpan.FromSeconds(60 / _tempoBpm).Ticks);
        // As in the manual clock, the period is at least one tick and timestamps before the anchor
        // clamp to beat 0.
        var beats = Math.Max(
            0.0,
            (double)(timestamp - _anchorTimestamp) / periodTicks);
        var beatIndex = (long)Math.Floor(beats);
        return new MusicalClockState(
            MusicalClockSource.OfflineBeatGrid,
            true,
            _tempoBpm,
            beats - beatIndex,
            beatIndex,
            beatIndex / _beatsPerBar,
            1.0,
            _anchorTimestamp,
            discontinuity);
    }
}
