/*
 * Analyzes fixed-length windows of the selected channels, one call per hop, and returns a frame of
 * levels, spectrum, band energies, a decimated waveform, events and a musical clock. The
 * constructor fixes the window length, Hann coefficients and FFT size once, from the sample rate
 * and the configured durations. Each Analyze call mixes the channels with their weights, windows
 * and transforms the mix, and derives features from the spectrum. The level envelope, previous
 * spectrum, band envelopes, flux and onset histories, signal flag and clock anchor all carry over
 * between calls. Results therefore depend on call order, so windows must arrive in timestamp order
 * and one instance serves one stream.
 */
namespace Spectra.Audio.Internal;

/// <summary>
/// Turns selected-channel windows into a deterministic musical-audio analysis frame.
/// Tempo is inferred with octave-normalized inter-onset intervals and cumulative phase anchoring.
/// </summary>
internal sealed class AudioFeatureExtractor
{
    private readonly int _sampleRate;
    private readonly int _windowFrameCount;
    private readonly AudioAnalysisConfiguration _configuration;
    /// <summary>
    /// One weight per selected channel, in selection order. Index i scales array i in Analyze, and
    /// ValidateWindow checks that the counts match.
    /// </summary>
    private readonly double[] _mixWeights;
    private readonly double[] _windowFunction;
    /// <summary>
    /// Sum of the Hann coefficients. CalculateSpectrum uses it to turn FFT magnitudes back into
    /// sine amplitudes.
    /// </summary>
    private readonly double _windowFunctionSum;
    private readonly Radix2Fft _fft;
    /// <summary>
    /// FFT buffers of the padded power-of-two size, reused on every call. Analyze clears them
    /// first, so samples past the window stay zero padding.
    /// </summary>
    private readonly double[] _fftReal;
    private readonly double[] _fftImaginary;
    /// <summary>
    /// Magnitudes from the previous call, with fftSize/2 + 1 bins (DC through Nyquist). Spectral
    /// flux compares against them.
    /// </summary>
    private readonly double[] _previousSpectrum;
    /// <summary>
    /// Flux values of recent hops, capped at _maximumFluxHistory. Their average sets the adaptive
    /// onset threshold.
    /// </summary>
    private readonly Queue<double> _fluxHistory = new();
    /// <summary>
    /// Onset times in ticks, trimmed both by count and by age against TempoHistoryDuration.
    /// UpdateClock derives tempo from their gaps.
    /// </summary>
    private readonly Queue<long> _onsetTimestamps = new();
    private readonly int _maximumFluxHistory;
    /// <summary>
    /// Smoothed energy per configured band, carried across calls like _envelope.
    /// </summary>
    private readonly double[] _bandEnvelopes;
    private readonly int _maximumOnsetHistory;

    private long _frameSequence;
    private long _eventSequence;
    /// <summary>
    /// Zero means no anchor yet. UpdateClock sets it from the oldest onset, and after that onsets
    /// only shift or replace it.
    /// </summary>
    private long _clockAnchorTimestamp;
    private double _envelope;
    private bool _signalPresent;
    private bool _hasSpectrumHistory;
    /// <summary>
    /// MinValue marks "no onset yet", so the first candidate passes the refractory check.
    /// </summary>
    private long _lastOnsetTimestamp = long.MinValue;
    /// <summary>
    /// -1 means no beat has been emitted, so the first beat event gets index 0.
    /// </summary>
    private long _lastEmittedBeatIndex = -1;
    private MusicalClockState _clock = MusicalClockState.Unavailable;

    /// <summary>
    /// Creates an extractor from the actual capture rate and selected-channel definitions.
    /// </summary>
    public AudioFeatureExtractor(
        int sampleRate,
        IReadOnlyList<AudioChannelSelection> channels,
        AudioAnalysisConfiguration configuration)
    {
        // Rejects a zero or negative rate before it is used as a divisor in frame counts, centroid
        // and band bin math.
        if (sampleRate <= 0)
            throw new ArgumentOutOfRangeException(nameof(sampleRate));
        if (channels is null || channels.Count == 0)
            throw new ArgumentException("At least one selected channel is required.", nameof(channels));

        _sampleRate = sampleRate;
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        // The window length is rounded up. For example, 50 ms at 48000 Hz gives 2400 frames.
        _windowFrameCount = DurationToFrameCount(configuration.AnalysisWindowDuration, sampleRate);
        _mixWeights = channels.Select(channel => channel.MixWeight).ToArray();
        // The mix is zero-padded to the next power of two, e.g. 2400 frames to 4096 FFT points.
        var fftSize = NextPowerOfTwo(_windowFrameCount);
        _fft = new Radix2Fft(fftSize);
        _fftReal = new double[fftSize];
        _fftImaginary = new double[fftSize];
        // Only the non-negative-frequency half is kept, e.g. 2049 bins for a 4096-point FFT.
        _previousSpectrum = new double[(fftSize / 2) + 1];
        _bandEnvelopes = new double[configuration.FrequencyBands.Count];
        _windowFunction = new double[_windowFrameCount];

        var sum = 0.0;
        for (var index = 0; index < _windowFrameCount; index++)
        {
            // Hann coefficient. A one-frame window uses 1.0, because the formula would divide by
            // zero there.
            var value = _windowFrameCount == 1
                ? 1.0
                : 0.5 * (1.0 - Math.Cos((2.0 * Math.PI * index) / (_windowFrameCount - 1)));
            _windowFunction[index] = value;
            sum += value;
        }
        _windowFunctionSum = sum;

        // Number of hops that span the tempo history, at least 1. For example, 4 s of history at a
        // 10 ms hop keeps 400 flux values.
        _maximumFluxHistory = Math.Max(
            1,
            (int)Math.Ceiling(configuration.TempoHistoryDuration.TotalSeconds / configuration.AnalysisHopDuration.TotalSeconds));
        // N + 1 onset timestamps yield N intervals for tempo estimation.
        _maximumOnsetHistory = _maximumFluxHistory + 1;
    }

    /// <summary>
    /// Gets the number of mono frames required by each selected channel window.
    /// </summary>
    public int WindowFrameCount => _windowFrameCount;

    /// <summary>
    /// Analyzes one synchronized window. <paramref name="timestamp"/> is expressed in .NET ticks.
    /// </summary>
    public AudioAnalysisFrame Analyze(float[][] selectedChannels, long timestamp)
    {
        // Validation runs before any state changes, so a rejected window leaves all histories
        // untouched.
        ValidateWindow(selectedChannels);
        var channelRms = new double[selectedChannels.Length];
        var channelPeak = new double[selectedChannels.Length];
        var mixed = new double[_windowFrameCount];
        var sum = 0.0;
        var peak = 0.0;
        // Per-channel RMS and peak use raw samples. The mix accumulates the weighted sum, so
        // weights of 0.5 and 0.5 on identical channels reproduce the input.
        for (var channel = 0; channel < selectedChannels.Length; channel++)
        {
            var channelSum = 0.0;
            var channelPeakValue = 0.0;
            var samples = selectedChannels[channel];
            for (var frame = 0; frame < _windowFrameCount; frame++)
            {
                var sample = samples[frame];
                channelSum += sample * sample;
                channelPeakValue = Math.Max(channelPeakValue, Math.Abs(sample));
                mixed[frame] += sample * _mixWeights[channel];
            }
            channelRms[channel] = Math.Sqrt(channelSum / _windowFrameCount);
            channelPeak[channel] = channelPeakValue;
        }

        // Overall RMS and peak come from the weighted mix, not from the loudest channel.
        for (var frame = 0; frame < _windowFrameCount; frame++)
        {
            var value = mixed[frame];
            sum += value * value;
            peak = Math.Max(peak, Math.Abs(value));
        }

        var rms = Math.Sqrt(sum / _windowFrameCount);
        // The envelope follows mix RMS and is read later in this call when the frame is built.
        UpdateEnvelope(rms);
        // Both buffers are zeroed before filling, so the imaginary input is zero and the tail
        // beyond the window stays padding.
        Array.Clear(_fftReal, 0, _fftReal.Length);
        Array.Clear(_fftImaginary, 0, _fftImaginary.Length);
        for (var frame = 0; frame < _windowFrameCount; frame++)
            _fftReal[frame] = mixed[frame] * _windowFunction[frame];
        // CalculateSpectrum reads the transform result back from these same two arrays.
        _fft.Transform(_fftReal, _fftImaginary);

        var spectrum = CalculateSpectrum();
        // Flux must run before the next call overwrites _previousSpectrum, and it must run before
        // UpdateOnset consumes its value.
        var flux = CalculateSpectralFlux(spectrum);
        var centroid = CalculateCentroid(spectrum);
        var (frequencyBandEnergy, frequencyBandPeakSquared) = CalculateBands(spectrum);
        var smoothedFrequencyBandEnergy = UpdateBandEnvelopes(frequencyBandEnergy);
        var (dominantFrequencyBand, dominantFrequencyBandConfidence) = FindDominantBand(frequencyBandEnergy);
        var waveform = CalculateWaveform(mixed);
        var stereoBalance = CalculateStereoBalance(channelRms);
        var events = new List<AudioAnalysisEvent>();
        // Post-increment, so the first frame has sequence 0 and events in this call share that
        // value.
        var frameSequence = _frameSequence++;
        // Signal state is updated first because onset detection requires _signalPresent for this
        // frame. The clock runs last so it sees an onset from this frame. Events are appended in
        // that order.
        UpdateSignalState(rms, timestamp, frameSequence, events);
        var onset = UpdateOnset(flux, timestamp, frameSequence, events);
        UpdateClock(timestamp, onset, frameSequence, events);

        return new AudioAnalysisFrame(
            frameSequence,
            timestamp,
            rms,
            peak,
            _envelope,
            _signalPresent,
            channelRms,
            channelPeak,
            frequencyBandEnergy,
            spectrum,
            waveform,
            centroid,
            flux,
            stereoBalance,
            _clock,
            events.ToArray(),
            frequencyBandPeakSquared,
            smoothedFrequencyBandEnergy,
            dominantFrequencyBand,
            dominantFrequencyBandConfidence);
    }

    private double[] CalculateSpectrum()
    {
        var spectrum = new double[_previousSpectrum.Length];
        // Scaling by 2 / window sum makes a bin-centred sine report about its amplitude, e.g. a
        // full-scale sine reads near 1.0. A zero window sum yields an all-zero spectrum instead of
        // dividing by zero.
        var amplitudeScale = _windowFunctionSum > 0.0 ? 2.0 / _windowFunctionSum : 0.0;
        for (var bin = 0; bin < spectrum.Length; bin++)
        {
            var real = _fftReal[bin];
            var imaginary = _fftImaginary[bin];
            // DC and Nyquist have no mirrored partner, so the doubling is undone for those two
            // bins.
            var edgeScale = bin == 0 || bin == spectrum.Length - 1 ? 0.5 : 1.0;
            spectrum[bin] = Math.Sqrt((real * real) + (imaginary * imaginary)) * amplitudeScale * edgeScale;
        }
        return spectrum;
    }

    private double CalculateSpectralFlux(double[] spectrum)
    {
        // The first call only stores a baseline and reports zero flux, since there is nothing to
        // compare yet.
        if (!_hasSpectrumHistory)
        {
            Array.Copy(spectrum, _previousSpectrum, spectrum.Length);
            _hasSpectrumHistory = true;
            return 0.0;
        }

        var flux = 0.0;
        // Only rises count (half-wave rectified), and the total is divided by the bin count. For
        // example, with 3 bins, one rise of 0.2 and one fall of 0.3 give 0.2 / 3.
        for (var bin = 0; bin < spectrum.Length; bin++)
        {
            var delta = spectrum[bin] - _previousSpectrum[bin];
            if (delta > 0.0) flux += delta;
            _previousSpectrum[bin] = spectrum[bin];
        }
        return flux / spectrum.Length;
    }

    private double CalculateCentroid(double[] spectrum)
    {
        var weighted = 0.0;
        var total = 0.0;
        for (var bin = 0; bin < spectrum.Length; bin++)
        {
            // Bin frequency is bin × rate / FFT size, e.g. bin 10 at 48000 Hz with 4096 points is
            // about 117.2 Hz. A silent spectrum returns 0.
            var frequency = bin * (double)_sampleRate / _fft.Size;
            weighted += frequency * spectrum[bin];
            total += spectrum[bin];
        }
        return total > 0.0 ? weighted / total : 0.0;
    }

    private (double[] Energies, double[] PeakSquared) CalculateBands(double[] spectrum)
    {
        var energies = new double[_configuration.FrequencyBands.Count];
        var peaks = new double[_configuration.FrequencyBands.Count];
        for (var band = 0; band < energies.Length; band++)
        {
            var definition = _configuration.FrequencyBands[band];
            // The first bin is rounded up and the last rounded down, so only bins inside the band
            // count. At 48000 Hz and 4096 points, 100–200 Hz maps to bins 9..17.
            var first = Math.Max(0, (int)Math.Ceiling(definition.LowerFrequencyHz * _fft.Size / _sampleRate));
            var last = Math.Min(spectrum.Length - 1, (int)Math.Floor(definition.UpperFrequencyHz * _fft.Size / _sampleRate));
            // A band narrower than one bin spacing, or one past Nyquist, keeps energy 0 and peak
            // 0.
            if (last < first)
                continue;
            var sum = 0.0;
            for (var bin = first; bin <= last; bin++)
            {
                sum += spectrum[bin] * spectrum[bin];
                peaks[band] = Math.Max(peaks[band], spectrum[bin]);
            }
            // Band energy is the RMS of the magnitudes in the band. The peak array keeps the
            // largest single magnitude, unsquared.
            energies[band] = Math.Sqrt(sum / (last - first + 1));
        }
        return (energies, peaks);
    }

    private double[] UpdateBandEnvelopes(double[] energies)
    {
        var smoothed = new double[energies.Length];
        for (var index = 0; index < energies.Length; index++)
        {
            // Rising input uses the attack time and falling input the release time. A non-positive
            // duration makes the envelope follow the input at once.
            var duration = energies[index] >= _bandEnvelopes[index]
                ? _configuration.EnvelopeAttackDuration
                : _configuration.EnvelopeReleaseDuration;
            if (duration <= TimeSpan.Zero)
            {
                _bandEnvelopes[index] = energies[index];
            }
            else
            {
                // One-pole smoothing per hop. For example, a 10 ms hop with 50 ms attack gives
                // exp(-0.2) ≈ 0.819, so each hop moves about 18% toward the new value.
                var coefficient = Math.Exp(-_configuration.AnalysisHopDuration.TotalSeconds / duration.TotalSeconds);
                _bandEnvelopes[index] = (coefficient * _bandEnvelopes[index]) + ((1.0 - coefficient) * energies[index]);
            }
            // A copy is returned, so the frame does not share the live envelope array.
            smoothed[index] = _bandEnvelopes[index];
        }
        return smoothed;
    }

    private static (int Band, double Confidence) FindDominantBand(double[] energies)
    {
        // Without configured bands there is no dominant band, reported as -1.
        if (energies.Length == 0)
            return (-1, 0.0);
        var bestIndex = 0;
        var best = energies[0];
        var second = 0.0;
        for (var index = 1; index < energies.Length; index++)
        {
            // The comparison is strict, so ties keep the earlier band index.
            if (energies[index] > best)
            {
                second = best;
                best = energies[index];
                bestIndex = index;
            }
            else
            {
                second = Math.Max(second, energies[index]);
            }
        }
        // A neighboring band with close energy means there is not one clear dominant band.
        var confidence = best > 0.0 ? Math.Clamp((best - second) / best, 0.0, 1.0) : 0.0;
        // For example, best 0.8 and second 0.6 give confidence 0.25. An all-zero spectrum gives 0.
        return (bestIndex, confidence);
    }

    private double[] CalculateWaveform(double[] mixed)
    {
        var waveform = new double[_configuration.WaveformSampleCount];
        // A single point shows the most recent sample of the window.
        if (waveform.Length == 1)
        {
            waveform[0] = mixed[mixed.Length - 1];
            return waveform;
        }

        for (var index = 0; index < waveform.Length; index++)
        {
            // MidpointRounding is explicit for deterministic replay analysis.
            var sourceIndex = (int)Math.Round(((double)index * (mixed.Length - 1)) / (waveform.Length - 1), MidpointRounding.AwayFromZero);
            // The points are evenly spaced and include both ends. For 2400 samples and 5 points,
            // the indices are 0, 600, 1200, 1799 and 2399 (1199.5 rounds up).
            waveform[index] = mixed[sourceIndex];
        }
        return waveform;
    }

    private static double CalculateStereoBalance(double[] channelRms)
    {
        // Only the first two channels count. The result runs from -1 (all in channel 0) to +1 (all
        // in channel 1), e.g. RMS 0.2 and 0.6 gives 0.5.
        if (channelRms.Length < 2) return 0.0;
        var divisor = channelRms[0] + channelRms[1];
        return divisor > 0.0 ? (channelRms[1] - channelRms[0]) / divisor : 0.0;
    }

    private void UpdateEnvelope(double level)
    {
        // Same attack/release one-pole rule as the band envelopes, applied to mix RMS.
        var duration = level >= _envelope ? _configuration.EnvelopeAttackDuration : _configuration.EnvelopeReleaseDuration;
        if (duration <= TimeSpan.Zero)
        {
            _envelope = level;
            return;
        }
        var coefficient = Math.Exp(-_configuration.AnalysisHopDuration.TotalSeconds / duration.TotalSeconds);
        _envelope = (coefficient * _envelope) + ((1.0 - coefficient) * level);
    }

    private void UpdateSignalState(
        double rms,
        long timestamp,
        long frameSequence,
        List<AudioAnalysisEvent> events)
    {
        // Threshold is inclusive. An event is raised only on a change, and since the flag starts
        // false, the first loud frame raises SignalStarted.
        var present = rms >= _configuration.SignalThreshold;
        if (present == _signalPresent)
            return;
        _signalPresent = present;
        events.Add(NewEvent(
            present ? AudioAnalysisEventType.SignalStarted : AudioAnalysisEventType.SignalStopped,
            timestamp,
            rms,
            1.0,
            frameSequence));
    }

    private bool UpdateOnset(
        double flux,
        long timestamp,
        long frameSequence,
        List<AudioAnalysisEvent> events)
    {
        // The average excludes the current flux, which is enqueued only afterwards. For example,
        // average 0.01, sensitivity 1.5 and minimum 0.005 give a threshold of 0.015.
        var historyAverage = _fluxHistory.Count > 0 ? _fluxHistory.Average() : 0.0;
        var threshold = Math.Max(
            _configuration.OnsetMinimumFlux,
            historyAverage * _configuration.OnsetSensitivity);
        // Suppresses a new onset until the refractory time has passed since the last accepted one.
        var refractoryElapsed = _lastOnsetTimestamp == long.MinValue ||
                                timestamp - _lastOnsetTimestamp >= _configuration.OnsetRefractoryDuration.Ticks;
        var detected = _hasSpectrumHistory &&
                       flux > threshold &&
                       refractoryElapsed &&
                       _signalPresent;

        // Every frame's flux enters the history, detected or not, so the threshold tracks the
        // overall flux level.
        _fluxHistory.Enqueue(flux);
        while (_fluxHistory.Count > _maximumFluxHistory)
            _fluxHistory.Dequeue();
        if (!detected)
            return false;

        _lastOnsetTimestamp = timestamp;
        _onsetTimestamps.Enqueue(timestamp);
        // Pruning is by count first, then any onset older than the tempo history window relative
        // to this one is dropped.
        while (_onsetTimestamps.Count > _maximumOnsetHistory)
            _onsetTimestamps.Dequeue();
        while (_onsetTimestamps.Count > 0 &&
               timestamp - _onsetTimestamps.Peek() > _configuration.TempoHistoryDuration.Ticks)
            _onsetTimestamps.Dequeue();

        // Strength is flux relative to threshold, e.g. 0.03 against 0.015 gives 2.0. Raw flux is
        // used when the threshold is zero.
        var confidence = threshold > 0.0 ? flux / threshold : flux;
        events.Add(NewEvent(
            AudioAnalysisEventType.Onset,
            timestamp,
            confidence,
            1.0,
            frameSequence));
        return true;
    }

    private void UpdateClock(
        long timestamp,
        bool onset,
        long frameSequence,
        List<AudioAnalysisEvent> events)
    {
        var timestamps = _onsetTimestamps.ToArray();
        // At least MinimumTempoIntervals + 1 onsets are needed before any tempo is attempted.
        if (timestamps.Length - 1 < _configuration.MinimumTempoIntervals)
        {
            _clock = MusicalClockState.Unavailable;
            return;
        }

        var intervals = new List<double>(timestamps.Length - 1);
        for (var index = 1; index < timestamps.Length; index++)
        {
            // Each gap is converted to BPM and folded by octaves into the allowed range. For
            // example, with 60–180 BPM, a 0.25 s gap (240 BPM) becomes 120 BPM, i.e. 0.5 s.
            // Non-positive gaps are skipped.
            var interval = TimeSpan.FromTicks(timestamps[index] - timestamps[index - 1]).TotalSeconds;
            if (interval <= 0.0) continue;
            var bpm = 60.0 / interval;
            // Keep tempo estimates in one practical musical octave.
            while (bpm < _configuration.MinimumTempoBpm) bpm *= 2.0;
            while (bpm > _configuration.MaximumTempoBpm) bpm /= 2.0;
            // A range narrower than an octave can be jumped over by the folding, and such gaps are
            // dropped here.
            if (bpm >= _configuration.MinimumTempoBpm && bpm <= _configuration.MaximumTempoBpm)
                intervals.Add(60.0 / bpm);
        }
        if (intervals.Count < _configuration.MinimumTempoIntervals)
        {
            _clock = MusicalClockState.Unavailable;
            return;
        }

        // Beat duration is the median folded interval. For example, 0.49, 0.5, 0.52 and 0.6 give
        // (0.5 + 0.52) / 2 = 0.51 s.
        intervals.Sort();
        var beatDurationSeconds = intervals.Count % 2 == 0
            ? (intervals[(intervals.Count / 2) - 1] + intervals[intervals.Count / 2]) / 2.0
            : intervals[intervals.Count / 2];

        var beatDurationTicks = Math.Max(1, TimeSpan.FromSeconds(beatDurationSeconds).Ticks);
        var deviation = intervals.Average(interval => Math.Abs(interval - beatDurationSeconds));
        // Confidence is 1 minus the mean absolute deviation relative to the beat. For example, a
        // mean deviation of 0.035 s on 0.51 s gives about 0.93.
        var confidence = Math.Clamp(1.0 - (deviation / beatDurationSeconds), 0.0, 1.0);
        var phaseCorrected = false;

        if (_clockAnchorTimestamp == 0)
        {
            // The first lock anchors beat 0 at the oldest retained onset.
            _clockAnchorTimestamp = timestamps[0];
        }
        else if (onset)
        {
            // The onset is snapped to the nearest predicted beat. With a 5,000,000-tick beat,
            // anchor 0 and onset 10,400,000, the phase is 2.08, the prediction 10,000,000 and the
            // error 0.08 beat.
            var rawPhase = (timestamp - _clockAnchorTimestamp) / (double)beatDurationTicks;
            var nearestIndex = Math.Round(rawPhase);
            var predictedOnsetTimestamp = _clockAnchorTimestamp + (long)(nearestIndex * beatDurationTicks);
            var phaseError = Math.Abs((timestamp - predictedOnsetTimestamp) / (double)beatDurationTicks);
            if (phaseError <= _configuration.BeatPhaseLockTolerance)
            {
                // Keep discrete beat indices stable while still refining the phase anchor.
                _clockAnchorTimestamp += timestamp - predictedOnsetTimestamp;
            }
            else
            {
                // An error past tolerance restarts the grid at this onset. Beat numbering restarts
                // from 0, and the error is reported as the event strength.
                _clockAnchorTimestamp = timestamp;
                _lastEmittedBeatIndex = -1;
                phaseCorrected = true;
                events.Add(NewEvent(
                    AudioAnalysisEventType.ClockDiscontinuity,
                    timestamp,
                    phaseError,
                    confidence,
                    frameSequence));
            }
        }

        // Beat index counts whole beats since the anchor, clamped at 0. Phase is the fraction in
        // [0, 1) within the current beat.
        var rawPhaseIndex = (timestamp - _clockAnchorTimestamp) / (double)beatDurationTicks;
        var beatIndex = Math.Max(0, (long)Math.Floor(rawPhaseIndex));
        var phase = rawPhaseIndex - Math.Floor(rawPhaseIndex);
        // Bar position is not derived here, so -1 is passed.
        _clock = new MusicalClockState(
            MusicalClockSource.DetectedAudio,
            true,
            60.0 / beatDurationSeconds,
            phase,
            beatIndex,
            BarIndex: -1,
            confidence,
            _clockAnchorTimestamp,
            phaseCorrected);

        // One Beat event is raised per index not yet emitted, each timestamped on the grid. For
        // example, last emitted 3 and current 6 emit 4, 5 and 6, so timestamps can precede the
        // frame.
        if (beatIndex > _lastEmittedBeatIndex)
        {
            for (var missedBeatIndex = Math.Max(_lastEmittedBeatIndex + 1, 0);
                 missedBeatIndex <= beatIndex;
                 missedBeatIndex++)
            {
                var missedTimestamp = _clockAnchorTimestamp + (missedBeatIndex * beatDurationTicks);
                events.Add(NewEvent(
                    AudioAnalysisEventType.Beat,
                    missedTimestamp,
                    1.0,
                    confidence,
                    frameSequence));
            }

            _lastEmittedBeatIndex = beatIndex;
        }
    }

    /// <summary>
    /// Event numbers come from one counter shared by all event types and increase across calls.
    /// </summary>
    private AudioAnalysisEvent NewEvent(
        AudioAnalysisEventType type,
        long timestamp,
        double strength,
        double confidence,
        long frameSequence) =>
        new(_eventSequence++, type, timestamp, strength, confidence, frameSequence);

    private void ValidateWindow(float[][] selectedChannels)
    {
        if (selectedChannels is null)
            throw new ArgumentNullException(nameof(selectedChannels));
        if (selectedChannels.Length != _mixWeights.Length)
            throw new ArgumentException("The selected-channel count changed during analysis.", nameof(selectedChannels));
        // Each array must hold exactly one window. Short or long arrays are rejected rather than
        // padded.
        if (selectedChannels.Any(channel => channel is null || channel.Length != _windowFrameCount))
            throw new ArgumentException("Each analysis channel must contain exactly one configured window.", nameof(selectedChannels));
    }

    /// <summary>
    /// Rounds up and returns at least 1. For example, 10 ms at 44100 Hz gives 441 frames, and zero
    /// or negative durations give 1.
    /// </summary>
    internal static int DurationToFrameCount(TimeSpan duration, int sampleRate)
    {
        var frames = duration.TotalSeconds * sampleRate;
        if (frames > int.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(duration));
        return Math.Max(1, (int)Math.Ceiling(frames));
    }

    /// <summary>
    /// Smallest power of two at or above value, never below 2, e.g. 2400 gives 4096 and 1 gives 2.
    /// Values above 2^30 throw before the shift would overflow.
    /// </summary>
    private static int NextPowerOfTwo(int value)
    {
        var result = 1;
        while (result < value)
        {
            if (result > int.MaxValue / 2)
                throw new ArgumentOutOfRangeException(nameof(value));
            result <<= 1;
        }
        return Math.Max(2, result);
    }
}
