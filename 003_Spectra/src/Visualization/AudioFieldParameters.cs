/*
 * Holds one validated, unchangeable set of settings for an audio-driven field: its placement, wave
 * timing, noise warp, palette mapping, impulse amounts and blending. The constructor checks every
 * double for finiteness and range before it assigns anything. So any instance that exists already
 * meets those rules, and code that reads it need not check them again. Because it is a sealed
 * record with get-only properties, two instances compare equal when all their property values are
 * equal.
 */
using System;

namespace Spectra.Visualization;

public sealed record AudioFieldParameters
{
    public AudioFieldParameters(
        AudioFieldGeometry geometry,
        AudioFieldSamplingMode samplingMode,
        double originX,
        double originY,
        double directionX,
        double directionY,
        double rotationRadians,
        double scale,
        double aspectRatio,
        double spatialCycles,
        double phaseOffset,
        double cyclesPerBeat,
        double propagationDirection,
        double reactivityAmount,
        double noiseWarpAmount,
        double noiseSpatialFrequency,
        int noiseSeed,
        double paletteCycles,
        double paletteOffset,
        double intensity,
        double saturation,
        int bandGridColumns,
        ColorGradient palette,
        double onsetImpulseAmount = 0.0,
        double beatImpulseAmount = 0.0,
        AudioFieldBlendMode blendMode = AudioFieldBlendMode.Replace,
        double blendAmount = 1.0)
    {
        // This check runs first because NaN fails every later `<` or `>` comparison and would slip
        // through them. Any non-finite value among these 18 throws, and the exception names
        // originX whichever one failed.
        if (Array.Exists(new[] {
            originX, originY, directionX, directionY, rotationRadians, scale, aspectRatio,
            spatialCycles, phaseOffset, cyclesPerBeat, propagationDirection, reactivityAmount,
            noiseWarpAmount, noiseSpatialFrequency, paletteCycles, paletteOffset, intensity, saturation
        }, static value => !double.IsFinite(value)))
            throw new ArgumentOutOfRangeException(nameof(originX));

        // Zero is rejected here, so scale and aspectRatio can be used as divisors, while
        // spatialCycles and cyclesPerBeat below may be zero.
        if (scale <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(scale));

        if (aspectRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(aspectRatio));

        if (spatialCycles < 0.0)
            throw new ArgumentOutOfRangeException(nameof(spatialCycles));

        if (cyclesPerBeat < 0.0)
            throw new ArgumentOutOfRangeException(nameof(cyclesPerBeat));

        // Both ends are inclusive: 0.0 and 1.0 pass, 1.0001 throws.
        if (reactivityAmount is < 0.0 or > 1.0)
            throw new ArgumentOutOfRangeException(nameof(reactivityAmount));

        // Either noise value being negative reports noiseWarpAmount as the bad argument.
        if (noiseWarpAmount < 0.0 || noiseSpatialFrequency < 0.0)
            throw new ArgumentOutOfRangeException(nameof(noiseWarpAmount));

        // Intensity has no upper bound, but saturation must stay within 0 to 1.
        if (intensity < 0.0 || saturation is < 0.0 or > 1.0)
            throw new ArgumentOutOfRangeException(nameof(intensity));

        // The optional arguments are not in the array above, so their finiteness is checked here.
        if (!double.IsFinite(onsetImpulseAmount) || onsetImpulseAmount < 0.0 ||
            !double.IsFinite(beatImpulseAmount) || beatImpulseAmount < 0.0)
            throw new ArgumentOutOfRangeException(nameof(onsetImpulseAmount));

        if (!double.IsFinite(blendAmount) || blendAmount is < 0.0 or > 1.0)
            throw new ArgumentOutOfRangeException(nameof(blendAmount));

        // noiseSeed is not checked, so any int, negative included, is accepted.
        if (bandGridColumns < 1)
            throw new ArgumentOutOfRangeException(nameof(bandGridColumns));

        Geometry = geometry;
        SamplingMode = samplingMode;
        OriginX = originX;
        OriginY = originY;
        DirectionX = directionX;
        DirectionY = directionY;
        RotationRadians = rotationRadians;
        Scale = scale;
        AspectRatio = aspectRatio;
        SpatialCycles = spatialCycles;
        PhaseOffset = phaseOffset;
        CyclesPerBeat = cyclesPerBeat;
        PropagationDirection = propagationDirection;
        ReactivityAmount = reactivityAmount;
        NoiseWarpAmount = noiseWarpAmount;
        NoiseSpatialFrequency = noiseSpatialFrequency;
        NoiseSeed = noiseSeed;
        PaletteCycles = paletteCycles;
        PaletteOffset = paletteOffset;
        Intensity = intensity;
        Saturation = saturation;
        BandGridColumns = bandGridColumns;
        // The null check comes after the numeric checks, so a call with both a bad number and a
        // null palette throws ArgumentOutOfRangeException.
        Palette = palette ?? throw new ArgumentNullException(nameof(palette));
        OnsetImpulseAmount = onsetImpulseAmount;
        BeatImpulseAmount = beatImpulseAmount;
        BlendMode = blendMode;
        BlendAmount = blendAmount;
    }

    public AudioFieldGeometry Geometry { get; }

    public AudioFieldSamplingMode SamplingMode { get; }

    public double OriginX { get; }

    public double OriginY { get; }

    public double DirectionX { get; }

    public double DirectionY { get; }

    public double RotationRadians { get; }

    public double Scale { get; }

    public double AspectRatio { get; }

    public double SpatialCycles { get; }

    public double PhaseOffset { get; }

    public double CyclesPerBeat { get; }

    public double PropagationDirection { get; }

    public double ReactivityAmount { get; }

    public double NoiseWarpAmount { get; }

    public double NoiseSpatialFrequency { get; }

    public int NoiseSeed { get; }

    public double PaletteCycles { get; }

    public double PaletteOffset { get; }

    public double Intensity { get; }

    public double Saturation { get; }

    public int BandGridColumns { get; }

    public ColorGradient Palette { get; }

    public double OnsetImpulseAmount { get; }

    public double BeatImpulseAmount { get; }

    /// <summary>
    /// Defaults to Replace with BlendAmount 1.0 when the caller omits both.
    /// </summary>
    public AudioFieldBlendMode BlendMode { get; }

    public double BlendAmount { get; }
}
