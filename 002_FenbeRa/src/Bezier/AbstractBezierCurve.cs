/*
 * Holds a chain of Bezier nodes in which each node's type decides whether the span to the next
 * node is a straight line or a cubic curve. A cubic span uses that node's Right handle and the
 * next node's Left handle. CountLengths fills the per-segment lengths and the total, and GetRelPos
 * and TotalLength only read those cached values, so CountLengths has to run after the nodes change
 * and before positions are looked up; Load and the derived Clone call it themselves.
 * ConvertToPoints turns the chain into a polyline for drawing, InvertDirection reverses it, and
 * Save and Load move the nodes to and from binary or XML.
 */
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace FenbeRa.Bezier
{
    public abstract class AbstractBezierCurve : ReactiveUI.ReactiveObject
    {
        //переменные
        protected List<BezierPt> points = new();
        /// <summary>
        /// segmentLengths[i] is the length of the span from points[i] to points[i + 1], so after
        /// CountLengths it holds one entry fewer than points; InvertDirection and Clear empty it.
        /// </summary>
        protected List<float> segmentLengths = new();
        /// <summary>
        /// Sum of segmentLengths as of the last CountLengths call; Clear resets it to zero.
        /// </summary>
        protected float totalLength = 0f;


        //=============================================================================
        //ОСНОВНЫЕ ФУНКЦИИ КЛАССА
        //=============================================================================
        public AbstractBezierCurve()
        { }


        //=============================================================================
        //ДОСТУП К ПЕРЕМЕННЫМ
        //=============================================================================
        public abstract AbstractBezierCurve Clone();

        //Узлы
        //Нужно только для чтения, для записи - лучше свои, более специфичные функции
        public List<BezierPt> Points
        {
            get
            {
                // Returns the live list, so edits made through it change the curve without
                // updating the cached lengths.
                return points;
            }
        }


        //-----------------------------------------------------------------------------
        //прямоугольник, ограничивающий кривую
        //-----------------------------------------------------------------------------
        public Avalonia.Rect BoundingRect
        {
            get
            {
                // Only Main node positions are measured and handles are ignored, so a curve that
                // bulges past its nodes can extend outside this rectangle.
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                foreach (BezierPt pt in Points)
                {
                    if (pt.X < minX) minX = pt.X;
                    if (pt.Y < minY) minY = pt.Y;
                    if (pt.X > maxX) maxX = pt.X;
                    if (pt.Y > maxY) maxY = pt.Y;
                }

                return new Avalonia.Rect(minX, minY, maxX - minX, maxY - minY);
            }
        }


        //-----------------------------------------------------------------------------
        //количество точек
        //-----------------------------------------------------------------------------
        public int Count
        {
            get { return points.Count; }
        }


        //-----------------------------------------------------------------------------
        //индексатор
        //-----------------------------------------------------------------------------
        public BezierPt this[int index]
        {
            get
            {
                return points[index];
            }
        }


        //-----------------------------------------------------------------------------
        //длина
        //-----------------------------------------------------------------------------
        public double TotalLength
        {
            get { return totalLength; }
        }


        //-----------------------------------------------------------------------------
        //сравнивает кривые, только занчения точек
        //-----------------------------------------------------------------------------
        public virtual bool Compare(AbstractBezierCurve bc)
        {
            // Nodes must match in count and in position, in order. Handles are compared only on
            // non-linear spans, so two curves that differ just in the handles of straight spans
            // compare equal.
            if (points.Count != bc.points.Count)
                return false;
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].Main != bc.points[i].Main) //если основные точки разные
                    return false;
                // The last node starts no span, so its type and handles play no part.
                if (i == Points.Count - 1) //для последней линии нет нужды в дальнейшей проверке
                    break;
                if (points[i].Type != bc.points[i].Type) //если типы линий не совпадают
                    return false;
                if (points[i].Type != BezierPt.SegmentType.Linear) //разные точки кривой
                {
                    // A curved span uses this node's Right handle and the next node's Left handle,
                    // so both ends are checked.
                    if (points[i].Right != bc.points[i].Right)
                        return false;
                    if (points[i + 1].Left != bc.points[i + 1].Left)
                        return false;
                }
            }
            //если до сих пор все совпадало - возвращаем истину
            return true;
        }


        //-----------------------------------------------------------------------------
        //конвертация в список точек для рисования
        //numPointsOnBezCurve - количество точек в одной кривой биезье
        //-----------------------------------------------------------------------------
        public virtual List<PointF> ConvertToPoints(int numPointsOnBezCurve)
        {
            var result = new List<PointF>();

            //добавляем точки
            for (int i = 0; i < points.Count - 1; i++)
            {
                BezierPt pt = points[i];
                BezierPt pt2 = points[i + 1];
                // A straight span contributes only its start; its end arrives as the start of the
                // next span or as the final point added below.
                if (pt.Type == BezierPt.SegmentType.Linear)
                {
                    result.Add(pt.Main);
                }
                else
                {
                    //длина кривой безье, посчитанная по 16 точкам, делится на numPointsOnBezCurve
                    float segNumber = Mathematics.Bezier.Count4BezierLength(16, pt.Main, pt.Right, pt2.Left, pt2.Main) / numPointsOnBezCurve;
                    var bezPoints = Mathematics.Bezier.ConvertBezier4Segment(pt.Main, pt.Right, pt2.Left, pt2.Main, segNumber);
                    result.AddRange(bezPoints);
                }
            }

            //добавляем последнюю точку
            if (points.Count != 0)
                result.Add(points.Last().Main);

            return result;
        }

        //подсчет длин
        //вызывать каждый раз при изменении координат или отображении кривых
        public double CountLengths()
        {            
            // Example: nodes (0,0) Linear and (3,4) give one entry of 5 and a total of 5.
            segmentLengths.Clear();
            totalLength = 0;

            for (int i = 0; i < points.Count - 1; i++)
            {
                // The starting node's type picks the measure: straight distance for Linear, and
                // the 16-sample estimate for Curved and Smooth.
                if (points[i].Type == BezierPt.SegmentType.Linear)
                    segmentLengths.Add(MathF.Sqrt(Distances.SquarePtDistance(points[i].Main, points[i + 1].Main)));
                else
                    segmentLengths.Add(Mathematics.Bezier.Count4BezierLength(16, points[i].Main, points[i].Right, points[i + 1].Left, points[i + 1].Main));

                totalLength += segmentLengths[i];
            }
            return totalLength;
        }

        //получить относительное положение вдоль сплайна
        public bool GetRelPos(float t, out PointF pt)
        {
            MathUtils.PutToRange(ref t, 0, 1);
            // An empty curve reports failure and returns the origin.
            if (points.Count == 0)
            {
                pt = new(0, 0);
                return false;
            }

            // progress is a distance along the curve, measured with the lengths cached by
            // CountLengths.
            float progress = t * (totalLength);
            float sqLength = 0;
            // The search stops one short of the last segment, so a progress at or beyond the total
            // falls into the last segment. Example: lengths 5 and 10 with t 0.5 give progress 7.5;
            // segment 0 ends at 5, so k becomes 1 with sqLength 5, and p = 2.5 / 10 = 0.25.
            int k;

            //ищем, к какому отрезку относится "текущее положение"
            for (k = 0; k < segmentLengths.Count - 1; k++)
            {
                if (sqLength + segmentLengths[k] > progress)
                    break;
                sqLength += segmentLengths[k];
            }
            float p;
            // A near-zero span would mean dividing by almost nothing, so the position is taken at
            // its start.
            if (segmentLengths[k] <= 0.0001f) p = 0;
            else p = (progress - sqLength) / (segmentLengths[k]);

            MathUtils.PutToRange(ref p, 0, 1);

            // Linear spans interpolate straight between the two nodes; other spans feed p, a
            // fraction of the span's length, into the cubic as its parameter.
            if (points[k].Type == BezierPt.SegmentType.Linear)
                pt = new(points[k].X + p * (points[k + 1].X - points[k].X), points[k].Y + p * (points[k + 1].Y - points[k].Y));
            else
            {
                float dx = Mathematics.Bezier.CubicBezier(p, points[k].Main.X, points[k].Right.X, points[k + 1].Left.X, points[k + 1].Main.X);
                float dy = Mathematics.Bezier.CubicBezier(p, points[k].Main.Y, points[k].Right.Y, points[k + 1].Left.Y, points[k + 1].Main.Y);
                pt = new(dx, dy);
            }
            return true;
        }

        //меняет местами начало и конец сплайна
        public void InvertDirection()
        {
            // Clones are inserted at the front, so bezierChain ends up reversed and the original
            // node objects are left untouched.
            var bezierChain = new EnhancedList<BezierPt>();
            points.ForEach(bezierPt => bezierChain.Insert(0, bezierPt.Clone())); //обратный порядок
            for (int i = 0; i < points.Count; i++)
            {
                var pt = bezierChain[i];
                //меняем местами left и right
                var save = pt.Left;
                pt.Left = pt.Right;
                pt.Right = save;

                // A span's type lives on its starting node. After reversal, the span from new node
                // i to i+1 was started by the old node that now sits at i+1, so its type moves
                // down one place. The loop runs upward, so bezierChain[i + 1] is still unmodified
                // when read. Example: A Curved, B Linear, C becomes C Linear, B Curved, A Linear.
                if (i == points.Count - 1)
                    pt.Type = BezierPt.SegmentType.Linear;
                else
                    pt.Type = bezierChain[i + 1].Type;
            }
            // Cached lengths are dropped; CountLengths must run again before GetRelPos.
            segmentLengths.Clear();
            points = bezierChain;
        }

        //очищает кривую
        public virtual void Clear()
        {
            points.Clear();
            segmentLengths.Clear();
            totalLength = 0f;
        }


        //=============================================================================
        //СОХРАНЕНИЕ И ЗАГРУЗКА
        //=============================================================================
        //-----------------------------------------------------------------------------
        //Сохранение в файл
        //-----------------------------------------------------------------------------
        public virtual void Save(BinaryWriter writer)
        {
            // Binary layout is the node count, then each node in order.
            writer.Write(Points.Count);
            foreach (BezierPt _pt in Points)
                _pt.Save(writer);
        }
        public virtual void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (BezierPt _pt in Points)
            {
                // Writes one element per node under parent, in node order.
                var element = saveFile.XmlDoc.CreateElement(StringProvider.B_1S9B1); 
                _pt.Save(saveFile, element);
                parent.AppendChild(element);
            }
        }
        //-----------------------------------------------------------------------------
        //Загрузка из файла
        //-----------------------------------------------------------------------------
        public virtual bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Loading replaces the existing nodes. Children with other names, and those whose node
            // Load returns false, are skipped.
            points.Clear();
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == StringProvider.B_1S9B1)
                {
                    BezierPt pt = new();
                    if (pt.Load(loadFile, node))
                        points.Add(pt);
                }
            }
            // Lengths are recomputed so GetRelPos works right after loading; the result is true
            // even when no node was read.
            CountLengths();
            return true;
        }
    }
} //namespace FenbeRa.Bezier
