/*
 * Undoable move or resize of a group of selected timeline events, treated as one block. The
 * constructor records each event's time and duration by index, plus the block's original start and
 * length. Execute maps every event linearly from the old block onto the new one. When only one end
 * of the block moves, CalculateRescaleValue shrinks the scale so no event crosses a neighbouring
 * unselected event; Execute then moves the preview to the block's new start or end. InvExecute
 * writes the recorded values back, and ExecuteCore refreshes whichever timeline control is open.
 * CompareProperty and CopyOrigValue let successive edits of one selection keep the first
 * originals.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class SetEventTimeAndDurationAction : CommandBase2
{
    /// <summary>
    /// Selected indices in the order given. CompareProperty compares them position by position.
    /// </summary>
    List<int> indeces = new List<int>();
    /// <summary>
    /// Time and duration of each selected event before the edit, keyed by event index and filled
    /// when the action is constructed.
    /// </summary>
    Dictionary<int, long> origTimes = new Dictionary<int, long>();
    Dictionary<int, long> origDurations = new Dictionary<int, long>();

    private long newTime;
    private long origTime;
    private long newDuration;
    private long origDuration;
    private bool jumpToNewTime;
    private bool rebuildTimelineConfig;
    private ShowSelection timelineContainer = ShowSelection.Empty;
    
    public SetEventTimeAndDurationAction() { }

    public SetEventTimeAndDurationAction(
        ShowSelection container, List<int> indeces, long origTime, long origDuration, 
        long newTime, long newDuration, bool jumpToNewTime, bool rebuildTimelineConfig)
    {
        this.origTime = origTime;
        this.origDuration = origDuration;

        this.newTime = newTime;

        this.newDuration = newDuration;

        timelineContainer = container;

        this.jumpToNewTime = jumpToNewTime;

        this.rebuildTimelineConfig = rebuildTimelineConfig;

        // The per-event originals are read from the timeline's current state here, since
        // RememberOrigValue does nothing for this action.
        Timeline animationTimeline = Timeline.GetTimelineFrom(container);

        foreach (int ind in indeces)
        {
            this.indeces.Add(ind);

            TimelineEvent tlEvent = Timeline.GetEventWith(animationTimeline, ind);

            origTimes.Add(ind, tlEvent.Time);
            origDurations.Add(ind, tlEvent.Duration);
        }
    }

    public override string TypeName => "SetEventTimeAndDuration";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void RememberOrigValue(MainViewModel context)
    {
    }

    public override string GenerateDescription(MainViewModel context)
    {
        // A changed duration is always described as a resize. A change of start alone is a move,
        // and a change of neither also reads as a resize.
        if(this.newDuration != this.origDuration)
        {
            if (this.indeces.Count == 1)
                return "Resize effect";
            else
                return "Resize effects";
        }
        else
        {
            if (origTime != newTime)
            {
                if (this.indeces.Count != 1)
                    return "Move effects";
                else
                    return "Move effect";
            }
            else
            {
                return "Resize effect";
            }
        }
    }

    public override void Clear()
    {
        timelineContainer.Clear();
        indeces.Clear();
        // -1 marks an unset time or duration. CompareProperty only pairs actions that agree on
        // which of these are unset.
        newTime = -1;
        origTime = -1;
        newDuration = -1;
        origDuration = -1;
        jumpToNewTime = true;
        this.rebuildTimelineConfig = false;
        origTimes.Clear();
        origDurations.Clear();
    }

    public override void Copy(CommandBase2 context)
    {
        Clear();

        SetEventTimeAndDurationAction data = (SetEventTimeAndDurationAction)context;

        timelineContainer = data.timelineContainer;
        newTime = data.newTime;
        origTime = data.origTime;
        newDuration = data.newDuration;
        origDuration = data.origDuration;

        jumpToNewTime = data.jumpToNewTime;

        this.rebuildTimelineConfig = data.rebuildTimelineConfig;

        for (int i = 0; i < data.indeces.Count; i++)
        {
            int ind = data.indeces[i];

            long t = data.origTimes[ind];
            long d = data.origDurations[ind];

            indeces.Add(ind);

            origTimes.Add(ind, t);
            origDurations.Add(ind, d);
        }
    }

    public override CommandBase2 Clone()
    {
        SetEventTimeAndDurationAction context = new SetEventTimeAndDurationAction();

        context.Copy(this);

        return context;
    }

    public override void Execute(MainViewModel context)
    {
        Timeline id = Timeline.GetTimelineFrom(timelineContainer);

        // Stays 0 when there is no main-window timeline control. It is used only as the default
        // left limit in CalculateMaxEndTime.
        long curTime = 0;

        TimelineUC timelineApp = context.GetMainWindowTimeline(id);

        if (timelineApp != null)
        {
            curTime = timelineApp.VisibleTime;
        }

        double rescaleValue;

        long moveValue;

        CalculateRescaleValue(out moveValue, out rescaleValue, curTime);

        foreach (int ind in this.indeces)
        {
            TimelineEvent tlEvent = Timeline.GetEventWith(id, ind);

            long t = origTimes[ind];
            long d = origDurations[ind];

            // The old block start maps to moveValue and every offset from it is scaled. E.g.
            // origTime 100, origDuration 200, newTime 100 and newDuration 400 give rescale 2, so
            // an event at 150 lasting 50 becomes one at 200 lasting 100.
            tlEvent.Time = (long)((t - origTime) * rescaleValue) + moveValue;
            // Duration is the mapped end minus the mapped start, so both ends go through the same
            // transform and are truncated separately.
            tlEvent.Duration = (long)((t + d - origTime) * rescaleValue) + moveValue - tlEvent.Time;
        }

        if (rebuildTimelineConfig)
            id.RebuildTimelineConfig(id.CurrentTimelineConfig);

        context.RenderingContext.GetRenderingModel().StopPreviewPlayer();

        // With jumpToNewTime, the preview goes to the block's new start; otherwise it goes to the
        // new end, moveValue plus the scaled original length.
        if (jumpToNewTime)
        {
            context.RenderingContext.GetRenderingModel().ForceSelectedTimelineForRendering(id);

            context.RenderingContext.GetRenderingModel().SetPreviewCurrentTime(moveValue);

            id.CurrentPlayingEventIndex = 0;
            id.CurrentAnimationTimelineConfig.CurrentTime = moveValue;
        }
        else
        {
            // calculate new cur time

            long newCurTime = moveValue + (long)(origDuration * rescaleValue);

            context.RenderingContext.GetRenderingModel().ForceSelectedTimelineForRendering(id);

            context.RenderingContext.GetRenderingModel().SetPreviewCurrentTime(newCurTime);

            id.CurrentPlayingEventIndex = 0;
            id.CurrentAnimationTimelineConfig.CurrentTime = newCurTime;
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        Timeline id = Timeline.GetTimelineFrom(this.timelineContainer);

        // Undo restores the recorded values exactly instead of inverting the scale, so truncation
        // in Execute leaves no drift.
        foreach (int ind in this.indeces)
        {
            TimelineEvent tlEvent = Timeline.GetEventWith(id, ind);

            long t = origTimes[ind];
            long d = origDurations[ind];

            tlEvent.Time = t;
            tlEvent.Duration = d;
        }

        if (rebuildTimelineConfig)
            id.RebuildTimelineConfig(id.CurrentTimelineConfig);

        context.RenderingContext.GetRenderingModel().StopPreviewPlayer();

        // Mirrors Execute: the preview goes to the original block start, or to its original end.
        if (jumpToNewTime)
        {
            context.RenderingContext.GetRenderingModel().ForceSelectedTimelineForRendering(id);

            context.RenderingContext.GetRenderingModel().SetPreviewCurrentTime(origTime);

            id.CurrentPlayingEventIndex = 0;
            id.CurrentAnimationTimelineConfig.CurrentTime = origTime;
        }
        else
        {
            // calculate new cur time

            long newCurTime = origTime + origDuration;

            context.RenderingContext.GetRenderingModel().ForceSelectedTimelineForRendering(id);

            context.RenderingContext.GetRenderingModel().SetPreviewCurrentTime(newCurTime);

            id.CurrentPlayingEventIndex = 0;
            id.CurrentAnimationTimelineConfig.CurrentTime = newCurTime;
        }
    }

    public override void ExecuteCore(MainViewModel context)
    {
        TimelineUC2 rl = null;

        LSS.GUI.MainWindow.TimelineUC tApp = null;

        // The new main view is used when present, and the older main window only when
        // NewMainWindow is null. In both cases the non-jump branch also updates the working
        // duration.
        MainView v = context.NewMainWindow;

        if (v != null)
        {
            Timeline activeTimeline = v.MainWindowModel.ActiveTimeline;

            // With a new main view but no active timeline, nothing at all is refreshed.
            if (activeTimeline == null)
                return;

            rl = context.GetNewDesignTimeline(activeTimeline);

            if(rl != null)
            {
                v.MainWindowModel.PreviewTime = context.RenderingContext.GetRenderingModel().GetCurrentPreviewTime();

                if (this.jumpToNewTime)
                {
                    rl.StopPlayer();
                    rl.UpdateButtons();
                }
                else
                {
                    rl.StopPlayer();
                    rl.UpdateButtons();

                    rl.UpdateWorkingDuration();
                }

                rl.UpdatePlayerControls();
                rl.Redraw();
            }

            // PreviewTime is set again here, so it is updated even when no timeline control was
            // found.
            v.MainWindowModel.PreviewTime = context.RenderingContext.GetRenderingModel().GetCurrentPreviewTime();
        }
        else
        {
            MainWindow window = context.MainOpenedWindow;
            if (window != null)
            {
                Timeline showTimeline = window.ShowsUC.SelectedShow.Timeline;

                tApp = context.GetMainWindowTimeline(showTimeline);

                if (tApp != null)
                {
                    window.MainWindowModel.PreviewTime = context.RenderingContext.GetRenderingModel().GetCurrentPreviewTime();

                    if (this.jumpToNewTime)
                    {
                        tApp.StopPlayer();
                        tApp.UpdateButtons();
                    }
                    else
                    {

                        tApp.StopPlayer();
                        tApp.UpdateButtons();

                        tApp.UpdateWorkingDuration();
                    }

                    tApp.UpdatePlayerControls();
                    tApp.Redraw();
                }

                window.RedrawPreviews();
            }
        }
    }

    private void CalculateRescaleValue(out long moveValue, out double rescaleValue, long curTime)
    {
        // Starts from the plain ratio, e.g. 400 / 200 = 2, with the block starting at newTime.
        // When both ends of the block change, these values are used unclamped.
        rescaleValue = (double)this.newDuration / this.origDuration;
        moveValue = this.newTime;

        // If the start is kept, growth to the right is limited. If the end is kept, growth to the
        // left is limited, which may also move the start.
        if (this.origTime == newTime)
        {
            CalculateMinEventTime(ref rescaleValue);
        }
        else if(origTime + origDuration == newTime + this.newDuration)
        {
            CalculateMaxEndTime(ref moveValue, ref rescaleValue, curTime);
        }
    }

    private void CalculateMinEventTime(ref double lastRecalcValue)
    {
        // Starts at 999999 and takes only smaller per-event ratios. It replaces the incoming scale
        // only if it ends up smaller.
        double currentRecalcValue = 999999d;

        TimelineEvent future = null;

        double currentIndependentRescaleValue;

        Timeline timeline = Timeline.GetTimelineFrom(this.timelineContainer);
                    
        foreach (int ind in this.indeces)
        {
            TimelineEvent ev = Timeline.GetEventWith(timeline, ind);

            long t = origTimes[ind];
            long d = origDurations[ind];

            future = ev.NextEvent;

            if (future != null)
            {
                Timeline.GetEventIndexInTimeline(out int futureEventInd, future);

                // Selected neighbours move with the block, so only an unselected next event limits
                // the scale.
                if (!this.indeces.Contains(futureEventInd))
                {
                    long futureTime = future.Time;

                    // Largest scale that keeps this event's mapped end at or before the next
                    // event's start. With origTime and newTime 100, an event ending at 200 and a
                    // next event at 250, (250-100)/(200-100) = 1.5, so a requested 2 becomes 1.5.
                    currentIndependentRescaleValue = (double)(futureTime - this.newTime) / (t + d - origTime);

                    if (currentRecalcValue > currentIndependentRescaleValue)
                        currentRecalcValue = currentIndependentRescaleValue;
                }
            }
        }

        if (currentRecalcValue < lastRecalcValue)
            lastRecalcValue = currentRecalcValue;
    }

    private void CalculateMaxEndTime(ref long lastTime, ref double lastRecalcValue, long timelineMinEventTime)
    {
        double currentRecalcValue = 999999d;

        TimelineEvent lastEvent = null;

        long prevTime;

        double currentIndependentRescaleValue;
        Timeline timeline = Timeline.GetTimelineFrom(this.timelineContainer);

        foreach (int ind in this.indeces)
        {
            TimelineEvent ev = Timeline.GetEventWith(timeline, ind);

            long t = origTimes[ind];

            // The left limit defaults to the curTime passed from Execute and is replaced by the
            // end of an unselected previous event.
            prevTime = timelineMinEventTime;

            lastEvent = ev.PreviousEvent;

            if (lastEvent != null)
            {
                Timeline.GetEventIndexInTimeline(out int lastEventInd, lastEvent);

                if (!this.indeces.Contains(lastEventInd))
                    prevTime = lastEvent.Time + lastEvent.Duration;
            }

            // Largest scale that keeps this event's mapped start, measured back from the fixed
            // block end, at or after prevTime. E.g. a block from 100 to 300 stretched to start at
            // 0 asks for 1.5. An event at 100 after an unselected event ending at 40 gives
            // (300-40)/(300-100) = 1.3.
            currentIndependentRescaleValue = (double)(newTime + newDuration - prevTime) / (origTime + origDuration - t);

            if (currentIndependentRescaleValue < currentRecalcValue)
            {
                currentRecalcValue = currentIndependentRescaleValue;
            }
        }

        if (lastRecalcValue > currentRecalcValue)
        {
            // The start moves so the block still ends at its fixed end. Continuing the example, 0
            // + 200*1.5 - 200*1.3 = 40.
            lastTime = (long)(newTime + origDuration * lastRecalcValue - origDuration * currentRecalcValue);
            lastRecalcValue = currentRecalcValue;
        }
    }

    public override bool CopyOrigValue(CommandBase2 context)
    {
        // Only a matching action may lend its originals, so the merged action undoes to the state
        // before the earlier one. Entries are fetched for this action's indices, which
        // CompareProperty requires to be the same.
        if (!this.CompareProperty(context))
            return false;

        SetEventTimeAndDurationAction d = (SetEventTimeAndDurationAction)context;

        this.origTime = d.origTime;
        this.origDuration = d.origDuration;

        origTimes.Clear();
        origDurations.Clear();

        foreach(int ind in indeces)
        {
            origTimes.Add(ind, d.origTimes[ind]);
            origDurations.Add(ind, d.origDurations[ind]);
        }

        return true;
    }

    public override bool CompareProperty(CommandBase2 context)
    {
        if (context.GetType() != this.GetType())
            return false;

        SetEventTimeAndDurationAction d = (SetEventTimeAndDurationAction)context;

        // XOR: both actions must have the -1 marker in the same places, for time and for duration.
        if (newTime == -1 ^ d.newTime == -1 || newDuration == -1 ^ d.newDuration == -1)
            return false;

        if (d.timelineContainer != this.timelineContainer)
            return false;

        if (this.indeces.Count != d.indeces.Count)
            return false;

        // Indices must match in the same order, not just as a set.
        for(int i = 0; i < this.indeces.Count; i++)
            if(this.indeces[i] != d.indeces[i])
                return false;

        return true;
    }
}
