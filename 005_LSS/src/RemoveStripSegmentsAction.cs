/*
 * Undoable edit that removes segments from LED strips, where a grid cell's Row picks the strip and
 * its Column picks the segment index. RememberOrigValue has to run before Execute: it stores a
 * clone of each cell's segment in removedSegments, in the same order as cells, and InvExecute
 * reinserts them by that index. Both Execute and InvExecute work through the shell's active
 * MappingView when there is one, and otherwise through the MappingWindow's strip editor. Either
 * way they make the same strip edits, call jop once per touched strip, call gof on the preview
 * renderer and refresh the view. Before each removal, ShrinkOutputs adjusts every Ethernet output
 * that carries the strip.
 */
using Avalonia.Collections;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

#nullable disable

public sealed class RemoveStripSegmentsAction : IEditCommand
{
    private List<GridCell> cells = new List<GridCell>();
    private List<Segment> removedSegments = new List<Segment>();

    public RemoveStripSegmentsAction()
    {
    }

    public RemoveStripSegmentsAction(GridCell cell)
    {
        this.cells.Add(cell);
    }

    /// <summary>
    /// Copies the input, then builds cells in ascending order by repeatedly taking the smallest
    /// remaining cell under GridCell's &lt; operator, a selection sort. Every cell must compare
    /// below the (int.MaxValue, int.MaxValue) start value, or index1 stays -1 and RemoveAt throws.
    /// </summary>
    public RemoveStripSegmentsAction(IEnumerable<GridCell> cells)
    {

        List<GridCell> cellList = new List<GridCell>();

        foreach (GridCell cell in cells)
            cellList.Add(cell);
        while (cellList.Count != 0)
        {
            int index1 = -1;
            GridCell segment1 = new GridCell(int.MaxValue, int.MaxValue);
            for (int index2 = 0; index2 < cellList.Count; ++index2)
            {
                GridCell segment2 = cellList[index2];
                if (segment2 < segment1)
                {
                    segment1 = segment2;
                    index1 = index2;
                }
            }
            cellList.RemoveAt(index1);
            this.cells.Add(segment1);
        }
    }

    public override string TypeName => "RemoveStripSegments";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context) => "Remove strip segments";

    public override void Clear()
    {
        this.cells.Clear();
        this.removedSegments.Clear();
    }

    public override void Copy(IEditCommand source)
    {
        // Clears first so that copying into a used instance replaces its cells rather than
        // appending to them.
        this.Clear();
        foreach (GridCell cell in ((RemoveStripSegmentsAction)source).cells)
            this.cells.Add(cell);
        foreach (Segment segment in ((RemoveStripSegmentsAction)source).removedSegments)
            this.removedSegments.Add(segment.Clone());
    }

    public override IEditCommand Clone()
    {
        RemoveStripSegmentsAction removeSegmentsAction = new RemoveStripSegmentsAction();
        removeSegmentsAction.Copy(this);
        return removeSegmentsAction;
    }

    public override void Execute(ActionContext context)
    {
        ShellWindow newShellWindow = context.NewShellWindow;
        if (newShellWindow != null)
        {
            MappingView mappingView = newShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                List<LedStrip> strips = new List<LedStrip>();
                // Walks from the last cell to the first, so cells that sort later are removed
                // first. When later means a higher column on the same row, the columns of cells
                // still waiting stay valid: on row 0, columns 3 and then 1 are removed.
                for (int index = this.cells.Count - 1; index >= 0; --index)
                {
                    GridCell cell = this.cells[index];
                    Segment segment = context.Workspace.hih(cell);
                    LedStrip strip = context.Workspace.hij(cell.Row);
                    // Called with the segment's LED count while the segment is still in the strip.
                    this.ShrinkOutputs(context, strip, segment.NumOfLEDs);
                    strip.Segments.RemoveAt(cell.Column);
                    if (!strips.Contains(strip))
                        strips.Add(strip);
                }
                // Each touched strip is listed once, so jop runs once per strip even when several
                // cells share a row.
                foreach (LedStrip strip in strips)
                    strip.jop();
                context.PreviewRenderer.gof();
                mappingView.Refresh();
                return;
            }
        }

        // Fallback when there is no shell window or its active view is not a MappingView; hxi
        // supplies the MappingWindow, and its strip editor is redrawn.
        MappingWindow mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
        List<LedStrip> changedStrips = new List<LedStrip>();
        for (int index = this.cells.Count - 1; index >= 0; --index)
        {
            GridCell cell = this.cells[index];
            Segment segment = context.Workspace.hih(cell);
            LedStrip strip = context.Workspace.hij(cell.Row);
            this.ShrinkOutputs(context, strip, segment.NumOfLEDs);
            strip.Segments.RemoveAt(cell.Column);
            if (!changedStrips.Contains(strip))
                changedStrips.Add(strip);
        }
        foreach (LedStrip strip in changedStrips)
            strip.jop();
        context.PreviewRenderer.gof();
        stripEditor.Redraw();
    }

    public override void InvExecute(ActionContext context)
    {
        ShellWindow newShellWindow = context.NewShellWindow;
        if (newShellWindow != null)
        {
            MappingView mappingView = newShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                List<LedStrip> strips = new List<LedStrip>();
                // Reinserts in ascending order, the mirror of Execute: on row 0, column 1 goes
                // back first, so column 3 lands where it was.
                for (int index = 0; index < this.cells.Count; ++index)
                {
                    GridCell cell = this.cells[index];
                    LedStrip strip = context.Workspace.hij(cell.Row);
                    Segment segment = this.removedSegments[index];
                    // Inserts a clone rather than the stored segment, so removedSegments stays
                    // available for a later undo.
                    strip.Segments.Insert(cell.Column, segment.Clone());
                    if (!strips.Contains(strip))
                        strips.Add(strip);
                }
                foreach (LedStrip strip in strips)
                    strip.jop();
                context.PreviewRenderer.gof();
                mappingView.Refresh();
                return;
            }
        }

        MappingWindow mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
        List<LedStrip> changedStrips = new List<LedStrip>();
        for (int index = 0; index < this.cells.Count; ++index)
        {
            GridCell cell = this.cells[index];
            LedStrip strip = context.Workspace.hij(cell.Row);
            Segment segment = this.removedSegments[index];
            strip.Segments.Insert(cell.Column, segment.Clone());
            if (!changedStrips.Contains(strip))
                changedStrips.Add(strip);
        }
        foreach (LedStrip strip in changedStrips)
            strip.jop();
        context.PreviewRenderer.gof();
        stripEditor.Redraw();
    }

    /// <summary>
    /// For each connected mapping, finds every output whose strips include this strip, sums
    /// LEDsCount over that output's strips and calls fjb with the output index, the total minus
    /// ledCount, and the total. An output carrying 100 and 50 LEDs, with a 30-LED segment removed,
    /// gives fjb(index, 120, 150).
    /// </summary>
    private void ShrinkOutputs(ActionContext context, LedStrip strip, int ledCount)
    {
        AvaloniaList<NetMapping> netMappings = context.WEMapping.NetMappings;
        foreach (NetMapping mapping in netMappings)
        {
            if (mapping.IsDisconnected)
                continue;
            AvaloniaList<EthernetOutput2> outputs = mapping.Ethernet.Outputs;
            for (int index = 0; index < outputs.Count; ++index)
            {
                EthernetOutput2 output = outputs[index];
                bool containsStrip = false;
                foreach (OutputStrip outputStrip in output.Strips)
                {
                    if (outputStrip.Strip == strip)
                    {
                        containsStrip = true;
                        break;
                    }
                }
                if (containsStrip)
                {
                    int totalLeds = 0;
                    foreach (OutputStrip outputStrip in output.Strips)
                        totalLeds += outputStrip.LEDsCount;
                    mapping.Ethernet.fjb(index, totalLeds - ledCount, totalLeds);
                }
            }
        }
    }

    /// <summary>
    /// Has to run while the segments are still in the workspace; it rebuilds removedSegments from
    /// scratch in the order of cells.
    /// </summary>
    public override void RememberOrigValue(ActionContext context)
    {

        this.removedSegments.Clear();
        int i = 0;
        for (; i < cells.Count; i++)
        {
            GridCell cell = this.cells[i];
            Segment segment = context.Workspace.hih(cell);
            removedSegments.Add(segment.Clone());
        }
    }
}
