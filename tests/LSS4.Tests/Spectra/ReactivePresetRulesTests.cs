using System;
using System.Linq;
using Spectra.Reactive;
using Xunit;

namespace LSS4.Tests.Spectra;

public class ReactivePresetRulesTests
{
    private static readonly ReactiveTargetDescriptor[] Targets = { ReactiveFixture.Target("dimmer") };

    private static string Json(int schemaVersion, string targetId = "dimmer", double amount = 1) => $$"""
        {
          "SchemaVersion": {{schemaVersion}},
          "id": "p",
          "name": "P",
          "mappings": [ {
            "id": "m", "sourceId": "audio.level.rms", "targetId": "{{targetId}}", "isEnabled": true,
            "authority": "liveAudio", "priority": 0, "combinationMode": 0, "amount": {{amount}},
            "minimumConfidence": 0, "missingSignalBehavior": "holdLast", "missingSignalFadeDuration": "00:00:00",
            "transforms": [ { "kind": "gain", "a": 2, "b": 0 } ]
          } ],
          "requiredTargetIds": [ "{{targetId}}", "{{targetId}}" ]
        }
        """;

    [Fact]
    public void VersionZeroIsMigratedAndNewerVersionsAreRefused()
    {
        var migrated = ReactivePresetSerializer.Deserialize(Json(0), Targets);
        var newer = ReactivePresetSerializer.Deserialize(Json(2), Targets);

        Assert.True(migrated.Succeeded, string.Join("; ", migrated.Diagnostics));
        Assert.Equal(ReactivePreset.CurrentSchemaVersion, migrated.Preset!.SchemaVersion);
        Assert.Equal(new ReactiveTransform(ReactiveTransformKind.Gain, 2), migrated.Preset.Mappings[0].Transforms[0]);
        Assert.Null(newer.Preset);
        Assert.Contains("unsupported", Assert.Single(newer.Diagnostics));
        Assert.Throws<NotSupportedException>(() => ReactivePresetSerializer.Serialize(
            new ReactivePreset(2, "p", "P", Array.Empty<ReactiveMapping>(), Array.Empty<string>())));
    }

    [Fact]
    public void BadInputIsReportedWithoutAPartialPreset()
    {
        var unavailable = ReactivePresetSerializer.Deserialize(Json(1, targetId: "haze"), Targets);
        Assert.NotNull(unavailable.Preset);
        Assert.False(unavailable.Succeeded);
        Assert.Equal(new[] { "Required target 'haze' is unavailable." }, unavailable.Diagnostics);

        foreach (var bad in new[] { Json(1, amount: 2), "{ \"schemaVersion\": 1, ", "null" })
        {
            var result = ReactivePresetSerializer.Deserialize(bad, Targets);
            Assert.Null(result.Preset);
            Assert.Single(result.Diagnostics);
        }
    }
}
