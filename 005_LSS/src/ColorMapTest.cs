/*
 * Benchmarks three ways of coloring ten million random points from a two-stop gradient and logs
 * each pass's elapsed milliseconds. RunColorMapTest first fixes the reference points Red, Yel and
 * Blu and caches their coordinates in float fields, which GetSigProj reads, so the float path
 * depends on that setup. For each point, a gradient parameter is taken from a distance measure
 * relative to Yel, divided by the Red–Yel distance and wrapped by 1. That parameter picks two
 * neighbouring stops, is re-expressed between their positions, and each color channel is
 * interpolated linearly. The first pass uses the double-based helpers with Avalonia points, and
 * the other two use float helpers that write into LedPixel and PointStyle values by ref.
 */
using FenbeRa.Bezier.Tools;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Threading;

public sealed class ColorMapTest
{
    private static Avalonia.Point Red;
    private static Avalonia.Point Yel;
    private static Avalonia.Point Blu;

    /// <summary>
    /// Float copies of the reference coordinates, filled by RunColorMapTest so GetSigProj avoids
    /// converting Avalonia doubles on every call.
    /// </summary>
    private static float redX, redY, yelX, yelY, bluX, bluY;
    /// <summary>
    /// Passed to BGFunctions.StraightLineDistance as the second line point in GetSigProj.
    /// </summary>
    private static float shiftX;
    private static float shiftY;

    public static void RunColorMapTest()
    {
        // With Red at (1,0) and Yel at the origin, the Red–Yel distance is 1, so the distance
        // ratios below come out unscaled.
        Red = new Avalonia.Point(1, 0);
        Yel = new Avalonia.Point(0, 0);
        Blu = new Avalonia.Point(0, 1);

        redX = (float)Red.X;
        redY = (float)Red.Y;
        yelX = (float)Yel.X;
        yelY = (float)Yel.Y;
        bluX = (float)Blu.X;
        bluY = (float)Blu.Y;

        {
            var random = new Random();

            var gradient = new ColorGradient();
            gradient.SetByStops_NotAnimated(0f, ColorRGBWs.Green);
            gradient.SetByStops_NotAnimated(1f, ColorRGBWs.Blue);

            int pointsCount = 10_000_000;
            byte alpha = 127;

            // Three parallel lists hold the same coordinates in different containers; they are
            // built before any timer starts, so allocation stays out of the measured times.
            List<ColoredPoint> positions = new List<ColoredPoint>();
            List<LedPixel> positions1 = new List<LedPixel>();
            List<PointStyle> positions2 = new List<PointStyle>();
            for (int i = 0; i < pointsCount; i++)
            {
                // Random.Next(0, 65001) yields 0..65000, so x and y lie in [0, 65000/65001] and
                // every range check in the timed passes succeeds.
                float x = random.Next(0, 65001) / 65001f;
                float y = random.Next(0, 65001) / 65001f;
                positions.Add(new ColoredPoint(new System.Drawing.PointF(x, y)));
                positions1.Add(new LedPixel(new FloatPoint(x, y)));
                positions2.Add(new PointStyle(x, y));
            }

            {
                // Each pass gets its own timer and runs the same gradient lookup over all points,
                // so the logged figures compare only the loop bodies.
                var watcher = new ElapsedTimer2();
                watcher.Start();// starting new stopwathc

                for (int i = 0; i < pointsCount; i++) // Caulculating
                {
                    var position = positions[i];
                    // Only points inside the unit square are recolored; the new ColoredPoint keeps
                    // the position and carries the gradient color.
                    if (MathUtils.IsInRange(position.GetX(), 0f, 1f) && MathUtils.IsInRange(position.GetY(), 0f, 1f))
                        positions[i] = new ColoredPoint((System.Drawing.PointF)position, GradientColorByPos(new Avalonia.Point(position.Position.X, position.Position.Y), gradient, alpha));
                }

                EZLogger.Info($"Original code: {watcher.GetElapsedMilliseconds()}");
            }

            {
                var watcher = new ElapsedTimer2();
                watcher.Start();// starting new stopwathc

                for (int i = 0; i < pointsCount; i++) // Caulculating
                {
                    LedPixel pos = positions1[i];

                    // Check
                    if (pos.Position.X >= 0 && pos.Position.Y <= 1 && pos.Position.Y >= 0 && pos.Position.Y <= 1)
                    {
                        // The color is written into the local copy through ref, and assigning it
                        // back at index i stores the result in the list when LedPixel is a value
                        // type.
                        GradientColorByPosGood(ref pos, gradient, alpha);
                        positions1[i] = pos;
                    }
                }

                EZLogger.Info($"New code - variant 1: {watcher.GetElapsedMilliseconds()}");
            }
            {
                var watcher = new ElapsedTimer2();
                watcher.Start();// starting new stopwathc

                for (int i = 0; i < pointsCount; i++) // Caulculating
                {
                    PointStyle pos = positions2[i];

                    // Check
                    if (pos.X >= 0 && pos.Y <= 1 && pos.Y >= 0 && pos.Y <= 1)
                    {
                        // Same write-back pattern as the LedPixel pass, applied to PointStyle.
                        GradientColorByPosGood_struct(ref pos, gradient, alpha);
                        positions2[i] = pos;
                    }
                }

                EZLogger.Info($"New code - variant 2: {watcher.GetElapsedMilliseconds()}");
            }

            // Blocks the calling thread for ten seconds before returning.
            Thread.Sleep(10_000);
        }
    }

    /// <summary>
    /// Gives where pnx lies between p1x and p2x as a fraction: p1x 0.25, p2x 0.75 and pnx 0.5 give
    /// 0.5. Equal p1x and p2x divide by zero.
    /// </summary>
    static double GetBorderParameter(double p1x, double p2x, double pnx)
    {
        return (pnx - p1x) / (p2x - p1x);
    }

    /// <summary>
    /// Linear blend truncated toward zero: p1 0, p2 255, parameter 0.5 gives 0 + (int)127.5 = 127.
    /// The sum is cast to byte, so parameter 1.2 gives 306, which wraps to 50 instead of clamping.
    /// </summary>
    static byte GetColorComponentByBorderParameter(byte p1, byte p2, double parameter)
    {
        return (byte)(p1 + (int)((p2 - p1) * parameter));
    }

    /// <summary>
    /// Takes the BGFunctions.StraightLineDistance result for p against the line through Yel and the
    /// perpendicular point, and divides it by the Red–Yel distance to express it as a fraction of
    /// that span.
    /// </summary>
    static double StraightLineDistance(Avalonia.Point p)
    {
        var dist1 = BGFunctions.StraightLineDistance(p, Yel, GetPerpendicularPoint());
        var dist2 = BGFunctions.PointsDistance(Red, Yel);
        return dist1 / dist2;
    }

    /// <summary>
    /// The distance fraction is wrapped by 1 and scaled by the stop count to pick a stop index. The
    /// index is clamped so that lpos + 1 exists, and the fraction is then re-expressed between
    /// those two stops' positions. Five channels are interpolated from it. Fewer than two stops
    /// give a default ColorRGBW.
    /// </summary>
    private static FenbeRa.Performance.ColorRGBW GradientColorByPos(Avalonia.Point point, ColorGradient gradient, byte backAlpha)
    {
        float result = (float)StraightLineDistance(point);
        result = MathUtils.FloatModulo(result, 1f);

        // With the two stops of the benchmark, a parameter of 0.7 gives (int)1.4 = 1, which the
        // next check lowers to 0, so lpos is 0 there; three stops and 0.9 give 2, lowered to 1.
        int lpos = (int)(gradient.GetStops().Count * result);
        if (gradient.GetStops().Count <= 1)
        {
            return new FenbeRa.Performance.ColorRGBW();
        }

        if (lpos >= gradient.GetStops().Count - 1)
            lpos = gradient.GetStops().Count - 2;

        MathUtils.PutToRange(ref lpos, 0, gradient.GetStops().Count - 1);

        var p1 = gradient.GetStops()[lpos].GetColor();
        var p2 = gradient.GetStops()[lpos + 1].GetColor();

        result = (float)GetBorderParameter((float)gradient.GetStops()[lpos].GetPosition(), (float)gradient.GetStops()[lpos + 1].GetPosition(), (double)result);

        var A = GetColorComponentByBorderParameter(p1.A, p2.A, (double)result);
        var R = GetColorComponentByBorderParameter(p1.R, p2.R, (double)result);
        var G = GetColorComponentByBorderParameter(p1.G, p2.G, (double)result);
        var B = GetColorComponentByBorderParameter(p1.B, p2.B, (double)result);
        var W = GetColorComponentByBorderParameter(p1.W, p2.W, (double)result);

        return new FenbeRa.Performance.ColorRGBW((byte)R, (byte)G, (byte)B, (byte)W, (byte)(A * backAlpha / 256));
    }

    /// <summary>
    /// Rotates the Red-to-Yel direction a quarter turn and adds it to Yel: direction (-1,0) gives
    /// (0,1), so the line through Yel and this point is perpendicular to Red–Yel.
    /// </summary>
    private static Avalonia.Point GetPerpendicularPoint()
    {
        Avalonia.Vector direction = (Avalonia.Vector)(Yel - Red);
        return new Avalonia.Point(Yel.X + direction.Y, Yel.Y - direction.X);
    }

    /// <summary>
    /// Float overload of the double version above; float arguments resolve to this one.
    /// </summary>
    static float GetBorderParameter(float p1x, float p2x, float pnx)
    {
        float num = pnx - p1x;
        float den = p2x - p1x;
        return num / den;
    }

    static byte GetColorComponentByBorderParameter(byte p1, byte p2, float parameter)
    {
        return (byte)(p1 + (int)((p2 - p1) * parameter));
    }

    /// <summary>
    /// Same blend as GetColorComponentByBorderParameter but left unrounded and without the byte
    /// cast, so the caller can scale it before converting.
    /// </summary>
    static float GetColorComponentValueByBorderParameter(byte p1, byte p2, float parameter)
    {
        return p1 + (p2 - p1) * parameter;
    }

    /// <summary>
    /// Float counterpart of StraightLineDistance that reads the cached coordinate fields instead of
    /// Avalonia points; the denominator is the Red–Yel distance.
    /// </summary>
    static float GetSigProj(float posX, float posY)
    {
        float num = BGFunctions.StraightLineDistance(posX, posY, yelX, yelY, shiftX, shiftY);

        float den = BGFunctions.PointsDistance(redX, redY, yelX, yelY);

        float t = num / den;
        return t;
    }

    /// <summary>
    /// Follows the same stop lookup as GradientColorByPos, but fetches the stop list once into a
    /// local and writes the color into posWithColor; fewer than two stops set it to Transparent.
    /// </summary>
    private static void GradientColorByPosGood(ref LedPixel posWithColor, ColorGradient gradient, float backAlpha)
    {
        float t = GetSigProj(posWithColor.Position.X, posWithColor.Position.Y);
        t = MathUtils.FloatModulo2(t, 1f);

        EnhancedList<PaletteEntry> points = gradient.GetStops();
        var pointsCount = points.Count;
        if (pointsCount <= 1)
        {
            posWithColor.Color = ColorRGBWs.Transparent;
            return;
        }

        int lpos = (int)(pointsCount * t);
        if (lpos >= pointsCount - 1)
            lpos = pointsCount - 2;

        // The upper check above leaves lpos at most count - 2; this clamp lifts a negative product
        // of count and t to 0.
        if (lpos < 0)
            lpos = 0;
        else if (lpos > pointsCount - 1)
            lpos = pointsCount - 1;

        PaletteEntry stop0 = points[lpos];
        PaletteEntry stop1 = points[lpos + 1];

        ColorRGBW p1 = stop0.GetColor();
        ColorRGBW p2 = stop1.GetColor();

        // compute local border parameter between the two stops' Position values
        t = GetBorderParameter(stop0.GetPosition().ToFloat(), stop1.GetPosition().ToFloat(), t);

        posWithColor.Color = new ColorRGBW(
            GetColorComponentByBorderParameter(p1.R, p2.R, t),
            GetColorComponentByBorderParameter(p1.G, p2.G, t),
            GetColorComponentByBorderParameter(p1.B, p2.B, t),
            GetColorComponentByBorderParameter(p1.W, p2.W, t),
            (byte)(GetColorComponentValueByBorderParameter(p1.A, p2.A, t) * backAlpha));
    }

    /// <summary>
    /// Mirrors GradientColorByPosGood but stores the channels in the PointStyle fields; fewer than
    /// two stops zero all five fields.
    /// </summary>
    private static void GradientColorByPosGood_struct(ref PointStyle posWithColor, ColorGradient gradient, float backAlpha)
    {
        float t = GetSigProj(posWithColor.X, posWithColor.Y);
        t = MathUtils.FloatModulo2(t, 1f);

        EnhancedList<PaletteEntry> colorsOfGradient = gradient.GetStops();
        var colorsCount = colorsOfGradient.Count;
        if (colorsCount <= 1)
        {
            posWithColor.Red = 0;
            posWithColor.Green = 0;
            posWithColor.Blue = 0;
            posWithColor.Alpha = 0;
            posWithColor.Mode = 0;
            return;
        }

        // Make sure lpos is at least 0 and at most (colorsCount - 2)
        int lpos = (int)(colorsCount * t);
        if (lpos >= colorsCount - 1)
            lpos = colorsCount - 2;

        if (lpos < 0)
            lpos = 0;
        else if (lpos > colorsCount - 1)
            lpos = colorsCount - 1;

        PaletteEntry stop0 = colorsOfGradient[lpos];
        PaletteEntry stop1 = colorsOfGradient[lpos + 1];

        ColorRGBW p1 = stop0.GetColor();
        ColorRGBW p2 = stop1.GetColor();

        t = GetBorderParameter(stop0.GetPosition().ToFloat(), stop1.GetPosition().ToFloat(), t);

        posWithColor.Red = GetColorComponentByBorderParameter(p1.R, p2.R, t);
        posWithColor.Green = GetColorComponentByBorderParameter(p1.G, p2.G, t);
        posWithColor.Blue = GetColorComponentByBorderParameter(p1.B, p2.B, t);
        posWithColor.Alpha = GetColorComponentByBorderParameter(p1.W, p2.W, t);
        posWithColor.Mode = (byte)(GetColorComponentValueByBorderParameter(p1.A, p2.A, t) * backAlpha);
    }
}
