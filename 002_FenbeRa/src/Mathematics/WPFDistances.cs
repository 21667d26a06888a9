using System;
using System.Linq;
using Avalonia;
using SkiaSharp;

namespace FenbeRa.Mathematics
{
    /// <summary>
    /// Calculations for distances within wpf Geometry classes. 
    /// </summary>
    public static class WPFDistances
    {
        /// <summary>
        /// Checks if a given point (ptx;pty) is maxDist away (or closer) from line segment (ax,ay) -> (bx;by). 
        /// If yes, then return true and also provide the output value of dist - the distance.
        /// it solves the problem of point rotated onto each other and proving whether the point is within the line segment range.
        /// </summary>
        public static bool IsPtCloseFromLineSegment(double ax, double ay, double bx, double by, double ptx, double pty, double maxDist, out double dist)
        {



            // A segment shorter than 1 unit is treated as the single point a, which avoids
            // rotating by an ill-defined angle.
            if (SquarePtDistance(ax, ay, bx, by) < 1)
            { //close to single point
                dist = Math.Sqrt(SquarePtDistance(ax, ay, ptx, pty));
                return dist < maxDist;
            }

            // After the swap ax <= bx, so the angle to (1, 0) below falls in [0, π/2].
            if (ax > bx)
            { //we always call a < b (switch places if not)
                var t = ax; ax = bx; bx = t; t = ay; ay = by; by = t;
            }

            var b1 = Vectors.VectorAngleInRad(bx - ax, by - ay, 1, 0); //we rotate the line to be horizontal

            // The angle is unsigned, so its sign is restored from the vertical direction. b1 then
            // becomes the segment's signed direction angle.
            if (ay > by)
            {
                b1 = -b1;
            }

            //now its a simple rotation around the (ax, ay) point.
            var tx = ptx - ax;
            var ty = pty - ay;

            // Rotating by -b1 places b on the positive x-axis. tx then measures the position along
            // the segment and ty the perpendicular offset.
            Vectors.Rotate(ref tx, ref ty, Math.Cos(-b1), Math.Sin(-b1)); //rotate by angle... obviously rotation by angle of line will rotate it onto y=0.

            var lineSize = Vectors.VectorSize(bx - ax, by - ay);
            dist = Math.Abs(ty);

            // The accepted region is a rectangle extended by maxDist past both ends, not rounded
            // caps. The comparisons are strict, so a point exactly maxDist away is rejected.
            return dist < maxDist && -maxDist < tx && tx < (lineSize + maxDist);
        }

        /// <summary>
        /// returns distance between two points.
        /// </summary>
        public static double PtDistance(SKPoint p1, SKPoint p2)
        {
            return Math.Sqrt(SquarePtDistance(p1, p2));
        }

        /// <summary>
        /// returns square distance between two given points.
        /// </summary>
        public static double SquarePtDistance(SKPoint p1, SKPoint p2)
        {
            return SquarePtDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// returns square distance between two given points.
        /// </summary>
        public static float SquarePtDistance(System.Drawing.PointF p1, System.Drawing.PointF p2)
        {
            float dx = p1.X - p2.X;
            float dy = p1.Y - p2.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// returns square distance between two given points.
        /// </summary>
        public static double SquarePtDistance(double ax, double ay, double bx, double by)
        {
            return Math.Pow(ax - bx, 2) + Math.Pow(ay - by, 2);
        }

    }
}
