/*
 * Holds one keyframe point of a motion path, plus the two handle points that shape the trajectory
 * when it is a Bezier curve, and converts it to and from XML. The parameterless constructor, the
 * Point constructor behind Unset, and Reset all set IsCurve to false and the handles to (0.5, 0)
 * and (-0.5, 0); only the centre differs. Equality compares all four fields. SaveXml and LoadXml
 * work as a pair: handles are written only for curves, and loading judges success by how many
 * expected elements it found.
 */
using System.Xml;

using FenbeRa.Xml;
using Avalonia;

    /// <summary>
    /// This struct is used for motion path visualisation. It represents:
    /// KeyFrame position and transition trajectory.
    /// </summary>
    public struct CurveHandles
    {
        /// <summary>
        /// false means that the path between frames is a line segment
        /// true: a bezier curve
        /// </summary>
        public bool IsCurve;
        /// <summary>
        /// KeyFrame position
        /// </summary>
        public Point Center;
        public Point LeftHandle;
        public Point RightHandle;

        /// <summary>
        /// Static sentinel whose centre is NaN in both coordinates, with the default handles and
        /// IsCurve false.
        /// </summary>
        public static CurveHandles Unset = new CurveHandles(new Point(double.NaN, double.NaN)); 

        public CurveHandles()
        {
            IsCurve = false;
            Center = new Point(0, 0);
            LeftHandle = new Point(0.5, 0);
            RightHandle = new Point(-0.5, 0); 
        }

        public CurveHandles(Point main)
        {
            IsCurve = false;
            Center = main;
            LeftHandle = new Point(0.5, 0);
            RightHandle = new Point(-0.5, 0); 
        }


        public void Reset()
        {
            IsCurve = false;
            Center = new Point(0, 0);
            LeftHandle = new Point(0.5, 0);
            RightHandle = new Point(-0.5, 0); 

        }

        public void CopyFrom(CurveHandles m)
        {
            IsCurve = m.IsCurve;
            Center = m.Center;
            LeftHandle = m.LeftHandle;
            RightHandle = m.RightHandle; 
            
        }

        /// <summary>
        /// Starts from the parameterless constructor and then overwrites every field, so the result
        /// does not depend on those defaults.
        /// </summary>
        public CurveHandles Clone()
        {
            CurveHandles m = new();
            m.CopyFrom(this);
            return m; 
        }

        public static bool operator==( CurveHandles a,  CurveHandles b)
        {
            if (a.Center != b.Center)
                return false;
            return a.LeftHandle == b.LeftHandle && a.RightHandle == b.RightHandle && a.IsCurve == b.IsCurve; 
            
        }

        public static bool operator!=( CurveHandles a,  CurveHandles b)
        {
            return !(a == b);
        }

        public void SaveXml(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
        {
         
            // Main and IsCurve are written for every keyframe, and Left and Right follow only when
            // IsCurve is true, so a straight segment produces two child elements and a curve
            // produces four.
            XmlUtils.SavePoint(xmlSaveFile.XmlDoc, xmlElement, "Main", Center);

            XmlUtils.AppendElement(xmlSaveFile.XmlDoc, xmlElement, "IsCurve", IsCurve.ToString());
            if (IsCurve)
            {
                XmlUtils.SavePoint(xmlSaveFile.XmlDoc, xmlElement, "Left", LeftHandle);
                XmlUtils.SavePoint(xmlSaveFile.XmlDoc, xmlElement, "Right", RightHandle);
            }

        }

        public bool LoadXml(XmlLoadFile xmlLoadFile, XmlNode node)
        {
            // Reset comes first so that handles absent from a straight-segment entry get their
            // defaults rather than keeping earlier values.
            Reset();
            int actuallyLoaded = 0;
            // The else-if chain counts each child node at most once, but a repeated element name
            // is counted again.
            foreach (XmlNode n in node.ChildNodes)
            {             
                if (XmlUtils.TryToLoadAvaloniaPoint(n, "Main", ref Center))
                    actuallyLoaded++;
                else if (XmlUtils.TryToLoadBool(n, "IsCurve", ref IsCurve))
                    actuallyLoaded++;
                else if (XmlUtils.TryToLoadAvaloniaPoint(n, "Left", ref LeftHandle))
                    actuallyLoaded++;
                else if (XmlUtils.TryToLoadAvaloniaPoint(n, "Right", ref RightHandle))
                    actuallyLoaded++;
            }

            // Example: a curve with Main, IsCurve, Left and Right counts 4 and passes, and a curve
            // missing Right counts 3 and returns false. A straight segment needs only Main and
            // IsCurve to reach 2.
            if (IsCurve)
            {
                const int e = 4;
                return e <= actuallyLoaded; 
            }
            else
                return 2 <= actuallyLoaded;  
        }
    }
