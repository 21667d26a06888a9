using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Spectra.Reactive;

namespace Spectra.Visualization;

/// <summary>Versioned, serializable behavior preset for the audio visualizer.</summary>
public sealed record AudioVisualizerPreset
{
    /// <summary>Current preset schema version.</summary>
    public const int CurrentSchemaVersion = 1;

    /// <summary>Validates version, identity, ranges, gradient, and transition duration.</summary>
    /// <param name="schemaVersion">Preset schema version. Version 1 is current.</param>
    /// <param name="id">Stable preset identifier.</param>
    /// <param name="name">User-visible preset name.</param>
    /// <param name="seed">Deterministic seed; it does not create an implicit entropy source.</param>
    /// <param name="generators">Independently selectable generator flags. <see cref="AudioVisualizerGenerators.None"/> selects Halo.</param>
    /// <param name="feedbackAmount">Previous-image blend amount in the range 0 to 1.</param>
    /// <param name="feedbackDecay">Previous-image stale weight in the range 0 to 1.</param>
    /// <param name="zoomPerSecond">Multiplicative previous-image zoom rate. Positive zooms outward, negative zooms in; zero disables it.</param>
    /// <param name="rotationRadiansPerSecond">Previous-image rotation rate. Positive turns counter-clockwise; zero disables it.</param>
    /// <param name="translationXPerSecond">Previous-image horizontal translation rate. Zero disables it.</param>
    /// <param name="translationYPerSecond">Previous-image vertical translation rate. Zero disables it.</param>
    /// <param name="warpAmount">Previous-image coordinate warp amplitude. Zero disables the feedback warp.</param>
    /// <param name="warpSpatialFrequency">Spatial frequency of the feedback warp. Zero disables the feedback warp.</param>
    /// <param name="symmetrySegments">Radial copies. One disables symmetry; two or more enable it.</param>
    /// <param name="generatorIntensity">Raw-pixel generator multiplier. Zero disables visible waveform and spectrum pixels.</param>
    /// <param name="waveformThickness">Waveform source-pixel half-width. Zero disables waveform drawing.</param>
    /// <param name="spectrumRadius">Base spectrum radial distance. Zero disables spectrum drawing.</param>
    /// <param name="ringSpatialCycles">Angular cycle count of deterministic concentric waves. Zero disables the waves.</param>
    /// <param name="beatPulseAmount">Beat envelope contribution inside generator intensity. Zero removes beat response.</param>
    /// <param name="palette">Reusable color gradient for generators and beat tinting.</param>
    /// <param name="resizeBehavior">Resize classification retained for adapter validation.</param>
    /// <param name="audioMappings">Optional advanced reactive mappings written after preset defaults; identically targeted entries are applied in order.</param>
    /// <param name="defaultTransitionDuration">Duration used when this preset becomes the active target.</param>
    /// <param name="blendMode">How new sound pixels and onset particles combine with the carried field. Add preserves the original luminous additive visualizer.</param>
    /// <param name="mask">Optional transparent spatial simple mask. None draws the whole field.</param>
    /// <param name="particleCount">Required explicit pooled particle capacity when OnsetParticles is enabled.</param>
    /// <param name="particleSize">Required positive particle source-pixel width and height when OnsetParticles is enabled.</param>
    [JsonConstructor]
    public AudioVisualizerPreset(
        int schemaVersion,
        string id,
        string name,
        int seed,
        AudioVisualizerGenerators generators,
        double feedbackAmount,
        double feedbackDecay,
        double zoomPerSecond,
        double rotationRadiansPerSecond,
        double translationXPerSecond,
        double translationYPerSecond,
        double warpAmount,
        double warpSpatialFrequency,
        int symmetrySegments,
        double generatorIntensity,
        double waveformThickness,
        double spectrumRadius,
        double ringSpatialCycles,
        double beatPulseAmount,
        ColorGradient palette,
        VisualizerResizeBehavior resizeBehavior,
        IReadOnlyList<ReactiveMapping>? audioMappings = null,
        TimeSpan defaultTransitionDuration = default,
        AudioVisualizerBlendMode blendMode = AudioVisualizerBlendMode.Add,
        AudioVisualizerMask mask = AudioVisualizerMask.None,
        int particleCount = 0,
        double particleSize = 0.0)
    {
        // Only versions below the current one are rejected. A higher version passes this check and
        // is stored as given.
        if (schemaVersion < CurrentSchemaVersion)
        {
            throw new ArgumentOutOfRangeException(nameof(schemaVersion));
        }

        // Null, empty and whitespace-only values are all rejected, so Id and Name always hold at
        // least one non-whitespace character.
        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Visualizer preset ID and name are required.");
        }

        // This finiteness check has to run before the range checks below. A comparison with NaN is
        // always false, so a NaN feedback amount would otherwise pass "is < 0.0 or > 1.0", and
        // infinities would slip past the lower-bound-only checks. Every non-finite value is
        // reported under the feedbackAmount parameter name, whichever value it was.
        if (Array.Exists(
                new[]
                {
                    feedbackAmount, feedbackDecay, zoomPerSecond, rotationRadiansPerSecond,
                    translationXPerSecond, translationYPerSecond, warpAmount, warpSpatialFrequency,
                    generatorIntensity, waveformThickness, spectrumRadius, ringSpatialCycles,
                    beatPulseAmount
                },
                value => !double.IsFinite(value)))
        {
            throw new ArgumentOutOfRangeException(nameof(feedbackAmount));
        }

        // Both ends are inclusive. For example, 0.0 and 1.0 are accepted, while 1.0000001 throws.
        if (feedbackAmount is < 0.0 or > 1.0 || feedbackDecay is < 0.0 or > 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(feedbackAmount));
        }

        // Only the warp values must be non-negative. Zoom, rotation and both translation rates may
        // take any finite sign, because their sign selects a direction.
        if (warpAmount < 0.0 || warpSpatialFrequency < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(warpAmount));
        }

        // One copy is the minimum and means no symmetry. Zero or negative segment counts throw.
        if (symmetrySegments < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(symmetrySegments));
        }

        // Zero is accepted for each of these values, and each one is only bounded below.
        // ParticleSize is checked here even when OnsetParticles is not selected, so a negative
        // size throws regardless of the generator flags.
        if (generatorIntensity < 0.0 || waveformThickness < 0.0 || spectrumRadius < 0.0 ||
            ringSpatialCycles < 0.0 || beatPulseAmount < 0.0 || particleSize < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(generatorIntensity));
        }

        // A count of zero is valid unless OnsetParticles is selected.
        if (particleCount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(particleCount));
        }

        // The flag is tested with a bit mask, so the requirement also applies when OnsetParticles
        // is combined with other generators. The size must be strictly positive here, while the
        // earlier check only bounds it at zero. For example, count 64 with size 0.0 throws.
        if ((generators & AudioVisualizerGenerators.OnsetParticles) != 0
            && (particleCount == 0 || particleSize <= 0.0))
        {
            throw new ArgumentException("The OnsetParticles generator requires explicit positive count and size.");
        }

        // An omitted duration defaults to TimeSpan.Zero and passes this check. Only negative
        // durations throw.
        if (defaultTransitionDuration < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(defaultTransitionDuration));
        }

        SchemaVersion = schemaVersion;
        Id = id;
        Name = name;
        Seed = seed;
        Generators = generators;
        FeedbackAmount = feedbackAmount;
        FeedbackDecay = feedbackDecay;
        ZoomPerSecond = zoomPerSecond;
        RotationRadiansPerSecond = rotationRadiansPerSecond;
        TranslationXPerSecond = translationXPerSecond;
        TranslationYPerSecond = translationYPerSecond;
        WarpAmount = warpAmount;
        WarpSpatialFrequency = warpSpatialFrequency;
        SymmetrySegments = symmetrySegments;
        GeneratorIntensity = generatorIntensity;
        WaveformThickness = waveformThickness;
        SpectrumRadius = spectrumRadius;
        RingSpatialCycles = ringSpatialCycles;
        BeatPulseAmount = beatPulseAmount;
        // The palette null check comes after all the range checks. A preset that has both an
        // invalid range and a null palette reports the range error first.
        Palette = palette ?? throw new ArgumentNullException(nameof(palette));
        ResizeBehavior = resizeBehavior;
        // The mappings are copied into a new array, so later changes to the caller's list do not
        // reach the preset. Null becomes an empty array, so AudioMappings is never null and its
        // entry order is kept.
        AudioMappings = audioMappings is null ? Array.Empty<ReactiveMapping>() : audioMappings.ToArray();
        DefaultTransitionDuration = defaultTransitionDuration;
        BlendMode = blendMode;
        Mask = mask;
        ParticleCount = particleCount;
        ParticleSize = particleSize;
    }

    /// <summary>Preset schema version. Version 1 is current.</summary>
    public int SchemaVersion { get; }

    /// <summary>Stable preset identifier.</summary>
    public string Id { get; }

    /// <summary>User-visible preset name.</summary>
    public string Name { get; }

    /// <summary>Deterministic seed; it does not create an implicit entropy source.</summary>
    public int Seed { get; }

    /// <summary>Independently selectable generator flags. <see cref="AudioVisualizerGenerators.None"/> selects Halo.</summary>
    public AudioVisualizerGenerators Generators { get; }

    /// <summary>Previous-image blend amount in the range 0 to 1.</summary>
    public double FeedbackAmount { get; }

    /// <summary>Previous-image stale weight in the range 0 to 1.</summary>
    public double FeedbackDecay { get; }

    /// <summary>Multiplicative previous-image zoom rate. Positive zooms outward, negative zooms in; zero disables it.</summary>
    public double ZoomPerSecond { get; }

    /// <summary>Previous-image rotation rate. Positive turns counter-clockwise; zero disables it.</summary>
    public double RotationRadiansPerSecond { get; }

    /// <summary>Previous-image horizontal translation rate. Zero disables it.</summary>
    public double TranslationXPerSecond { get; }

    /// <summary>Previous-image vertical translation rate. Zero disables it.</summary>
    public double TranslationYPerSecond { get; }

    /// <summary>Previous-image coordinate warp amplitude. Zero disables the feedback warp.</summary>
    public double WarpAmount { get; }

    /// <summary>Spatial frequency of the feedback warp. Zero disables the feedback warp.</summary>
    public double WarpSpatialFrequency { get; }

    /// <summary>Radial copies. One disables symmetry; two or more enable it.</summary>
    public int SymmetrySegments { get; }

    /// <summary>Raw-pixel generator multiplier. Zero disables visible waveform and spectrum pixels.</summary>
    public double GeneratorIntensity { get; }

    /// <summary>Waveform source-pixel half-width. Zero disables waveform drawing.</summary>
    public double WaveformThickness { get; }

    /// <summary>Base spectrum radial distance. Zero disables spectrum drawing.</summary>
    public double SpectrumRadius { get; }

    /// <summary>Angular cycle count of deterministic concentric waves. Zero disables the waves.</summary>
    public double RingSpatialCycles { get; }

    /// <summary>Beat envelope contribution inside generator intensity. Zero removes beat response.</summary>
    public double BeatPulseAmount { get; }

    /// <summary>Reusable color gradient for generators and beat tinting.</summary>
    public ColorGradient Palette { get; }

    /// <summary>Resize classification retained for adapter validation.</summary>
    public VisualizerResizeBehavior ResizeBehavior { get; }

    /// <summary>Optional advanced reactive mappings written after preset defaults; identically targeted entries are applied in order.</summary>
    public IReadOnlyList<ReactiveMapping> AudioMappings { get; }

    /// <summary>Duration used when this preset becomes the active target.</summary>
    public TimeSpan DefaultTransitionDuration { get; }

    /// <summary>How new sound pixels and onset particles combine with the carried field. Add preserves the original luminous additive visualizer.</summary>
    public AudioVisualizerBlendMode BlendMode { get; }

    /// <summary>Optional transparent spatial simple mask. None draws the whole field.</summary>
    public AudioVisualizerMask Mask { get; }

    /// <summary>Required explicit pooled particle capacity when OnsetParticles is enabled.</summary>
    public int ParticleCount { get; }

    /// <summary>Required positive particle source-pixel width and height when OnsetParticles is enabled.</summary>
    public double ParticleSize { get; }
}
