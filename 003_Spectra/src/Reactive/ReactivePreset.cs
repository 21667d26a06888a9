/*
 * Holds one reactive preset as an immutable record. The constructor, which System.Text.Json also
 * uses, checks the version, ID and name, copies the mappings, and removes duplicate required
 * target IDs.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Spectra.Reactive;

public sealed record ReactivePreset
{
    public const int CurrentSchemaVersion = 1;

    [JsonConstructor]
    public ReactivePreset(
        int schemaVersion,
        string id,
        string name,
        IReadOnlyList<ReactiveMapping> mappings,
        IReadOnlyList<string> requiredTargetIds)
    {
        // Only versions below 1 are rejected here, so a higher version still constructs and the
        // serializer must compare it separately.
        if (schemaVersion < 1)
            throw new ArgumentOutOfRangeException(nameof(schemaVersion));
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("A stable preset ID is required.", nameof(id));
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A preset name is required.", nameof(name));

        SchemaVersion = schemaVersion;
        Id = id;
        Name = name;
        // ToArray copies the list, so later changes to the caller's list do not reach the preset.
        // A null list throws.
        Mappings = mappings?.ToArray() ?? throw new ArgumentNullException(nameof(mappings));
        // Duplicates are dropped by case-sensitive ordinal comparison in first-seen order, e.g.
        // ["a","A","a"] becomes ["a","A"].
        RequiredTargetIds = requiredTargetIds?
            .Distinct(StringComparer.Ordinal)
            .ToArray()
            ?? throw new ArgumentNullException(nameof(requiredTargetIds));
    }

    public int SchemaVersion { get; }
    public string Id { get; }
    public string Name { get; }
    public IReadOnlyList<ReactiveMapping> Mappings { get; }
    public IReadOnlyList<string> RequiredTargetIds { get; }
}
