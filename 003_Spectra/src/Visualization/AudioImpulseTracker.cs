/*
 * Tracks two decaying impulse levels, onset and beat, which are fed by analysis events and read
 * back through Advance. Add first decays both levels up to the event's timestamp, then raises the
 * matching level to the event strength if that is larger; other event types only move time
 * forward.
 */
using Spectra.Audio;

namespace Spectra.Visualization;

public sealed class AudioImpulseTracker
{
    private readonly TimeSpan _onsetDecayDuration;
    private readonly TimeSpan _beatDecayDuration;
    private double _onset;
    private double _beat;
    private long _lastTimestamp;

    public AudioImpulseTracker(
        TimeSpan onsetDecayDuration,
        TimeSpan beatDecayDuration)
    {
        if (onsetDecayDuration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(onsetDecayDuration));
        if (beatDecayDuration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(beatDecayDuration));

        _onsetDecayDuration = onsetDecayDuration;
        _beatDecayDuration = beatDecayDuration;
    }

    public void Add(AudioAnalysisEvent analysisEvent)
    {
        if (analysisEvent == null)
            throw new ArgumentNullException(nameof(analysisEvent));

        Advance(analysisEvent.Timestamp);

        if (analysisEvent.Type == AudioAnalysisEventType.Onset)
        {
            // Taking the max instead of the sum stops overlapping onsets from stacking above the
            // strongest one.
            _onset = Math.Max(_onset, analysisEvent.Strength);
        }
        else if (analysisEvent.Type == AudioAnalysisEventType.Beat)
        {
            _beat = Math.Max(_beat, analysisEvent.Strength);
        }
    }

    public (double Onset, double Beat) Advance(long timestamp)
    {
        // A stored timestamp of zero means there is no earlier time, so nothing decays; an equal
        // or earlier timestamp also skips decay but still becomes the new reference.
        if (_lastTimestamp != 0 && timestamp > _lastTimestamp)
        {
            var delta = TimeSpan.FromTicks(timestamp - _lastTimestamp).TotalSeconds;
            // Exponential decay: after one full decay duration the level is multiplied by e^-1, so
            // 1.0 falls to about 0.37.
            _onset *= Math.Exp(-delta / _onsetDecayDuration.TotalSeconds);
            _beat *= Math.Exp(-delta / _beatDecayDuration.TotalSeconds);
        }

        _lastTimestamp = timestamp;

        return (_onset, _beat);
    }

    public void Reset(long timestamp)
    {
        _onset = 0;
        _beat = 0;
        _lastTimestamp = timestamp;
    }
}
