/*
 * Undoable edit that mirrors the Y coordinates of whole Bezier curves, each named by a
 * BezierPointRef, about the line y = _MapYSize, then refreshes the strips and views that show
 * them. Execute reflects every point and its active handles in place. InvExecute instead
 * overwrites the points with clones from _OrigPoints, which this class fills only through Copy and
 * CopyOrigValue, so that list must be set before an undo. Both pick the active MappingView of the
 * new shell, otherwise an open MappingWindow and its strip editor; with neither, nothing changes.
 */
using System.Collections.Generic;
using System.Drawing;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using FenbeRa.Bezier;

/// <summary>
/// FlipY edit action
/// </summary>
public sealed class FlipYAction : CommandBase2
{
    /// <summary>
    /// Y of the mirror line: a coordinate y becomes 2 * _MapYSize - y.
    /// </summary>
    private float _MapYSize = 0;
    /// <summary>
    /// Snapshot for undo, laid out as the points of the first referenced curve, then those of the
    /// second, and so on, in _Symbols order.
    /// </summary>
    private List<BezierPt> _OrigPoints = new();
    /// <summary>
    /// References of the curves to flip, kept in the given order, duplicates included.
    /// </summary>
    private List<BezierPointRef> _Symbols = new();

    public FlipYAction() { }
    /// <summary>
    /// The references are copied into this action's own list, so later changes to the passed
    /// sequence do not alter it.
    /// </summary>
    public FlipYAction(IEnumerable<BezierPointRef> symbols, float mapYSize)
    {
        _MapYSize = mapYSize;
        foreach (BezierPointRef s in symbols)
        {
            _Symbols.Add(s);
        }
    }

    public override string TypeName
    {
        get { return "FlipY"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel settings)
    {
        return "Flip Y";
    }

    /// <summary>
    /// Resets all three fields so that Copy starts from an empty action.
    /// </summary>
    public override void Clear()
    {
        _MapYSize = 0;
        _OrigPoints.Clear();
        _Symbols.Clear();
    }

    /// <summary>
    /// Points are added as their Clone() results rather than the source objects; references are
    /// structs and copy by value.
    /// </summary>
    public override void Copy(CommandBase2 copyFrom)
    {
        Clear();
        // Throws InvalidCastException when copyFrom is another kind of action.
        var action = (FlipYAction)copyFrom;
        foreach (var bp in action._OrigPoints)
        {
            this._OrigPoints.Add(bp.Clone());
        }
        foreach (BezierPointRef s in action._Symbols)
        {
            _Symbols.Add(s);
        }
        _MapYSize = action._MapYSize;
    }

    public override CommandBase2 Clone()
    {
        FlipYAction action = new FlipYAction();
        action.Copy(this);
        return action;
    }

    /// <summary>
    /// Execute
    /// </summary>
    /// <param name="settings"></param>
    public override void Execute(MainViewModel settings)
    {
        // Three routes share the same flip: the new shell with a MappingView active, the new shell
        // with another view active, or no new shell. The last two need an open MappingWindow and
        // otherwise leave every point untouched.
        if (settings.NewShellWindow != null)
        {
            MappingView mappingView = settings.NewShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                // Collects each distinct curve once with its LedStrip, so RefreshForCurve runs
                // once per curve even when several references name it.
                Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                foreach (BezierPointRef s in _Symbols)
                {
                    LedBezierCurve strip = settings.Workspace.GetStrip(s);
                    LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                    // The whole curve is reflected, not only the point the reference names. A
                    // curve named by two references is reflected twice and so ends at its starting
                    // Y.
                    for (int i = 0; i < strip.Points.Count; i++)
                    {
                        BezierPt pt = strip.Points[i];
                        BezierPt prevp = i > 0 ? strip.Points[i - 1] : null;
                        // With _MapYSize = 100, a main point at Y = 30 moves to 100 - (30 - 100) =
                        // 170, and flipping again gives back 30.
                        pt.OnlyMain = new PointF(pt.Main.X, _MapYSize - (pt.Main.Y - _MapYSize));
                        // The Left handle is mirrored only when the preceding point is a curve,
                        // and the Right handle only when this point is. The first point has no
                        // predecessor, so its Left handle is never changed.
                        if (prevp != null && prevp.IsCurve)
                        {
                            pt.Left = new PointF(pt.Left.X, _MapYSize - (pt.Left.Y - _MapYSize));
                        }
                        if (pt.IsCurve)
                        {
                            pt.Right = new PointF(pt.Right.X, _MapYSize - (pt.Right.Y - _MapYSize));
                        }
                    }

                    if (stripToScene.ContainsKey(strip) == false)
                    {
                        stripToScene.Add(strip, scene);
                    }
                }

                // Scenes are refreshed only after every curve has been flipped; then the preview
                // and the mapping view are redrawn.
                foreach (LedBezierCurve strip in stripToScene.Keys)
                {
                    LedStrip scene = stripToScene[strip];
                    scene.RefreshForCurve(strip);
                }

                settings.PreviewRenderer.Redraw();
                mappingView.Refresh();
            }
            else
            {
                // New shell without a MappingView active: the flip is shown through the open
                // MappingWindow's strip editor instead.
                MappingWindow mw = settings.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
                if (mw != null)
                {
                    StripEditorUC stripEditor = mw.StripEditorDockWindow.UC;

                    Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                    foreach (BezierPointRef s in _Symbols)
                    {
                        LedBezierCurve strip = settings.Workspace.GetStrip(s);
                        LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                        for (int i = 0; i < strip.Points.Count; i++)
                        {
                            BezierPt pt = strip.Points[i];
                            BezierPt prevp = i > 0 ? strip.Points[i - 1] : null;

                            pt.OnlyMain = new PointF(pt.Main.X, (float)(_MapYSize - (pt.Main.Y - _MapYSize)));
                            if (prevp != null && prevp.IsCurve)
                            {
                                pt.Left = new PointF(pt.Left.X, (float)(_MapYSize - (pt.Left.Y - _MapYSize)));
                            }
                            if (pt.IsCurve)
                            {
                                pt.Right = new PointF(pt.Right.X, (float)(_MapYSize - (pt.Right.Y - _MapYSize)));
                            }
                        }

                        if (stripToScene.ContainsKey(strip) == false)
                        {
                            stripToScene.Add(strip, scene);
                        }
                    }

                    // On this route the window's controls are updated before the scenes are
                    // refreshed and the editor is redrawn.
                    mw.UpdateControls();

                    foreach (LedBezierCurve strip in stripToScene.Keys)
                    {
                        LedStrip scene = stripToScene[strip];
                        scene.RefreshForCurve(strip);
                    }

                    settings.PreviewRenderer.Redraw();
                    stripEditor.Redraw();
                }
            }
        }
        else
        {
            // No new shell window: same steps as the MappingWindow route above.
            MappingWindow mw = settings.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            if (mw != null)
            {
                StripEditorUC stripEditor = mw.StripEditorDockWindow.UC;

                Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                foreach (BezierPointRef s in _Symbols)
                {
                    LedBezierCurve strip = settings.Workspace.GetStrip(s);
                    LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                    for (int i = 0; i < strip.Points.Count; i++)
                    {
                        BezierPt pt = strip.Points[i];
                        BezierPt prevp = i > 0 ? strip.Points[i - 1] : null;

                        pt.OnlyMain = new PointF(pt.Main.X, (float)(_MapYSize - (pt.Main.Y - _MapYSize)));
                        if (prevp != null && prevp.IsCurve)
                        {
                            pt.Left = new PointF(pt.Left.X, (float)(_MapYSize - (pt.Left.Y - _MapYSize)));
                        }
                        if (pt.IsCurve)
                        {
                            pt.Right = new PointF(pt.Right.X, (float)(_MapYSize - (pt.Right.Y - _MapYSize)));
                        }
                    }

                    if (stripToScene.ContainsKey(strip) == false)
                    {
                        stripToScene.Add(strip, scene);
                    }
                }

                mw.UpdateControls();

                foreach (LedBezierCurve strip in stripToScene.Keys)
                {
                    LedStrip scene = stripToScene[strip];
                    scene.RefreshForCurve(strip);
                }

                settings.PreviewRenderer.Redraw();
                stripEditor.Redraw();
            }
        }
    }

    /// <summary>
    /// InvExecute
    /// </summary>
    /// <param name="settings"></param>
    public override void InvExecute(MainViewModel settings)
    {
        // Undo copies the snapshot back rather than reflecting again; the choice of view and the
        // refresh order are the same as in Execute.
        if (settings.NewShellWindow != null)
        {
            MappingView mappingView = settings.NewShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                // ptIndex runs across all references. With two references whose curves hold 3 and
                // 2 points, entries 0–2 restore the first and 3–4 the second. _OrigPoints must
                // hold at least as many points as the curves now have, or the list indexer throws
                // ArgumentOutOfRangeException.
                int ptIndex = 0;
                foreach (BezierPointRef s in _Symbols)
                {
                    LedBezierCurve strip = settings.Workspace.GetStrip(s);
                    LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                    for (int i = 0; i < strip.Points.Count; i++)
                    {
                        // The Clone() result goes into the curve rather than the snapshot entry,
                        // so the same entry can serve the next undo.
                        strip.Points[i] = _OrigPoints[ptIndex].Clone();
                        ptIndex++;
                    }

                    if (stripToScene.ContainsKey(strip) == false)
                    {
                        stripToScene.Add(strip, scene);
                    }
                }

                foreach (LedBezierCurve strip in stripToScene.Keys)
                {
                    LedStrip scene = stripToScene[strip];
                    scene.RefreshForCurve(strip);
                }


                settings.PreviewRenderer.Redraw();
                mappingView.Refresh();
            }
            else
            {
                MappingWindow mw = settings.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
                if (mw != null)
                {
                    StripEditorUC stripEditor = mw.StripEditorDockWindow.UC;

                    Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                    // Same running restore as above, followed by UpdateControls and a strip editor
                    // redraw.
                    int ptIndex = 0;
                    foreach (BezierPointRef s in _Symbols)
                    {
                        LedBezierCurve strip = settings.Workspace.GetStrip(s);
                        LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                        for (int i = 0; i < strip.Points.Count; i++)
                        {
                            strip.Points[i] = _OrigPoints[ptIndex].Clone();
                            ptIndex++;
                        }

                        if (stripToScene.ContainsKey(strip) == false)
                        {
                            stripToScene.Add(strip, scene);
                        }
                    }

                    mw.UpdateControls();

                    foreach (LedBezierCurve strip in stripToScene.Keys)
                    {
                        LedStrip scene = stripToScene[strip];
                        scene.RefreshForCurve(strip);
                    }


                    settings.PreviewRenderer.Redraw();
                    stripEditor.Redraw();
                }
            }

        }
        else
        {
            MappingWindow mw = settings.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            if (mw != null)
            {
                StripEditorUC stripEditor = mw.StripEditorDockWindow.UC;

                Dictionary<LedBezierCurve, LedStrip> stripToScene = new();

                // Same running restore as above, followed by UpdateControls and a strip editor
                // redraw.
                int ptIndex = 0;
                foreach (BezierPointRef s in _Symbols)
                {
                    LedBezierCurve strip = settings.Workspace.GetStrip(s);
                    LedStrip scene = settings.Workspace.GetScene(s.StripIndex);

                    for (int i = 0; i < strip.Points.Count; i++)
                    {
                        strip.Points[i] = _OrigPoints[ptIndex].Clone();
                        ptIndex++;
                    }

                    if (stripToScene.ContainsKey(strip) == false)
                    {
                        stripToScene.Add(strip, scene);
                    }
                }

                mw.UpdateControls();

                foreach (LedBezierCurve strip in stripToScene.Keys)
                {
                    LedStrip scene = stripToScene[strip];
                    scene.RefreshForCurve(strip);
                }


                settings.PreviewRenderer.Redraw();
                stripEditor.Redraw();
            }
        }
    }

    /// <summary>
    /// CopyOrigValue
    /// </summary>
    /// <param name="copyFrom"></param>
    /// <returns></returns>
    public override bool CopyOrigValue(CommandBase2 copyFrom)
    {
        // Replaces only the snapshot, with clones of the other action's points; the references and
        // _MapYSize are kept, and the result is always true.
        FlipYAction action = (FlipYAction)copyFrom;
        this._OrigPoints.Clear();
        foreach (var bp in action._OrigPoints)
        {
            this._OrigPoints.Add(bp.Clone());
        }
        return true;
    }

    /// <summary>
    /// Two actions match when both are FlipY and hold the same references in the same order;
    /// _MapYSize and the snapshots are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        if (action.TypeName != TypeName)
            return false;

        FlipYAction item = (FlipYAction)action;
        if (_Symbols.Count != item._Symbols.Count)
            return false;

        for (int i = 0; i < _Symbols.Count; i++)
        {
            var sym = this._Symbols[i];
            var action_sym = item._Symbols[i];

            // Uses BezierPointRef's ==, which compares both the strip and the point index.
            if (sym != action_sym)
                return false;
        }

        return true;
    }

}
