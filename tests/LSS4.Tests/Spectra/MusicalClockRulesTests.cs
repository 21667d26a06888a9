using System;
using Spectra.Audio;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class MusicalClockRulesTests
{
    private static long Seconds(double value) => TimeSpan.FromSeconds(value).Ticks;

    [Fact]
    public void RetuningKeepsThePhaseOnlyWhenAskedAndStrayTapsLeaveTheTempo()
    {
        var clock = new ManualMusicalClock(120, 4, 60, 180, 4, 2, 0);
        clock.SetTempo(60, Seconds(0.25), preservePhase: true);
        Assert.Equal(0.5, clock.Current.BeatPhase, 6);
        Assert.False(clock.Current.HasDiscontinuity);
        Assert.Equal(0.75, clock.Advance(Seconds(0.5)).BeatPhase, 6);

        clock.SetTempo(90, Seconds(1), preservePhase: false);
        Assert.Equal(0, clock.Current.BeatPhase);
        Assert.True(clock.Current.HasDiscontinuity);
        Assert.Throws<ArgumentOutOfRangeException>(() => clock.SetTempo(200, Seconds(1), true));

        // Two taps 3 s apart give 20 BPM, outside the range, so only the beat origin moves.
        clock.Tap(Seconds(2));
        clock.Tap(Seconds(5));
        clock.Tap(Seconds(8));
        Assert.Equal(90, clock.Current.TempoBpm);
        Assert.Equal(Seconds(8), clock.Current.AnchorTimestamp);
    }

    [Fact]
    public void ExternalClockRunsOnFromItsLastMessageUntilItIsTooOld()
    {
        var clock = new ExternalMusicalClock("link", TimeSpan.FromSeconds(1));
        Assert.False(clock.Advance(Seconds(1)).IsAvailable);

        clock.Update(Seconds(10), 120, 0.75, 3, 0, 0.9, false);
        var later = clock.Advance(Seconds(10.25));
        Assert.Equal(4, later.BeatIndex);
        Assert.Equal(0.25, later.BeatPhase, 6);
        Assert.Equal(MusicalClockSource.External, later.Source);
        Assert.False(clock.Advance(Seconds(11.5)).IsAvailable);
        Assert.False(clock.Advance(Seconds(9)).IsAvailable);

        var selector = new MusicalClockSelector();
        Assert.False(selector.Advance(Seconds(1)).IsAvailable);
        selector.Select("grid", new OfflineBeatGridClock(60, 4, Seconds(2)));
        Assert.Equal(2, selector.Advance(Seconds(12)).BarIndex);
        Assert.Throws<InvalidOperationException>(() => MusicalClockSignalGenerator.Generate(MusicalClockState.Unavailable, 4, new System.Collections.Generic.Dictionary<string, double>()));
    }
}
