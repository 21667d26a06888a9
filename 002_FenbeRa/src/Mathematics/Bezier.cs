/*
 * Evaluates cubic and quadratic Bezier curves and turns them into polylines or approximate
 * lengths. The polyline converters split a segment at t = 0.5 with De Casteljau's midpoint
 * construction and recurse until a distance test falls below a threshold. The recursive helpers
 * return only interior points in curve order, or null when no split is needed, and the public
 * wrappers add the two end points. The length functions sample the curve at evenly spaced t values
 * and sum the steps between samples. Versions exist for System.Drawing PointF and Point and for
 * SkiaSharp SKPoint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;

namespace FenbeRa.Mathematics
{
    /// <summary>
    /// Functions for Bezier curves
    /// </summary>
    public class Bezier
    {
        public Bezier() { }

        /// <summary>
        /// Compute a bezier
        /// </summary>
        /// <param name="t"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        public static float CubicBezier(float t, float p0, float p1, float p2, float p3)
        {
            // Bernstein form of a cubic in one coordinate: t = 0 gives p0 and t = 1 gives p3. t =
            // 0.5 gives (p0 + 3·p1 + 3·p2 + p3) / 8, so 0, 4, 4, 0 gives 3.
            float u = 1-t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }
        /// <summary>
        /// Compute a bezier
        /// </summary>
        /// <param name="t"></param>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        public static double CubicBezier(double t, double p0, double p1, double p2, double p3)
        {
            // Same polynomial in double precision, used by WPFCount4BezierLength.
            double u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }

        /// <summary>
        /// Convert a 4 points bezier segement in polyline
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="pointDistanceToReach"></param>
        public static void Bezier4DeCasteljau(PointF p1, PointF p2, PointF p3, PointF p4, float pointDistanceToReach, 
            out List<PointF> finalPoints)
        {
            // The result always starts with p1 and ends with p4. When the helper returns null,
            // only those two points are produced. Example: p1 (0,0), p2 (0,4), p3 (10,4), p4
            // (10,0) with distance 6 gives (0,0), (5,3), (10,0), since each half's chord, about
            // 5.83, is below 6.
            finalPoints = ConvertBezier4Segment(p1, p2, p3, p4, pointDistanceToReach);
            if (finalPoints != null)
            {
                finalPoints.Insert(0, p1);
                finalPoints.Add(p4);
            }
            else
            {
                finalPoints = new List<PointF>();
                finalPoints.Add(p1);
                finalPoints.Add(p4);
            }
        }

        /// <summary>
        /// Convert a 4 points bezier segment to polyline
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="pointDistanceToReach"></param>
        /// <returns></returns>
        public static List<PointF> ConvertBezier4Segment(PointF p1, PointF p2, PointF p3, PointF p4, float pointDistanceToReach)
        {
            List<PointF> points = new List<PointF>();

            // Compares squared lengths to avoid a square root. A threshold of zero or less never
            // passes this test, so recursion ends only for a positive value. Only the chord is
            // checked, so a segment whose end points coincide returns null however far its control
            // points reach.
            if (Distances.SquarePtDistance(p1, p4) < (pointDistanceToReach * pointDistanceToReach))
            { 
                return null;
            }

            // One split at t = 0.5: p12 is the midpoint of p2 and p3, p23 of p1 and p2, and p34 of
            // p3 and p4. p23_12 and p34_12 are the next midpoints, and p1234 is the curve point at
            // t = 0.5.
            PointF p12 = new PointF((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2); // Point between p2 and p3
            PointF p23 = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            PointF p23_12 = new PointF((p23.X + p12.X) / 2, (p23.Y + p12.Y) / 2);
            PointF p34 = new PointF((p3.X + p4.X) / 2, (p3.Y + p4.Y) / 2);
            PointF p34_12 = new PointF((p34.X + p12.X) / 2, (p34.Y + p12.Y) / 2);
            PointF p1234 = new PointF((p23_12.X + p34_12.X) / 2, (p23_12.Y + p34_12.Y) / 2);

            // The left half has control points p1, p23, p23_12, p1234 and the right half p1234,
            // p34_12, p34, p4; each call returns only its interior points.
            List<PointF> finalPoints1 = ConvertBezier4Segment(p1, p23, p23_12, p1234, pointDistanceToReach);
            List<PointF> finalPoints2 = ConvertBezier4Segment(p1234, p34_12, p34, p4, pointDistanceToReach);

            points = new List<PointF>();

            if (finalPoints1 != null)
            {
                for (int i = 0; i < finalPoints1.Count; i++)
                { 
                    points.Add(finalPoints1[i]);
                }
            }

            // Order is left interior points, the split point, then right interior points, so the
            // list runs from p1 toward p4 without either end.
            points.Add(p1234);

            if (finalPoints2 != null)
            {
                for (int i = 0; i < finalPoints2.Count; i++)
                {
                    points.Add(finalPoints2[i]);
                }
            }

            return points;
        }

        public static void WPFBezier4DeCasteljau(SKPoint p1, SKPoint p2, SKPoint p3, SKPoint p4, double pointDistanceToReach,
            out List<SKPoint> finalPoints)
        {
            // Same flow as Bezier4DeCasteljau, with SkiaSharp points and a double threshold.
            finalPoints = WPFConvertBezier4Segment(p1, p2, p3, p4, pointDistanceToReach);
            if (finalPoints != null)
            {
                finalPoints.Insert(0, p1);
                finalPoints.Add(p4);
            }
            else
            {
                finalPoints = new List<SKPoint>();
                finalPoints.Add(p1);
                finalPoints.Add(p4);
            }
        }

        private static List<SKPoint> WPFConvertBezier4Segment(SKPoint p1, SKPoint p2, SKPoint p3, SKPoint p4, double pointDistanceToReach)
        {
            List<SKPoint> points = new List<SKPoint>();

            // Same stopping rule as ConvertBezier4Segment, including the need for a positive
            // threshold.
            if (Distances.SquarePtDistance(p1, p4) < pointDistanceToReach * pointDistanceToReach)
            {
                return null;
            }

            // Here p12, p23 and p34 are the midpoints of consecutive control points, p123 and p234
            // the second-level midpoints, and p1234 the curve point at t = 0.5.
            SKPoint p23 = new SKPoint((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2);
            SKPoint p12 = new SKPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            SKPoint p123 = new SKPoint((p12.X + p23.X) / 2, (p12.Y + p23.Y) / 2);
            SKPoint p34 = new SKPoint((p3.X + p4.X) / 2, (p3.Y + p4.Y) / 2);
            SKPoint p234 = new SKPoint((p34.X + p23.X) / 2, (p34.Y + p23.Y) / 2);
            SKPoint p1234 = new SKPoint((p123.X + p234.X) / 2, (p123.Y + p234.Y) / 2);

            List<SKPoint> finalPoints1 = WPFConvertBezier4Segment(p1, p12, p123, p1234, pointDistanceToReach);
            List<SKPoint> finalPoints2 = WPFConvertBezier4Segment(p1234, p234, p34, p4, pointDistanceToReach);

            points = new List<SKPoint>();

            if (finalPoints1 != null)
            {
                for (int i = 0; i < finalPoints1.Count; i++)
                {
                    points.Add(finalPoints1[i]);
                }
            }
            points.Add(p1234);
            if (finalPoints2 != null)
            {
                for (int i = 0; i < finalPoints2.Count; i++)
                {
                    points.Add(finalPoints2[i]);
                }
            }

            return points;
        }

        public static double WPFCount4BezierLength(int bezierCountLengthDensity,
            SKPoint p1, SKPoint p2, SKPoint p3, SKPoint p4)
        {
            // The sum is accumulated in float even though the result is returned as double.
            float length = 0;
            SKPoint newPoint = new SKPoint(0, 0);
            SKPoint lastPoint = new SKPoint(0, 0);
            // Takes bezierCountLengthDensity + 1 samples from t = 0 to t = 1 and adds the
            // Vectors.VectorSize of each step from the previous sample. Density 2 means t = 0,
            // 0.5, 1 and two steps, while a density of 0 or less adds nothing and returns 0.
            for (int i = 0; i <= bezierCountLengthDensity; i++)
            {
                double t = (double)i / (double)bezierCountLengthDensity;
                newPoint.X = (float)CubicBezier(t, p1.X, p2.X, p3.X, p4.X);
                newPoint.Y = (float)CubicBezier(t, p1.Y, p2.Y, p3.Y, p4.Y);
                if ((i > 0))
                {
                    length = length + (float)(Vectors.VectorSize(newPoint.X - lastPoint.X, newPoint.Y - lastPoint.Y));
                }
                lastPoint = newPoint;
            }
            return length;
        }
        public static float Count4BezierLength(int bezierCountLengthDensity, 
            PointF p1, PointF p2, PointF p3, PointF p4)
        {
            float length = 0;
            PointF newPoint = new PointF(0, 0);
            PointF lastPoint = new PointF(0, 0);
            // Same sampling as WPFCount4BezierLength, computed in float with PointF.
            for (int i = 0; i <= bezierCountLengthDensity; i++)
            {
                float t = (float)i / (float)bezierCountLengthDensity;
                newPoint.X = (float)CubicBezier(t, p1.X, p2.X, p3.X, p4.X);
                newPoint.Y = (float)CubicBezier(t, p1.Y, p2.Y, p3.Y, p4.Y);
                if ((i>0))
                { 
                    length = length + (float)(Vectors.VectorSize(newPoint.X - lastPoint.X, newPoint.Y - lastPoint.Y));
                }
                lastPoint = newPoint;
            }
            return length;
        }


        public static float Count3Bezier(float t, float p0, float p1, float p2)
        {
            // Quadratic Bernstein form: t = 0 gives p0, t = 1 gives p2, and t = 0.5 gives (p0 +
            // 2·p1 + p2) / 4.
            return ((1 - t) * (1 - t) * p0 + 2 * t * (1 - t) * p1 + t * t * p2);
        }


        public static float Count3BezierLength(int bezierCountLengthDensity, Point pt1, Point pt2, Point pt3)
        {
            float length = 0;
            Point newPoint = pt1;
            Point lastPoint = newPoint;
            float t;
            // Starts at pt1 and samples t = i / density for i from 1 to density - 1. Each
            // coordinate is truncated to int because System.Drawing.Point holds integers, and a
            // density of 1 or less returns 0.
            for (int i = 1; i < bezierCountLengthDensity; i++)
            {
                t = (float)i / (float)bezierCountLengthDensity;

                newPoint.X = (int)(Count3Bezier(t, pt1.X, pt2.X, pt3.X));
                newPoint.Y = (int)(Count3Bezier(t, pt1.Y, pt2.Y, pt3.Y));
                length = length + (float)(Vectors.VectorSize(newPoint.X - lastPoint.X, newPoint.Y - lastPoint.Y));
                lastPoint = newPoint;
            }

            return length;
        }

        public static void Bezier3DeCasteljau(Point p1, Point p2, Point p3, float pointDistanceToGet, out Point[] finalPoints)
        {
            // Returns an array that starts with p1 and ends with p3; with no interior points it
            // holds just those two.
            List<Point> points = ConvertBezier3Segment(p1, p2, p3, pointDistanceToGet);

            if (points != null)
            {
                points.Insert(0, p1);
                points.Add(p3);
                finalPoints = new Point[points.Count];
                points.CopyTo(finalPoints);
            }
            else
            { 
                finalPoints = new Point[2];
                finalPoints[0] = p1;
                finalPoints[1] = p3;
            }
        }
        static List<Point> ConvertBezier3Segment(Point p1, Point p2, Point p3, float pointDistanceToReach)
        {
            List<Point> points = new List<Point>(); 

            // Stops when p1 and the control point p2 are closer than the threshold, comparing
            // squared distances. A threshold of zero or less never stops the recursion.
            if (((Math.Pow(p1.X - p2.X,2) + Math.Pow(p1.Y - p2.Y,2)) < (pointDistanceToReach * pointDistanceToReach)))
            {
                return null;
            }

            // Integer midpoints are truncated by division: p12 lies between p1 and p2, p23 between
            // p2 and p3, and p is their midpoint, the curve point at t = 0.5 up to rounding.
            // Example: (0,0), (4,8), (8,0) gives p12 (2,4), p23 (6,4) and p (4,4).
            Point p12 = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
            Point p23 = new Point((p2.X + p3.X) / 2, (p2.Y + p3.Y) / 2);
            Point p = new Point((p12.X + p23.X) / 2, (p12.Y + p23.Y) / 2);

            // The halves are p1, p12, p and p, p23, p3; their interior points surround p in the
            // result.
            List<Point> finalPoints1 = ConvertBezier3Segment(p1, p12, p, pointDistanceToReach);
            List<Point> finalPoints2 = ConvertBezier3Segment(p, p23, p3, pointDistanceToReach);

            points = new List<Point>();
            if (finalPoints1 != null)
            {
                for (int i = 0; i < finalPoints1.Count; i++)
                {
                    points.Add(finalPoints1[i]);
                }
            }
            points.Add(p);
            if (finalPoints2 != null)
            {
                for (int i = 0; i < finalPoints2.Count; i++)
                {
                    points.Add(finalPoints2[i]);
                }
            }

            return points;
        }

    }
}
