/*
 * Turns a normalized pixel position into a color driven by an audio snapshot. Sample moves the
 * point into field space using origin, scale and rotation, and may displace it with seeded value
 * noise. It then reduces the point to one scalar coordinate for the chosen geometry. That
 * coordinate drives a cosine wave whose phase also advances with the musical clock, an audio
 * amplitude read at the same coordinate, and a palette lookup with a saturation adjustment. Render
 * calls Sample once per pixel of a caller-owned buffer, and Composite blends a field color over a
 * base color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spectra.Audio;

namespace Spectra.Visualization;

/// <summary>
/// Deterministically evaluates an explicit support geometry bound to audio features.
/// Audio never moves the support itself: rhythmic phase may propagate through mathematically
/// defined anchor fields, while noise warping is separately bounded and explicitly seeded.
/// </summary>
public static class AudioField
{
    public static ColorRgba Sample(
        double normalizedX,
        double normalizedY,
        AudioVisualInput input,
        AudioFieldParameters parameters)
    {
        if (input is null) throw new ArgumentNullException(nameof(input));
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));

        // Example: normalizedX 0.75 with OriginX 0.5 and Scale 0.5 gives x = 0.5, so a smaller
        // Scale spreads the pattern across fewer pixels.
        var x = (normalizedX - parameters.OriginX) / parameters.Scale;
        var y = (normalizedY - parameters.OriginY) / parameters.Scale;
        Rotate(ref x, ref y, parameters.RotationRadians);

        // Structured noise is the only deliberate random source.  It is seeded by the explicit
        // NoiseSeed parameter, so identical inputs always produce identical fields.
        if (parameters.NoiseWarpAmount > 0)
        {
            // The two axes read the same lattice point with seeds that differ by one, so their
            // displacements come from separate noise fields.
            var noiseX = ValueNoise(
                x * parameters.NoiseSpatialFrequency,
                y * parameters.NoiseSpatialFrequency,
                parameters.NoiseSeed);
            var noiseY = ValueNoise(
                x * parameters.NoiseSpatialFrequency,
                y * parameters.NoiseSpatialFrequency,
                parameters.NoiseSeed + 1);
            // ValueNoise returns values in [0,1], so subtracting 0.5 makes the displacement on
            // each axis at most half of NoiseWarpAmount in either direction.
            x += (noiseX - 0.5) * parameters.NoiseWarpAmount;
            y += (noiseY - 0.5) * parameters.NoiseWarpAmount;
        }

        var coordinate = GeometryCoordinate(x, y, input, parameters);
        // Example: BeatIndex 3, BeatPhase 0.25 and CyclesPerBeat 2 give 6.5 cycles. When no clock
        // is available the anchor is 0, so the wave stops moving instead of drifting.
        var beatAnchor = input.Clock.IsAvailable
            ? (input.Clock.BeatIndex + input.Clock.BeatPhase) * parameters.CyclesPerBeat
            : 0d;
        var wavePhase = coordinate * parameters.SpatialCycles * parameters.PropagationDirection
                      + beatAnchor
                      + parameters.PhaseOffset;
        // One unit of wavePhase is one full cycle, and anchor stays in [0,1]: a phase of 0 gives 1
        // and a phase of 0.5 gives cos(π) = -1, which maps to 0.
        var anchor = 0.5 + 0.5 * Math.Cos(2 * Math.PI * wavePhase);

        // Impulses are added on top of the sampled value, and the sum is floored at zero so a
        // negative input cannot invert the wave.
        var amplitude = Math.Max(0, SampleAudio(coordinate, input, parameters)
            + input.OnsetImpulse * parameters.OnsetImpulseAmount
            + input.BeatImpulse * parameters.BeatImpulseAmount);
        // ReactivityAmount mixes between a constant 1 and the amplitude. At 0 the audio is
        // ignored, and at 1 the result is anchor times amplitude. Example: reactivity 0.25 and
        // amplitude 2 give anchor × (0.75 + 0.5) = anchor × 1.25.
        var audioResponse = anchor * ((1 - parameters.ReactivityAmount) + parameters.ReactivityAmount * amplitude);
        audioResponse = Math.Max(0, audioResponse * parameters.Intensity);

        // Adding beatAnchor here keeps the palette scrolling in step with the wave's travel.
        var paletteTime = coordinate * parameters.PaletteCycles + parameters.PaletteOffset + beatAnchor;
        ColorRgba color = parameters.Palette.Sample(paletteTime);
        // Luminance is the plain average of the channels. Saturation 0 yields gray, 1 keeps the
        // palette color, and values above 1 push channels further from the gray.
        var luminance = (color.Red + color.Green + color.Blue) / 3.0;
        // Only the RGB channels are scaled by audioResponse, so alpha stays at the palette's
        // value.
        color = new ColorRgba(
            (luminance + (color.Red - luminance) * parameters.Saturation) * audioResponse,
            (luminance + (color.Green - luminance) * parameters.Saturation) * audioResponse,
            (luminance + (color.Blue - luminance) * parameters.Saturation) * audioResponse,
            color.Alpha);
        return color.Clamp();
    }

    /// <summary>
    /// Fills a caller-owned row-major destination.  Determinism is guaranteed only while timestamp
    /// and analysis are frozen; wall-clock peers must capture one immutable input per frame.
    /// </summary>
    public static void Render(
        int width,
        int height,
        AudioVisualInput input,
        AudioFieldParameters parameters,
        Span<ColorRgba> destination)
    {
        if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
        if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
        // The checked multiplication throws on overflow rather than wrapping to a small product
        // that a short buffer could pass.
        if (destination.Length < checked(width * height))
            throw new ArgumentException("The destination cannot hold the requested field.", nameof(destination));
        for (var row = 0; row < height; row++)
        {
            // A single row samples the center, which avoids dividing by zero. Otherwise the first
            // and last rows land exactly on 0 and 1; for height 5 the rows map to 0, 0.25, 0.5,
            // 0.75 and 1.
            var y = height == 1 ? 0.5 : row / (double)(height - 1);
            for (var column = 0; column < width; column++)
            {
                var x = width == 1 ? 0.5 : column / (double)(width - 1);
                // Row-major layout: pixel (row, column) sits at row × width + column.
                destination[row * width + column] = Sample(x, y, input, parameters);
            }
        }
    }

    public static ColorRgba Composite(
        ColorRgba baseColor,
        ColorRgba fieldColor,
        AudioFieldBlendMode mode,
        double amount)
    {
        // IsFinite also rejects NaN, which would pass both range comparisons.
        if (!double.IsFinite(amount) || amount < 0 || amount > 1)
            throw new ArgumentOutOfRangeException(nameof(amount));
        // Add and Screen can exceed the channel range, so the blended color is clamped before
        // interpolation. Multiply multiplies the alphas, Replace takes the field's alpha, and the
        // other modes take the larger alpha.
        var modified = mode switch
        {
            AudioFieldBlendMode.Replace => fieldColor,
            AudioFieldBlendMode.Add => new ColorRgba(
                baseColor.Red + fieldColor.Red,
                baseColor.Green + fieldColor.Green,
                baseColor.Blue + fieldColor.Blue,
                Math.Max(baseColor.Alpha, fieldColor.Alpha)),
            AudioFieldBlendMode.Multiply => new ColorRgba(
                baseColor.Red * fieldColor.Red,
                baseColor.Green * fieldColor.Green,
                baseColor.Blue * fieldColor.Blue,
                baseColor.Alpha * fieldColor.Alpha),
            AudioFieldBlendMode.Screen => new ColorRgba(
                1 - (1 - baseColor.Red) * (1 - fieldColor.Red),
                1 - (1 - baseColor.Green) * (1 - fieldColor.Green),
                1 - (1 - baseColor.Blue) * (1 - fieldColor.Blue),
                Math.Max(baseColor.Alpha, fieldColor.Alpha)),
            AudioFieldBlendMode.Maximum => new ColorRgba(
                Math.Max(baseColor.Red, fieldColor.Red),
                Math.Max(baseColor.Green, fieldColor.Green),
                Math.Max(baseColor.Blue, fieldColor.Blue),
                Math.Max(baseColor.Alpha, fieldColor.Alpha)),
            _ => throw new ArgumentOutOfRangeException(nameof(mode))
        };
        // amount 0 returns the base color and 1 returns the fully blended color; values in between
        // interpolate linearly.
        return ColorRgba.Lerp(baseColor, modified.Clamp(), amount).Clamp();
    }

    /// <summary>
    /// Each geometry reduces the point to one scalar. Planar is a projection onto a direction.
    /// Radial, Ellipse, Rectangle and Rhombus are Euclidean, aspect-scaled, max-axis and
    /// sum-of-axes distances. AngularSweep maps the atan2 range (-π, π] onto (0, 1]. SpectrumRibbon
    /// maps x in [-0.5, 0.5] onto [0, 1].
    /// </summary>
    private static double GeometryCoordinate(
        double x, double y, AudioVisualInput input, AudioFieldParameters parameters)
        => parameters.Geometry switch
        {
            AudioFieldGeometry.Planar =>
                DotNormalized(x, y, parameters.DirectionX, parameters.DirectionY),
            AudioFieldGeometry.Radial =>
                Math.Sqrt(x * x + y * y),
            AudioFieldGeometry.Ellipse =>
                Math.Sqrt(x * x + (y / parameters.AspectRatio) * (y / parameters.AspectRatio)),
            AudioFieldGeometry.Rectangle =>
                Math.Max(Math.Abs(x), Math.Abs(y / parameters.AspectRatio)),
            AudioFieldGeometry.Rhombus =>
                Math.Abs(x) + Math.Abs(y / parameters.AspectRatio),
            AudioFieldGeometry.AngularSweep =>
                (Math.Atan2(y, x) + Math.PI) / (2 * Math.PI),
            AudioFieldGeometry.SpectrumRibbon =>
                Math.Clamp(x + 0.5, 0, 1),
            AudioFieldGeometry.BandGrid =>
                BandGridCoordinate(x, y / parameters.AspectRatio, input, parameters),
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// The three scalar modes ignore the coordinate. Spectrum and FrequencyBands interpolate the
    /// vector at the coordinate, clamped to [0,1].
    /// </summary>
    private static double SampleAudio(double coordinate, AudioVisualInput input, AudioFieldParameters parameters)
        => parameters.SamplingMode switch
        {
            AudioFieldSamplingMode.Envelope => input.Envelope,
            AudioFieldSamplingMode.OnsetImpulse => input.OnsetImpulse,
            AudioFieldSamplingMode.BeatImpulse => input.BeatImpulse,
            AudioFieldSamplingMode.Spectrum => SampleVector(input.Spectrum, coordinate),
            AudioFieldSamplingMode.FrequencyBands => SampleVector(input.Bands, coordinate),
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Example: 10 bands and 4 columns give 3 rows (ceiling division). A point at column 0.6, row
    /// 0.9 falls in cell 2 of row 2, giving index 10, which is capped to 9. The result is (9 +
    /// Bands[9]) / 10.
    /// </summary>
    private static double BandGridCoordinate(
        double x, double y, AudioVisualInput input, AudioFieldParameters parameters)
    {
        if (input.Bands.Count == 0) return 0;
        var column = Math.Clamp(x + 0.5, 0, 1);
        var row = Math.Clamp(y + 0.5, 0, 1);
        // Without the Min, a point exactly at the right edge (column 1) would select a column one
        // past the last.
        var bandColumn = Math.Min((int)Math.Floor(column * parameters.BandGridColumns), parameters.BandGridColumns - 1);
        var rows = (input.Bands.Count + parameters.BandGridColumns - 1) / parameters.BandGridColumns;
        var bandRow = Math.Min((int)Math.Floor(row * rows), rows - 1);
        var index = Math.Min(bandRow * parameters.BandGridColumns + bandColumn, input.Bands.Count - 1);
        return (index + input.Bands[index]) / input.Bands.Count;
    }

    /// <summary>
    /// Linear interpolation across evenly spaced entries. Example: 5 values at position 0.6 give
    /// scaled 2.4, so the result is 40% of the way from values[2] to values[3].
    /// </summary>
    private static double SampleVector(IReadOnlyList<double> values, double position)
    {
        if (values.Count == 0) return 0;
        if (values.Count == 1) return values[0];
        var scaled = Math.Clamp(position, 0, 1) * (values.Count - 1);
        // Capping at Count - 2 keeps left + 1 in range. At position 1, scaled is 4, left becomes 3
        // and fraction is 1, which returns the last value.
        var left = Math.Min((int)Math.Floor(scaled), values.Count - 2);
        var fraction = scaled - left;
        return values[left] + (values[left + 1] - values[left]) * fraction;
    }

    private static double DotNormalized(double x, double y, double directionX, double directionY)
    {
        var length = Math.Sqrt(directionX * directionX + directionY * directionY);
        // A zero direction vector makes Planar return a constant coordinate of 0 instead of
        // dividing by zero.
        if (length == 0) return 0;
        return (x * directionX + y * directionY) / length;
    }

    /// <summary>
    /// Standard counterclockwise rotation by angle radians about the field origin.
    /// </summary>
    private static void Rotate(ref double x, ref double y, double angle)
    {
        var cosine = Math.Cos(angle);
        var sine = Math.Sin(angle);
        var rotatedX = x * cosine - y * sine;
        var rotatedY = x * sine + y * cosine;
        x = rotatedX;
        y = rotatedY;
    }

    /// <summary>
    /// Bilinear interpolation of hashed lattice corners. Because the corners and weights are in
    /// [0,1], the result stays in [0,1]. Floor rather than an int cast keeps negative coordinates
    /// in the correct cell.
    /// </summary>
    private static double ValueNoise(double x, double y, int seed)
    {
        var left = (int)Math.Floor(x);
        var top = (int)Math.Floor(y);
        var tx = x - left;
        var ty = y - top;
        // Smoothstep weighting (3t² - 2t³) flattens the slope at lattice lines, so cell borders
        // show no creases.
        tx = tx * tx * (3 - 2 * tx);
        ty = ty * ty * (3 - 2 * ty);
        var topLeft = Hash(left, top, seed);
        var topRight = Hash(left + 1, top, seed);
        var bottomLeft = Hash(left, top + 1, seed);
        var bottomRight = Hash(left + 1, top + 1, seed);
        return topLeft + (topRight - topLeft) * tx
            + ((bottomLeft + (bottomRight - bottomLeft) * tx) - (topLeft + (topRight - topLeft) * tx)) * ty;
    }

    /// <summary>
    /// Mixes lattice coordinates and seed through rounds of xor-shift and multiply in wrapping
    /// integer arithmetic. The same inputs always give the same value, and dividing by
    /// uint.MaxValue scales it into [0,1].
    /// </summary>
    private static double Hash(int x, int y, int seed)
    {
        unchecked
        {
            var value = x * 0x1f123bb5 ^ y * 0x5f356495 ^ seed;
            value = (int)(((uint)value ^ ((uint)value >> 16)) * 0x7feb352d);
            value = (int)(((uint)value ^ ((uint)value >> 15)) * 0x846ca68b);
            value = (int)((uint)value ^ ((uint)value >> 16));
            return (uint)value / 4294967295.0;
        }
    }
}

/// <summary>
/// Immutable per-frame snapshot of analysis results. The list arguments are copied on construction,
/// so later changes to the caller's lists do not alter a frame being rendered.
/// </summary>
public sealed class AudioVisualInput
{
    public AudioVisualInput(
        long timestamp,
        double envelope,
        double spectralCentroidHz,
        IReadOnlyList<double> bands,
        IReadOnlyList<double> spectrum,
        IReadOnlyList<double> waveform,
        MusicalClockState clock,
        double onsetImpulse,
        double beatImpulse)
    {
        // NaN or infinity in any of these four scalars is rejected. Timestamp and the elements of
        // the lists are not checked.
        if (!double.IsFinite(envelope)
            || !double.IsFinite(spectralCentroidHz)
            || !double.IsFinite(onsetImpulse)
            || !double.IsFinite(beatImpulse))
            throw new ArgumentOutOfRangeException(nameof(envelope));
        Timestamp = timestamp;
        Envelope = envelope;
        SpectralCentroidHz = spectralCentroidHz;
        // ToArray takes a snapshot copy, and a null list throws before any property is assigned.
        Bands = bands?.ToArray() ?? throw new ArgumentNullException(nameof(bands));
        Spectrum = spectrum?.ToArray() ?? throw new ArgumentNullException(nameof(spectrum));
        Waveform = waveform?.ToArray() ?? throw new ArgumentNullException(nameof(waveform));
        Clock = clock ?? throw new ArgumentNullException(nameof(clock));
        OnsetImpulse = onsetImpulse;
        BeatImpulse = beatImpulse;
    }

    public long Timestamp { get; }
    public double Envelope { get; }
    public double SpectralCentroidHz { get; }
    public IReadOnlyList<double> Bands { get; }
    public IReadOnlyList<double> Spectrum { get; }
    public IReadOnlyList<double> Waveform { get; }
    public MusicalClockState Clock { get; }
    public double OnsetImpulse { get; }
    public double BeatImpulse { get; }
}
