using System;
using System.Collections.Generic;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class ReactiveEngineTests
{
    private static readonly IReadOnlyDictionary<string, double> NoAuthored = new Dictionary<string, double>();

    [Fact]
    public void LevelSignalIsRangedOntoTheTargetAndScaledByReactivity()
    {
        var engine = new ReactiveEngine(
            new[] { ReactiveFixture.Target("dimmer") },
            new[] { ReactiveFixture.Mapping("rms", AudioReactiveSignals.Rms, "dimmer",
                new[] { new ReactiveTransform(ReactiveTransformKind.InputRange, 0, 0.5) }) });

        var full = engine.Evaluate(ReactiveFixture.Scalar(10, AudioReactiveSignals.Rms, 0.25), NoAuthored, 1);
        var half = engine.Evaluate(ReactiveFixture.Scalar(20, AudioReactiveSignals.Rms, 0.25), NoAuthored, 0.5);

        Assert.Equal(0.5, full.Targets["dimmer"].EffectiveValue, 9);
        Assert.Equal(0.25, half.Targets["dimmer"].EffectiveValue, 9);
        Assert.Equal("rms", Assert.Single(full.Targets["dimmer"].Contributions).MappingId);
    }
}
