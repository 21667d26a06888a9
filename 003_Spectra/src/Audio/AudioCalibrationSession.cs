/*
 * Collects RMS levels from analysis frames over one calibration interval and reduces them to a
 * profile with minimum, maximum, a percentile noise floor, the timestamp span and the frame count.
 * At least one Add must come before Complete. After Complete or Cancel, further Add and Complete
 * calls throw.
 */
using System;
using System.Collections.Generic;

namespace Spectra.Audio;

public sealed class AudioCalibrationSession
{
    private readonly double _noiseFloorPercentile;
    private readonly List<double> _levels = new();
    private bool _completed;
    private bool _cancelled;
    private long _firstTimestamp;
    private long _lastTimestamp;
    /// <summary>
    /// Starts at positive infinity so the first added frame always replaces it.
    /// </summary>
    private double _minimum = double.PositiveInfinity;
    private double _maximum;

    public AudioCalibrationSession(double noiseFloorPercentile)
    {
        if (!double.IsFinite(noiseFloorPercentile) || noiseFloorPercentile is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(noiseFloorPercentile));
        }
        _noiseFloorPercentile = noiseFloorPercentile;
    }

    public void Add(AudioAnalysisFrame frame)
    {
        if (frame is null)
        {
            throw new ArgumentNullException(nameof(frame));
        }
        if (_completed || _cancelled)
        {
            throw new InvalidOperationException("The calibration interval is no longer active.");
        }
        // Only the first frame sets the start timestamp; timestamps are taken as given and not
        // checked for order.
        if (_levels.Count == 0)
        {
            _firstTimestamp = frame.Timestamp;
        }
        _lastTimestamp = frame.Timestamp;
        _levels.Add(frame.Rms);
        _minimum = Math.Min(_minimum, frame.Rms);
        _maximum = Math.Max(_maximum, frame.Rms);
    }

    public AudioCalibrationProfile Complete()
    {
        if (_completed || _cancelled)
        {
            throw new InvalidOperationException("The calibration interval is no longer active.");
        }
        if (_levels.Count == 0)
        {
            throw new InvalidOperationException("Calibration requires at least one analysis frame.");
        }
        _completed = true;
        // Sorting reorders the stored levels in place, which the completed flag above keeps from
        // being observed by later calls.
        _levels.Sort();
        // Index lies within 0..Count-1 because the percentile was checked to be in [0,1]; e.g. 0.5
        // with 6 levels gives 2.5, rounded away from zero to 3.
        var index = (int)Math.Round(_noiseFloorPercentile * (_levels.Count - 1), MidpointRounding.AwayFromZero);
        return new AudioCalibrationProfile(
            _minimum,
            _maximum,
            _levels[index],
            _firstTimestamp,
            _lastTimestamp,
            _levels.Count);
    }

    public void Cancel()
    {
        if (_completed)
        {
            throw new InvalidOperationException("A completed calibration cannot be cancelled.");
        }
        _cancelled = true;
        // Minimum and maximum are left as they are, but no later call reads them because Add and
        // Complete now throw.
        _levels.Clear();
    }
}
