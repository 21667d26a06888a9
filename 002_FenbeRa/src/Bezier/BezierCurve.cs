/*
 * A concrete curve whose Clone makes a deep copy: each node is cloned into a new curve and the
 * copy's lengths are recomputed, so GetRelPos works on it at once.
 */
using FenbeRa.Bezier;

namespace FenbeRa.Bezier
{
    public class BezierCurve : AbstractBezierCurve
    {
        public BezierCurve() : base()
        { }

        #region Работа с переменными
        public override BezierCurve Clone()
        {
            BezierCurve result = new();
            foreach (var bPt in points)
                result.points.Add(bPt.Clone());
            result.CountLengths();
            return result;
        }
        #endregion
    }
} //namespace FenbeRa.Bezier
