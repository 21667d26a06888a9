/*
 * Undoable command that closes the time graph window of one timeline clip and moves playback to
 * that clip's time, then on undo reopens the graph and returns playback to where it was. The clip
 * is held as a SlotKey taken from the effect's parent event at construction and resolved again on
 * each Execute and InvExecute, so the command refers to a clip position rather than holding the
 * event object. When the new-design main view is present, only its timeline control is updated and
 * the method returns; otherwise the old main window's control and previews are used.
 */
using LSS.GUI.MainWindow;
using MainWindow = LSS.GUI.MainWindow.MainWindow;
using FenbeRa;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Timeline2;

public sealed class CloseTimeGraphAction : IEditCommand
{
    /// <summary>
    /// Playback position captured by Execute and restored by InvExecute; it stays -1 until Execute
    /// runs, and Copy does not carry it over to another command.
    /// </summary>
    private long previewTime = -1;

    private SlotKey clipKey = SlotKey.Unknown;

    private CloseTimeGraphAction()
    {
    }

    public CloseTimeGraphAction(Effect timeGraph)
    {
        TimelineEvent tmlnEv = timeGraph.ParentEvent;
        Timeline.TryGetClipPosition(out clipKey, tmlnEv);
    }

    public override string TypeName => "Close time graph";

    public override ActionKind ActionType => ActionKind.Select;

    public override void Clear()
    {
        clipKey.ClearValue();
    }

    public override void Copy(IEditCommand other)
    {
        Clear();
        CloseTimeGraphAction cp = (CloseTimeGraphAction)other;
        clipKey = cp.clipKey;
    }

    public IEditCommand CloneAction()
    {
        CloseTimeGraphAction result = new CloseTimeGraphAction();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        TimelineEvent tmlnEv = Timeline.ResolveClip(clipKey);
        Timeline tmln = tmlnEv.Timeline;
        // Read before the graph window closes so that InvExecute can put playback back at this
        // same time.
        previewTime = ctx.RenderingContext.GetPlayback().GetPosition();
        {
            MainView newMainWindow = ctx.NewMainWindow;
            if (newMainWindow != null)
            {
                TimelineUC2 tmlnUC = ctx.GetTimelineControl2(tmln);
                tmlnUC.CloseGraphWindow();
                ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
                ctx.RenderingContext.GetPlayback().SetPosition(tmlnEv.Time);
                // Playback position, range start and the timeline's current time are all set to
                // the clip's time before the controls update, so the player controls and the
                // redraw show the same moment.
                tmln.SetRangeStart(0);
                tmln.GetState().CurrentTime = tmlnEv.Time;
                tmlnUC.UpdatePlayerControls();
                tmlnUC.Redraw();
                newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
                return;
            }
        }
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw.MainWindowModel.ActiveTimelineUC != null)
        {
            mw.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        TimelineUC tmlnUC2 = ctx.GetMainTimelineControl(tmln);
        tmlnUC2.CloseGraphWindow();
        ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
        ctx.RenderingContext.GetPlayback().SetPosition(tmlnEv.Time);
        tmln.SetRangeStart(0);
        tmln.GetState().CurrentTime = tmlnEv.Time;
        tmlnUC2.UpdatePlayerControls();
        tmlnUC2.Redraw();
        mw.RedrawPreviews();
    }

    public override void InvExecute(ActionContext ctx)
    {
        TimelineEvent tmlnEv = Timeline.ResolveClip(clipKey);
        Timeline tmln = tmlnEv.Timeline;
        {
            MainView newMainWindow = ctx.NewMainWindow;
            if (newMainWindow != null)
            {
                TimelineUC2 tmlnUC = ctx.GetTimelineControl2(tmln);
                tmlnUC.OpenGraphWindow(tmlnEv.Effect);
                ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
                // Restores the position Execute saved; on a command that never executed,
                // previewTime is still -1 here.
                ctx.RenderingContext.GetPlayback().SetPosition(previewTime);
                tmln.SetRangeStart(0);
                tmln.GetState().CurrentTime = previewTime;
                tmlnUC.UpdatePlayerControls();
                tmlnUC.Redraw();
                newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
                return;
            }
        }
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw.MainWindowModel.ActiveTimelineUC != null)
        {
            mw.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        TimelineUC tmlnUC2 = ctx.GetMainTimelineControl(tmln);
        tmlnUC2.OpenGraphWindow(tmlnEv.Effect);
        ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
        ctx.RenderingContext.GetPlayback().SetPosition(previewTime);
        tmln.SetRangeStart(0);
        tmln.GetState().CurrentTime = previewTime;
        tmlnUC2.UpdatePlayerControls();
        tmlnUC2.Redraw();
        mw.RedrawPreviews();
    }
}
