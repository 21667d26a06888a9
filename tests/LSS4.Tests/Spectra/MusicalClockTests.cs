using System;
using Spectra.Audio;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class MusicalClockTests
{
    private static long Seconds(double value) => TimeSpan.FromSeconds(value).Ticks;

    [Fact]
    public void TappedTempoDrivesBeatBarAndSubdivisionPhases()
    {
        var clock = new ManualMusicalClock(100, 4, 60, 180, 8, 3, 0);
        foreach (var tap in new[] { 1.0, 1.5, 2.0, 2.5 })
            clock.Tap(Seconds(tap));

        var state = clock.Advance(Seconds(2.5 + 2.75));
        var signals = MusicalClockSignalGenerator.Generate(state, 4, new System.Collections.Generic.Dictionary<string, double> { ["eighth"] = 2 });

        Assert.Equal(MusicalClockSource.Manual, state.Source);
        Assert.Equal(120, state.TempoBpm, 6);
        Assert.Equal(5, state.BeatIndex);
        Assert.Equal(0.5, state.BeatPhase, 6);
        Assert.Equal(1, signals.BarIndex);
        Assert.Equal((1 + 0.5) / 4, signals.BarPhase, 6);
        Assert.Equal(0.0, signals.SubdivisionPhases["eighth"], 6);
    }
}
