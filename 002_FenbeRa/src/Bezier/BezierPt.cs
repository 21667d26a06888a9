/*
 * Describes one node of a Bezier chain: its position, two handle positions kept as absolute
 * coordinates, and the type of the span that starts at it. Moving the node through Main carries
 * both handles with it, while OnlyMain, Left and Right each set one position alone. The node
 * writes itself to binary or XML and reads itself back from XML. The two static helpers build a
 * node lying at parameter t on a straight or curved span between two given nodes.
 */
using FenbeRa.Mathematics;
using FenbeRa.Xml;
using SkiaSharp;
using System;
using System.Drawing;
using System.IO;
using System.Xml;

namespace FenbeRa.Bezier
{
    public class BezierPt
    {
        //тип отрезка
        public enum SegmentType
        {
            /// <summary>
            /// The value stored on a node describes the span from it to the next node. Linear is 0,
            /// so a node whose type was never set is linear.
            /// </summary>
            Linear,
            Curved,
            Smooth,
            // The editor's names for the same three kinds.
            Line = Linear,
            Curve = Curved,
            Curvelinear = Curved,
            // The selection preview's name: a straight span that ignores the handles.
            Break = Linear,
            // The strip editor's shape and hotkey names: a corner with no handles (Exterior), a point
            // whose two handles move freely (Vector, Discontinuous) or stay in line (Bezier, Continuous).
            Exterior = Linear,
            Vector = Curved,
            Discontinuous = Curved,
            Bezier = Smooth,
            Continuous = Smooth
        }


        //переменные
        SegmentType type;
        /// <summary>
        /// pt is the node itself; leftPt and rightPt are absolute positions, not offsets, which is
        /// why the Main setter moves them along.
        /// </summary>
        PointF pt;
        PointF leftPt;
        PointF rightPt;


        //=============================================================================
        //ОСНОВНЫЕ ФУНКЦИИ КЛАССА
        //=============================================================================
        public BezierPt()
        { }

        /// <summary>
        /// Handles start at the origin, not at the node, since they are absolute coordinates.
        /// </summary>
        public BezierPt(PointF point)
        {
            pt = point;
            type = SegmentType.Linear;
            leftPt = new PointF(0, 0);
            rightPt = new PointF(0, 0);
        }

        public BezierPt(PointF point, SegmentType segmentType)
        {
            pt = point;
            type = segmentType;
            leftPt = new PointF(0, 0);
            rightPt = new PointF(0, 0);
        }

        public BezierPt(PointF point, PointF left, PointF right, SegmentType segmentType)
        {
            pt = point;
            leftPt = left;
            rightPt = right;
            type = segmentType;
        }


        //=============================================================================
        //ОБРАБОТКА СОБЫТИЙ И ИНДЕКСАЦИЯ
        //=============================================================================
        //Преобразование в точку для быстрого доступа
        public static implicit operator PointF(BezierPt pt)
        {
            // Lets a node be used where a PointF is expected, yielding only its Main position.
            return pt.Main;
        }


        //=============================================================================
        //ДОСТУП К ПЕРЕМЕННЫМ
        //=============================================================================

        //тип линии
        public bool IsLinear
        {
            get { return type == SegmentType.Linear; }
        }
        public bool IsCurve
        {
            // True only for Curved, which also covers the aliases Curve, Curvelinear, Vector and
            // Discontinuous; Smooth nodes report false here.
            get { return type == SegmentType.Curved; }
        }
        public bool IsSmooth
        {
            get { return type == SegmentType.Smooth; }
        }


        //-----------------------------------------------------------------------------
        //координаты точки
        //-----------------------------------------------------------------------------
        public float X
        {
            get
            {
                return pt.X;
            }
        }
        public float Y
        {
            get
            {
                return pt.Y;
            }
        }
        public PointF Main
        {
            get
            {
                return pt;
            }
            // Handles are turned into offsets from the old node, then back into absolute positions
            // around the new one. Example: node (10,10), left handle (8,10) and new Main (20,5)
            // give an offset of (-2,0), which puts the handle at (18,5).
            set
            {
                //также двигаем точки управления
                leftPt.X -= pt.X; leftPt.Y -= pt.Y;
                rightPt.X -= pt.X; rightPt.Y -= pt.Y;

                pt = value;

                leftPt.X += pt.X; leftPt.Y += pt.Y;
                rightPt.X += pt.X; rightPt.Y += pt.Y;
            }
        }
        
        //Только основную, без боковых
        public PointF OnlyMain
        {
            set
            {
                // Sets the node position alone and leaves the handles where they are.
                pt = value;
            }
        }
        /// <summary>
        /// SkiaSharp versions of the three positions, built fresh on each read.
        /// </summary>
        public SKPoint MainSK
        {
            get { return new SKPoint(pt.X, pt.Y); }
        }

        public SKPoint LeftSK
        {
            get { return new SKPoint(leftPt.X, leftPt.Y); }
        }


        public SKPoint RightSK
        {
            get { return new SKPoint(rightPt.X, rightPt.Y); }
        }


        //-----------------------------------------------------------------------------
        //координаты боковых точек
        //-----------------------------------------------------------------------------
        public PointF Left
        {
            get { return leftPt; }
            // Setting a handle changes neither the node nor the other handle.
            set { leftPt = value; }
        }
        public PointF Right
        {
            get { return rightPt; }
            set { rightPt = value; }
        }
        public SegmentType Type
        {
            get { return type; }
            set { type = value; }
        }


        //=============================================================================
        //РАБОТА С ПЕРЕМЕННЫМИ
        //=============================================================================
        public BezierPt Clone()
        {
            BezierPt result = new();
            result.Copy(this);
            return result;
        }

        public void Copy(BezierPt pt)
        {
            // PointF is a value type, so the copy shares no position with the source.
            Type = pt.type;
            this.pt = pt.pt;
            leftPt = pt.leftPt;
            rightPt = pt.rightPt;
        }


        //=============================================================================
        //СОХРАНЕНИЕ И ЗАГРУЗКА
        //=============================================================================
        //-----------------------------------------------------------------------------
        //Сохранение в файл
        //-----------------------------------------------------------------------------
        public void Save(BinaryWriter writer)
        {
            // Binary order is node X and Y, the type as an int, then Right before Left; a reader
            // has to follow the same order.
            writer.Write(pt.X);
            writer.Write(pt.Y);
            writer.Write((int)type);
            writer.Write(rightPt.X);
            writer.Write(rightPt.Y);
            writer.Write(leftPt.X);
            writer.Write(leftPt.Y);
        }
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            XmlUtils.SavePointF(saveFile.XmlDoc, parent, StringProvider.B_1S9B1D, pt);
            // The type is written as its integer value.
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, StringProvider.B_1S9Q4, ((int)type).ToString());
            XmlUtils.SavePointF(saveFile.XmlDoc, parent, StringProvider.B_1S9B1N, rightPt);
            XmlUtils.SavePointF(saveFile.XmlDoc, parent, StringProvider.B_1S9B1S, leftPt);
        }
        //-----------------------------------------------------------------------------
        //Загрузка из файла
        //-----------------------------------------------------------------------------
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Each child element is tried against all four names. Only finding the node position
            // makes the result true; a missing type or handle keeps its current value.
            bool result = false;
            foreach (XmlNode item in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadPointF(item, StringProvider.B_1S9B1D, ref pt))
                {
                    result = true;
                }
                if (XmlUtils.TryToLoadEnumAsInt(item, StringProvider.B_1S9Q4, typeof(SegmentType), out int val))
                {
                    type = (SegmentType)val;
                }
                XmlUtils.TryToLoadPointF(item, StringProvider.B_1S9B1N, ref rightPt);
                XmlUtils.TryToLoadPointF(item, StringProvider.B_1S9B1S, ref leftPt);
            }
            return result;
        }



        //-----------------------------------------------------------------------------
        //статические функции
        //-----------------------------------------------------------------------------
        public static BezierPt BezierSegment(BezierPt p1, BezierPt p2, float t)
        {
            // The curve is sampled just before, at and just after t, so the differences between
            // the samples give the curve's direction on both sides of t.
            MathUtils.GetPointOnBezierCurve(out float x1, out float y1, p1.Main.X, p1.Main.Y, p1.Right.X, p1.Right.Y,
                p2.Left.X, p2.Left.Y, p2.Main.X, p2.Main.Y, t - 0.0001f);
            MathUtils.GetPointOnBezierCurve(out float x2, out float y2, p1.Main.X, p1.Main.Y, p1.Right.X, p1.Right.Y,
                p2.Left.X, p2.Left.Y, p2.Main.X, p2.Main.Y, t);
            MathUtils.GetPointOnBezierCurve(out float x3, out float y3, p1.Main.X, p1.Main.Y, p1.Right.X, p1.Right.Y,
                p2.Left.X, p2.Left.Y, p2.Main.X, p2.Main.Y, t + 0.0001f);
            
            var result = new BezierPt();
            // Main is set before the handles because its setter shifts existing handles; assigning
            // it last would move the freshly computed handles by the node's position.
            result.Main = new(x2, y2);
            // Each handle starts as a normalized difference vector and is then turned into a
            // position: Left is Main plus the incoming direction, and Right is Main minus the
            // outgoing direction.
            result.Left = MathUtils.GetNormalizedVector(new PointF(x2 - x1, y2 - y1));
            result.Right = MathUtils.GetNormalizedVector(new PointF(x3 - x2, y3 - y2));
            result.Left = new(result.Main.X + result.Left.X, result.Main.Y + result.Left.Y);
            result.Right = new(result.Main.X - result.Right.X, result.Main.Y - result.Right.Y);

            return result;
        }

        public static BezierPt LinearSegment(BezierPt p1, BezierPt p2, float t)
        {
            var result = new BezierPt();
            // Main is the straight interpolation at t: with p1 (0,0), p2 (10,0) and t 0.3 it is
            // (3,0).
            result.Main = new((p2.Main.X - p1.Main.X) * t + p1.Main.X, (p2.Main.Y - p1.Main.Y) * t + p1.Main.Y);
            // Left is Main plus the normalized direction toward p2, and Right is Main plus the
            // normalized direction toward p1, so both handles lie on the line through the two
            // nodes.
            result.Left = MathUtils.GetNormalizedVector(new PointF(p2.Main.X - p1.Main.X, p2.Main.Y - p1.Main.Y));
            result.Right = MathUtils.GetNormalizedVector(new PointF(p1.Main.X - p2.Main.X, p1.Main.Y - p2.Main.Y));
            result.Left = new(result.Main.X + result.Left.X, result.Main.Y + result.Left.Y);
            result.Right = new(result.Main.X + result.Right.X, result.Main.Y + result.Right.Y);

            return result;
        }
    }
} //namespace FenbeRa.Bezier
