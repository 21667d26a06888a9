/*
 * Keeps an ordered list of curves of one type and runs comparison, bounds, saving and loading
 * across them by delegating to each curve. Load builds each curve through GenerateBezierCurve
 * before letting it read its XML element, so a derived group can supply curves that need setup.
 * The derived Clone methods copy the curves. Compare and Middle read only node positions, so
 * handles play no part in them.
 */
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;

namespace FenbeRa.Bezier
{
    /// <summary>
    /// The new() constraint lets GenerateBezierCurve build curves with the parameterless
    /// constructor.
    /// </summary>
    public abstract class AbstractBezierGroup<TBezierCurve> : ReactiveUI.ReactiveObject where TBezierCurve : AbstractBezierCurve, new()
    {
        //переменные
        protected List<TBezierCurve> curves = new();

        //=============================================================================
        //ОСНОВНЫЕ ФУНКЦИИ КЛАССА
        //=============================================================================
        protected AbstractBezierGroup()
        { }
        public abstract AbstractBezierGroup<TBezierCurve> Clone();

        /// <summary>
        /// Makes the empty curve Load fills in; a group whose curves need more than the bare
        /// constructor overrides it.
        /// </summary>
        protected virtual TBezierCurve GenerateBezierCurve() => new();


        //-----------------------------------------------------------------------------
        //сравнивает группы, только значения узлов
        //-----------------------------------------------------------------------------
        public static bool Compare(AbstractBezierGroup<TBezierCurve> b1, AbstractBezierGroup<TBezierCurve> b2)
        {
            // Groups are equal only if they hold the same number of curves and each curve at the
            // same index passes AbstractBezierCurve.Compare, so curve order matters.
            if (b1.curves.Count != b2.curves.Count)
                return false;
            for (int i = 0; i < b1.curves.Count; i++)
            {
                if (!b1.curves[i].Compare(b2.curves[i]))
                    return false;
            }
            return true;
        }


        //=============================================================================
        //ДОСТУП К ПЕРЕМЕННЫМ
        //=============================================================================
        //индексатор
        public TBezierCurve this[int index]
        {
            get { return curves[index]; }
        }

        //кривые
        //Только для чтения! или для записи, но лучше не надо, слишком сложно отслеживать
        public List<TBezierCurve> Curves
        {
            // Returns the live list; the Clone overrides add their copies through it.
            get { return curves; }
        }
        //-----------------------------------------------------------------------------
        //средняя точка
        //-----------------------------------------------------------------------------
        public PointF Middle
        {
            get
            {
                // Only Main positions count, not handles. Example: nodes (0,0), (4,2) and (2,6)
                // give a box of 0..4 by 0..6 and a middle of (2,3).
                var minPt = new PointF(float.MaxValue, float.MaxValue);
                var maxPt = new PointF(float.MinValue, float.MinValue);
                foreach (TBezierCurve curve in curves)
                {
                    foreach (BezierPt pt in curve.Points) //проходим по всем
                    {
                        if (pt.X < minPt.X) minPt.X = pt.X;
                        if (pt.Y < minPt.Y) minPt.Y = pt.Y;
                        if (maxPt.X < pt.X) maxPt.X = pt.X;
                        if (maxPt.Y < pt.Y) maxPt.Y = pt.Y;
                    }
                }
                return new PointF((maxPt.X + minPt.X) / 2 , (maxPt.Y + minPt.Y) / 2);
            }
        }


        //=============================================================================
        //СОХРАНЕНИЕ И ЗАГРУЗКА
        //=============================================================================
        //-----------------------------------------------------------------------------
        //Сохранение в файл
        //-----------------------------------------------------------------------------
        public virtual void Save(BinaryWriter writer)
        {
            // Binary layout is the curve count, then each curve's own node count and nodes.
            writer.Write(curves.Count);
            for (int i = 0; i < curves.Count; i++)
                curves[i].Save(writer);
        }
        public virtual void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            for (int i = 0; i < curves.Count; i++)
            {
                // Each curve is written under its own element, with its nodes as children of that
                // element.
                var element = saveFile.XmlDoc.CreateElement(StringProvider.B_1S9BC); 
                curves[i].Save(saveFile, element);
                parent.AppendChild(element);
            }
        }
        //-----------------------------------------------------------------------------
        //Загрузка из файла
        //-----------------------------------------------------------------------------
        public virtual bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Curves read here are appended to any already in the list. A curve whose Load returns
            // false is not added, and the method returns true regardless.
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == StringProvider.B_1S9BC) //узлы
                {
                    TBezierCurve curve = GenerateBezierCurve();
                    if (curve.Load(loadFile, node))
                        curves.Add(curve);
                }
            }
            return true;
        }



        //очистка
        public virtual void Clear()
        {
            Curves.Clear();
        }
    }
} //namespace FenbeRa.Bezier
