/*
 * Computes a per-pixel gradient parameter from three control points (start, middle, end) and
 * stores those points in XML. The constructor, ResetDefaults, Load and CreateCopy all call
 * SyncCoordinates after assigning the points, and ComputeParameter reads the StartX to EndY
 * fields. Save writes a RectEffect element holding a Points element with StartPoint, MiddlePoint
 * and EndPoint children, each holding X then Y, which is the layout Load reads back.
 */
using System;
using System.Xml;
using Avalonia;

using FenbeRa.Xml;
using FenbeRa.Bezier.Tools;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect
{
    sealed class RectEffect: I2DEffect
    {
        public RectEffect()
        {
            // Start lies 0.25 from the middle along X and End 0.25 from it along Y, so the two
            // axes are perpendicular and equal in length.
            StartPointValue = new Point(0.75, 0.5);
            MiddlePointValue = new Point(0.5, 0.5);
            EndPointValue = new Point(0.5, 0.75);
            SyncCoordinates();
        }

        public override string Name => "Rectangular Gradient";
        public override string TypeName => "RectEffect";
        public override bool ContainsPoint1 => true;
        public override bool ContainsPoint2 => true;
        public override bool ContainsPoint3 => true;

        /// <summary>
        /// Keep these values identical to the constructor's so that a reset effect matches a new
        /// one.
        /// </summary>
        public override void ResetDefaults()
        {
            StartPointValue = new Point(0.75, 0.5);
            MiddlePointValue = new Point(0.5, 0.5);
            EndPointValue = new Point(0.5, 0.75);
            SyncCoordinates();
        }


        public override bool Load(XmlLoadFile ld, XmlNode xmlNode)
        {
            // The xmlNode passed here is the parent that Save appended to, so every child named
            // RectEffect is read; a later match overwrites an earlier one.
            foreach (XmlNode eff in xmlNode.ChildNodes)
            {
                if (eff.Name != this.TypeName)
                    continue;

                // Only the first child (the Points element) is examined. Unknown names are
                // ignored, and any point not found keeps its current value.
                foreach (XmlNode pnt in eff.ChildNodes[0].ChildNodes)
                {
                    if (pnt.Name == "StartPoint")
                        StartPointValue = LoadPoint(pnt);
                    else if (pnt.Name == "MiddlePoint")
                        MiddlePointValue = LoadPoint(pnt);
                    else if (pnt.Name == "EndPoint")
                        EndPointValue = LoadPoint(pnt);
                }
            }

            SyncCoordinates();

            return true;
        }

        private Point LoadPoint(XmlNode pnt)
        {
            // X must be the first child and Y the second. Parsing uses the current culture, as
            // does the ToString in SavePoint.
            return new Point(Convert.ToDouble(pnt.ChildNodes[0].InnerText)
                , Convert.ToDouble(pnt.ChildNodes[1].InnerText));
        }


        public override void Save(XmlSaveFile sd, XmlElement par)
        {
            // The element name comes from TypeName, which is what Load matches on.
            XmlElement eff = sd.XmlDoc.CreateElement(TypeName);

            XmlElement pts = sd.XmlDoc.CreateElement("Points");

            pts.AppendChild(SavePoint(sd, "StartPoint", StartPointValue));
            pts.AppendChild(SavePoint(sd, "MiddlePoint", MiddlePointValue));
            pts.AppendChild(SavePoint(sd, "EndPoint", EndPointValue));

            eff.AppendChild(pts);

            par.AppendChild(eff);
        }

        private XmlElement SavePoint(XmlSaveFile sd, string name, Point pnt)
        {
            XmlElement pt = sd.XmlDoc.CreateElement(name);

            XmlElement x = sd.XmlDoc.CreateElement("X");
            x.InnerText = pnt.X.ToString();

            XmlElement y = sd.XmlDoc.CreateElement("Y");
            y.InnerText = pnt.Y.ToString();

            pt.AppendChild(x);
            pt.AppendChild(y);

            return pt;
        }



        public override I2DEffect CreateCopy()
        {
            // The initializer runs after the constructor has already synced the default points, so
            // the copied values need the second SyncCoordinates below.
            RectEffect result = new RectEffect
            {
                EndPointValue = EndPointValue,
                StartPointValue = StartPointValue,
                MiddlePointValue = MiddlePointValue,
                ExtraPoint = ExtraPoint
            };
            result.SyncCoordinates();
            return result;
        }

        protected override float ComputeParameter(float x, float y)
        {
            // The start axis is a = Start − Middle and the end axis is b = End − Middle. With the
            // defaults a = (0.25, 0) and b = (0, 0.25).
            float _enD1 = StartX - MiddleX;
            float _enD2 = StartY - MiddleY;
            float _00P1 = EndX - MiddleX;
            float _00P2 = EndY - MiddleY;

            float destX = 1;
            float destY = 1;

            // Each test accepts one wedge between two lines through Middle whose directions are
            // diagonals of the a/b parallelogram (here b−a and −a−b), so the four tests split the
            // plane around Middle.
            if (IsRectangleContainsPoint(MiddleX, MiddleY,
                MiddleX + (_00P1 - _enD1), MiddleY + (_00P2 - _enD2),
                MiddleX, MiddleY,
                MiddleX + (-_enD1 - _00P1), MiddleY + (-_enD2 - _00P2),
                x, y))
            {
                // The distance to the End–Middle line is divided by Start's distance from it,
                // giving 0 on that line and 1 at Start. Example with the defaults: a pixel 0.1
                // beside that line gives 0.1 / 0.25 = 0.4.
                destX = BGFunctions.StraightLineAbsDistance(x, y, EndX, EndY, MiddleX, MiddleY);
                destY = BGFunctions.StraightLineAbsDistance(StartX, StartY, EndX, EndY, MiddleX, MiddleY);
                return destX / destY;
            }

            if (IsRectangleContainsPoint(MiddleX, MiddleY,
                 MiddleX + (_enD1 - _00P1), MiddleY + (_enD2 - _00P2),
                 MiddleX, MiddleY,
                 MiddleX + (_enD1 + _00P1), MiddleY + (_enD2 + _00P2),
                 x, y))
            {
                destX = BGFunctions.StraightLineAbsDistance(x, y, EndX, EndY, MiddleX, MiddleY);
                destY = BGFunctions.StraightLineAbsDistance(StartX, StartY, EndX, EndY, MiddleX, MiddleY);
                return destX / destY;
            }

            if (IsRectangleContainsPoint(MiddleX, MiddleY,
                 MiddleX + (_enD1 + _00P1), MiddleY + (_enD2 + _00P2),
                 MiddleX, MiddleY,
                 MiddleX + (_00P1 - _enD1), MiddleY + (_00P2 - _enD2),
                 x, y))
            {
                // In these wedges the roles swap: distance to the Start–Middle line over End's
                // distance. Example: a pixel 0.2 from it gives 0.2 / 0.25 = 0.8.
                destX = BGFunctions.StraightLineAbsDistance(x, y, StartX, StartY, MiddleX, MiddleY);
                destY = BGFunctions.StraightLineAbsDistance(EndX, EndY, StartX, StartY, MiddleX, MiddleY);
                return destX / destY;
            }

            if (IsRectangleContainsPoint(MiddleX, MiddleY,
                 MiddleX + (-_enD1 - _00P1), MiddleY + (-_enD2 - _00P2),
                 MiddleX, MiddleY,
                 MiddleX + (_enD1 - _00P1), MiddleY + (_enD2 - _00P2),
                 x, y))
            {
                destX = BGFunctions.StraightLineAbsDistance(x, y, StartX, StartY, MiddleX, MiddleY);
                destY = BGFunctions.StraightLineAbsDistance(EndX, EndY, StartX, StartY, MiddleX, MiddleY);
                return destX / destY;
            }

            // A point that no wedge accepts gets the outer value 1.
            return 1;
        }



        private bool IsRectangleContainsPoint(float p1,float p2,float p3,float p4,float p5,float p6,float p7,float p8,float x,float y)
        {
            // A point is inside only if the first IsLeft test, against the line through (p1,p2)
            // and (p3,p4), is false and the second, against the line through (p5,p6) and (p7,p8),
            // is true.
            if (BGFunctions.IsLeft(x, y, p3, p4, p1, p2))
                return false;

            return BGFunctions.IsLeft(x, y, p7, p8, p5, p6);
        }

    }
}
