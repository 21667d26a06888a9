/*
 * Tests whether a point lies inside a triangle by finding which side of each edge it falls on,
 * using a cross-product sign.
 */
using Avalonia;
using SkiaSharp;

namespace FenbeRa.Mathematics;

public static class Triangle
{
    public static double Sign(SKPoint p1, SKPoint p2, SKPoint p3)
    {
        return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
    }

    public static bool PointInTriangle(SKPoint pt, SKPoint t1, SKPoint t2, SKPoint t3)
    {
        double d1, d2, d3;

        // sens des points
        d1 = Sign(pt, t1, t2);
        d2 = Sign(pt, t2, t3);
        d3 = Sign(pt, t3, t1);

        bool b1 = d1 < 0;
        bool b2 = d2 < 0;
        bool b3 = d3 < 0;

        // Matching signs on all three edges mean inside for either vertex winding; a zero (point
        // on an edge) is grouped with the positives.
        return ((b1 == b2) && (b2 == b3));
    }
}
