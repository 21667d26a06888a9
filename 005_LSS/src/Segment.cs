/*
 * Bezier curve that also carries an LED count and an output-order flag, aliased globally as
 * LedBezierCurve. Both values raise change notifications for their own property and for a
 * read-only twin, and both travel with the points through cloning, binary saving and XML saving
 * and loading.
 */
global using LedBezierCurve = Segment;
using Avalonia.Media;
using FenbeRa.Bezier;
using FenbeRa.Xml;
using ReactiveUI;
using System.Drawing;
using System.IO;
using System.Xml;

public sealed class Segment : AbstractBezierCurve, IXmlPersistable
{
    private int numOfLEDs = 20;

    private bool reverseOrderOnOutput = false;

    public Segment()
    {
        // Replaces the field's initial 20 with the count from the application context, so every
        // new segment, clones included, starts from that setting until overwritten.
        numOfLEDs = ApplicationController.GetInstance().Context.NumberOfLEDs;
    }

    public int NumOfLEDs
    {
        get { return numOfLEDs; }
        set
        {
            this.RaiseAndSetIfChanged(ref numOfLEDs, value);
            (this as IReactiveObject).RaisePropertyChanged("NumOfLEDsReadOnly");
        }
    }

    public int NumOfLEDsReadOnly
    {
        get { return numOfLEDs; }
    }

    public bool ReverseOrderOnOutput
    {
        get { return reverseOrderOnOutput; }
        set
        {
            this.RaiseAndSetIfChanged(ref reverseOrderOnOutput, value);
            (this as IReactiveObject).RaisePropertyChanged("ReverseOrderOnOutputReadOnly");
        }
    }

    public bool ReverseOrderOnOutputReadOnly
    {
        get { return reverseOrderOnOutput; }
    }

    public Segment CloneCurve()
    {
        Segment result = new Segment();
        foreach (BezierPt pt in Points)
        {
            result.points.Add(pt.Clone());
        }
        result.numOfLEDs = numOfLEDs;
        result.reverseOrderOnOutput = reverseOrderOnOutput;
        // CountLengths runs only after all points are added, as Load also does after reading.
        result.CountLengths();
        return result;
    }

    /// <summary>
    /// FenbeRa's curve copy, answered by CloneCurve.
    /// </summary>
    public override Segment Clone() => CloneCurve();

    public override void Save(BinaryWriter writer)
    {
        // Binary layout is the LED count, the point count, the reverse flag, then each point;
        // reading code must follow the same order.
        writer.Write(numOfLEDs);
        writer.Write(base.Points.Count);
        writer.Write(reverseOrderOnOutput);
        foreach (BezierPt point in base.Points)
        {
            point.Save(writer);
        }
    }

    public void OffsetPoints(float dx, float dy)
    {
        // Moves only each point's Main position; for example (10, 5) with dx 2 and dy -1 becomes
        // (12, 4).
        foreach (BezierPt pt in points)
        {
            PointF main = pt.Main;
            pt.Main = new PointF(main.X + dx, main.Y + dy);
        }
    }

    public override void Save(XmlSaveFile sf, XmlElement node)
    {
        XmlUtils.AppendElement(sf.XmlDoc, node, "NumOfLEDs", numOfLEDs.ToString());
        XmlUtils.AppendElement(sf.XmlDoc, node, "ReverseOrderOnOutput", reverseOrderOnOutput.ToString());
        foreach (BezierPt point in base.Points)
        {
            XmlElement nodePt = sf.XmlDoc.CreateElement("BezierPt");
            point.Save(sf, nodePt);
            node.AppendChild(nodePt);
        }
    }

    public override bool Load(XmlLoadFile sf, XmlNode mainNode)
    {
        points.Clear();
        foreach (XmlNode node1 in mainNode.ChildNodes)
        {
            // Every child is tried as NumOfLEDs and ReverseOrderOnOutput before the BezierPt
            // filter, with 1 and 100000 passed as the bounds for NumOfLEDs.
            XmlUtils.TryToLoadInt(node1, "NumOfLEDs", 1, 100000, ref numOfLEDs);
            XmlUtils.TryToLoadBool(node1, "ReverseOrderOnOutput", ref reverseOrderOnOutput);
            if (node1.Name != "BezierPt")
                continue;
            BezierPt pt = new BezierPt();
            // Points that fail to load are skipped, and Load returns true regardless.
            if (!pt.Load(sf, node1))
                continue;
            points.Add(pt);
        }
        CountLengths();
        return true;
    }
}
