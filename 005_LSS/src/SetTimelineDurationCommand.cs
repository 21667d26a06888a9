/*
 * Makes an undoable change to a show's timeline time and/or duration, with an optional
 * proportional rescale of every event. The constructor taking only a duration turns scaling on;
 * the one taking a time and a duration does not. A value of -1 in the time and duration fields
 * means not requested or not recorded. RememberOrigValue must run before the first Execute, as
 * MultiCommand2.Execute arranges while its flag is set. Execute reads the old duration and each
 * event's original time and duration from that snapshot, and InvExecute writes the snapshot back.
 * ExecuteCore only refreshes the main windows' timeline and preview state.
 */
global using AdjustDurationCommand = SetTimelineDurationCommand;
using System.Collections.Generic;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetTimelineDurationCommand : CommandBase2
{
    public SetTimelineDurationCommand()
    {
    }

    /// <summary>
    /// Scales events, so newTime stays -1 and only the duration branch of Execute runs after the
    /// rescale.
    /// </summary>
    public SetTimelineDurationCommand(ShowSelection showSelection, long duration)
    {
        scaleEvents = true;
        selection = showSelection;
        newDuration = duration;
    }

    /// <summary>
    /// No scaling here; both the time branch and the duration branch run when both values are other
    /// than -1.
    /// </summary>
    public SetTimelineDurationCommand(ShowSelection showSelection, long time, long duration)
    {
        selection = showSelection;
        newTime = time;
        newDuration = duration;
    }

    public override string TypeName => "SetTimelineDuration";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// The time wording is used whenever newTime is set, even if a duration is set as well.
    /// </summary>
    public override string GenerateDescription(MainViewModel viewModel)
    {
        if (newTime != -1)
        {
            return "Set timeline time {newTime} ms";
        }

        return "Set timeline duration {newDuration} ms";
    }

    /// <summary>
    /// Resets every value to its -1 sentinel and empties both snapshots, so the next
    /// RememberOrigValue records afresh.
    /// </summary>
    public override void Clear()
    {
        selection.Clear();
        scaleEvents = false;
        newTime = -1;
        oldTime = -1;
        newDuration = -1;
        oldDuration = -1;
        origTimes.Clear();
        origDurations.Clear();
    }

    /// <summary>
    /// Adds the other command's snapshot entries without emptying these dictionaries first. Clone
    /// runs it on a fresh instance, where they are empty; on a command already holding the same
    /// keys, Dictionary.Add throws ArgumentException.
    /// </summary>
    public override void Copy(CommandBase2 command)
    {
        SetTimelineDurationCommand setTimelineDuration = (SetTimelineDurationCommand)command;
        selection = setTimelineDuration.selection;
        scaleEvents = setTimelineDuration.scaleEvents;
        newTime = setTimelineDuration.newTime;
        oldTime = setTimelineDuration.oldTime;
        newDuration = setTimelineDuration.newDuration;
        oldDuration = setTimelineDuration.oldDuration;
        foreach (int key in setTimelineDuration.origTimes.Keys)
        {
            origTimes.Add(key, setTimelineDuration.origTimes[key]);
        }

        foreach (int key2 in setTimelineDuration.origDurations.Keys)
        {
            origDurations.Add(key2, setTimelineDuration.origDurations[key2]);
        }
    }

    public override CommandBase2 Clone()
    {
        SetTimelineDurationCommand setTimelineDuration = new SetTimelineDurationCommand();
        setTimelineDuration.Copy(this);
        return setTimelineDuration;
    }

    public override void Execute(MainViewModel viewModel)
    {
        Timeline timeline = Timeline.izk(selection);
        if (scaleEvents)
        {
            // The ratio uses the recorded oldDuration: going from 4000 ms to 6000 ms gives 1.5.
            double arg = (double)newDuration / oldDuration;
            for (int i = 0; i < timeline.ixg().Count; i++)
            {
                EventLine eventLine = timeline.ixg()[i];
                for (int j = 0; j < eventLine.GetEvents().Count; j++)
                {
                    TimelineEvent timelineEvent = eventLine.GetEvents()[j];
                    // Every event's key from izo must already be in the snapshot, or the
                    // dictionary indexer throws KeyNotFoundException. This applies to events added
                    // after RememberOrigValue too.
                    Timeline.izo(out int key, timelineEvent);
                    long num = origTimes[key];
                    long num2 = origDurations[key];
                    // Times are scaled from the recorded originals, not the current values, so a
                    // redo gives the same result. The duration is the scaled end minus the scaled
                    // start before truncation: time 1000 and duration 500 at a ratio of 1.5 give
                    // time 1500 and duration 2250 - 1500 = 750.
                    long time = (long)(num * arg);
                    long duration = (long)((num + num2) * arg - num * arg);
                    timelineEvent.Time = time;
                    timelineEvent.Duration = duration;
                }
            }
        }

        // Time and duration go through the same ixd, mwo, mwi, ixd(0), kgv sequence, except that
        // the duration branch starts with ixf. When both are set, the duration branch runs last,
        // so mwi and kgv end with newDuration.
        if (newTime != -1)
        {
            long num3 = newTime;
            timeline.ixd(num3);
            viewModel.RenderingMachine.Context.GetPlayer().mwo(timeline);
            viewModel.RenderingMachine.Context.GetPlayer().mwi(num3);
            timeline.ixd(0L);
            timeline.ixj().kgv = num3;
        }

        if (newDuration != -1)
        {
            long num4 = newDuration;
            timeline.ixf(num4);
            viewModel.RenderingMachine.Context.GetPlayer().mwo(timeline);
            viewModel.RenderingMachine.Context.GetPlayer().mwi(num4);
            timeline.ixd(0L);
            timeline.ixj().kgv = num4;
        }
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        Timeline timeline = Timeline.izk(selection);
        if (scaleEvents)
        {
            for (int i = 0; i < timeline.ixg().Count; i++)
            {
                EventLine eventLine = timeline.ixg()[i];
                for (int j = 0; j < eventLine.GetEvents().Count; j++)
                {
                    TimelineEvent timelineEvent = eventLine.GetEvents()[j];
                    Timeline.izo(out int key, timelineEvent);
                    // Events get back their exact recorded values rather than being divided by the
                    // ratio, so no truncation builds up over repeated undo and redo.
                    long time = origTimes[key];
                    long duration = origDurations[key];
                    timelineEvent.Time = time;
                    timelineEvent.Duration = duration;
                }
            }
        }

        // oldTime and oldDuration stay -1 unless RememberOrigValue recorded them, so only the
        // parts Execute changed are restored.
        if (oldTime != -1)
        {
            timeline.ixd(oldTime);
            viewModel.RenderingMachine.Context.GetPlayer().mwo(timeline);
            viewModel.RenderingMachine.Context.GetPlayer().mwi(oldTime);
            timeline.ixd(0L);
            timeline.ixj().kgv = oldTime;
        }

        if (oldDuration != -1)
        {
            timeline.ixf(oldDuration);
            viewModel.RenderingMachine.Context.GetPlayer().mwo(timeline);
            viewModel.RenderingMachine.Context.GetPlayer().mwi(oldDuration);
            timeline.ixd(0L);
            timeline.ixj().kgv = oldDuration;
        }
    }

    /// <summary>
    /// Takes the timeline from the old main window's selected show, not from selection. It copies
    /// the player's mwh into the PreviewTime of each main window that exists.
    /// </summary>
    public override void ExecuteCore(MainViewModel viewModel)
    {
        LSS.GUI.MainWindow.MainWindow mainWindow = viewModel.MainOpenedWindow;
        if (mainWindow is not null)
        {
            Timeline timeline = mainWindow.ShowsUC.SelectedShow.Timeline;
            TimelineUC timelineUC = viewModel.GetMainWindowTimeline(timeline);
            if (timelineUC is not null)
            {
                mainWindow.MainWindowModel.PreviewTime =
                    viewModel.RenderingContext.GetPlayer().mwh();
                timelineUC.StopPlayer();
                timelineUC.UpdateButtons();
                timelineUC.UpdatePlayerControls();
                timelineUC.Redraw();
            }

            // Previews are redrawn whenever the old main window exists, even when no TimelineUC is
            // found for the timeline.
            mainWindow.RedrawPreviews();
        }

        MainView mainWindow2 = viewModel.NewMainWindow;
        if (mainWindow2 is not null)
        {
            mainWindow2.MainWindowModel.PreviewTime = viewModel.RenderingContext.GetPlayer().mwh();
        }
    }

    /// <summary>
    /// A non-empty snapshot means one was already taken, so repeated calls keep the first. Without
    /// scaling, the snapshot stays empty, so oldTime and oldDuration are read again on each call.
    /// </summary>
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        if (origTimes.Count != 0 || origDurations.Count != 0)
        {
            return;
        }

        Timeline timeline = Timeline.izk(selection);
        // Only the values this command will change are recorded; the others stay at -1 so
        // InvExecute skips them.
        if (newTime != -1)
        {
            oldTime = timeline.ixc();
        }

        if (newDuration != -1)
        {
            oldDuration = timeline.ixe();
        }

        if (scaleEvents)
        {
            for (int i = 0; i < timeline.ixg().Count; i++)
            {
                EventLine eventLine = timeline.ixg()[i];
                for (int j = 0; j < eventLine.GetEvents().Count; j++)
                {
                    TimelineEvent timelineEvent = eventLine.GetEvents()[j];
                    Timeline.izo(out int key, timelineEvent);
                    // Add throws ArgumentException if izo yields the same key for two events.
                    origTimes.Add(key, timelineEvent.Time);
                    origDurations.Add(key, timelineEvent.Duration);
                }
            }
        }
    }

    /// <summary>
    /// Hands a matching command's snapshot (same class and selection) to this one. The per-event
    /// values are looked up by the keys of this timeline's current events, and each key must exist
    /// in the other command's snapshot. oldTime and oldDuration are taken even when scaling is off.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 command)
    {
        if (!CompareProperty(command))
        {
            return false;
        }

        SetTimelineDurationCommand from = (SetTimelineDurationCommand)command;
        Timeline timeline = Timeline.izk(selection);
        if (scaleEvents)
        {
            origTimes.Clear();
            origDurations.Clear();
            for (int i = 0; i < timeline.ixg().Count; i++)
            {
                EventLine eventLine = timeline.ixg()[i];
                for (int j = 0; j < eventLine.GetEvents().Count; j++)
                {
                    TimelineEvent timelineEvent = eventLine.GetEvents()[j];
                    Timeline.izo(out int key, timelineEvent);
                    origTimes.Add(key, from.origTimes[key]);
                    origDurations.Add(key, from.origDurations[key]);
                }
            }
        }

        oldTime = from.oldTime;
        oldDuration = from.oldDuration;
        return true;
    }

    /// <summary>
    /// Matches only commands of exactly this class whose selection compares equal with ==; times,
    /// durations and the scaling flag are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 command)
    {
        if (command.GetType() != GetType())
        {
            return false;
        }

        SetTimelineDurationCommand setTimelineDuration = (SetTimelineDurationCommand)command;
        return setTimelineDuration.selection == selection;
    }

    private ShowSelection selection = ShowSelection.Empty;

    private bool scaleEvents;

    private long newTime = -1;

    private long newDuration = -1;

    private long oldTime = -1;

    private long oldDuration = -1;

    /// <summary>
    /// Keyed by the int that izo gives for each event. It is filled together with origDurations, so
    /// both hold the same keys.
    /// </summary>
    private Dictionary<int, long> origTimes = new Dictionary<int, long>();

    private Dictionary<int, long> origDurations = new Dictionary<int, long>();
}
