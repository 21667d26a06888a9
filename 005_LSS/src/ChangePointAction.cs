/*
 * Splits one segment of the selected strip into two at a point, and on undo joins them back.
 * Execute moves every point after the split point into a new segment inserted right after the
 * original, and starts that new segment with a clone of the split point, so both segments meet at
 * that position. InvExecute appends the next segment back and drops the duplicate point. Each
 * method then renumbers point addresses, updates the preview's point properties and redraws the
 * new-design mapping view if it is active, or else the docked strip editor.
 */
using System.Linq;

public sealed class ChangePointAction : IEditCommand
{
    /// <summary>
    /// Only segmentIndex and pointIndex are read here, since both methods act on
    /// execContext.SelectedStrip.
    /// </summary>
    private PointAddress stripPointAdd = PointAddress.Undefined();

    public ChangePointAction() { }
    public ChangePointAction(PointAddress aStripPointAdd)
    {
        stripPointAdd = aStripPointAdd;
    }

    public override string TypeName { get { return "ChangePointProperty"; } }

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        stripPointAdd.makeUndefined();
    }

    public override void Copy(IEditCommand actionTo)
    {
        Clear();
        ChangePointAction action = (ChangePointAction)actionTo;
        stripPointAdd = action.stripPointAdd;
    }

    public override IEditCommand Clone()
    {
        ChangePointAction copy = new ChangePointAction();
        copy.Copy(this);
        return copy;
    }

    override public void Execute(ActionContext execContext)
    {
        var activeView = execContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (activeView != null)
        {
            var strip = execContext.SelectedStrip;
            var segment = strip.Segments[stripPointAdd.segmentIndex];
            var newSegment = new Segment();

            // Points are taken from the end and inserted at position 0, which keeps their order.
            // For 5 points and pointIndex 2, the loop moves point 4 and then point 3, leaving
            // [0,1,2] and a new segment [3,4].
            while (segment.Points.Count > stripPointAdd.pointIndex + 1)
            {
                newSegment.Points.Insert(0, segment.Points.Last().Clone());
                segment.Points.RemoveAt(segment.Points.Count - 1);
            }
            // The split point is cloned as the new segment's first point, giving [2,3,4] in the
            // example, so the two segments share that position.
            var pt = segment.Points.Last().Clone();
            newSegment.Points.Insert(0, pt);

            strip.Segments.Insert(stripPointAdd.segmentIndex + 1, newSegment);
            // Inserting a segment shifts indices, so the stored point addresses are renumbered
            // before the preview reads them.
            strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            activeView.Refresh();
            return;
        }
        // The legacy path, taken when the new shell shows no mapping view, does the same split and
        // redraws the strip editor instead.
        var mappingDockWin = execContext.GetOpenedUWPDockWindow(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        {
            var stripEditor = mappingDockWin.StripEditorDockWindow.UC;
            var strip = execContext.SelectedStrip;
            var segment = strip.Segments[stripPointAdd.segmentIndex];
            var newSegment = new Segment();

            while (segment.Points.Count > stripPointAdd.pointIndex + 1)
            {
                newSegment.Points.Insert(0, segment.Points.Last().Clone());
                segment.Points.RemoveAt(segment.Points.Count - 1);
            }
            var pt = segment.Points.Last().Clone();
            newSegment.Points.Insert(0, pt);

            strip.Segments.Insert(stripPointAdd.segmentIndex + 1, newSegment);
            strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            stripEditor.Redraw();
        }
    }

    override public void InvExecute(ActionContext execContext)
    {
        var activeView = execContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (activeView != null)
        {
            var strip = execContext.SelectedStrip;
            var segment1 = strip.Segments[stripPointAdd.segmentIndex];
            var segment2 = strip.Segments[stripPointAdd.segmentIndex + 1];

            // Appending the whole next segment and then removing at pointIndex drops the original
            // split point and keeps its clone. [0,1,2] plus [2',3,4] gives [0,1,2,2',3,4], and
            // then [0,1,2',3,4].
            for (int i = 0, icnt = segment2.Points.Count; i < icnt; ++i)
                segment1.Points.Add(segment2.Points[i].Clone());
            segment1.Points.RemoveAt(stripPointAdd.pointIndex);
            // The segment at segmentIndex + 1 must be the one Execute inserted.
            strip.Segments.RemoveAt(stripPointAdd.segmentIndex + 1);
            strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            activeView.Refresh();
            return;
        }

        var mappingDockWin = execContext.GetOpenedUWPDockWindow(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        {
            var stripEditor = mappingDockWin.StripEditorDockWindow.UC;
            var strip = execContext.SelectedStrip;
            var segment1 = strip.Segments[stripPointAdd.segmentIndex];
            var segment2 = strip.Segments[stripPointAdd.segmentIndex + 1];
            
            for (int i = 0, icnt = segment2.Points.Count; i < icnt; ++i)
                segment1.Points.Add(segment2.Points[i].Clone());
            segment1.Points.RemoveAt(stripPointAdd.pointIndex);
            strip.Segments.RemoveAt(stripPointAdd.segmentIndex + 1);
            strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            stripEditor.Redraw();
        }
    }
}
