using System;
using System.IO;
using System.Linq;
using Spectra.Audio;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioReactiveSignalsTests
{
    [Fact]
    public void AnalysisFrameBecomesNamedSignalsWithOneEventPerType()
    {
        var frame = SpectraAudioFixture.Analyze(SpectraAudioFixture.Tone(0.1, 1000, 0.5)).Frames[0];
        var events = new[]
        {
            new AudioAnalysisEvent(7, AudioAnalysisEventType.Beat, frame.Timestamp - 10, 1, 0.5, frame.Sequence),
            new AudioAnalysisEvent(8, AudioAnalysisEventType.Beat, frame.Timestamp, 1, 0.9, frame.Sequence),
        };
        frame = new AudioAnalysisFrame(frame.Sequence, frame.Timestamp, frame.Rms, frame.Peak, frame.Envelope, frame.IsSignalPresent,
            frame.ChannelRms, frame.ChannelPeak, frame.BandEnergies, frame.Spectrum, frame.Waveform, frame.SpectralCentroidHz,
            frame.SpectralFlux, frame.StereoBalance, frame.Clock, events, frame.BandPeak, frame.BandEnvelope,
            frame.DominantBandIndex, frame.DominantBandConfidence);

        var signals = AudioReactiveSignals.FromAudioFrame(frame, SpectraAudioFixture.Bands);

        Assert.Equal(frame.BandEnergies[1], signals.Signals[AudioReactiveSignals.Band("mid")].Scalar);
        Assert.Equal(frame.Rms, signals.Signals[AudioReactiveSignals.Rms].Scalar);
        Assert.Equal(1, signals.Signals[AudioReactiveSignals.DominantBandIndex].Scalar);
        Assert.False(signals.Signals[AudioReactiveSignals.ClockTempo].IsAvailable);
        var beat = signals.Signals["audio.event.beat"];
        Assert.Equal(8, beat.EventId);
        Assert.Equal(ReactiveSignalKind.Event, beat.Kind);
        Assert.Throws<ArgumentException>(() => AudioReactiveSignals.FromAudioFrame(frame, SpectraAudioFixture.Bands.Take(2).ToArray()));
    }
}
