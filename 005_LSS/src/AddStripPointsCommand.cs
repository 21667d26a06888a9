/*
 * Undoable edit that appends a fixed run of Bezier points to the end of one curve of a strip. The
 * constructors capture the target reference and the points. Execute records the curve's point
 * count and appends clones of the points. It then rebuilds the strip's representations, updates
 * the preview renderer and refreshes whichever mapping editor is in use. InvExecute trims the
 * curve back to the recorded count, so it must follow the matching Execute. Copy clones every
 * stored point, so a copied command holds its own point objects.
 */
using System;
using System.Collections.Generic;

using LSS;
using LSS.GUI.Mapping;

using Avalonia;

using FenbeRa.SystemUtils.Plugins;

using FenbeRa.Xml;

using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Bezier;

public sealed class AddStripPointsCommand : CommandBase2
{
    /// <summary>
    /// Identifies the strip (through StripIndex) and the curve in the workspace that receives the
    /// points. Clear sets it back to BezierPointRef.Invalid().
    /// </summary>
    private BezierPointRef _mModel = BezierPointRef.Invalid();

    private List<BezierPt> _Points = new List<BezierPt>();

    /// <summary>
    /// Point count of the curve just before the last Execute. InvExecute removes points from the
    /// end until the curve is back to this length. Example: a curve with 4 points and 2 stored
    /// points grows to 6 on Execute and shrinks to 4 on InvExecute.
    /// </summary>
    private int _SourcePointsCount;



    /// <summary>
    /// Parameterless form used by Clone, which then fills the new command through Copy.
    /// </summary>
    public AddStripPointsCommand()
        : base()
    {
    }

    public AddStripPointsCommand(BezierPointRef si, BezierPt pt)
        : this()
    {
        _mModel = si;
        _Points.Add(pt);
    }

    public AddStripPointsCommand(BezierPointRef si, BezierPt pt0, BezierPt pt1)
        : this()
    {
        _mModel = si;
        _Points.Add(pt0);
        _Points.Add(pt1);
    }

    public AddStripPointsCommand(BezierPointRef si, BezierPt pt0, BezierPt pt1, BezierPt pt2)
        : this()
    {
        _mModel = si;
        _Points.Add(pt0);
        _Points.Add(pt1);
        _Points.Add(pt2);
    }

    public AddStripPointsCommand(BezierPointRef si, BezierPt pt0, BezierPt pt1, BezierPt pt2, BezierPt pt3)
        : this()
    {
        _mModel = si;
        _Points.Add(pt0);
        _Points.Add(pt1);
        _Points.Add(pt2);
        _Points.Add(pt3);
    }

    public AddStripPointsCommand(BezierPointRef si, BezierPt pt0, BezierPt pt1, BezierPt pt2, BezierPt pt3, BezierPt pt4)
        : this()
    {
        _mModel = si;
        _Points.Add(pt0);
        _Points.Add(pt1);
        _Points.Add(pt2);
        _Points.Add(pt3);
        _Points.Add(pt4);
    }

    /// <summary>
    /// Copies the entries of lpt into the command's own list, so adding to or removing from lpt
    /// afterwards has no effect here.
    /// </summary>
    public AddStripPointsCommand(BezierPointRef si, List<BezierPt> lpt)
        : this()
    {
        _mModel = si;
        foreach (BezierPt p in lpt)
            _Points.Add(p);
    }


    public override string TypeName => "AddStripPoints";



    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }



    public override string GenerateDescription(MainViewModel dat)
    {
        return "Add strip points";
    }

    public override void Clear()
    {
        _Points.Clear();
        _SourcePointsCount = 0;
        _mModel = BezierPointRef.Invalid();
    }

    public override void Copy(CommandBase2 src)
    {
        this.Clear();
        AddStripPointsCommand asp = (AddStripPointsCommand)src;
        this._mModel = asp._mModel;

        foreach (BezierPt p in asp._Points)
            this._Points.Add(p.Clone());

        this._SourcePointsCount = asp._SourcePointsCount;
    }

    public override CommandBase2 Clone()
    {
        AddStripPointsCommand op = new AddStripPointsCommand();
        op.Copy(this);
        return op;
    }

    public override void Execute(MainViewModel dat)
    {
        // The new shell's active MappingView is used when there is one; otherwise the strip editor
        // of the opened MappingWindow is redrawn. Both branches make the same model change.
        LSS.GUI.NewDesign.Mapping.MappingView? mapWindow = dat.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (mapWindow != null)
        {
            LedStrip strip = dat.Workspace.GetStrip(_mModel.StripIndex);

            LedBezierCurve si = dat.Workspace.GetCurve(_mModel);
            // Captured on every run, so a redo after an undo records the count again before
            // appending.
            this._SourcePointsCount = si.Points.Count;
            // Clones are appended, so the curve never holds the command's own point instances and
            // repeated Execute calls don't share objects.
            foreach (BezierPt pt in this._Points)
                si.Points.Add(pt.Clone());

            // The model changes first, then derived data: the strip is rebuilt from the changed
            // curve before the preview renderer and the view are refreshed.
            strip.RebuildRepresentations();

            dat.PreviewRenderer.Update();

            mapWindow.Refresh();
        }
        else
        {
            MappingWindow mw = dat.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            LSS.GUI.Mapping.StripEditorUC sEditUC = mw.StripEditorDockWindow.UC;
            _ = sEditUC.EditorContext;

            LedStrip strip = dat.Workspace.GetStrip(_mModel.StripIndex);

            LedBezierCurve si = dat.Workspace.GetCurve(_mModel);
            this._SourcePointsCount = si.Points.Count;
            foreach (BezierPt pt in this._Points)
                si.Points.Add(pt.Clone());

            strip.RebuildRepresentations();

            dat.PreviewRenderer.Update();

            sEditUC.Redraw();
        }
    }

    public override void InvExecute(MainViewModel dat)
    {
        LSS.GUI.NewDesign.Mapping.MappingView? mapWindow = dat.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
        if (mapWindow != null)
        {
            LedStrip strip = dat.Workspace.GetStrip(_mModel.StripIndex);
            LedBezierCurve si = dat.Workspace.GetCurve(_mModel);
            // Removes from the tail, which assumes the appended points are still the last ones on
            // the curve, as when undo runs in reverse order of execution. If the curve has no more
            // points than the recorded count, nothing is removed.
            while (this._SourcePointsCount < si.Points.Count)
                si.Points.RemoveAt(si.Points.Count - 1);

            strip.RebuildRepresentations();

            dat.PreviewRenderer.Update();

            mapWindow.Refresh();
        }
        else
        {
            MappingWindow mw = dat.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            LSS.GUI.Mapping.StripEditorUC sEditUC = mw.StripEditorDockWindow.UC;
            _ = sEditUC.EditorContext;

            LedStrip strip = dat.Workspace.GetStrip(_mModel.StripIndex);
            LedBezierCurve si = dat.Workspace.GetCurve(_mModel);
            while (this._SourcePointsCount < si.Points.Count)
                si.Points.RemoveAt(si.Points.Count - 1);

            strip.RebuildRepresentations();

            dat.PreviewRenderer.Update();

            sEditUC.Redraw();
        }

    }
}
