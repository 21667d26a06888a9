/*
 * Undoable edit commands for a mapping editor: mirroring strip Bezier points about a vertical
 * line, switching grid display on, and selecting a color-balance color. Each command pairs Execute
 * with InvExecute, supports Clear/Copy/Clone, and captures prior state through RememberOrigValue
 * or CopyOrigValue. Both directions first check the new shell window: if its active view is a
 * MappingView they work against it and refresh it. Otherwise they fall back to a MappingWindow
 * found among opened windows, or to the last opened window, and redraw that.
 */
global using SetColorFadeAction = ColorBalanceSelectCommand;
using System.Collections.Generic;
using System.Drawing;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.VideoScenes;
using FenbeRa.Bezier;

/// <summary>
/// Mirrors the points of the given grid cells' strip layouts about the vertical line x = m_delta,
/// and restores them on undo from the saved point copies.
/// </summary>
public sealed class FlipXAction : IEditCommand {
    /// <summary>
    /// X coordinate of the mirror axis, not an offset.
    /// </summary>
    private float m_delta;
    /// <summary>
    /// Saved copies of every point of every layout, stored flat in keyframe order; InvExecute
    /// consumes them sequentially.
    /// </summary>
    private List<BezierPt> m_origPoints = new List<BezierPt>();
    private List<GridCell> m_keyframes = new List<GridCell>();

    public FlipXAction() {}

    public FlipXAction(IEnumerable<GridCell> cpks, float delta) {
        this.m_delta = delta;

        foreach ( var cpk in cpks )
            m_keyframes.Add(cpk);
    }

    public override string TypeName => "FlipX";
    public override ActionKind ActionType => ActionKind.Edit;
    public override string GenerateDescription(ActionContext sb) => "Flip X";

    public override void Clear() {
        m_delta = 0;
        m_origPoints.Clear();
        m_keyframes.Clear();
    }

    /// <summary>
    /// Throws InvalidCastException if ac is not a FlipXAction. Points are deep-copied with Clone,
    /// while the grid cells themselves are added as the same references.
    /// </summary>
    public override void Copy(IEditCommand ac) {
        Clear();

        var command = (FlipXAction)ac;
        foreach ( var pt in command.m_origPoints )
            m_origPoints.Add(pt.Clone());

        foreach ( var cpk in command.m_keyframes )
            m_keyframes.Add(cpk);

        this.m_delta = command.m_delta;
    }

    public override IEditCommand Clone() {
        var ac = new FlipXAction();
        ac.Copy(this);
        return ac;
    }

    /// <summary>
    /// Both branches apply the same point transform; they differ only in which window is refreshed
    /// and whether the MappingWindow's controls are updated first.
    /// </summary>
    public override void Execute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if ( shellWindow != null ) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                // Keyed by segment, so a layout shared by several keyframes is refreshed only
                // once, after all its points have changed.
                var updatedLayouts = new Dictionary<Segment, LedStrip>();
                foreach ( var cpk in m_keyframes ) {
                    var layout = sb.Workspace.GetStripLayout(cpk);
                    var strips = sb.Workspace.GetStrips(cpk.Row);

                    for ( int i = 0; i < layout.Points.Count; ++i ) {
                        //Get the current stripLayout and a ref to the last point
                        var curPoint = layout.Points[i];
                        BezierPt? lastPoint = 0 < i ? layout.Points[i - 1] : null;

                        // Update the points with our new delta.
                        curPoint.OnlyMain = new PointF(m_delta - (curPoint.Main.X - m_delta), curPoint.Main.Y);
                        // A point's left handle is flipped only when the previous point is a
                        // curve, and its right handle only when the point itself is a curve. The
                        // first point never has its left handle touched.
                        if ( lastPoint != null && lastPoint.IsCurve )
                            curPoint.Left = new PointF(m_delta - (curPoint.Left.X - m_delta), curPoint.Left.Y);
                        if ( curPoint.IsCurve )
                            curPoint.Right = new PointF(m_delta - (curPoint.Right.X - m_delta), curPoint.Right.Y);
                    }

                    if ( !updatedLayouts.ContainsKey(layout) )
                        updatedLayouts.Add(layout, strips);
                }

                // Update the workspace
                foreach ( var layout in updatedLayouts.Keys ) {
                    var strips = updatedLayouts[layout];
                    strips.RefreshSegment(layout);
                }

                // Copy the 2d strip to the workspace
                sb.PreviewRenderer.ToWorkspace();

                // We are done with this process, refresh the window.
                editor.Refresh();

                return;
            }
        }

        // Get the strip editor of this window
        var wsx = sb.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var stripEditor = wsx.StripEditorDockWindow.UC;

        var updatedLayoutsWsx = new Dictionary<Segment, LedStrip>();
        foreach ( var cpk in m_keyframes ) {
            var layout = sb.Workspace.GetStripLayout(cpk);
            var strips = sb.Workspace.GetStrips(cpk.Row);

            for ( int i = 0; i < layout.Points.Count; ++i ) {
                //Get the current stripLayout and a ref to the last point
                var curPoint = layout.Points[i];
                BezierPt? lastPoint = 0 <i ? layout.Points[i-1] : null;

                // Update the points with our new delta.
                curPoint.OnlyMain = new PointF(m_delta - (curPoint.Main.X - m_delta), curPoint.Main.Y);
                if ( lastPoint != null && lastPoint.IsCurve )
                    curPoint.Left = new PointF(m_delta - (curPoint.Left.X - m_delta), curPoint.Left.Y);
                if ( curPoint.IsCurve )
                    curPoint.Right = new PointF(m_delta - (curPoint.Right.X - m_delta), curPoint.Right.Y);
            }

            if ( !updatedLayoutsWsx.ContainsKey(layout) )
                updatedLayoutsWsx.Add(layout, strips);
        }

        // Update the workspace
        wsx.UpdateControls();
        foreach ( var layout in updatedLayoutsWsx.Keys ) {
            var strips = updatedLayoutsWsx[layout];
            strips.RefreshSegment(layout);
        }

        // Copy the 2d strip to the workspace
        sb.PreviewRenderer.ToWorkspace();

        // We are done with this process, redraw the editor.
        stripEditor.Redraw();
    }

    /// <summary>
    /// Walks the same keyframes and points in the same order as Execute. Each point is replaced by
    /// the next saved copy via a shared running index. m_origPoints must therefore hold at least
    /// the total point count across all layouts, or indexing throws.
    /// </summary>
    public override void InvExecute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if (shellWindow != null) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                var updatedLayouts = new Dictionary<Segment, LedStrip>();
                int origPtsIndex = 0;
                foreach ( var cpk in m_keyframes ) {
                    var layout = sb.Workspace.GetStripLayout(cpk);
                    var strips = sb.Workspace.GetStrips(cpk.Row);

                    for ( int i = 0; i < layout.Points.Count; ++i ) {
                        // Reset the point to the original value.
                        layout.Points[i] = m_origPoints[origPtsIndex].Clone();
                        origPtsIndex++;
                    }

                    if ( !updatedLayouts.ContainsKey(layout) )
                        updatedLayouts.Add(layout, strips);
                }

                // Update the workspace
                foreach ( var layout in updatedLayouts.Keys ) {
                    var strips = updatedLayouts[layout];
                    strips.RefreshSegment(layout);
                }

                // Copy the 2d strip to the workspace
                sb.PreviewRenderer.ToWorkspace();

                // We are done with this process, refresh the window.
                editor.Refresh();

                return;
            }
        }

        // Get the strip editor of this window
        var wsx = sb.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var stripEditor = wsx.StripEditorDockWindow.UC;

        var updatedLayoutsWsx = new Dictionary<Segment, LedStrip>();
        int origPtsOffset = 0;
        foreach ( var cpk in m_keyframes ) {
            var layout = sb.Workspace.GetStripLayout(cpk);
            var strips = sb.Workspace.GetStrips(cpk.Row);

            for ( int i = 0; i < layout.Points.Count; ++i ) {
                // Reset the point to the original value.
                layout.Points[i] = m_origPoints[origPtsOffset].Clone();
                origPtsOffset++;
            }

            if ( !updatedLayoutsWsx.ContainsKey(layout) )
                updatedLayoutsWsx.Add(layout, strips);
        }

        // Update the workspace
        wsx.UpdateControls();
        foreach ( var layout in updatedLayoutsWsx.Keys ) {
            var strips = updatedLayoutsWsx[layout];
            strips.RefreshSegment(layout);
        }

        // Copy the 2d strip to the workspace
        sb.PreviewRenderer.ToWorkspace();

        // We are done with this process, redraw the editor.
        stripEditor.Redraw();
    }

    /// <summary>
    /// Always returns true; only the saved points are taken, keyframes and delta stay as they are.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand ac) {
        var command = (FlipXAction)ac;

        m_origPoints.Clear();
        foreach ( var pt in command.m_origPoints )
            m_origPoints.Add(pt.Clone());

        return true;
    }

    /// <summary>
    /// Keyframes must match in count and pairwise in order, so the same cells listed in a different
    /// order do not match. The mirror axis m_delta is not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand ac) {
        if ( ac.TypeName != TypeName ) return false;

        var command = (FlipXAction)ac;

        if ( m_keyframes.Count != command.m_keyframes.Count ) return false;

        for ( int i = 0; i < m_keyframes.Count; ++i ) {
            var p1 = m_keyframes[i];
            var p2 = command.m_keyframes[i];

            // Uses GridCell's != operator, which means reference inequality unless the type
            // overloads it.
            if ( p1 != p2 ) return false;
        }

        return true;
    }


}



/// <summary>
/// Enables grid display on Execute; undo restores the state captured by RememberOrigValue.
/// </summary>
public sealed class TurnOnGridsAction : IEditCommand {
    /// <summary>
    /// Grid state before the command; Clear resets it to false, so undo without a prior
    /// RememberOrigValue turns grids off.
    /// </summary>
    private bool m_turnOn;

    public override string TypeName => "TurnOnGrids";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext sb) => "Turn Off grids";

    public override void Clear() {
        m_turnOn = false;
    }

    public override void Copy(IEditCommand ac) {
        Clear();

        var command = (TurnOnGridsAction)ac;
        m_turnOn = command.m_turnOn;
    }

    public override IEditCommand Clone() {
        var ac = new TurnOffGridsAction();
        ac.Copy(this);
        return ac;
    }

    /// <summary>
    /// Always sets grids on, regardless of m_turnOn.
    /// </summary>
    public override void Execute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if (shellWindow != null) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                sb.WEGrids.GridsEnabled = true;
                editor.Refresh();
                return;
            }
        }

        sb.WEGrids.GridsEnabled = true;

        // Get the MappingWindow to refresh
        var w = sb.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var stripEditor = w.StripEditorDockWindow.UC;

        // Controls are updated before the strip editor is redrawn so the redraw reflects the new
        // grid setting.
        w.UpdateControls();
        stripEditor.Redraw();
    }

    public override void InvExecute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if (shellWindow != null) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                sb.WEGrids.GridsEnabled = m_turnOn;
                editor.Refresh();
                return;
            }
        }

        sb.WEGrids.GridsEnabled = m_turnOn;

        // Get the MappingWindow to refresh
        var w = sb.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
        var stripEditor = w.StripEditorDockWindow.UC;

        w.UpdateControls();
        stripEditor.Redraw();
    }

    public override void RememberOrigValue(ActionContext sb) {
        m_turnOn = sb.WEGrids.GridsEnabled;
    }
}



/// <summary>
/// Sets the selected color of a color-balance window model and restores the remembered color on
/// undo.
/// </summary>
public sealed class ColorBalanceSelectCommand : IEditCommand {
    /// <summary>
    /// NaN marks a color that has not been set or remembered yet.
    /// </summary>
    private ColorBalancePreset.RgbColor m_newColor = ColorBalancePreset.RgbColor.NaN;
    private ColorBalancePreset.RgbColor m_origColor = ColorBalancePreset.RgbColor.NaN;

    public ColorBalanceSelectCommand() {}
    public ColorBalanceSelectCommand(ColorBalancePreset.RgbColor newColor) {
        m_newColor = newColor;
    }
    /// <summary>
    /// Converts the key with RgbColor's explicit cast and chains to the RgbColor constructor.
    /// </summary>
    public ColorBalanceSelectCommand(ColorBalancePreset.ColorBalanceKey newColor) : this((ColorBalancePreset.RgbColor)newColor) {}

    public override string TypeName {
        get { return "SelCBColor"; }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext sb) => "Set color fade";

    public override void Clear() {
        m_newColor = ColorBalancePreset.RgbColor.NaN;
        m_origColor = ColorBalancePreset.RgbColor.NaN;
    }

    /// <summary>
    /// Uses a soft cast, so a command of another type leaves this one in its cleared NaN state
    /// instead of throwing.
    /// </summary>
    public override void Copy(IEditCommand ac) {
        Clear();

        var command = ac as ColorBalanceSelectCommand;
        if (command != null) {
            m_newColor = command.m_newColor;
            m_origColor = command.m_origColor;
        }
    }

    public override IEditCommand Clone() {
        var ac = new SetColorFadeCommand();
        ac.Copy(this);
        return ac;
    }

    /// <summary>
    /// When a MappingView is active, the view is only refreshed and the selected color is not
    /// applied.
    /// </summary>
    public override void Execute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if (shellWindow != null) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                editor.Refresh();
                return;
            }
        }

        // Silently does nothing when the last opened window's model is not a color-balance model.
        var window = sb.LastOpenedWindow.WindowModel as ColorBalanceWindowModel;
        if (window == null)
            return;

        window.SelRgbColor = m_newColor;
        sb.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(ActionContext sb) {
        var shellWindow = sb.NewShellWindow;
        if (shellWindow != null) {
            if ( shellWindow.ActiveView is MappingView editor ) {
                editor.Refresh();
                return;
            }
        }

        var window = sb.LastOpenedWindow.WindowModel as ColorBalanceWindowModel;
        if (window == null)
            return;

        window.SelRgbColor = m_origColor;
        sb.LastOpenedWindow.UpdateControls();
    }

    /// <summary>
    /// Leaves m_origColor unchanged, possibly NaN, if the last opened window is not a color-balance
    /// window.
    /// </summary>
    public override void RememberOrigValue(ActionContext sb) {
        var window = sb.LastOpenedWindow.WindowModel as ColorBalanceWindowModel;
        if (window == null)
            return;

        m_origColor = window.SelRgbColor;
    }

    /// <summary>
    /// Takes only the other command's original color, and only when the type names match. It
    /// returns false for any mismatch.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand ac) {
        if (!CompareProperty(ac))
            return false;

        var command = ac as ColorBalanceSelectCommand;
        if (command != null) {
            m_origColor = command.m_origColor;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares type names only, so any two commands of this type count as the same property
    /// whatever their colors.
    /// </summary>
    public override bool CompareProperty(IEditCommand ac) {
        return ac.TypeName == this.TypeName;
    }
}
