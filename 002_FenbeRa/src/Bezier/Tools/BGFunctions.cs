/*
 * Static 2D geometry helpers for editing Bezier curves built from BezierPt points. They cover
 * vector rotation and scaling, side-of-line tests, point-in-triangle and point-in-quad tests,
 * cubic Bezier evaluation, bounding rectangles found by sampling, distances from a point to lines,
 * segments and curves, Cohen–Sutherland line clipping, a 2x2 matrix, nearest-point search, and
 * reversing or joining curves. Curve-level methods walk consecutive BezierPt pairs and hand each
 * segment to a linear or a sampled curved helper, and those helpers rest on PointsDistance, IsLeft
 * and MathUtils. The only shared value is the read-only _epsilon threshold; ReverseCurve and
 * JoinTwoCurves change the curves and list passed to them.
 */
using Avalonia;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = Avalonia.Point;

namespace FenbeRa.Bezier.Tools
{
    /// <summary>
    /// Every member is static apart from the nested Matrix2x2, so the public constructor holds no
    /// state.
    /// </summary>
    public class BGFunctions
    {
        #region property

        /// <summary>
        /// A single length threshold that every guard against zero or near-zero lengths in this
        /// class uses. The float literal is widened to double.
        /// </summary>
        private static double _epsilon = 1E-06f;

        public BGFunctions()
        {
        }


        #endregion

        #region ----------- Public Methods ----------

        /// <summary>
        /// Rescales vect in place so that its length becomes newLength while its direction stays
        /// the same. For example (3,4) with newLength 10 gives (6,8), and a negative newLength
        /// reverses the direction. A vector shorter than _epsilon is left unchanged, which avoids
        /// dividing by a near-zero length.
        /// </summary>
        public static void SetLength(ref Point vect, double newLength)
        {
            double currLength = LengthOfVect(vect);
            if (currLength >= _epsilon)
            {
                vect = new Point(vect.X * newLength / currLength, vect.Y * newLength / currLength);
            }
        }

        /// <summary>
        /// Applies the standard rotation by angle radians, counterclockwise when Y points up. For
        /// example (1,0) rotated by π/2 gives about (0,1).
        /// </summary>
        public static Point Rotate(Point vect, double angle)
        {
            return new Point(
                vect.X * Math.Cos(angle) - vect.Y * Math.Sin(angle),
                vect.Y * Math.Cos(angle) + vect.X * Math.Sin(angle));
        }

        public static Point Rotate(Vector vect, double angle)
        {
            return new Point(
                vect.X * Math.Cos(angle) - vect.Y * Math.Sin(angle),
                vect.Y * Math.Cos(angle) + vect.X * Math.Sin(angle));
        }

        /// <summary>
        /// Float version of Rotate that works out cosine and sine once and writes the result
        /// through the out parameters.
        /// </summary>
        public static void Rotate(out float outVecX, out float outVecY, float vecX, float vecY, float angle)
        {
            float cosAngle = MathF.Cos(angle);
            float sinAngle = MathF.Sin(angle);
            outVecX = vecX * cosAngle - vecY * sinAngle;
            outVecY = vecY * cosAngle + vecX * sinAngle;
        }

        /// <summary>
        /// Returns 0 when either vector is shorter than _epsilon, so Acos is never fed a division
        /// by zero.
        /// </summary>
        public static double AngleOfVectors(Point vect1, Point vect2)
        {
            double lengthVect1 = LengthOfVect(vect1);
            double lengthVect2 = LengthOfVect(vect2);
            if (lengthVect1 < _epsilon || lengthVect2 < _epsilon) return 0.0;
            double angle = Math.Acos(LengthOfVect(new Point(vect1.X * vect2.X, vect1.Y * vect2.Y)) / (lengthVect1 * lengthVect2));
            // Checks vect2 with IsLeft against the line from the origin through vect1 turned by
            // 90° to (-Y, X). The Acos value is returned on that side and π minus it on the other,
            // so the result stays within [0, π].
            if (IsLeft(new Point(-vect1.Y, vect1.X), vect2)) return angle;
            return Math.PI - angle;
        }

        /// <summary>
        /// Returns true when the cross product of (linePoint1 - point) and (linePoint2 - point) is
        /// positive, meaning the triangle point, linePoint1, linePoint2 winds counterclockwise when
        /// Y points up. Collinear points give false. For example point (0,0), line (1,0)-(0,1)
        /// gives 1·1 - 0·0 = 1, which is true.
        /// </summary>
        public static bool IsLeft(Point point, Point linePoint1, Point linePoint2)
        {
            return 0 < (linePoint1.X - point.X) * (linePoint2.Y - point.Y) - (linePoint2.X - point.X) * (linePoint1.Y - point.Y);
        }

        public static bool IsLeft(float pointX, float pointY, float linePoint1X, float linePoint1Y, float linePoint2X, float linePoint2Y)
        {
            // Casting to double before multiplying keeps the float inputs from losing precision in
            // the cross product.
            return 0 < ((double)linePoint1X - pointX) * ((double)linePoint2Y - pointY) - ((double)linePoint2X - pointX) * ((double)linePoint1Y - pointY);
        }

        public static bool IsInTriangle(Point tp1, Point tp2, Point tp3, Point point)
        {
            // A point is inside when it lies on the same side of all three edges. This first check
            // covers one winding of the triangle and the next covers the other, so the vertex
            // order does not matter.
            if (IsLeft(point, tp1, tp2) && IsLeft(point, tp2, tp3) && IsLeft(point, tp3, tp1)) return true;
            if (!IsLeft(point, tp1, tp2) && !IsLeft(point, tp2, tp3) && !IsLeft(point, tp3, tp1)) return true;
            return false;
        }

        public static bool IsInRect(Point[] points, Point point)
        {
            // Treats points[0..3] as the corners of a quadrilateral in order and tests the point
            // against each edge. The second condition runs the same edges in reverse, so either
            // winding of the corners is accepted. Each call reads all four entries, so the array
            // needs at least four points.
            if (!IsLeft(point, points[0], points[3]) && IsLeft(point, points[1], points[2]) && !IsLeft(point, points[1], points[0]) && IsLeft(point, points[2], points[3])) return true;
            if (!IsLeft(point, points[3], points[0]) && IsLeft(point, points[2], points[1]) && !IsLeft(point, points[0], points[1]) && IsLeft(point, points[3], points[2])) return true;

            return false;
        }

        /// <summary>
        /// Same test as IsLeft(point, linePoint1, linePoint2) with linePoint1 fixed at the origin
        /// and linePoint2 = vect. It asks which side of the line from (0,0) through vect the point
        /// lies on.
        /// </summary>
        public static bool IsLeft(Point point, Point vect)
        {
            return 0 < -point.X * (vect.Y - point.Y) - (vect.X - point.X) * -point.Y;
        }

        public static bool IsLeft(Point point, Vector vect)
        {
            return 0 < -point.X * (vect.Y - point.Y) - (vect.X - point.X) * -point.Y;
        }

        public static bool IsLeft(float pointX, float pointY, float vectX, float vectY)
        {
            return 0 < -pointX * (vectY - pointY) - (vectX - pointX) * -pointY;
        }

        /// <summary>
        /// Evaluates a cubic Bezier at parameter f with the Bernstein weights a, b, c, d, which
        /// always add up to 1. For example f = 0.5 gives 0.125, 0.375, 0.375, 0.125. Point2 and
        /// point3 are the control points, and f = 0 and f = 1 return point1 and point4.
        /// </summary>
        public static Point PointInBezierCurve(double f, Point point1, Point point2, Point point3, Point point4)
        {
            double a = (1.0 - f) * (1.0 - f) * (1.0 - f);
            double b = 3.0 * f * (1.0 - f) * (1.0 - f);
            double c = 3.0 * f * f * (1.0 - f);
            double d = f * f * f;
            return new Point(a * point1.X + b * point2.X + c * point3.X + d * point4.X,
                             a * point1.Y + b * point2.Y + c * point3.Y + d * point4.Y);
        }

        /// <summary>
        /// Finds the bounds of the curve by sampling it rather than solving for its extremes.
        /// Anchors whose chord is shorter than _epsilon give a zero-size rect at point1, whatever
        /// the control points are.
        /// </summary>
        public static Rect GetMarginRectByBezierCurve(Point point1, Point point2, Point point3, Point point4)
        {
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            double dist = PointsDistance(point1, point4);
            if (dist < _epsilon)
            {
                return new Rect(point1.X, point1.Y, 0, 0);
            }

            // The step scales with the chord length. For example a chord of 10 gives dt = 0.1 and
            // samples t = 0.1 … 0.9. The end points t = 0 and t = 1 are never sampled, so callers
            // add the anchors themselves, as GetMarginRectByBezierCurve(BezierCurve) does.
            double dt = dist * 0.01;
            for (double t = dt; t < 1.0; t += dt)
            {
                Point p = PointInBezierCurve(t, point1, point2, point3, point4);
                if (p.X < minX) minX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (maxX < p.X) maxX = p.X;
                if (maxY < p.Y) maxY = p.Y;
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Widens running bounds so they include one point. Top and bottom hold the minimum and
        /// maximum Y, so Y grows toward the bottom here.
        /// </summary>
        public static void ModifyMarginsRectByLine(ref double left, ref double right, ref double top, ref double bottom, BezierPt point)
        {
            if (point.X < left) left = point.X;
            if (point.Y < top) top = point.Y;
            if (right < point.X) right = point.X;
            if (bottom < point.Y) bottom = point.Y;
        }

        /// <summary>
        /// Builds the segment's four control points from point1's Main and Right handles and
        /// point2's Left and Main. It then merges the sampled rect of that segment into the running
        /// bounds.
        /// </summary>
        public static void ModifyMarginsRectByBezierCurve(ref double left, ref double right, ref double top, ref double bottom, BezierPt point1, BezierPt point2)
        {
            Rect rect = GetMarginRectByBezierCurve(new Point(point1.Main.X, point1.Main.Y), new Point(point1.Right.X, point1.Right.Y),
                                                   new Point(point2.Left.X, point2.Left.Y), new Point(point2.Main.X, point2.Main.Y));
            if (rect.Left < left) left = rect.Left;
            if (rect.Top < top) top = rect.Top;
            if (right < rect.Right) right = rect.Right;
            if (bottom < rect.Bottom) bottom = rect.Bottom;
        }

        /// <summary>
        /// Bounds start inverted at MaxValue and MinValue so the first point sets them. The first
        /// pass folds in every anchor. The second pass adds the sampled interior of each segment
        /// whose starting point is marked Curved, so a segment's type is read from its first point.
        /// </summary>
        public static Rect GetMarginRectByBezierCurve(BezierCurve bc)
        {
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < bc.Points.Count; i++)
            {
                ModifyMarginsRectByLine(ref minX, ref maxX, ref minY, ref maxY, bc.Points[i]);
            }

            for (int i = 0; i < bc.Points.Count - 1; i++)
            {
                if (bc.Points[i].Type == BezierPt.SegmentType.Curved)
                {
                    ModifyMarginsRectByBezierCurve(ref minX, ref maxX, ref minY, ref maxY, bc.Points[i], bc.Points[i + 1]);
                }
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        public static double LengthOfVect(Point vect)
        {
            return Math.Sqrt(vect.X * vect.X + vect.Y * vect.Y);
        }

        public static double PointsDistance(Point point1, Point point2)
        {
            return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y));
        }

        public static float PointsDistance(float point1x, float point1y, float point2x, float point2y)
        {
            return MathF.Sqrt((point2x - point1x) * (point2x - point1x) + (point2y - point1y) * (point2y - point1y));
        }

        public static double PointsDistance(PointF point1, PointF point2)
        {
            return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y));
        }

        public static double PointsDistance(BezierPt point1, Point point2)
        {
            return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y));
        }

        public static double PointsDistance(BezierPt point1, BezierPt point2)
        {
            return Math.Sqrt((point2.X - point1.X) * (point2.X - point1.X) + (point2.Y - point1.Y) * (point2.Y - point1.Y));
        }

        /// <summary>
        /// Measures a segment's arc length. A linear start point returns the chord between the two
        /// Main points. Otherwise the curve is split into max(2, chord / fractionLength) equal
        /// parameter steps and the chord lengths are added up. For example a chord of 10 with
        /// fractionLength 2 gives 5 steps at t = 0, 0.2, …, 1.
        /// </summary>
        public static double Length(BezierPt pt1, BezierPt pt2, double fractionLength)
        {
            if (pt1.IsLinear)
            {
                return PointsDistance(pt1.Main, pt2.Main);
            }
            double dist = PointsDistance(pt1.Main, pt2.Main);
            int steps = Math.Max(2, (int)(dist / fractionLength));
            double length = 0;
            for (int step = 0; step < steps; step++)
            {
                float t = (float)step / (float)steps;
                float ti = (float)(step + 1) / (float)steps;
                float x1;
                float y1;
                float x2;
                float y2;
                // Passes pt1.Main, pt1.Left, pt1.Right and pt2.Main to
                // MathUtils.GetPointOnBezierCurve in that order. Each loop pass works out both
                // ends of its step, so shared points are computed twice.
                MathUtils.GetPointOnBezierCurve(out x1, out y1, pt1.Main.X, pt1.Main.Y, pt1.Left.X, pt1.Left.Y, pt1.Right.X, pt1.Right.Y, pt2.Main.X, pt2.Main.Y, t);
                MathUtils.GetPointOnBezierCurve(out x2, out y2, pt1.Main.X, pt1.Main.Y, pt1.Left.X, pt1.Left.Y, pt1.Right.X, pt1.Right.Y, pt2.Main.X, pt2.Main.Y, ti);
                length += PointsDistance(x1, y1, x2, y2);
            }

            return length;
        }

        public static bool GetIntersection(ref Point intersect, Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
        {
            Point lineVect1 = line1Point2 - line1Point1;
            Point lineVect2 = line2Point2 - line2Point1;

            if ((lineVect1.Y * lineVect2.X - lineVect2.Y * lineVect1.X) != 0)
            {
                double t1 = (lineVect1.X * (line2Point1.Y - line1Point1.Y) + lineVect1.Y * (line1Point1.X - line2Point1.X)) / (lineVect1.Y * lineVect2.X - lineVect2.Y * lineVect1.X);
                intersect = new Point(line2Point1.X + lineVect2.X * t1, line2Point1.Y + lineVect2.Y * t1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Distance from a point to the segment, not to the infinite line. Line1 is the segment
        /// direction (dx,dy) turned to (-dy,dx). The two IsLeft calls test the point against the
        /// perpendiculars through each end point to decide which end it lies beyond.
        /// </summary>
        public static double LineDistance(Point point, Point linePoint1, Point linePoint2)
        {
            Point line1 = new Point(linePoint1.Y - linePoint2.Y, linePoint2.X - linePoint1.X);

            // For segment (0,0)-(10,0) this test is true when X < 0, so the distance to linePoint1
            // is returned. For example point (-3,4) gives 5.
            if (!BGFunctions.IsLeft(point, new Point(linePoint1.X, linePoint1.Y), new Point(linePoint1.X + line1.X, linePoint1.Y + line1.Y)))
            {
                // True when the point projects between the ends, which gives the perpendicular
                // distance |cross| / length. For example point (5,3) on segment (0,0)-(10,0) gives
                // |10·(0-3)| / 10 = 3. A point past linePoint2 falls to the else branch and gets
                // the distance to linePoint2.
                if (BGFunctions.IsLeft(point, new Point(linePoint2.X, linePoint2.Y), new Point(linePoint2.X + line1.X, linePoint2.Y + line1.Y)))
                {
                    double l = BGFunctions.PointsDistance(linePoint1, linePoint2);
                    if (l < BGFunctions._epsilon) return 0;
                    return Math.Abs((linePoint2.X - linePoint1.X) * (linePoint1.Y - point.Y) - (linePoint1.X - point.X) * (linePoint2.Y - linePoint1.Y)) / l;
                }
                else
                {
                    return BGFunctions.PointsDistance(linePoint2, point);
                }
            }
            else
            {
                return BGFunctions.PointsDistance(linePoint1, point);
            }
        }

        /// <summary>
        /// Perpendicular distance to the infinite line through point1 and point2, as |cross| /
        /// length. Coincident points closer than _epsilon give 0 instead of a division by zero.
        /// </summary>
        public static double StraightLineAbsDistance(Point point, Point point1, Point point2)
        {
            double length = BGFunctions.PointsDistance(point1, point2);
            if (length < BGFunctions._epsilon) return 0;
            return Math.Abs((point2.X - point1.X) * (point1.Y - point.Y) - (point1.X - point.X) * (point2.Y - point1.Y)) / length;
        }

        public static float StraightLineAbsDistance(float pointX, float pointY, float point1x, float point1y, float point2x, float point2y)
        {
            float length = BGFunctions.PointsDistance(point1x, point1y, point2x, point2y);
            if (length < BGFunctions._epsilon) return 0;
            return MathF.Abs((point2x - point1x) * (point1y - pointY) - (point1x - pointX) * (point2y - point1y)) / length;
        }

        /// <summary>
        /// Signed version of StraightLineAbsDistance, where the sign shows which side of the line
        /// the point is on. For example point (5,3) against line (0,0)-(10,0) gives (10·(0-3) -
        /// (0-5)·0) / 10 = -3.
        /// </summary>
        public static double StraightLineDistance(Point point, Point point1, Point point2)
        {
            double length = BGFunctions.PointsDistance(point1, point2);
            if (length < BGFunctions._epsilon) return 0;
            return (((point2.X - point1.X) * (point1.Y - point.Y) - (point1.X - point.X) * (point2.Y - point1.Y)) / length);
        }

        public static float StraightLineDistance(float pointX, float pointY, float point1X, float point1Y, float point2X, float point2Y)
        {
            float length = BGFunctions.PointsDistance(point1X, point1Y, point2X, point2Y);
            if (length < BGFunctions._epsilon) return 0;
            return (((point2X - point1X) * (point1Y - pointY) - (point1X - pointX) * (point2Y - point1Y)) / length);
        }

        public static double LineDistance(Point point, BezierPt point1, BezierPt point2)
        {
            return LineDistance(point, new Point(point1.X, point1.Y), new Point(point2.X, point2.Y));
        }

        /// <summary>
        /// A linear start point takes the square root of MathUtils.DistFromLinePow2 between the two
        /// Main points. A curved segment is split into max(2, arc length / fractionLength) steps,
        /// and the smallest value over the pieces is kept, using the same control point order as
        /// Length. A fractionLength below _epsilon returns 0.
        /// </summary>
        public static double BezierCurveSegmentDistance(Point point, BezierPt pt1, BezierPt pt2, double fractionLength)
        {
            if (pt1.IsLinear)
            {
                return MathF.Sqrt(MathUtils.DistFromLinePow2(pt1.Main.X, pt1.Main.Y, pt2.Main.X, pt2.Main.Y, (float)point.X, (float)point.Y));
            }
            double length = Length(pt1, pt2, fractionLength);
            if (fractionLength < _epsilon) return 0;
            double minimum = double.MaxValue;
            int steps = Math.Max(2, (int)(length / fractionLength));
            for (int step = 0; step < steps; step++)
            {
                float t = (float)step / (float)steps;
                float ti = (float)(step + 1) / (float)steps;
                float x1;
                float y1;
                float x2;
                float y2;
                MathUtils.GetPointOnBezierCurve(out x1, out y1, pt1.Main.X, pt1.Main.Y, pt1.Left.X, pt1.Left.Y, pt1.Right.X, pt1.Right.Y, pt2.Main.X, pt2.Main.Y, t);
                MathUtils.GetPointOnBezierCurve(out x2, out y2, pt1.Main.X, pt1.Main.Y, pt1.Left.X, pt1.Left.Y, pt1.Right.X, pt1.Right.Y, pt2.Main.X, pt2.Main.Y, ti);
                double dist = MathF.Sqrt(MathUtils.DistFromLinePow2(x1, y1, x2, y2, (float)point.X, (float)point.Y));
                if (dist < minimum)
                {
                    minimum = dist;
                }
            }

            return minimum;
        }

        /// <summary>
        /// Returns the smallest distance to any segment, picking LineDistance or
        /// BezierCurveSegmentDistance by the type of each segment's first point. A curve with fewer
        /// than two points has no segments and returns double.MaxValue.
        /// </summary>
        public static double BezierCurveDistance(Point point, BezierCurve curve, double partLength)
        {
            double minimum = double.MaxValue;
            double d;
            for (int i = 0; i < curve.Count - 1; i++)
            {
                if (curve[i].Type == BezierPt.SegmentType.Linear)
                {
                    d = LineDistance(point, curve[i], curve[i + 1]);
                }
                else
                {
                    d = BezierCurveSegmentDistance(point, curve[i], curve[i + 1], partLength);
                }

                if (d < minimum)
                {
                    minimum = d;
                }
            }

            return minimum;
        }

        /// <summary>
        /// Cohen–Sutherland line clipping against an axis-aligned Rect.
        /// </summary>
        public static class Clipping
        {

            /// <summary>
            /// Bit flags for the outcode. Top and Bottom cannot both be set, and neither can Right
            /// and Left. A code of None means the point is inside.
            /// </summary>
            public enum Type : int
            {
                None = 0,
                Top = 1,
                Bottom = 2,
                Right = 4,
                Left = 8
            }

            /// <summary>
            /// The Bottom and Right edges count as outside (&gt;=), while the Top and Left edges
            /// count as inside. The Top flag is set when Y is at or beyond rect.Bottom.
            /// </summary>
            public static Type FindRegion(Rect rect, Point point)
            {
                Type code = Type.None;

                if (point.Y >= rect.Bottom)
                    code |= Type.Top;     // above the clip window
                else if (point.Y < rect.Top)
                    code |= Type.Bottom; // below the clip window

                if (point.X >= rect.Right)
                    code |= Type.Right;  // to the right of clip window
                else if (point.X < rect.Left)
                    code |= Type.Left;   // to the left of clip window

                return code;
            }

            /// <summary>
            /// Clips the segment to rect and writes the clipped end points to the ref parameters
            /// only when some part of it lies inside. Segments shorter than _epsilon are rejected
            /// up front. Each pass moves one outside end point onto the edge it crosses and
            /// recomputes its code, until both codes are None or both share a side.
            /// </summary>
            public static bool CutLine(ref Point cutPoint1, ref Point cutPoint2, Point point1, Point point2, Rect rect)
            {
                if (BGFunctions.PointsDistance(point1, point2) < BGFunctions._epsilon) return false;

                Type regPt1 = FindRegion(rect, point1);
                Type regPt2 = FindRegion(rect, point2);
                Type region;

                bool accept = false;
                while (true)
                {
                    // If both endpoints lie within rectangle
                    if ((regPt1 == 0) && (regPt2 == 0))
                    {
                        accept = true;
                        break;
                    }

                    // Both endpoints lie outside on the same side of the rectangle
                    if ((regPt1 & regPt2) != 0)
                    {
                        break;
                    }

                    Point nextPoint = new Point();
                    // The end point that is still outside is moved. The other end cannot carry the
                    // same bit, since the shared-side check would already have stopped the loop,
                    // so the Y or X difference used as the divisor below is nonzero.
                    region = regPt1 != 0 ? regPt1 : regPt2;

                    if ((region & Type.Top) != 0)
                    {
                        // The point is set just inside rect.Bottom, by 1% of the height.
                        // FindRegion treats Y == rect.Bottom as outside, so a point placed exactly
                        // on that edge would never be accepted. The Right edge gets the same
                        // offset below.
                        nextPoint = new Point(point1.X + (point2.X - point1.X) * (rect.Bottom - point1.Y) / (point2.Y - point1.Y), rect.Bottom - rect.Height / 100);
                    }
                    else if ((region & Type.Bottom) != 0)
                    {
                        // Top and Left are inclusive edges, so the crossing point can sit exactly
                        // on them. For example rect (0,0,10,10) and segment (-5,5)-(5,5) move the
                        // first point to (0,5) and then accept (0,5)-(5,5).
                        nextPoint = new Point(point1.X + (point2.X - point1.X) * (rect.Top - point1.Y) / (point2.Y - point1.Y), rect.Top);
                    }
                    else if ((region & Type.Right) != 0)
                    {
                        nextPoint = new Point(rect.Right - rect.Width / 100, point1.Y + (point2.Y - point1.Y) * (rect.Right - point1.X) / (point2.X - point1.X));
                    }
                    else if ((region & Type.Left) != 0)
                    {
                        nextPoint = new Point(rect.Left, point1.Y + (point2.Y - point1.Y) * (rect.Left - point1.X) / (point2.X - point1.X));
                    }

                    // Only one end point can match region in a pass, because both matching the
                    // same nonzero code would have ended the loop at the shared-side check.
                    if (region == regPt1)
                    {
                        point1 = new Point(nextPoint.X, nextPoint.Y);
                        regPt1 = FindRegion(rect, point1);
                    }
                    if (region == regPt2)
                    {
                        point2 = new Point(nextPoint.X, nextPoint.Y);
                        regPt2 = FindRegion(rect, point2);
                    }
                }

                if (accept)
                {
                    cutPoint1 = new Point(point1.X, point1.Y);
                    cutPoint2 = new Point(point2.X, point2.Y);
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// 2x2 matrix stored in row-major order as [a11, a12, a21, a22]. The parameterless
        /// constructor makes the identity.
        /// </summary>
        public class Matrix2x2
        {
            /// <summary>
            /// The array is public and can be changed directly. TransformPoint reads it on each
            /// call.
            /// </summary>
            public double[] values = new double[4];

            public Matrix2x2()
            {
                values[0] = 1.0;
                values[1] = 0.0;
                values[2] = 0.0;
                values[3] = 1.0;
            }
            public Matrix2x2(double a11, double a12, double a21, double a22)
            {
                values[0] = a11;
                values[1] = a12;
                values[2] = a21;
                values[3] = a22;
            }

            public static Matrix2x2 IdentityMatrix()
            {
                return new Matrix2x2(1, 0, 0, 1);
            }

            /// <summary>
            /// Multiplies the matrix by the column vector (X, Y). For example the matrix (0,-1,1,0)
            /// maps (1,0) to (0,1).
            /// </summary>
            public Point TransformPoint(Point point)
            {
                return new Point(values[0] * point.X + values[1] * point.Y, values[2] * point.X + values[3] * point.Y);
            }

            public Point TransformPoint(Vector vect)
            {
                return new Point(values[0] * vect.X + values[1] * vect.Y, values[2] * vect.X + values[3] * vect.Y);
            }
        }

        #endregion

        #region ----------- Private Methods ----------

        /// <summary>
        /// Solves for t1 along segment 1 and t2 along segment 2. The segments intersect when both
        /// lie in [0,1], end points included. Parallel or collinear segments have a zero
        /// denominator and return false. The math runs in float after casting.
        /// </summary>
        private static bool AreSegmentsIntersecting(Point line1Point1, Point line1Point2, Point line2Point1, Point line2Point2)
        {
            float numerator = (float)((line1Point1.Y - line2Point1.Y) * (line2Point2.X - line2Point1.X) - (line1Point1.X - line2Point1.X) * (line2Point2.Y - line2Point1.Y));
            float denominator = (float)((line1Point2.X - line1Point1.X) * (line2Point2.Y - line2Point1.Y) - (line1Point2.Y - line1Point1.Y) * (line2Point2.X - line2Point1.X));
            if (denominator == 0) return false;
            float t1 = numerator / denominator;
            numerator = (float)((line1Point1.Y - line2Point1.Y) * (line1Point2.X - line1Point1.X) - (line1Point1.X - line2Point1.X) * (line1Point2.Y - line1Point1.Y));
            float t2 = numerator / denominator;
            if (t1 < 0 || t1 > 1 || t2 < 0 || t2 > 1) return false;
            return true;
        }

        #endregion

        #region points
        /// <summary>
        /// Returns a vector with |X| == |Y|, equal to the larger of the two magnitudes, that keeps
        /// the signs of the input's quadrant. For example (3,-5) gives (5,-5). A zero X counts as
        /// positive, so (0,-4) gives (4,-4).
        /// </summary>
        public static Vector ToVectWithEqualXY(Vector vect)
        {
            if (vect.X < 0)
            {
                if (vect.Y < 0)
                {
                    if (vect.X < vect.Y)
                        vect = new Vector(vect.X, vect.X);
                    else
                        vect = new Vector(vect.Y, vect.Y);
                }
                else
                {
                    if (-vect.X < vect.Y)
                        vect = new Vector(-vect.Y, vect.Y);
                    else
                        vect = new Vector(vect.X, -vect.X);
                }
            }
            else
            {
                if (vect.Y < 0)
                {
                    if (vect.X < -vect.Y)
                        vect = new Vector(-vect.Y, vect.Y);
                    else
                        vect = new Vector(vect.X, -vect.X);
                }
                else
                {
                    if (vect.X < vect.Y)
                        vect = new Vector(vect.Y, vect.Y);
                    else
                        vect = new Vector(vect.X, vect.X);
                }
            }

            return vect;
        }

        /// <summary>
        /// Keeps every point within maxDistance, the limit included, in input order and with
        /// duplicates.
        /// </summary>
        public static List<Point> NearPointsToPoints(Point nearToPoint, double maxDistance, List<Point> points)
        {
            List<Point> ret = new List<Point>();
            foreach (Point point in points)
            {
                if (PointsDistance(point, nearToPoint) <= maxDistance)
                    ret.Add(point);
            }

            return ret;
        }

        /// <summary>
        /// An empty list returns (0,0). When distances tie, the first point in the list wins
        /// because the comparison is strict.
        /// </summary>
        public static Point NearestPointToPoints(Point nearToPoint, List<Point> points)
        {
            Point nearestPoint = new Point(0, 0);
            double minimalDist = double.MaxValue, dist;
            foreach (Point point in points)
            {
                dist = PointsDistance(point, nearToPoint);
                if (dist < minimalDist)
                {
                    minimalDist = dist;
                    nearestPoint = point;
                }
            }

            return nearestPoint;
        }

        /// <summary>
        /// An empty list returns -1. When distances tie, the lowest index wins.
        /// </summary>
        public static int IndexOfNearestPointToPoints(Point nearToPoint, List<Point> points)
        {
            int retIndex = -1;
            double minimalDist = double.MaxValue, dist;
            for (int index = 0; index < points.Count; index++)
            {
                dist = PointsDistance(points[index], nearToPoint);
                if (dist < minimalDist)
                {
                    minimalDist = dist;
                    retIndex = index;
                }
            }

            return retIndex;
        }
        #endregion

        #region Bezier curves join
        /// <summary>
        /// Reverses the point order in place. Each segment type is stored on its start point, so
        /// after reversal point i takes the type of point i+1, which started the same segment
        /// before. Left and Right handles are swapped so they still face their segments. The last
        /// point keeps its type and handles unchanged.
        /// </summary>
        public static void ReverseCurve(ref BezierCurve curve)
        {
            curve.Points.Reverse();
            for (int i = 0; i < curve.Count - 1; i++)
            {
                curve.Points[i].Type = curve.Points[i + 1].Type;
                PointF tPt1 = curve.Points[i].Left;
                PointF tPt2 = new PointF(tPt1.X, tPt1.Y);
                curve.Points[i].Left = curve.Points[i].Right;
                curve.Points[i].Right = tPt2;
            }
        }

        /// <summary>
        /// Merges curve2 into curve1 at the ends nearest joinPoint and removes curve2 from curves.
        /// A revert flag is true when that curve's first point is nearer joinPoint than its last.
        /// The point from curve2 at the join is dropped, so the join uses curve1's point. The
        /// return value is the index of that join point in curve1 after merging.
        /// </summary>
        public static int JoinTwoCurves(List<BezierCurve> curves, BezierCurve curve1, BezierCurve curve2, Point joinPoint)
        {
            bool revert1 = false;
            if (PointsDistance(curve1.Points[0], joinPoint) < PointsDistance(curve1.Points[curve1.Count - 1], joinPoint)) revert1 = true;
            bool revert2 = false;
            if (PointsDistance(curve2.Points[0], joinPoint) < PointsDistance(curve2.Points[curve2.Count - 1], joinPoint)) revert2 = true;
            joinPoint = new Point(0, joinPoint.Y);
            int xres;
            // Both start points meet, so curve2 is reversed and all its points but the last are
            // prepended. Inserting at 0 while walking down from Count-2 keeps their order. The
            // join index equals the number of points inserted.
            if (revert1 && revert2)
            {
                xres = curve2.Count - 1;
                ReverseCurve(ref curve2);
                for (int i = curve2.Count - 2; 0 <= i; i--)
                {
                    curve1.Points.Insert(0, curve2.Points[i]);
                }
            }
            else if (!revert1 && revert2)
            {
                xres = curve1.Count - 1;
                for (int i = 1; i < curve2.Count; i++)
                {
                    curve1.Points.Add(curve2.Points[i]);
                }
            }
            else if (revert1 && !revert2)
            {
                xres = curve2.Count - 1;
                for (int i = curve2.Count - 2; 0 <= i; i--)
                {
                    curve1.Points.Insert(0, curve2.Points[i]);
                }
            }
            else
            {
                // Both end points meet, so curve2 is reversed and appended from index 1.
                // ReverseCurve leaves the handles of its final point unswapped, so the new last
                // point of curve1 has its Left and Right swapped here.
                xres = curve1.Count - 1;
                ReverseCurve(ref curve2);
                for (int i = 1; i < curve2.Count; i++)
                {
                    curve1.Points.Add(curve2.Points[i]);
                }

                int index = curve1.Count - 1;
                PointF tPt1 = curve1.Points[index].Left;
                curve1.Points[index].Left = curve1.Points[index].Right;
                curve1.Points[index].Right = tPt1;
            }

            // The join changes curve1 and the shared BezierPt objects in place, and the caller's
            // list loses curve2.
            curves.Remove(curve2);
            EZLogger.Info($"ConnectionPointTrigger: ok");
            return xres;
        }

        #endregion
    }
}
