using System;
using System.IO;
using System.Linq;
using Spectra.Audio;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioFileAnalysisRulesTests
{
    private static AudioFileAnalysisResult Analyze(string path, AudioInputSelection? selection = null) =>
        AudioAnalysis.CreateFileAnalyzer().AnalyzeWaveFile(
            path, selection ?? SpectraAudioFixture.MonoSelection(), SpectraAudioFixture.Configuration());

    [Fact]
    public void BandPeakHoldsTheLoudestBinAndBandEnvelopeRisesTowardTheEnergy()
    {
        var result = SpectraAudioFixture.Analyze(SpectraAudioFixture.Tone(0.3, 1000, 0.5));

        var first = result.Frames[0];
        const int mid = 1;
        Assert.Equal(mid, first.DominantBandIndex);
        Assert.True(first.BandPeak[mid] >= first.BandEnergies[mid], "the peak bin is at least the band's RMS");
        Assert.True(first.BandEnvelope[mid] < first.BandEnergies[mid], "the attack has not yet caught up");
        var settled = result.Frames[10];
        Assert.Equal(settled.BandEnergies[mid], settled.BandEnvelope[mid], 3);
        var timeline = AudioAnalysisTimeline.FromFileAnalysis(result, SpectraAudioFixture.Bands);
        Assert.Equal(first.BandPeak[mid], timeline.Curves["band/mid/peak"].Keyframes[0].Value);
    }

    [Fact]
    public void SignalStartAndStopAreEventsAndActivityRegions()
    {
        var samples = SpectraAudioFixture.Tone(1.0, 440, 0.5);
        Array.Clear(samples, 0, SpectraAudioFixture.SampleRate / 4);
        Array.Clear(samples, SpectraAudioFixture.SampleRate * 3 / 4, SpectraAudioFixture.SampleRate / 4);

        var result = SpectraAudioFixture.Analyze(samples);

        var changes = result.Events
            .Where(e => e.Type is AudioAnalysisEventType.SignalStarted or AudioAnalysisEventType.SignalStopped)
            .ToArray();
        Assert.Equal(new[] { AudioAnalysisEventType.SignalStarted, AudioAnalysisEventType.SignalStopped }, changes.Select(e => e.Type));
        Assert.InRange(TimeSpan.FromTicks(changes[0].Timestamp).TotalSeconds, 0.25, 0.30);
        Assert.InRange(TimeSpan.FromTicks(changes[1].Timestamp).TotalSeconds, 0.75, 0.80);
        var regions = AudioAnalysisTimeline.FromFileAnalysis(result, SpectraAudioFixture.Bands).Activity;
        Assert.Equal(new[] { false, true, false }, regions.Select(r => r.IsSignalPresent));
        Assert.Equal(result.Duration.Ticks, regions[^1].EndTimestamp);
        Assert.Equal("audio.event.signalstarted", AudioReactiveSignals.Event(changes[0].Type));
    }

    [Theory]
    [InlineData((ushort)1, (short)8, new byte[] { 64 })]
    [InlineData((ushort)1, (short)16, new byte[] { 0x00, 0xC0 })]
    [InlineData((ushort)1, (short)24, new byte[] { 0x00, 0x00, 0xC0 })]
    [InlineData((ushort)1, (short)32, new byte[] { 0x00, 0x00, 0x00, 0xC0 })]
    [InlineData((ushort)3, (short)32, new byte[] { 0x00, 0x00, 0x00, 0xBF })]
    public void EverySupportedSampleFormatDecodesToTheSameLevel(ushort formatTag, short bits, byte[] minusHalf)
    {
        var result = SpectraAudioFixture.WithWav(
            path => SpectraAudioFixture.WriteRawWav(path, formatTag, 1, bits, SpectraAudioFixture.Repeat(minusHalf, 2205), oddChunkFirst: true),
            path => Analyze(path));

        Assert.Equal(0.5, result.Frames[0].Rms, 6);
        Assert.Equal(0.5, result.Frames[0].Peak, 6);
        Assert.Equal(formatTag == 3 ? AudioSampleEncoding.Float32 : AudioSampleEncoding.PcmInteger, result.Format.Encoding);
        Assert.Equal(TimeSpan.FromSeconds(0.1), result.Duration);
    }

    [Fact]
    public void UnreadableFilesAndMissingChannelsAreRejected()
    {
        SpectraAudioFixture.WithWav(path => File.WriteAllBytes(path, "RIFX0000WAVE"u8.ToArray()),
            path => Assert.Throws<InvalidDataException>(() => Analyze(path)));
        SpectraAudioFixture.WithWav(path => SpectraAudioFixture.WriteRawWav(path, 2, 1, 16, new byte[8]),
            path => Assert.Throws<NotSupportedException>(() => Analyze(path)));
        SpectraAudioFixture.WithWav(path => SpectraAudioFixture.WriteRawWav(path, 1, 1, 16, new byte[7]),
            path => Assert.Throws<InvalidDataException>(() => Analyze(path)));
        var secondChannel = new AudioInputSelection("file", new[] { new AudioChannelSelection(1, 1) }, TimeSpan.FromMilliseconds(10), 2);
        SpectraAudioFixture.WithWav(path => SpectraAudioFixture.WriteRawWav(path, 1, 1, 16, new byte[8]),
            path => Assert.Throws<ArgumentException>(() => Analyze(path, secondChannel)));
    }
}
