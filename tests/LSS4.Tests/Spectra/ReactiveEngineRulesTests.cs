using System;
using System.Collections.Generic;
using System.Linq;
using Spectra.Audio;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class ReactiveEngineRulesTests
{
    private const string Level = "audio.level.rms";
    private static readonly IReadOnlyDictionary<string, double> NoAuthored = new Dictionary<string, double>();
    private static readonly ReactiveTransform[] None = Array.Empty<ReactiveTransform>();

    private static long Seconds(double value) => TimeSpan.FromSeconds(value).Ticks;

    private static double[] Run(ReactiveEngine engine, string target, params (double Time, double? Value)[] steps) =>
        steps.Select(step => engine.Evaluate(
                step.Value is { } value ? ReactiveFixture.Scalar(Seconds(step.Time), Level, value) : ReactiveFixture.NoSignals(Seconds(step.Time)),
                NoAuthored,
                1).Targets[target].EffectiveValue)
            .ToArray();

    private static ReactiveEngine Engine(ReactiveMapping mapping, ReactiveSafetyPolicy? safety = null) =>
        new(new[] { ReactiveFixture.Target("dimmer"), ReactiveFixture.Target("strobe") }, new[] { mapping }, safety);

    [Fact]
    public void TriggerRuleFiresOnceAndRearmsOnlyBelowTheRearmLevel()
    {
        var engine = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", None, trigger: new ReactiveTriggerRule(0.8, 0.3)));

        Assert.Equal(new[] { 0.9, 0, 0, 0.85 }, Run(engine, "dimmer", (0, 0.9), (0.1, 0.9), (0.2, 0.2), (0.3, 0.85)));
    }

    [Fact]
    public void HoldRuleRepeatsTheOutputForSecondsOrForBeatsAtTheSignalledTempo()
    {
        var seconds = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", None, hold: new ReactiveHoldRule(ReactiveHoldUnit.Time, 1, "")));
        Assert.Equal(new[] { 0.4, 0.4, 0.9 }, Run(seconds, "dimmer", (0, 0.4), (0.5, 0.9), (1.0, 0.9)));

        var beats = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", None, hold: new ReactiveHoldRule(ReactiveHoldUnit.Beats, 1, AudioReactiveSignals.ClockTempo)));
        ReactiveSignalFrame Frame(double time, double value) => new(Seconds(time), new[]
        {
            new ReactiveSignalValue(Level, ReactiveSignalKind.ContinuousScalar, Seconds(time), true, 1, value),
            new ReactiveSignalValue(AudioReactiveSignals.ClockTempo, ReactiveSignalKind.MusicalClock, Seconds(time), true, 1, 240),
        });
        beats.Evaluate(Frame(0, 0.4), NoAuthored, 1);
        Assert.Equal(0.9, beats.Evaluate(Frame(0.25, 0.9), NoAuthored, 1).Targets["dimmer"].EffectiveValue);
        Assert.Throws<InvalidOperationException>(() => beats.Evaluate(ReactiveFixture.Scalar(Seconds(1), Level, 0.5), NoAuthored, 1));
    }

    [Fact]
    public void MissingSignalFadesToNeutralOrHoldsTheLastValue()
    {
        var fade = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", None, ReactiveMissingSignalBehavior.FadeToNeutral, TimeSpan.FromSeconds(2)));
        Assert.Equal(new[] { 1, 1, 0.75, 0 }, Run(fade, "dimmer", (0, 1), (1, null), (1.5, null), (4, null)));

        var hold = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", new[] { new ReactiveTransform(ReactiveTransformKind.Gain, 0.5) }, ReactiveMissingSignalBehavior.HoldLast));
        Assert.Equal(new[] { 0.4, 0.4 }, Run(hold, "dimmer", (0, 0.8), (1, null)));
    }

    [Fact]
    public void SafetyPolicyLimitsSlewAndSuppressesRepeatedFlashes()
    {
        var safety = new ReactiveSafetyPolicy(
            new[] { new ReactiveSlewSafetyRule("dimmer", 2, 10) },
            new[] { new ReactiveFlashSafetyRule("strobe", 0.5, TimeSpan.FromSeconds(1), 0.1) });

        var slewed = Engine(ReactiveFixture.Mapping("m", Level, "dimmer", None), safety);
        Assert.Equal(new[] { 0, 0.2, 0.4, 0 }, Run(slewed, "dimmer", (0, 0), (0.1, 1), (0.2, 1), (0.3, 0)), new ToleranceComparer());

        var flashed = Engine(ReactiveFixture.Mapping("m", Level, "strobe", None), safety);
        Assert.Equal(new[] { 0, 0.9, 0.1, 0, 0.1, 0, 0.9 },
            Run(flashed, "strobe", (0, 0), (0.1, 0.9), (0.2, 0.9), (0.3, 0), (0.4, 0.9), (1.05, 0), (1.2, 0.9)));
    }

    [Fact]
    public void EventSignalsFireOncePerEventId()
    {
        var onset = AudioReactiveSignals.Event(AudioAnalysisEventType.Onset);
        var engine = Engine(ReactiveFixture.Mapping("m", onset, "strobe", None));
        double Fire(long id) => engine.Evaluate(
            AudioReactiveSignals.FromEvent(new AudioAnalysisEvent(id, AudioAnalysisEventType.Onset, 100, 0.7, 1, 0)),
            NoAuthored, 1).Targets["strobe"].EffectiveValue;

        Assert.Equal(new[] { 0.7, 0, 0.7 }, new[] { Fire(5), Fire(5), Fire(6) });
    }

    [Fact]
    public void AmbiguousOrDanglingRulesAreRejected()
    {
        var targets = new[] { ReactiveFixture.Target("dimmer", safetyMaximum: 0.8) };
        var a = ReactiveFixture.Mapping("a", Level, "dimmer", None);
        var b = ReactiveFixture.Mapping("b", "other", "dimmer", None);

        Assert.Throws<ArgumentException>(() => new ReactiveEngine(targets, new[] { a, b }));
        Assert.Throws<ArgumentException>(() => new ReactiveEngine(targets, new[] { ReactiveFixture.Mapping("c", Level, "missing", None) }));
        Assert.Throws<ArgumentException>(() => new ReactiveEngine(targets, new[] { a },
            new ReactiveSafetyPolicy(new[] { new ReactiveSlewSafetyRule("missing", 1, 1) }, Array.Empty<ReactiveFlashSafetyRule>())));
        Assert.Throws<ArgumentException>(() => new ReactiveEngine(targets, new[] { a },
            new ReactiveSafetyPolicy(Array.Empty<ReactiveSlewSafetyRule>(), new[] { new ReactiveFlashSafetyRule("dimmer", 0.9, TimeSpan.FromSeconds(1), 0) })));
        Assert.Throws<ArgumentException>(() => new ReactiveEngine(targets, new[] { a })
            .Evaluate(ReactiveFixture.NoSignals(0), NoAuthored, 1, new Dictionary<string, double> { ["nope"] = 0.5 }));
    }

    private sealed class ToleranceComparer : IEqualityComparer<double>
    {
        public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;
        public int GetHashCode(double value) => 0;
    }
}
