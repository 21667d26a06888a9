/*
 * Two undoable commands built on CommandBase2: one selects scenes by index in the selected SD card
 * bank, the other switches a timeline between automatic and custom preview intervals.
 * SceneIndexList is a project-wide alias for the scene selection command. Each command applies its
 * change in Execute and reverses it in InvExecute, and Clone builds an empty instance that Copy
 * then fills. The interval command needs RememberOrigValue to capture the timeline's prior type
 * and bounds before InvExecute can restore them, and ExecuteCore then refreshes the timeline
 * windows.
 */
global using SceneIndexList = SelectSDCardSceneAction;
using System.Collections.Generic;

using Avalonia.Controls;
using FenbeRa;

#region SD Card Scene Selection Actions

/// <summary>
/// Holds scene indices rather than Scene objects, so they are resolved against whichever bank is
/// selected when the action runs, and they must be valid there.
/// </summary>
public sealed class SelectSDCardSceneAction : CommandBase2
{
    /// <summary>
    /// Kept in the order given. Duplicate indices are not removed.
    /// </summary>
    private List<int> m_scene_idxs = new List<int>();

    public SelectSDCardSceneAction()
    {
        // Selection changes are left out of statistics. All three constructors set this, so
        // Clone's instances are covered too.
        IncludeInStatistics = false;
    }

    public SelectSDCardSceneAction(int a_scene_idx)
    {
        IncludeInStatistics = false;
        m_scene_idxs.Add(a_scene_idx);
    }

    /// <summary>
    /// The elements are copied one by one, so later changes to the caller's list do not reach the
    /// action.
    /// </summary>
    public SelectSDCardSceneAction(List<int> a_scene_idxs)
    {
        IncludeInStatistics = false;
        foreach (var scene_idx in a_scene_idxs)
            m_scene_idxs.Add(scene_idx);
    }

    public override string TypeName => "SelectSDCardScene";
    public override string DisplayName => "Select scene";
    public override ActionKind ActionType => ActionKind.Select;

    public override void Clear()
    {
        base.Clear();
        m_scene_idxs.Clear();
    }

    /// <summary>
    /// When a_action is another command type, the `as` cast yields null and the index list is
    /// simply left empty.
    /// </summary>
    public override void Copy(CommandBase2 a_action)
    {
        base.Copy(a_action);

        m_scene_idxs.Clear();
        var action = a_action as SelectSDCardSceneAction;
        if (action != null)
        {
            foreach (var scene_idx in action.m_scene_idxs)
                m_scene_idxs.Add(scene_idx);
        }
    }

    public override CommandBase2 Clone()
    {
        var result = new SelectSDCardSceneAction();

        result.Copy(this);

        return result;
    }

    /// <summary>
    /// Only a single index is named. For example, indices [3] give "Select " plus the name of scene
    /// 3 in a_context.SelectedBank. No indices or several indices give "Select scenes".
    /// </summary>
    public override string GenerateDescription(MainViewModel a_context)
    {
        SceneBank bank = a_context.SelectedBank;

        if (m_scene_idxs.Count == 1)
        {
            int scene_idx = m_scene_idxs[0];

            string scene_name = bank.Scenes[scene_idx].Name;

            return $"Select {scene_name}";
        }

        return $"Select scenes";
    }


    /// <summary>
    /// Two UI paths. When a shell window exists, the selection happens only if its active view is
    /// the SD card view and that view has a selected bank; otherwise nothing is done. Without a
    /// shell window, the last opened window's SD card model is used.
    /// </summary>
    public override void Execute(MainViewModel a_context)
    {
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var sd_card_view = window.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;

            SceneBank bank = sd_card_view?.ViewModel?.SelectedBank;

            if (bank != null)
            {
                List<Scene> scenes = new List<Scene>();

                foreach (int scene_idx in m_scene_idxs)
                {
                    scenes.Add(sd_card_view.ViewModel.SelectedBank.Scenes[scene_idx]);
                }

                // The view model receives the scenes in the order of the stored indices.
                sd_card_view.ViewModel.SelectScenes(scenes);
            }
        }
        else
        {
            var sd_card_window = a_context.LastOpenedWindow as LSS.GUI.SDCards.SDCardWindow;
            var win_model = sd_card_window.SDCardWindowModel;

            SceneBank bank = win_model.SelectedBank;

            List<Scene> scenes = new List<Scene>();

            foreach (int scene_idx in m_scene_idxs)
            {
                scenes.Add(bank.Scenes[scene_idx]);
            }

            win_model.SelectScenes(scenes);
        }
    }

    /// <summary>
    /// Mirrors Execute path for path but calls UnselectScenes on the same resolved scenes. Only
    /// those scenes are deselected, because the selection that existed before Execute is never
    /// recorded.
    /// </summary>
    public override void InvExecute(MainViewModel a_context)
    {
        var window = a_context.NewShellWindow;

        if (window != null)
        {
            var sd_card_view = window.ActiveView as LSS.GUI.NewDesign.SDCards.SDCardView;

            SceneBank bank = sd_card_view?.ViewModel?.SelectedBank;

            if (bank != null)
            {
                List<Scene> scenes = new List<Scene>();

                foreach (int scene_idx in m_scene_idxs)
                {
                    scenes.Add(sd_card_view.ViewModel.SelectedBank.Scenes[scene_idx]);
                }

                sd_card_view.ViewModel.UnselectScenes(scenes);
            }
        }
        else
        {
            var sd_card_window = a_context.LastOpenedWindow as LSS.GUI.SDCards.SDCardWindow;
            var win_model = sd_card_window.SDCardWindowModel;

            SceneBank bank = win_model.SelectedBank;

            List<Scene> scenes = new List<Scene>();

            foreach (int scene_idx in m_scene_idxs)
            {
                scenes.Add(bank.Scenes[scene_idx]);
            }

            win_model.UnselectScenes(scenes);
        }
    }

    /// <summary>
    /// Only TypeName is compared, so any two scene selection actions match whatever indices they
    /// hold.
    /// </summary>
    public override bool CompareProperty(CommandBase2 a_action)
    {
        CommandBase2 a1 = a_action;

        bool result = a1.TypeName == TypeName;

        return result;
    }
}

#endregion SD Card Scene Selection Actions

/// <summary>
/// The new interval bounds are computed in the constructor. The previous ones come from
/// RememberOrigValue.
/// </summary>
public sealed class SetTimelineIntervalAction : CommandBase2
{
    /// <summary>
    /// Key for Timeline.GetInstance, and the value HasSameType compares.
    /// </summary>
    ShowSelection m_interval = ShowSelection.Empty;

    DurationMode m_new_type;
    DurationMode m_prev_type;

    /// <summary>
    /// -1 marks bounds that were never computed. Clear resets them to 0 instead.
    /// </summary>
    long m_new_begin = -1;
    long m_new_end = -1;
    long m_prev_begin = -1;
    long m_prev_end = -1;

    /// <summary>
    /// Length used for a custom interval when the preview range is empty at zero.
    /// </summary>
    long min_interval = 1000;


    public SetTimelineIntervalAction()
    {
    }

    /// <summary>
    /// Auto spans 0 to the timeline's rendering time. Custom keeps the current preview range unless
    /// begin and end are both 0. For example, preview 0..0 becomes 0..1000, while 2000..5000 stays
    /// 2000..5000. Any other mode leaves both bounds at -1.
    /// </summary>
    public SetTimelineIntervalAction(ShowSelection a_interval, DurationMode a_type)
    {
        m_interval = a_interval;
        m_new_type = a_type;

        var int1 = Timeline.GetInstance(m_interval);
        if (a_type == DurationMode.Auto)
        {
            m_new_begin = 0;
            m_new_end = int1.GetRenderingTime();
        }
        else if (a_type == DurationMode.Custom)
        {
            if (int1.GetPreviewBegin() == 0 && int1.GetPreviewBegin() == int1.GetPreviewEnd())
            {
                m_new_begin = int1.GetPreviewBegin();
                m_new_end = min_interval;
            }
            else
            {
                m_new_begin = int1.GetPreviewBegin();
                m_new_end = int1.GetPreviewEnd();
            }
        }

    }

    public override string TypeName => "SetTimelineIntervalType";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel a_context)
    {
        if (m_new_type == DurationMode.Auto)
            return "Set interval auto";

        return "Set interval custom";
    }

    public override void Clear()
    {
        m_interval.Clear();

        m_new_type = DurationMode.Auto;
        m_prev_type = DurationMode.Auto;

        m_new_begin = 0;
        m_new_end = 0;
        m_prev_begin = 0;
        m_prev_end = 0;
    }

    /// <summary>
    /// The direct cast throws InvalidCastException for another command type.
    /// </summary>
    public override void Copy(CommandBase2 a_action)
    {
        var action = (SetTimelineIntervalAction)a_action;
        m_interval = action.m_interval;
        m_new_type = action.m_new_type;
        m_prev_type = action.m_prev_type;
        m_new_begin = action.m_new_begin;
        m_new_end = action.m_new_end;
        m_prev_begin = action.m_prev_begin;
        m_prev_end = action.m_prev_end;
    }

    public override CommandBase2 Clone()
    {
        var result = new SetTimelineIntervalAction();

        result.Copy(this);

        return result;
    }

    /// <summary>
    /// Order matters: type and bounds are set first, then the effects manager resets against the
    /// timeline and moves to the new begin. After that, the stored preview begin is forced back to
    /// 0 and the begin is kept as EstimationTime instead. For example, custom 2000..5000 ends with
    /// preview begin 0, end 5000 and EstimationTime 2000.
    /// </summary>
    public override void Execute(MainViewModel a_context)
    {
        var rr = Timeline.GetInstance(m_interval);

        rr.SetIntervalType(m_new_type);
        rr.SetPreviewBegin(m_new_begin);
        rr.SetPreviewEnd(m_new_end);
        a_context.RenderingContext.GetEffectsManager().ResetRendering();
        a_context.RenderingContext.GetEffectsManager().Reset(rr);
        a_context.RenderingContext.GetEffectsManager().ChangeTime(m_new_begin);
        rr.SetPreviewBegin(0);
        rr.GetControlConfig().EstimationTime = m_new_begin;
    }

    /// <summary>
    /// The same sequence as Execute, using the values captured by RememberOrigValue.
    /// </summary>
    public override void InvExecute(MainViewModel a_context)
    {

        var rr = Timeline.GetInstance(m_interval);

        rr.SetIntervalType(m_prev_type);
        rr.SetPreviewBegin(m_prev_begin);
        rr.SetPreviewEnd(m_prev_end);

        a_context.RenderingContext.GetEffectsManager().ResetRendering();
        a_context.RenderingContext.GetEffectsManager().Reset(rr);
        a_context.RenderingContext.GetEffectsManager().ChangeTime(m_prev_begin);
        rr.SetPreviewBegin(0);
        rr.GetControlConfig().EstimationTime = m_prev_begin;
    }

    /// <summary>
    /// Refreshes the UI after Execute or InvExecute. The old main window stops its docked timeline
    /// player and redraws it. Each main window that exists copies the effects manager's preview
    /// time into its model.
    /// </summary>
    public override void ExecuteCore(MainViewModel a_context)
    {
        var window = a_context.MainOpenedWindow;
        if (window != null)
        {
            Timeline rr = window.ShowsUC.SelectedShow.Timeline;

            var dock_window_timeline = a_context.GetMainWindowTimeline(rr);

            if (dock_window_timeline != null)
            {
                window.MainWindowModel.PreviewTime = a_context.RenderingContext.GetEffectsManager().GetPreviewTime();

                dock_window_timeline.StopPlayer();
                dock_window_timeline.UpdateButtons();
                dock_window_timeline.UpdatePlayerControls();
                dock_window_timeline.Redraw();
            }
            window.RedrawPreviews();
        }

        var main_view = a_context.NewMainWindow;
        if (main_view != null)
        {
            main_view.MainWindowModel.PreviewTime = a_context.RenderingContext.GetEffectsManager().GetPreviewTime();
        }
    }


    /// <summary>
    /// Must run before Execute. Because Execute leaves preview begin at 0, a read taken after an
    /// earlier Execute sees 0.
    /// </summary>
    public override void RememberOrigValue(MainViewModel a_context)
    {
        var rr = Timeline.GetInstance(m_interval);

        m_prev_type = rr.GetIntervalType();
        m_prev_begin = rr.GetPreviewBegin();
        m_prev_end = rr.GetPreviewEnd();
    }

    /// <summary>
    /// Takes the previous type and both sets of bounds from another action on the same interval.
    /// This action's own m_new_type is kept.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 a_action)
    {
        if (!HasSameType(a_action))
            return false;

        var action = (SetTimelineIntervalAction)a_action;

        m_prev_type = action.m_prev_type;
        m_new_begin = action.m_new_begin;
        m_new_end = action.m_new_end;
        m_prev_begin = action.m_prev_begin;
        m_prev_end = action.m_prev_end;

        return true;
    }

    /// <summary>
    /// Requires the same runtime class and an m_interval equal under ==.
    /// </summary>
    public bool HasSameType(CommandBase2 a_action)
    {
        if (a_action.GetType() != this.GetType())
            return false;

        var action = (SetTimelineIntervalAction)a_action;

        bool result = action.m_interval == m_interval;

        return result;
    }
}
