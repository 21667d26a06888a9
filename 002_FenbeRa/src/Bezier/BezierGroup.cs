/*
 * A concrete group of BezierCurve whose Clone deep-copies it by cloning each curve, in order, into
 * a new group. Because BezierCurve.Clone recomputes lengths, every copied curve is ready for
 * position lookups.
 */
using FenbeRa.Bezier;

namespace FenbeRa.Bezier
{
    public class BezierGroup : AbstractBezierGroup<BezierCurve>
    {
        //=============================================================================
        //ОСНОВНЫЕ ФУНКЦИИ КЛАССА
        //=============================================================================
        public BezierGroup() : base()
        { }

        #region Работа с переменными
        public override BezierGroup Clone()
        {
            BezierGroup result = new();
            foreach (BezierCurve curve in curves)
                result.Curves.Add(curve.Clone());
            return result;
        }
        #endregion
    }
} //namespace FenbeRa.Bezier
