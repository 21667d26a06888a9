/*
 * Moves one or more timeline events, dragged together, to a new time and line, and restores them
 * on undo. RememberOrigValue must run before Execute: it stores each event's time, line position
 * and the preview time, keyed by event index, and Execute and InvExecute read those maps with the
 * indexer, which throws KeyNotFoundException for a missing key. The first entry of eventIndices is
 * the anchor, and its shift to targetTime and targetLineIndex is applied to every event.
 * CopyOrigValue lets a later drag step take over the originals of an earlier one, and ExecuteCore
 * refreshes whichever main window is open.
 */
global using MoveEventCommand = MoveElementsAction;
using System;
using System.Collections.Generic;

/// <summary>
/// Змінює положення об'єкта у часовій шкалі при перетягуванні.
/// </summary>
public sealed class MoveElementsAction : CommandBase2
{
    /// <summary>
    /// Event whose time becomes the preview time after Execute; it need not be the anchor at
    /// eventIndices[0].
    /// </summary>
    private int primaryEventIndex;

    /// <summary>
    /// Absolute time the anchor event lands on; the other events keep their offsets from it.
    /// </summary>
    private long targetTime;

    /// <summary>
    /// Position in ixg() that the anchor event's line should reach.
    /// </summary>
    private int targetLineIndex;

    /// <summary>
    /// When true, each move or restore ends with timeline.ixf(timeline.ixl()).
    /// </summary>
    private bool updateLines;

    /// <summary>
    /// Preview time from mwh() at RememberOrigValue, put back by InvExecute.
    /// </summary>
    private long origPreviewTime;

    private ShowSelection selection = ShowSelection.Empty;

    /// <summary>
    /// Indices of the moved events; CompareProperty checks their order, and the first one anchors
    /// the shift.
    /// </summary>
    private List<int> eventIndices = new List<int>();

    /// <summary>
    /// Time each event had before the move, keyed by its index.
    /// </summary>
    private Dictionary<int, long> origTimes = new Dictionary<int, long>();

    /// <summary>
    /// Position of each event's line in ixg() before the move, keyed by its index.
    /// </summary>
    private Dictionary<int, int> origLineIndices = new Dictionary<int, int>();

    public MoveElementsAction()
    {
    }

    /// <summary>
    /// Змінює положення об'єкта у часовій шкалі при перетягуванні одного елемента.
    /// </summary>
    public MoveElementsAction(ShowSelection selection, int eventIndex, long time, int lineIndex, bool updateLines)
    {
        targetTime = time;
        targetLineIndex = lineIndex;
        this.updateLines = updateLines;
        this.selection = selection;
        Timeline.izk(selection);
        primaryEventIndex = eventIndex;
        // The single event is both the primary event and the anchor.
        eventIndices.Add(eventIndex);
    }

    /// <summary>
    /// Змінює положення об'єкта у часовій шкалі при перетягуванні кількох елементів.
    /// </summary>
    public MoveElementsAction(ShowSelection selection, int eventIndex, List<int> indices, long time, int lineIndex, bool updateLines)
    {
        targetTime = time;
        targetLineIndex = lineIndex;
        this.updateLines = updateLines;
        this.selection = selection;
        Timeline timeline = Timeline.izk(selection);
        primaryEventIndex = eventIndex;
        // The items are copied into this action's own list, so later changes to the caller's list
        // do not reach it.
        foreach (int item in indices)
        {
            eventIndices.Add(item);
        }
        // An empty indices list throws ArgumentOutOfRangeException here, after the fields are
        // already set.
        Timeline.izl(timeline, indices[0]);
    }

    /// <summary>
    /// Повертає назву типу події.
    /// </summary>
    public override string TypeName => "Move effect";

    /// <summary>
    /// Повертає тип події.
    /// </summary>
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Скидає поточну подію.
    /// </summary>
    public override void Clear()
    {
        // Drops the remembered originals as well, so RememberOrigValue can run again without
        // hitting duplicate keys.
        selection.Clear();
        eventIndices.Clear();
        primaryEventIndex = -1;
        targetTime = -1L;
        targetLineIndex = -1;
        origTimes.Clear();
        origLineIndices.Clear();
        updateLines = false;
        origPreviewTime = 0L;
    }

    /// <summary>
    /// Повертає текстовий опис події.
    /// </summary>
    public override string GenerateDescription(MainViewModel model)
    {
        return "Activate " + selection.GetDisplayName();
    }

    /// <summary>
    /// Копіює події з іншого об'єкта.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        // Copy appends to the list and maps rather than replacing them, so it expects an empty
        // target such as the one Clone creates; a repeated key would make Dictionary.Add throw.
        MoveElementsAction other = (MoveElementsAction)action;
        selection = other.selection;
        foreach (int item in other.eventIndices)
        {
            eventIndices.Add(item);
        }
        primaryEventIndex = other.primaryEventIndex;
        targetTime = other.targetTime;
        targetLineIndex = other.targetLineIndex;
        updateLines = other.updateLines;
        foreach (int key in other.origTimes.Keys)
        {
            origTimes.Add(key, other.origTimes[key]);
        }
        foreach (int key2 in other.origLineIndices.Keys)
        {
            origLineIndices.Add(key2, other.origLineIndices[key2]);
        }
    }

    /// <summary>
    /// Клонує події.
    /// </summary>
    public override CommandBase2 Clone()
    {
        MoveElementsAction obj = new MoveElementsAction();
        obj.Copy(this);
        return obj;
    }

    /// <summary>
    /// Reads the anchor's current time, not its remembered one.
    /// </summary>
    private long GetFirstEventTime()
    {
        Timeline timeline = Timeline.izk(selection);
        TimelineEvent timelineEvent = Timeline.izl(timeline, eventIndices[0]);
        return timelineEvent.Time;
    }

    /// <summary>
    /// Returns the anchor line's current position in ixg(); IndexOf gives -1 if the line is not in
    /// that list.
    /// </summary>
    private int GetFirstEventLineIndex()
    {
        Timeline timeline = Timeline.izk(selection);
        TimelineEvent timelineEvent = Timeline.izl(timeline, eventIndices[0]);
        EventLine line = timelineEvent.Line;
        return timeline.ixg().IndexOf(line);
    }

    /// <summary>
    /// Виконує подію.
    /// </summary>
    public override void Execute(MainViewModel model)
    {
        Timeline timeline = Timeline.izk(selection);
        // The shift is measured from the anchor's current time. With the anchor at its remembered
        // 1000 and targetTime 1500, the shift is 500, so an event remembered at 2000 goes to 2500.
        // The events are expected at their remembered positions, as after RememberOrigValue,
        // InvExecute or CopyOrigValue.
        long timeShift = targetTime - GetFirstEventTime();
        // The line shift is also measured from the anchor's current line, but unlike time it goes
        // to iyf as a relative step from each event's present line.
        int lineShift = targetLineIndex - GetFirstEventLineIndex();
        foreach (int item in eventIndices)
        {
            TimelineEvent timelineEvent = Timeline.izl(timeline, item);
            timelineEvent.Time = origTimes[item] + timeShift;
            timeline.iyf(timelineEvent, lineShift);
        }
        if (updateLines)
        {
            timeline.ixf(timeline.ixl());
        }
        // The preview follows the primary event's new time. That time is pushed to the rendering
        // context through mwi and stored in ixj().kgv.
        TimelineEvent primaryEvent = Timeline.izl(timeline, primaryEventIndex);
        model.RenderingContext.guv().mwt();
        model.RenderingContext.guv().mwo(timeline);
        model.RenderingContext.guv().mwi(primaryEvent.Time);
        timeline.ixd(0L);
        timeline.ixj().kgv = primaryEvent.Time;
    }

    /// <summary>
    /// Скасовує подію.
    /// </summary>
    public override void InvExecute(MainViewModel model)
    {
        Timeline timeline = Timeline.izk(selection);
        foreach (int item in eventIndices)
        {
            TimelineEvent timelineEvent = Timeline.izl(timeline, item);
            EventLine line = timelineEvent.Line;
            // The step passed to iyf is the remembered position minus the current one. For
            // example, remembered 2 and now 5 passes -3.
            int lineIndex = timeline.ixg().IndexOf(line);
            timelineEvent.Time = origTimes[item];
            timeline.iyf(timelineEvent, origLineIndices[item] - lineIndex);
        }
        if (updateLines)
        {
            timeline.ixf(timeline.ixl());
        }
        model.RenderingContext.guv().mwt();
        model.RenderingContext.guv().mwo(timeline);
        // The preview returns to the time captured before the move rather than to an event's time.
        model.RenderingContext.guv().mwi(origPreviewTime);
        timeline.ixd(0L);
        timeline.ixj().kgv = origPreviewTime;
    }

    /// <summary>
    /// Оновлює відображення контролів після виконання або скасування події.
    /// </summary>
    public override void ExecuteCore(MainViewModel model)
    {
        // Only one window path runs: the new-design main view when present, otherwise the old main
        // window.
        LSS.GUI.NewDesign.MainWindow.MainView newMainWindow = model.NewMainWindow;
        if (newMainWindow != null)
        {
            Timeline activeTimeline = newMainWindow.MainWindowModel.ActiveTimeline;
            // Without an active timeline nothing is refreshed.
            if (activeTimeline == null)
            {
                return;
            }
            LSS.GUI.NewDesign.Timeline2.TimelineUC2 timelineUC2 = model.GetNewDesignTimeline(activeTimeline);
            if (timelineUC2 != null)
            {
                newMainWindow.MainWindowModel.PreviewTime = model.RenderingContext.guv().mwh();
                timelineUC2.UpdateWorkingDuration();
                timelineUC2.StopPlayer();
                timelineUC2.UpdateButtons();
                timelineUC2.UpdatePlayerControls();
                timelineUC2.Redraw();
            }
            // This is set again outside the null check, so the preview time updates even when no
            // timeline control is found.
            newMainWindow.MainWindowModel.PreviewTime = model.RenderingContext.guv().mwh();
            return;
        }
        LSS.GUI.MainWindow.MainWindow mainOpenedWindow = model.MainOpenedWindow;
        if (mainOpenedWindow != null)
        {
            Timeline timeline = mainOpenedWindow.ShowsUC.SelectedShow.Timeline;
            LSS.GUI.MainWindow.TimelineUC timelineUC = model.GetMainWindowTimeline(timeline);
            if (timelineUC != null)
            {
                mainOpenedWindow.MainWindowModel.PreviewTime = model.RenderingContext.guv().mwh();
                timelineUC.UpdateWorkingDuration();
                timelineUC.StopPlayer();
                timelineUC.UpdateButtons();
                timelineUC.UpdatePlayerControls();
                timelineUC.Redraw();
            }
            // Previews are redrawn even when the timeline control lookup returns null.
            mainOpenedWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// Запам'ятовує старе значення параметру для його зміни.
    /// </summary>
    public override void RememberOrigValue(MainViewModel model)
    {
        Timeline timeline = Timeline.izk(selection);
        // Captured before the move so InvExecute can restore it.
        origPreviewTime = model.RenderingContext.guv().mwh();
        foreach (int key in eventIndices)
        {
            TimelineEvent timelineEvent = Timeline.izl(timeline, key);
            EventLine line = timelineEvent.Line;
            int value = timeline.ixg().IndexOf(line);
            // Dictionary.Add throws on a repeated key. Each index must therefore appear once in
            // eventIndices, and a second call needs Clear first.
            origTimes.Add(key, timelineEvent.Time);
            origLineIndices.Add(key, value);
        }
    }

    /// <summary>
    /// Копіює старе значення з іншого об'єкта.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        // Merging happens only with a move of the same events in the same order from the same
        // selection.
        if (!CompareProperty(action))
        {
            return false;
        }
        MoveElementsAction other = (MoveElementsAction)action;
        // The other action's originals replace this one's, so undo after merged drag steps returns
        // to where the first step started.
        origPreviewTime = other.origPreviewTime;
        Timeline timeline = Timeline.izk(selection);
        origTimes.Clear();
        origLineIndices.Clear();
        foreach (int key in other.origTimes.Keys)
        {
            TimelineEvent timelineEvent = Timeline.izl(timeline, key);
            EventLine line = timelineEvent.Line;
            int lineIndex = timeline.ixg().IndexOf(line);
            origTimes.Add(key, other.origTimes[key]);
            origLineIndices.Add(key, other.origLineIndices[key]);
            // Each event is put back at the earlier original, because Execute measures its shift
            // from the anchor's current position.
            timelineEvent.Time = origTimes[key];
            timeline.iyf(timelineEvent, origLineIndices[key] - lineIndex);
            if (updateLines)
            {
                timeline.ixf(timeline.ixl());
            }
        }
        return true;
    }

    /// <summary>
    /// Повертає, чи співпадають події.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        if (GetType() != action.GetType())
        {
            return false;
        }
        MoveElementsAction other = (MoveElementsAction)action;
        // The selections are compared with the != operator and must match by it.
        if (selection != other.selection)
        {
            return false;
        }
        if (eventIndices.Count != other.eventIndices.Count)
        {
            return false;
        }
        // Indices must match in order, so [1, 2] and [2, 1] count as different moves.
        for (int i = 0; i < eventIndices.Count; i++)
        {
            if (eventIndices[i] != other.eventIndices[i])
            {
                return false;
            }
        }
        return true;
    }
}
