using System;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class ReactivePresetSerializerTests
{
    [Fact]
    public void SavedPresetLoadsBackWithItsMappingRules()
    {
        var mapping = ReactiveFixture.Mapping(
            "bass-to-dimmer",
            "audio.band.low",
            "dimmer",
            new[] { new ReactiveTransform(ReactiveTransformKind.InputRange, 0, 0.5), new ReactiveTransform(ReactiveTransformKind.AttackRelease, 0.01, 0.2) },
            ReactiveMissingSignalBehavior.FadeToNeutral,
            TimeSpan.FromSeconds(2),
            new ReactiveTriggerRule(0.8, 0.3),
            new ReactiveHoldRule(ReactiveHoldUnit.Beats, 2, "audio.clock.tempo-bpm"));
        var preset = new ReactivePreset(1, "p1", "Bass pulse", new[] { mapping }, new[] { "dimmer" });

        var json = ReactivePresetSerializer.Serialize(preset);
        var loaded = ReactivePresetSerializer.Deserialize(json, new[] { ReactiveFixture.Target("dimmer") });

        Assert.True(loaded.Succeeded, string.Join("; ", loaded.Diagnostics));
        var back = Assert.Single(loaded.Preset!.Mappings);
        Assert.Equal(mapping.Transforms, back.Transforms);
        Assert.Equal(mapping.TriggerRule, back.TriggerRule);
        Assert.Equal(mapping.HoldRule, back.HoldRule);
        Assert.Equal(mapping.MissingSignalFadeDuration, back.MissingSignalFadeDuration);
        Assert.Equal(ReactiveMissingSignalBehavior.FadeToNeutral, back.MissingSignalBehavior);
        Assert.Contains("\"fadeToNeutral\"", json);
    }
}
