/*
 * Merges two segments of the selected LED strip at chosen end points as an undoable command, and
 * defines a constant integer value type that the project can also refer to by the alias declared
 * here. The JoinPointsAction constructor orders the two picked points so the first one lies in the
 * segment with the lower or equal index. RememberOrigValue must snapshot both segments before
 * Execute runs, because InvExecute rebuilds them from those snapshots. Execute and InvExecute
 * first try the mapping view of the new shell window and otherwise fall back to the legacy strip
 * editor window, doing the same segment edits on both paths. ConstantParameter holds one integer
 * that is saved as an XML attribute and raises change notifications through ReactiveUI.
 */
global using EditableColorChannel = ConstantParameter;
using System;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;
using FenbeRa.Bezier;
using System.Drawing;
using System.Linq;
using Avalonia.Media;

// This command is called when we need to join two points from different segments
// of the selected strip. The segment of the second point is merged into the segment
// of the first point and then removed from the strip.
//
public sealed class JoinPointsAction : CommandBase2
{
    /// <summary>
    /// Snapshots of the two segments taken by RememberOrigValue; InvExecute reads them, so they
    /// have to be set before an undo.
    /// </summary>
    LedBezierCurve firstSegment = null;
    LedBezierCurve secondSegment = null;
    /// <summary>
    /// True when the user's first picked point lies in the segment with the lower index; the join
    /// branches use it to decide which of the two meeting points survives.
    /// </summary>
    bool deleteFromSecond;
    /// <summary>
    /// Segment index (animIndex) and point index (keyIndex) of the point whose segment receives the
    /// merged points; after the two-point constructor its segment index is never higher than
    /// secondPoint's.
    /// </summary>
    SortKey firstPoint = SortKey.CreateInvalid();
    SortKey secondPoint = SortKey.CreateInvalid();

    public JoinPointsAction() : base()
    {

    }

    /// <summary>
    /// Orders the points by segment index. Example: pt1 in segment 3 and pt2 in segment 1 give
    /// deleteFromSecond false, firstPoint pt2 and secondPoint pt1, so segment 3 is merged into
    /// segment 1 and then removed; removing the higher index leaves firstPoint's index valid. Equal
    /// indices also take the else branch.
    /// </summary>
    public JoinPointsAction(SortKey pt1, SortKey pt2) : base()
    {
        deleteFromSecond = pt1.animIndex < pt2.animIndex;
        firstPoint = deleteFromSecond ? pt1 : pt2;
        secondPoint = deleteFromSecond ? pt2 : pt1;
    }

    public override string TypeName => "ChangePointProperty";

    public override ActionKind ActionType => ActionKind.Edit;

    // initializes all the collected data
    //
    public override void Clear()
    {
        deleteFromSecond = false;
        firstSegment = null;
        secondSegment = null;
        firstPoint.Reset();
        secondPoint.Reset();
    }

    // copies from the argument, always starting with Clear()
    //
    public override void Copy(CommandBase2 f)
    {
        Clear();
        JoinPointsAction r = (JoinPointsAction)f;

        firstPoint = r.firstPoint;
        secondPoint = r.secondPoint;
        // The segments are cloned with CloneCurve so the copy does not share snapshot objects with
        // the source command.
        firstSegment = r.firstSegment != null ? r.firstSegment.CloneCurve() : null;
        secondSegment = r.secondSegment != null ? r.secondSegment.CloneCurve() : null;
        deleteFromSecond = r.deleteFromSecond;
    }

    public override CommandBase2 Clone()
    {
        JoinPointsAction r = new JoinPointsAction();

        r.Copy(this);

        return r;
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return "Join points";
    }

    /// <summary>
    /// A join happens only when firstPoint is the head or tail of its segment and secondPoint is
    /// the head or tail of the other. The second segment's points are moved, not cloned, into the
    /// first segment, and the second segment is then removed from the strip.
    /// </summary>
    public override void Execute(MainViewModel viewModel)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView bps = ssw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (bps != null)
            {
                LedStrip strip = viewModel.SelectedStrip;

                LedBezierCurve first = strip.Segments[firstPoint.animIndex];
                LedBezierCurve second = strip.Segments[secondPoint.animIndex];

                // Head of the first segment: the second segment's points get prepended, so its
                // joining point has to end up as its last point.
                if (firstPoint.keyIndex == 0)
                {
                    if (secondPoint.keyIndex == 0)
                    {
                        //
                        // here we are attaching the first point in a set to another set's
                        // first point. The second set of points is inverted first
                        //
                        second.InvertDirection();
                        BezierPt p1 = first.Points.First();
                        // After the inversion above, this last point is the second segment's
                        // former head, the point the user picked.
                        BezierPt p2 = second.Points.Last();
                        // When the user's first pick is in the lower segment, the second segment's
                        // joining point is dropped and the first segment's head stays.
                        if (deleteFromSecond)
                        {
                            // remove the 'head' point in the second segment
                            second.Points.RemoveAt(second.Points.Count - 1);
                        }
                        else
                        {
                            // Otherwise the second segment's joining point takes the rest of its
                            // data from the first segment's head via Copy but gets its own Main
                            // position back, and that head is removed.
                            PointF pFirst = p2.Main;

                            p2.Copy(p1);
                            p2.Main = pFirst;
                            first.Points.RemoveAt(0);
                        }
                        // Inserting at 0 from the last point backwards prepends the points in
                        // their order: second [a,b,c] and first [x,y] give first [a,b,c,x,y].
                        for (int n = (second.Points.Count - 1); n >= 0; n--)
                        {
                            BezierPt pt = second.Points[n];

                            first.Points.Insert(0, pt);
                        }
                    }
                    else if (secondPoint.keyIndex == (second.Points.Count - 1))
                    {
                        // here we connect the first point of the first set to the last point
                        // in the second segment
                        //
                        BezierPt p1 = first.Points.First();
                        BezierPt p2 = second.Points.Last();
                        // No inversion is needed here because the second segment's last point
                        // already is the joining point, and the prepend puts it next to the first
                        // segment's head.
                        if (deleteFromSecond)
                        {
                            second.Points.RemoveAt(second.Points.Count - 1);
                        }
                        else
                        {
                            PointF pFirst = p2.Main;

                            p2.Copy(p1);
                            p2.Main = pFirst;

                            first.Points.RemoveAt(0);
                        }
                        for (int n = (second.Points.Count - 1); n >= 0; n--)
                        {
                            BezierPt pt = second.Points[n];

                            first.Points.Insert(0, pt);
                        }
                    }
                    // Runs after either inner branch; since the second segment has the higher
                    // index, removing it does not shift firstPoint's segment.
                    strip.Segments.RemoveAt(secondPoint.animIndex);
                }
                else if (firstPoint.keyIndex == (first.Points.Count - 1))
                {
                    // Tail of the first segment: the second segment's points get appended, so its
                    // joining point has to be its first point.
                    if (secondPoint.keyIndex == 0)
                    {
                        //
                        // here we are attaching the last point in a set to another set's
                        // first point: the last point is removed from the first segment
                        // and all the points of the second segment are added to its end
                        //
                        BezierPt p1 = first.Points.Last();
                        BezierPt p2 = second.Points.First();
                        // The first segment's tail is removed in both cases; with deleteFromSecond
                        // the second segment's head is first moved onto the tail's position,
                        // otherwise it keeps its own position.
                        if (deleteFromSecond)
                        {
                            p2.Main = p1.Main;
                        }
                        first.Points.RemoveAt(first.Points.Count - 1);
                        foreach (BezierPt pt in second.Points)
                        {
                            // Inserting at Count appends, keeping the second segment's order.
                            first.Points.Insert(first.Points.Count, pt);
                        }
                    }
                    else if (secondPoint.keyIndex == (second.Points.Count - 1))
                    {
                        // here we connect the last point of the first set to the last point
                        // in the second set
                        // 
                        second.InvertDirection();
                        // After the inversion the joining point is the second segment's head,
                        // handled as in the case above.
                        if (deleteFromSecond)
                        {
                            second.Points.First().Main = first.Points.Last().Main;
                        }
                        first.Points.RemoveAt(first.Points.Count - 1);
                        foreach (BezierPt pt in second.Points)
                        {
                            first.Points.Insert(first.Points.Count, pt);
                        }
                    }
                    strip.Segments.RemoveAt(secondPoint.animIndex);
                }
                // Rebuilds the strip's derived data, re-renders the preview and refreshes the view
                // so the merged segment is shown.
                strip.RebuildRepresentations();
                viewModel.PreviewRenderer.Render();
                bps.Refresh();
                return;
            }
        }

        // Legacy path, reached when there is no new shell window or its active view is not a
        // mapping view: the same join is done on the selected strip and the strip editor control
        // is redrawn.
        LSS.GUI.Mapping.MappingWindow mai = viewModel.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uc = mai.StripEditorDockWindow.UC;

        LedStrip legacyStrip = viewModel.SelectedStrip;

        LedBezierCurve fs = legacyStrip.Segments[firstPoint.animIndex];
        LedBezierCurve ss = legacyStrip.Segments[secondPoint.animIndex];

        if (firstPoint.keyIndex == 0)
        {
            if (secondPoint.keyIndex == 0)
            {
                ss.InvertDirection();
                BezierPt p1 = fs.Points.First();
                BezierPt p2 = ss.Points.Last();
                if (deleteFromSecond)
                {
                    // remove the 'head' point in the second segment
                    ss.Points.RemoveAt(ss.Points.Count - 1);
                }
                else
                {
                    PointF pFirst = p2.Main;

                    p2.Copy(p1);
                    p2.Main = pFirst;
                    fs.Points.RemoveAt(0);
                }
                for (int n = (ss.Points.Count - 1); n >= 0; n--)
                {
                    BezierPt pt = ss.Points[n];

                    fs.Points.Insert(0, pt);
                }
            }
            else if (secondPoint.keyIndex == (ss.Points.Count - 1))
            {
                // here we connect the first point of the first set to the last point
                // in the second segment
                //
                BezierPt p1 = fs.Points.First();
                BezierPt p2 = ss.Points.Last();
                if (deleteFromSecond)
                {
                    ss.Points.RemoveAt(ss.Points.Count - 1);
                }
                else
                {
                    PointF pFirst = p2.Main;

                    p2.Copy(p1);
                    p2.Main = pFirst;

                    fs.Points.RemoveAt(0);
                }
                for (int n = (ss.Points.Count - 1); n >= 0; n--)
                {
                    BezierPt pt = ss.Points[n];

                    fs.Points.Insert(0, pt);
                }
            }
            legacyStrip.Segments.RemoveAt(secondPoint.animIndex);
        }
        else if (firstPoint.keyIndex == (fs.Points.Count - 1))
        {
            if (secondPoint.keyIndex == 0)
            {
                // the last point is removed from the first segment and all the points
                // of the second segment are added to its end
                //
                BezierPt p1 = fs.Points.Last();
                BezierPt p2 = ss.Points.First();
                if (deleteFromSecond)
                {
                    p2.Main = p1.Main;
                }
                fs.Points.RemoveAt(fs.Points.Count - 1);
                foreach (BezierPt pt in ss.Points)
                {
                    fs.Points.Insert(fs.Points.Count, pt);
                }
            }
            else if (secondPoint.keyIndex == (ss.Points.Count - 1))
            {
                // here we connect the last point of the first set to the last point
                // in the second set
                // 
                ss.InvertDirection();
                if (deleteFromSecond)
                {
                    ss.Points.First().Main = fs.Points.Last().Main;
                }
                fs.Points.RemoveAt(fs.Points.Count - 1);
                foreach (BezierPt pt in ss.Points)
                {
                    fs.Points.Insert(fs.Points.Count, pt);
                }
            }
            legacyStrip.Segments.RemoveAt(secondPoint.animIndex);
        }
        legacyStrip.RebuildRepresentations();
        viewModel.PreviewRenderer.Render();
        uc.Redraw();
    }

    // inverse execute is called when we need to undo the operation
    //
    public override void InvExecute(MainViewModel viewModel)
    {
        LSS.GUI.NewDesign.Shell.ShellWindow ssw = viewModel.NewShellWindow;

        if (ssw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView bps = ssw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (bps != null)
            {
                LedStrip strip = viewModel.SelectedStrip;

                // when inverting, we just copy the segments
                var fs = strip.Segments[firstPoint.animIndex];
                var ss = new LedBezierCurve();
                strip.Segments.Insert(secondPoint.animIndex, ss);

                fs.Points.Clear();
                // Cloned points are inserted at 0 from last to first, which keeps the snapshot's
                // order.
                for (int n = firstSegment.Points.Count - 1; n >= 0; n--)
                {
                    BezierPt pt = firstSegment.Points[n];

                    fs.Points.Insert(0, pt.Clone());
                }
                for (int n = secondSegment.Points.Count - 1; n >= 0; n--)
                {
                    BezierPt pt = secondSegment.Points[n];

                    ss.Points.Insert(0, pt.Clone());
                }
                strip.RebuildRepresentations();
                viewModel.PreviewRenderer.Render();
                bps.Refresh();
                return;
            }
        }

        // Same restore for the legacy strip editor, followed by a redraw of its control.
        LSS.GUI.Mapping.MappingWindow mai = viewModel.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uc = mai.StripEditorDockWindow.UC;

        LedStrip legacyStrip = viewModel.SelectedStrip;

        // when inverting, we just copy the segments
        var firstSeg = legacyStrip.Segments[firstPoint.animIndex];
        var secondSeg = new LedBezierCurve();
        legacyStrip.Segments.Insert(secondPoint.animIndex, secondSeg);

        firstSeg.Points.Clear();
        for (int n = firstSegment.Points.Count - 1; n >= 0; n--)
        {
            BezierPt pt = firstSegment.Points[n];

            firstSeg.Points.Insert(0, pt.Clone());
        }
        for (int n = secondSegment.Points.Count - 1; n >= 0; n--)
        {
            BezierPt pt = secondSegment.Points[n];

            secondSeg.Points.Insert(0, pt.Clone());
        }
        legacyStrip.RebuildRepresentations();
        viewModel.PreviewRenderer.Render();
        uc.Redraw();
    }

    // remember the state before the execute is called, needed for undo
    //
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        // Has to run before Execute, while both segments still sit at their indices; these clones
        // are what InvExecute later copies back.
        LedStrip strip = viewModel.SelectedStrip;

        // when joining points, we remember copies of the two different segments
        var firstSeg = strip.Segments[firstPoint.animIndex];
        var secondSeg = strip.Segments[secondPoint.animIndex];

        firstSegment = firstSeg.CloneCurve();
        secondSegment = secondSeg.CloneCurve();
    }
}

/// <summary>
/// An OptionalValue that always reports a value: a single integer, 255 unless set otherwise, shown
/// as its number in Title and drawn with a fixed dark gray brush.
/// </summary>
public sealed class ConstantParameter : OptionalValue
{
    int colorValue = 255;

    public ConstantParameter() : base() { }

    public ConstantParameter(int val)
    {
        colorValue = val;
    }

    public override string Name => "Constant";

    public override string? Title
    {
        get
        {
            return colorValue.ToString();
        }
    }

    /// <summary>
    /// A new brush is created on every read.
    /// </summary>
    public override IBrush ViewColor => new SolidColorBrush(Avalonia.Media.Color.FromArgb(255, 80, 80, 80));

    public int Value
    {
        get { return colorValue; }
        // RaiseAndSetIfChanged assigns and raises a change notification only when the new value
        // differs from the stored one.
        set { this.RaiseAndSetIfChanged(ref colorValue, value); }
    }

    public override bool HasValue => true;

    public override OptionalValue CreateCopy()
    {
        return new ConstantParameter(colorValue);
    }

    /// <summary>
    /// Writes the number as the Value attribute before letting the base class add its own data.
    /// </summary>
    public override void SaveXml(XmlSaveFile file, XmlElement element)
    {
        file.XmlDoc.AppendAttribute(element, "Value", colorValue.ToString());

        base.SaveXml(file, element);
    }

    public override bool LoadXml(XmlLoadFile file, XmlNode node)
    {
        // Reads the Value attribute with 0 and 255 passed as limits and returns the helper's
        // success result.
        return node.GetInt32Attribute("Value", 0, 255, out colorValue);
    }
}
