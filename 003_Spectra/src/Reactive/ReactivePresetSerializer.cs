/*
 * Writes presets as indented camelCase JSON and reads them back into a ReactivePresetLoadResult.
 * Reading first passes the text through MigrateToCurrentSchema, which rewrites a version 0 field
 * to the current version. It then deserializes, rejects other versions, and checks each required
 * target ID against the supplied descriptors. Caught JSON, argument and operation exceptions
 * become one diagnostic with no preset. Missing targets keep the preset and add one diagnostic
 * each.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Spectra.Reactive;

/// <summary>
/// Converts reactive presets between JSON and the application domain.
/// Malformed or incompatible input is reported without a partial configuration.
/// </summary>
public static class ReactivePresetSerializer
{
    /// <summary>
    /// Shared by writing, reading and migration, so casing and naming rules match in both
    /// directions.
    /// </summary>
    private static readonly JsonSerializerOptions Options = CreateOptions();

    public static string Serialize(ReactivePreset preset)
    {
        if (preset is null)
            throw new ArgumentNullException(nameof(preset));
        if (preset.SchemaVersion != ReactivePreset.CurrentSchemaVersion)
            throw new NotSupportedException(
                $"Cannot write preset schema {preset.SchemaVersion}.");

        return JsonSerializer.Serialize(preset, Options);
    }

    public static ReactivePresetLoadResult Deserialize(
        string json,
        IEnumerable<ReactiveTargetDescriptor> availableTargets)
    {
        if (string.IsNullOrWhiteSpace(json))
            throw new ArgumentException("Preset JSON is required.", nameof(json));
        if (availableTargets is null)
            throw new ArgumentNullException(nameof(availableTargets));

        try
        {
            // Migration must come first, because the constructor throws for version 0.
            var preset = JsonSerializer.Deserialize<ReactivePreset>(
                MigrateToCurrentSchema(json),
                Options);
            // A JSON literal null deserializes to null instead of throwing.
            if (preset is null)
                return new(null, new[] { "Preset JSON contained no preset." });

            // Reached by versions above the current one, e.g. schemaVersion 2.
            if (preset.SchemaVersion != ReactivePreset.CurrentSchemaVersion)
                return new(
                    null,
                    new[]
                    {
                        $"Preset schema {preset.SchemaVersion} is unsupported; " +
                        $"this build supports {ReactivePreset.CurrentSchemaVersion}.",
                    });

            // The ordinal set matches the case-sensitive deduplication of required IDs, so 'Light'
            // does not satisfy 'light'.
            var available = availableTargets
                .Select(target => target.Id)
                .ToHashSet(StringComparer.Ordinal);
            var diagnostics = preset.RequiredTargetIds
                .Where(id => !available.Contains(id))
                .Select(id => $"Required target '{id}' is unavailable.")
                .ToArray();

            // Missing targets still return the preset, but Succeeded is then false.
            return new(preset, diagnostics);
        }
        catch (JsonException exception)
        {
            return new(null, new[] { exception.Message });
        }
        catch (ArgumentException exception)
        {
            return new(null, new[] { exception.Message });
        }
        catch (InvalidOperationException exception)
        {
            return new(null, new[] { exception.Message });
        }
    }

    /// <summary>
    /// Upgrades a preset written with schema version 0 to the current schema version.
    /// </summary>
    private static string MigrateToCurrentSchema(string json)
    {
        // Non-object roots such as arrays are left for the deserializer to report.
        if (JsonNode.Parse(json) is not JsonObject document)
            return json;

        // The key match ignores case to mirror PropertyNameCaseInsensitive. When the key is
        // absent, FirstOrDefault gives a default pair whose Value is null.
        var schemaVersion = document
            .FirstOrDefault(property => string.Equals(
                property.Key,
                nameof(ReactivePreset.SchemaVersion),
                StringComparison.OrdinalIgnoreCase))
            .Value as JsonValue;
        // A missing or non-integer version leaves the text unchanged.
        if (schemaVersion is null || !schemaVersion.TryGetValue<int>(out var parsedVersion))
            return json;

        if (parsedVersion == 0)
        {
            // The existing key spelling is reused so the property is overwritten, not duplicated
            // under a second casing.
            var property = document
                .Select(property => property.Key)
                .First(key => string.Equals(
                    key,
                    nameof(ReactivePreset.SchemaVersion),
                    StringComparison.OrdinalIgnoreCase));
            document[property] = ReactivePreset.CurrentSchemaVersion;
            return document.ToJsonString(Options);
        }

        return json;
    }

    /// <summary>
    /// Enums are written as camelCase names, but integer values are still accepted on read.
    /// </summary>
    private static JsonSerializerOptions CreateOptions() => new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true),
        },
    };
}
