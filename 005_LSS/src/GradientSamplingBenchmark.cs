/*
 * Builds ten million random points and stores the same coordinates in three sample types. It then
 * times three versions of a green-to-blue gradient colour lookup, one per sample type, and logs
 * each elapsed time through EZLogger. The Point-based path uses the double helpers. The
 * PixelSample and VertexSample paths use float overloads and read the coordinates from the cached
 * float fields. Every lookup depends on the static points that RunBenchmark assigns first, so none
 * of the GetColorForPos overloads gives meaningful results before it runs.
 */
using System.Collections.Generic;
using System.Threading;
using Avalonia;
using FenbeRa.Bezier.Tools;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

public sealed class GradientSamplingBenchmark
{
    /// <summary>
    /// Gradient geometry shared by every lookup: p1 and p2 fix the gradient's direction and unit
    /// length, and RunBenchmark must set them before any colour lookup.
    /// </summary>
    private static Point p1;
    private static Point p2;
    private static Point p3;
    /// <summary>
    /// Float copies of the point coordinates, read by the float ProportionOf overload so the
    /// variant paths need no Point.
    /// </summary>
    private static float p1x;
    private static float p1y;
    private static float p2x;
    private static float p2y;
    private static float p3x;
    private static float p3y;
    private static float p4x;
    private static float p4y;

    public static void RunBenchmark()
    {
        p1 = new Point(1, 0);
        p2 = new Point(0, 0);
        p3 = new Point(0, 1);

        p1x = (float)p1.X;
        p1y = (float)p1.Y;
        p2x = (float)p2.X;
        p2y = (float)p2.Y;
        p3x = (float)p3.X;
        p3y = (float)p3.Y;

        System.Random random = new System.Random();

        ColorPalette l = new ColorPalette();

        int num = 10000000;
        // Amplitude scales the output alpha; in the Point path a fully opaque stop gives 255 * 127
        // / 256 = 126.
        byte a = 127;

        l.AddColor(0f, FenbeRa.Performance.ColorRGBWs.Green);
        l.AddColor(1f, FenbeRa.Performance.ColorRGBWs.Blue);

        // All three lists get identical coordinates per index, so each timed loop processes the
        // same input.
        List<PointSample> xyOriginal = new List<PointSample>();
        List<PixelSample> xyPixels = new List<PixelSample>();
        List<VertexSample> xyVertices = new List<VertexSample>();

        for (int j = 0; j < num; j++)
        {
            // random.Next(0, 65001) yields 0..65000, so dividing by 65001 gives coordinates from 0
            // up to about 0.99998, never exactly 1.
            float normx = ((float)random.Next(0, 65001)) / (65001f);
            float normy = ((float)random.Next(0, 65001)) / (65001f);

            xyOriginal.Add(new PointSample(new System.Drawing.PointF(normx, normy)));
            xyPixels.Add(new PixelSample(new PlanarPoint(normx, normy)));
            xyVertices.Add(new VertexSample(normx, normy));
        }

        // Only the lookup loop lies between Restart and the log call, so each logged delta covers
        // a single variant.
        CodeReport timerOriginal = new CodeReport();
        timerOriginal.Restart();

        for (int i = 0; i < num; i++)
        {
            var item = xyOriginal[i];

            if (MathUtils.IsInRange(item.GetX(), 0f, 1f) && MathUtils.IsInRange(item.GetY(), 0f, 1f))
            {
                xyOriginal[i] = new PointSample((System.Drawing.PointF)item, GetColorForPos(new Point(item.Location.X, item.Location.Y), l, a));
            }
        }

        EZLogger.Info($"Original code: {timerOriginal.GetSavedDeltaTime()}");

        CodeReport timerNew1 = new CodeReport();
        timerNew1.Restart();

        for (int i = 0; i < num; i++)
        {
            var item = xyPixels[i];

            if (item.Position.X >= 0 && item.Position.Y <= 1 && item.Position.Y >= 0 && item.Position.Y <= 1)
            {
                // The updated local is stored back at index i, so the list holds the result
                // whether the sample type is a value or a reference type.
                GetColorForPos(ref item, l, a);
                xyPixels[i] = item;
            }
        }

        EZLogger.Info($"New code - variant 1: {timerNew1.GetSavedDeltaTime()}");

        CodeReport timerNew2 = new CodeReport();
        timerNew2.Restart();

        for (int i = 0; i < num; i++)
        {
            var item = xyVertices[i];

            if (item.X >= 0 && item.Y <= 1 && item.Y >= 0 && item.Y <= 1)
            {
                GetColorForPos(ref item, l, a);
                xyVertices[i] = item;
            }
        }

        EZLogger.Info($"New code - variant 2: {timerNew2.GetSavedDeltaTime()}");

        Thread.Sleep(10000);
    }

    /// <summary>
    /// Gives where targetPoint falls between pointA and pointB as a fraction: A = 0.2, B = 0.6,
    /// target 0.5 gives 0.3 / 0.4 = 0.75.
    /// </summary>
    private static double ProportionPoint(double pointA, double pointB, double targetPoint)
    {
        return (targetPoint - pointA) / (pointB - pointA);
    }

    /// <summary>
    /// The step is truncated toward zero by the int cast: from 0 to 255 at 0.5 gives 0 + (int)127.5
    /// = 127.
    /// </summary>
    private static byte ProportionByte(byte bytePoint1, byte bytePoint2, double targetPoint)
    {
        byte result = (byte)(bytePoint1 + (int)((bytePoint2 - bytePoint1) * targetPoint));
        return result;
    }

    /// <summary>
    /// Divides the distance that StraightLineDistance returns for xy, measured against the line
    /// through p2 and RotatedPoint(), by the length from p1 to p2.
    /// </summary>
    private static double ProportionOf(Point xy)
    {
        double distance = BGFunctions.StraightLineDistance(xy, p2, RotatedPoint());
        double distanceA = BGFunctions.PointsDistance(p1, p2);
        return distance / distanceA;
    }

    private static ColorRGBW GetColorForPos(Point xy, ColorPalette l, byte amplitude)
    {
        float proportion = (float)ProportionOf(xy);
        proportion = MathUtils.FloatModulo(proportion, 1);

        // With two stops, proportion 0.7 gives index 1, which the next check pulls back to 0 so
        // index + 1 stays a valid stop.
        int index = (int)((l.GetColors().Count) * proportion);

        if (l.GetColors().Count <= 1)
        {
            return new ColorRGBW();
        }

        if (index >= l.GetColors().Count - 1)
        {
            index = l.GetColors().Count - 2;
        }

        MathUtils.PutToRange(ref index, 0, l.GetColors().Count - 1);

        ColorRGBW acolor = l.GetColors()[index].GetColor();
        ColorRGBW bcolor = l.GetColors()[index + 1].GetColor();

        // Rescales the global proportion to the span between the chosen pair of stops; with stops
        // at 0 and 1 it is unchanged.
        proportion = (float)ProportionPoint((float)l.GetColors()[index].GetPosition(), (float)l.GetColors()[index + 1].GetPosition(), proportion);

        byte alpha = ProportionByte(acolor.A, bcolor.A, proportion);
        byte r = ProportionByte(acolor.R, bcolor.R, proportion);
        byte g = ProportionByte(acolor.G, bcolor.G, proportion);
        byte b2 = ProportionByte(acolor.B, bcolor.B, proportion);
        byte w = ProportionByte(acolor.W, bcolor.W, proportion);

        // The alpha argument comes last; the interpolated alpha is scaled by amplitude / 256 using
        // integer division.
        ColorRGBW c = new ColorRGBW(r, g, b2, w, (byte)(((alpha * amplitude) / 256)));

        return c;
    }

    /// <summary>
    /// Turns the direction p2 - p1 a quarter turn, (dx, dy) to (dy, -dx), and adds it to p2: with
    /// p1 (1,0) and p2 (0,0) the direction (-1,0) gives (0,1).
    /// </summary>
    private static Point RotatedPoint()
    {
        Vector direction = (Vector)(p2 - p1);
        return new Point(p2.X + direction.Y, p2.Y - direction.X);
    }

    private static float ProportionPoint(float pointA, float pointB, float targetPoint)
    {
        return (targetPoint - pointA) / (pointB - pointA);
    }

    private static byte ProportionByte(byte bytePoint1, byte bytePoint2, float targetPoint)
    {
        return (byte)(bytePoint1 + (int)((bytePoint2 - bytePoint1) * targetPoint));
    }

    /// <summary>
    /// Keeps the interpolated value as an unrounded float, so the caller can multiply it by the
    /// amplitude before casting to byte.
    /// </summary>
    private static float ProportionValue(byte bytePoint1, byte bytePoint2, float targetPoint)
    {
        return bytePoint1 + (bytePoint2 - bytePoint1) * targetPoint;
    }

    private static float ProportionOf(float x, float y)
    {
        float distance = BGFunctions.StraightLineDistance(x, y, p2x, p2y, p4x, p4y);
        float distanceA = BGFunctions.PointsDistance(p1x, p1y, p2x, p2y);
        return distance / distanceA;
    }

    /// <summary>
    /// Float counterpart of the Point lookup that writes the colour into the sample. When there are
    /// fewer than two stops it sets Transparent.
    /// </summary>
    private static void GetColorForPos(ref PixelSample sample, ColorPalette l, float amplitude)
    {
        float proportion = ProportionOf(sample.Position.X, sample.Position.Y);
        proportion = MathUtils.FloatModulo2(proportion, 1f);

        EnhancedList<PositionedColor> colors = l.GetColors();
        int count = colors.Count;

        if (count <= 1)
        {
            sample.Color = ColorRGBWs.Transparent;
            return;
        }

        int index = (int)(count * proportion);

        if (index >= count - 1)
        {
            index = count - 2;
        }

        // A negative proportion would give a negative index, so it is raised to the first stop.
        if (index < 0)
        {
            index = 0;
        }
        else if (index > count - 1)
        {
            index = count - 1;
        }

        PositionedColor a = colors[index];
        PositionedColor b = colors[index + 1];

        ColorRGBW acolor = a.GetColor();
        ColorRGBW bcolor = b.GetColor();

        proportion = ProportionPoint(a.GetPosition().ToFloat(), b.GetPosition().ToFloat(), proportion);

        // Colour channels are truncated per channel. Alpha is interpolated as a float, multiplied
        // by amplitude and then cast to byte.
        sample.Color = new ColorRGBW(
            ProportionByte(acolor.R, bcolor.R, proportion),
            ProportionByte(acolor.G, bcolor.G, proportion),
            ProportionByte(acolor.B, bcolor.B, proportion),
            ProportionByte(acolor.W, bcolor.W, proportion),
            (byte)(ProportionValue(acolor.A, bcolor.A, proportion) * amplitude));
    }

    /// <summary>
    /// Same algorithm as the PixelSample overload but writes the five channel fields directly. With
    /// fewer than two stops every channel is set to 0.
    /// </summary>
    private static void GetColorForPos(ref VertexSample sample, ColorPalette l, float amplitude)
    {
        float proportion = ProportionOf(sample.X, sample.Y);
        proportion = MathUtils.FloatModulo2(proportion, 1f);

        EnhancedList<PositionedColor> colors = l.GetColors();
        int count = colors.Count;

        if (count <= 1)
        {
            sample.R = 0;
            sample.G = 0;
            sample.B = 0;
            sample.W = 0;
            sample.A = 0;
            return;
        }

        int index = (int)(count * proportion);

        if (index >= count - 1)
        {
            index = count - 2;
        }

        if (index < 0)
        {
            index = 0;
        }
        else if (index > count - 1)
        {
            index = count - 1;
        }

        PositionedColor a = colors[index];
        PositionedColor b = colors[index + 1];

        ColorRGBW acolor = a.GetColor();
        ColorRGBW bcolor = b.GetColor();

        proportion = ProportionPoint(a.GetPosition().ToFloat(), b.GetPosition().ToFloat(), proportion);

        sample.R = ProportionByte(acolor.R, bcolor.R, proportion);
        sample.G = ProportionByte(acolor.G, bcolor.G, proportion);
        sample.B = ProportionByte(acolor.B, bcolor.B, proportion);
        sample.W = ProportionByte(acolor.W, bcolor.W, proportion);
        sample.A = (byte)(ProportionValue(acolor.A, bcolor.A, proportion) * amplitude);
    }
}
