/*
 * An undoable command that closes the graph window of the timeline holding an effect's parent
 * event and moves the preview time to that event's time. Undoing it reopens the graph for the
 * event's effect and returns the preview time to the value captured during Execute. The
 * constructor resolves the event to a stored handle, and Execute and InvExecute look the event up
 * again from that handle each time. Each direction has one branch for the new-design main view and
 * one for the classic main window. Both branches do the same timeline steps but different redraws.
 * InvExecute depends on Execute having run first, because _origTime is set only there.
 */
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.MainWindow;
using FenbeRa.Effects;
using FenbeRa.Timeline;
using FenbeRa.Visualization;
using static FenbeRa.Effects.Effect2D;
using System.Runtime.CompilerServices;
using FenbeRa.Mathematics;
using LSS;

public sealed class CloseTimeGraphAction : CommandBase2
{
    /// <summary>
    /// Stays -1 until Execute records the preview time, which InvExecute then restores.
    /// </summary>
    private long _origTime = -1;
    private ShowHandle _timeID = ShowHandle.Empty;
    

    /// <summary>
    /// Used by CreateCopy, which fills the fields through Copy.
    /// </summary>
    private CloseTimeGraphAction()
    {
    }

    public CloseTimeGraphAction(EffectBase effect)
    {
        var parentEvent = effect.ParentEvent;
        // Keeps a handle to the event rather than the event; both directions resolve it again
        // through Timeline.GetEventFromID.
        Timeline.SearchTimeID(out _timeID, parentEvent);
      
    }


    public override string TypeName { get => "Close time graph"; }

    public override ActionKind ActionType { get => ActionKind.Select; }


    public override void Clear()
    {
        _timeID.ResetHandle();
    }
    public override void Copy(CommandBase2 item)
    {
        Clear();

        // Precondition: item must be a CloseTimeGraphAction, otherwise the cast gives null and the
        // next line throws.
        var i = (item as CloseTimeGraphAction);

        // Only the handle is carried over, so a copy keeps _origTime at -1 until its own Execute
        // runs.
        _timeID = i._timeID;
    }
    public CommandBase2 CreateCopy()
    {
        var i = new CloseTimeGraphAction();
        i.Copy(this);
        return i;
    }

    public override void Execute(MainViewModel timeline)
    {
        TimelineEvent t2 = Timeline.GetEventFromID(_timeID);

        Timeline timeline2 = t2.Timeline;


        // Read before the preview time is moved to the event's time, so undo can return to it.
        _origTime = timeline.RenderingContext.GetTimeline().GetTimelinePreviewTime();


        // The new-design view is checked first; the classic window branch runs only when
        // NewMainWindow is not a MainView.
        if (timeline.NewMainWindow is MainView v)
        {
            var tl = timeline.GetNewDesignTimeline(timeline2);
            tl.CloseGraphWindow();

            timeline.RenderingContext.GetTimeline().SetActiveTimeline(timeline2);
            timeline.RenderingContext.GetTimeline().SetTimelinePreviewTime(t2.Time);
            // The timeline's own current time goes to 0 while its marker and the global preview
            // time go to the event's time.
            timeline2.SetCurrentTime(0);
            timeline2.GetTimelinePriority2().TimeMarkerTime = t2.Time;

            tl.UpdatePlayerControls();
            tl.Redraw();

            // Pushes the final preview time into the view model so bound controls show the new
            // position.
            v.MainWindowModel.PreviewTime = timeline.RenderingContext.GetTimeline().GetTimelinePreviewTime();
        }
        else if (timeline.MainOpenedWindow is MainWindow mw)
        {
            // The currently active timeline is redrawn before the graph closes and the active
            // timeline changes.
            if (mw.MainWindowModel.ActiveTimelineUC != null)
                mw.MainWindowModel.ActiveTimelineUC.Redraw();

            var tl = timeline.GetMainWindowTimeline(timeline2);
            tl.CloseGraphWindow();

            timeline.RenderingContext.GetTimeline().SetActiveTimeline(timeline2);
            timeline.RenderingContext.GetTimeline().SetTimelinePreviewTime(t2.Time);
            timeline2.SetCurrentTime(0);
            timeline2.GetTimelinePriority2().TimeMarkerTime = t2.Time;

            tl.UpdatePlayerControls();
            tl.Redraw();

            mw.RedrawPreviews();
        }

    }
    /// <summary>
    /// Mirrors Execute: the graph is reopened on the event's effect, and the time marker goes back
    /// to the time captured before closing.
    /// </summary>
    public override void InvExecute(MainViewModel timeline)
    {
        TimelineEvent t2 = Timeline.GetEventFromID(_timeID);

        Timeline timeline2 = t2.Timeline;

        if (timeline.NewMainWindow is MainView v)
        {
            var timeUC = timeline.GetNewDesignTimeline(timeline2);
            timeUC.OpenGraphWindow(t2.Effect);

            timeline.RenderingContext.GetTimeline().SetActiveTimeline(timeline2);
            timeline.RenderingContext.GetTimeline().SetTimelinePreviewTime(_origTime);
            timeline2.SetCurrentTime(0);
            timeline2.GetTimelinePriority2().TimeMarkerTime = _origTime;

            timeUC.UpdatePlayerControls();
            timeUC.Redraw();

            v.MainWindowModel.PreviewTime = timeline.RenderingContext.GetTimeline().GetTimelinePreviewTime();
        } else if (timeline.MainOpenedWindow is MainWindow mw)
        {
            if (mw.MainWindowModel.ActiveTimelineUC != null)
                mw.MainWindowModel.ActiveTimelineUC.Redraw();
           
            var timeUC = timeline.GetMainWindowTimeline(timeline2);
            timeUC.OpenGraphWindow(t2.Effect);

            timeline.RenderingContext.GetTimeline().SetActiveTimeline(timeline2);
            timeline.RenderingContext.GetTimeline().SetTimelinePreviewTime(_origTime);
            timeline2.SetCurrentTime(0);
            timeline2.GetTimelinePriority2().TimeMarkerTime = _origTime;

            timeUC.UpdatePlayerControls();
            timeUC.Redraw();

            mw.RedrawPreviews();
        }

    }


}
