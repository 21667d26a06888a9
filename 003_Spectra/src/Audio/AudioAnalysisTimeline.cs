/*
 * Turns one file analysis into a read-only timeline. FromFileAnalysis first checks that every
 * frame has one band energy for each supplied band. It then projects the frame list into named
 * curves, a tempo track and activity regions, and copies the events. Curve maps one frame field to
 * keyframes, and CreateActivityRegions collapses runs of the signal-present flag into time spans.
 * The private constructor only stores collections that are already built, so the factory is the
 * way to create one, and it leaves structural candidates empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Audio;

/// <summary>
/// Read-only collection of named curves and discrete events.
/// </summary>
public sealed class AudioAnalysisTimeline
{
    private AudioAnalysisTimeline(
        string sourceSha256,
        IReadOnlyDictionary<string, AudioFeatureCurve> curves,
        IReadOnlyList<AudioAnalysisEvent> events,
        IReadOnlyList<AudioTempoKeyframe> tempo,
        IReadOnlyList<AudioActivityRegion> activity,
        IReadOnlyList<AudioStructuralCandidate> structuralCandidates)
    {
        SourceSha256 = sourceSha256;
        Curves = curves;
        Events = events;
        Tempo = tempo;
        Activity = activity;
        StructuralCandidates = structuralCandidates;
    }

    public string SourceSha256 { get; }

    public IReadOnlyDictionary<string, AudioFeatureCurve> Curves { get; }

    public IReadOnlyList<AudioAnalysisEvent> Events { get; }

    public IReadOnlyList<AudioTempoKeyframe> Tempo { get; }

    public IReadOnlyList<AudioActivityRegion> Activity { get; }

    public IReadOnlyList<AudioStructuralCandidate> StructuralCandidates { get; }

    public static AudioAnalysisTimeline FromFileAnalysis(
        AudioFileAnalysisResult analysis,
        IReadOnlyList<AudioFrequencyBand> bands)
    {
        if (analysis is null)
        {
            throw new ArgumentNullException(nameof(analysis));
        }

        if (bands is null)
        {
            throw new ArgumentNullException(nameof(bands));
        }

        // Only BandEnergies counts are checked here, because the band loop below reads each frame
        // by band position. A frame with 2 energies for 3 bands fails now instead of partway
        // through the build.
        if (analysis.Frames.Any(frame =>
            frame.BandEnergies.Count != bands.Count))
        {
            throw new ArgumentException(
                "Every frame must contain one value for every supplied band.",
                nameof(bands));
        }

        // Ordinal keys make lookups match exactly as written: "rms" is found but "RMS" is not.
        var curves = new Dictionary<string, AudioFeatureCurve>(
            StringComparer.Ordinal)
        {
            ["rms"] = Curve("rms", analysis.Frames, frame => frame.Rms),
            ["peak"] = Curve("peak", analysis.Frames, frame => frame.Peak),
            ["envelope"] = Curve(
                "envelope",
                analysis.Frames,
                frame => frame.Envelope),
            ["spectral-centroid-hz"] = Curve(
                "spectral-centroid-hz",
                analysis.Frames,
                frame => frame.SpectralCentroidHz),
            ["spectral-flux"] = Curve(
                "spectral-flux",
                analysis.Frames,
                frame => frame.SpectralFlux),
            ["stereo-balance"] = Curve(
                "stereo-balance",
                analysis.Frames,
                frame => frame.StereoBalance)
        };

        // Each band adds three curves keyed by its Id, so two bands with the same Id make
        // Dictionary.Add throw on the second.
        for (var bandIndex = 0; bandIndex < bands.Count; bandIndex++)
        {
            // Curve runs the selector at once through ToArray, and this per-iteration copy ties
            // each lambda to its own band position.
            var capturedIndex = bandIndex;
            var bandId = bands[bandIndex].Id;
            curves.Add(
                $"band/{bandId}/energy",
                Curve(
                    $"band/{bandId}/energy",
                    analysis.Frames,
                    frame => frame.BandEnergies[capturedIndex]));
            curves.Add(
                $"band/{bandId}/peak",
                Curve(
                    $"band/{bandId}/peak",
                    analysis.Frames,
                    frame => frame.BandPeak[capturedIndex]));
            curves.Add(
                $"band/{bandId}/envelope",
                Curve(
                    $"band/{bandId}/envelope",
                    analysis.Frames,
                    frame => frame.BandEnvelope[capturedIndex]));
        }

        // Tempo keyframes come only from frames whose clock is available, so the track can have
        // gaps or be empty.
        var tempo = analysis.Frames
            .Where(frame => frame.Clock.IsAvailable)
            .Select(frame => new AudioTempoKeyframe(
                frame.Timestamp,
                frame.Clock.TempoBpm,
                frame.Clock.Confidence,
                frame.Clock.BeatIndex,
                frame.Clock.BeatPhase))
            .ToArray();

        return new AudioAnalysisTimeline(
            analysis.SourceSha256,
            curves,
            analysis.Events.ToArray(),
            tempo,
            CreateActivityRegions(analysis.Frames, analysis.Duration.Ticks),
            Array.Empty<AudioStructuralCandidate>());
    }

    private static AudioFeatureCurve Curve(
        string id,
        IReadOnlyList<AudioAnalysisFrame> frames,
        Func<AudioAnalysisFrame, double> valueSelector)
    {
        return new AudioFeatureCurve(
            id,
            frames.Select(frame => new AudioFeatureKeyframe(
                frame.Timestamp,
                valueSelector(frame))).ToArray());
    }

    /// <summary>
    /// Run-length encodes the signal-present flag: a region closes at the first frame whose flag
    /// differs, and the next region opens at that frame's timestamp. For example, frames at 0, 10,
    /// 20, 30 with flags true, true, false, false and duration 40 give (0, 20, true) and (20, 40,
    /// false).
    /// </summary>
    private static IReadOnlyList<AudioActivityRegion> CreateActivityRegions(
        IReadOnlyList<AudioAnalysisFrame> frames,
        long durationTicks)
    {
        if (frames.Count == 0)
        {
            return Array.Empty<AudioActivityRegion>();
        }

        var regions = new List<AudioActivityRegion>();
        var currentActive = frames[0].IsSignalPresent;
        // The first region starts at zero rather than at the first frame's timestamp, so the
        // regions cover the file from its start.
        var currentStart = 0L;

        for (var i = 1; i < frames.Count; i++)
        {
            if (frames[i].IsSignalPresent == currentActive)
            {
                continue;
            }

            regions.Add(new AudioActivityRegion(
                currentStart,
                frames[i].Timestamp,
                currentActive));
            currentStart = frames[i].Timestamp;
            currentActive = frames[i].IsSignalPresent;
        }

        // The last region runs to the file duration, and Math.Max keeps its end from falling
        // before its start. With the frames above and a duration of 15, it becomes (20, 20,
        // false).
        regions.Add(new AudioActivityRegion(
            currentStart,
            Math.Max(currentStart, durationTicks),
            currentActive));
        return regions;
    }
}
