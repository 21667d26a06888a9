/*
 * Radial gradient effect defined by three normalized points: the middle point is the centre, the
 * start point sets one axis's length and rotation, and the end point sets the other axis's length.
 * ComputeParameter rotates a sample's offset from the centre by the angle of the middle-to-start
 * vector. It then returns the elliptical value x²/l0² + y²/l1², which is 0 at the centre and grows
 * quadratically outward. The points are saved to XML and loaded back under the effect's type name,
 * and SyncCoordinates runs after every change of the points.
 */
using Avalonia;
using FenbeRa.Bezier.Tools;
using FenbeRa.Mathematics;
using System;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;

internal sealed class CircleEffect : I2DEffect
{
    public CircleEffect() : base()
    {
        StartPointValue = new Point(0.75, 0.5);
        MiddlePointValue = new Point(0.5, 0.5);
        EndPointValue = new Point(0.5, 0.75);
        SyncCoordinates();
    }

    public override string Name
    {
        get { return "Radial Gradient"; }
    }

    public override string TypeName
    {
        get { return "CircleEffect"; }
    }

    public override bool ContainsPoint1 { get { return true; } }
    public override bool ContainsPoint2 { get { return true; } }
    public override bool ContainsPoint3 { get { return true; } }

    /// <summary>
    /// Restores the defaults the constructor sets: a circle of radius 0.25 centred at (0.5, 0.5).
    /// </summary>
    public override void ResetDefaults()
    {
        StartPointValue = new Point(0.75, 0.5);
        MiddlePointValue = new Point(0.5, 0.5);
        EndPointValue = new Point(0.5, 0.75);
        SyncCoordinates();
    }

    public override I2DEffect CreateCopy()
    {
        var aClone = new CircleEffect();
        aClone.EndPointValue = EndPointValue;
        aClone.StartPointValue = StartPointValue;
        aClone.MiddlePointValue = MiddlePointValue;
        // ExtraPoint is copied as well, although this effect does not read it in its own code.
        aClone.ExtraPoint = ExtraPoint;
        aClone.SyncCoordinates();
        return aClone;
    }

    /// <summary>
    /// Only children named CircleEffect are read, through their first child (the Points element).
    /// Points that are not found keep their current values, and the method returns true regardless.
    /// </summary>
    public override bool Load(FenbeRa.Xml.XmlLoadFile aLoadFile, System.Xml.XmlNode a2DColorEffectsNode)
    {
        foreach (XmlNode aNode1 in a2DColorEffectsNode.ChildNodes)
        {
            XmlNode currentNode = aNode1;
            if (currentNode.Name != TypeName)
                continue;

            foreach (XmlNode aNode2 in currentNode.ChildNodes[0].ChildNodes)
            {
                currentNode = aNode2;
                if (currentNode.Name == "StartPoint")
                    StartPointValue = TsLoadPoint(currentNode);
                else if (currentNode.Name == "MiddlePoint")
	                MiddlePointValue = TsLoadPoint(currentNode);
                else if (currentNode.Name == "EndPoint")
	                EndPointValue = TsLoadPoint(currentNode);
            }
        }

        SyncCoordinates();

        return true;
    }

    private Point TsLoadPoint(XmlNode aPointNode)
    {
        Point aResult = new(Convert.ToDouble(aPointNode.ChildNodes[0].InnerText),
            Convert.ToDouble(aPointNode.ChildNodes[1].InnerText));
        return aResult;
    }

    public override void Save(FenbeRa.Xml.XmlSaveFile aSaveFile, System.Xml.XmlElement aParentElement)
    {
        // Produces CircleEffect, then Points, then StartPoint, MiddlePoint and EndPoint, each
        // holding X and Y.
        var aMainElement = aSaveFile.XmlDoc.CreateElement(TypeName);

        var aPointsCollection = aSaveFile.XmlDoc.CreateElement("Points");
        aPointsCollection.AppendChild(TsSavePoint(aSaveFile, "StartPoint", StartPointValue));
        aPointsCollection.AppendChild(TsSavePoint(aSaveFile, "MiddlePoint", MiddlePointValue));
        aPointsCollection.AppendChild(TsSavePoint(aSaveFile, "EndPoint", EndPointValue));
        aMainElement.AppendChild(aPointsCollection);

        aParentElement.AppendChild(aMainElement);
    }

    private XmlElement TsSavePoint(FenbeRa.Xml.XmlSaveFile aSaveFile, string aElementName, Point aPoint)
    {
        var aPointElement = aSaveFile.XmlDoc.CreateElement(aElementName);

        var aXPointElement = aSaveFile.XmlDoc.CreateElement("X");
        aXPointElement.InnerText = aPoint.X.ToString();
        var aYPointElement = aSaveFile.XmlDoc.CreateElement("Y");
        aYPointElement.InnerText = aPoint.Y.ToString();

        aPointElement.AppendChild(aXPointElement);
        aPointElement.AppendChild(aYPointElement);

        return aPointElement;
    }

    protected override float ComputeParameter(float aNormalizedX, float aNormalizedY)
    {
        var aMiddlePointToStartPoint_X = StartX - MiddleX;
        var aMiddlePointToStartPoint_Y = StartY - MiddleY;

        var aMiddlePointToEndPoint_X = EndX - MiddleX;
        var aMiddlePointToEndPoint_Y = EndY - MiddleY;

        var angle = MathUtils.GetAngleAbsolute(1, 0, aMiddlePointToStartPoint_X, aMiddlePointToStartPoint_Y);

        // rotate calculated point
        BGFunctions.Rotate(out float aRotatedNormX, out float aRotatedNormY, aNormalizedX - MiddleX,
            aNormalizedY - MiddleY, angle);

        var l0 = MathUtils.GetLength(aMiddlePointToStartPoint_X, aMiddlePointToStartPoint_Y);
        var l1 = MathUtils.GetLength(aMiddlePointToEndPoint_X, aMiddlePointToEndPoint_Y);

        // With the defaults, the angle is 0 and l0 = l1 = 0.25. The sample (0.625, 0.5) gives
        // 0.015625 / 0.0625 = 0.25, and the start point itself gives 1. Only the length of the
        // middle-to-end vector is used, not its direction.
        return aRotatedNormX * aRotatedNormX / (l0 * l0) + aRotatedNormY * aRotatedNormY / (l1 * l1);
    }
}
