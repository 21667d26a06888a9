using System;
using System.Drawing;
using SkiaSharp;

namespace FenbeRa.Mathematics
{
    public class Vectors
    {
        public Vectors()
        {
        }

        /// <summary>
        /// calculates the vector size in 2D. returns a double.
        /// </summary>
        public static double VectorSize(double x, double y)
        {

            // For example, (3, 4) gives 5.
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// calculates the vector size. returns a float.
        /// </summary>
        public static float VectorSize(float x, float y)
        {

            // The squares are summed in float precision before widening, so the double conversion
            // adds no accuracy.
            return (float)Math.Sqrt((double)(x * x + y * y));
        }

        /// <summary>
        /// calculates size of a Point.
        /// </summary>
        public static double VectorSize(Point pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        /// <summary>
        /// calculates size of a PointF.
        /// </summary>
        public static float VectorSize(PointF pt)
        {

            return Vectors.VectorSize(pt.X, pt.Y);
        }

        /// <summary>
        /// calculates size of a PointF.
        /// </summary>
        public static float VectorSizePointF(PointF pt)
        {

            return VectorSize(pt.X, pt.Y);
        }

        /// <summary>
        /// returns float dot product of vector (ax;ay) and (bx, by).
        /// </summary>
        public static float DotProduct(float ax, float ay, float bx, float by)
        {
            return ax * bx + ay * by;
        }

        /// <summary>
        /// returns dot product of vector (ax;ay) and (bx, by).
        /// </summary>
        public static double DotProduct(double ax, double ay, double bx, double by)
        {
            return ax * bx + ay * by;
        }

        /// <summary>
        /// calculates dotProduct of 2 SKPoint's.
        /// </summary>
        public static double DotProduct(SKPoint pt1, SKPoint pt2)
        { //actually not correct name because SKPoint is a Vector.
            return pt1.X * pt2.X + pt1.Y * pt2.Y;
        }

        /// <summary>
        /// calculates dotProduct of 2 points.
        /// </summary>
        public static int DotProduct(Point pt1, Point pt2)
        {
            return pt1.X * pt2.X + pt1.Y * pt2.Y;
        }

        /// <summary>
        /// calculates angle in radians between two given vectors.
        /// </summary>
        public static double VectorAngleInRad(int v1x, int v1y, int v2x, int v2y)
        {
            return VectorAngleInRad(new SKPoint(v1x, v1y), new SKPoint(v2x, v2y));
        }

        /// <summary>
        /// calculates angle in radians between two given vectors.
        /// </summary>
        public static double VectorAngleInRad(SKPoint vec1, SKPoint vec2)
        {

            var a = VectorSize(vec1) * VectorSize(vec2);

            // If either vector has zero length, 0 is returned instead of dividing by zero.
            if (Math.Abs(a) < 0.0001f)
            {
                return 0;
            }
            else
            {

                double cosAngle = DotProduct(vec1, vec2) / a;
                // Rounding can push the ratio slightly past ±1, where Math.Acos returns NaN, so it
                // is clamped first.
                MathUtils.PutToRange(ref cosAngle, -1, 1);
                // The result is always in [0, π] and carries no direction. For example, (1, 0) and
                // (0, 1) give dot 0 and size product 1, so Acos(0) = π/2.
                return Math.Acos(cosAngle);
            }
        }

        /// <summary>
        /// calculates angle in radians between two given vectors.
        /// </summary>
        public static double VectorAngleInRad(float v1x, float v1y, float v2x, float v2y)
        {

            double a = VectorSize(v1x, v1y) * VectorSize(v2x, v2y);

            // If either vector has zero length, 0 is returned instead of dividing by zero.
            if (Math.Abs(a) < 0.0001f)
            {
                return 0;
            }
            else
            {
                double cosAngle = DotProduct(v1x, v1y, v2x, v2y) / a;
                // The clamp keeps Math.Acos from returning NaN when rounding lands just outside
                // [-1, 1].
                MathUtils.PutToRange(ref cosAngle, -1, 1);
                return Math.Acos(cosAngle);
            }
        }

        /// <summary>
        /// calculates angle in radians between two given vectors.
        /// </summary>
        public static double VectorAngleInRad(double v1x, double v1y, double v2x, double v2y)
        {
            var a = VectorSize(v1x, v1y) * VectorSize(v2x, v2y);

            // If either vector has zero length, 0 is returned instead of dividing by zero.
            if (Math.Abs(a) < 0.0001f)
            {
                return 0;
            }
            else
            {
                double cosAngle = DotProduct(v1x, v1y, v2x, v2y) / a;
                MathUtils.PutToRange(ref cosAngle, -1, 1);
                return Math.Acos(cosAngle);
            }
        }

        /// <summary>
        /// calculates size of SKPoint.
        /// </summary>
        public static double VectorSize(SKPoint pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        /// <summary>
        /// returns whether v1 vector is to the left of v2.
        /// </summary>
        public static bool V1IsLeftOfV2(SKPoint v1, SKPoint v2)
        {
            // For example, v1 = (0, 1) and v2 = (1, 0) give 1*1 - 0*0 = 1 > 0, so the result is
            // true. Parallel vectors give 0, so the result is false.
            return (v1.Y * v2.X) - (v1.X * v2.Y) > 0; // zy * vx - zx * vy > 0
            /* minus the cross product of perp(z) and v */
        }

        /// <summary>
        /// returns whether v1 vector is to the left of v2.
        /// </summary>
        public static bool V1IsLeftOfV2(float zx, float zy, float vx, float vy)
        {
            return zy * vx - zx * vy > 0; //zy * vx - zx * vy > 0
                                          /* minus the cross product of perp(z) and v */
        }

        /// <summary>
        /// makes the (vectorX, vectorY) vector be orthogonal to it's position.
        /// contract: returns output orthogonal (0;0) to (vectorX;vectorY).
        /// </summary>
        public static void MakeOrthogonal(ref float vectorX, ref float vectorY)
        {

            // (x, y) becomes (-y, x), which has the same length and is perpendicular.
            float zX = -vectorY;
            float zY = vectorX;

            // With z = (-y, x), the test computes x*x + y*y. That is positive for any nonzero
            // vector, so the result becomes (y, -x). A zero vector stays at zero.
            if (V1IsLeftOfV2(zX, zY, vectorX, vectorY))
            { //the resulting vector's position needs to be checked. If first vector is greater, return the resulting vector. else return the negated vector.
                zX = -zX;
                zY = -zY;
            }

            vectorX = zX;
            vectorY = zY;

        }

        /// <summary>
        /// Calculates the parmater t of orthogonal projection of c on vector (aX;aY) -> (bX;bY). 
        /// The projection equals aX + t(bX-aX)
        /// </summary>
        public static float OrthogonalProjectionParam(float ax, float ay, float bx, float by, float cx, float cy)
        {
            // If both ends are equal, the denominator below would be zero.
            if (ax == bx && ay == by)
            {
                return -1; // Projection onto a single point is undefined.
            }

            float abX = bx - ax;
            float abY = by - ay;

            // t = (c - a)·(b - a) / |b - a|². For example, a = (0, 0), b = (2, 0), c = (1, 5)
            // gives 2 / 4 = 0.5. Values outside [0, 1] mean the projection falls outside the
            // segment.
            return ((cx - ax) * abX + (cy - ay) * abY) / (abX * abX + abY * abY);
        }

        /// <summary>
        /// Calculates the parmater t of orthogonal projection of c on vector (aX;aY) -> (bX;bY). 
        /// The projection equals aX + t(bX-aX)
        /// </summary>
        public static float OrthogonalProjectionParam(PointF a, PointF b, PointF c)
        {
            return OrthogonalProjectionParam(a.X, a.Y, b.X, b.Y, c.X, c.Y);
        }

        /// <summary>
        /// Rotates the vector (x;y) by angle in radians, which cos and sin are known values.
        /// </summary>
        public static void Rotate(ref float x, ref float y, float cosAngle, float sinAngle)
        {

            // Temporaries are needed because both new coordinates read the old x and y.
            float tmpx = x * cosAngle - y * sinAngle;
            float tmpy = x * sinAngle + y * cosAngle;
            x = tmpx;
            y = tmpy;
        }

        /// <summary>
        /// Rotates the vector (x;y) by angle in radians, which cos and sin are known values.
        /// </summary>
        public static void Rotate(ref double x, ref double y, double cosAngle, double sinAngle)
        {

            // Temporaries are needed because both new coordinates read the old x and y.
            double tmpx = x * cosAngle - y * sinAngle;
            double tmpy = x * sinAngle + y * cosAngle;
            x = tmpx;
            y = tmpy;
        }

    }
}
