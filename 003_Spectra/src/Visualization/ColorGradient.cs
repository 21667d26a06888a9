using System.Text.Json.Serialization;

namespace Spectra.Visualization;

/// <summary>One colour of a gradient at a position from 0 to 1.</summary>
public sealed record ColorGradientStop(double Position, ColorRgba Color);

/// <summary>
/// Reusable palette sampled along a repeating 0..1 axis. The stops are kept sorted by position;
/// between two stops the colour is blended linearly, before the first and after the last stop the
/// end colour is held.
/// </summary>
public sealed record ColorGradient
{
    private readonly ColorGradientStop[] _stops;

    [JsonConstructor]
    public ColorGradient(IReadOnlyList<ColorGradientStop> stops)
    {
        if (stops is null || stops.Count == 0)
            throw new ArgumentException("A gradient requires at least one stop.", nameof(stops));
        if (stops.Any(stop => stop is null || !double.IsFinite(stop.Position) || stop.Position is < 0 or > 1))
            throw new ArgumentOutOfRangeException(nameof(stops));
        // OrderBy is stable, so stops sharing a position keep their order and give a hard edge.
        _stops = stops.OrderBy(stop => stop.Position).ToArray();
    }

    public IReadOnlyList<ColorGradientStop> Stops => _stops;

    /// <summary>
    /// Only the fractional part of the position counts, so the palette repeats once per unit:
    /// 0.25, 1.25 and -0.75 give the same colour.
    /// </summary>
    public ColorRgba Sample(double position)
    {
        var t = position - Math.Floor(position);
        if (!(t > _stops[0].Position))
            return _stops[0].Color;
        for (var index = 1; index < _stops.Length; index++)
        {
            var right = _stops[index];
            if (t > right.Position)
                continue;
            var left = _stops[index - 1];
            var span = right.Position - left.Position;
            return span > 0
                ? ColorRgba.Lerp(left.Color, right.Color, (t - left.Position) / span)
                : right.Color;
        }
        return _stops[^1].Color;
    }
}
