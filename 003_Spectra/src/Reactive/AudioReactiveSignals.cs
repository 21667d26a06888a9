/*
 * Turns analyzer output into reactive signal frames keyed by fixed string IDs. FromAudioFrame
 * flattens one analyzed frame into level, spectrum, dominant-band and musical-clock values, then
 * adds one scalar per frequency band and one value per event type. FromEvent wraps a single event
 * as a frame of its own. Both methods build event IDs through Event, so an event reaches consumers
 * under the same ID whichever method emits it.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

/// <summary>
/// Canonical source signals exposed by the audio analyzer feature.
/// </summary>
public static class AudioReactiveSignals
{
    public const string Rms = "audio.level.rms";
    public const string Peak = "audio.level.peak";
    public const string Envelope = "audio.level.envelope";
    public const string SignalPresent = "audio.signal.present";
    public const string SpectralCentroid = "audio.spectrum.centroid-hz";
    public const string SpectralFlux = "audio.spectrum.flux";
    public const string StereoBalance = "audio.stereo.balance";
    public const string Spectrum = "audio.spectrum.vector";
    public const string Waveform = "audio.waveform.vector";
    public const string DominantBandIndex = "audio.band.dominant-index";
    public const string DominantBandConfidence = "audio.band.dominant-confidence";
    public const string ClockTempo = "audio.clock.tempo-bpm";
    public const string ClockBeatPhase = "audio.clock.beat-phase";
    public const string ClockBeatIndex = "audio.clock.beat-index";
    public const string ClockConfidence = "audio.clock.confidence";

    /// <summary>
    /// Per-band IDs append the descriptor's own Id, so a band with Id "low" becomes
    /// "audio.band.low". Two descriptors with the same Id produce two values under one signal ID.
    /// </summary>
    public static string Band(string bandId) => "audio.band." + bandId;
    /// <summary>
    /// The event ID is the enum member's name in lower case, so renaming a member changes the
    /// signal ID that consumers match on.
    /// </summary>
    public static string Event(AudioAnalysisEventType type) => "audio.event." + type.ToString().ToLowerInvariant();

    public static ReactiveSignalFrame FromAudioFrame(
        AudioAnalysisFrame frame,
        IReadOnlyList<AudioFrequencyBand> bands)
    {
        ArgumentNullException.ThrowIfNull(frame);
        ArgumentNullException.ThrowIfNull(bands);
        // The loop below pairs band energies with descriptors by position, so equal counts keep
        // every index in range for both lists.
        if (bands.Count != frame.BandEnergies.Count)
        {
            throw new ArgumentException("Band descriptors must match the analyzed frame.", nameof(bands));
        }

        // Plain scalars are marked available with confidence 1. The two vectors carry their data
        // as the last argument and 0 as the scalar value. All four clock entries take availability
        // and confidence from frame.Clock, so a frame without a clock still emits the four clock
        // IDs, flagged unavailable.
        var values = new List<ReactiveSignalValue>(12 + bands.Count + frame.Events.Count)
        {
            Scalar(Rms, frame.Timestamp, frame.Rms),
            Scalar(Peak, frame.Timestamp, frame.Peak),
            Scalar(Envelope, frame.Timestamp, frame.Envelope),
            Scalar(SignalPresent, frame.Timestamp, frame.IsSignalPresent ? 1d : 0d),
            Scalar(SpectralCentroid, frame.Timestamp, frame.SpectralCentroidHz),
            Scalar(SpectralFlux, frame.Timestamp, frame.SpectralFlux),
            Scalar(StereoBalance, frame.Timestamp, frame.StereoBalance),
            new ReactiveSignalValue(Spectrum, ReactiveSignalKind.ContinuousVector, frame.Timestamp, true, 1d, 0d, frame.Spectrum),
            new ReactiveSignalValue(Waveform, ReactiveSignalKind.ContinuousVector, frame.Timestamp, true, 1d, 0d, frame.Waveform),
            Scalar(DominantBandIndex, frame.Timestamp, frame.DominantBandIndex),
            Scalar(DominantBandConfidence, frame.Timestamp, frame.DominantBandConfidence),
            new ReactiveSignalValue(ClockTempo, ReactiveSignalKind.MusicalClock, frame.Timestamp, frame.Clock.IsAvailable, frame.Clock.Confidence, frame.Clock.TempoBpm),
            new ReactiveSignalValue(ClockBeatPhase, ReactiveSignalKind.MusicalClock, frame.Timestamp, frame.Clock.IsAvailable, frame.Clock.Confidence, frame.Clock.BeatPhase),
            new ReactiveSignalValue(ClockBeatIndex, ReactiveSignalKind.MusicalClock, frame.Timestamp, frame.Clock.IsAvailable, frame.Clock.Confidence, frame.Clock.BeatIndex),
            new ReactiveSignalValue(ClockConfidence, ReactiveSignalKind.MusicalClock, frame.Timestamp, frame.Clock.IsAvailable, frame.Clock.Confidence, frame.Clock.Confidence)
        };

        for (var i = 0; i < bands.Count; i++)
        {
            values.Add(Scalar(Band(bands[i].Id), frame.Timestamp, frame.BandEnergies[i]));
        }

        // Only the last event of each type in frame.Events survives. If a frame holds two events
        // of the same type, the second overwrites the first, and only the second's timestamp,
        // strength and ID are emitted.
        var latestEvents = new Dictionary<AudioAnalysisEventType, AudioAnalysisEvent>();
        foreach (var analysisEvent in frame.Events)
        {
            latestEvents[analysisEvent.Type] = analysisEvent;
        }

        foreach (var (type, analysisEvent) in latestEvents)
        {
            // Event values keep the event's own timestamp rather than the frame's, and pass the
            // event ID through.
            values.Add(new ReactiveSignalValue(
                Event(type),
                ReactiveSignalKind.Event,
                analysisEvent.Timestamp,
                true,
                analysisEvent.Confidence,
                analysisEvent.Strength,
                eventId: analysisEvent.Id));
        }

        return new ReactiveSignalFrame(frame.Timestamp, values);
    }

    public static ReactiveSignalFrame FromEvent(AudioAnalysisEvent analysisEvent)
    {
        ArgumentNullException.ThrowIfNull(analysisEvent);
        // Builds a one-value frame using the same ID, kind, confidence and strength mapping as the
        // per-frame event values, with the frame stamped at the event's time.
        return new ReactiveSignalFrame(analysisEvent.Timestamp, new[]
        {
            new ReactiveSignalValue(
                Event(analysisEvent.Type),
                ReactiveSignalKind.Event,
                analysisEvent.Timestamp,
                true,
                analysisEvent.Confidence,
                analysisEvent.Strength,
                eventId: analysisEvent.Id)
        });
    }

    /// <summary>
    /// Shared shape for continuous scalars: marked available with confidence 1.
    /// </summary>
    private static ReactiveSignalValue Scalar(string id, long timestamp, double value) =>
        new(id, ReactiveSignalKind.ContinuousScalar, timestamp, true, 1d, value);
}
