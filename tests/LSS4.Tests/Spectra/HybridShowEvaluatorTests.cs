using System;
using System.Collections.Generic;
using System.Linq;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class HybridShowEvaluatorTests
{
    private static AuthoredShow Show() => new(
        1,
        "abc123",
        new AuthoredAnalysisProvenance("1.0", "default", "key"),
        new[]
        {
            new AutomationCurve("dimmer", AutomationInterpolation.Linear, new[] { new AutomationKeyframe(0, 0), new AutomationKeyframe(100, 1) }),
            new AutomationCurve("hue", AutomationInterpolation.Linear, new[] { new AutomationKeyframe(0, 0.9) }),
        },
        new[] { new AutomationCurve("hue", AutomationInterpolation.Linear, new[] { new AutomationKeyframe(0, 0.2) }) },
        new[]
        {
            new AuthoredCue("c2", 60, AuthoredCueType.Palette, "palette", "warm", 1),
            new AuthoredCue("c1", 0, AuthoredCueType.PersistentScene, "scene", "intro", 1),
        });

    [Fact]
    public void ShowAtATimeGivesItsCurveValuesAndTheCuesSinceTheLastCall()
    {
        var evaluator = new HybridShowEvaluator(
            Show(),
            new ReactiveEngine(new[] { ReactiveFixture.Target("dimmer"), ReactiveFixture.Target("hue") }, Array.Empty<ReactiveMapping>()));
        var none = new Dictionary<string, double>();

        var atStart = evaluator.Evaluate(0, ReactiveFixture.NoSignals(0), none, 1);
        var later = evaluator.Evaluate(75, ReactiveFixture.NoSignals(75), none, 1);

        Assert.Equal(new[] { "c1" }, atStart.Cues.Select(cue => cue.Id));
        Assert.Equal(new[] { "c2" }, later.Cues.Select(cue => cue.Id));
        Assert.Equal(0.75, later.ReactiveFrame.Targets["dimmer"].EffectiveValue, 9);
        // The user curve replaces the generated one for the same target.
        Assert.Equal(0.2, later.ReactiveFrame.Targets["hue"].EffectiveValue, 9);
    }
}
