/*
 * Implements timeline editing operations: starting drag and paste previews through timelineEditor,
 * selecting effects, inserting, deleting and moving tracks, and resetting, copying and pasting
 * graphs. Changes are built as MultiCommand2 composites and run through either WindowContext or
 * ApplicationHost. Track commands first get a ShowSelection from Timeline.InitializeUpdateBaseTime
 * and begin with ActivateTimelineAction. Selection and delete paths finish with
 * timelineEditor.ResetTools. A static helper derives a background colour from a selected
 * foreground colour.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using LSS.GUI.Components;
using LSS.GUI.I18n;
using LSS.GUI.IO;
using LSS.GUI.Projects.Commands;
using LSS.GUI.Songs.Commands;
using LSS.GUI.Timelines.Editor;
using LSS.GUI.Timelines.Effects;
using LSS.GUI.Timelines.Render;
using LSS.GUI.Utils;
using LSS.GUI.Windows;
using LSS.GUI.WorkSpaces;
using FenbeRa.Performance;
using System;
using System.Collections.Generic;
#pragma warning disable CS8618

namespace LSS.GUI.MainWindow;
public partial class TimelineUC : ChildWidget
{

    public void StartDragging(int x, int y, List<TimelineEvent> events, bool isCtrlPressed, bool isShiftPressed, string description)
    {
        // Zeroing both offsets makes the time and line passed below equal the raw mouse position,
        // e.g. x=12, y=3 gives t=12, l=3.
        mouseOffsetTime = 0;
        mouseOffsetLine = 0;
        ignoreNextMouseEvent = false;

        mouseX = x;
        mouseY = y;

        int t = mouseX + (int)mouseOffsetTime / timeline.timeCell.updateBaseTime;
        int l = mouseY + mouseOffsetLine;
        timelineEditor.StartDragging(t, l, events, isCtrlPressed, isShiftPressed, description);
        // The editor gets a move at the start point right away, so the drag state reflects the
        // current position before any real mouse movement arrives.
        timelineEditor.MouseMove(t, l, false, isCtrlPressed, isShiftPressed);
    }

    public void StopDragging()
    {
        timelineEditor.StopDragging();
    }

    public void SelectAll()
    {
        TimelineEvent tle = null;
        // The effect of every event on the timeline is collected, so the selection covers all
        // effects, not just those on one line.
        List<EffectBase> effectsToSelect = new();
        foreach (var evt in timeline.Events)
        {
            tle = evt;
            effectsToSelect.Add(tle.Effect);
        }

        // One composite selects nothing at scene level (index -1), switches bank only when
        // GenSelBankCmdIfNeeded decides it is needed, and then selects the effects, all under one
        // description.
        this.WindowContext.ExecuteCommand(new MultiCommand2(
            new SelectSceneAction3(-1, 0, false, true, false),
            Editor.GenSelBankCmdIfNeeded(effectsToSelect),
            new SelectEffectsAction(effectsToSelect), true, "Select all effects"), false);
        effectsToSelect.Clear();

        timelineEditor.ResetTools();
    }

    public void Delete()
    {
        //**** DELETE SELECTED EFFECTS ****
        List<EffectBase> effectsToDelete = new();

        // Only the currently selected events are removed; when none are selected, an empty list is
        // passed to RemoveTimelineEffects.
        var selEvents = MainWindowModel.SelectedEvents;
        foreach (var te in selEvents)
        {
            effectsToDelete.Add(te.Effect);
        }
        this.timelineEditor.RemoveTimelineEffects(effectsToDelete);
        effectsToDelete.Clear();

        this.timelineEditor.ResetTools();

    }

    public void DeleteTrack(int line)
    {
        // Indices outside the existing lines are ignored without any error.
        if (line < 0 || timeline.Lines.Count <= line)
        {
            return;
        }

        ShowSelection selection;
        Timeline.InitializeUpdateBaseTime(out selection, timeline);

        EventLine timelineLine = timeline.Lines[line];
        List<EffectBase> eventList = new();
        // Effects on the line are gathered first so that MoveEffectAction runs on them before
        // DeleteLineAction removes the line.
        foreach (var evt in timelineLine.GetEvents())
        {
            eventList.Add(evt.Effect);
        }

        // When the last remaining line is deleted, a new line is inserted at index 0, so the
        // timeline keeps at least one line after the command.
        if (timeline.Lines.Count == 1)
        {
            ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                    new ActivateTimelineAction(timeline),
                    new SelectEffectsAction((EffectBase?)null),
                    new MoveEffectAction(selection, eventList, true),
                    new DeleteLineAction(selection, line),
                    new InsertTimelineLineAction(selection, 0),
                    true, "Delete new line"), ActionKind.None, true, false);
        }
        else
        {
            ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                    new ActivateTimelineAction(timeline),
                    new SelectEffectsAction((EffectBase?)null),
                    new MoveEffectAction(selection, eventList, true),
                    new DeleteLineAction(selection, line),
                    true, "Delete new line"), ActionKind.None, true, false);
        }
    }

    public void InsertTrack(int line)
    {
        // Unlike the other track methods, the index may equal Lines.Count, which appends a line;
        // with 3 lines, indices 0 to 3 are accepted and 4 is rejected.
        if (line < 0 || timeline.Lines.Count + 1 <= line)
        {
            return;
        }

        ShowSelection selection;
        Timeline.InitializeUpdateBaseTime(out selection, timeline);

        ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
            new ActivateTimelineAction(timeline),
            new InsertTimelineLineAction(selection, line),
            true, "Insert track"), ActionKind.None, true, false);
    }

    public void MoveTrack(int srcLine, int dstLine)
    {
        // Both source and destination must name existing lines; equal indices are not filtered out
        // and still produce a command.
        if (srcLine < 0 || timeline.Lines.Count <= srcLine)
        {
            return;
        }

        if (dstLine < 0 || timeline.Lines.Count <= dstLine)
        {
            return;
        }

        ShowSelection selection;
        Timeline.InitializeUpdateBaseTime(out selection, timeline);

        ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
            new ActivateTimelineAction(timeline),
            new MoveTimelineLineAction(selection, srcLine, dstLine),
            true, "Move track"), ActionKind.None, true, false);
    }

    public void SelectAllEventsOnTrack(int line)
    {
        if (line < 0 || timeline.Lines.Count <= line)
        {
            return;
        }

        var timelineLine = timeline.Lines[line];

        // The same gathering as in DeleteTrack, but here the list only drives selection, using the
        // same scene, bank and effect sequence as SelectAll.
        List<EffectBase> eventList = new();
        foreach (var evt in timelineLine.GetEvents())
        {
            eventList.Add(evt.Effect);
        }

        this.WindowContext.ExecuteCommand(new MultiCommand2(
           new SelectSceneAction3(-1, 0, false, true, false),
           Editor.GenSelBankCmdIfNeeded(eventList),
           new SelectEffectsAction(eventList), true, "Select all events on track"), false);
        eventList.Clear();

        timelineEditor.ResetTools();
    }

    private void InsertPreview(EffectBase effect, bool isCtrlPressed, bool isShiftPressed, string description)
    {
        mouseOffsetTime = 0;
        mouseOffsetLine = 0;

        List<EffectBase> effectsToAdd = new();

        // The effect is placed on the temporary timeline, and its duration is recalculated when
        // auto-changing is on.
        this.tempTimeline.AddEffect(effect, 0, 0, 1000);
        if (this.CanAutoChangingDuration)
        {
            this.tempTimeline.ChangeDuration(this.tempTimeline.CalculateDurationTime());
        }

        effectsToAdd.Add(effect);
        // The effect goes through the editor's copy buffer so that StartPasting can treat the
        // preview like an ordinary paste.
        timelineEditor.Copy(effectsToAdd);

        timelineEditor.StartPasting(description, isCtrlPressed, isShiftPressed);

        int t = mouseX + (int)mouseOffsetTime / timeline.timeCell.updateBaseTime;
        int l = mouseY + mouseOffsetLine;
        // As in StartDragging, the offsets were zeroed above, so the preview is placed at the
        // stored mouse position.
        timelineEditor.MouseMove(t, l, false, isCtrlPressed, isShiftPressed);

        // The effect is enabled only after the paste preview is placed, and the duration is
        // recalculated again afterwards.
        this.tempTimeline.SetEffectEnable(effect, true);
        if (this.CanAutoChangingDuration)
        {
            this.tempTimeline.ChangeDuration(this.tempTimeline.CalculateDurationTime());
        }
    }

    public void CreateDefaultGraph()
    {

        var selEvents = MainWindowModel.SelectedEvents;
        // With one selected event, the graph is looked up by name on the effect that owns it; with
        // several, each graph is looked up by its index. With no selection, nothing happens.
        if (selEvents.Count == 1)
        {
            var firstTE = selEvents[0];
            var firstEffect = firstTE.Effect;
            var graph = firstEffect.SelectedGraph;

            TimeGraph timeGraph = graph.GetGraph();
            EffectBase graphEffect = timeGraph.Effect;
            graphEffect.IndexOfGraph(timeGraph);
            TimeGraphEffect newGraph = graphEffect.GetGraph(graph.Name);
            ChannelSlot updateBaseTimeLine;
            Timeline.InitializeUpdateBaseTime(out updateBaseTimeLine, timeGraph);
            // The points are cloned so that the command holds its own graph points rather than
            // sharing the effect's graph object.
            var lssGraphs = (TimeGraph)newGraph.GetGraph().Clone();
            ChangeGraphPointsCommand resetGraphCmd = new(updateBaseTimeLine, lssGraphs);

            var graphWindow = this.MainWindowModel.ActiveTimelineUC.GraphWindow;
            // When the graph window is open, point selection is added to the same composite, so
            // one undo step covers both.
            if (graphWindow != null && graphWindow.IsOpened)
            {
                this.WindowContext.ExecuteCommand(
                    new MultiCommand2(
                        new SelectGraphPointAction(0, graphWindow.TimeGraphEditor.SelectedPointIndex),
                        resetGraphCmd,
                        true, "Reset graph"), true);
            }
            else
            {
                this.WindowContext.ExecuteCommand(
                    new MultiCommand2(
                        resetGraphCmd,
                        true, "Reset graph"), true);
            }
        }
        else if (1 < selEvents.Count)
        {
            // All per-event resets are collected into one composite, so the whole multi-selection
            // is reset as one command.
            MultiCommand2 command = new(true, "Reset graph");
            foreach (var te in selEvents)
            {
                var effect = te.Effect;
                var graph = effect.SelectedGraph;

                var timeGraph = graph.GetGraph();
                var firstEffect = timeGraph.Effect;
                int index = firstEffect.IndexOfGraph(timeGraph);
                var firstGraph = firstEffect.GetGraphAt(index).CreateCopy();

                ChannelSlot updateBaseTimeLine;
                Timeline.InitializeUpdateBaseTime(out updateBaseTimeLine, timeGraph);

                var lssGraph = (TimeGraph)firstGraph.GetGraph().Clone();
                ChangeGraphPointsCommand resetGraphCmd = new(updateBaseTimeLine, lssGraph);

                command.AddCommand(resetGraphCmd);
            }
            this.WindowContext.ExecuteCommand(command, true);
        }


    }

    public void CopyGraph()
    {
        var selEvents = MainWindowModel.SelectedEvents;
        // Only the first selected event's effect is copied; extra selected events are ignored.
        if (selEvents.Count == 0)
        {
            return;
        }
        var firstTE = selEvents[0];
        var firstEffect = firstTE.Effect;

        timelineEditor.CopyGraph(firstEffect);
    }

    public void PasteGraph()
    {
        timelineEditor.PasteGraph();
    }

    private static ColorRGBW MakeSelectedBackgroundColor(ColorRGBW selectedForegroundColor, byte backgroundAlpha)
    {
        // Hue is kept, saturation is raised and value is lowered, each clamped to 0..1. For
        // example, saturation 0.5 becomes about 0.587, and value 1.0 becomes about 0.426.
        float h = selectedForegroundColor.Hue;
        float s = selectedForegroundColor.Saturation * 1.173913f;
        float v = selectedForegroundColor.Value * 0.42592594f;
        if (s < 0f)
        {
            s = 0f;
        }
        if (s > 1f)
        {
            s = 1f;
        }
        if (v < 0f)
        {
            v = 0f;
        }
        if (v > 1f)
        {
            v = 1f;
        }
        var color = ColorRGBW.FromHSV(h, s, v);
        // The caller's alpha replaces the computed one, and the white channel is cleared, so only
        // the RGB part carries the colour.
        color.A = backgroundAlpha;
        color.W = 0;
        return color;
    }

}
