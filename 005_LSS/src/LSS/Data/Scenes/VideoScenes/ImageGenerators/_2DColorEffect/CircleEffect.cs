/*
 * Radial gradient effect shaped by three points, start, middle and end, with defaults (0.75, 0.5),
 * (0.5, 0.5) and (0.5, 0.75). Every change to the points here is followed by UpdateSecondPoint.
 * GetNormalizedDistance then measures a sample position against an ellipse centred on the start
 * point, using the ...2 coordinates rather than the raw points. Save writes the three points under
 * an element named after TypeName, and Load reads them back by name.
 */
using Avalonia;
using FenbeRa.Bezier.Tools;
using FenbeRa.Mathematics;
using FenbeRa.Xml;
using System;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect
{
    /// <summary>
    /// Radial gradient with three reference points
    /// </summary>
    internal sealed class CircleEffect : I2DEffect
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CircleEffect()
        {
            mStartPoint = new Point(0.75, 0.5);
            mMiddlePoint = new Point(0.5, 0.5);
            mEndPoint = new Point(0.5, 0.75);
            // UpdateSecondPoint follows every change to the points in this class, before
            // GetNormalizedDistance reads the ...2 coordinates.
            UpdateSecondPoint();
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return "Radial Gradient"; }
        }

        /// <inheritdoc/>
        public override string TypeName
        {
            get { return nameof(CircleEffect); }
        }

        /// <inheritdoc/>
        public override bool ContainsPoint1
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool ContainsPoint2
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override bool ContainsPoint3
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override void ResetToDefaults()
        {
            mStartPoint = new Point(0.75, 0.5);
            mMiddlePoint = new Point(0.5, 0.5);
            mEndPoint = new Point(0.5, 0.75);
            UpdateSecondPoint();
        }

        /// <inheritdoc/>
        public override I2DEffect Clone()
        {
            var newOne = new CircleEffect();
            newOne.mEndPoint = mEndPoint;
            newOne.mStartPoint = mStartPoint;
            newOne.mMiddlePoint = mMiddlePoint;
            // The auxiliary point is copied as well, though Save does not write it.
            newOne.mAuxiliaryPoint = mAuxiliaryPoint;
            newOne.UpdateSecondPoint();
            return newOne;
        }

        /// <inheritdoc/>
        public override bool Load(XmlLoadFile aLoadFile, XmlNode aNode)
        {
            foreach (XmlNode node in aNode.ChildNodes)
            {
                if (node.Name == TypeName)
                {
                    var typeNode = node;
                    // Reads the children of the type element's first child, which is the Points
                    // element Save writes. Points not found keep their current values, and Load
                    // returns true regardless.
                    foreach (XmlNode propertyNode in typeNode.ChildNodes[0].ChildNodes)
                    {
                        if (propertyNode.Name == "StartPoint")
                        {
                            mStartPoint = LoadFloatingPoint(propertyNode);
                        }
                        else if (propertyNode.Name == "MiddlePoint")
                        {
                            mMiddlePoint = LoadFloatingPoint(propertyNode);
                        }
                        else if (propertyNode.Name == "EndPoint")
                        {
                            mEndPoint = LoadFloatingPoint(propertyNode);
                        }
                    }
                }
            }

            UpdateSecondPoint();

            return true;
        }

        private Point LoadFloatingPoint(XmlNode aNode)
        {
            var fp = new Point(
                Convert.ToDouble(aNode.ChildNodes[0].InnerText),
                Convert.ToDouble(aNode.ChildNodes[1].InnerText));
            return fp;
        }

        /// <inheritdoc/>
        public override void Save(XmlSaveFile aSaveFile, XmlElement aParent)
        {
            var typeMainNode = aSaveFile.XmlDoc.CreateElement(TypeName);

            var pointsNode = aSaveFile.XmlDoc.CreateElement("Points");
            pointsNode.AppendChild(SavePoint(aSaveFile, "StartPoint", mStartPoint));
            pointsNode.AppendChild(SavePoint(aSaveFile, "MiddlePoint", mMiddlePoint));
            pointsNode.AppendChild(SavePoint(aSaveFile, "EndPoint", mEndPoint));

            typeMainNode.AppendChild(pointsNode);
            aParent.AppendChild(typeMainNode);
        }

        private XmlElement SavePoint(XmlSaveFile aSaveFile, string aName, Point aPoint)
        {
            var node = aSaveFile.XmlDoc.CreateElement(aName);
            var xNode = aSaveFile.XmlDoc.CreateElement("X");
            xNode.InnerText = aPoint.X.ToString();

            var yNode = aSaveFile.XmlDoc.CreateElement("Y");
            yNode.InnerText = aPoint.Y.ToString();

            node.AppendChild(xNode);
            node.AppendChild(yNode);

            return node;
        }

        /// <inheritdoc/>
        protected override float GetNormalizedDistance(float aX, float aY)
        {
            // vec runs from the start point to the end point and pos from the start point to the
            // middle point; the offset of (aX, aY) from the start point is rotated by the angle of
            // vec.
            float vecX = mEndPoint2X - mStartPoint2X;
            float vecY = mEndPoint2Y - mStartPoint2Y;

            float posX = mMiddlePoint2X - mStartPoint2X;
            float posY = mMiddlePoint2Y - mStartPoint2Y;

            float radius = MathUtils.GetAngleAbsolute(1f, 0f, vecX, vecY);

            BGFunctions.Rotate(out float tmp1, out float tmp2, aX - mStartPoint2X, aY - mStartPoint2Y, radius);
            float lengthVec = MathUtils.GetLength(vecX, vecY);
            float lengthPos = MathUtils.GetLength(posX, posY);
            // Sums the squared offset components over the squared lengths of vec and pos: with
            // |vec| = 2, |pos| = 1 and a rotated offset of (1, 0.5), the result is 1/4 + 0.25/1 =
            // 0.5. The value is 0 at the start point; a zero-length vec or pos divides by zero and
            // yields infinity or NaN.
            return tmp1 * tmp1 / (lengthVec * lengthVec) + tmp2 * tmp2 / (lengthPos * lengthPos);
        }

    }
}
