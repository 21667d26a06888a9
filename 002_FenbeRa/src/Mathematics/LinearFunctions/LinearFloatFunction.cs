using System.Collections.Generic;
using System.Drawing;

namespace FenbeRa.Mathematics.LinearFunctions
{
    /// <summary>
    /// Piecewise linear function on float key points inside AreaRect, the float counterpart of
    /// Laser.LinearFunction; KeyPoints are kept sorted by X, with one point per X.
    /// </summary>
    public class LinearFloatFunction
    {
        private RectangleF areaRect;
        private PointF[] keyPoints = new PointF[0];

        public LinearFloatFunction(RectangleF areaRect)
        {
            this.areaRect = areaRect;
        }

        public RectangleF AreaRect
        {
            get { return areaRect; }
            set { areaRect = value; }
        }

        public PointF[] KeyPoints => keyPoints;

        /// <summary>
        /// Inserts a point in X order; a point outside AreaRect is refused, and one at an X that
        /// already has a point only moves that point to the new Y.
        /// </summary>
        public bool AddPoint(PointF pt)
        {
            if (pt.X < areaRect.Left || areaRect.Right < pt.X || pt.Y < areaRect.Top || areaRect.Bottom < pt.Y)
            {
                return false;
            }

            var points = new List<PointF>(keyPoints);
            int index = 0;
            while (index < points.Count && points[index].X < pt.X)
            {
                index++;
            }

            if (index < points.Count && points[index].X == pt.X)
            {
                points[index] = pt;
            }
            else
            {
                points.Insert(index, pt);
            }

            keyPoints = points.ToArray();
            return true;
        }

        /// <summary>
        /// Takes the given points as the new key points.
        /// </summary>
        public void ApplyKeyPoints(PointF[] points)
        {
            keyPoints = points;
        }
    }
}
