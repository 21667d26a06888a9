/*
 * Produces a conical gradient. Each normalized position is mapped to the angle it makes around the
 * middle point, measured from the ray toward the start point, and scaled into 0..1 for the base
 * class to look up in the palette. Only the start and middle points are saved to XML, under an
 * element named after TypeName with a Points child. Every path that writes the point fields
 * directly ends with SyncCoordinates, so the cached floats that ComputeParameter reads stay in
 * step.
 */
using System;
using System.Xml;
using Avalonia;
using LSS.Data.Scenes.StripScene;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using SkiaSharp;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect
{
    internal sealed class ConeEffect : I2DEffect
    {
        public ConeEffect()
        {
            // The middle point at the centre is the cone's apex, and the start point to its right
            // fixes the ray where the parameter is zero; ResetDefaults restores these same two
            // points.
            StartPointValue = new Point(1, 0.5);
            MiddlePointValue = new Point(0.5, 0.5);
            SyncCoordinates();
        }
        public override string Name
        {
            get { return "Conical Gradient"; }
        }
        public override string TypeName
        {
            get { return "ConeEffect"; }
        }
        public override bool ContainsPoint1
        {
            get { return true; }
        }
        public override bool ContainsPoint2
        {
            get { return true; }
        }
        public override bool ContainsPoint3
        {
            get { return false; }
        }
        public override void ResetDefaults()
        {
            StartPointValue = new Point(1, 0.5);
            MiddlePointValue = new Point(0.5, 0.5);
            SyncCoordinates();
        }
        public override I2DEffect CreateCopy()
        {
            // The initializer goes through the property setters, which skip equal values and
            // resync. The explicit SyncCoordinates afterwards refreshes the cached floats
            // whichever setters ran. ExtraPoint is a plain field and is copied directly.
            var effect = new ConeEffect() { EndPoint = EndPointValue, StartPoint = StartPointValue, MiddlePoint = MiddlePointValue, ExtraPoint = this.ExtraPoint };
            effect.SyncCoordinates();
            return effect;
        }
        protected override float ComputeParameter(float X, float Y)
        {
            // The negated angle is brought into 0..2π and divided by 2π. An angle of -π/2 negates
            // to π/2 and gives 0.25. An angle of π/2 negates to -π/2, is shifted to 3π/2 and gives
            // 0.75.
            var a = -MathUtils.GetAngleAbsolute(X - MiddleX, Y - MiddleY, StartX - MiddleX, StartY - MiddleY);
            if (a < 0)
            {
                a = a + (float)(Math.PI * 2.0); // equivalent to (2 * Math.PI) - absValue   
            }
            return (float)InverseLerp(0, (float)(Math.PI * 2.0), a);
        }
        public override bool Load(XmlLoadFile xmlFile, XmlNode node)
        {
            // Only a child named after TypeName is read, and only its first child's children are
            // scanned for StartPoint and MiddlePoint. Other names are ignored, points not found
            // keep their current values, and the result is always true.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                XmlNode xmlNode = childNode;
                if (xmlNode.Name == TypeName)
                {
                    foreach (XmlNode item in xmlNode.ChildNodes[0].ChildNodes)
                    {
                        var subNode = item;
                        if (subNode.Name == "StartPoint")
                        {
                            StartPointValue = ReadPoint(subNode);
                        }
                        else if (subNode.Name == "MiddlePoint")
                        {
                            MiddlePointValue = ReadPoint(subNode);
                        }
                    }
                }
            }
            SyncCoordinates();
            return true;
        }
        private Point ReadPoint(XmlNode node)
        {
            // X and Y are taken by position, first and second child, and parsed with the current
            // culture's number format, the same format Save writes them with through ToString.
            Point point = new Point(Convert.ToDouble(node.ChildNodes[0].InnerText), Convert.ToDouble(node.ChildNodes[1].InnerText));
            return point;
        }
        public override void Save(XmlSaveFile xmlFile, XmlElement node)
        {
            XmlElement xmlElement = xmlFile.XmlDoc.CreateElement(TypeName);
            XmlElement xmlElement2 = xmlFile.XmlDoc.CreateElement("Points");
            xmlElement2.AppendChild(CreatePointElement(xmlFile, "StartPoint", StartPointValue));
            xmlElement2.AppendChild(CreatePointElement(xmlFile, "MiddlePoint", MiddlePointValue));
            xmlElement.AppendChild(xmlElement2);
            node.AppendChild(xmlElement);
        }
        private XmlElement CreatePointElement(XmlSaveFile xmlFile, string pointName, Point point)
        {
            XmlElement xmlElement = xmlFile.XmlDoc.CreateElement(pointName);
            XmlElement xmlElement2 = xmlFile.XmlDoc.CreateElement("X");
            xmlElement2.InnerText = point.X.ToString();
            XmlElement xmlElement3 = xmlFile.XmlDoc.CreateElement("Y");
            xmlElement3.InnerText = point.Y.ToString();
            xmlElement.AppendChild(xmlElement2);
            xmlElement.AppendChild(xmlElement3);
            return xmlElement;
        }
    }
}
