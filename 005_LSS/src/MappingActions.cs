/*
 * Undoable mapping editor commands: selecting strip editor points, inserting a Bézier cage point,
 * and removing or inserting a color balance preset. ScenePlaybackState, which advances a scene's
 * playback clock and hands its time to scene rendering, is also defined here. The commands share
 * the CommandBase2 pattern: Clone fills an empty instance through Copy, Execute applies,
 * InvExecute reverses, and RememberOrigValue captures prior state where undo needs it. Refresh
 * goes to the shell's MappingView when it is the active view; the strip point actions otherwise
 * fall back to an opened MappingWindow. ScenePlaybackState expects Advance before Render, since
 * Render reads the capture time that Advance computes.
 */
global using StripIndexArg = SelectStripPointsAction;
global using AnimationTimer = ScenePlaybackState;
global using AddPointCommand = InsertStripPointAction;
global using ColorBalanceCopy = RemoveColorBalanceAction;
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using FenbeRa;
using FenbeRa.Bezier;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;

#region Strip Editor Points

/// <summary>
/// m_new_perform holds the selection to apply, and m_orig holds the selection to restore on undo.
/// </summary>
public sealed class SelectStripPointsAction : CommandBase2
{
    private List<int> m_new_perform = new List<int>();
    private List<int> m_orig = new List<int>();

    public SelectStripPointsAction()
    {
    }

    /// <summary>
    /// -1 adds nothing, so executing this action selects no points.
    /// </summary>
    public SelectStripPointsAction(int point_idx)
    {
        if (point_idx != -1)
            m_new_perform.Add(point_idx);
    }

    public SelectStripPointsAction(List<int> point_idxs)
    {
        foreach (var item in point_idxs)
        {
            m_new_perform.Add(item);
        }
    }

    public override string TypeName => "SelectStripPoints";
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel a_context)
    {
        return $"Select strip point";
    }

    #region CommandBase2 Methods

    public override void Clear()
    {
        m_new_perform.Clear();
        m_orig.Clear();
    }

    /// <summary>
    /// Only the new selection is copied, not m_orig, so a clone starts without recorded originals.
    /// The cast throws for another command type.
    /// </summary>
    public override void Copy(CommandBase2 a_action)
    {
        Clear();
        SelectStripPointsAction action = (SelectStripPointsAction)a_action;
        foreach (var point in action.m_new_perform)
            m_new_perform.Add(point);
    }

    public override CommandBase2 Clone()
    {
        var result = new SelectStripPointsAction();

        result.Copy(this);

        return result;
    }

    /// <summary>
    /// The selection is set on the view model before any refresh. The shell's active MappingView is
    /// refreshed with an early return; otherwise the opened MappingWindow updates its controls and
    /// redraws its strip editor.
    /// </summary>
    public override void Execute(MainViewModel a_context)
    {
        a_context.SetSelectedPointsInStripEditorUC(m_new_perform);
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
                return;
            }
        }

        var mapping_win = a_context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

        var ui = mapping_win.StripEditorDockWindow.UC;
        mapping_win.UpdateControls();
        ui.Redraw();
    }

    public override void InvExecute(MainViewModel a_context)
    {
        // m_orig is empty unless RememberOrigValue or CopyOrigValue has filled it, in which case
        // undo clears the selection.
        a_context.SetSelectedPointsInStripEditorUC(m_orig);
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
                return;
            }
        }

        var mapping_win = a_context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

        var ui = mapping_win.StripEditorDockWindow.UC;
        mapping_win.UpdateControls();
        ui.Redraw();
    }

    /// <summary>
    /// Snapshots a_context.SelPoints. This must happen before Execute replaces them.
    /// </summary>
    public override void RememberOrigValue(MainViewModel a_context)
    {
        m_orig.Clear();
        foreach (var item in a_context.SelPoints)
        {
            m_orig.Add(item);
        }
    }

    /// <summary>
    /// Replaces this action's originals with the other action's originals. It returns false and
    /// changes nothing when CompareProperty fails.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 a_action)
    {
        if (!CompareProperty(a_action))
            return false;

        var action = (SelectStripPointsAction)a_action;

        m_orig.Clear();
        foreach (var item in action.m_orig)
        {
            m_orig.Add(item);
        }

        return true;
    }

    /// <summary>
    /// Only TypeName is compared, so the selected indices play no part.
    /// </summary>
    public override bool CompareProperty(CommandBase2 a_action)
    {
        CommandBase2 a1 = a_action;

        bool result = a1.TypeName == TypeName;

        return result;
    }

    #endregion CommandBase2 Methods
}

/// <summary>
/// In m_insert_ref, groupIndex picks the strip, groupIndex with animIndex picks its cage, and
/// keyIndex is the position in the cage's point list.
/// </summary>
public sealed class InsertStripPointAction : CommandBase2
{
    /// <summary>
    /// Template point. A clone is inserted each time, so the stored point never becomes a live list
    /// element and redo after undo inserts a fresh copy.
    /// </summary>
    BezierPt m_new_point = null;
    SortKey m_insert_ref;

    public InsertStripPointAction()
    {
        // Stays invalid until the two-argument constructor or Copy supplies a key.
        m_insert_ref = SortKey.CreateInvalid();
    }

    public InsertStripPointAction(SortKey insert_ref, BezierPt new_point)
    {
        m_insert_ref = insert_ref;
        m_new_point = new_point;
    }

    public override string TypeName => "InsertStripPoint";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel a_context)
    {
        return $"Insert point";
    }

    #region CommandBase2 Methods

    public override void Clear()
    {
        m_insert_ref = SortKey.CreateInvalid();
        m_new_point = null;
    }

    /// <summary>
    /// The point reference is shared, not cloned. This is harmless because Execute inserts a clone.
    /// </summary>
    public override void Copy(CommandBase2 a_action)
    {
        Clear();
        InsertStripPointAction action = a_action as InsertStripPointAction;
        m_insert_ref = action.m_insert_ref;
        m_new_point = action.m_new_point;
    }

    public override CommandBase2 Clone()
    {
        var result = new InsertStripPointAction();

        result.Copy(this);

        return result;
    }

    /// <summary>
    /// Both UI paths make the same model edit and differ only in how they refresh. The edit inserts
    /// at keyIndex, rebuilds the strip's representations, and flags the cage change to the preview
    /// renderer. For example, keyIndex 2 on points A,B,C,D gives A,B,new,C,D.
    /// </summary>
    public override void Execute(MainViewModel a_context)
    {
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                LedStrip strip = a_context.Workspace.GetStripByIndex(m_insert_ref.groupIndex);
                LedBezierCurve cage = a_context.Workspace.GetCageForStrip(new BezierPointRef(m_insert_ref.groupIndex, m_insert_ref.animIndex));

                cage.Points.Insert(m_insert_ref.keyIndex, m_new_point.Clone());
                strip.RebuildRepresentations();
                a_context.PreviewRenderer.SetStripsCageEditorChanged();

                mapping_view.Refresh();
                return;
            }
        }

        var mapping_win = a_context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC ui = mapping_win.StripEditorDockWindow.UC;
        var editor_context = ui.EditorContext;

        LedStrip strip2 = a_context.Workspace.GetStripByIndex(m_insert_ref.groupIndex);
        LedBezierCurve cage2 = a_context.Workspace.GetCageForStrip(new BezierPointRef(m_insert_ref.groupIndex, m_insert_ref.animIndex));

        cage2.Points.Insert(m_insert_ref.keyIndex, m_new_point.Clone());
        strip2.RebuildRepresentations();
        a_context.PreviewRenderer.SetStripsCageEditorChanged();
        ui.Redraw();
    }

    /// <summary>
    /// Removes whatever sits at keyIndex. That is the inserted point only if the cage has not
    /// changed since Execute. For example, A,B,new,C,D returns to A,B,C,D.
    /// </summary>
    public override void InvExecute(MainViewModel a_context)
    {
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                LedStrip strip = a_context.Workspace.GetStripByIndex(m_insert_ref.groupIndex);
                LedBezierCurve cage = a_context.Workspace.GetCageForStrip(new BezierPointRef(m_insert_ref.groupIndex, m_insert_ref.animIndex));

                cage.Points.RemoveAt(m_insert_ref.keyIndex);
                strip.RebuildRepresentations();
                a_context.PreviewRenderer.SetStripsCageEditorChanged();
                mapping_view.Refresh();
                return;
            }
        }

        var mapping_win = a_context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        StripEditorUC ui = mapping_win.StripEditorDockWindow.UC;
        var editor_context = ui.EditorContext;

        LedStrip strip2 = a_context.Workspace.GetStripByIndex(m_insert_ref.groupIndex);
        LedBezierCurve cage2 = a_context.Workspace.GetCageForStrip(new BezierPointRef(m_insert_ref.groupIndex, m_insert_ref.animIndex));

        cage2.Points.RemoveAt(m_insert_ref.keyIndex);
        strip2.RebuildRepresentations();
        a_context.PreviewRenderer.SetStripsCageEditorChanged();
        ui.Redraw();
    }

    #endregion CommandBase2 Methods
}

#endregion Strip Editor Points

#region ColorBalance EventActions

/// <summary>
/// Keeps the list reference and the index. m_col_bal is filled by RememberOrigValue, which must run
/// before Execute because undo re-inserts that snapshot.
/// </summary>
public sealed class RemoveColorBalanceAction : CommandBase2
{

    ColorBalanceList m_save_col_bal;
    ColorBalancePreset m_col_bal;
    int m_item_idx = -1;

    public RemoveColorBalanceAction()
    {
    }

    public RemoveColorBalanceAction(ColorBalanceList save_col_bal, int item_idx)
    {
        m_save_col_bal = save_col_bal;
        m_item_idx = item_idx;
    }

    public override string TypeName => "RemoveColorBalances";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel a_context)
    {
        return "Remove color balance";
    }

    #region CommandBase2 Methods

    public override void Clear()
    {
        m_save_col_bal = null;
        m_item_idx = -1;
        m_col_bal = null;
    }

    public override void Copy(CommandBase2 a_action)
    {
        Clear();
        var action = a_action as RemoveColorBalanceAction;
        m_save_col_bal = action.m_save_col_bal;
        m_item_idx = action.m_item_idx;
        // The preset is duplicated, while the list reference is shared.
        m_col_bal = (action.m_col_bal == null) ? null : action.m_col_bal.Duplicate();
    }

    public override CommandBase2 Clone()
    {
        var result = new RemoveColorBalanceAction();

        result.Copy(this);

        return result;
    }

    /// <summary>
    /// Only the shell's active MappingView is refreshed. No window fallback exists here.
    /// </summary>
    public override void Execute(MainViewModel a_context)
    {
        m_save_col_bal.RemoveAt(m_item_idx);

        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel a_context)
    {
        // A duplicate goes in rather than the snapshot itself, so the stored preset is never the
        // list entry and repeated undo and redo each insert a fresh copy.
        m_save_col_bal.Insert(m_item_idx, m_col_bal.Duplicate());

        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
            }
        }
    }

    /// <summary>
    /// Must run while the item is still at m_item_idx, before Execute removes it.
    /// </summary>
    public override void RememberOrigValue(MainViewModel a_context)
    {
        m_col_bal = m_save_col_bal.Items[m_item_idx].Duplicate();
    }

    #endregion CommandBase2 Methods
}

/// <summary>
/// The preset arrives with the constructor, so no RememberOrigValue is needed. Undo removes at the
/// same index where Execute inserted.
/// </summary>
public sealed class InsertColorBalanceAction : CommandBase2
{

    ColorBalanceList m_save_col_bal;
    ColorBalancePreset m_col_bal;
    int m_item_idx = -1;

    public InsertColorBalanceAction()
    {
    }

    public InsertColorBalanceAction(ColorBalanceList save_col_bal, int item_idx, ColorBalancePreset col_bal)
    {
        m_save_col_bal = save_col_bal;
        m_item_idx = item_idx;
        m_col_bal = col_bal;
    }

    public override string TypeName => "InsertColorBalances";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel a_context)
    {
        return "Insert color balance";
    }

    #region CommandBase2 Methods

    public override void Clear()
    {
        m_save_col_bal = null;
        m_item_idx = -1;
        m_col_bal = null;
    }

    public override void Copy(CommandBase2 a_action)
    {
        Clear();
        var action = a_action as InsertColorBalanceAction;
        m_save_col_bal = action.m_save_col_bal;
        m_item_idx = action.m_item_idx;
        m_col_bal = (action.m_col_bal == null) ? null : action.m_col_bal.Duplicate();
    }

    public override CommandBase2 Clone()
    {
        var result = new InsertColorBalanceAction();

        result.Copy(this);

        return result;
    }

    public override void Execute(MainViewModel a_context)
    {
        // A duplicate is inserted, so the stored m_col_bal never becomes the list entry that later
        // edits could change.
        m_save_col_bal.Insert(m_item_idx, m_col_bal.Duplicate());

        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel a_context)
    {
        m_save_col_bal.RemoveAt(m_item_idx);

        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var mapping_view = window.ActiveView as MappingView;

            if (mapping_view != null)
            {
                mapping_view.Refresh();
            }
        }
    }

    #endregion CommandBase2 Methods
}

#endregion ColorBalance EventActions

/// <summary>
/// Playback clock for one scene. Advance turns wall-clock ticks into a scene time in m_timing, and
/// Render passes that time into the clip state while the scene prepares its rules.
/// </summary>
public sealed class ScenePlaybackState
{
    private CommandBase2 m_action;
    private Scene m_scene;
    private long m_base_time;
    private long m_play_position;
    private long m_reference_time;
    /// <summary>
    /// Grown on demand by GetAuxiliary.
    /// </summary>
    private List<LayerCollection> m_layers = new List<LayerCollection>();
    private FrameTiming m_timing = new FrameTiming();

    public ScenePlaybackState()
    {
        // A negative ReadyTicks marks an unanchored clock, which makes the next Advance only
        // anchor.
        m_timing.ReadyTicks = -1;
    }

    public ScenePlaybackState(Scene a_scene)
    {
        m_timing.ReadyTicks = -1;
        SetScene(a_scene);
        SetScene(a_scene);
    }

    public long GetReferenceTime()
    {
        return m_reference_time;
    }

    public void SetReferenceTime(long a_time)
    {
        m_reference_time = a_time;
    }

    public long GetPlayPosition()
    {
        return m_play_position;
    }

    public void SetPlayPosition(long a_position)
    {
        m_play_position = a_position;
    }

    public Scene GetScene()
    {
        return m_scene;
    }

    public void SetScene(Scene a_scene)
    {
        m_scene = a_scene;
    }

    public CommandBase2 GetAction()
    {
        return m_action;
    }

    public void SetAction(CommandBase2 a_action)
    {
        m_action = a_action;
    }

    public long GetBaseTime()
    {
        return m_base_time;
    }

    /// <summary>
    /// IsPresented records the last direction as backwards and IsCaptured as forwards. A direction
    /// change is detected when the matching flag is not yet set. ReadyTicks counts speed-scaled
    /// play time measured from m_reference_time.
    /// </summary>
    public void Advance(long a_time, LightAnimationState a_state)
    {
        bool is_backwards = a_state.IsBackwardPlay;

        // first call only anchors the clock
        if (m_timing.ReadyTicks < 0)
        {
            m_timing.DisplayTicks = a_time;
            m_timing.ReadyTicks = a_time;
            // On the first call, the presented time is taken from whatever capture time is already
            // stored.
            m_timing.PresentTicks = m_timing.CaptureTicks;

            if (is_backwards)
            {
                if (!m_timing.IsPresented)
                {
                    m_timing.IsPresented = true;
                    m_timing.IsCaptured = false;
                }
            }
            else if (!m_timing.IsCaptured)
            {
                m_timing.IsPresented = false;
                m_timing.IsCaptured = true;
            }
            return;
        }

        double speed = a_state.AnimationSpeedPerc / 100d;
        bool is_playing = a_state.IsPlaying;
        long reference_time = m_reference_time;

        // Elapsed wall time is scaled by the speed. For example, DisplayTicks 1000, a_time 1040
        // and speed 50% give a delay of 20. DisplayTicks always moves on, so paused time is never
        // counted later.
        long delay = (long)((a_time - m_timing.DisplayTicks) * speed);
        m_timing.DisplayTicks = a_time;

        if (is_playing)
        {
            m_timing.ReadyTicks += delay;
        }

        // on a change of direction the position is mirrored inside the current cycle
        bool direction_changed = is_backwards ? !m_timing.IsPresented : !m_timing.IsCaptured;
        if (direction_changed)
        {
            long cycle_length = m_scene.Duration - m_scene.StartTime;
            if (cycle_length != 0)
            {
                long elapsed = m_timing.ReadyTicks - reference_time;
                // offset is elapsed mod cycle_length, with C# truncation, and ReadyTicks then
                // grows by cycle_length minus twice the offset. For example, cycle 1000 and
                // elapsed 2300 give offset 300, a step of 400, and a new position of 700 inside
                // the cycle. A zero-length cycle skips this step.
                long offset = elapsed - (elapsed / cycle_length) * cycle_length;
                m_timing.ReadyTicks += (cycle_length - offset) - offset;
            }
        }

        m_timing.IsPresented = is_backwards;
        m_timing.IsCaptured = !is_backwards;

        long render_length = m_scene.RenderingDuration - m_scene.StartTime;
        // With a zero render length, the capture time is pinned to StartTime.
        m_timing.CaptureTicks = render_length == 0
            ? m_scene.StartTime
            : m_scene.StartTime + PreviewContext.Mod(m_timing.ReadyTicks - reference_time, render_length);

        if (is_backwards)
        {
            // Reflects the time within the scene. For example, StartTime 100, Duration 1100 and
            // capture 400 give 800.
            m_timing.CaptureTicks = m_scene.Duration - m_timing.CaptureTicks + m_scene.StartTime;
        }

        m_timing.PresentTicks = m_timing.CaptureTicks;

        // long.MaxValue marks a capture time outside the scene. The presented time then holds the
        // unwrapped position StartTime plus elapsed, reflected the same way when backwards.
        if (!m_scene.IsTimeInRange(m_timing.CaptureTicks))
        {
            m_timing.CaptureTicks = long.MaxValue;
            m_timing.PresentTicks = m_scene.StartTime + m_timing.ReadyTicks - reference_time;
            if (is_backwards)
            {
                m_timing.PresentTicks = m_scene.Duration - m_timing.PresentTicks + m_scene.StartTime;
            }
        }
    }

    /// <summary>
    /// The clip is enabled only when the last direction was forwards. fadeLevel is the capture time
    /// over Duration, so 400 of 1000 gives 0.4, and a zero Duration gives 0. The effect reference
    /// and keyframe times are set only for the PrepareForRender call and cleared afterwards.
    /// </summary>
    public void Render(ref List<RuleBase> a_rules, ClipState a_clip)
    {
        long time = m_timing.CaptureTicks;

        a_clip.isEnabled = !m_timing.IsPresented;
        a_clip.inPointMs = time;
        a_clip.keyframeTimes.Add(time);
        a_clip.fadeLevel = m_scene.Duration != 0 ? (double)time / (double)m_scene.Duration : 0d;
        a_clip.loopEndMs = m_scene.Duration;
        a_clip.effect = this;

        m_scene.PrepareForRender(ref a_rules, a_clip);

        a_clip.effect = null;
        a_clip.keyframeTimes.Clear();
    }

    /// <summary>
    /// Returns the collection at a_index when one exists. Otherwise a new collection is appended at
    /// position Count (measured before the call) and returned.
    /// </summary>
    public LayerCollection GetAuxiliary(int a_index)
    {
        if (a_index < m_layers.Count)
            return m_layers[a_index];

        var layers = new LayerCollection();
        m_layers.Add(layers);
        return layers;
    }

    // The name the video scene takes an element's strip snapshot by.
    public LayerCollection GetVideoPipesConfig(int a_index) => GetAuxiliary(a_index);

    /// <summary>
    /// Computes base + percent/100 × (a_time − reference), with the product done in float. For
    /// example, base 500, reference 1000, a_time 3000 and 50% give 1500.
    /// </summary>
    public long ComputeTimeAt(long a_time, int a_percent)
    {
        float factor = a_percent / 100f;
        return m_base_time + (long)(factor * (a_time - GetReferenceTime()));
    }

    public override string ToString()
    {
        return GetScene().ToString();
    }

    // Names the AnimationTimer callers use (joined from src/AnimationTimer.cs).
    public SceneItem GetRenderItem() => GetScene();
}
