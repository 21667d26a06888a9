/*
 * Immutable records describing Spectra's audio side: validated frequency bands, a schema-versioned
 * preset of bands with a camel-case JSON round trip, capture start outcomes, input device
 * identities and a musical clock snapshot. Each constructor checks its arguments and throws
 * instead of building a partial value. Values are exposed only through get-only properties, so an
 * instance keeps the state it was validated with.
 */
using System.Text.Json;

namespace Spectra.Audio;

/// <summary>
/// Named contiguous frequency window. Bands can overlap and are panel additions
/// rather than fixed to the ten-band phase-vocoder display.
/// </summary>
public sealed record AudioFrequencyBand
{
    private readonly string _id;
    private readonly string _displayName;
    private readonly double _lowerFrequencyHz;
    private readonly double _upperFrequencyHz;

    public AudioFrequencyBand(string id, string displayName,
        double lowerFrequencyHz, double upperFrequencyHz)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("A stable band ID is required.", nameof(id));
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException("A display name is required.", nameof(displayName));
        // Zero is allowed as a lower edge, so a band may start at 0 Hz.
        if (!double.IsFinite(lowerFrequencyHz) || lowerFrequencyHz < 0)
            throw new ArgumentOutOfRangeException(nameof(lowerFrequencyHz));
        // The upper edge must be strictly above the lower one, so zero-width bands fail: 100 to
        // 100 throws, while 20 to 20000 passes. NaN and infinities fail the IsFinite checks on
        // both edges.
        if (!double.IsFinite(upperFrequencyHz) || upperFrequencyHz <= lowerFrequencyHz)
            throw new ArgumentOutOfRangeException(nameof(upperFrequencyHz));
        _id = id;
        _displayName = displayName;
        _lowerFrequencyHz = lowerFrequencyHz;
        _upperFrequencyHz = upperFrequencyHz;
    }

    public string Id => _id;
    public string DisplayName => _displayName;
    public double LowerFrequencyHz => _lowerFrequencyHz;
    public double UpperFrequencyHz => _upperFrequencyHz;
}

/// <summary>
/// Versioned body of a Spectra frequency-band preset. The envelope owns its
/// type, author, timestamps, and hash; this body remains portable.
/// </summary>
public sealed record AudioFrequencyBandPreset
{
    /// <summary>
    /// The constructor accepts only this exact version, so both older and newer preset bodies are
    /// rejected rather than migrated, including those loaded through FromJson.
    /// </summary>
    public const int CurrentSchemaVersion = 1;

    private readonly int _schemaVersion;
    private readonly string _id;
    private readonly string _name;
    /// <summary>
    /// Record equality compares this list by reference, and the constructor always stores a fresh
    /// array. Two separately built presets with identical bands are therefore not equal.
    /// </summary>
    private readonly IReadOnlyList<AudioFrequencyBand> _bands;

    public AudioFrequencyBandPreset(int schemaVersion, string id, string name,
        IReadOnlyList<AudioFrequencyBand> bands)
    {
        if (schemaVersion != CurrentSchemaVersion)
            throw new NotSupportedException(
                $"Frequency-band schema {schemaVersion} is not supported.");
        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Frequency-band preset ID and name are required.");
        if (bands is null || bands.Count == 0)
            throw new ArgumentException("A frequency-band preset requires at least one band.", nameof(bands));
        // IDs compare ordinally, so "low" and "Low" count as different. IDs a, b, a give 2
        // distinct values against a count of 3, and the constructor throws.
        if (bands.Select(band => band.Id).Distinct(StringComparer.Ordinal).Count() != bands.Count)
            throw new ArgumentException("Frequency-band IDs must be unique.", nameof(bands));
        _schemaVersion = schemaVersion;
        _id = id;
        _name = name;
        // Copying into an array keeps later edits to the caller's list out of the preset.
        _bands = bands.ToArray();
    }

    public int SchemaVersion => _schemaVersion;
    public string Id => _id;
    public string Name => _name;
    public IReadOnlyList<AudioFrequencyBand> Bands => _bands;

    /// <summary>
    /// Writes the public properties schemaVersion, id, name and bands under camel-case names,
    /// indented.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true
    });

    /// <summary>
    /// The case-insensitive option lets the camel-case names written by ToJson bind back to the
    /// constructor parameters, so a loaded preset passes the same version, name, band and
    /// uniqueness checks. JSON that is the literal null deserializes to null and is turned into an
    /// exception here.
    /// </summary>
    public static AudioFrequencyBandPreset FromJson(string json) =>
        JsonSerializer.Deserialize<AudioFrequencyBandPreset>(json,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
        ?? throw new InvalidOperationException("Frequency-band preset JSON contained no preset.");
}

/// <summary>Outcome of an audio-capture start request.</summary>
public sealed record AudioStartResult(
    bool Succeeded,
    string? Error,
    AudioCaptureFormat? EffectiveFormat)
{
    /// <summary>A started capture and the format the provider will deliver.</summary>
    public static AudioStartResult Success(AudioCaptureFormat format) =>
        new(true, null, format ?? throw new ArgumentNullException(nameof(format)));

    /// <summary>An unavailable source with a concise operator-visible reason.</summary>
    public static AudioStartResult Failure(string error) =>
        new(false, string.IsNullOrWhiteSpace(error) ? "Audio capture could not be started." : error, null);
}

/// <summary>
/// One current, stable Spectra audio-input identity. Provider handles and audio
/// data stay inside the backend; routing stores the provider and stable ID.
/// </summary>
public sealed record AvailableAudioInputDevice
{
    /// <summary>
    /// These seven fields back the get-only properties, and record equality compares them, so two
    /// devices are equal only when every field matches.
    /// </summary>
    private readonly string _id;
    private readonly string _displayName;
    private readonly AudioInputBackend _backend;
    private readonly int _channelCount;
    private readonly int _nominalSampleRate;
    private readonly bool _isLoopback;
    private readonly bool _isAvailable;

    /// <summary>
    /// Only negative channel counts and sample rates are rejected. A device reporting zero channels
    /// or a zero rate is still accepted, and the backend value is not checked.
    /// </summary>
    public AvailableAudioInputDevice(string id, string displayName, AudioInputBackend backend,
        int channelCount, int nominalSampleRate, bool isLoopback, bool isAvailable)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("A stable device ID is required.", nameof(id));
        if (string.IsNullOrWhiteSpace(displayName))
            throw new ArgumentException("A display name is required.", nameof(displayName));
        if (channelCount < 0)
            throw new ArgumentOutOfRangeException(nameof(channelCount));
        if (nominalSampleRate < 0)
            throw new ArgumentOutOfRangeException(nameof(nominalSampleRate));

        _id = id;
        _displayName = displayName;
        _backend = backend;
        _channelCount = channelCount;
        _nominalSampleRate = nominalSampleRate;
        _isLoopback = isLoopback;
        _isAvailable = isAvailable;
    }

    public string Id => _id;
    public string DisplayName => _displayName;
    public AudioInputBackend Backend => _backend;
    public int ChannelCount => _channelCount;
    public int NominalSampleRate => _nominalSampleRate;
    public bool IsLoopback => _isLoopback;
    public bool IsAvailable => _isAvailable;
}

/// <summary>Normalized tempo and phase currently authored by Spectra.</summary>
public sealed record MusicalClockState(
    MusicalClockSource Source,
    bool IsAvailable,
    double TempoBpm,
    double BeatPhase,
    long BeatIndex,
    long BarIndex,
    double Confidence,
    long AnchorTimestamp,
    bool HasDiscontinuity)
{
    /// <summary>
    /// Unknown clock state. Downstream generators own their musical fallback;
    /// Spectra does not infer or author tempo from audio.
    /// </summary>
    public static MusicalClockState Unavailable { get; } = new(
        MusicalClockSource.Unavailable,
        IsAvailable: false,
        TempoBpm: 0,
        BeatPhase: 0,
        BeatIndex: -1,
        BarIndex: -1,
        Confidence: 0,
        AnchorTimestamp: 0,
        HasDiscontinuity: false);
}
