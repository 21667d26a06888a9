/*
 * Analyzes a whole WAVE file offline. The file is decoded fully into memory and each selected
 * channel is checked against the file's channel count. A fresh feature extractor then sees one
 * window per hop from the start of the file. Frames and their events are collected in order and
 * returned with the file's SHA-256 hash, the assembly version and the decoded format.
 */
using System.Reflection;
using System.Security.Cryptography;
using Spectra.Audio.Internal;

namespace Spectra.Audio.Offline;

/// <summary>
/// Decodes WAVE files and runs their frames through the same deterministic analyzer used in realtime.
/// </summary>
internal sealed class WaveFileAudioAnalyzer : IAudioFileAnalyzer
{
    /// <inheritdoc />
    public AudioFileAnalysisResult AnalyzeWaveFile(
        string path,
        AudioInputSelection channelSelection,
        AudioAnalysisConfiguration configuration)
    {
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("A WAVE file path is required.", nameof(path));
        ArgumentNullException.ThrowIfNull(channelSelection);
        ArgumentNullException.ThrowIfNull(configuration);

        var fullPath = Path.GetFullPath(path);
        var wave = WaveFileDecoder.Decode(fullPath);
        // A selected channel index past the file's channels is rejected before any analysis state
        // is created.
        foreach (var channel in channelSelection.Channels)
            if (channel.ChannelIndex >= wave.ChannelCount)
                throw new ArgumentException(
                    $"Selected channel {channel.ChannelIndex} does not exist in the {wave.ChannelCount}-channel file.",
                    nameof(channelSelection));

        var extractor = new AudioFeatureExtractor(wave.SampleRate, channelSelection.Channels, configuration);
        var windowSize = extractor.WindowFrameCount;
        // Hop length uses the same round-up rule as the window length. A hop shorter than the
        // window makes windows overlap.
        var analysisHop = AudioFeatureExtractor.DurationToFrameCount(
            configuration.AnalysisHopDuration,
            wave.SampleRate);
        var frames = new List<AudioAnalysisFrame>();
        var events = new List<AudioAnalysisEvent>();
        var windows = new float[channelSelection.Channels.Count][];
        for (var ch = 0; ch < windows.Length; ch++)
            windows[ch] = new float[windowSize];

        // An empty file never enters the loop and returns no frames or events.
        for (var offset = 0; offset < wave.FrameCount; offset += analysisHop)
        {
            var available = Math.Min(windowSize, wave.FrameCount - offset);
            for (var ch = 0; ch < channelSelection.Channels.Count; ch++)
            {
                var destination = windows[ch];
                // Clearing before the copy zero-pads the final partial window. For example, 1000
                // remaining frames in a 2400-frame window leave 1400 zeros.
                Array.Clear(destination, 0, destination.Length);
                Array.Copy(wave.Channels[channelSelection.Channels[ch].ChannelIndex], offset, destination, 0, available);
            }

            // The timestamp marks the end of the window's audio in ticks from file start. For
            // example, offset 4800 plus 2400 frames at 48000 Hz is 0.15 s, or 1,500,000 ticks.
            var timestampTicks = TimeSpan.FromSeconds((double)(offset + available) / wave.SampleRate).Ticks;
            var result = extractor.Analyze(windows, timestampTicks);
            frames.Add(result);
            events.AddRange(result.Events);

            // Stops after the first window that reaches the end, so the tail is not analyzed again
            // in ever-shorter windows.
            if (offset + available >= wave.FrameCount)
                break;
        }

        string sha256;
        using (var stream = File.OpenRead(fullPath))
        using (var digest = SHA256.Create())
        {
            // The hash is read from the file on disk separately from decoding, as lowercase hex.
            sha256 = Convert.ToHexString(digest.ComputeHash(stream)).ToLowerInvariant();
        }

        // Prefers the informational version, then the assembly version, then the literal
        // "unknown".
        var runtimeVersion = typeof(WaveFileAudioAnalyzer).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? typeof(WaveFileAudioAnalyzer).Assembly.GetName().Version?.ToString()
            ?? "unknown";
        var format = new AudioCaptureFormat(
            wave.SampleRate,
            wave.ChannelCount,
            wave.Encoding,
            wave.BitsPerSample,
            TimeSpan.Zero);
        var duration = TimeSpan.FromSeconds((double)wave.FrameCount / wave.SampleRate);
        return new AudioFileAnalysisResult(
            fullPath,
            sha256,
            runtimeVersion,
            format,
            duration,
            frames.ToArray(),
            events.ToArray());
    }
}
