/*
 * Undoable edit that overwrites Bezier points, each addressed by strip ID, mapping group name and
 * point index. Execute writes the new values, and InvExecute writes the values captured by
 * RememberOrigValue or taken over by CopyOrigValue. Both then refresh each touched segment once,
 * redraw the preview and refresh whichever mapping UI is active, either the new-design MappingView
 * or the classic MappingWindow. CompareProperty matches commands that address the same points in
 * the same order, and CopyOrigValue requires that match before taking another command's originals.
 */
using System;
using System.Collections.Generic;
using FenbeRa.Performance;
using FenbeRa.Bezier;

public sealed class SetPointsCommand : IEditCommand
{

    /// <summary>
    /// The three lists are parallel: entry i of pointIndexes, values and origValues all refer to
    /// the same point.
    /// </summary>
    private List<PointAddress> pointIndexes = new List<PointAddress>();
    private List<BezierPt> values = new List<BezierPt>();
    private List<BezierPt> origValues = new List<BezierPt>();


    public SetPointsCommand()
    {
    }

    public SetPointsCommand(
        PointAddress pointIndex, BezierPt value)
    {
        this.values.Add(value);
        this.pointIndexes.Add(pointIndex);
    }

    /// <summary>
    /// Entries are copied one by one, so later changes to the caller's lists do not reach this
    /// command. values needs at least as many entries as pointIndexes, because Execute reads
    /// values[i] for each address.
    /// </summary>
    public SetPointsCommand(
        List<PointAddress> pointIndexes, List<BezierPt> values, String description = "")
    {
        foreach (var index in pointIndexes)
        {
            this.pointIndexes.Add(index);
        }

        foreach (var value in values)
        {
            this.values.Add(value);
        }

        this.description = description;
    }

    /// <summary>
    /// Each key and its value are added together, keeping the lists aligned; their order follows
    /// the dictionary's enumeration.
    /// </summary>
    public SetPointsCommand(
        Dictionary<PointAddress, BezierPt> dict, String description = "")
    {
        foreach (var pointIndex in dict.Keys)
        {
            this.pointIndexes.Add(pointIndex);
            this.values.Add(dict[pointIndex]);
        }

        this.description = description;
    }


    public override String TypeName
    {
        get
        {
            return "ChangePointProperty";
        }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }


    public override String GenerateDescription(ActionContext appData)
    {
        return description;
    }


    public override void Clear()
    {
        pointIndexes.Clear();
        values.Clear();
        origValues.Clear();
    }


    /// <summary>
    /// cmd must be a SetPointsCommand, since it is cast without a check; list entries are added as
    /// they are, not cloned.
    /// </summary>
    public override void Copy(IEditCommand cmd)
    {
        Clear();

        var pcmd = (SetPointsCommand)cmd;

        foreach (var index in pcmd.pointIndexes)
        {
            PointAddress newIndex = index;

            pointIndexes.Add(newIndex);
        }

        foreach (var value in pcmd.values)
            values.Add(value);

        foreach (var value in pcmd.origValues)
            origValues.Add(value);
    }


    public override IEditCommand Clone()
    {
        SetPointsCommand cmd = new SetPointsCommand();

        cmd.Copy(this);

        return cmd;
    }


    public override void Execute(ActionContext appData)
    {

        // When the new shell's active view is the new-design MappingView, that branch runs and
        // returns; otherwise the classic MappingWindow path below is used.
        var _newMappingView = appData.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;

        if (_newMappingView != null)
        {

            Dictionary<Segment, LedStrip> affected = new Dictionary<Segment, LedStrip>();
            int i = 0;

            while (i < pointIndexes.Count)
            {

                var index = pointIndexes[i];
                // Despite its name, origValue here holds the new value taken from values.
                var origValue = values[i];

                var strip = appData.Workspace.GetStrip(index.StripID);

                var group = appData.Workspace.GetMappingGroup(
                        new GridCell(index.StripID
                                , index.MappingGroupName));

                // A clone is stored, so the command's own list entry is never placed in the group
                // and the same value can be applied again.
                group.Points[index.PointIndex] = origValue.Clone();

                // Keying by Segment means each touched group is refreshed once, however many
                // points it holds: three points in group A and one in B give two RefreshSegment
                // calls.
                if (!affected.ContainsKey(group))
                {
                    affected.Add(group, strip);
                }

                ++i;
            }


            foreach (var group in affected.Keys)
            {
                var strip = affected[group];

                strip.RefreshSegment(group);
            }

            appData.PreviewRenderer.Redraw();
            _newMappingView.Refresh();

            return;
        }

        // The classic path looks up an open MappingWindow and uses the result without a null
        // check, so it requires that window to be open.
        var window = appData.FindOpenedWindowByType(typeof(LSS.GUI.Mapping.MappingWindow))
            as LSS.GUI.Mapping.MappingWindow;

        var stripEditor = window.StripEditorDockWindow.UC;

        bool refreshUIControls = false;

        Dictionary<Segment, LedStrip> _affectedMGroups
            = new Dictionary<Segment, LedStrip>();

        {
            {

                for (Int32 counter = 0; counter < pointIndexes.Count; ++counter)
                {

                    var index = pointIndexes[counter];
                    var origValue = values[counter];

                    LedStrip strip = appData.Workspace.GetStrip(index.StripID);

                    var group = appData.Workspace.GetMappingGroup(new GridCell(index.StripID, index.MappingGroupName));
                    // A change of point Type sets refreshUIControls, and UpdateControls is then
                    // called once after all points are written; points whose Type is unchanged
                    // lead only to redraws.
                    if (group.Points[index.PointIndex].Type != origValue.Type)
                        refreshUIControls = true;

                    group.Points[index.PointIndex] = origValue.Clone();

                    if (!_affectedMGroups.ContainsKey(group))
                        _affectedMGroups.Add(group, strip);
                }


                // Segments are refreshed before the preview and strip editor redraw, so both draw
                // the updated points.
                foreach (var group in _affectedMGroups.Keys)
                {
                    var strip = _affectedMGroups[group];
                    strip.RefreshSegment(group);
                }

                if (refreshUIControls)
                    window.UpdateControls();

                appData.PreviewRenderer.Redraw();

                stripEditor.Redraw();
            }
        }
    }

    /// <summary>
    /// Mirrors Execute but writes origValues. RememberOrigValue or CopyOrigValue must first have
    /// filled origValues with one entry per address, since origValues[i] is read for each point.
    /// </summary>
    public override void InvExecute(ActionContext appData)
    {
        var _newMappingView = appData.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (_newMappingView != null)
        {
            Dictionary<Segment, LedStrip> affected = new Dictionary<Segment, LedStrip>();
            int i = 0;

            while (i < pointIndexes.Count)
            {
                var index = pointIndexes[i];
                var origValue = origValues[i];

                var strip = appData.Workspace.GetStrip(index.StripID);
                var group = appData.Workspace.GetMappingGroup(
                        new GridCell(index.StripID, index.MappingGroupName));

                group.Points[index.PointIndex] = origValue.Clone();
                if (!affected.ContainsKey(group))
                    affected.Add(group, strip);
                ++i;
            }

            foreach (var group in affected.Keys)
            {
                var strip = affected[group];
                strip.RefreshSegment(group);
            }

            appData.PreviewRenderer.Redraw();
            _newMappingView.Refresh();
            return;
        }

        var window = appData.FindOpenedWindowByType(typeof(LSS.GUI.Mapping.MappingWindow))
            as LSS.GUI.Mapping.MappingWindow;

        var stripEditor = window.StripEditorDockWindow.UC;

        bool refreshUIControls = false;

        Dictionary<Segment, LedStrip> _affectedMGroups
            = new Dictionary<Segment, LedStrip>();

        {
            {

                for (Int32 counter = 0; counter < pointIndexes.Count; ++counter)
                {

                    var index = pointIndexes[counter];
                    var origValue = origValues[counter];

                    LedStrip strip = appData.Workspace.GetStrip(index.StripID);

                    var group = appData.Workspace.GetMappingGroup(new GridCell(index.StripID, index.MappingGroupName));
                    if (group.Points[index.PointIndex].Type != origValue.Type)
                        refreshUIControls = true;

                    group.Points[index.PointIndex] = origValue.Clone();

                    if (!_affectedMGroups.ContainsKey(group))
                        _affectedMGroups.Add(group, strip);
                }


                foreach (var group in _affectedMGroups.Keys)
                {
                    var strip = _affectedMGroups[group];
                    strip.RefreshSegment(group);
                }

                if (refreshUIControls)
                    window.UpdateControls();

                appData.PreviewRenderer.Redraw();

                stripEditor.Redraw();
            }
        }
    }

    /// <summary>
    /// Reads whatever the groups hold at call time, so calling it before Execute captures the
    /// pre-edit points. The list is cleared first, so repeated calls replace rather than append.
    /// </summary>
    public override void RememberOrigValue(ActionContext appData)
    {
        origValues.Clear();
        for (Int32 counter = 0; counter < pointIndexes.Count; ++counter)
        {
            var index = pointIndexes[counter];

            var group = appData.Workspace.GetMappingGroup(new GridCell(index.StripID, index.MappingGroupName));
            var pt = group.Points[index.PointIndex];

            origValues.Add(pt.Clone());
        }
    }

    /// <summary>
    /// Returns false and leaves origValues untouched when the addresses differ; otherwise it takes
    /// cmd's original values, not cloned, in place of its own.
    /// </summary>
    public override Boolean CopyOrigValue(IEditCommand cmd)
    {
        if (!CompareProperty(cmd))
            return false;

        var pcmd = (SetPointsCommand)cmd;

        origValues.Clear();
        foreach (var pt in pcmd.origValues)
            origValues.Add(pt);

        return true;
    }

    /// <summary>
    /// TypeName is checked before the cast, so another command type gives false instead of an
    /// exception. Only addresses are compared, position by position, so [A, B] and [B, A] differ;
    /// values are ignored.
    /// </summary>
    public override Boolean CompareProperty(IEditCommand cmd)
    {
        if (cmd.TypeName != TypeName)
            return false;

        var pcmd = (SetPointsCommand)cmd;

        if (pointIndexes.Count != pcmd.pointIndexes.Count)
            return false;

        for (Int32 counter = 0; counter < pointIndexes.Count; ++counter)
        {
            if (pointIndexes[counter] != pcmd.pointIndexes[counter])
                return false;
        }

        return true;
    }
}
