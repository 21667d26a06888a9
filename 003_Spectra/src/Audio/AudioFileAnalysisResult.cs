/*
 * Holds the outcome of analysing one source file: its path, hash, analyzer version, capture
 * format, duration, frames and events. Every reference argument is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectra.Audio;

public sealed class AudioFileAnalysisResult
{
    public AudioFileAnalysisResult(
        string sourcePath, string sourceSha256, string analyzerVersion, AudioCaptureFormat format,
        TimeSpan duration, IReadOnlyList<AudioAnalysisFrame> frames, IReadOnlyList<AudioAnalysisEvent> events)
    {
        SourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
        SourceSha256 = sourceSha256 ?? throw new ArgumentNullException(nameof(sourceSha256));
        AnalyzerVersion = analyzerVersion ?? throw new ArgumentNullException(nameof(analyzerVersion));
        Format = format ?? throw new ArgumentNullException(nameof(format));
        Duration = duration;
        // ToArray copies the caller's lists, so later changes to them do not reach this result; a
        // null list throws instead.
        Frames = frames?.ToArray() ?? throw new ArgumentNullException(nameof(frames));
        Events = events?.ToArray() ?? throw new ArgumentNullException(nameof(events));
    }
    public string SourcePath { get; }
    public string SourceSha256 { get; }
    public string AnalyzerVersion { get; }
    public AudioCaptureFormat Format { get; }
    public TimeSpan Duration { get; }
    public IReadOnlyList<AudioAnalysisFrame> Frames { get; }
    public IReadOnlyList<AudioAnalysisEvent> Events { get; }
}
