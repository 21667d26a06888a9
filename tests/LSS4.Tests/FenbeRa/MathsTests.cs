using System;
using System.Drawing;
using FenbeRa.Bezier;
using FenbeRa.Mathematics;
using SkiaSharp;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class MathsTests
{
    [Fact]
    public void CurveLengthPositionTriangleAndVectorAngleAreGeometric()
    {
        // An L-shaped curve of two straight 3-4-5 legs: 5 + 5 long, halfway is the corner.
        var curve = new BezierCurve();
        curve.Points.Add(new BezierPt(new PointF(0, 0)));
        curve.Points.Add(new BezierPt(new PointF(3, 4)));
        curve.Points.Add(new BezierPt(new PointF(6, 0)));
        Assert.Equal(10, curve.CountLengths(), 3);
        Assert.True(curve.GetRelPos(0.5f, out PointF mid));
        Assert.Equal(3, mid.X, 3);
        Assert.Equal(4, mid.Y, 3);

        var a = new SKPoint(0, 0); var b = new SKPoint(4, 0); var c = new SKPoint(0, 4);
        Assert.True(Triangle.PointInTriangle(new SKPoint(1, 1), a, b, c));
        Assert.False(Triangle.PointInTriangle(new SKPoint(3, 3), a, b, c));

        Assert.Equal(Math.PI / 2, Vectors.VectorAngleInRad(new SKPoint(2, 0), new SKPoint(0, 5)), 6);
    }
}
