using System;
using Spectra.Audio;
using Spectra.Visualization;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioFieldRulesTests
{
    private static readonly ColorRgba White = new(1, 1, 1, 1);

    private static AudioFieldParameters Radial(double cyclesPerBeat, double onsetImpulseAmount = 0) => new(
        AudioFieldGeometry.Radial, AudioFieldSamplingMode.Envelope,
        originX: 0.5, originY: 0.5, directionX: 1, directionY: 0, rotationRadians: 0,
        scale: 1, aspectRatio: 1, spatialCycles: 1, phaseOffset: 0, cyclesPerBeat: cyclesPerBeat,
        propagationDirection: 1, reactivityAmount: 1, noiseWarpAmount: 0, noiseSpatialFrequency: 0,
        noiseSeed: 0, paletteCycles: 0, paletteOffset: 0, intensity: 1, saturation: 1,
        bandGridColumns: 1, palette: new ColorGradient(new[] { new ColorGradientStop(0, White) }),
        onsetImpulseAmount: onsetImpulseAmount);

    private static AudioVisualInput Input(double envelope, MusicalClockState clock, double onset = 0) =>
        new(0, envelope, 0, Array.Empty<double>(), Array.Empty<double>(), Array.Empty<double>(), clock, onset, 0);

    private static MusicalClockState Beat(double phase) =>
        new(MusicalClockSource.Manual, true, 120, phase, 3, 0, 1, 0, false);

    [Fact]
    public void BeatPhaseMovesTheWaveAndImpulsesAddToTheLevel()
    {
        Assert.Equal(1, AudioField.Sample(0.5, 0.5, Input(1, Beat(0)), Radial(1)).Red, 9);
        Assert.Equal(0, AudioField.Sample(0.5, 0.5, Input(1, Beat(0.5)), Radial(1)).Red, 9);
        // Without a clock the wave stays at phase 0.
        Assert.Equal(1, AudioField.Sample(0.5, 0.5, Input(1, MusicalClockState.Unavailable), Radial(1)).Red, 9);
        Assert.Equal(0, AudioField.Sample(0.5, 0.5, Input(0, Beat(0)), Radial(1)).Red, 9);
        Assert.Equal(0.6, AudioField.Sample(0.5, 0.5, Input(0, Beat(0), onset: 0.8), Radial(1, onsetImpulseAmount: 0.75)).Red, 9);
    }

    [Fact]
    public void CompositeBlendsAreClampedAndWeighted()
    {
        var baseColor = new ColorRgba(0.6, 0.2, 0, 1);
        var field = new ColorRgba(0.6, 0.5, 1, 0.5);

        Assert.Equal(new ColorRgba(1, 0.7, 1, 1), AudioField.Composite(baseColor, field, AudioFieldBlendMode.Add, 1));
        Assert.Equal(new ColorRgba(0.8, 0.45, 0.5, 1), Round(AudioField.Composite(baseColor, field, AudioFieldBlendMode.Add, 0.5)));
        Assert.Equal(new ColorRgba(0.84, 0.6, 1, 1), Round(AudioField.Composite(baseColor, field, AudioFieldBlendMode.Screen, 1)));
        Assert.Equal(new ColorRgba(0.36, 0.1, 0, 0.5), Round(AudioField.Composite(baseColor, field, AudioFieldBlendMode.Multiply, 1)));
        Assert.Throws<ArgumentOutOfRangeException>(() => AudioField.Composite(baseColor, field, AudioFieldBlendMode.Add, 1.5));
    }

    [Fact]
    public void ImpulsesDecayWithTimeAndWeakerEventsDoNotLowerThem()
    {
        var tracker = new AudioImpulseTracker(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.5));
        tracker.Add(new AudioAnalysisEvent(0, AudioAnalysisEventType.Onset, TimeSpan.FromSeconds(1).Ticks, 0.8, 1, 0));
        tracker.Add(new AudioAnalysisEvent(1, AudioAnalysisEventType.Onset, TimeSpan.FromSeconds(1).Ticks, 0.3, 1, 0));
        tracker.Add(new AudioAnalysisEvent(2, AudioAnalysisEventType.Beat, TimeSpan.FromSeconds(1).Ticks, 1, 1, 0));

        var (onset, beat) = tracker.Advance(TimeSpan.FromSeconds(2).Ticks);

        Assert.Equal(0.8 * Math.Exp(-1), onset, 9);
        Assert.Equal(Math.Exp(-2), beat, 9);
    }

    private static ColorRgba Round(ColorRgba color) =>
        new(Math.Round(color.Red, 9), Math.Round(color.Green, 9), Math.Round(color.Blue, 9), Math.Round(color.Alpha, 9));
}
