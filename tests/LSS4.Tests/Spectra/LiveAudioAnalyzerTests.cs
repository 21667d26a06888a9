using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Spectra.Audio;
using Spectra.Audio.Internal;
using Xunit;

namespace LSS4.Tests.Spectra;

public class LiveAudioAnalyzerTests
{
    /// <summary>A capture device that delivers whatever blocks the test pushes.</summary>
    private sealed class PushedBackend : IAudioCaptureBackend
    {
        public AudioSamplesAvailable? Samples;
        public bool Running;

        public IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs() =>
            new[] { new AvailableAudioInputDevice("file", "Pushed", AudioInputBackend.Synthetic, 1, SpectraAudioFixture.SampleRate, false, true) };

        public AudioStartResult Open(AudioInputSelection selection, AudioSamplesAvailable samplesAvailable, Action<string> captureError)
        {
            Samples = samplesAvailable;
            return AudioStartResult.Success(new AudioCaptureFormat(SpectraAudioFixture.SampleRate, 1, AudioSampleEncoding.Float32, 32, TimeSpan.FromMilliseconds(20)));
        }

        public void Start() => Running = true;
        public void Stop() => Running = false;
        public void Dispose() { }
    }

    [Fact]
    public void PushedBlocksAreAnalysedLikeTheSameAudioFromAFile()
    {
        var audio = SpectraAudioFixture.Tone(0.4, 440, 0.5);
        Array.Clear(audio, 0, 2205);
        var offline = SpectraAudioFixture.Analyze(audio);
        // The file was written as 16-bit PCM, so the pushed samples are rounded the same way.
        var pushed = audio.Select(sample => (float)(Math.Round(sample * 32767) / 32768)).ToArray();

        var backend = new PushedBackend();
        using var analyzer = new LiveAudioAnalyzer(backend);
        var frames = new List<AudioAnalysisFrame>();
        using var done = new ManualResetEventSlim();
        analyzer.FrameAvailable += frame => { lock (frames) { frames.Add(frame); if (frames.Count == 36) done.Set(); } };
        var selection = new AudioInputSelection("file", new[] { new AudioChannelSelection(0, 1) }, TimeSpan.FromMilliseconds(20), 64);

        Assert.True(analyzer.Start(selection, SpectraAudioFixture.Configuration()).Succeeded);
        Assert.True(backend.Running);
        const int block = 441;
        for (var start = 0; start + block <= pushed.Length; start += block)
            backend.Samples!(pushed[start..(start + block)], block, 1, TimeSpan.FromSeconds((start + block) / (double)SpectraAudioFixture.SampleRate).Ticks);
        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));

        lock (frames)
        {
            Assert.Equal(offline.Frames.Take(36).Select(f => f.Timestamp), frames.Select(f => f.Timestamp));
            Assert.Equal(offline.Frames.Take(36).Select(f => f.Rms), frames.Select(f => f.Rms), new Close());
        }
        var started = Assert.Single(analyzer.ReadEventsAfter(-1, 10), e => e.Type == AudioAnalysisEventType.SignalStarted);
        Assert.Empty(analyzer.ReadEventsAfter(started.Id, 10).Where(e => e.Type == AudioAnalysisEventType.SignalStarted));
        Assert.Equal(36, analyzer.Telemetry.AnalysisFrames);
        Assert.Equal(0, analyzer.Telemetry.DroppedInputFrames);
        Assert.False(analyzer.Start(selection, SpectraAudioFixture.Configuration()).Succeeded);

        analyzer.Stop();
        Assert.False(analyzer.IsRunning);
        Assert.False(backend.Running);
    }

    private sealed class Close : IEqualityComparer<double>
    {
        public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-6;
        public int GetHashCode(double value) => 0;
    }
}
