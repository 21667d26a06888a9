/*
 * Converts authored shows to and from JSON and accepts only schema version 1 in either direction.
 * Serialize throws for a null show or any other schema version. Deserialize reports failures as
 * diagnostics in a load result instead of throwing; only blank input throws. Both paths share one
 * options instance that uses camel-case names, reads property names case-insensitively and treats
 * enums as camel-case strings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Spectra.Reactive;

/// <summary>Result of validated authored-show deserialization.</summary>
public sealed record AuthoredShowLoadResult(
    AuthoredShow? Show,
    IReadOnlyList<string> Diagnostics)
{
    /// <summary>
    /// A show with any diagnostic is not a success; every failure path below returns a null show
    /// with exactly one message.
    /// </summary>
    public bool Succeeded => Show is not null && Diagnostics.Count == 0;
}

/// <summary>Schema-versioned JSON serializer for authored shows.</summary>
public static class AuthoredShowSerializer
{
    private static readonly JsonSerializerOptions Options = CreateOptions();

    public static string Serialize(AuthoredShow show)
    {
        ArgumentNullException.ThrowIfNull(show);
        if (show.SchemaVersion != 1)
        {
            throw new NotSupportedException(
                $"Cannot write authored-show schema {show.SchemaVersion}.");
        }

        return JsonSerializer.Serialize(show, Options);
    }

    public static AuthoredShowLoadResult Deserialize(string json)
    {
        // Blank or whitespace-only input is treated as a caller error and throws, rather than
        // being reported as a diagnostic.
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentException("Authored-show JSON is required.", nameof(json));
        }

        try
        {
            var show = JsonSerializer.Deserialize<AuthoredShow>(json, Options);
            // The JSON literal null deserializes to null instead of throwing, so it gets its own
            // diagnostic.
            if (show is null)
            {
                return new AuthoredShowLoadResult(
                    null,
                    new[] { "JSON contained no authored show." });
            }

            if (show.SchemaVersion != 1)
            {
                return new AuthoredShowLoadResult(
                    null,
                    new[]
                    {
                        $"Authored-show schema {show.SchemaVersion} is unsupported; " +
                        $"this build supports {1}.",
                    });
            }

            return new AuthoredShowLoadResult(show, Array.Empty<string>());
        }
        catch (JsonException exception)
        {
            return new AuthoredShowLoadResult(null, new[] { exception.Message });
        }
        catch (ArgumentException exception)
        {
            // Argument errors raised while the show is being built are reported the same way as
            // malformed JSON.
            return new AuthoredShowLoadResult(null, new[] { exception.Message });
        }
    }

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
        };
        // Enums are written as camel-case names, but numeric enum values are still accepted when
        // reading.
        options.Converters.Add(new JsonStringEnumConverter(
            JsonNamingPolicy.CamelCase,
            allowIntegerValues: true));
        return options;
    }
}
