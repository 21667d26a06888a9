/*
 * Tracks beat and bar position from a tempo and an anchor timestamp, where position is the ticks
 * elapsed since the anchor divided by the beat period. Advance recomputes position without
 * changing the tempo or the anchor. SetTempo moves the anchor so the current phase is either kept
 * or reset to zero. Tap re-anchors on every tap and may re-estimate the tempo from the median of
 * recent tap intervals. Reset re-anchors and clears the tap history. Every operation stores its
 * result in Current.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

/// <summary>Deterministic internal timebase with set/tap-tempo and phase-preserving retune.</summary>
public sealed class ManualMusicalClock : IMusicalClockAdapter
{
    private readonly int _beatsPerBar;
    private readonly double _minimumTempoBpm;
    private readonly double _maximumTempoBpm;
    private readonly int _tapHistoryCapacity;
    private readonly int _minimumTapIntervals;
    private readonly Queue<long> _taps = new();
    private long _anchorTimestamp;
    private double _tempoBpm;

    public ManualMusicalClock(
        double initialTempoBpm,
        int beatsPerBar,
        double minimumTempoBpm,
        double maximumTempoBpm,
        int tapHistoryCapacity,
        int minimumTapIntervals,
        long initialTimestamp)
    {
        if (!double.IsFinite(initialTempoBpm) || initialTempoBpm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(initialTempoBpm));
        }
        if (beatsPerBar < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(beatsPerBar));
        }
        if (!double.IsFinite(minimumTempoBpm) || minimumTempoBpm <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumTempoBpm));
        }
        if (!double.IsFinite(maximumTempoBpm) || maximumTempoBpm <= minimumTempoBpm)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumTempoBpm));
        }
        // The tempo range is inclusive at both ends.
        if (initialTempoBpm < minimumTempoBpm || initialTempoBpm > maximumTempoBpm)
        {
            throw new ArgumentOutOfRangeException(nameof(initialTempoBpm));
        }
        if (tapHistoryCapacity < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(tapHistoryCapacity));
        }
        // A history of N taps holds at most N-1 intervals, so the required interval count must
        // stay below the capacity.
        if (minimumTapIntervals < 1 || minimumTapIntervals >= tapHistoryCapacity)
        {
            throw new ArgumentOutOfRangeException(nameof(minimumTapIntervals));
        }

        _tempoBpm = initialTempoBpm;
        _beatsPerBar = beatsPerBar;
        _minimumTempoBpm = minimumTempoBpm;
        _maximumTempoBpm = maximumTempoBpm;
        _tapHistoryCapacity = tapHistoryCapacity;
        _minimumTapIntervals = minimumTapIntervals;
        _anchorTimestamp = initialTimestamp;
        // With the anchor at the initial timestamp, the first state is beat 0, phase 0.
        Current = CreateState(initialTimestamp, hasDiscontinuity: true);
    }

    public MusicalClockState Current { get; private set; }

    public MusicalClockState Advance(long timestamp)
    {
        Current = CreateState(timestamp, hasDiscontinuity: false);
        return Current;
    }

    /// <summary>
    /// Changes tempo immediately. When phase preservation is enabled, subsequent
    /// phase advance is continuous at the exact retune timestamp.
    /// </summary>
    public void SetTempo(double tempoBpm, long timestamp, bool preservePhase)
    {
        if (!double.IsFinite(tempoBpm) || tempoBpm < _minimumTempoBpm || tempoBpm > _maximumTempoBpm)
        {
            throw new ArgumentOutOfRangeException(nameof(tempoBpm));
        }

        // The phase is read at the old tempo, before the tempo changes.
        var phase = preservePhase
            ? CreateState(timestamp, hasDiscontinuity: false).BeatPhase
            : 0.0;
        _tempoBpm = tempoBpm;
        var periodTicks = TimeSpan.FromSeconds(60 / tempoBpm).Ticks;
        // Example: phase 0.5 at a new tempo of 120 BPM gives a period of 5,000,000 ticks, so the
        // anchor moves 2,500,000 ticks back and the next state reports phase 0.5 again. The beat
        // index restarts at 0 in both modes.
        _anchorTimestamp = timestamp - (long)(phase * periodTicks);
        Current = CreateState(timestamp, hasDiscontinuity: !preservePhase);
    }

    /// <summary>
    /// Tap-tempo changes the tempo as well as the beat origin. Missing or invalid
    /// interval estimates never change the current tempo.
    /// </summary>
    public void Tap(long timestamp)
    {
        _taps.Enqueue(timestamp);
        // Only the most recent taps are kept, and the oldest is dropped first.
        while (_taps.Count > _tapHistoryCapacity)
        {
            _taps.Dequeue();
        }

        var arrivals = _taps.ToArray();
        if (arrivals.Length - 1 >= _minimumTapIntervals)
        {
            var intervals = new List<double>();
            for (var index = 1; index < arrivals.Length; index++)
            {
                var seconds = TimeSpan.FromTicks(arrivals[index] - arrivals[index - 1])
                                      .TotalSeconds;
                // Duplicate or out-of-order tap timestamps give non-positive intervals, and those
                // are skipped.
                if (seconds <= 0)
                {
                    continue;
                }
                var tempo = 60 / seconds;
                // Intervals implying a tempo outside the allowed range are ignored, for example a
                // pause between separate tapping runs.
                if (tempo >= _minimumTempoBpm && tempo <= _maximumTempoBpm)
                {
                    intervals.Add(seconds);
                }
            }

            // Example: taps at 0, 0.5, 1.0 and 1.6 s give sorted intervals 0.5, 0.5 and 0.6, a
            // median of 0.5 s, and a tempo of 120 BPM. The median keeps one uneven tap from
            // skewing the result.
            if (intervals.Count >= _minimumTapIntervals)
            {
                intervals.Sort();
                var median = intervals.Count % 2 == 0
                    ? (intervals[(intervals.Count / 2) - 1] + intervals[intervals.Count / 2]) / 2
                    : intervals[intervals.Count / 2];
                _tempoBpm = 60 / median;
            }
        }

        // The anchor moves on every tap, even when the tempo is unchanged, so the tap lands on
        // beat 0, phase 0.
        _anchorTimestamp = timestamp;
        Current = CreateState(timestamp, hasDiscontinuity: true);
    }

    public void Reset(long timestamp)
    {
        _taps.Clear();
        _anchorTimestamp = timestamp;
        Current = CreateState(timestamp, hasDiscontinuity: true);
    }

    private MusicalClockState CreateState(long timestamp, bool hasDiscontinuity)
    {
        // The period is clamped to at least one tick so the division cannot be by zero.
        var periodTicks = Math.Max(1L, TimeSpan.FromSeconds(60 / _tempoBpm).Ticks);
        // Timestamps before the anchor clamp to zero beats rather than going negative.
        var beatsAdvanced = Math.Max(
            0.0,
            (double)(timestamp - _anchorTimestamp) / periodTicks);
        var beatIndex = (long)Math.Floor(beatsAdvanced);
        // The bar index uses integer division, so beat 9 with 4 beats per bar is bar 2. Confidence
        // is fixed at 1.0.
        return new MusicalClockState(
            MusicalClockSource.Manual,
            true,
            _tempoBpm,
            beatsAdvanced - beatIndex,
            beatIndex,
            beatIndex / _beatsPerBar,
            1.0,
            _anchorTimestamp,
            hasDiscontinuity);
    }
}
