/*
 * Removes a set of strip points and restores them on undo. When built from a list, the addresses
 * are sorted ascending. RememberOrigValue must run before Execute, because it stores a clone of
 * each addressed point in ptArr at the same index as its address. Execute removes points walking
 * the list backwards, and InvExecute reinserts them forwards, so indices within a segment stay
 * valid in both directions. Afterwards each touched strip renumbers its point addresses once, the
 * preview updates point properties, and the new-design mapping view or the docked strip editor
 * redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class RemoveStripPointsAction : IEditCommand
{
    /// <summary>
    /// The list constructor keeps these in ascending order; the single-address constructor has
    /// nothing to sort.
    /// </summary>
    private List<PointAddress> stripPointAddList = new List<PointAddress>();
    /// <summary>
    /// Saved points, parallel to stripPointAddList: ptArr[i] is the point that stood at
    /// stripPointAddList[i].
    /// </summary>
    private List<FenbeRa.Bezier.BezierPt> ptArr = new List<FenbeRa.Bezier.BezierPt>();

    public RemoveStripPointsAction() { }

    public RemoveStripPointsAction(PointAddress aSPA)
    {
        stripPointAddList.Add(aSPA);
    }

    public RemoveStripPointsAction(List<PointAddress> aStripPointAddList)
    {
        // copy to be able to sort
        List<PointAddress> list = new List<PointAddress>();
        // The sort works on a copy, so entries are removed from it and the caller's list is left
        // untouched.
        foreach (var spa in aStripPointAddList)
            list.Add(spa);

        // sort
        while (list.Count != 0)
        {
            // This is a selection sort. Each pass starts from a sentinel with every field at
            // int.MaxValue - 1, finds the smallest remaining address by PointAddress's < operator,
            // and moves it to stripPointAddList.
            PointAddress tmpStripPointAdd = new PointAddress { stripAddress = int.MaxValue - 1, segmentIndex = int.MaxValue - 1, pointIndex = int.MaxValue - 1 };
            int foundIndex = -1;
            for (int i = 0; i < list.Count; i++)
            {
                var curStripPointAdd = list[i];
                if (curStripPointAdd < tmpStripPointAdd)
                {
                    tmpStripPointAdd = curStripPointAdd;
                    foundIndex = i;
                }
            }
            list.RemoveAt(foundIndex);
            stripPointAddList.Add(tmpStripPointAdd);
        }
    }

    public override string TypeName { get { return "RemoveStripPoints"; } }

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext execContext)
    {
        if (stripPointAddList.Count == 1)
            return "Remove point";
        return "Remove points";
    }

    public override void Clear()
    {
        ptArr.Clear();
        stripPointAddList.Clear();
    }

    public override void Copy(IEditCommand actionTo)
    {
        Clear();
        RemoveStripPointsAction action = (RemoveStripPointsAction)actionTo;
        foreach (var spa in action.stripPointAddList)
            stripPointAddList.Add(spa);
        foreach (var pt in action.ptArr)
            ptArr.Add(pt.Clone());
    }

    public override IEditCommand Clone()
    {
        RemoveStripPointsAction copy = new RemoveStripPointsAction();
        copy.Copy(this);
        return copy;
    }

    override public void Execute(ActionContext execContext)
    {
        var activeView = execContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (activeView != null)
        {
            var strips = new List<LedStrip>();
            // Removing from the highest address down keeps lower indices valid. To remove points 1
            // and 3 from one segment, point 3 goes first, so point 1 is still at index 1.
            for (int i = stripPointAddList.Count - 1; i >= 0; --i)
            {
                var spa = stripPointAddList[i];
                var strip = execContext.Workspace.GetStrip(spa.stripAddress);
                var segment = execContext.Workspace.GetStripSegment(new GridCell(spa.stripAddress, spa.segmentIndex));
                segment.Points.RemoveAt(spa.pointIndex);
                // Each strip is collected once, so its addresses are renumbered once after all
                // removals.
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }
            
            foreach (var strip in strips)
                strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            activeView.Refresh();
            return;
        }

        // The legacy path for the docked strip editor does the same removals.
        var mappingDockWin = execContext.GetOpenedUWPDockWindow(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        {
            var stripEditor = mappingDockWin.StripEditorDockWindow.UC;

            var strips = new List<LedStrip>();
            for (int i = stripPointAddList.Count - 1; i>=0; --i)
            {
                var spa = stripPointAddList[i];
                var strip = execContext.Workspace.GetStrip(spa.stripAddress);
                var segment = execContext.Workspace.GetStripSegment(new GridCell(spa.stripAddress, spa.segmentIndex));
                segment.Points.RemoveAt(spa.pointIndex);
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }
            foreach (var strip in strips)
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
            var strips = new List<LedStrip>();
            // Inserting in ascending order puts each point back at its original index: point 1
            // goes back first, and then point 3 lands at index 3 again.
            for (int i = 0; i < stripPointAddList.Count; ++i)
            {
                var spa = stripPointAddList[i];
                var strip = execContext.Workspace.GetStrip(spa.stripAddress);
                var segment = execContext.Workspace.GetStripSegment(new GridCell(spa.stripAddress, spa.segmentIndex));
                var pt = ptArr[i];
                // A clone is inserted, so ptArr stays intact for another undo after a redo.
                segment.Points.Insert(spa.pointIndex, pt.Clone());
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }
            foreach (var strip in strips)
                strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            activeView.Refresh();
            return;
        }

        var mappingDockWin = execContext.GetOpenedUWPDockWindow(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        {
            var stripEditor = mappingDockWin.StripEditorDockWindow.UC;

            var strips = new List<LedStrip>();
            for (int i = 0; i < stripPointAddList.Count; ++i)
            {
                var spa = stripPointAddList[i];
                var strip = execContext.Workspace.GetStrip(spa.stripAddress);
                var segment = execContext.Workspace.GetStripSegment(new GridCell(spa.stripAddress, spa.segmentIndex));
                var pt = ptArr[i];
                segment.Points.Insert(spa.pointIndex, pt.Clone());
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }
            foreach (var strip in strips)
                strip.UpdatePointsAddresses();
            execContext.PreviewRenderer.UpdatePointProps();

            stripEditor.Redraw();
        }
    }

    public override void RememberOrigValue(ActionContext execContext)
    {
        var wndView = execContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (wndView == null)
        {
            var mappingDockWin = execContext.GetOpenedUWPDockWindow(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
            _ = mappingDockWin.StripEditorDockWindow.UC;
        }

        // Points are read while they still exist, so this has to run before Execute removes them.
        ptArr.Clear();
        for (int i = 0; i < stripPointAddList.Count; ++i)
        {
            var spa = stripPointAddList[i];
            var strip = execContext.Workspace.GetStrip(spa.stripAddress);
            var segment = execContext.Workspace.GetStripSegment(new GridCell(spa.stripAddress, spa.segmentIndex));
            var pt = segment.Points[spa.pointIndex];
            ptArr.Add(pt.Clone());
        }
    }
}
