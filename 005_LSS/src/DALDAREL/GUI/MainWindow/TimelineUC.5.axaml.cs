/*
 * Implements the timeline control's editing operations: dragging events, selecting, deleting,
 * inserting/removing/moving tracks, paste previews, and resetting, copying and pasting graphs.
 * Track edits are wrapped in CompositeCommands and run through ApplicationController, along with
 * the ShowSelection that Timeline.TryGetSelection returns for this timeline. Selection and graph
 * resets go through WindowContext.ExecuteCommand instead. StartDragging and InsertPreview both
 * zero the shared mouseOffsetTime/mouseOffsetLine fields before passing the stored mouse position
 * to timelineEditor.
 */
using System.Collections.Generic;
using FenbeRa.Performance;

namespace LSS.GUI.MainWindow;

public partial class TimelineUC : ChildWidget
{
    public void StartDragging(int x, int y, List<TimelineEvent> events, bool isCtrlPressed, bool isShiftPressed, string description)
    {
        mouseOffsetTime = 0;
        mouseOffsetLine = 0;
        ignoreNextMouseEvent = false;

        mouseX = x;
        mouseY = y;

        // The offsets were just set to zero, so the position passed here is the raw mouseX/mouseY.
        timelineEditor.StartDragging(mouseX + (int)mouseOffsetTime / timeline.GetState().TimeScale, mouseY + mouseOffsetLine, events, isCtrlPressed, isShiftPressed, description);
        // An immediate MouseMove puts the editor at the drag position right away, without waiting
        // for the next real mouse event.
        timelineEditor.MouseMove(mouseX + (int)mouseOffsetTime / timeline.GetState().TimeScale, mouseY + mouseOffsetLine, false, isCtrlPressed, isShiftPressed);
    }

    public void StopDragging()
    {
        timelineEditor.StopDragging();
    }

    public void SelectAll()
    {
        var activeWorkspace = ApplicationController.GetInstance().Context.Workspace;
        var effects = new List<Effect>();
        // Select all events
        foreach (var ev in timeline.GetClips())
        {
            effects.Add(ev.Effect);
        }
        // Scene selection, any needed bank selection and the effect selection run as one composite
        // command. This makes selecting every clip a single labelled step.
        WindowContext.ExecuteCommand(new CompositeCommand(
                    new SceneSelector(-1, 0, false, true, false),
                    Editor.GenSelBankCmdIfNeeded(effects),
                    new SelectEffectsAction(effects),
                    true,
                    "Select all effects"), false);
        effects.Clear();

        // Editor tools are reset after the selection changes, and the same happens after a delete
        // or a track selection.
        timelineEditor.ResetTools();
    }

    public void Delete()
    {
        var effects = new List<Effect>();
        // Only the currently selected events are removed; with an empty selection an empty list is
        // passed on.
        var events = MainWindowModel.SelectedEvents;
        foreach (var ev in events)
        {
            effects.Add(ev.Effect);
        }
        timelineEditor.RemoveTimelineEffects(effects);
        effects.Clear();

        timelineEditor.ResetTools();
    }

    public void DeleteTrack(int line)
    {
        // The index must refer to an existing track, so it must lie in the range 0 to Count-1.
        if (line < 0 || timeline.GetTracks().Count <= line)
            return;
        ShowSelection temp;
        Timeline.TryGetSelection(out temp, timeline);

        // The effects of the track being deleted are collected so IncreaseSceneIndexesAction can
        // adjust scene indexes for them.
        EventTrack srcLine = timeline.GetTracks()[line];
        var events = new List<Effect>();
        foreach (var ev in srcLine.GetEvents())
        {
            events.Add(ev.Effect);
        }

        // If this is the only track, the command also inserts a fresh track at index 0 after the
        // deletion, so the timeline keeps at least one track. Otherwise it deletes the track only.
        // In both cases the order is: clear the selection, adjust scene indexes, then delete the
        // line.
        if (timeline.GetTracks().Count == 1)
        {
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                        new SelectTimelineCommand(timeline),
                        new SelectEffectsAction((Effect)null),
                        new IncreaseSceneIndexesAction(temp, events, true),
                        new DeleteTimelineLineAction(temp, line),
                        new InsertTimelineLineCommand(temp, 0),
                        true,
                        "Delete new line"), ActionKind.None, true, false);
        }
        else
        {
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                        new SelectTimelineCommand(timeline),
                        new SelectEffectsAction((Effect)null),
                        new IncreaseSceneIndexesAction(temp, events, true),
                        new DeleteTimelineLineAction(temp, line),
                        true,
                        "Delete new line"), ActionKind.None, true, false);
        }
    }

    public void InsertTrack(int line)
    {
        // Unlike delete and move, the index may equal Count, which appends at the end. For
        // example, with 3 tracks the accepted indexes are 0 through 3.
        if (line < 0 || timeline.GetTracks().Count + 1 <= line)
            return;
        ShowSelection temp;
        Timeline.TryGetSelection(out temp, timeline);
        ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                    new SelectTimelineCommand(timeline),
                    new InsertTimelineLineCommand(temp, line),
                    true,
                    "Insert track"), ActionKind.None, true, false);
    }

    public void MoveTrack(int srcLine, int dstLine)
    {
        // Both source and destination must be existing track indexes, so moving to position Count
        // is rejected.
        if (srcLine < 0 || timeline.GetTracks().Count <= srcLine)
            return;
        if (dstLine < 0 || timeline.GetTracks().Count <= dstLine)
            return;
        ShowSelection temp;
        Timeline.TryGetSelection(out temp, timeline);
        ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                    new SelectTimelineCommand(timeline),
                    new MoveLineAction(temp, srcLine, dstLine),
                    true,
                    "Move track"), ActionKind.None, true, false);
    }

    public void SelectAllEventsOnTrack(int line)
    {
        if (line < 0 || timeline.GetTracks().Count <= line)
            return;
        var activeWorkspace = ApplicationController.GetInstance().Context.Workspace;
        var srcLine = timeline.GetTracks()[line];
        var effects = new List<Effect>();
        foreach (var ev in srcLine.GetEvents())
        {
            effects.Add(ev.Effect);
        }

        var select = new CompositeCommand(
                    new SceneSelector(-1, 0, false, true, false),
                    Editor.GenSelBankCmdIfNeeded(effects),
                    new SelectEffectsAction(effects),
                    true,
                    "Select all events on track");

        WindowContext.ExecuteCommand(select, false);
        effects.Clear();

        timelineEditor.ResetTools();
    }

    /// <summary>
    /// Builds a paste preview: the effect is placed on tempTimeline at position 0 with length 1000,
    /// copied into the editor, and paste mode begins at the current mouse position. The clip is
    /// then removed again, so tempTimeline is left without it.
    /// </summary>
    private void InsertPreview(Effect effect, bool isCtrlPressed, bool isShiftPressed, string description)
    {
        mouseOffsetTime = 0;
        mouseOffsetLine = 0;

        var effects = new List<Effect>();
        tempTimeline.AddClip(effect, 0, 0, 1000);
        // When auto duration is enabled, the temp timeline's range end follows its clips, both
        // after adding and after removing the clip.
        if (CanAutoChangingDuration)
        {
            tempTimeline.SetRangeEnd(tempTimeline.GetLatestClipEnd());
        }
        effects.Add(effect);
        timelineEditor.Copy(effects);

        timelineEditor.StartPasting(description, isCtrlPressed, isShiftPressed);
        timelineEditor.MouseMove(mouseX + (int)mouseOffsetTime / timeline.GetState().TimeScale, mouseY + mouseOffsetLine, false, isCtrlPressed, isShiftPressed);
        // The clip is removed only after Copy and StartPasting, so it is still on tempTimeline
        // while those calls run.
        tempTimeline.RemoveEffect(effect, true);
        if (CanAutoChangingDuration)
        {
            tempTimeline.SetRangeEnd(tempTimeline.GetLatestClipEnd());
        }
    }

    /// <summary>
    /// Does nothing when no events are selected. With one event, undo is a snapshot of its selected
    /// graph and redo is a snapshot of a new graph created under the same name. With several
    /// events, all edits go into one composite command, so they form a single undo step.
    /// </summary>
    public void CreateDefaultGraph()
    {
        var events = MainWindowModel.SelectedEvents;
        if (events.Count == 1)
        {
            var ev = events[0].Effect;
            var graph = ev.SelectedGraph;
            var undo = graph.CreateSnapshot();
            var effect = undo.Effect;
            effect.IndexOfGraph(undo);
            var redo = (TimeGraphCurve)effect.CreateGraph(graph.Name).CreateSnapshot().Clone();
            ShowLocator target;
            // target locates the effect within the timeline for GraphPointsEditAction.
            Timeline.TryGetEffectPosition(out target, undo);
            var graphWindow = MainWindowModel.ActiveTimelineUC.GraphWindow;
            // If the graph window is open, point selection is also reset to index 0 as part of the
            // same command.
            if (graphWindow != null && graphWindow.IsOpened)
            {
                WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new SelectPointCommand(0, graphWindow.TimeGraphEditor.SelectedPointIndex),
                        new GraphPointsEditAction(target, redo),
                        true, "Reset graph"), true);
            }
            else
            {
                WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new GraphPointsEditAction(target, redo),
                        true, "Reset graph"), true);
            }
        }
        else if (1 < events.Count)
        {
            CompositeCommand command = new CompositeCommand(true, "Reset graph");
            foreach (var srcEvent in events)
            {
                var ev = srcEvent.Effect;
                var graph = ev.SelectedGraph;
                var undo = graph.CreateSnapshot();
                var effect = undo.Effect;
                int graphIndex = effect.IndexOfGraph(undo);
                // For multiple events, each redo is taken from a clone of the graph at the
                // selected graph's index in that event's effect.
                var redo = (TimeGraphCurve)effect.GetGraphAt(graphIndex).Clone().CreateSnapshot().Clone();
                ShowLocator target;
                Timeline.TryGetEffectPosition(out target, undo);
                command.AddCommand(new GraphPointsEditAction(target, redo));
            }
            WindowContext.ExecuteCommand(command, true);
        }
    }

    public void CopyGraph()
    {
        var events = MainWindowModel.SelectedEvents;
        // Only the first selected event's effect is copied; an empty selection copies nothing.
        if (events.Count == 0)
            return;
        var ev = events[0].Effect;
        timelineEditor.CopyGraph(ev);
    }

    public void PasteGraph()
    {
        timelineEditor.PasteGraph();
    }

    /// <summary>
    /// Derives a background color from a foreground color: hue is kept, saturation is scaled by
    /// 1.173913 and value by 0.42592594, and both are clamped to the range 0 to 1. For example,
    /// S=0.5, V=1 gives about S=0.587, V=0.426, while S=0.9 would give 1.056, which is clamped to
    /// 1.
    /// </summary>
    private static ColorRGBW MakeSelectedBackgroundColor(ColorRGBW selectedForegroundColor, byte backgroundAlpha)
    {
        float h = selectedForegroundColor.Hue;
        float s = selectedForegroundColor.Saturation * 1.173913f;
        float v = selectedForegroundColor.Value * 0.42592594f;
        if (s < 0)
            s = 0;
        if (1 < s)
            s = 1;
        if (v < 0)
            v = 0;
        if (1 < v)
            v = 1;
        var ret = ColorRGBW.FromHSV(h, s, v);
        // Alpha comes from the caller, and the W channel is cleared because FromHSV sets only the
        // hue-derived channels.
        ret.A = backgroundAlpha;
        ret.W = 0;
        return ret;
    }
}
