/*
 * An undoable edit that mirrors bezier curves horizontally about a vertical line at
 * originalMidPoint. Execute visits the curve behind each stored BezierPointRef and moves every
 * point's main position. It also moves the left handle when the previous point is curved and the
 * right handle when the point itself is curved. InvExecute instead overwrites each point with a
 * clone taken from originalValues. Both target the newer MappingView when it is the active view
 * and otherwise the older MappingWindow, then refresh each affected strip once, update the preview
 * buffer and redraw. originalValues is filled only by Copy or CopyOrigValue, so one of them must
 * run before InvExecute.
 */
using System.Collections.Generic;
using FenbeRa.Bezier;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class FlipXCommand : CommandBase2
{
    /// <summary>
    /// X position of the mirror line; a point at x moves to 2 * mid - x.
    /// </summary>
    float originalMidPoint = 0f;
    /// <summary>
    /// Snapshot of the points before the flip: one entry per point of each referenced curve, in the
    /// order bezior lists them. InvExecute consumes it through a running index.
    /// </summary>
    List<BezierPt> originalValues = new List<BezierPt>();
    /// <summary>
    /// References to the curves the command acts on, kept in the order and with the duplicates they
    /// were given.
    /// </summary>
    List<BezierPointRef> bezior = new List<BezierPointRef>();

    public FlipXCommand()
    {
    }

    /// <summary>
    /// The references are added to the command's own list; originalValues stays empty here.
    /// </summary>
    public FlipXCommand(IEnumerable<BezierPointRef> bm, float midPoint)
    {
        originalMidPoint = midPoint;
        foreach (BezierPointRef item in bm)
        {
            bezior.Add(item);
        }
    }

    public override string TypeName => "FlipX";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel project)
    {
        return "Flip X";
    }

    public override void Clear()
    {
        originalMidPoint = 0f;
        originalValues.Clear();
        bezior.Clear();
    }

    /// <summary>
    /// Assumes source is a FlipXCommand; any other type throws at the cast. Snapshot points are
    /// cloned one by one, while the references are added as the same items.
    /// </summary>
    public override void Copy(CommandBase2 source)
    {
        Clear();
        FlipXCommand flipXCommand = (FlipXCommand)source;
        foreach (BezierPt item in flipXCommand.originalValues)
        {
            originalValues.Add(item.Clone());
        }
        foreach (BezierPointRef item2 in flipXCommand.bezior)
        {
            bezior.Add(item2);
        }
        originalMidPoint = flipXCommand.originalMidPoint;
    }

    public override CommandBase2 Clone()
    {
        FlipXCommand flipXCommand = new FlipXCommand();
        flipXCommand.Copy(this);
        return flipXCommand;
    }

    public override void Execute(MainViewModel project)
    {
        // Takes the newer mapping view when the shell's active view is one; otherwise control
        // falls through to the MappingWindow branch below.
        LSS.GUI.NewDesign.Mapping.MappingView mappingView = project.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (mappingView != null)
        {
            // Collects each distinct curve with its strip, so a curve reached through several
            // references is refreshed only once.
            Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
            foreach (BezierPointRef item in bezior)
            {
                LedBezierCurve curve = project.Workspace.GetCurve(item);
                LedStrip ledStrip = project.Workspace.GetStrip(item.StripIndex);
                for (int i = 0; i < curve.Points.Count; i++)
                {
                    BezierPt bezierPt = curve.Points[i];
                    // The previous point decides whether this point's left handle belongs to a
                    // curved segment.
                    BezierPt bezierPt2 = (0 < i) ? curve.Points[i - 1] : null;
                    // Mirrors the main point around the mid line and keeps y: with mid 100, x 130
                    // becomes 100 - (130 - 100) = 70.
                    bezierPt.OnlyMain = new System.Drawing.PointF(originalMidPoint - (bezierPt.Main.X - originalMidPoint), bezierPt.Main.Y);
                    if (bezierPt2 != null && bezierPt2.IsCurve)
                    {
                        bezierPt.Left = new System.Drawing.PointF(originalMidPoint - (bezierPt.Left.X - originalMidPoint), bezierPt.Left.Y);
                    }
                    if (bezierPt.IsCurve)
                    {
                        bezierPt.Right = new System.Drawing.PointF(originalMidPoint - (bezierPt.Right.X - originalMidPoint), bezierPt.Right.Y);
                    }
                }
                if (!dictionary.ContainsKey(curve))
                {
                    dictionary.Add(curve, ledStrip);
                }
            }
            foreach (LedBezierCurve key in dictionary.Keys)
            {
                LedStrip ledStrip2 = dictionary[key];
                ledStrip2.RefreshForCurve(key);
            }
            // The preview buffer and the view are updated only after every strip has been
            // refreshed from its changed curve.
            project.PreviewRenderer.UpdateBufferAsync();
            mappingView.Refresh();
            return;
        }
        // Older window path with the same flip as above. Here the window's controls are updated
        // before the strips are refreshed and the strip editor redrawn.
        LSS.GUI.Mapping.MappingWindow mappingWindow = project.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
        Dictionary<LedBezierCurve, LedStrip> dictionary2 = new Dictionary<LedBezierCurve, LedStrip>();
        foreach (BezierPointRef item2 in bezior)
        {
            LedBezierCurve curve2 = project.Workspace.GetCurve(item2);
            LedStrip ledStrip3 = project.Workspace.GetStrip(item2.StripIndex);
            for (int j = 0; j < curve2.Points.Count; j++)
            {
                BezierPt bezierPt3 = curve2.Points[j];
                BezierPt bezierPt4 = (0 < j) ? curve2.Points[j - 1] : null;
                bezierPt3.OnlyMain = new System.Drawing.PointF(originalMidPoint - (bezierPt3.Main.X - originalMidPoint), bezierPt3.Main.Y);
                if (bezierPt4 != null && bezierPt4.IsCurve)
                {
                    bezierPt3.Left = new System.Drawing.PointF(originalMidPoint - (bezierPt3.Left.X - originalMidPoint), bezierPt3.Left.Y);
                }
                if (bezierPt3.IsCurve)
                {
                    bezierPt3.Right = new System.Drawing.PointF(originalMidPoint - (bezierPt3.Right.X - originalMidPoint), bezierPt3.Right.Y);
                }
            }
            if (!dictionary2.ContainsKey(curve2))
            {
                dictionary2.Add(curve2, ledStrip3);
            }
        }
        mappingWindow.UpdateControls();
        foreach (LedBezierCurve key2 in dictionary2.Keys)
        {
            LedStrip ledStrip4 = dictionary2[key2];
            ledStrip4.RefreshForCurve(key2);
        }
        project.PreviewRenderer.UpdateBufferAsync();
        uC.Redraw();
    }

    public override void InvExecute(MainViewModel project)
    {
        LSS.GUI.NewDesign.Mapping.MappingView mappingView = project.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (mappingView != null)
        {
            Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
            // Running index into originalValues across all curves, never reset per curve, so the
            // snapshot must match the curves' points in both order and count.
            int num = 0;
            foreach (BezierPointRef item in bezior)
            {
                LedBezierCurve curve = project.Workspace.GetCurve(item);
                LedStrip ledStrip = project.Workspace.GetStrip(item.StripIndex);
                for (int i = 0; i < curve.Points.Count; i++)
                {
                    // Assigns a clone of the stored point rather than the stored object, keeping
                    // the snapshot apart from the live curve.
                    curve.Points[i] = originalValues[num].Clone();
                    num++;
                }
                if (!dictionary.ContainsKey(curve))
                {
                    dictionary.Add(curve, ledStrip);
                }
            }
            foreach (LedBezierCurve key in dictionary.Keys)
            {
                LedStrip ledStrip2 = dictionary[key];
                ledStrip2.RefreshForCurve(key);
            }
            project.PreviewRenderer.UpdateBufferAsync();
            mappingView.Refresh();
            return;
        }
        // Older window path: restores the points the same way, then updates the window controls,
        // refreshes the strips and redraws the strip editor.
        LSS.GUI.Mapping.MappingWindow mappingWindow = project.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        LSS.GUI.Mapping.StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
        Dictionary<LedBezierCurve, LedStrip> dictionary2 = new Dictionary<LedBezierCurve, LedStrip>();
        int num2 = 0;
        foreach (BezierPointRef item2 in bezior)
        {
            LedBezierCurve curve2 = project.Workspace.GetCurve(item2);
            LedStrip ledStrip3 = project.Workspace.GetStrip(item2.StripIndex);
            for (int j = 0; j < curve2.Points.Count; j++)
            {
                curve2.Points[j] = originalValues[num2].Clone();
                num2++;
            }
            if (!dictionary2.ContainsKey(curve2))
            {
                dictionary2.Add(curve2, ledStrip3);
            }
        }
        mappingWindow.UpdateControls();
        foreach (LedBezierCurve key2 in dictionary2.Keys)
        {
            LedStrip ledStrip4 = dictionary2[key2];
            ledStrip4.RefreshForCurve(key2);
        }
        project.PreviewRenderer.UpdateBufferAsync();
        uC.Redraw();
    }

    /// <summary>
    /// Replaces only the snapshot, cloning each point; bezior and the mid point are left as they
    /// are. Always returns true.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 copyFrom)
    {
        FlipXCommand flipXCommand = (FlipXCommand)copyFrom;
        originalValues.Clear();
        foreach (BezierPt item in flipXCommand.originalValues)
        {
            originalValues.Add(item.Clone());
        }
        return true;
    }

    /// <summary>
    /// Equal when both are FlipX commands holding the same references in the same order, compared
    /// with !=; the mid point and the snapshot are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 toCompare)
    {
        if (toCompare.TypeName != TypeName)
        {
            return false;
        }
        // The TypeName check above is what makes this cast hold.
        FlipXCommand flipXCommand = (FlipXCommand)toCompare;
        if (bezior.Count != flipXCommand.bezior.Count)
        {
            return false;
        }
        for (int i = 0; i < bezior.Count; i++)
        {
            BezierPointRef bezierObject = bezior[i];
            BezierPointRef bezierObject2 = flipXCommand.bezior[i];
            if (bezierObject != bezierObject2)
            {
                return false;
            }
        }
        return true;
    }
}
