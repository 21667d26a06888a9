/*
 * Defines two undoable edit commands. In each, Execute applies a change, InvExecute reverts it,
 * and Copy and Clone duplicate the command's state, while CompareProperty and CopyOrigValue let
 * one command take another's saved original state. FlipYAction mirrors the Y coordinates of the
 * Bezier points in the segments found for a list of grid cells. It then refreshes each affected
 * LED strip view once, re-renders the preview, and redraws either the shell's active mapping view
 * or the older mapping window. SetTextColorCommand sets the text color of one text image generator
 * in the scene being edited, and undo restores the color captured by RememberOrigValue. The global
 * alias lets the name SetTextColorAction refer to SetTextColorCommand throughout the compilation.
 */
global using SetTextColorAction = SetTextColorCommand;
using System;
using System.Collections.Generic;
using System.Drawing;

using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Bezier;
using FenbeRa.Performance;
using Avalonia.Media;
using ReactiveUI;

/// <summary>
/// Reflects segment points vertically about the line y = _yShift; undo does not flip again but
/// restores saved point copies.
/// </summary>
public sealed class FlipYAction : IEditCommand
{

    /// <summary>
    /// Y of the horizontal mirror line; each flipped Y becomes 2 * _yShift - Y, so with _yShift 10
    /// a point at Y 3 moves to 17 and back again.
    /// </summary>
    float _yShift = 0;

    /// <summary>
    /// Flat snapshot of points that InvExecute reads in _winIds order, with each segment's points
    /// in sequence; in the shown code only Copy and CopyOrigValue fill it.
    /// </summary>
    List<BezierPt> _pointsForResult = new List<BezierPt>();

    /// <summary>
    /// Grid cells whose segments are flipped; their order fixes both the snapshot layout and the
    /// result of CompareProperty.
    /// </summary>
    List<GridCell> _winIds = new List<GridCell>();

    public FlipYAction() { }



    /// <summary>
    /// The cell ids are added to a list the command owns, so later changes to the caller's sequence
    /// leave the command unaffected.
    /// </summary>
    public FlipYAction(IEnumerable<GridCell> winIds, float yshift) 
    {
        _yShift = yshift;

        foreach (var wid in winIds)
            _winIds.Add(wid);
    }

    public override string TypeName => "FlipY";

    public override ActionKind ActionType => ActionKind.Edit;
    

    public override string GenerateDescription(ActionContext fw)  => "Flip Y";
    

    public override void Clear()
    {
        _yShift = 0;
        _pointsForResult.Clear();
        _winIds.Clear();
    }

    public override void Copy(IEditCommand y)
    {
        // Clearing first keeps Copy from appending to points or cells left over from earlier
        // state.
        Clear();
        
        var x = (FlipYAction)y;
        // Points are taken through Clone rather than by reference, so the source command's list
        // and this one hold different entries.
        foreach (var pt in x._pointsForResult)
            _pointsForResult.Add(pt.Clone());

        foreach (var wid in x._winIds)
            _winIds.Add(wid);

        _yShift = x._yShift;
    }

    public override IEditCommand Clone()
    {
        var newAction = new FlipYAction();
        newAction.Copy(this);

        return newAction;
    }

    public override void Execute(ActionContext fw)
    {
        var shellWindow = fw.NewShellWindow;
        // A shell whose active view is a MappingView is handled here and returns early; every
        // other case falls through to the older MappingWindow path below.
        if (shellWindow is not null)
        {
            var mappingView = shellWindow.ActiveView as MappingView;
            if (mappingView is not null)
            {
                // Maps each touched segment to its LED strip view, so a segment reached through
                // several cells is refreshed only once.
                Dictionary<Segment, LedStrip> usedMappings = new Dictionary<Segment, LedStrip>();
                BezierPt pt;

                foreach (var winId in _winIds)
                {
                    // пересчитаем координаты
                    var m = fw.Workspace.FindAdMapping(winId);

                    // покажем на нем изменения.
                    var m_preview_rgb24 = fw.Workspace.FindView(winId.Row);

                    for (int iPt = 0; iPt < m.Points.Count; iPt++)
                    {
                        pt = m.Points[iPt];
                        // prev is null for the first point, so that point's Left handle is never
                        // mirrored.
                        var prev = 0 < iPt ?
                                                 m.Points[iPt - 1] :
                                                 null;

                        // Same mirror formula for the main point; X is kept unchanged.
                        pt.OnlyMain = new PointF(pt.Main.X, (float)(_yShift - (pt.Main.Y - _yShift)));

                        // The Left handle is mirrored only when the preceding point is a curve,
                        // and the Right handle only when this point is one; any other handle keeps
                        // its coordinates.
                        if (prev is not null && prev.IsCurve)
                            pt.Left = new PointF(pt.Left.X, (float)(_yShift - (pt.Left.Y - _yShift)));

                        if (pt.IsCurve)
                            pt.Right = new PointF(pt.Right.X, (float)(_yShift - (pt.Right.Y - _yShift)));
                    }

                    if (!usedMappings.ContainsKey(m))
                        usedMappings.Add(m, m_preview_rgb24);
                }

                foreach (var m in usedMappings.Keys)
                {
                    var img = usedMappings[m];
                    img.RefreshSegment(m);
                }

                // The preview is re-rendered after all segments are refreshed, and only then is
                // the mapping view repainted.
                fw.PreviewRenderer.RenderPreviewForCurrentSizeSettings();

                mappingView.Refresh();

                return;
            }
        }

        // Older window path with the same point math, except that UpdateControls runs before the
        // segment refresh and the strip editor is redrawn last.
        var mappingWindow = fw.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var sewindow = mappingWindow.StripEditorDockWindow.UC;

        Dictionary<Segment, LedStrip> old_way_usedMappings = new Dictionary<Segment, LedStrip>();
        foreach (var winId in _winIds)
        {
            // пересчитаем координаты
            var m = fw.Workspace.FindAdMapping(winId);

            // покажем на нем изменения.
            var preview_rgb24 = fw.Workspace.FindView(winId.Row);

            for (int iPt = 0; iPt < m.Points.Count; iPt++)
            {
                var pt = m.Points[iPt];
                var prev = 0 < iPt ? 
                                 m.Points[iPt - 1] : 
                                 null;

                pt.OnlyMain = new PointF(pt.Main.X, (float)(_yShift - (pt.Main.Y - _yShift)));

                if (prev is not null && prev.IsCurve)
                    pt.Left = new PointF(pt.Left.X, (float)(_yShift - (pt.Left.Y - _yShift)));

                if (pt.IsCurve)
                    pt.Right = new PointF(pt.Right.X, (float)(_yShift - (pt.Right.Y - _yShift)));
            }

            if (!old_way_usedMappings.ContainsKey(m))
                old_way_usedMappings.Add(m, preview_rgb24);
        }

        mappingWindow.UpdateControls();

        foreach (var m in old_way_usedMappings.Keys)
        {
            var img = old_way_usedMappings[m];
            img.RefreshSegment(m);
        }

        fw.PreviewRenderer.RenderPreviewForCurrentSizeSettings();

        sewindow.Redraw();
    }

    /// <summary>
    /// Undo overwrites each segment's points with clones of the saved snapshot instead of mirroring
    /// them again.
    /// </summary>
    public override void InvExecute(ActionContext fw)
    {
        var shellWindow = fw.NewShellWindow;
        if (shellWindow is not null)
        {
            var mappingView = shellWindow.ActiveView as MappingView;
            if (mappingView is not null)
            {
                Dictionary<Segment, LedStrip> usedMappings = new Dictionary<Segment, LedStrip>();

                // n keeps counting across all cells, so _pointsForResult must hold every segment's
                // points in _winIds order; for cells with 3 and 4 points this reads entries 0-2,
                // then 3-6.
                int n = 0;
                foreach (var winId in _winIds)
                {
                    // пересчитаем координаты
                    var m = fw.Workspace.FindAdMapping(winId);

                    // покажем на нем изменения.
                    var m_preview_rgb24 = fw.Workspace.FindView(winId.Row);

                    for (int iPt = 0; iPt < m.Points.Count; iPt++)
                    {
                        m.Points[iPt] = _pointsForResult[n].Clone();
                        n++;
                    }

                    if (!usedMappings.ContainsKey(m))
                        usedMappings.Add(m, m_preview_rgb24);
                }

                foreach (var m in usedMappings.Keys)
                {
                    var img = usedMappings[m];
                    img.RefreshSegment(m);
                }

                fw.PreviewRenderer.RenderPreviewForCurrentSizeSettings();

                mappingView.Refresh();

                return;
            }
        }

        var mappingWindow = fw.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var sewindow = mappingWindow.StripEditorDockWindow.UC;

        Dictionary<Segment, LedStrip> old_way_usedMappings = new Dictionary<Segment, LedStrip>();
        // Uses the same running index as the shell path above.
        int nn = 0;
        foreach (var winId in _winIds)
        {
            // пересчитаем координаты
            var m = fw.Workspace.FindAdMapping(winId);

            // покажем на нем изменения.
            var preview_rgb24 = fw.Workspace.FindView(winId.Row);

            for (int iPt = 0; iPt < m.Points.Count; iPt++)
            {
                m.Points[iPt] = _pointsForResult[nn].Clone();
                nn++;
            }

            if (!old_way_usedMappings.ContainsKey(m))
                old_way_usedMappings.Add(m, preview_rgb24);
        }

        mappingWindow.UpdateControls();

        foreach (var m in old_way_usedMappings.Keys)
        {
            var img = old_way_usedMappings[m];
            img.RefreshSegment(m);
        }

        fw.PreviewRenderer.RenderPreviewForCurrentSizeSettings();

        sewindow.Redraw();
    }

    /// <summary>
    /// Replaces only the point snapshot with clones of the other command's points, keeps the cells
    /// and the shift, and always returns true; an argument that is not a FlipYAction makes the cast
    /// throw.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand a)
    {
        var x = (FlipYAction)a;

        _pointsForResult.Clear();

        foreach (var pt in x._pointsForResult)
            _pointsForResult.Add(pt.Clone());

        return true;
    }

    /// <summary>
    /// Two flips match when their cell lists are equal element by element and in the same order;
    /// _yShift and the saved points are not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand a)
    {
        // Checking TypeName first screens out other command types before the cast below.
        if (a.TypeName != this.TypeName)
            return false;

        var withProps = (FlipYAction)a;

        if (_winIds.Count != withProps._winIds.Count)
            return false;

        for (int i = 0; i < _winIds.Count; i++)
        {
            var thisWid = _winIds[i];
            var xWid = withProps._winIds[i];

            if (thisWid != xWid)
                return false;
        }

        return true;
    }
    
}

/// <summary>
/// Sets the text color of one text element in the scene being edited and restores its earlier color
/// on undo.
/// </summary>
public sealed class SetTextColorCommand : IEditCommand
{
    /// <summary>
    /// Index into the scene's Elements; -1 marks a command with no target set.
    /// </summary>
    int _indEl = -1;

    FenbeRa.Performance.ColorRGBW _colorToSet = ColorRGBWs.White;

    /// <summary>
    /// Color that InvExecute restores; it stays White until RememberOrigValue or CopyOrigValue sets
    /// it.
    /// </summary>
    FenbeRa.Performance.ColorRGBW _colorOrg = ColorRGBWs.White;

    public SetTextColorCommand() { }
    
    public SetTextColorCommand(int ind, FenbeRa.Performance.ColorRGBW col)
    {
        _indEl = ind;
        _colorToSet = col;
    }

    /// <summary>
    /// сообщается для Undo, а так же для приведения действий к их Id числовому
    /// </summary>          
    public override string TypeName => "SetIGTextColor";

    /// <summary>
    /// сообщается для Undo, а так же для приведения действий к их Id числовому
    /// </summary>          
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];

        return $"Set color: {_colorToSet}";
    }

    /// <summary>
    /// Resets only the index; Copy overwrites both colors right after calling this.
    /// </summary>
    public override void Clear()
    {
        _indEl = -1;
    }


    public override void Copy(IEditCommand y)
    {
        Clear();

        SetTextColorCommand x = (SetTextColorCommand)y;

        _indEl = x._indEl;
        _colorToSet = x._colorToSet;
        _colorOrg = x._colorOrg;

    }

    public override IEditCommand Clone()
    {
        SetTextColorCommand newA = new SetTextColorCommand();
        newA.Copy(this);

        return newA;
    }


    /// <summary>
    /// Finds the element by index, treats its generator as IGText and assigns the new color.
    /// </summary>
    public override void Execute(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        el.TextColorRGBW = _colorToSet;

        var shellWindow = fw.NewShellWindow;
        // When a shell window exists, the method returns here even if the active view is not a
        // VideoSceneView, so LastOpenedWindow is updated only when there is no shell window.
        if (shellWindow is not null)
        {
            var scView = shellWindow.ActiveView as VideoSceneView;
            if (scView is not null)
            {
                scView.Refresh();
            }
            return;
        }

        var videoSceneWindow = fw.LastOpenedWindow;
        if (videoSceneWindow is not null)
        {
            videoSceneWindow.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit; 
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        el.TextColorRGBW = _colorOrg;

        var shellWindow = fw.NewShellWindow;
        if (shellWindow is not null)
        {
            var scView = shellWindow.ActiveView as VideoSceneView;
            if (scView is not null)
            {
                scView.Refresh();
            }
            return;
        }

        var videoSceneWindow = fw.LastOpenedWindow;
        if (videoSceneWindow is not null)
        {
            videoSceneWindow.UpdateControls();
        }
    }


    /// <summary>
    /// Stores the element's current color in _colorOrg; it has to run before Execute, or undo
    /// restores whatever _colorOrg already held (White by default).
    /// </summary>
    public override void RememberOrigValue(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        _colorOrg = el.TextColorRGBW;           
    }

    /// <summary>
    /// Works only for a command on the same element: it takes that command's original color, so
    /// undoing this one restores the color the other recorded, and returns false without changes
    /// otherwise.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand a)
    {
        if (!CompareProperty(a))
            return false;

        var x = a as SetTextColorCommand;

        _colorOrg = x._colorOrg;

        return true;
    }

    /// <summary>
    /// Commands match on TypeName and element index; their colors are not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand a)
    {
        if (a.TypeName != this.TypeName)
            return false;

        var x = a as SetTextColorCommand;
        return _indEl == x._indEl;
    }

}
