/*
 * Undoable command that opens the time graph window for one timeline clip's effect and, on undo,
 * closes it and returns playback to the time it had before. The clip is stored as a SlotKey from
 * the effect's parent event and resolved again on each run. Execute and InvExecute update both the
 * old main window and the new-design main view whenever each is present, rather than choosing one
 * of them.
 */
using LSS.GUI.MainWindow;
using MainWindow = LSS.GUI.MainWindow.MainWindow;
using FenbeRa;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Timeline2;

public sealed class OpenTimeGraphAction : IEditCommand
{
    /// <summary>
    /// Set by Execute to the playback position before the graph opens; Clear sets it to 0 and
    /// CopyFrom does not copy it.
    /// </summary>
    private long previewTime = -1;

    private SlotKey clipKey = SlotKey.Unknown;

    private OpenTimeGraphAction()
    {
    }

    public OpenTimeGraphAction(Effect timeGraph)
    {
        TimelineEvent tmlnEv = timeGraph.ParentEvent;
        Timeline.TryGetClipPosition(out clipKey, tmlnEv);
    }

    public override string TypeName => "Open time graph";

    public override ActionKind ActionType => ActionKind.Select;

    public override void Clear()
    {
        previewTime = 0;
        clipKey.ClearValue();
    }

    /// <summary>
    /// Copies only clipKey after Clear, so the receiving object's previewTime is 0.
    /// </summary>
    public void CopyFrom(IEditCommand other)
    {
        Clear();
        OpenTimeGraphAction cp = (OpenTimeGraphAction)other;
        clipKey = cp.clipKey;
    }

    public override IEditCommand Clone()
    {
        OpenTimeGraphAction result = new OpenTimeGraphAction();
        result.CopyFrom(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        TimelineEvent timeGraphEv = Timeline.ResolveClip(clipKey);
        // Taken before either window changes, so InvExecute can restore it.
        previewTime = ctx.RenderingContext.GetPlayback().GetPosition();
        {
            MainWindow mw = ctx.MainOpenedWindow;
            if (mw != null)
            {
                TimelineUC tmlnUC = ctx.GetMainTimelineControl(timeGraphEv.Timeline);
                tmlnUC.OpenGraphWindow(timeGraphEv.Effect);
                // The graph window can be null after opening, so its controls and highlight are
                // refreshed only when it exists, with UpdateControls running before
                // SetHighlightTimeBySelGraphPoint.
                TimelineGraphUC graphWindow = tmlnUC.GraphWindow;
                if (graphWindow != null)
                {
                    graphWindow.UpdateControls();
                    graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }
                tmlnUC.Redraw();
                // The active timeline control is redrawn as well when set, before the preview time
                // is taken and previews are redrawn.
                if (mw.MainWindowModel.ActiveTimelineUC != null)
                {
                    mw.MainWindowModel.ActiveTimelineUC.Redraw();
                }
                mw.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
                mw.RedrawPreviews();
            }
        }
        {
            MainView newMainWindow = ctx.NewMainWindow;
            if (newMainWindow != null)
            {
                TimelineUC2 tmlnUC = ctx.GetTimelineControl2(timeGraphEv.Timeline);
                tmlnUC.OpenGraphWindow(timeGraphEv.Effect);
                TimelineGraphUC2 graphWindow = tmlnUC.GraphWindow;
                if (graphWindow != null)
                {
                    graphWindow.UpdateControls();
                    graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }
                tmlnUC.Redraw();
                newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
            }
        }
    }

    public override void InvExecute(ActionContext ctx)
    {
        TimelineEvent timeGraphEv = Timeline.ResolveClip(clipKey);
        Timeline tmln = timeGraphEv.Timeline;
        {
            MainWindow mw = ctx.MainOpenedWindow;
            if (mw != null)
            {
                TimelineUC tmlnUC = ctx.GetMainTimelineControl(tmln);
                tmlnUC.CloseGraphWindow();
                // Undo sets playback timeline, position, range start and the timeline's current
                // time to the saved previewTime, so every view shows the same moment; the same
                // steps repeat for the new-design view below.
                ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
                ctx.RenderingContext.GetPlayback().SetPosition(previewTime);
                tmln.SetRangeStart(0);
                tmln.GetState().CurrentTime = previewTime;
                tmlnUC.UpdatePlayerControls();
                tmlnUC.Redraw();
                if (mw.MainWindowModel.ActiveTimelineUC != null)
                {
                    mw.MainWindowModel.ActiveTimelineUC.Redraw();
                }
                mw.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
                mw.RedrawPreviews();
            }
        }
        MainView newMainWindow = ctx.NewMainWindow;
        if (newMainWindow != null)
        {
            TimelineUC2 tmlnUC = ctx.GetTimelineControl2(tmln);
            tmlnUC.CloseGraphWindow();
            ctx.RenderingContext.GetPlayback().SetTimeline(tmln);
            ctx.RenderingContext.GetPlayback().SetPosition(previewTime);
            tmln.SetRangeStart(0);
            tmln.GetState().CurrentTime = previewTime;
            tmlnUC.UpdatePlayerControls();
            tmlnUC.Redraw();
            newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
        }
    }
}
