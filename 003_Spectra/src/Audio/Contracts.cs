/*
 * Holds two immutable types for the audio analysis pipeline: a configuration that checks every
 * argument in its constructor and rejects bad values with exceptions, and a per-result frame. The
 * frame checks only its list arguments, band vector lengths and dominant band fields, and stores
 * the other scalars as given. Both constructors copy incoming lists into new arrays, so later
 * changes to a caller's list never show through the exposed read-only properties.
 */
namespace Spectra.Audio;

/// <summary>
/// Immutable configuration controlling the Spectra analysis generated from an audio stream.
/// </summary>
public sealed class AudioAnalysisConfiguration
{
    /// <summary>
    /// The checks run in declaration order, so the first bad argument decides which exception is
    /// thrown. Several checks depend on earlier ones: the buffer check assumes the window and hop
    /// durations were already accepted.
    /// </summary>
    public AudioAnalysisConfiguration(
        TimeSpan analysisWindowDuration,
        TimeSpan analysisHopDuration,
        TimeSpan processingBufferDuration,
        IReadOnlyList<AudioFrequencyBand> frequencyBands,
        TimeSpan envelopeAttackDuration,
        TimeSpan envelopeReleaseDuration,
        double signalThreshold,
        double onsetMinimumFlux,
        double onsetSensitivity,
        TimeSpan onsetRefractoryDuration,
        double minimumTempoBpm,
        double maximumTempoBpm,
        TimeSpan tempoHistoryDuration,
        int minimumTempoIntervals,
        double beatPhaseLockTolerance,
        int waveformSampleCount,
        int eventHistoryCapacity)
    {
        if (analysisWindowDuration <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(analysisWindowDuration));
        // The hop must be positive and no longer than the window; a hop equal to the window is
        // accepted.
        if (analysisHopDuration <= TimeSpan.Zero || analysisHopDuration > analysisWindowDuration) throw new ArgumentOutOfRangeException(nameof(analysisHopDuration));
        // Worked example: a 50 ms window with a 10 ms hop needs a buffer of at least 60 ms, so a
        // 40 ms buffer is rejected and a 60 ms buffer passes.
        if (processingBufferDuration < analysisWindowDuration + analysisHopDuration) throw new ArgumentOutOfRangeException(nameof(processingBufferDuration), "The processing buffer must hold at least one analysis window plus one hop.");
        // Testing for null first keeps the LINQ calls below from running on a null list.
        if (frequencyBands is null || frequencyBands.Count == 0) throw new ArgumentException("At least one frequency band is required.", nameof(frequencyBands));
        // This must come before the uniqueness check, which reads band.Id and would fail with a
        // NullReferenceException on a null entry.
        if (frequencyBands.Any(band => band is null)) throw new ArgumentException("Frequency bands cannot contain null values.", nameof(frequencyBands));
        // The comparison is ordinal, so IDs that differ only in letter case, such as "Low" and
        // "low", count as distinct and pass.
        if (frequencyBands.Select(band => band.Id).Distinct(StringComparer.Ordinal).Count() != frequencyBands.Count) throw new ArgumentException("Frequency band IDs must be unique.", nameof(frequencyBands));
        if (envelopeAttackDuration < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(envelopeAttackDuration));
        if (envelopeReleaseDuration < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(envelopeReleaseDuration));
        // double.IsFinite rejects NaN and both infinities, which a plain "< 0" test would let
        // through.
        if (!double.IsFinite(signalThreshold) || signalThreshold < 0) throw new ArgumentOutOfRangeException(nameof(signalThreshold));
        if (!double.IsFinite(onsetMinimumFlux) || onsetMinimumFlux < 0) throw new ArgumentOutOfRangeException(nameof(onsetMinimumFlux));
        // Unlike the threshold and minimum flux, sensitivity may not be zero.
        if (!double.IsFinite(onsetSensitivity) || onsetSensitivity <= 0) throw new ArgumentOutOfRangeException(nameof(onsetSensitivity));
        if (onsetRefractoryDuration < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(onsetRefractoryDuration));
        if (!double.IsFinite(minimumTempoBpm) || minimumTempoBpm <= 0) throw new ArgumentOutOfRangeException(nameof(minimumTempoBpm));
        // The maximum must be strictly above the minimum, so 60 and 60 BPM are rejected together.
        if (!double.IsFinite(maximumTempoBpm) || maximumTempoBpm <= minimumTempoBpm) throw new ArgumentOutOfRangeException(nameof(maximumTempoBpm));
        if (tempoHistoryDuration <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(tempoHistoryDuration));
        if (minimumTempoIntervals < 1) throw new ArgumentOutOfRangeException(nameof(minimumTempoIntervals));
        // Tolerance is accepted only in the closed range 0 to 0.5, both ends included.
        if (!double.IsFinite(beatPhaseLockTolerance) || beatPhaseLockTolerance < 0 || beatPhaseLockTolerance > 0.5)
            throw new ArgumentOutOfRangeException(nameof(beatPhaseLockTolerance));
        if (waveformSampleCount < 1) throw new ArgumentOutOfRangeException(nameof(waveformSampleCount));
        if (eventHistoryCapacity < 1) throw new ArgumentOutOfRangeException(nameof(eventHistoryCapacity));

        AnalysisWindowDuration = analysisWindowDuration;
        AnalysisHopDuration = analysisHopDuration;
        ProcessingBufferDuration = processingBufferDuration;
        // ToArray takes a snapshot of the list, so adding or removing bands in the caller's list
        // later leaves the configuration unchanged; the band objects themselves are shared
        // references.
        FrequencyBands = frequencyBands.ToArray();
        EnvelopeAttackDuration = envelopeAttackDuration;
        EnvelopeReleaseDuration = envelopeReleaseDuration;
        SignalThreshold = signalThreshold;
        OnsetMinimumFlux = onsetMinimumFlux;
        OnsetSensitivity = onsetSensitivity;
        OnsetRefractoryDuration = onsetRefractoryDuration;
        MinimumTempoBpm = minimumTempoBpm;
        MaximumTempoBpm = maximumTempoBpm;
        TempoHistoryDuration = tempoHistoryDuration;
        MinimumTempoIntervals = minimumTempoIntervals;
        BeatPhaseLockTolerance = beatPhaseLockTolerance;
        WaveformSampleCount = waveformSampleCount;
        EventHistoryCapacity = eventHistoryCapacity;
    }

    public TimeSpan AnalysisWindowDuration { get; }
    public TimeSpan AnalysisHopDuration { get; }
    public TimeSpan ProcessingBufferDuration { get; }
    public IReadOnlyList<AudioFrequencyBand> FrequencyBands { get; }
    public TimeSpan EnvelopeAttackDuration { get; }
    public TimeSpan EnvelopeReleaseDuration { get; }
    public double SignalThreshold { get; }
    public double OnsetMinimumFlux { get; }
    public double OnsetSensitivity { get; }
    public TimeSpan OnsetRefractoryDuration { get; }
    public double MinimumTempoBpm { get; }
    public double MaximumTempoBpm { get; }
    public TimeSpan TempoHistoryDuration { get; }
    public int MinimumTempoIntervals { get; }
    public double BeatPhaseLockTolerance { get; }
    public int WaveformSampleCount { get; }
    public int EventHistoryCapacity { get; }
}

/// <summary>One immutable analysis result.</summary>
public sealed class AudioAnalysisFrame
{
    /// <summary>
    /// The four band vectors are resolved and length-checked before the dominant band fields are
    /// validated against them. Spectrum, waveform, clock and events are null-checked only after
    /// that, so a band error is reported ahead of a null spectrum.
    /// </summary>
    public AudioAnalysisFrame(
        long sequence,
        long timestamp,
        double rms,
        double peak,
        double envelope,
        bool isSignalPresent,
        IReadOnlyList<double> channelRms,
        IReadOnlyList<double> channelPeak,
        IReadOnlyList<double> bandEnergies,
        IReadOnlyList<double> spectrum,
        IReadOnlyList<double> waveform,
        double spectralCentroidHz,
        double spectralFlux,
        double stereoBalance,
        MusicalClockState clock,
        IReadOnlyList<AudioAnalysisEvent> events,
        IReadOnlyList<double>? bandPeak = null,
        IReadOnlyList<double>? bandEnvelope = null,
        int dominantBandIndex = -1,
        double dominantBandConfidence = 0)
    {
        Sequence = sequence;
        Timestamp = timestamp;
        Rms = rms;
        Peak = peak;
        Envelope = envelope;
        IsSignalPresent = isSignalPresent;
        // A null list throws ArgumentNullException through the null-coalescing throw; any other
        // list is copied into a fresh array.
        ChannelRms = channelRms?.ToArray() ?? throw new ArgumentNullException(nameof(channelRms));
        ChannelPeak = channelPeak?.ToArray() ?? throw new ArgumentNullException(nameof(channelPeak));
        BandEnergies = bandEnergies?.ToArray() ?? throw new ArgumentNullException(nameof(bandEnergies));
        // An omitted peak or envelope vector becomes a separate copy of the band energies, so the
        // defaults always match in length.
        BandPeak = bandPeak?.ToArray() ?? BandEnergies.ToArray();
        BandEnvelope = bandEnvelope?.ToArray() ?? BandEnergies.ToArray();
        // This can fail only when a caller passes its own peak or envelope vector of a different
        // length.
        if (BandPeak.Count != BandEnergies.Count || BandEnvelope.Count != BandEnergies.Count)
            throw new ArgumentException("All band vectors must have identical lengths.");
        // -1 is the accepted value for no dominant band; with four bands the valid range is -1 to
        // 3, and with no bands only -1 passes.
        if (dominantBandIndex < -1 || dominantBandIndex >= BandEnergies.Count)
            throw new ArgumentOutOfRangeException(nameof(dominantBandIndex));
        // Confidence must be finite and lie in the closed range 0 to 1.
        if (!double.IsFinite(dominantBandConfidence) || dominantBandConfidence < 0 || dominantBandConfidence > 1)
            throw new ArgumentOutOfRangeException(nameof(dominantBandConfidence));
        Spectrum = spectrum?.ToArray() ?? throw new ArgumentNullException(nameof(spectrum));
        Waveform = waveform?.ToArray() ?? throw new ArgumentNullException(nameof(waveform));
        SpectralCentroidHz = spectralCentroidHz;
        SpectralFlux = spectralFlux;
        StereoBalance = stereoBalance;
        Clock = clock ?? throw new ArgumentNullException(nameof(clock));
        Events = events?.ToArray() ?? throw new ArgumentNullException(nameof(events));
        DominantBandIndex = dominantBandIndex;
        DominantBandConfidence = dominantBandConfidence;
    }

    public long Sequence { get; }
    public long Timestamp { get; }
    public double Rms { get; }
    public double Peak { get; }
    public double Envelope { get; }
    public bool IsSignalPresent { get; }
    public IReadOnlyList<double> ChannelRms { get; }
    public IReadOnlyList<double> ChannelPeak { get; }
    public IReadOnlyList<double> BandEnergies { get; }
    public IReadOnlyList<double> BandPeak { get; }
    public IReadOnlyList<double> BandEnvelope { get; }
    public int DominantBandIndex { get; }
    public double DominantBandConfidence { get; }
    public IReadOnlyList<double> Spectrum { get; }
    public IReadOnlyList<double> Waveform { get; }
    public double SpectralCentroidHz { get; }
    public double SpectralFlux { get; }
    public double StereoBalance { get; }
    public MusicalClockState Clock { get; }
    public IReadOnlyList<AudioAnalysisEvent> Events { get; }
}
