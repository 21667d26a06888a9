using System;
using System.Collections.Generic;
using System.Linq;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AuthoredShowRulesTests
{
    private static AuthoredShow Show(params AutomationCurve[] curves) => new(
        1,
        "abc123",
        new AuthoredAnalysisProvenance("1.0", "default", "key"),
        curves,
        Array.Empty<AutomationCurve>(),
        new[] { new AuthoredCue("intro", 0, AuthoredCueType.PersistentScene, "scene", "intro", 1) });

    [Fact]
    public void StepCurvesHoldTheEarlierKeyAndLinearCurvesBlend()
    {
        var keys = new[] { new AutomationKeyframe(200, 10), new AutomationKeyframe(100, 0) };
        var step = new AutomationCurve("a", AutomationInterpolation.Step, keys);
        var linear = new AutomationCurve("a", AutomationInterpolation.Linear, keys);

        Assert.Equal(new[] { 0.0, 0, 0, 10, 10 }, new long[] { 50, 100, 150, 200, 250 }.Select(step.Evaluate));
        Assert.Equal(5, linear.Evaluate(150));
        Assert.Throws<ArgumentException>(() => new AutomationCurve("a", AutomationInterpolation.Step,
            new[] { new AutomationKeyframe(1, 0), new AutomationKeyframe(1, 2) }));
    }

    [Fact]
    public void SavedShowLoadsBackAndNewerSchemasAreRefused()
    {
        var show = Show(new AutomationCurve("dimmer", AutomationInterpolation.Step,
            new[] { new AutomationKeyframe(0, 0.25), new AutomationKeyframe(100, 1) }));

        var json = AuthoredShowSerializer.Serialize(show);
        var loaded = AuthoredShowSerializer.Deserialize(json);
        var newer = AuthoredShowSerializer.Deserialize(json.Replace("\"schemaVersion\": 1", "\"schemaVersion\": 2"));

        Assert.True(loaded.Succeeded, string.Join("; ", loaded.Diagnostics));
        var curve = Assert.Single(loaded.Show!.GeneratedCurves);
        Assert.Equal(AutomationInterpolation.Step, curve.Interpolation);
        Assert.Equal(0.25, curve.Evaluate(99));
        Assert.Equal("intro", Assert.Single(loaded.Show.Cues).Id);
        Assert.Contains("\"step\"", json);
        Assert.Null(newer.Show);
        Assert.Single(newer.Diagnostics);
    }

    [Fact]
    public void EvaluatorRefusesToGoBackUntilResetAndThenReplaysCues()
    {
        var evaluator = new HybridShowEvaluator(Show(), new ReactiveEngine(new[] { ReactiveFixture.Target("dimmer") }, Array.Empty<ReactiveMapping>()));
        var none = new Dictionary<string, double>();

        Assert.Single(evaluator.Evaluate(10, ReactiveFixture.NoSignals(10), none, 1).Cues);
        Assert.Empty(evaluator.Evaluate(10, ReactiveFixture.NoSignals(10), none, 1).Cues);
        Assert.Throws<InvalidOperationException>(() => evaluator.Evaluate(5, ReactiveFixture.NoSignals(5), none, 1));
        Assert.Throws<ArgumentException>(() => evaluator.Evaluate(20, ReactiveFixture.NoSignals(19), none, 1));
        evaluator.Reset();
        Assert.Single(evaluator.Evaluate(5, ReactiveFixture.NoSignals(5), none, 1).Cues);
    }
}
