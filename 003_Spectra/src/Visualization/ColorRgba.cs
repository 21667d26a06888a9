using System.Text.Json.Serialization;

namespace Spectra.Visualization;

/// <summary>
/// Linear colour with channels nominally in 0..1. Blending may leave the range for a moment;
/// Clamp brings every channel back into it.
/// </summary>
public readonly record struct ColorRgba
{
    [JsonConstructor]
    public ColorRgba(double red, double green, double blue, double alpha)
    {
        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
    }

    public double Red { get; }
    public double Green { get; }
    public double Blue { get; }
    public double Alpha { get; }

    public ColorRgba Clamp() => new(
        Math.Clamp(Red, 0, 1),
        Math.Clamp(Green, 0, 1),
        Math.Clamp(Blue, 0, 1),
        Math.Clamp(Alpha, 0, 1));

    /// <summary>Channel-wise blend: amount 0 gives <paramref name="from"/>, 1 gives <paramref name="to"/>.</summary>
    public static ColorRgba Lerp(ColorRgba from, ColorRgba to, double amount) => new(
        from.Red + (to.Red - from.Red) * amount,
        from.Green + (to.Green - from.Green) * amount,
        from.Blue + (to.Blue - from.Blue) * amount,
        from.Alpha + (to.Alpha - from.Alpha) * amount);
}
