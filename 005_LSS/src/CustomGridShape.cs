/*
 * Lays out a rectangular grid whose X and Y divisions come from two spec strings, each parsed into
 * cumulative fractions of the span between StartPt and EndPt. BuildGridSteps turns both strings
 * into node lists and records each total and parse error as it goes. ChangeShape, GetDrawPoints
 * and GetHitPoints each call BuildGridSteps again and scale the fractions onto the corners, so
 * every edit to a spec or to the corners must be followed by a rebuild. Save and Load persist only
 * the two strings next to the base element's data.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using LSS;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using System.Xml;

public sealed class CustomGridShape : AnnotationElement
{
    public override string TypeName => "CustomGrid";
    public override string Title => "Custom";

    public override string IconPath => @"Assets/Shapes/customGrid.png";
    private string advancedX;
    private string advancedY;


    public static string DefaultGridSpec()
    {
        // Used by ResetDefaults for both axes; its meaning depends entirely on how
        // ElementSequenceParser reads it.
        return "5 10x20 5";
    }


    public string AdvancedX
    {
        get { return advancedX; }
        // The grid is rebuilt before the notifications, so listeners that read GridNodeArray or
        // the error and total properties see the new values.
        set
        {
            advancedX = value;
            ChangeShape();
            this.RaisePropertyChanged("AdvancedX");
            this.RaisePropertyChanged("AdvancedXReadonly");
        }
    }
    public string AdvancedY
    {
        get { return advancedY; }
        set
        {
            advancedY = value;
            ChangeShape();
            this.RaisePropertyChanged("AdvancedY");
            this.RaisePropertyChanged("AdvancedYReadonly");
        }
    }

    public string AdvancedXReadonly => advancedX;
    public string AdvancedYReadonly => advancedY;

    public int TotalLengthX { get; private set; }
    public int TotalLengthY { get; private set; }
    public string AdvancedXError { get; private set; }
    public string AdvancedYError { get; private set; }
    public AvaloniaList<float> NodesX { get; private set; }
    public AvaloniaList<float> NodesY { get; private set; }


    /// <summary>
    /// Specs are compared as raw text, so two strings that parse to the same divisions still count
    /// as different.
    /// </summary>
    public override bool IsEquivalentTo(AnnotationElement obj)
    {
        var shape = obj as CustomGridShape;
        if (shape == null || this.ActiveFlag != shape.ActiveFlag)
            return false;

        return this.advancedX == shape.advancedX &&
            this.advancedY == shape.advancedY &&
            this.StartPointValue == shape.StartPointValue &&
            this.EndPointValue == shape.EndPointValue;
    }

    public override AnnotationElement Clone()
    {
        var s = new CustomGridShape();
        s.CopyFrom(this);
        return s;
    }


    public override void CopyFrom(AnnotationElement shape2)
    {
        // Throws InvalidCastException when given any other AnnotationElement type.
        var shape = (CustomGridShape)shape2;
        base.CopyFrom(shape);
        this.advancedX = shape.advancedX;
        this.advancedY = shape.advancedY;

        ChangeShape();
        this.RaisePropertyChanged("AdvancedX");
        this.RaisePropertyChanged("AdvancedXReadonly");
        this.RaisePropertyChanged("AdvancedY");
        this.RaisePropertyChanged("AdvancedYReadonly");
    }



    // AnnotationElement calls this node rebuild OnUpdateGridSize, SETAddCustomGrid Update.
    public override void OnUpdateGridSize() => ChangeShape();
    public void Update() => ChangeShape();

    /// <summary>
    /// Fills GridNodeArray row by row, with Y in the outer loop and X in the inner loop, so the
    /// node at column c and row r is at index r * lengthX.Count + c. With 4 X nodes and 3 Y nodes,
    /// that gives 12 points.
    /// </summary>
    public void ChangeShape()
    {
        BuildGridSteps(out var lengthX, out var lengthY);

        int index = 0;

        GridNodeArray = new PointF[lengthX.Count * lengthY.Count];
        for (int indexY = 0; indexY < lengthY.Count; indexY++)
        {
            var y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)lengthY[indexY];
            for (int indexX = 0; indexX < lengthX.Count; indexX++)
            {
                float x = StartPt.X + (EndPt.X - StartPt.X) * (float)lengthX[indexX];
                GridNodeArray[index++] = new PointF(x, (float)y);
            }
        }
    }


    /// <summary>
    /// Returns endpoint pairs that are read as separate segments: first one horizontal line per Y
    /// node from StartPt.X to EndPt.X, then one vertical line per X node. With 4 nodes on each
    /// axis, that makes 16 points for 8 lines.
    /// </summary>
    public override SKPoint[] GetDrawPoints(PlotContext hp)
    {
        BuildGridSteps(out var lengthX, out var lengthY);

        var points = new SKPoint[lengthX.Count * 2 + lengthY.Count * 2];
        int index = 0;

        for (int indexY = 0; indexY < lengthY.Count; indexY++)
        {
            var y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)lengthY[indexY];
            points[index++] = hp.Proj(new SKPoint(StartPt.X, (float)y));
            points[index++] = hp.Proj(new SKPoint(EndPt.X, (float)y));
        }

        for (int indexX = 0; indexX < lengthX.Count; indexX++)
        {
            float x = StartPt.X + (EndPt.X - StartPt.X) * (float)lengthX[indexX];
            points[index++] = hp.Proj(new SKPoint(x, StartPt.Y));
            points[index++] = hp.Proj(new SKPoint(x, EndPt.Y));
        }

        return points;
    }

    /// <summary>
    /// Gives the same intersections as ChangeShape, in the same row-major order, but projected
    /// through hp.
    /// </summary>
    public override SKPoint[] GetHitPoints(PlotContext hp)
    {
        BuildGridSteps(out var lengthX, out var lengthY);
        var points = new SKPoint[lengthX.Count * lengthY.Count];
        int index = 0;

        for (int indexY = 0; indexY < lengthY.Count; indexY++)
        {
            var y = StartPt.Y + (EndPt.Y - StartPt.Y) * (float)lengthY[indexY];
            for (int indexX = 0; indexX < lengthX.Count; indexX++)
            {
                float x = StartPt.X + (EndPt.X - StartPt.X) * (float)lengthX[indexX];
                points[index++] = hp.Proj(new SKPoint(x, (float)y));
            }
        }

        return points;
    }

    /// <summary>
    /// Snaps value to the nearest node. Because only a strictly greater distance is skipped, a tie
    /// goes to the later node. With an empty list no node is chosen, and value comes back as it
    /// was.
    /// </summary>
    private static double FindBestNode(double value, List<double> nodes)
    {
        var bestDistance = double.MaxValue;
        int bestIndex = -1;

        for (int i = 0; i < nodes.Count; i++)
        {
            var distance = Math.Abs(nodes[i] - value);
            if (distance > bestDistance)
                continue;

            bestDistance = distance;
            bestIndex = i;
        }

        if (bestIndex.IsInArrayRange(nodes))
            value = nodes[bestIndex];

        return value;
    }



    /// <summary>
    /// Vector is a struct, so the caller receives the argument unchanged.
    /// </summary>
    public Vector CopyVector(Vector nodeToScale)
    {
        Vector scaled = nodeToScale;
        return scaled;
    }

    /// <summary>
    /// Sets the fields only: no rebuild and no property notifications follow.
    /// </summary>
    public void ResetDefaults()
    {
        advancedX = DefaultGridSpec();
        advancedY = DefaultGridSpec();
    }


    /// <summary>
    /// Writes TotalLengthX/Y and AdvancedXError/YError as a side effect, so even the draw and
    /// hit-test paths refresh them.
    /// </summary>
    public void BuildGridSteps(out List<double> nodesX, out List<double> nodesY)
    {
        nodesX = new List<double>();
        nodesY = new List<double>();

        string errorMsg;

        int lengthX;
        nodesX = ExtractNodes(AdvancedX, out errorMsg, out lengthX);
        TotalLengthX = lengthX;
        AdvancedXError = errorMsg;

        int lengthY;
        nodesY = ExtractNodes(AdvancedY, out errorMsg, out lengthY);
        TotalLengthY = lengthY;
        AdvancedYError = errorMsg;

        //Invert the Y nodes so they work in the opposite direction
        for (int i = 0; i < nodesY.Count; i++)
            nodesY[i] = 1 - nodesY[i];
    }



    //This method just extracts partitions
    private static List<double> ExtractNodes(string nodesText, out string errorMassage, out int totalLength)
    {
        totalLength = 0;
        var nodes = new List<double>();
        var strPartitionMaker = new ElementSequenceParser();

        // When parsing fails or yields no values, the axis falls back to the two nodes 0 and 1, a
        // single undivided cell, and totalLength stays 0.
        if (!(strPartitionMaker.TryParse(nodesText) && strPartitionMaker.GetValues().Count > 0))
        {
            errorMassage = strPartitionMaker.GetErrorMessage();

            nodes.Add(0);
            nodes.Add(1);

            return nodes;
        }

        errorMassage = strPartitionMaker.GetErrorMessage();
        totalLength = strPartitionMaker.GetValues().Sum();

        // Running sums divided by the total give fractions from 0 to 1. For example, values 5, 10,
        // 5 give a total of 20 and nodes 0, 0.25, 0.75, 1.
        int sum = 0;
        nodes.Add(0);

        for (int i = 0; i < strPartitionMaker.GetValues().Count; i++)
        {
            sum += (strPartitionMaker.GetValues()[i]);
            double dt = (sum * 1.0) / totalLength;
            nodes.Add(dt);
        }

        return nodes;
    }



    public override void Save(XmlSaveFile file, XmlElement root)
    {
        base.Save(file, root);
        XmlUtils.AppendElement(file.XmlDoc, root, "AdvancedX", advancedX);
        XmlUtils.AppendElement(file.XmlDoc, root, "AdvancedY", advancedY);
    }

    public override bool Load(XmlLoadFile file, XmlNode root)
    {
        if (!base.Load(file, root))
            return false;

        // Only the two spec strings are read here, and elements with other names are ignored; the
        // nodes are rebuilt on the next ChangeShape.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.Name == "AdvancedX")
                node.TryToLoadString("AdvancedX", ref advancedX);

            if (node.Name == "AdvancedY")
                node.TryToLoadString("AdvancedY", ref advancedY);
        }
        return true;
    }




}
